/*
 * Sale way stored as char codes: Sale is 'A' (65), Return is 'B' (66).
 */
namespace PubConsole
{
    public enum PosSaleWay
    {
        Sale = 'A',
        Return = 'B'
    }
}
