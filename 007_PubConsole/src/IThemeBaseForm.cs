using System.Drawing;
namespace PubConsole
{
    /// <summary>
    /// Read-only colors a base form takes from a theme: background, foreground and title.
    /// </summary>
    public interface IThemeBaseForm
    {

        System.Drawing.Color BaseFormBackgroundColor { get; }
        System.Drawing.Color BaseFormForeColor { get; }
        System.Drawing.Color BaseFormTitleColor { get; }//基础窗口标题颜色

    }
    
}
