/*
 * Routes the service's log messages through three named log4net loggers: errors and fatal messages
 * go to one, debug output to another, and info and warnings share a third. Configuration comes
 * from log4net.config in the application base directory and is watched for edits, so appender
 * changes apply without a restart. Debug output is written only when the running engine's
 * configuration has debug mode on. The Debug methods therefore resolve the engine from its
 * container and must not be called before that container exists. WriteNewLogFile is separate: it
 * stores a block of text in its own randomly named file under Logs.
 */
using log4net;
using System;
using System.IO;
using System.Text;

namespace JALVINO.SH.Service
{
    /// <summary>
    /// 日志工具类
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Receives Error and Fatal calls; assigned once in the static constructor.
        /// </summary>
        private static readonly ILog _errorLogger;
        private static readonly ILog _debugLogger;
        /// <summary>
        /// Shared by Info and Warn, so warnings go to whatever appenders the info logger writes to.
        /// </summary>
        private static readonly ILog _infoLogger;

        /// <summary>
        /// Runs once, before the first use of any Logger member.
        /// </summary>
        static Logger()
        {
            _errorLogger = LogManager.GetLogger("errorAppender");
            _debugLogger = LogManager.GetLogger("debugAppender");
            _infoLogger = LogManager.GetLogger("infoAppender");
            // ConfigureAndWatch reloads log4net.config whenever the file changes on disk, so
            // appenders and levels can be adjusted while the service runs.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")
                ));
        }

        /// <summary> 
        /// 写详细记录方法
        /// </summary> 
        /// <param name="message">可序列化对象或字符串</param> 
        public static void Debug(object message)
        {
            // IsDebugMode is read through EVMETOREngine.Instance, which resolves from the engine's
            // static container. Calling this before EVMETOREngine.Initialize has built that container
            // fails instead of logging.
            if (EVMETOREngine.Instance.Config.IsDebugMode)
            {
                _debugLogger.Debug(message);
            }
        }

        /// <summary>
        /// 写详细记录方法
        /// </summary> 
        /// <param name="message">可序列化对象或字符串</param>
        /// <param name="ex">写此日志时的异常对象</param>
        public static void Debug(object message, Exception ex)
        {
            if (EVMETOREngine.Instance.Config.IsDebugMode)
            {
                _debugLogger.Debug(message, ex);
            }
        }

        /// <summary>
        /// 写详细记录方法
        /// </summary>
        /// <param name="format">格式化字符串</param>
        /// <param name="args">参数数组</param>
        public static void DebugFormat(string format, params object[] args)
        {
            if (EVMETOREngine.Instance.Config.IsDebugMode)
            {
                _debugLogger.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// 写错误严重级别日志方法
        /// </summary> 
        /// <param name="message">可序列化对象或字符串</param>
        public static void Error(object message)
        {
            _errorLogger.Error(message);
        }

        /// <summary>
        /// 写错误严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        /// <param name="ex">写此日志时的异常对象</param>
        public static void Error(object message, Exception ex)
        {
            _errorLogger.Error(message, ex);
        }

        /// <summary>
        /// 写错误严重级别日志方法
        /// </summary>
        /// <param name="format">格式化字符串</param>
        /// <param name="args">参数数组</param>
        public static void ErrorFormat(string format, params object[] args)
        {
            _errorLogger.ErrorFormat(format, args);
        }

        /// <summary>
        /// 写严重错误严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        public static void Fatal(object message)
        {
            _errorLogger.Fatal(message);
        }

        /// <summary>
        /// 写严重错误严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        /// <param name="ex">写此日志时的异常对象</param>
        public static void Fatal(object message, Exception ex)
        {
            _errorLogger.Fatal(message, ex);
        }

        /// <summary>
        /// 写严重错误严重级别日志方法
        /// </summary>
        /// <param name="format">格式化字符串</param>
        /// <param name="args">参数数组</param>
        public static void FatalFormat(string format, params object[] args)
        {
            _errorLogger.FatalFormat(format, args);
        }


        /// <summary>
        /// 写消息严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        public static void Info(object message)
        {
            _infoLogger.Info(message);
        }

        /// <summary>
        /// 写消息严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        /// <param name="ex">写此日志时的异常对象</param>
        public static void Info(object message, Exception ex)
        {
            _infoLogger.Info(message, ex);
        }

        /// <summary>
        ///  写消息严重级别日志方法
        /// </summary>
        /// <param name="format">格式化字符串</param>
        /// <param name="args">参数数组</param>
        public static void InfoFormat(string format, params object[] args)
        {
            _infoLogger.InfoFormat(format, args);
        }

        /// <summary>
        /// 写警告严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        public static void Warn(object message)
        {
            // Warnings go through the info logger and share its appenders; log4net still tags them
            // with the WARN level.
            _infoLogger.Warn(message);
        }

        /// <summary>
        /// 写警告严重级别日志方法
        /// </summary>
        /// <param name="message">可序列化对象或字符串</param>
        /// <param name="ex">写此日志时的异常对象</param>
        public static void Warn(object message, Exception ex)
        {
            _infoLogger.Warn(message, ex);
        }

        /// <summary>
        /// 写警告严重级别日志方法
        /// </summary>
        /// <param name="format">格式化字符串</param>
        /// <param name="args">参数数组</param>
        public static void WarnFormat(string format, params object[] args)
        {
            _infoLogger.WarnFormat(format, args);
        }

        /// <summary>
        /// Writes content to a new file under the Logs folder of the base directory and returns the
        /// bare file name, not the path, through logFileName. Example: non-empty text creates
        /// Logs\&lt;random name&gt; and logFileName holds that random name. Empty or whitespace
        /// content writes nothing and leaves logFileName empty.
        /// </summary>
        public static void WriteNewLogFile(string content, ref string logFileName)
        {
            try
            {
                // Cleared first so that callers see an empty name when empty input causes an early
                // return.
                logFileName = "";   //初始化日志文件为空
                if (string.IsNullOrWhiteSpace(content))
                    return;

                var logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(logDir))
                    Directory.CreateDirectory(logDir);

                // GetRandomFileName only produces a random name and creates nothing, so each call
                // writes a fresh file.
                logFileName = Path.GetRandomFileName();

                File.WriteAllText(Path.Combine(logDir, logFileName), content, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; logFileName keeps whatever was assigned
                // before the exception.
                Error(ex);
            }
        }
    }
}
