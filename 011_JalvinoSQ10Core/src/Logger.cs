/*
 * Writes error, warning and info messages to log4net loggers named ErrorAppender, MessageAppender
 * and InfoAppender. The static constructor configures log4net from an XML resource embedded in
 * this assembly and then fetches the three loggers, so the configuration is applied before any
 * logging method runs. Every public overload funnels into one (string, Exception) method per
 * level, which checks whether the level is enabled and picks the log4net call from which arguments
 * are present. The DEBUG overloads write at info level only while Gvar.DEBUG is set and add a
 * timestamp.
 */
#region Using Directives

using System;
using System.Reflection;
using log4net;
using log4net.Config;

#endregion

namespace Jalvino.SQ10.Core
{
    /// <summary>
    ///     日志类
    /// </summary>
    public class Logger
    {
        /// <summary>
        ///     错误日志接口
        /// </summary>
        private static ILog errorLogger;

        /// <summary>
        ///     信息日志接口
        /// </summary>
        private static ILog infoLogger;

        /// <summary>
        ///     警告日志记录
        /// </summary>
        private static ILog warnLogger;

        /// <summary>
        ///     初始化
        /// </summary>
        static Logger()
        {
            //	先从配置文件初始化 log4Net
            ConfigLog4();
        }

        /// <summary>
        ///     从配置文件配置 log4Net
        /// </summary>
        private static void ConfigLog4()
        {
            // The resource name must match the manifest name of the embedded l4n.config file,
            // namespace prefix included, for the stream to be found.
            using (var config = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("Jalvino.SQ10.Core.l4n.config"))
            {
                XmlConfigurator.Configure(config);
            }

            // These logger names must match the loggers declared in the embedded configuration for
            // their appenders to apply.
            infoLogger = LogManager.GetLogger("InfoAppender");
            errorLogger = LogManager.GetLogger("ErrorAppender");
            warnLogger = LogManager.GetLogger("MessageAppender");
        }

        /// <summary>
        ///     记录错误信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Error(string message)
        {
            Error(message, null);
        }

        /// <summary>
        ///     记录错误信息
        /// </summary>
        /// <param name="ex">异常</param>
        public static void Error(Exception ex)
        {
            // Passing "" makes the full overload take its exception-only branch.
            Error("", ex);
        }

        /// <summary>
        ///     记录错误信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="ex">异常</param>
        public static void Error(string message = "", Exception ex = null)
        {
            // Returns early when the error level is disabled, so nothing is formatted or written.
            if (!errorLogger.IsErrorEnabled) return;

            // Message and exception are both logged when both exist, the exception alone when the
            // message is empty, and otherwise the message alone, which includes an empty message
            // with no exception.
            if (!message.IsNullOrEmpty() && ex != null) errorLogger.Error(message, ex);
            else if (message.IsNullOrEmpty() && ex != null) errorLogger.Error(ex);
            else errorLogger.Error(message);
        }

        /// <summary>
        ///     记录警告信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Warn(string message)
        {
            Warn(message, null);
        }

        /// <summary>
        ///     记录警告信息
        /// </summary>
        /// <param name="ex">异常</param>
        public static void Warn(Exception ex)
        {
            Warn("", ex);
        }

        /// <summary>
        ///     记录警告信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="ex">异常</param>
        public static void Warn(string message = "", Exception ex = null)
        {
            // Same level check and three-way choice as Error, for warnings.
            if (!warnLogger.IsWarnEnabled) return;

            if (!message.IsNullOrEmpty() && ex != null) warnLogger.Warn(message, ex);
            else if (message.IsNullOrEmpty() && ex != null) warnLogger.Warn(ex);
            else warnLogger.Warn(message);
        }

        /// <summary>
        ///     记录一般信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Info(string message)
        {
            Info(message, null);
        }

        /// <summary>
        ///     记录一般信息
        /// </summary>
        /// <param name="ex">异常</param>
        public static void Info(Exception ex)
        {
            Info("", ex);
        }

        /// <summary>
        /// Writes the exception at info level, with no message and no timestamp, and only under
        /// Gvar.DEBUG.
        /// </summary>
        public static void DEBUG(Exception ex)
        {
            if (Gvar.DEBUG)
            {
                Info(string.Empty, ex);
            }
        }


        /// <summary>
        ///     调试使用记录信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="ex">异常</param>
        public static void DEBUG(string message = "", Exception ex = null)
        {
            // A plain string argument binds to this overload rather than DEBUG(object, string),
            // because string to string is the better conversion.
            if (Gvar.DEBUG)
            {
                // The timestamp prefix is added only for a message without an exception; "x"
                // becomes the timestamp text followed by x.
                if (ex == null && !message.IsNullOrEmpty())
                    message = string.Format("当前时间戳:【 {0} 】内容: {1}", DateTime.Now.ToString(), message);
                Info(message, ex);
            }
        }

        /// <summary>
        ///     调试使用记录信息
        /// </summary>
        /// <param name="dynamicData"></param>
        /// <param name="title">Log标题回话</param>
        public static void DEBUG(object dynamicData, string title = "")
        {
            if (Gvar.DEBUG)
            {
                // The object goes through JsonKit.JSerialize, so dates appear as yyyy-MM-dd
                // HH:mm:ss inside the logged text.
                var Json = JsonKit.JSerialize(dynamicData);

                Json = string.Format("当前时间戳:【 {0} 】内容: {1}", DateTime.Now.ToString(), Json);
                // The title wraps outside the timestamp, so the line begins with the title, then
                // the time, then the JSON.
                if (!title.IsNullOrEmpty())
                    Json = string.Format("标题: 【{0}】{1}", title, Json);

                Info(Json, null);
            }
        }

        /// <summary>
        ///     记录一般信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="ex">异常</param>
        public static void Info(string message = "", Exception ex = null)
        {
            // Same level check and three-way choice as Error, for info messages.
            if (!infoLogger.IsInfoEnabled) return;

            if (!message.IsNullOrEmpty() && ex != null) infoLogger.Info(message, ex);
            else if (message.IsNullOrEmpty() && ex != null) infoLogger.Info(ex);
            else infoLogger.Info(message);
        }
    }
}
