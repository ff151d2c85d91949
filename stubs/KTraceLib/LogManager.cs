// Stand-in for KTraceLib.LogManager, the in-house trace library: appends each line, with its time,
// to <application folder>/Log/<LogFile>_yyyyMMdd.log.
using System;
using System.IO;

namespace KTraceLib
{
    public class LogManager
    {
        public enum LogFile
        {
            EXCEPTION_LOG
        }

        private static readonly LogManager _instance = new LogManager();

        public static LogManager GetInstance()
        {
            return _instance;
        }

        public void WriteLog(LogFile file, string message)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (this)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, file + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }
    }
}
