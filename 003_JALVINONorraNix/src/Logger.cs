/*
 * Sends errors and info messages through two named log4net loggers set up from l4n.config, and
 * separately appends timestamped lines to plain hourly text files. The static constructor runs
 * before the first member is used, so the configuration is loaded and watched before anything is
 * logged. WriteTxtLog bypasses log4net and writes directly under the application base folder.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using System.Reflection;
using System.IO;

namespace JALVINO.NorraNix
{
    public static class Logger
    {
        #region Fields
        private static readonly ILog _errorLogger;
        private static readonly ILog _infoLogger;
        private static readonly ILog _defaultLogger;
        #endregion

        #region Ctor
        static Logger()
        {
            _errorLogger = LogManager.GetLogger("ErrorLogger");
            _infoLogger = LogManager.GetLogger("InfoLogger");
            // Named after this class.
            _defaultLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // The file is reloaded whenever it changes; the relative path resolves against the
            // current working directory.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("l4n.config"));
        }
        #endregion

        /// <summary>
        /// 异常日志
        /// </summary>
        /// <param name="ex"></param>
        public static void Error(Exception ex)
        {
            _errorLogger.Error(ex);
        }
        public static void Error(string msg, Exception ex)
        {
            _errorLogger.Error(msg,ex);
        }

        /// <summary>
        /// 信息日志
        /// </summary>
        /// <param name="msg"></param>
        public static void Info(string msg)
        {
            // Every info message gets the same fixed prefix.
            string message = string.Format("消息:{0}", msg);
            _infoLogger.Info(message);
        }

        /// <summary>
        /// 写文本日志
        /// </summary>
        /// <param name="msg">文本</param>
        /// <param name="fileName">文件名称</param>
        public static void WriteTxtLog(string msg, string fileName)
        {
            // Null or whitespace-only messages write nothing; other messages are trimmed before
            // they are written.
            if (msg == null || string.IsNullOrEmpty(msg = msg.Trim()))
            {
                return;//操作记录为空不需要写文件
            }

            // Every failure is swallowed, so this method never throws to its caller.
            try
            {
                StringBuilder sbLogText = new StringBuilder();
                sbLogText.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss  "));
                sbLogText.Append(msg);

                //路径文件夹是否存在
                string strLogPath = string.Format("{0}{1}", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, fileName);
                // fileName serves both as a folder under the application base and as the file name
                // prefix.
                if (!Directory.Exists(strLogPath))
                {
                    Directory.CreateDirectory(strLogPath);
                }

                // One file per hour, e.g. fileName "pay" writes to pay\pay followed by the
                // yyyyMMddHH stamp and ".txt".
                string path = string.Format("{0}\\{1}{2}.txt", strLogPath, fileName, DateTime.Now.ToString("yyyyMMddHH"));

                using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write))
                {
                    // Lines are written in the gb2312 encoding.
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("gb2312")))
                    {
                        sw.WriteLine(sbLogText.ToString());
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }

                    fs.Close();
                    fs.Dispose();
                }

            }
            catch (Exception)
            {

            }

        }

    }
}
