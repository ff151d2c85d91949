using System;
using System.IO;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Socket.Configure;
using JALVINO.SH.Service.Upgrade;
using Xunit;

namespace SHServiceTests
{
    /// <summary>
    /// The update check against head office's version list (hq/version.json of the web stand-in), and
    /// the licence check, which the stand-in licence service (and the placeholder keys) always refuse.
    /// </summary>
    public class UpgradeTests
    {
        public UpgradeTests()
        {
            ShEnv.Init();
        }

        [Fact]
        public void PreUpgraderIgnoresAListWithoutTheServicePackage()
        {
            Assert.False(WithVersionList("{Version:'99.0.0.0',Files:[{Name:'license.zip',Link:'" + ShEnv.Web.BaseUrl + "files/license.zip',Hash:'00'}]}",
                () => new PreUpgrader().CheckNewVersion()));
        }

        /// <summary>With the placeholder keys the licence query fails before asking (the job logs it), so no lock data goes to head office.</summary>
        [Fact]
        public void BranchLockInfoIsNotSentWhenTheLicenceRefuses()
        {
            Assert.ThrowsAny<Exception>(() => EVMETOREngine.Instance.Container.Get<BranchLockInfoHandler>().BranchLockInfoUpload());

            Assert.Equal(string.Empty, JobsTests.Uploaded("UploadBranchLockInfo"));
        }

        /// <summary>Head office lists the given versions while the check runs.</summary>
        private static bool WithVersionList(string json, Func<bool> check)
        {
            string file = Path.Combine(ShEnv.Web.DataDir, "hq", "version.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json.Replace('\'', '"'));
            try
            {
                return check();
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
