/*
 * Upgrades or restores the scale application's files, driven entirely by a JSON payload that the
 * argument constructor decrypts from the first command-line argument. When the form is first
 * shown, its handler parses that JSON. In restore mode it copies the upgradebak snapshot back. In
 * upgrade mode it snapshots the program files, then downloads each zip package, checks it against
 * its MD5 and extracts it over the working directory, rolling back from the snapshot if applying
 * fails. All work runs on the UI thread, so the progress bar is repainted through Refresh and
 * DoEvents. The handler then starts the main program with the InitJson text and kills its own
 * process.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using EVMETOR.ElectronicScale.Upgrade.Properties;

namespace PubScaleUpgrade
{
    internal partial class FrmUpgrade : Form
    {
        /// <summary>
        /// Held around the delete-then-move that puts a verified download at its final zip name, so
        /// those two steps run as one unit against any other holder of the lock.
        /// </summary>
        private readonly object fileLock = new object();

        /// <summary>
        /// Resolved against the process working directory rather than the executable's folder;
        /// NewVer is written here only after the main package has been applied.
        /// </summary>
        private string iniFile = Path.Combine(Environment.CurrentDirectory, "ElectronicScale.INI");
        /// <summary>
        /// Taken from the InitJson key in upgrade mode and passed to the main program by RunMain;
        /// it stays empty in restore mode, so the main program then starts without arguments.
        /// </summary>
        private string initJson = string.Empty;
        private string startupJson = string.Empty;
        /// <summary>
        /// Proxy address from the "proxy" key; when empty, HttpGetFile leaves the request's default
        /// proxy in place.
        /// </summary>
        private string downProxy = string.Empty;

        /// <summary>
        /// File name of the main program, combined with the working directory in RunMain; the Shown
        /// handler must set it before RunMain runs.
        /// </summary>
        private string mainExe = string.Empty;

        /// <summary>
        /// Builds the form without a startup payload; only the other constructor fills startupJson,
        /// which the Shown handler parses.
        /// </summary>
        internal FrmUpgrade()
        {
            InitializeComponent();
        }

        internal FrmUpgrade(string[] parm)
        {
            InitializeComponent();
            // parm must hold at least one element; its first entry is decrypted into the JSON text
            // that drives the whole run.
            this.startupJson = Gfunc.DESDecrypt(parm[0], "DES_KEY_PLACEHOLDER");
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
        }

        private void FrmUpgrade_Load(object sender, EventArgs e)
        {
        }

        private void FrmUpgrade_Shown(object sender, EventArgs e)
        {
            // Paints the form before the long blocking work begins; without this the window could
            // stay blank until the first DoEvents call.
            this.Refresh();

            string downURL = string.Empty;      //更新包下载地址
            string newVer = string.Empty;       //升级新版本
            string MD5 = string.Empty;          //更新包MD5
            string savePath = string.Empty;     //下载到目录
            string downURLDll = string.Empty;      //更新包下载地址
            string savePathDll = string.Empty;     //下载到目录
            string newVerDll = string.Empty;       //升级新版本
            string MD5Dll = string.Empty;          //更新包MD5

            // Keys missing from the JSON read as null through the dynamic object, which is why
            // each read below falls back with ?? string.Empty.
            dynamic json = JsonConvert.DeserializeObject<dynamic>(this.startupJson);

            // A RestoreUpgrade value of "1" selects restore mode; any other value, or a missing
            // key, leads to an upgrade.
            if (json.RestoreUpgrade == "1")
            {
                label1.Text = "正在还原电子秤...";
                label1.Refresh();
            }

            Thread.Sleep(500);
            // The ?? operator covers a missing key, and the check below covers a key present with
            // an empty string; both cases end with the default executable name.
            mainExe = json.mainexe ?? "EVMETOR.ElectronicScale.exe";
            if (string.IsNullOrEmpty(mainExe))
            {
                mainExe = "EVMETOR.ElectronicScale.exe";
            }

            if (json.RestoreUpgrade == "1")
            {
                // Restore mode skips backup and downloads but still falls through to RunMain, so
                // the main program starts from the restored files.
                this.Restore();
            }
            else
            {
                downURL = json.downURL ?? string.Empty;
                newVer = json.newVer ?? string.Empty;
                MD5 = json.MD5 ?? string.Empty;
                savePath = json.savePath ?? string.Empty;

                initJson = json.InitJson ?? string.Empty;

                downURLDll = json.downURLDll ?? string.Empty;
                savePathDll = json.savePathDll ?? string.Empty;
                newVerDll = json.newVerDll ?? string.Empty;
                MD5Dll = json.MD5Dll ?? string.Empty;

                downProxy = json.proxy ?? string.Empty;

                // Runs before any download, so upgradebak holds the files as they were before this
                // run; every Restore call below depends on that snapshot.
                this.Backup();

                // An empty downURL skips only the main package; the DLL packages below are still
                // processed.
                if (!string.IsNullOrEmpty(downURL))
                {
                    if (this.HttpGetFile(downURL, savePath, "EVMETORElectronicScale.zip", newVer, MD5))
                    {
                        // ApplyUpdateZip also returns false when the new files were copied but
                        // cleanup of the download folder failed, so Restore can roll back a copy
                        // that had already succeeded.
                        if (!this.ApplyUpdateZip(savePath, "EVMETORElectronicScale.zip"))
                        {
                            this.Restore();
                        }
                        else if (!string.IsNullOrEmpty(downURL))
                        {
                            // Records the new version only after the main package has been
                            // downloaded, verified and applied.
                            Gfunc.SIIniFile.SetLocalSysParam("app_env", "NewVer", newVer, iniFile);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(downURLDll))
                {
                    // Three parallel comma-separated lists. For example, downURLDll "u1,u2",
                    // MD5Dll "m1,m2" and newVerDll "v1,v2" give two downloads, (u1,v1,m1) then
                    // (u2,v2,m2). MD5Dll and newVerDll need at least as many entries as there are
                    // URLs.
                    string[] urlsDll  = downURLDll.Split(',');
                    string[] md5sDll = MD5Dll.Split(',');
                    string[] versionsDll = newVerDll.Split(',');
                    for (int i = 0; i < urlsDll.Length; i++)
                    {
                        // Every package reuses the name scaledll.zip, and ApplyUpdateZip removes
                        // it after extraction, so each pass starts without the previous zip.
                        if (this.HttpGetFile(urlsDll[i], savePathDll, "scaledll.zip", versionsDll[i], md5sDll[i]))
                        {
                            if (!this.ApplyUpdateZip(savePathDll, "scaledll.zip"))
                            {
                                // A failed DLL package rolls back to the snapshot, but the loop
                                // goes on with the next URL.
                                this.Restore();
                            }
                        }
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }
            }

            RunMain();

            // Ends the updater right after the launch attempt, whether or not the main program
            // actually started.
            Process.GetCurrentProcess().Kill();
        }

        internal void RunMain()
        {
            Process process = new Process();
            process.StartInfo.UseShellExecute = true;
            // Resolved against the working directory, like iniFile, not against the updater's own
            // folder.
            process.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, mainExe);
            if (!File.Exists(process.StartInfo.FileName))
            {
                // After this message the caller still kills the process, so the user must start
                // the main program by hand.
                MessageBox.Show(string.Format("{0}不存在，不能自动打开主程序，请手工打开。",process.StartInfo.FileName));
                return;
            }
            // Escapes each double quote with a backslash so the JSON keeps its quotes through
            // Windows command-line parsing; {"a":"b"} is passed as {\"a\":\"b\"}.
            process.StartInfo.Arguments = this.initJson.Replace("\"","\\\"");
            process.Start();
        }

        private bool HttpGetFile(string downURL, string downPath, string updateZipName, string downVer, string downZipMD5)
        {
            FileStream fs = null;
            HttpWebRequest hwr = null;

            try
            {
                long rangeStart = 0;
                string zipPath = Path.Combine(downPath, updateZipName);
                // The temporary name is updateZipName followed by 14 digits of local time, so a
                // partial or corrupt download never replaces the last good zip.
                string downfileName = Path.Combine(downPath, updateZipName + DateTime.Now.ToString("yyyyMMddHHmmss"));
                if (!Directory.Exists(downPath))
                {
                    Directory.CreateDirectory(downPath);
                }

                LogWriter.WriteLogData("下载 升级文件 开始 " + this.downProxy);
                fs = File.Create(downfileName);
                hwr = (HttpWebRequest)WebRequest.Create(downURL);

                if (!string.IsNullOrEmpty(downProxy))
                {
                    try
                    {
                        WebProxy proxy = new WebProxy(downProxy);
                        hwr.Proxy = proxy;
                    }
                    catch { }
                }

                hwr.Method = "GET";
                hwr.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                // HttpTimeOut gives 30, so the response must arrive within 30,000 ms; each stream
                // read or write may then take up to 2,700,000 ms (45 minutes).
                hwr.Timeout = 1000 * HttpTimeOut();
                hwr.ReadWriteTimeout = 45 * 60 * 1000;
                if (rangeStart > 0)
                {
                    hwr.AddRange(rangeStart);
                }

                using (WebResponse wr = hwr.GetResponse())
                {
                    using (Stream rs = wr.GetResponseStream())
                    {
                        byte[] b = new byte[4096];
                        int i;
                        int nPos = 0;
                        while ((i = rs.Read(b, 0, b.Length)) > 0)
                        {
                            fs.Write(b, 0, i);
                            nPos += i;
                            // ContentLength is -1 when the server sends no length; the download
                            // still completes, but the progress display stays unchanged. With
                            // 1,000,000 bytes expected and 250,000 read, progress is 25.
                            if (wr.ContentLength > 0)
                            {
                                decimal progress = Math.Round(Convert.ToDecimal(nPos) / Convert.ToDecimal(wr.ContentLength) * 100, 0);
                                label2.Text = progress.ToString() + "%";
                                pgbLen.Value = (int)progress;
                            }
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                System.Windows.Forms.Application.DoEvents();
                // The file is flushed and closed before hashing so the hash covers every byte;
                // setting fs to null stops the catch block from closing it a second time.
                fs.Flush();
                fs.Close();
                fs = null;

                // The comparison is ordinal and case-sensitive, and GetMd5Hash yields uppercase
                // hex, so the expected MD5 must be 32 uppercase hex characters.
                if (!GetMd5Hash(downfileName).Equals(downZipMD5))
                {
                    LogWriter.WriteLogData("下载 升级文件 失败, Zip包验证失败");
                    // On a mismatch only the temporary file is removed; an earlier zip at zipPath
                    // is left untouched.
                    File.Delete(downfileName);
                    return false;
                }

                lock (fileLock)
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                    File.Move(downfileName, zipPath);
                }

                LogWriter.WriteLogData("下载  完成！");
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                catch { }
                if (hwr != null)
                {
                    hwr.Abort();
                }
                LogWriter.WriteErrLog(new Exception("下载 升级文件 异常:" + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// BitConverter gives pairs such as "9E-10-7D", which become "9E107D" once the dashes are
        /// removed; any error is swallowed and the empty string is returned.
        /// </summary>
        private string GetMd5Hash(string fname)
        {
            string md5 = string.Empty;

            try
            {
                using (System.Security.Cryptography.MD5 md5Hash = new System.Security.Cryptography.MD5CryptoServiceProvider())
                {
                    using (FileStream fs = new FileStream(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        md5 = BitConverter.ToString(md5Hash.ComputeHash(fs));
                        fs.Close();
                    }
                }
                md5 = md5.Replace("-", "");
            }
            catch
            {

            }

            return md5;
        }

        /// <summary>
        /// The value is in seconds; HttpGetFile multiplies it by 1000 for the request timeout.
        /// </summary>
        private int HttpTimeOut()
        {
            return 30;
        }

        private bool ApplyUpdateZip(string downPath, string updateZipName)
        {
            string zipPath = Path.Combine(downPath, updateZipName);
            //解压文件
            string updatePath = string.Empty;
            if (File.Exists(zipPath))
            {
                updatePath = Path.Combine(downPath, "ExtractTemp");
                try
                {
                    this.ExtractZipUpdate(zipPath, updatePath);

                    //替换文件
                    this.DirectoryCopy(updatePath, Environment.CurrentDirectory, true);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(new Exception("替换 升级文件 异常:" + ex.Message));
                    return false;
                }
            }

            string[] fileArray;
            // Deletes only top-level files, including the zip itself; a single file that can't be
            // deleted makes the method return false even though the new files are already in
            // place.
            fileArray = Directory.GetFiles(downPath);
            // Delete the files in the directory.
            if (fileArray != null && fileArray.Length != 0)
            {
                foreach (string file in fileArray)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            // Top-level extracted files are removed, while subdirectories of ExtractTemp remain
            // until the next extraction clears the folder.
            fileArray = Directory.GetFiles(updatePath);
            // Delete the files in the directory.
            if (fileArray != null && fileArray.Length != 0)
            {
                foreach (string file in fileArray)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void ExtractZipUpdate(string updateZipPath, string updatePath)
        {
            try
            {
                // Clears the previous extraction first so stale files are not copied again; a
                // failure to delete is ignored and extraction goes ahead.
                if (Directory.Exists(updatePath))
                {
                    Directory.Delete(updatePath, true);
                }
            }
            catch { }

            var zip = new FastZip();
            zip.ExtractZip(updateZipPath, updatePath, string.Empty);
        }

        /// <summary>
        /// Copies with overwrite, recreating the source's subdirectory structure under destDirName
        /// through recursion; files copied before an exception stay in place.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new System.IO.DirectoryNotFoundException(

                    "目录不存在：" + sourceDirName);
            }

            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
            }

            System.IO.FileInfo[] srcFiles = dir.GetFiles();
            foreach (System.IO.FileInfo srcFile in srcFiles)
            {
                string temppath = System.IO.Path.Combine(destDirName, srcFile.Name);

                // Allows ten attempts one second apart, about ten seconds in all, for a locked
                // target file; after the tenth failure icopyTime reaches 0.
                int icopyTime = 10;
                while (true)
                {
                    try
                    {
                        srcFile.CopyTo(temppath, true);
                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                        icopyTime--;
                        if (icopyTime <= 0)
                        {
                            //升级程序自己的文件运行中被占用，同还原时一样跳过
                            if (srcFile.Name.Equals("ICSharpCode.SharpZipLib.dll", System.StringComparison.CurrentCultureIgnoreCase)
                                || srcFile.Name.Equals("Newtonsoft.Json.dll", System.StringComparison.CurrentCultureIgnoreCase)
                                || srcFile.Name.Equals("EVMETOR.ElectronicScale.Upgrade.exe", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                // These three files are skipped because this running updater is
                                // using them; any other file that still fails is rethrown, and
                                // ApplyUpdateZip then returns false.
                                break;
                            }
                            throw;
                        }
                    }
                }
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    this.DirectoryCopy(subDir.FullName, System.IO.Path.Combine(destDirName, subDir.Name), copySubDirs);
                }
            }
        }

        private void Backup()
        {
            try
            {
                string binPath = AppDomain.CurrentDomain.BaseDirectory;
                // Placed under the executable's own folder, which can differ from the working
                // directory the updates are copied into.
                string bakPath = Path.Combine(binPath, "upgradebak");

                if (Directory.Exists(bakPath))
                {
                    // Recreated on every run, so the folder holds only this run's snapshot of
                    // top-level .dll and .exe files; subfolders and other file types are not
                    // backed up.
                    Directory.Delete(bakPath, true);
                }
                if (!Directory.Exists(bakPath))
                {
                    Directory.CreateDirectory(bakPath);
                }

                foreach (string file in Directory.GetFiles(binPath, "*.dll", SearchOption.TopDirectoryOnly))
                {
                    string filename = Path.GetFileName(file);
                    filename = Path.Combine(bakPath, filename);
                    File.Copy(file, filename);
                }

                foreach (string file in Directory.GetFiles(binPath, "*.exe", SearchOption.TopDirectoryOnly))
                {
                    string filename = Path.GetFileName(file);
                    filename = Path.Combine(bakPath, filename);
                    File.Copy(file, filename);
                }
            }
            catch (Exception)
            {
            }
            Wait(3);
        }

        private void Restore()
        {
            try
            {
                string binPath = AppDomain.CurrentDomain.BaseDirectory;
                string bakPath = Path.Combine(binPath, "upgradebak");

                // With no backup folder, nothing is restored and the run continues as if the
                // restore had succeeded.
                if (!Directory.Exists(bakPath))
                {
                    return;
                }

                foreach (string file in Directory.GetFiles(bakPath, "*.*", SearchOption.TopDirectoryOnly))
                {
                    string filename = Path.GetFileName(file);
                    // Every backed-up file except the updater's own three files is copied back
                    // with overwrite, because those three are held by this running process.
                    if (!filename.Equals("ICSharpCode.SharpZipLib.dll", System.StringComparison.CurrentCultureIgnoreCase)
                        && !filename.Equals("Newtonsoft.Json.dll", System.StringComparison.CurrentCultureIgnoreCase)
                        && !filename.Equals("EVMETOR.ElectronicScale.Upgrade.exe", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        filename = Path.Combine(binPath, filename);
                        File.Copy(file, filename, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(new Exception("还原 文件 异常:" + ex.Message));
                MessageBox.Show("还原电子秤失败，请手工恢复upgradebak目录中的文件后再打开主程序。");
                // Ends the run here, so the main program is not started on top of a half-restored
                // folder.
                Process.GetCurrentProcess().Kill();
            }
            Wait(3);
        }

        private void Wait(int seconds)
        {
            if (seconds < 1)
            {
                seconds = 1;
            }
        }
    }
}
