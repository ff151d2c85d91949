namespace PubConsole
{
    /// <summary>
    /// Control contract holding a settable ITheme and a ResetTheme method.
    /// </summary>
    public interface IThemeControl
    {
        ITheme ThisTheme { get; set; }
        void ResetTheme();
    }
}
