/*
 * Appends diagnostic text to daily log files under a ScaleLog folder: full exception reports
 * through WriteErrLog, or single trimmed lines through WriteLogData. Both methods take the base
 * directory from appDir, falling back to the application's startup path when it is empty. They
 * create the folder and file as needed and write UTF-8 bytes in append mode. Every I/O error is
 * caught and dropped, so a logging call never throws back into its caller.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace PubScaleUpgrade
{
    internal static class LogWriter
    {
        /// <summary>
        /// Serializes WriteErrLog calls within this process so two error reports are not
        /// interleaved in the same file; WriteLogData does not take this lock.
        /// </summary>
        private static Object lockFlag = new Object();
        /// <summary>
        /// Base directory for both logs; set it before logging to redirect output, or leave it
        /// empty to use Application.StartupPath. It must stay non-null, because the Length check
        /// would otherwise throw inside the try and the entry would be dropped.
        /// </summary>
        internal static String appDir = String.Empty;
        internal static void WriteErrLog(Exception ex)
        {
            // A null exception writes nothing.
            if (ex != null)
            {
                lock (LogWriter.lockFlag)
                {
                    FileStream fsLog = null;
                    try
                    {
                        String strLogFolder = String.Empty;
                        if (LogWriter.appDir.Length > 0)
                        {
                            strLogFolder = Path.Combine(LogWriter.appDir, "ScaleLog\\ErrLog");
                        }
                        else
                        {
                            strLogFolder = Path.Combine(Application.StartupPath, "ScaleLog\\ErrLog");
                        }
                        // The file name is the current date as eight digits followed by
                        // Upgrade.log, so entries roll over to a new file each day.
                        String strLogFile = Path.Combine(strLogFolder, DateTime.Now.ToString("yyyyMMdd") + "Upgrade.log");
                        if (!Directory.Exists(strLogFolder))
                        {
                            Directory.CreateDirectory(strLogFolder);
                        }
                        if (!File.Exists(strLogFile))
                        {
                            fsLog = File.Create(strLogFile);
                        }
                        else
                        {
                            // Clearing attributes removes a read-only flag that would make the
                            // append open fail.
                            File.SetAttributes(strLogFile, FileAttributes.Normal);
                            fsLog = File.Open(strLogFile, FileMode.Append);
                        }
                        if (fsLog != null)
                        {
                            StringBuilder sbData = new StringBuilder();
                            // Each entry holds the time to milliseconds, the exception type,
                            // message, failing method name and stack trace; any empty part is left
                            // blank after its heading.
                            sbData.Append("出现时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
                            sbData.Append("\r\n异常类型：" + ex.GetType().ToString());
                            sbData.Append("\r\n异常信息：\r\n");
                            if (!String.IsNullOrEmpty(ex.Message))
                            {
                                sbData.Append(ex.Message);
                            }
                            sbData.Append("\r\n异常方法：\r\n");
                            if (ex.TargetSite != null && !String.IsNullOrEmpty(ex.TargetSite.Name))
                            {
                                sbData.Append(ex.TargetSite.Name);
                            }
                            sbData.Append("\r\n异常堆栈：\r\n");
                            if (!String.IsNullOrEmpty(ex.StackTrace))
                            {
                                sbData.Append(ex.StackTrace);
                            }
                            // Only the first level of InnerException is written; exceptions nested
                            // deeper are not reported.
                            if (ex.InnerException != null)
                            {
                                sbData.Append("\r\nInnerException异常信息：\r\n");
                                if (!String.IsNullOrEmpty(ex.InnerException.Message))
                                {
                                    sbData.Append(ex.InnerException.Message);
                                }
                                sbData.Append("\r\nInnerException异常方法：\r\n");
                                if (ex.InnerException.TargetSite != null && !String.IsNullOrEmpty(ex.InnerException.TargetSite.Name))
                                {
                                    sbData.Append(ex.InnerException.TargetSite.Name);
                                }
                                sbData.Append("\r\nInnerException异常堆栈：\r\n");
                                if (!String.IsNullOrEmpty(ex.InnerException.StackTrace))
                                {
                                    sbData.Append(ex.InnerException.StackTrace);
                                }
                            }
                            // The dashed line and blank line separate consecutive entries in the
                            // same daily file.
                            sbData.Append("\r\n--------------------------------------------------------------------\r\n\r\n");
                            // Encoding.GetBytes adds no byte-order mark, so appended entries never
                            // put one in the middle of the file.
                            byte[] bData = Encoding.UTF8.GetBytes(sbData.ToString());
                            fsLog.Write(bData, 0, bData.Length);
                            fsLog.Flush();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Closing is guarded separately so a failure here also never escapes the
                        // logger.
                        try
                        {
                            if (fsLog != null)
                            {
                                fsLog.Close();
                                fsLog.Dispose();
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }
        internal static void WriteLogData(String strMsg)
        {
            // Null, empty and whitespace-only messages are ignored; others are written trimmed,
            // one per line.
            if (strMsg != null && !String.IsNullOrEmpty(strMsg.Trim()))
            {
                FileStream fsData = null;
                try
                {
                    String strLogFolder = String.Empty;
                    if (LogWriter.appDir.Length > 0)
                    {
                        strLogFolder = Path.Combine(LogWriter.appDir, "ScaleLog\\Log");
                    }
                    else
                    {
                        strLogFolder = Path.Combine(Application.StartupPath, "ScaleLog\\Log");
                    }
                    // Plain messages go to a separate daily file ending in Upgrade.txt under
                    // ScaleLog\Log, apart from the error log.
                    String strLogFile = Path.Combine(strLogFolder, DateTime.Now.ToString("yyyyMMdd") + "Upgrade.txt");
                    if (!Directory.Exists(strLogFolder))
                    {
                        Directory.CreateDirectory(strLogFolder);
                    }
                    if (!File.Exists(strLogFile))
                    {
                        fsData = File.Create(strLogFile);
                    }
                    else
                    {
                        File.SetAttributes(strLogFile, FileAttributes.Normal);
                        fsData = File.Open(strLogFile, FileMode.Append);
                    }
                    if (fsData != null)
                    {
                        StringBuilder sbData = new StringBuilder();
                        sbData.Append(strMsg.Trim() + "\r\n");
                        byte[] bData = Encoding.UTF8.GetBytes(sbData.ToString());
                        fsData.Write(bData, 0, bData.Length);
                        fsData.Flush();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        if (fsData != null)
                        {
                            fsData.Close();
                            fsData.Dispose();
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }
    }
}
