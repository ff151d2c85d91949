using System.Drawing;
namespace PubConsole
{
    /// <summary>
    /// 锁屏界面接口
    /// </summary>
    public interface IThemeFrmLock:IThemeBaseForm
    {
        /// <summary>
        /// Inherits the base form colours; these add fill, border and text colours for the lock
        /// screen's text box and button.
        /// </summary>
        Color FrmLock_TxtFillColor { get; }//  FrmLock txt填充颜色
	      Color FrmLock_TxtRectColor { get; }//  FrmLock txt边框颜色
	      Color FrmLock_TxtForeColor { get; }//  FrmLock txt文本颜色
	      Color FrmLock_btnFillColor { get; }//  FrmLock btn填充文本颜色
	      Color FrmLock_btnForeColor { get; }//  FrmLock btn字体颜色
	      Color FrmLock_btnRectColor {get; }//  FrmLock btn边框颜色
    }
}
