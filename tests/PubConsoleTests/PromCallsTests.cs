using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>The PromManager calls that, once Init has run online, answer ErrorCode "1" and open their window.</summary>
    [Collection("SpContext")]
    public class PromCallsTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly PromManager _prom = new PromManager();
        readonly string _appDir = Path.Combine(Path.GetTempPath(), "promcalls" + Guid.NewGuid().ToString("N"));

        public PromCallsTests()
        {
            Directory.CreateDirectory(_appDir);
        }

        public void Dispose()
        {
            Application.DoEvents();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            _sql.Dispose();
        }

        [Theory]
        [InlineData("PromPlatform", "{\"GrantString\":\"1111111\",\"PlanNo\":\"\",\"yPos\":\"\"}", typeof(FrmSheetPromPlatform))]
        [InlineData("ElecPoster", "{\"yPos\":\"\"}", typeof(FrmElecPoster))]
        [InlineData("PromAISetting", "{\"grantString\":\"1\"}", typeof(FrmAISetting))]
        public void Call_AfterOnlineInit_OpensItsWindow(string method, string json, Type form)
        {
            DBHelper db = new DBHelper();
            db.ConnectString = _sql.ConnectionString("store");
            foreach (string file in new[] { "schema.sql", "prom_base.sql" })
                foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot(), "007_PubConsole", "sql", file)), @"^\s*GO\s*$", RegexOptions.Multiline))
                    if (batch.Trim().Length > 0)
                        db.ExecuteSql(batch);
            JObject init = JObject.Parse(_prom.CallProm("Init", Uri.EscapeDataString(new JObject
            {
                ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = "store", ["LogId"] = "sa", ["LogPass"] = "",
                ["ProductId"] = "hbposv10", ["ProductName"] = "pos", ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = "000",
                ["StockNo"] = "000", ["AppDir"] = _appDir, ["IsConnectServer"] = "1", ["NeedLocalDb"] = "0"
            }.ToString())));
            Assert.Equal("1", init["ErrorCode"].ToString());
            // PromPlatform goes through CallProm; the others are public calls of the manager.
            string res = method == "PromPlatform" ? _prom.CallProm(method, Uri.EscapeDataString(json))
                : (string)typeof(PromManager).GetMethod(method).Invoke(_prom, new object[] { json });
            Assert.Equal("1", JObject.Parse(res)["ErrorCode"].ToString());
            Application.DoEvents();
            Assert.Single(Application.OpenForms.Cast<Form>(), f => f.GetType() == form);
        }
    }
}
