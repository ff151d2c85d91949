/*
 * Delegate type for up-down button paint events carrying UpDownButtonPaintEventArgs.
 */
namespace PubConsole
{
    public delegate void UpDownButtonPaintEventHandler(object sender, UpDownButtonPaintEventArgs e);
}
