/*
 * Collects log text in one in-memory buffer and appends it to a per-day text file under the
 * executing assembly's directory, optionally nested in subfolders. The Append methods all write
 * into that shared StringBuilder, and Write flushes it to disk or, when logging is off or Invalid
 * is set, discards it. Error skips the buffer and writes an exception chain straight to a separate
 * dated file.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace JALVINO.Mall.Service.Util
{
    public class ULog
    {
        #region 静态成员

        private static string _appPath = string.Empty;//路径

        static ULog()
        {
            // Computed once per process; every instance's folder starts from this directory.
            _appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        #endregion

        #region 构造

        public string FileName
        {
            get;
            set;
        }

        public string ErrorFileName
        {
            get;
            set;
        }

        public bool Enable
        {
            get;
            set;
        }

        public bool Invalid
        {
            get;
            set;
        }
        private string _path = string.Empty;
        private StringBuilder _cache = new StringBuilder();

        public ULog() : this(new string[0]) { }

        /// <summary>
        /// 依据传递进来的文件夹形成完整的文件位置.
        /// </summary>
        public ULog(params string[] paths)
        {
            this.FileName = "log";//defult log file name .
            this.ErrorFileName = "error";
            _path = _appPath;
            // Segments are combined in order, so ULog("logs", "mall") targets appdir\logs\mall;
            // with no arguments the assembly directory itself is used.
            for (int i = 0; i < paths.Length; ++i )
                _path = System.IO.Path.Combine(_path, paths[i]);
        }

        #endregion

        #region  记录

        /// <summary>
        /// 记录一下
        /// </summary>
        public void AppendFormat(string msg, params object[] args)
        {
            this.AppendAll(msg, false, false, args);
        }
        /// <summary>
        /// 新增一行
        /// </summary>
        public void AppendLine()
        {
            _cache.Append(Environment.NewLine);
        }
        /// <summary>
        /// 记录一行
        /// </summary>
        public void AppendLine(string msg, params object[] args)
        {
            this.AppendAll(msg, true, false, args);
        }
        /// <summary>
        /// 记录一行日期信息
        /// </summary>
        public void AppendDTLine(string msg, params object[] args)
        {
            this.AppendAll(msg, true, true, args);
        }
        /// <summary>
        /// 完整写日志
        /// </summary>
        public void AppendAll(string msg, bool newLine, bool datePrefix, params object[] args)
        {
            if (datePrefix)
                _cache.AppendFormat("[{0}] ", DateTime.Now);
            // Without arguments the message is appended verbatim, so braces in it cannot raise a
            // FormatException; with arguments they act as format placeholders.
            if (args.Length == 0)
                _cache.Append(msg);
            else
                _cache.AppendFormat(msg, args);
            if (newLine)
                _cache.Append(Environment.NewLine);
        }
        /// <summary>
        /// 将日志记录到存储介质中.
        /// </summary>
        public void Write()
        {
            // Enable defaults to false, so nothing reaches disk until it is set. Invalid is a
            // one-shot flag: it is cleared together with the buffer, so only the current batch is
            // dropped.
            if ((!Enable) || Invalid)
            {
                Invalid = false;
                _cache.Clear();
                return;
            }
            //not record the null string .
            if (_cache.Length == 0) return;

            if (!System.IO.Directory.Exists(_path))
                System.IO.Directory.CreateDirectory(_path);
            // The date in the name gives one file per calendar day, and later flushes on the same
            // day append to it.
            string fn = string.Format("{0}\\{1}({2}).txt", _path, this.FileName, DateTime.Now.ToString("yyyy-MM-dd"));
            System.IO.File.AppendAllText(fn, _cache.ToString());
            // The buffer is cleared only after the append succeeds, so if the file write throws,
            // the pending text is kept for the next Write.
            _cache.Clear();
        }
        /// <summary>
        /// 错误日志记录
        /// </summary>
        public void Error(Exception ex)
        {
            // Unlike Write, this ignores Enable and Invalid, so errors are always written.
            if (!System.IO.Directory.Exists(_path))
                System.IO.Directory.CreateDirectory(_path);
            string fn = string.Format("{0}\\{1}({2}).txt", _path, ErrorFileName, DateTime.Now.ToString("yyyy-MM-dd"));
            StringBuilder msg = new StringBuilder();
            msg.AppendFormat("[{0}]{1}", DateTime.Now, Environment.NewLine);
            Error(ex, msg);
            msg.AppendFormat("=================================================={0}", Environment.NewLine);
            System.IO.File.AppendAllText(fn, msg.ToString());
        }
        /// <summary>
        /// 错误日志记录
        /// </summary>
        private void Error(Exception ex, StringBuilder msg)
        {
            // Argument {0} is the newline, so this emits the type name, a message label, the
            // message and the stack trace on separate lines.
            msg.AppendFormat("错误类型：{1}{0}错误信息：{0}{2}{0}{3}{0}", new object[] { Environment.NewLine, ex.GetType().Name, ex.Message, ex.StackTrace });
            if (ex.InnerException != null)
            {
                msg.AppendFormat("---InnerException---{0}", Environment.NewLine);
                // Recursion walks the whole InnerException chain, marking each level, and stops at
                // the first null inner exception.
                this.Error(ex.InnerException, msg);
            }
        }
        #endregion
    }
}
