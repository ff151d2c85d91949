using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>The PromManager calls that, once Init has run online, answer ErrorCode "1" and open their window.</summary>
    [Collection("SpContext")]
    public class PromCallsTests : PromManagerTestBase
    {
        public PromCallsTests() : base("promcalls")
        {
        }

        [Theory]
        [InlineData("PromPlatform", "{\"GrantString\":\"1111111\",\"PlanNo\":\"\",\"yPos\":\"\"}", typeof(FrmSheetPromPlatform))]
        [InlineData("ElecPoster", "{\"yPos\":\"\"}", typeof(FrmElecPoster))]
        [InlineData("PromAISetting", "{\"grantString\":\"1\"}", typeof(FrmAISetting))]
        public void Call_AfterOnlineInit_OpensItsWindow(string method, string json, Type form)
        {
            SqlStandIn.RunScript(Db("store").ConnectString, "007_PubConsole/sql/prom_base.sql");
            Assert.Equal("1", Init("store", "000")["ErrorCode"].ToString());
            // PromPlatform goes through CallProm; the others are public calls of the manager.
            string res = method == "PromPlatform" ? _prom.CallProm(method, Uri.EscapeDataString(json))
                : (string)typeof(PromManager).GetMethod(method).Invoke(_prom, new object[] { json });
            Assert.Equal("1", JObject.Parse(res)["ErrorCode"].ToString());
            Application.DoEvents();
            Assert.Single(Application.OpenForms.Cast<Form>(), f => f.GetType() == form);
        }
    }
}
