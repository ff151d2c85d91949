/*
 * Shows standard Windows message boxes whose title is a product name taken from the context
 * returned by SpContext.GetMcContext. Every method picks the title the same way: it checks SParam,
 * SPicParam, SGiftParam and SRecoParam in that order and uses the first one that is not null. When
 * all four are null the title is empty. The first group shows the box without an owner and the
 * second takes an owner window. Within each group the methods differ only in buttons and icon, and
 * each returns the DialogResult of the button the user chose.
 */
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// The title order is repeated in all fourteen methods, so changing which product name wins
    /// means editing every one of them the same way.
    /// </summary>
    public class MsgBox
    {
        #region//弹出方式1
        /// <summary>
        /// Information box with one OK button; it shows the same box as ShowOK.
        /// </summary>
        public static DialogResult Show(string message)
        {
            // The context is used without a null check, so it must exist before any method here is
            // called.
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            // For example, if SParam is null and both SPicParam and SGiftParam are set, the title
            // comes from SPicParam and SGiftParam is ignored.
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }else if (sp.SPicParam!=null)
            {
                title = sp.SPicParam.ProductName;
            } else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }else if (sp.SRecoParam!=null)
            {
                title = sp.SRecoParam.ProductName;
            }
            // Asterisk selects the information icon.
            return MessageBox.Show(message, title,MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Same box as Show(message): one OK button and the information icon.
        /// </summary>
        public static DialogResult ShowOK(string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Returns DialogResult.Yes or DialogResult.No, so a confirmation check compares against
        /// those values.
        /// </summary>
        public static DialogResult ShowYesNo(string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            // Question selects the question-mark icon used by all the confirmation methods.
            return MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Three-way question: callers must handle DialogResult.Cancel as a separate result besides
        /// Yes and No.
        /// </summary>
        public static DialogResult ShowYesNoCancel(string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(message, title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Returns OK or Cancel; Cancel also comes back when the user presses Esc or closes the
        /// box.
        /// </summary>
        public static DialogResult ShowOKCancel(string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(message, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Hand selects the stop or error icon, shown with a single OK button.
        /// </summary>
        public static DialogResult ShowError(string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        /// <summary>
        /// General form for any buttons and icon not covered above; the title still comes from the
        /// same four-step lookup.
        /// </summary>
        public static DialogResult Show(string message, MessageBoxButtons button, MessageBoxIcon icon)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(message, title, button, icon);
        }
        #endregion


        #region//弹出方式2
        /// <summary>
        /// Owner versions: frm becomes the dialog's owner, so the box is modal to that window while
        /// it is open.
        /// </summary>
        public static DialogResult Show(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            // The owner has no effect on the title; the same null checks decide it as in the first
            // group.
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam!=null)
            {
                title = sp.SRecoParam.ProductName;
            }
            // Same buttons and icon as Show(message); only the owner differs.
            return MessageBox.Show(frm, message, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Identical box to Show(frm, message).
        /// </summary>
        public static DialogResult ShowOK(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Yes/No question owned by frm; it returns DialogResult.Yes or DialogResult.No.
        /// </summary>
        public static DialogResult ShowYesNo(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Yes/No/Cancel question owned by frm, so Cancel is a third result to handle.
        /// </summary>
        public static DialogResult ShowYesNoCancel(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
        /// <summary>
        /// OK/Cancel question owned by frm; Esc or closing the box gives Cancel.
        /// </summary>
        public static DialogResult ShowOKCancel(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }
        /// <summary>
        /// Error box with the stop icon and one OK button, owned by frm.
        /// </summary>
        public static DialogResult ShowError(IWin32Window frm, string message)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        /// <summary>
        /// General owned form: the caller picks the buttons and icon, and the title lookup is the
        /// same as in every other method.
        /// </summary>
        public static DialogResult Show(IWin32Window frm, string message, MessageBoxButtons button, MessageBoxIcon icon)
        {
            SpContext sp = SpContext.GetMcContext();
            string title = string.Empty;
            if (sp.SParam != null)
            {
                title = sp.SParam.ProductName;
            }
            else if (sp.SPicParam != null)
            {
                title = sp.SPicParam.ProductName;
            }
            else if (sp.SGiftParam != null)
            {
                title = sp.SGiftParam.ProductName;
            }
            else if (sp.SRecoParam != null)
            {
                // SRecoParam is checked last, so its product name appears only when the other
                // three parameter objects are all null.
                title = sp.SRecoParam.ProductName;
            }
            return MessageBox.Show(frm, message, title, button, icon);
        }
        #endregion 
    }
}
