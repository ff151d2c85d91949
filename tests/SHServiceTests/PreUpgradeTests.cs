using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using EVMETOR.Core;
using ICSharpCode.SharpZipLib.Zip;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Infrastructure;
using JALVINO.SH.Service.Upgrade;
using Xunit;

namespace SHServiceTests
{
    /// <summary>
    /// The pre-upgrade run against head office's version list (hq/version.json) and a branch.zip the
    /// web stand-in serves from files/. The test host is not the service program, so the engine's
    /// version is set for the run (it reads the test host's file otherwise), and the run stops at the
    /// backup, which finds no service program beside the test host: no -Upgrade process is started.
    /// </summary>
    public class PreUpgradeTests
    {
        private static readonly string Unpacked = Path.Combine(Path.GetTempPath(), "branch");

        public PreUpgradeTests()
        {
            ShEnv.Init();
        }

        [Fact]
        public void NewerPackageIsDownloadedCheckedAndUnpacked()
        {
            string zip = Package();

            RunUpgrade(Md5(zip));

            Assert.Equal("new build", File.ReadAllText(Path.Combine(Unpacked, "readme.txt")));
        }

        [Fact]
        public void PackageWithAWrongHashIsNotUnpacked()
        {
            Package();

            Assert.False(RunUpgrade("00000000000000000000000000000000"));
            Assert.False(Directory.Exists(Unpacked));
        }

        /// <summary>
        /// Head office offers pos.zip at 1.10.0.0 while the branch holds it at 1.9.0.0, and pos2.zip without
        /// a hash: pos.zip is fetched as the newer one, pos2.zip is skipped and the service's own upgrade goes on.
        /// </summary>
        [Fact]
        public void PosFilesAreComparedByVersionNumberAndOneWithoutAHashIsSkipped()
        {
            string zip = Package();
            string files = Path.GetDirectoryName(zip);
            File.Copy(zip, Path.Combine(files, "pos.zip"), true);
            File.Copy(zip, Path.Combine(files, "pos2.zip"), true);
            string posList = Path.Combine(ShEnv.Web.DataDir, "hq", "posversion.json");
            Directory.CreateDirectory(Path.GetDirectoryName(posList));
            File.WriteAllText(posList, "{\"Version\":\"0.0.0.0\",\"Files\":[" +
                "{\"Name\":\"pos.zip\",\"Ver\":\"1.10.0.0\",\"Link\":\"" + ShEnv.Web.BaseUrl + "files/pos.zip\",\"Hash\":\"" + Md5(zip) + "\"}," +
                "{\"Name\":\"pos2.zip\",\"Ver\":\"1.10.0.0\",\"Link\":\"" + ShEnv.Web.BaseUrl + "files/pos2.zip\"}]}");
            Directory.CreateDirectory(HttpDownloader.PosVerDir);
            File.WriteAllText(Path.Combine(HttpDownloader.PosVerDir, "ver.json"), "{\"Files\":[{\"Name\":\"pos.zip\",\"Ver\":\"1.9.0.0\"}]}");
            try
            {
                RunUpgrade(Md5(zip));

                Assert.True(File.Exists(Path.Combine(HttpDownloader.PosVerDir, "pos.zip")), "pos.zip 1.10.0.0 was not fetched over 1.9.0.0");
                Assert.False(File.Exists(Path.Combine(HttpDownloader.PosVerDir, "pos2.zip")));
                Assert.Equal("new build", File.ReadAllText(Path.Combine(Unpacked, "readme.txt")));
            }
            finally
            {
                File.Delete(posList);
                Remove(HttpDownloader.PosVerDir);
            }
        }

        /// <summary>branch.zip holding readme.txt, served at files/branch.zip.</summary>
        private static string Package()
        {
            string zip = Path.Combine(ShEnv.Web.DataDir, "files", "branch.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            using (var zs = new ZipOutputStream(File.Create(zip)))
            {
                zs.PutNextEntry(new ZipEntry("readme.txt"));
                var text = System.Text.Encoding.UTF8.GetBytes("new build");
                zs.Write(text, 0, text.Length);
            }
            return zip;
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
        }

        /// <summary>Head office lists version 99 with the package while the service (at 1.0) checks and upgrades.</summary>
        private static bool RunUpgrade(string hash)
        {
            Remove(Unpacked);
            string list = Path.Combine(ShEnv.Web.DataDir, "hq", "version.json");
            Directory.CreateDirectory(Path.GetDirectoryName(list));
            File.WriteAllText(list, "{\"Version\":\"99.0.0.0\",\"Files\":[{\"Name\":\"branch.zip\",\"Link\":\"" +
                ShEnv.Web.BaseUrl.TrimEnd('/') + "/files/branch.zip\",\"Hash\":\"" + hash + "\"}]}");
            var version = typeof(EVMETOREngine).GetField("_version", BindingFlags.Instance | BindingFlags.NonPublic);
            version.SetValue(EVMETOREngine.Instance, new AppVersion("1.0.0.0"));
            try
            {
                return new PreUpgrader().CheckAndStartUpdate();
            }
            finally
            {
                version.SetValue(EVMETOREngine.Instance, AppVersion.MinimalVersion);
                File.Delete(list);
                Remove(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.SetupInformation.ApplicationName) + "_backup"));
            }
        }

        private static void Remove(string dir)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
