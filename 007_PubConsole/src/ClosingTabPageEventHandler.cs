/*
 * Delegate type for closing a tab page, whose handlers return a bool.
 */
namespace PubConsole
{
    using System;

    public delegate bool ClosingTabPageEventHandler(object sender, EventArgs e);

}
