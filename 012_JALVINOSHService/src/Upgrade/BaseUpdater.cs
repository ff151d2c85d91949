/*
 * Base for update handlers. It supplies the package file names, a recursive copy that moves only
 * program files between folders, and error reporting that writes both to the Logger and to the
 * transfer journal.
 */
using System;
using System.IO;
using System.Linq;
using JALVINO.SH.Service.Business;
using EVMETOR.SH.Trans.Contracts.DTO;

namespace JALVINO.SH.Service.Upgrade
{
    /// <summary>
    /// 更新文件类型的基类。
    /// </summary>
    public abstract class BaseUpdater
    {
        /// <summary>
        /// These package names are shared with every derived updater through protected static
        /// fields.
        /// </summary>
        protected static readonly string _branchPackageFileName = "branch.zip";
        protected static readonly string _licensePackageFileName = "license.zip";

        ///   <summary> 
        ///   Copy文件夹及其文件 
        ///   </summary> 
        ///   <param name="src">源文件夹 </param>
        ///   <param name="dest">目标文件夹 </param> 
        ///   <param name="ignoreDirNames">需要忽略的目录名称</param>
        protected void CopyDirectory(String src, String dest, params string[] ignoreDirNames)
        {
            if (!Directory.Exists(dest))
                Directory.CreateDirectory(dest);

            // Only .exe, .dll and .config files are copied, with the extension lower-cased so
            // ".DLL" counts. Folders named temp or logs in any case are skipped at every depth.
            var copyFiles = new[] { ".exe", ".dll", ".config" };
            var ignoreDirs = new[] { "temp", "logs" };
            // 目录
            foreach (var srcDir in Directory.EnumerateDirectories(src, "*", SearchOption.TopDirectoryOnly)
                .Where(d => !ignoreDirs.Contains(new DirectoryInfo(d).Name.ToLower())))
            {
                // Caller-given names are compared case-sensitively, unlike the fixed list, so
                // "Backup" does not skip "backup". The same list is passed down and applies at
                // every depth.
                if (ignoreDirNames != null && ignoreDirNames.Any(d => string.Equals(d, new DirectoryInfo(srcDir).Name, StringComparison.CurrentCulture)))
                    continue;

                String destDir = Path.Combine(dest, new DirectoryInfo(srcDir).Name);
                CopyDirectory(srcDir, destDir, ignoreDirNames);
            }

            // 文件
            foreach (var srcFile in Directory.EnumerateFiles(src, "*", SearchOption.TopDirectoryOnly)
                .Where(f => copyFiles.Contains(Path.GetExtension(f).ToLower())))
            {
                string destFile = Path.Combine(dest, Path.GetFileName(srcFile));
                // Existing files in dest are overwritten; files present only in dest are left in
                // place.
                File.Copy(srcFile, destFile, true);
            }
        } 

        /// <summary>
        /// 处理更新时出现的异常信息。
        /// </summary>
        /// <param name="error"></param>
        protected void OnError(string error, Exception exception = null)
        {
            // Without an exception the message is logged only at Info level, yet it is still
            // journalled as a failure.
            if (exception == null)
                Logger.Info(error);
            else
                Logger.Error(error, exception);

            // The journal record marks the update as failed with direction Network and the current
            // time; a stack trace is added only when an exception is given.
            var service = EVMETOREngine.Instance.Container.Get<TransJournalService>();
            var r = new DataTransLogDTO()
            {
                DisplayName = "更新",
                TableName = "",
                Error = error,
                Success = false,
                Dir = TransDirection.Network,
                TransTime = DateTime.Now,
            };
            if (exception != null)
                r.StackTrace = exception.StackTrace;
            service.SaveJournal(r);
        }
    }
}
