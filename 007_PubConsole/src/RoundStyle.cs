/*
 * Rounding styles: None, All, or one of four sides.
 */
namespace PubConsole
{
    public enum RoundStyle
    {
        None,
        All,
        Left,
        Right,
        Top,
        Bottom
    }
}
