using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using HttpStandIn;
using Newtonsoft.Json.Linq;
using PubConsole;
using Xunit;
using Forms = System.Windows.Forms;
using Shared;

namespace PubConsoleTests
{
    /// <summary>PromManager's cloud package update: yunke_db.zip is downloaded from the update centre (HTTP stand-in), unpacked by PubConRAR.exe and its scripts run on the database; and the upload of those files.</summary>
    [Collection("SpContext")]
    public class PromPackageTests : PromManagerTestBase
    {
        readonly StandInServer _http;
        readonly DBHelper _db;

        public PromPackageTests() : base("prompkg")
        {
            _http = StandInServer.Start(18093, Path.Combine(_appDir, "http"));
            InvoiceTests.AppSetting("BossHelpUrl", _http.BaseUrl.TrimEnd('/'));
            InvoiceTests.AppSetting("UpdateCenterUrl", _http.BaseUrl + "files");
            _db = Db("store");
            JObject init = InitJson(_sql, "store", _appDir, online: true);
            init["DogId"] = "D0001";
            init["ProductShortName"] = "pos";
            Assert.Equal("1", JObject.Parse(new PromManager().CallProm("Init", Uri.EscapeDataString(init.ToString())))["ErrorCode"].ToString());
        }

        public override void Dispose()
        {
            _http.Dispose();
            base.Dispose();
        }

        string _picked;

        protected override void Answer(Forms.Form f) => AnswerFileDialog(f, _picked);

        /// <summary>Puts version 20261218 with the script p1.sql on the update centre, asks for the update and waits
        /// until it is installed.</summary>
        GCommonBll InstallPackage(string script)
        {
            string files = Path.Combine(_appDir, "http", "files");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(files, "version.json"), "{\"version\":\"20261218\"}");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(files, "yunke_db.zip"), ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("p1.sql").Open(), Encoding.ASCII))
                w.Write(script);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PubConRAR.exe"), Path.Combine(_appDir, "PubConRAR.exe"));   // where the console keeps it

            new PromManager().YunkeUpdateRequest();
            GCommonBll gBll = new GCommonBll(_db);
            Wait.Until(() => gBll.GetSysParm("yunke_db_version") == "20261218", "the package was not installed");
            return gBll;
        }

        [Fact]
        public void YunkeUpdate_UnpacksThePackageAndRunsItsScripts()
        {
            GCommonBll gBll = InstallPackage("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('yk_script', '000', 'ran')\r\ngo\r\n");
            Assert.Equal("ran", gBll.GetSysParm("yk_script"));
        }

        /// <summary>A script's text keeps its case, a line that merely starts with "go" (a grouping clause) stays in its batch,
        /// and a last batch without a trailing go runs too.</summary>
        [Fact]
        public void YunkeUpdate_RunsEveryBatchAsWritten()
        {
            GCommonBll gBll = InstallPackage("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('yk_case', '000', 'Ran')\r\ngo\r\n" +
                    "insert into t_sys_system(sys_var_id, branch_no, sys_var_value) select 'yk_group', '000', count(*) from t_sys_system\r\ngroup by branch_no\r\ngo\r\n" +
                    "insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('yk_last', '000', 'last')\r\n");
            Assert.Equal("Ran", gBll.GetSysParm("yk_case"));
            Assert.NotEqual("", gBll.GetSysParm("yk_group"));
            Assert.Equal("last", gBll.GetSysParm("yk_last"));
        }

        /// <summary>The upload posts both package files picked in the file dialog to the update centre, where the update
        /// finds them.</summary>
        [Fact]
        public void YunkeUpload_PostsThePickedFilesToTheUpdateCentre()
        {
            string pick = Path.Combine(_appDir, "pick");
            Directory.CreateDirectory(pick);
            File.WriteAllText(Path.Combine(pick, "version.json"), "{\"version\":\"20261219\"}");
            File.WriteAllBytes(Path.Combine(pick, "yunke_db.zip"), new byte[] { 80, 75, 5, 6, 0, 13, 10, 45, 45, 0 });
            _picked = "\"" + Path.Combine(pick, "version.json") + "\" \"" + Path.Combine(pick, "yunke_db.zip") + "\"";
            OnUi(() => new PromManager().YunkeDBUpload(), Forms.DialogResult.OK);
            Assert.Equal(new[] { "操作完成！" }, _boxes);
            string files = Path.Combine(_appDir, "http", "files");
            Assert.Equal(File.ReadAllBytes(Path.Combine(pick, "yunke_db.zip")), File.ReadAllBytes(Path.Combine(files, "yunke_db.zip")));
            Assert.Equal("{\"version\":\"20261219\"}", File.ReadAllText(Path.Combine(files, "version.json")));
        }

        /// <summary>With the update centre not answering, the upload reports the failure, not completion.</summary>
        [Fact]
        public void YunkeUpload_ReportsAFailedPost()
        {
            _http.Dispose();
            string file = Path.Combine(_appDir, "version.json");
            File.WriteAllText(file, "{\"version\":\"20261219\"}");
            _picked = "\"" + file + "\"";
            OnUi(() => new PromManager().YunkeDBUpload(), Forms.DialogResult.OK);
            Assert.StartsWith("上传失败：", Assert.Single(_boxes));
        }
    }
}
