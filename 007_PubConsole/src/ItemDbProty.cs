/*
 * connstr starts at 1, so dbpath is 2 and 0 names no member.
 */
namespace PubConsole
{

    public enum ItemDbProty
    {
        connstr = 1,
        dbpath
    }
}
