/*
 * Replaces the installed program files with an unpacked new version, and falls back to a backup if
 * the copy fails. It decodes the Base64-wrapped JSON form of UpdateArgument, the form that
 * PreUpgrader.StartCopy writes. CopyToNewVersion is the only entry point. It resolves and checks
 * the argument, then stops the Windows service and the processes that could lock files in d. Next
 * it copies s over d, removes the temp and unpack directories, and starts the service again.
 * Failures are reported through OnError and the logger and are not thrown. A failed copy triggers
 * a rollback from b.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace JALVINO.SH.Service.Upgrade
{
    /// <summary>
    /// 升级后器。
    /// </summary>
    public class PostUpgrader : BaseUpdater
    {
        /// <summary>
        /// Raw argument text; decoded only when CopyToNewVersion runs.
        /// </summary>
        private string _argumentContent;

        /// <summary>
        /// Set by ResolveUpdateArgument. s is the unpacked new version, d is the installed
        /// directory and b is the backup, as PreUpgrader fills them.
        /// </summary>
        private UpdateArgument _updateArgument;

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="argumentContent"></param>
        public PostUpgrader(string argumentContent)
        {
            _argumentContent = argumentContent;
        }

        /// <summary>
        /// 复制最新版本文件到程序目录。
        /// </summary>
        public void CopyToNewVersion()
        {
            // Decoding must come first, because CheckArgument and every later step read
            // _updateArgument.
            if (!ResolveUpdateArgument())
            {
                return;
            }
            if (!CheckArgument())
            {
                return;
            }
            //停止服务以及进程
            StopProcesses();
            try
            {
                //替换
                CopyDirectory(_updateArgument.s, _updateArgument.d);
            }
            catch (Exception ex)
            {
                //关闭进程并回滚
                Logger.Error(ex);
                // After a failed copy, d may hold a mix of old and new files, so it waits and then
                // restores the backup.
                OnError("升级过程中文件替换失败。", ex);
                Thread.Sleep(10000);//文件替换失败，等待10秒,再执行回滚
                                    //回滚到备份中的版本。
                try
                {
                    // The restore copies b over d. If the restore also fails, it is only reported,
                    // and the service is still started below.
                    CopyDirectory(_updateArgument.b, _updateArgument.d);
                }
                catch (Exception ers)
                {
                    Logger.Error(ers);
                    OnError("回滚过程中文件还原失败，请执行手动还原。", ers);
                }
            }
            //删除临时目录
            try
            {
                //删除临时目录。
                var tempDir = Path.Combine(_updateArgument.d, "temp");
                // The temp folder under d is removed only if it exists. Any failure in this
                // cleanup block is logged and does not stop the restart.
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
                //删除解压目录。
                Directory.Delete(_updateArgument.s, true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Reached after every copy outcome once the argument has passed its checks, including
            // after a rollback or a failed rollback.
            StartMainProcess();
        }

        /// <summary>
        /// 解析更新参数。
        /// </summary>
        /// <returns></returns>
        private bool ResolveUpdateArgument()
        {
            try
            {
                // A string that is not Base64 makes FromBase64String throw FormatException; the
                // catch turns that into false. JSON text "null" yields a null argument, which
                // CheckArgument rejects.
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(_argumentContent));
                _updateArgument = JsonConvert.DeserializeObject<UpdateArgument>(json);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OnError(string.Format("升级失败：参数解析错误。值 ：{0}", _argumentContent), ex);
                return false;
            }
        }

        /// <summary>
        /// 启动主进程。
        /// </summary>
        /// <returns></returns>
        private void StartMainProcess()
        {
            Utils.WinServiceHelper.StartupService(Constant.WinServiceName, true, 3, 30);
        }

        /// <summary>
        /// 停止进程。
        /// </summary>
        private void StopProcesses()
        {
            //停止当前服务，以及所有升级目录下的进程。
            Utils.WinServiceHelper.StopService(Constant.WinServiceName, true, 3, 30);
            // Waits five seconds after the stop request before it looks for leftover processes.
            Thread.Sleep(5000);
            //获取当前进程
            var currentProcess = Process.GetCurrentProcess();
            //杀死所有与当前进程同名的其他进程。
            var sameNameProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
            // Leaves out its own Id, so the loop never kills the process that runs this upgrade.
            var currentProcesses = sameNameProcesses.Where(p => p.Id != currentProcess.Id);
            foreach (var proc in currentProcesses)
            {
                try
                {
                    proc.Kill();

                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                // Waits one second after each kill attempt, even when Kill throws.
                Thread.Sleep(1000);
            }
            // Every process object returned by the name lookup is disposed, including the entry
            // for the current process.
            foreach (var p in sameNameProcesses)
            {
                p.Dispose();
            }

            //杀死所有exe进程
            var allProcessFiles = Directory.GetFiles(_updateArgument.d, "*.exe", SearchOption.AllDirectories);
            foreach (var procFile in allProcessFiles)
            {
                var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(procFile));
                foreach (var process in processes)
                {
                    // The same self-check applies here, so the current process is only disposed.
                    if (process.Id != currentProcess.Id)
                    {
                        try
                        {
                            process.Kill();

                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        Thread.Sleep(1000);
                    }
                    process.Dispose();
                }
            }
            currentProcess.Dispose();

            // A final three-second wait before the copy starts.
            Thread.Sleep(3000);
        }

        /// <summary>
        /// 检查参数是否有效。
        /// </summary>
        /// <returns></returns>
        private bool CheckArgument()
        {
            // A null argument reaches here when the JSON decoded to null.
            if (_updateArgument == null)
            {
                OnError("升级错误：没有参数！", null);
                return false;
            }
            if (!Directory.Exists(_updateArgument.s))
            {
                OnError("升级错误：更新源目录不存在！", null);
                return false;
            }
            if (!Directory.Exists(_updateArgument.d))
            {
                OnError("升级错误：更新目标目录不存在！", null);
                return false;
            }
            if (!Directory.Exists(_updateArgument.b))
            {
                OnError("升级错误：备份目录不存在！", null);
                return false;
            }
            // The executable name comes from the current process. For a process named "svc",
            // "svc.exe" must exist in s, d and b before anything is stopped or copied.
            var mainExeName = string.Format("{0}.exe", Process.GetCurrentProcess().ProcessName);
            if (!File.Exists(Path.Combine(_updateArgument.s, mainExeName)))
            {
                OnError(string.Format("升级错误：更新源目录不存在主程序文件：{0}", mainExeName), null);
                return false;
            }
            if (!File.Exists(Path.Combine(_updateArgument.d, mainExeName)))
            {
                OnError(string.Format("升级错误：更新目标目录不存在主程序文件：{0}", mainExeName), null);
                return false;
            }
            if (!File.Exists(Path.Combine(_updateArgument.b, mainExeName)))
            {
                OnError(string.Format("升级错误：备份目录不存在主程序文件：{0}", mainExeName), null);
                return false;
            }
            return true;
        }
    }
}
