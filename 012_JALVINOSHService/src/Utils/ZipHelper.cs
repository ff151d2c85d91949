/*
 * Packs a single file or a folder tree into a zip archive at compression level 6 with an optional
 * password, and unpacks either one named entry or a whole archive. CompressDirectory normalises
 * the root path and passes the open output stream to the recursive Compress, which walks every
 * level and skips log, backup, logs, resources and temp folders. DecompressFile rebuilds the
 * stored folder layout. It resolves every target path with IsInsideDirectory and drops entries
 * that would land outside the save directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace JALVINO.SH.Service.Utils
{
    /// <summary>
    /// Zip解压缩辅助类。
    /// </summary>
    public class ZipHelper
    {
        //***************************************压缩文件、目录****************************************************

        /// <summary>
        /// 压缩文件，此种方法没有保留压缩原始文件原本的目录结构。
        /// </summary>
        /// <param name="strFile">原始文件路径，包含文件名。</param>
        /// <param name="zipFile">压缩文件携带路径，包含压缩文件名。</param>
        /// <param name="pwd">压缩密码。</param>
        /// <returns></returns>
        public bool CompressFile(string strFile, string zipFile, string pwd)
        {
            // File.Create overwrites any existing archive at zipFile; the using block disposes the
            // output stream even if reading the source throws.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFile)))
            {
                s.Password = pwd;
                s.SetLevel(6);

                Crc32 crc = new Crc32();
                // FileShare.ReadWrite lets the source be opened even while another handle still
                // has it open for reading or writing.
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamReader sr = new StreamReader(fs, Encoding.Default);	//建议， 不然压缩中文文件名会有异常。

                    // The whole file is loaded into one buffer sized from its length, so its CRC
                    // and size are known and set on the entry before the entry header is written.
                    byte[] buffer = new byte[fs.Length];
                    sr.BaseStream.Read(buffer, 0, Convert.ToInt32(fs.Length));
                    // The entry name is the text after the last backslash, so "C:\data\a.txt" is
                    // stored as "a.txt" and the folder path is dropped; with no backslash,
                    // LastIndexOf gives -1 and the whole string is kept.
                    ZipEntry entry = new ZipEntry(strFile.Substring(strFile.LastIndexOf(@"\") + 1));
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();

                    // Reset followed by one Update over the full buffer gives the CRC-32 of the
                    // whole content.
                    crc.Reset();
                    crc.Update(buffer);

                    entry.Crc = crc.Value;

                    s.PutNextEntry(entry);

                    s.Write(buffer, 0, buffer.Length);
                }

                // Finish writes the zip central directory, without which the archive cannot be
                // listed or opened.
                s.Finish();
                s.Close();
            }

            // Always returns true; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// 压缩目录
        /// </summary>
        /// <param name="sourceDir">原始目录路径，路径后面不需要追加"/"。</param>
        /// <param name="zipFile">压缩文件路径，包含压缩文件名。</param>
        /// <param name="pwd">压缩密码。</param>
        /// <returns></returns>
        public bool CompressDirectory(string sourceDir, string zipFile, string pwd)
        {
            if (!sourceDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                sourceDir = sourceDir + Path.DirectorySeparatorChar;
            }

            using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFile)))
            {
                s.Password = pwd;
                s.SetLevel(6);
                // Compress starts with an empty parent path, so top-level files are stored as bare
                // names like "app.exe" and nested ones as "bin\app.dll".
                Compress(sourceDir, s, "");
                s.Finish();
                s.Close();
            }
            return true;
        }

        /// <summary>  
        /// 压缩目录 
        /// </summary>  
        /// <param name="source">原始目录路径，路径后面不需要追加"/"。</param>
        /// <param name="s">压缩文件流。。</param> 
        /// <param name="parentPath">空字符串""。</param>  
        private void Compress(String source, ZipOutputStream s, String parentPath)
        {
            if (!source.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                source = source + Path.DirectorySeparatorChar;
            }

            // Folder names are matched case-insensitively at every depth, not only at the root, so
            // "Logs" or "TEMP" anywhere in the tree is left out with all its contents.
            string[] except = new[] { "log", "backup", "logs", "resources", "temp" }.Select(c => c.ToLowerInvariant()).ToArray();

            // Subfolders are processed before the files of this level, so deeper entries come
            // first in the archive. Only files get entries, so empty folders are not stored.
            var directories = Directory.EnumerateDirectories(source);//得到目录下所有文件或者文件夹
            var files = Directory.EnumerateFiles(source);
            foreach (String directory in directories)
            {
                var name = new DirectoryInfo(directory).Name;

                if (except.Contains(name.ToLowerInvariant()))
                    continue;

                // The entry prefix grows by one folder and a trailing separator per level, e.g. ""
                // then "bin\" then "bin\x64\".
                var p = parentPath;
                p = Path.Combine(p, name);
                if (!p.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    p = p + Path.DirectorySeparatorChar;
                }
                Compress(directory, s, p);
            }

            foreach (String file in files)//遍历所有文件
            {
                //打开文件
                ZipEntry entry = new ZipEntry(Path.Combine(parentPath, Path.GetFileName(file)));
                // Entries get the current time rather than the file's own time, and no size or CRC
                // is set here, unlike in CompressFile.
                entry.DateTime = DateTime.Now;

                s.PutNextEntry(entry);

                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;

                    // Copies in 4 KB chunks; the last pass reads 0 bytes, writes nothing and ends
                    // the loop.
                    do
                    {
                        bytesRead = fs.Read(buffer, 0, buffer.Length);
                        s.Write(buffer, 0, bytesRead);
                    }
                    while (bytesRead > 0);
                }
            }
        }


        //***************************************解压缩文件****************************************************
        public string DecompressFileEntry(string zipFile, string targetDir, string entryName, string pwd = "")
        {
            //判断文件路径是否存在， 不存在则新建。
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Entries are scanned in order until one matches entryName. The match is made after
            // turning '/' into '\' and ignoring case, so "bin/App.dll" matches "bin\app.dll". The
            // result is the written path, or string.Empty when nothing matches.
            using (FileStream fileStreamIn = File.OpenRead(zipFile))
            using (ZipInputStream zipInStream = new ZipInputStream(fileStreamIn))
            {
                // An empty password is left unset, so unencrypted archives read without one.
                if (!string.IsNullOrEmpty(pwd))
                {
                    zipInStream.Password = pwd;
                }

                ZipEntry entry = null;

                while ((entry = zipInStream.GetNextEntry()) != null)
                {
                    if (string.Equals(entry.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar), entryName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only the file-name part is used, so the entry's folders are not
                        // recreated: "bin\app.dll" is written as targetDir\app.dll, replacing any
                        // file already there.
                        var descFileName = Path.Combine(targetDir, Path.GetFileName(entryName));

                        using (FileStream streamWriter = File.Create(descFileName))
                        {
                            int size = 4096;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                // Read returns data of the current entry only and 0 at its end,
                                // which stops the copy.
                                size = zipInStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                    break;
                            }

                            streamWriter.Close();
                        }

                        // Returns at the first match, so later entries with the same name are
                        // never read.
                        return descFileName;
                    }
                }
            }

            return string.Empty;
        }

        //解压缩单个文件，保留压缩原有路径结构。
        /// <summary>
        /// 解压缩文件。
        /// </summary>
        /// <param name="targetFile">压缩文件路径。</param>
        /// <param name="saveDirectory">解压缩的目标路径。</param>
        /// <param name="pwd">压缩密码，可为空。</param>
        /// <returns></returns>
        public bool DecompressFile(string targetFile, string saveDirectory, string pwd = "")
        {
            //判断文件路径是否存在， 不存在则新建。
            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }

            // The trailing separator makes the full path used for the containment check end in a
            // separator; "C:\app" becomes "C:\app\", so "C:\app2\x" does not count as inside.
            if (saveDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                saveDirectory += Path.DirectorySeparatorChar;
            }
            string saveDirectoryFullPath = Path.GetFullPath(saveDirectory);
            using (ZipInputStream zipInStream = new ZipInputStream(File.OpenRead(targetFile)))
            {
                if (!string.IsNullOrEmpty(pwd))
                {
                    zipInStream.Password = pwd;
                }

                ZipEntry entry;
                while ((entry = zipInStream.GetNextEntry()) != null)
                {
                    // Entry names may use '/'; they are converted so that the Path methods below
                    // split them correctly.
                    string file = entry.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    if (entry.IsDirectory)//文件夹的情况下
                    {
                        string unzipDirPath = string.Empty;
                        if (!string.IsNullOrEmpty(file))
                        {
                            // For a directory entry "bin\x64\", GetDirectoryName returns
                            // "bin\x64", so the folder saveDirectory\bin\x64\ is created.
                            unzipDirPath = Path.GetDirectoryName(file) + Path.DirectorySeparatorChar;
                        }
                        string filePath = Path.Combine(saveDirectory, unzipDirPath);
                        // Directory entries that resolve outside the save directory, e.g.
                        // "..\..\other\", are skipped.
                        if (!IsInsideDirectory(saveDirectoryFullPath, filePath))
                        {
                            continue;
                        }
                        if (!Directory.Exists(filePath))
                        {
                            //建立下一级目录
                            Directory.CreateDirectory(filePath);
                        }
                    }

                    if (entry.IsFile)//文件的情况下
                    {
                        string fileName = Path.GetFileName(file);
                        // A name ending in a separator has an empty file name and is skipped.
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // A name with no folder gives an empty directory part, which Combine
                            // ignores. A rooted name such as "C:\x.dll" makes Combine drop
                            // saveDirectory, and the check below then rejects it.
                            string filePath = Path.Combine(saveDirectory, Path.GetDirectoryName(file), fileName);
                            if (!IsInsideDirectory(saveDirectoryFullPath, filePath))
                            {
                                continue;
                            }
                            // A file already at the target is deleted first, so the archive's copy
                            // always replaces it.
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }

                            // Parent folders are created here too, because an archive need not
                            // contain separate directory entries before its files.
                            var dir = Path.GetDirectoryName(filePath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            //否则直接写出
                            using (FileStream streamWriter = File.Create(filePath))
                            {
                                int size = 4096;
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    size = zipInStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                        break;
                                }

                                streamWriter.Close();
                            }
                        }
                    }
                }

                zipInStream.Close();
            }

            // Always returns true; errors propagate as exceptions, and files written before a
            // failure stay on disk.
            return true;
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内。
        /// </summary>
        /// <param name="baseFullPath">目录的完整路径，以分隔符结尾。</param>
        /// <param name="path">待判断的路径。</param>
        /// <returns></returns>
        private static bool IsInsideDirectory(string baseFullPath, string path)
        {
            // GetFullPath resolves ".." segments, so "C:\app\..\win\x" becomes "C:\win\x" and
            // fails the prefix test against "C:\app\". Case is ignored, as on Windows paths.
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
