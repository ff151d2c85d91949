/*
 * Internal visual states of a control: normal, hover, pressed and focused.
 */
namespace PubConsole
{

    internal enum ControlState
    {
        Normal,
        Hover,
        Pressed,
        Focused
    }
}
