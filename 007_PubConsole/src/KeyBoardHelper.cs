/*
 * Applies one key from an on-screen keypad to a Windows Forms text box. The caller fills an
 * ActionSet with the target box, the key text and optional ESC, Enter and reset callbacks, then
 * passes it to SetTextValue. That method either edits the box's text and caret position or calls
 * one of the callbacks. Editing happens only when the box is enabled, writable and visible.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PubConsole
{
    public class KeyBoardHelper
    {
        public static void SetTextValue(ActionSet set)
        {
            if (set == null)
            {
                return;
            }
            TextBox txt = set.TxtInput;
            if (txt==null)
            {
                return;
            }
            // Special keys match only the exact spellings in the cases below, so "{Esc}" or
            // "RESET" reach the default branch and are typed in as text.
            switch (set.Text)
            {
                case "{BACKSPACE}":
                case "{backspace}":
                    {
                        #region//退格键
                        if (txt.Enabled && !txt.ReadOnly && txt.Visible)
                        {
                            // This is also true for an empty box with nothing selected (0 == 0),
                            // so backspace there just clears and focuses the box.
                            if (txt.SelectionLength == txt.Text.Length)
                            {
                                txt.Text = "";
                                txt.Focus();
                            }
                            else
                            {
                                if (txt.Text.Length > 0)
                                {
                                    int index = txt.SelectionStart;
                                    // At the start of the text with no selection there is nothing
                                    // to delete, so the text stays and the method returns without
                                    // refocusing the box.
                                    if (index == 0)
                                    {
                                        if (txt.SelectionLength > 0)
                                        {
                                            txt.Text = txt.Text.Remove(index, txt.SelectionLength);
                                        }
                                        txt.SelectionStart = index;
                                        return;
                                    }
                                    else
                                    {
                                        if (txt.SelectionLength > 0)
                                        {
                                            txt.Text = txt.Text.Remove(index, txt.SelectionLength);
                                            txt.SelectionStart = index + 0;
                                        }
                                        else
                                        {
                                            // With no selection, the character before the caret is
                                            // deleted: "abcd" with the caret at 2 becomes "acd"
                                            // with the caret at 1.
                                            txt.Text = txt.Text.Remove(index - 1, 1);
                                            txt.SelectionStart = index - 1;
                                        }
                                    }
                                    txt.Focus();
                                }
                            }
                        } return;
                        #endregion
                    }
                case "{ESC}":
                case "{esc}":
                    // Callbacks get a null sender and null arguments. If no callback is set the
                    // key does nothing, because break leaves the switch without reaching the
                    // text-editing default.
                    if (set.KeyESC != null)
                    {
                        set.KeyESC(null, null);
                        return;
                    }
                    break;
                case "{ENTER}":
                case "{enter}":
                    {
                        if (set.KeyEnter != null)
                        {
                            set.KeyEnter(null, null);
                            return;
                        }
                        break;
                    }
                case "reset":
                    {
                        // KeyReset acts only as a switch here: when it is set the box is cleared
                        // and focused, and when it is null the key does nothing.
                        if (set.KeyReset != null)
                        {
                            txt.Text = "";
                            txt.Focus();
                            return;
                        }
                        break;
                    }
                default:
                    {
                        if (txt.Enabled && !txt.ReadOnly && txt.Visible)
                        {
                            // Replacing the whole content, or typing into an empty box, sets the
                            // text to the key text and puts the caret after it.
                            if (txt.SelectionLength == set.TxtInput.Text.Length)
                            {
                                txt.Text = set.Text;
                                txt.SelectionStart = set.Text.Length;
                                txt.Focus();
                                return;
                            }
                            // Otherwise the selection is replaced at the caret: "abcd" with "bc"
                            // selected (start 1, length 2) and key "9" gives "a9d" with the caret
                            // at 2.
                            int index = txt.SelectionStart;
                            string temp = "";
                            if (txt.SelectionLength > 0)
                            {
                                temp = txt.Text.Remove(index, txt.SelectionLength);
                            }
                            else
                            {
                                temp = txt.Text;
                            }
                            txt.Text = temp.Insert(index, set.Text);
                            txt.Focus();
                            txt.SelectionStart = index + set.Text.Length;
                        }
                        return;
                    }
            }
        }
    }
    /// <summary>
    /// Carries one keypress to SetTextValue, which reads TxtInput, Text and the three callbacks but
    /// not Form.
    /// </summary>
    public class ActionSet
    {
        /// <summary>
        /// 当前的窗体
        /// </summary>
        public Form Form { get; set; }
        /// <summary>
        /// 输入的控件
        /// </summary>
        public TextBox TxtInput { get; set; }
        /// <summary>
        /// 用户键盘输的字段
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// These are public fields invoked with (null, null), so handlers must not rely on the
        /// sender or the key arguments.
        /// </summary>
        public Action<object,KeyEventArgs> KeyESC;
        public Action<object,KeyEventArgs> KeyEnter;
        public Action<object,KeyEventArgs> KeyReset;
    }
}
