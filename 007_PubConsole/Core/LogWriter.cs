using System;
using System.IO;
using System.Text;

namespace PubConsole
{
    /// <summary>
    /// 日志: appDir\Log\yyyyMMdd.log (appDir为空时用程序目录); 异常写入 Log\ErrLog.
    /// WriteLog 的 isDebug 为true时只在记录POS出入参(PubDebug.txt)时写入.
    /// </summary>
    public static class LogWriter
    {
        private static object lockFlag = new object();
        public static string appDir = string.Empty;
        public static bool _isRecordPosIoParam = false;

        private static string LogFolder
        {
            get
            {
                string dir = string.IsNullOrEmpty(appDir) ? AppDomain.CurrentDomain.BaseDirectory : appDir;
                return Path.Combine(dir, "Log");
            }
        }

        public static void WriteLog(string msg, bool isDebug = false)
        {
            if (isDebug && !_isRecordPosIoParam)
                return;
            Write(LogFolder, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + " " + msg + "\r\n");
        }

        public static void WriteErrLog(Exception ex)
        {
            if (ex == null)
                return;
            StringBuilder sbData = new StringBuilder();
            sbData.Append("出现时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
            sbData.Append("\r\n异常类型：" + ex.GetType().ToString());
            sbData.Append("\r\n异常信息：" + ex.Message);
            sbData.Append("\r\n异常堆栈：\r\n" + ex.StackTrace);
            if (ex.InnerException != null)
                sbData.Append("\r\nInnerException异常信息：" + ex.InnerException.Message);
            sbData.Append("\r\n\r\n");
            Write(Path.Combine(LogFolder, "ErrLog"), sbData.ToString());
        }

        /// <summary>
        /// 删除days天前的日志文件
        /// </summary>
        public static void DelLogFile(int days)
        {
            lock (lockFlag)
            {
                try
                {
                    if (!Directory.Exists(LogFolder))
                        return;
                    DateTime limit = DateTime.Now.Date.AddDays(-days);
                    foreach (string file in Directory.GetFiles(LogFolder, "*.log", SearchOption.AllDirectories))
                    {
                        if (File.GetLastWriteTime(file) < limit)
                            File.Delete(file);
                    }
                }
                catch
                {
                }
            }
        }

        private static void Write(string folder, string text)
        {
            lock (lockFlag)
            {
                try
                {
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), text, Encoding.UTF8);
                }
                catch
                {
                }
            }
        }
    }
}
