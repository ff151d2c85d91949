/*
 * Marks a part as opening a bracket, closing one, or neither (None = 0).
 */
namespace PubConsole
{
    public enum BracketPart
    {
        None = 0,
        Begin = 1,
        End = 2
    }
}
