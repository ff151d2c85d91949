/*
 * Sex codes start at 1: Male 1, Female 2, Unknow 3; 0 names no member.
 */
namespace PubConsole
{
    public enum Sex : int
    {
        Male = 1,
        Female,
        Unknow
    }
}
