/*
 * Pay form styles One to Five, numbered 1 to 5; 0 names no member.
 */
namespace PubConsole
{

    public enum PayFormStyle
    {
        One=1,
        Two,
        Three,
        Four,
        Five
    }
}
