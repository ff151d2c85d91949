using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using HttpStandIn;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Shared;

namespace ScaleUpgradeTests
{
    /// <summary>
    /// 009 started as the label-scale program starts it: "mono EVMETOR.ElectronicScale.Upgrade.exe <argument>" from the
    /// program folder (a copy of 009's output), the package served by the HTTP stand-in at /files/<name>.
    /// </summary>
    public class ScaleUpgradeTests : IDisposable
    {
        private const string ExeName = "EVMETOR.ElectronicScale.Upgrade.exe";
        private readonly string root = Path.Combine(Path.GetTempPath(), "scaleupgrade-" + Guid.NewGuid().ToString("N"));
        private readonly string appDir;
        private readonly StandInServer server;

        public ScaleUpgradeTests()
        {
            appDir = Path.Combine(root, "app");
            Directory.CreateDirectory(appDir);
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string upgraderBin = Path.Combine(baseDir, "..", "..", "..", "..", "009_PubScaleUpgrade", "bin", Path.GetFileName(baseDir));
            foreach (string file in Directory.GetFiles(upgraderBin))
                File.Copy(file, Path.Combine(appDir, Path.GetFileName(file)));
            // the main program: a script that records the arguments it was started with
            File.WriteAllText(Path.Combine(appDir, "main.sh"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(appDir, "main.sh") + "\"").WaitForExit();
            server = StandInServer.Start(Ports.Free(), Path.Combine(root, "http"));
        }

        public void Dispose()
        {
            server.Dispose();
            try { Directory.Delete(root, true); } catch (Exception) { }
        }

        [Fact]
        public void Upgrade_InstallsPackage_WritesNewVer_StartsMainWithInitJson()
        {
            File.WriteAllText(Path.Combine(appDir, "Scale.dll"), "v1");
            string md5 = Package("pkg.zip", "Scale.dll", "v2", "newfile.txt", "new");

            Run(Argument("{\"downURL\":\"" + server.BaseUrl + "files/pkg.zip\",\"newVer\":\"2.0.1\",\"MD5\":\"" + md5 + "\","
                + "\"savePath\":\"" + Path.Combine(root, "down") + "\",\"mainexe\":\"main.sh\",\"InitJson\":\"{\\\"user\\\":\\\"admin\\\"}\"}"));

            Assert.Equal("v2", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(appDir, "newfile.txt")));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(appDir, "upgradebak", "Scale.dll")));
            Assert.Contains("NewVer=2.0.1", File.ReadAllText(Path.Combine(appDir, "ElectronicScale.INI")));
            Assert.Equal("{\"user\":\"admin\"}", MainArgs());
        }

        [Fact]
        public void Upgrade_PackageWithWrongMd5_IsNotInstalled()
        {
            File.WriteAllText(Path.Combine(appDir, "Scale.dll"), "v1");
            Package("pkg.zip", "Scale.dll", "v2", "newfile.txt", "new");

            Run(Argument("{\"downURL\":\"" + server.BaseUrl + "files/pkg.zip\",\"newVer\":\"2.0.1\",\"MD5\":\"00000000000000000000000000000000\","
                + "\"savePath\":\"" + Path.Combine(root, "down") + "\",\"mainexe\":\"main.sh\",\"InitJson\":\"\"}"));

            Assert.Equal("v1", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
            Assert.False(File.Exists(Path.Combine(appDir, "newfile.txt")));
            Assert.False(File.Exists(Path.Combine(appDir, "ElectronicScale.INI")));
        }

        [Fact]
        public void Upgrade_PackageWithAFolder_InstallsTheFolder()
        {
            string src = Path.Combine(root, "pkgdir");
            Directory.CreateDirectory(Path.Combine(src, "fonts"));
            File.WriteAllText(Path.Combine(src, "Scale.dll"), "v2");
            File.WriteAllText(Path.Combine(src, "fonts", "label.ttf"), "font");
            string zip = Path.Combine(server.DataDir, "files", "pkg.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            new FastZip().CreateZip(zip, src, true, null);

            Run(Argument("{\"downURL\":\"" + server.BaseUrl + "files/pkg.zip\",\"newVer\":\"2.0.1\",\"MD5\":\"" + Md5(zip) + "\","
                + "\"savePath\":\"" + Path.Combine(root, "down") + "\",\"mainexe\":\"main.sh\",\"InitJson\":\"\"}"));

            Assert.Equal("v2", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
            Assert.Equal("font", File.ReadAllText(Path.Combine(appDir, "fonts", "label.ttf")));
        }

        [Fact]
        public void Upgrade_PackageThatDoesNotUnpack_IsRestored_KeepsTheVersion_StartsMain()
        {
            File.WriteAllText(Path.Combine(appDir, "Scale.dll"), "v1");
            string zip = Path.Combine(server.DataDir, "files", "pkg.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.WriteAllText(zip, "not a zip");

            Run(Argument("{\"downURL\":\"" + server.BaseUrl + "files/pkg.zip\",\"newVer\":\"2.0.1\",\"MD5\":\"" + Md5(zip) + "\","
                + "\"savePath\":\"" + Path.Combine(root, "down") + "\",\"mainexe\":\"main.sh\",\"InitJson\":\"\"}"));

            Assert.Equal("v1", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
            string ini = Path.Combine(appDir, "ElectronicScale.INI");
            Assert.False(File.Exists(ini) && File.ReadAllText(ini).Contains("NewVer=2.0.1"));
            Assert.NotNull(MainArgs());
        }

        [Fact]
        public void Restore_CopiesBackupBack_StartsMain()
        {
            File.WriteAllText(Path.Combine(appDir, "Scale.dll"), "v2");
            Directory.CreateDirectory(Path.Combine(appDir, "upgradebak"));
            File.WriteAllText(Path.Combine(appDir, "upgradebak", "Scale.dll"), "v1");

            Run(Argument("{\"RestoreUpgrade\":\"1\",\"mainexe\":\"main.sh\"}"));

            Assert.Equal("v1", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
            Assert.NotNull(MainArgs());
        }

        [Fact]
        public void NoArgument_ExitsAndLeavesTheFolderAlone()
        {
            File.WriteAllText(Path.Combine(appDir, "Scale.dll"), "v1");
            string[] before = Directory.GetFileSystemEntries(appDir);
            Process p = Start("");
            Assert.True(p.WaitForExit(30000));
            Assert.Equal(0, p.ExitCode);
            Assert.Equal(before, Directory.GetFileSystemEntries(appDir));   // no INI, no backup, main not started
            Assert.Equal("v1", File.ReadAllText(Path.Combine(appDir, "Scale.dll")));
        }

        /// <summary>The argument as the main program makes it: the JSON through the updater's own Gfunc.DESEncrypt and key.</summary>
        private string Argument(string json)
        {
            Type gfunc = Assembly.LoadFrom(Path.Combine(appDir, ExeName)).GetType("PubScaleUpgrade.Gfunc");
            return (string)gfunc.GetMethod("DESEncrypt", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { json, "DES_KEY_PLACEHOLDER" });
        }

        /// <summary>Zips name/content pairs into the stand-in's files folder; returns the zip's MD5 as the updater checks it.</summary>
        private string Package(string zipName, params string[] files)
        {
            string src = Path.Combine(root, "pkgsrc");
            Directory.CreateDirectory(src);
            for (int i = 0; i < files.Length; i += 2)
                File.WriteAllText(Path.Combine(src, files[i]), files[i + 1]);
            string zip = Path.Combine(server.DataDir, "files", zipName);
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            new FastZip().CreateZip(zip, src, false, null);
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(zip))).Replace("-", "");
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
        }

        private Process Start(string argument)
        {
            var psi = new ProcessStartInfo("mono", "\"" + ExeName + "\" " + argument) { WorkingDirectory = appDir, UseShellExecute = false };
            return Process.Start(psi);
        }

        private void Run(string argument)
        {
            Process p = Start(argument);
            Assert.True(p.WaitForExit(120000), "updater did not finish");
        }

        /// <summary>The arguments main.sh was started with, or null when it wasn't started.</summary>
        private string MainArgs()
        {
            string file = Path.Combine(appDir, "args.txt");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.Exists(file) ? File.ReadAllText(file).TrimEnd('\n') : null;
        }
    }
}
