/*
 * Carries out the first half of a self-upgrade inside the running service. It first fetches newer
 * POS files, then asks the server whether a newer service version exists. If the server lists a
 * license-service package, that package is updated as well. It downloads and checks the branch
 * package, unpacks it and copies the program directory to a backup. Finally it starts the
 * backed-up executable with an encoded UpdateArgument so that PostUpgrader can replace the files.
 * CheckAndStartUpdate drives the sequence and uses UpgradeConcurrencyChecker.IsUpgradeChecking as
 * a shared busy flag. CheckNewVersion fills _newVersion, which the download steps then read.
 * _updateArgument is filled step by step: d at the start, s after unpacking and b after the
 * backup.
 */
using Newtonsoft.Json;
using JALVINO.SH.Service.Infrastructure;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Extensions;
using EVMETOR.SH.Trans.Contracts.DTO;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using JALVINO.SH.Service.Business;

namespace JALVINO.SH.Service.Upgrade
{
    /// <summary>
    /// 升级前操作器。
    /// </summary>
    public class PreUpgrader : BaseUpdater
    {
        /// <summary>
        /// Service name used to look up the installed license service, its registry key and its
        /// stop and start calls.
        /// </summary>
        private const string LicenseServiceName = "EVMETORLicenseService";

        private HttpDownloader _httpDownloader;
        private ZipHelper _zipHelper;

        private UpdateArgument _updateArgument;
        /// <summary>
        /// The command-line text given to the backup executable; kept as a field so the failure
        /// message in StartCopy can include it.
        /// </summary>
        private string _postUpdateArgumentString;

        /// <summary>
        /// The server's version description; null until CheckNewVersion runs, and read by
        /// DownloadPackage and UpdateLicenseService.
        /// </summary>
        private VersionDescription _newVersion;

        /// <summary>
        /// 初始化。
        /// </summary>
        public PreUpgrader()
        {
            _httpDownloader = EVMETOREngine.Instance.Container.Get<HttpDownloader>();
            _zipHelper = new ZipHelper();
        }

        /// <summary>
        /// 检查并开启升级。
        /// </summary>
        /// <returns></returns>
        public bool CheckAndStartUpdate()
        {
            // While another check holds the flag, it returns false without doing anything.
            if (UpgradeConcurrencyChecker.IsUpgradeChecking)
            {
                return false;
            }
            UpgradeConcurrencyChecker.IsUpgradeChecking = true;
            try
            {
                // POS files are handled before the version check, so they can update even when the
                // service itself has no new version.
                DownloadPosUpdateFiles();
                if (!CheckNewVersion())
                {
                    UpgradeConcurrencyChecker.IsUpgradeChecking = false;
                    return false;
                }
                //检测到更新后等待1.5秒
                Thread.Sleep(1500);
                // d is the directory the service runs from; s and b are filled in during
                // DownloadPackage.
                _updateArgument = new UpdateArgument()
                {
                    d = AppDomain.CurrentDomain.BaseDirectory
                };
                if (!DownloadPackage())
                {
                    OnError("升级包下载失败！", null);
                    UpgradeConcurrencyChecker.IsUpgradeChecking = false;
                    return false;
                }
                // Returns true once the backup executable has been started; the file replacement
                // happens in that process, not here.
                UpgradeConcurrencyChecker.IsUpgradeChecking = false;
                return true;
            }
            catch(Exception ex)
            {
                // Any exception on the way is logged and turned into false; the finally block
                // still clears the flag.
                Logger.Error("升级错误。", ex);
                return false;
            }
            finally
            {
                // Clears the flag on every exit path, including exceptions.
                UpgradeConcurrencyChecker.IsUpgradeChecking = false;
            }
        }

        /// <summary>
        /// 检索是否有新版本。
        /// </summary>
        /// <returns></returns>
        public bool CheckNewVersion()
        {
            _newVersion = _httpDownloader.PostData<VersionDescription>("/BranchConfiguration/CheckUpdate", null, 100000);
            // An empty file list from the server means there is no update.
            if (_newVersion.Files.Count <= 0)
            {
                Logger.Debug("没有检测到新版本");
                return false;
            }
            // The branch package must be listed by name, without regard to case; a listing without
            // it is logged as an error and treated as no update.
            if (!_newVersion.Files.Any(x => string.Equals(x.Name, _branchPackageFileName, StringComparison.CurrentCultureIgnoreCase)))
            {
                Logger.Error(string.Format("升级包没有检测到数据服务程序文件:{0}", _branchPackageFileName));
                return false;
            }
            //版本检测
            var curVersion = EVMETOREngine.Instance.Version;
            // Only a strictly greater server version starts an upgrade; an equal or lower one
            // returns false.
            if (_newVersion.Version > curVersion)
            {
                Logger.DebugFormat("当前版本：{0}，检测到新版本：{1}", curVersion.ToString(), _newVersion.Version.ToString());
                return true;
            }
            Logger.Debug("没有检测到新版本");
            return false;
        }

        /// <summary>
        /// 下载升级包。
        /// </summary>
        /// <returns></returns>
        private bool DownloadPackage()
        {
            // The license service is handled before the branch package is downloaded.
            UpdateLicenseService();
            var decompressDir = string.Empty;
            var packageFile = string.Empty;
            //获取分店服务程序文件
            var fileItem = _newVersion.Files.FirstOrDefault(x => string.Equals(x.Name, _branchPackageFileName, StringComparison.CurrentCultureIgnoreCase));
            if (fileItem == null)
            {
                OnError(string.Format("升级包缺少文件：{0}", _branchPackageFileName), null);
                return false;
            }
            // Both a download link and a hash are required, because the hash is compared after the
            // download.
            if (string.IsNullOrWhiteSpace(fileItem.Link))
            {
                OnError(string.Format("{0}升级失败，缺少下载链接。", fileItem.Name), null);
                return false;
            }
            if (string.IsNullOrWhiteSpace(fileItem.Hash))
            {
                OnError(string.Format("{0}升级失败，缺少校验码。", fileItem.Name), null);
                return false;
            }
            // DownloadFile fills packageFile through ref with the local path of the downloaded
            // file.
            var isSucc = _httpDownloader.DownloadFile(fileItem.Link, ref packageFile);
            Logger.Debug(string.Format("文件：{0}下载{1}。", fileItem.Name, (isSucc ? "成功" : "失败")));
            if (!isSucc)
            {
                return false;
            }
            Thread.Sleep(500);
            //验证文件
            if (!CheckPackageFile(packageFile, fileItem))
            {
                OnError("下载的升级包文件数据错误！", null);
                return false;
            }
            //解压
            if (!DecompressPackageFile(packageFile, ref decompressDir))
            {
                // DecompressPackageFile has already reported its own failure through OnError.
                return false;
            }
            Thread.Sleep(500);
            //验证解压后目录
            if (!Directory.Exists(decompressDir))
            {
                OnError(string.Format("解压后目录{0}不存在！", decompressDir), null);
                return false;
            }
            // s is set only after the unpacked directory is confirmed to exist.
            _updateArgument.s = decompressDir;
            //备份
            var copyExe = string.Empty;
            // BackupSelf sets b and returns the path of the backed-up executable through copyExe.
            if (!BackupSelf(ref copyExe))
            {
                return false;
            }
            Thread.Sleep(500);
            // Starts the backup copy of the program with the encoded argument; from here on,
            // PostUpgrader in that process performs the replacement.
            isSucc = StartCopy(copyExe);
            if (!isSucc)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 升级许可服务。
        /// </summary>
        /// <returns></returns>
        private bool UpdateLicenseService()
		{
            // If the server lists no license package, there is nothing to do, and this counts as
            // success.
            var fileItem = _newVersion.Files.FirstOrDefault(x => string.Equals(x.Name, _licensePackageFileName, StringComparison.CurrentCultureIgnoreCase));
            if (fileItem == null)
            {
                Logger.Info("本次升级不包含许可服务内容。");
                return true;
            }
            if (string.IsNullOrWhiteSpace(fileItem.Link))
            {
                Logger.Error("许可服务升级地址为空。");
                return false;
            }
            if (string.IsNullOrWhiteSpace(fileItem.Hash))
            {
                Logger.Error("许可服务升级校验码为空。");
                return false;
            }
            var decompressDir = string.Empty;
            var packageFile = string.Empty;
            // The steps mirror the branch package: download, hash check, unpack, then confirm the
            // directory exists.
            var isSucc = _httpDownloader.DownloadFile(fileItem.Link, ref packageFile);
            Logger.Info(string.Format("文件：{0}下载{1}。", fileItem.Name, isSucc ? "成功" : "失败"));
            if (!isSucc)
            {
                return false;
            }
            Thread.Sleep(500);
            //验证文件
            if (!CheckPackageFile(packageFile, fileItem))
            {
                OnError(string.Format("下载的升级包文件{0}数据错误！", fileItem.Name), null);
                return false;
            }
            //解压
            if (!DecompressPackageFile(packageFile, ref decompressDir))
            {
                OnError(string.Format("文件{0}解压失败。", packageFile), null);
                return false;
            }
            if (!Directory.Exists(decompressDir))
            {
                OnError(string.Format("解压后目录{0}不存在！", decompressDir), null);
                return false;
            }
            Thread.Sleep(500);
            //停止服务并复制文件
            var localDir = string.Empty;
            var stopMsg = string.Empty;
            // Returns false both when the service cannot be prepared and when the installed
            // license service is already as new as the package; stopMsg says which.
            isSucc = PreformUpdateLicenseService(decompressDir, ref localDir, ref stopMsg);
            if (!isSucc)
            {
                OnError(stopMsg, null);
                return false;
            }
            Thread.Sleep(1000);
            // Copies the unpacked files over the license service's directory while it is stopped.
            CopyDirectory(decompressDir, localDir);
            Thread.Sleep(1000);
            if (Directory.Exists(decompressDir))
            {
                try
                {
                    // Removes the unpack directory; a failure is only logged.
                    Directory.Delete(decompressDir, true);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            // Restarts the license service; a start failure is reported with the exception
            // message.
            isSucc = AfterUpdateLicenseService(ref stopMsg);
            Logger.Info(string.Format("许可服务升级：{0}。{1}", isSucc ? "成功" : "失败", stopMsg));
            if (!isSucc)
            {
                OnError(stopMsg, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查本地许可服务版本，停止服务并获取其程序目录。
        /// </summary>
        /// <param name="targetDir">升级包解压目录。</param>
        /// <param name="localDir">本地许可服务程序目录。</param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool PreformUpdateLicenseService(string targetDir, ref string localDir, ref string errMsg)
        {
            // The license service must be installed as a Windows service.
            var svr = ServiceController.GetServices().FirstOrDefault(s => string.Equals(s.ServiceName, LicenseServiceName, StringComparison.CurrentCultureIgnoreCase));
            if (svr == null)
            {
                errMsg = "升级失败：许可服务未安装。";
                return false;
            }
            // Reads the service's ImagePath from the registry; the last argument is the default,
            // an empty string.
            var imagePath = RegistryHelper.ReadRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, string.Format(@"SYSTEM\CurrentControlSet\services\{0}", LicenseServiceName), "ImagePath", "");
            // Removes one leading and one trailing double quote, so "\"X:\\svc\\lic.exe\"" becomes
            // X:\svc\lic.exe for File.Exists.
            if (imagePath.StartsWith("\""))
            {
                imagePath = imagePath.Substring(1);
            }
            if (imagePath.EndsWith("\""))
            {
                imagePath = imagePath.Substring(0, imagePath.Length - 1);
            }
            if (!File.Exists(imagePath))
            {
                errMsg = string.Format("升级失败：许可服务程序文件：{0}不存在。", imagePath);
                return false;
            }
            // Version.Parse throws if the file has no parsable FileVersion; the exception passes
            // up to the catch in CheckAndStartUpdate.
            var licenseVer = System.Version.Parse(FileVersionInfo.GetVersionInfo(imagePath).FileVersion);
            // The package must contain an executable with the same file name as the installed one.
            var newFile = Path.Combine(targetDir, Path.GetFileName(imagePath));
            if (!File.Exists(newFile))
            {
                errMsg = string.Format("升级失败：升级包缺少文件{0}", imagePath);
                return false;
            }
            var newLicenseVer = System.Version.Parse(FileVersionInfo.GetVersionInfo(newFile).FileVersion);
            if (newLicenseVer <= licenseVer)
            {
                errMsg = string.Format("许可服务升级忽略：升级包版本{0}，本地版本{1}已是最新。", newLicenseVer.ToString(), licenseVer.ToString());
                return false;
            }
            //停止服务。
            if (!WinServiceHelper.StopServiceMandatory(LicenseServiceName))
            {
                errMsg = "升级失败：许可服务无法停止，不能执行下一步文件替换。";
                return false;
            }
            //退出程序目录下所有应用程序
            var allProcessFiles = Directory.GetFiles(Path.GetDirectoryName(imagePath), "*.exe", SearchOption.AllDirectories);
            // Kills every running process whose name matches any executable found under the
            // service's directory tree, so the copy can overwrite files.
            foreach (var procFile in allProcessFiles)
            {
                var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(procFile));
                foreach (var process in processes)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                    process.Dispose();
                    // Waits one second after each process, whether or not Kill succeeded.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
            // localDir is assigned only on success; the caller copies into it.
            localDir = Path.GetDirectoryName(imagePath);
            return true;
        }

        /// <summary>
        /// 启动许可服务。
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool AfterUpdateLicenseService(ref string errMsg)
        {
            try
            {
                WinServiceHelper.StartupService(LicenseServiceName, true, 3, 30);
            }
            catch (Exception ex)
            {
                errMsg = "升级失败：许可服务未重启成功。异常信息：" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证升级包文件
        /// </summary>
        /// <param name="packageFile"></param>
        /// <param name="fileItem"></param>
        /// <returns></returns>
        private bool CheckPackageFile(string packageFile, FileItem fileItem)
        {
            if (fileItem == null)
            {
                return false;
            }
            // A missing downloaded file fails the check before any hash is computed.
            var fileInfo = new FileInfo(packageFile);
            var isExist = fileInfo.Exists;
            if (!isExist)
            {
                return false;
            }
            // The server hash is compared with the file's MD5 text without regard to case.
            if (!string.Equals(fileInfo.MD5File(1024), fileItem.Hash, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            Logger.Info(string.Format("升级包{0}校验通过。", fileItem.Name));
            return true;
        }

        /// <summary>
        /// 解压升级文件
        /// </summary>
        /// <param name="packageFile"></param>
        /// <param name="decompressDir"></param>
        /// <returns></returns>
        private bool DecompressPackageFile(string packageFile, ref string decompressDir)
        {
            try
            {
                if (!File.Exists(packageFile))
                    return false;
                //解压缩到一个临时目录下
                decompressDir = Path.Combine(Path.GetTempPath(), string.Format("{0}", Path.GetFileNameWithoutExtension(packageFile)));
                if (Directory.Exists(decompressDir))
                {
                    // Clears any earlier folder of that name, so files from an earlier run do not
                    // mix with the new ones.
                    Directory.Delete(decompressDir, true);
                }
                var decompressed = _zipHelper.DecompressFile(packageFile, decompressDir, "");
                if (!decompressed)
                {
                    // A failed unpack is reported here, and the false result is still returned
                    // below.
                    OnError("升级包解压失败！", null);
                }
                Logger.Debug("升级包解压完成。");
                return decompressed;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OnError("升级包解压失败:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 备份升级程序
        /// </summary>
        /// <param name="copyExe"></param>
        /// <returns></returns>
        private bool BackupSelf(ref string copyExe)
        {
            try
            {
                var sourceDir = AppDomain.CurrentDomain.BaseDirectory;
                // The backup goes to a temp folder named after the application name without its
                // extension, with "_backup" added.
                var backupDir = Path.Combine(Path.GetTempPath(), string.Format("{0}_backup", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.SetupInformation.ApplicationName)));
                if (Directory.Exists(backupDir))
                {
                    // An old backup is deleted first, so the folder holds only this run's copy.
                    Directory.Delete(backupDir, true);
                }
                CopyDirectory(sourceDir, backupDir, new[] { "pos" });
                // The backed-up executable has the current process's name; PostUpgrader later
                // checks for that name in all three directories.
                copyExe = Path.Combine(backupDir, string.Format("{0}.exe", Process.GetCurrentProcess().ProcessName));
                if (!Directory.Exists(backupDir))
                    return false;
                //备份完成
                _updateArgument.b = backupDir;
                if (!File.Exists(copyExe))
                {
                    Logger.Error("备份后缺少程序主文件。");
                    return false;
                }
                Logger.Debug("程序备份完成。");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OnError("备份失败:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 开始备份
        /// </summary>
        /// <param name="copyExe"></param>
        private bool StartCopy(string copyExe)
        {
            try
            {
                if (!File.Exists(copyExe))
                {
                    return false;
                }
                string args = JsonConvert.SerializeObject(_updateArgument);
                string target = Convert.ToBase64String(Encoding.UTF8.GetBytes(args));
                // For example, the JSON {"s":…,"d":…,"b":…} becomes UTF-8 Base64 text, and the
                // arguments become "-Upgrade <base64>", because the enum's ToString gives the
                // member name.
                _postUpdateArgumentString = string.Format("-{0} {1}", BootType.Upgrade.ToString(), target);
                var proc = new ProcessStartInfo
                {
                    FileName = copyExe,
                    CreateNoWindow = true,
                    Arguments = _postUpdateArgumentString
                };
                // The new process is not waited on; after a one-second pause the method reports
                // success.
                Process.Start(proc);
                Thread.Sleep(TimeSpan.FromSeconds(1));
                Logger.Info(string.Format("升级启动成功，参数：{0}", _postUpdateArgumentString));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OnError(string.Format("启动升级复制失败:{0}数据:{1}", ex.Message, _postUpdateArgumentString), ex);
                return false;
            }
        }

        /// <summary>
        /// 比较pos文件版本。
        /// </summary>
        private static int ComparePosVersion(string x, string y)
        {
            System.Version vx, vy;
            // When both strings parse as versions, the comparison is numeric per component, so
            // "1.10" is greater than "1.9".
            if (System.Version.TryParse(x, out vx) && System.Version.TryParse(y, out vy))
            {
                return vx.CompareTo(vy);
            }
            // Otherwise it falls back to a culture-sensitive string comparison, where null sorts
            // before any string.
            return string.Compare(x, y);
        }

        /// <summary>
        /// 下载pos端升级文件。
        /// </summary>
        private void DownloadPosUpdateFiles()
        {
            var service = EVMETOREngine.Instance.Container.Get<PosVersionService>();
            // Asks the server for the POS file list; an empty list leaves the local POS folder as
            // it is.
            var versionResult = _httpDownloader.PostData<VersionDescription>("/BranchConfiguration/CheckPosUpdate", null, 100000);
            if(versionResult.Files.Count <= 0)
            {
                return;
            }
            // Returns the temp path of a downloaded file whose MD5 matches item.Hash. It returns
            // an empty string for a missing link, a failed download, a missing file or a hash
            // mismatch.
            Func<FileItem, string> downloadFile = (FileItem item) =>
            {
                var tempFile = string.Empty;
                if (string.IsNullOrEmpty(item.Link))
                {
                    Logger.Error(string.Format("文件[{0}]没有下载地址。", item.Name));
                    return string.Empty;
                }
                if (_httpDownloader.DownloadFile(item.Link, ref tempFile))
                {
                    var fileInfo = new FileInfo(tempFile);
                    var isExist = fileInfo.Exists;
                    if (!isExist)
                    {
                        return string.Empty;
                    }
                    if (!string.Equals(fileInfo.MD5File(1024), item.Hash, StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Empty;
                    }
                    Logger.Debug(string.Format("POS文件：{0}下载成功，版本：{1}。", item.Name, item.Ver));
                    return tempFile;
                }
                return string.Empty;
            };
            // Keeps only files whose server version is greater than the local version that
            // PosVersionService reports for the same name.
            var newFiles = versionResult.Files.Where(f =>
            {
                var currentVersion = service.GetCurrentPosVersion(f.Name);
                return ComparePosVersion(f.Ver, currentVersion) > 0;
            }).ToList();
            if (newFiles.Count <= 0)
            {
                return;
            }
            // The POS folder is deleted and created again, so it holds only this round's
            // downloads; a delete failure is only logged.
            var rootPath = HttpDownloader.PosVerDir;
            if (Directory.Exists(rootPath))
            {
                try
                {
                    Directory.Delete(rootPath, true);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            newFiles.ForEach(newFile =>
            {
                var tempFile = downloadFile(newFile);
                // File.Exists on an empty string is false, so failed downloads are skipped here.
                if (File.Exists(tempFile))
                {
                    // The destination keeps the temp file's name, not item.Name; an existing file
                    // with that name is replaced.
                    var destFile = Path.Combine(rootPath, Path.GetFileName(tempFile));
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Move(tempFile, destFile);
                }
            });
            // ver.json stores the full server description, including files that were not newer and
            // were not downloaded.
            var jsver = JsonConvert.SerializeObject(versionResult, Formatting.Indented);
            File.WriteAllText(Path.Combine(rootPath, "ver.json"), jsver, Encoding.UTF8);
        }
    }

    /// <summary>
    /// 升级参数。
    /// </summary>
    public class UpdateArgument
    {
        /// <summary>
        /// 新版本文件路径。
        /// </summary>
        public string s { get; set; }

        /// <summary>
        /// 已安装旧版本文件路径。
        /// </summary>
        public string d { get; set; }

        /// <summary>
        /// 备份路径。
        /// </summary>
        public string b { get; set; }
    }
}
