// Stand-in for PubConRAR.exe, the command-line archiver the console ships beside itself (outside code).
// Does what PromManager.YunkeAutoUpdate asks of it: `x [-o+|-o-] [-y] "<archive>" "<folder>"` unpacks the
// zip archive into the folder, keeping the paths inside it; -o+ overwrites files already there, -o- keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace PubConRAR
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool overwrite = true;
            List<string> names = new List<string>();
            foreach (string arg in args)
            {
                if (arg == "-o-")
                    overwrite = false;
                else if (!arg.StartsWith("-"))
                    names.Add(arg);
            }
            if (names.Count < 2 || names[0] != "x")
            {
                Console.Error.WriteLine("usage: PubConRAR x [-o+|-o-] [-y] <archive> [<folder>]");
                return 1;
            }
            string folder = names.Count > 2 ? names[2] : Directory.GetCurrentDirectory();
            Directory.CreateDirectory(folder);
            using (ZipArchive zip = ZipFile.OpenRead(names[1]))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.Combine(folder, entry.FullName.Replace('\\', '/'));
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    if (File.Exists(target) && !overwrite)
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
            return 0;
        }
    }
}
