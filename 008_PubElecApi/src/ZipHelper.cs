/*
 * Builds password-protected zip archives with SharpZipLib from one file or a whole directory tree,
 * and extracts either one named entry or every entry. CompressDirectory drives the private
 * recursive Compress over one shared ZipOutputStream, which names entries relative to the source
 * root. DecompressFile resolves each entry against the target directory and calls
 * IsInsideDirectory to drop entries that would land outside it. DecompressFileEntry writes its
 * single match flat into the target folder. CompressFile, CompressDirectory and DecompressFile
 * return true on completion and let I/O and zip exceptions propagate.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace PubElecApi
{
    /// <summary>
    /// ZipHelper class
    /// </summary>
    public class ZipHelper
    {
        private static Func<string, string> TrimLower;

        /// <summary>
        /// CompressFile
        /// </summary>
        /// <param name="strFile">待压缩的文件路径</param>
        /// <param name="zipFile">Dest path</param>
        /// <param name="pwd">pwd</param>
        /// <returns></returns>
        public bool CompressFile(string strFile, string zipFile, string pwd)
        {
            using (ZipOutputStream stream = new ZipOutputStream(File.Create(zipFile)))
            {
                stream.Password = pwd; //设置密码
                stream.SetLevel(6);    //压缩质量和压缩速度的平衡点
                Crc32 crc = new Crc32();
                //压缩文件或文件夹使用using函数自动关闭，不使用stream.Close();stream.Dispose();
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamReader sr = new StreamReader(fs, Encoding.Default);
                    // The whole file is buffered in memory at once, so its length must fit in an
                    // int. The entry's size and CRC are computed from this buffer before
                    // PutNextEntry.
                    byte[] buffer = new byte[fs.Length];
                    sr.BaseStream.Read(buffer, 0, Convert.ToInt32(fs.Length));
                    // The entry name is the text after the last backslash, so C:\data\a.txt is
                    // stored as a.txt with no folders.
                    string File = strFile.Substring(strFile.LastIndexOf("\\") + 1);
                    var entry = new ZipEntry(File);
                    entry.DateTime = System.DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();
                    crc.Reset();
                    crc.Update(buffer);
                    entry.Crc = crc.Value;
                    stream.PutNextEntry(entry);
                    stream.Write(buffer, 0, buffer.Length);
                }
                // Finish writes the archive's central directory; without it the zip cannot be
                // read.
                stream.Finish();
                stream.Close();
            }
            return true;
        }
        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="sourceDir">压缩文件夹</param>
        /// <param name="zipFile">Dest Path</param>
        /// <param name="pwd">pwd</param>
        /// <returns></returns>
        public bool CompressDirectory(string sourceDir, string zipFile, string pwd)
        {
            if (!sourceDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                sourceDir = sourceDir + System.IO.Path.DirectorySeparatorChar;
            }
            ZipOutputStream stream = new ZipOutputStream(File.Create(zipFile));
            try
            {
                stream.Password = pwd; //设置密码
                stream.SetLevel(6);
                // An empty parent path makes entry names relative to sourceDir, so sourceDir
                // itself does not appear as a folder in the archive.
                Compress(sourceDir, stream, "");
                stream.Finish();
                stream.Close();

            }
            finally
            {
                // Dispose runs even when Compress throws, which releases the output file, but the
                // partial zip file stays on disk.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Recursively adds every file under source to s, naming each entry parentPath plus the
        /// file name. Subfolders are walked before the current folder's files, and empty folders
        /// produce no entry.
        /// </summary>
        private void Compress(string source, ZipOutputStream s, string parentPath)
        {
            if (!source.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                source = source + System.IO.Path.DirectorySeparatorChar;
            }
            Crc32 crc = new Crc32();
            // Folders named log, logs, backup, resources or temp are skipped at every depth,
            // compared without regard to case, so Logs or TEMP are excluded too.
            string[] PassDir = new string[] { "log", "backup", "logs", "resources", "temp" }.Select(c => { return c.ToLowerInvariant(); }).ToArray();
            var dirs = System.IO.Directory.EnumerateDirectories(source);
            var fils = System.IO.Directory.EnumerateFiles(source);
            foreach (string dir in dirs)
            {
                var name = new DirectoryInfo(dir).Name;
                if (PassDir.Contains(name.ToLowerInvariant()))
                {
                    continue;
                }
                var parent = parentPath;
                // Example: at the root parentPath is empty, so folder sub becomes sub\ and its
                // file a.txt is stored as sub\a.txt.
                parent = System.IO.Path.Combine(parent, name);
                if (!parent.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    parent = parent + System.IO.Path.DirectorySeparatorChar;
                }
                Compress(dir, s, parent);
            }
            foreach (string file in fils)
            {
                string pFilePath = System.IO.Path.Combine(parentPath, System.IO.Path.GetFileName(file));
                // No size or CRC is set here, so the zip stream computes them as the data is
                // written.
                ZipEntry entry = new ZipEntry(pFilePath);
                entry.DateTime = System.DateTime.Now;
                s.PutNextEntry(entry);
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[4096];
                    int sourceBytes;
                    do
                    {
                        // Copies in 4096-byte chunks until Read returns 0; the last, zero-length
                        // Write adds nothing.
                        sourceBytes = fs.Read(buffer, 0, buffer.Length);
                        s.Write(buffer, 0, sourceBytes);
                    }
                    while (sourceBytes > 0);
                }
            }
        }

        /// <summary>
        /// DecompressFileEntry
        /// </summary>
        /// <param name="zipFile">压缩文件路径</param>
        /// <param name="targetDir">解压文件目标路径</param>
        /// <param name="entryName">压缩包内的文件路径</param>
        /// <param name="pwd">pwd</param>
        /// <returns></returns>
        public string DecompressFileEntry(string zipFile, string targetDir, string entryName, string pwd = "")
        {
            //读取压缩文件（zip文件），准备解压缩
            //如果解压后的目标目录不存在，先创建指定目录
            if (!Directory.Exists(targetDir))
            {
                //创建文件目录
                Directory.CreateDirectory(targetDir);
            }
            //读取文件
            using (FileStream sourceFile = File.OpenRead(zipFile))
            {
                // 创建用于读取ZipInputStream流
                using (ZipInputStream inputStream = new ZipInputStream(sourceFile))
                {
                    //判断是否有密码
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        inputStream.Password = pwd;
                    }
                    //定义Zip文件的内容承载实例对象
                    ZipEntry theEntry = null;
                    // Scans entries in archive order and stops at the first whose name equals
                    // entryName, ignoring case, after forward slashes are turned into the platform
                    // separator. On Windows, entryName should therefore use backslashes: for
                    // example, conf\app.ini matches a stored conf/app.ini.
                    while ((theEntry = inputStream.GetNextEntry()) != null)
                    {
                        //找到对应的文件 完成解压
                        if (string.Equals(theEntry.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar), entryName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Only the file name part of entryName is kept, so the file goes
                            // directly into targetDir, and File.Create overwrites any existing
                            // file of that name.
                            string oPath = Path.Combine(targetDir, Path.GetFileName(entryName));
                            using (FileStream streamWriter = File.Create(oPath))
                            {
                                //定义解压文件
                                int size = 4096;
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    //解压
                                    size = inputStream.Read(data, 0, data.Length);
                                    if (size > 0)//如果解压未完成
                                    {
                                        streamWriter.Write(data, 0, size);//写入解压文件
                                    }
                                    else
                                    {
                                        break;//如果解压完成退出
                                    }
                                }
                                streamWriter.Close();
                            }
                            return oPath;
                        }
                    }
                }
            }
            // An empty string signals that no entry matched.
            return string.Empty;
        }

        /// <summary>
        /// DecompressFile
        /// </summary>
        /// <param name="targetFile">压缩文件路径（zip文件）</param>
        /// <param name="saveDirectory">解压文件目标路径</param>
        /// <param name="pwd">pwd</param>
        /// <returns>解压完成返回true</returns>
        public bool DecompressFile(string targetFile, string saveDirectory, string pwd = "")
        {
            //如果解压后的目标目录不存在，先创建指定目录
            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }
            if (!saveDirectory.EndsWith("\\"))
            {
                saveDirectory = saveDirectory + "\\";
            }
            using (ZipInputStream stream = new ZipInputStream(File.OpenRead(targetFile)))
            {
                if (!string.IsNullOrEmpty(pwd))
                {
                    stream.Password = pwd;
                }
                ZipEntry theEntry;

                while ((theEntry = stream.GetNextEntry()) != null)
                {
                    // 此处转换是为了避免在 Windows 环境下解压 Linux 系统下压缩的Zip文件会使用"/"做为路径分隔符而导致解压的文件目录层次不正常
                    string fileName;
                    string directoryName;
                    string name = theEntry.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                    if (theEntry.IsDirectory)
                    {
                        directoryName = string.Empty;
                        if (!string.IsNullOrEmpty(name))
                        {
                            // For a directory entry sub\inner\, GetDirectoryName gives sub\inner,
                            // so the folder saveDirectory\sub\inner\ is created.
                            directoryName = Path.GetDirectoryName(name) + "\\";
                        }
                        fileName = Path.GetFileName(name);

                        string pDirTemp = Path.Combine(saveDirectory, directoryName);
                        // Directory entries that resolve above saveDirectory, such as ..\x\, are
                        // skipped instead of creating folders elsewhere.
                        if (!IsInsideDirectory(saveDirectory, pDirTemp))
                        {
                            continue;
                        }
                        if (!Directory.Exists(pDirTemp))
                        {
                            Directory.CreateDirectory(pDirTemp);
                        }
                    }

                    // IsDirectory and IsFile are tested separately, so a file entry creates its
                    // own parent folders below even when no directory entry came before it.
                    if (theEntry.IsFile)
                    {
                        fileName = Path.GetFileName(name);

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // Example: entry sub/a.txt becomes sub\a.txt and resolves to
                            // saveDirectory\sub\a.txt, while an entry like ..\a.txt resolves
                            // outside and is skipped by the next check.
                            string originalFileName = Path.Combine(saveDirectory, Path.GetDirectoryName(name), fileName);
                            if (!IsInsideDirectory(saveDirectory, originalFileName))
                            {
                                continue;
                            }
                            // An existing file at the destination is deleted first, so extraction
                            // replaces files rather than failing.
                            if (File.Exists(originalFileName))
                            {
                                File.Delete(originalFileName);
                            }
                            string innerDirectory = Path.GetDirectoryName(originalFileName);
                            if (!Directory.Exists(innerDirectory))
                            {
                                Directory.CreateDirectory(innerDirectory);
                            }
                            using (FileStream streamWriter = File.Create(originalFileName))
                            {
                                //解压
                                int size = 4096;
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    // Read returns only the current entry's decompressed bytes and
                                    // gives 0 at the entry's end, which ends the loop before
                                    // GetNextEntry moves on.
                                    size = stream.Read(data, 0, data.Length);
                                    if (size > 0)//如果解压未完成
                                    {
                                        streamWriter.Write(data, 0, size);//写入解压文件
                                    }
                                    else
                                    {
                                        break;//如果解压完成退出
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                }
                stream.Close();
            }
            return true;
        }

        /// <summary>
        /// Normalises both paths with GetFullPath, which resolves .. segments, then checks that the
        /// path starts with the base. The added trailing separator stops sibling folders with a
        /// shared prefix from passing: base C:\out becomes C:\out\, so C:\output\a fails while
        /// C:\out\a passes. The comparison ignores case, as Windows file names do.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase = fullBase + Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
