namespace PubConsole
{
   /// <summary>
   /// Extends ITheme with three read-only colors: background, foreground and box.
   /// </summary>
   public interface IThemeUCFileItem:ITheme
    {
        System.Drawing.Color UCFileItem_BackgroundColor { get; }
        System.Drawing.Color UCFileItem_ForeColor { get; }
        System.Drawing.Color UCFileItem_BoxColor { get; }
    }
}
