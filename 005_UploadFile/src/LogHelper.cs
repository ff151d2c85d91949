/*
 * Appends timestamped lines to a per-day log file in a Log folder under the application base
 * directory. All callers share one static lock, and any failure while writing is swallowed, so
 * logging never throws to its callers.
 */
using System;
using System.IO;

namespace UploadFile
{
   public class LogHelper
    {
       /// <summary>
       /// Every WriteLog call on every thread shares this lock, so concurrent appends to the same
       /// daily file do not interleave.
       /// </summary>
       static Object _lock_log = new Object();

       public static void WriteLog(string strLog)
       {
           if (string.IsNullOrEmpty(strLog))
           {
               return;
           }
           FileStream fs = null;
           StreamWriter sw = null;
           lock (_lock_log)
           {
               try
               {
                   string log_folder = string.Format(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "{0}", "Log");
                   if (!Directory.Exists(log_folder))
                   {
                       Directory.CreateDirectory(log_folder);
                   }
                   // The yyyyMMdd stamp in the name starts a new file each calendar day.
                   string strLogFile = string.Format(@"{0}\UploadFile{1}.log", log_folder, DateTime.Now.ToString("yyyyMMdd"));
                   // Resets attributes such as read-only before opening for append. The check
                   // compares the whole flag set, so any value other than exactly Normal is reset.
                   if (File.Exists(strLogFile) && File.GetAttributes(strLogFile) != FileAttributes.Normal)
                   {
                       File.SetAttributes(strLogFile, FileAttributes.Normal);
                   }
                   fs = new FileStream(strLogFile, FileMode.Append, FileAccess.Write);
                   sw = new StreamWriter(fs);
                   sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + strLog);
                   sw.Close();
                   fs.Close();
               }
               catch
               {
                   if (sw != null)
                   {
                       sw.Close();
                   }
                   if (fs != null)
                   {
                       fs.Close();
                   }
               }
           }
       }
    }
}
