/*
 * Holds Win32 window constants and P/Invoke declarations, plus string encryption and decryption
 * through native des3 functions in des.dll using a fixed class-level key. Both wrappers decode the
 * native output buffer as text and return an empty string on failure.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Windows.Forms;
using System.Web;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Management;

namespace PubConsole
{
    public static class GFunc
    {
        private static string _desKey = "YOUR_KEY";

        public static string AppId = "PubConsole";

        /// <summary>
        /// These are Win32 values. SW_SHOWNORMAL is used with ShowWindow; SWP_NOSIZE and SWP_NOMOVE
        /// are SetWindowPos flags that keep the window's current size and position, and they can be
        /// combined with |.
        /// </summary>
        public const int SW_SHOWNORMAL = 1;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// 加密des3
        /// </summary>
        [DllImport("des.dll", EntryPoint = "des3Encrypt")]
        public static extern int des3Encrypt(string as_src, string as_key, byte[] bEncBytes, int ai_size);

        /// <summary>
        /// 解密des3
        /// </summary>
        [DllImport("des.dll", EntryPoint = "des3Decrypt")]
        public static extern int des3Decrypt(string as_enc, string as_key, byte[] bDecBytes, int ai_size);

        /// <summary>
        /// 向指定的窗体发送消息
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, Int32 wparam, Int32 lparam);

        /// <summary>
        /// 通过窗体名称获取窗体指针
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string strclassName, string lpszWindow);

        /// <summary>
        /// 调整窗体层次 -1:top most -2：not top most
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern int SetWindowPos(IntPtr hWnd,
            int hWndlnsertAfter, int X, int Y, int cx, int cy, uint Flags);

        /// <summary>
        /// 控制窗体显示
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// 加密
        /// </summary>
        public static string StrEncrypt(string src)
        {
            try
            {
                // Output goes into a 255-byte buffer, and the same length is passed to the native
                // call. The bytes are decoded with Encoding.Default and the trailing NUL padding
                // is trimmed.
                int ai_size = 255;
                byte[] b = new byte[ai_size];
                des3Encrypt(src, _desKey, b, ai_size);
                char[] ch = { '\0' };
                String strDes = System.Text.Encoding.Default.GetString(b).TrimEnd(ch);
                return strDes;
            }
            catch (Exception ex)
            {

                // Failures, including des.dll failing to load, are logged, and the method falls
                // through to return an empty string.
                LogWriter.WriteErrLog(ex);
            }
            return "";
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string StrDecrypt(string enc)
        {
            try
            {
                // Mirrors StrEncrypt: same key, same 255-byte buffer, same decoding and the same
                // empty-string result on exception.
                int ai_size = 255;
                byte[] b = new byte[ai_size];
                des3Decrypt(enc, _desKey, b, ai_size);
                char[] ch = { '\0' };
                string strDes = System.Text.Encoding.Default.GetString(b).TrimEnd(ch);
                return strDes;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            return "";
        }
    }
}
