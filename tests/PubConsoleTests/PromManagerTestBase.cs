using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;

namespace PubConsoleTests
{
    /// <summary>What the PromManager tests share: the SQL Server stand-in, one manager, its AppDir, CallProm, a database with the base tables, and Init.</summary>
    public abstract class PromManagerTestBase : IDisposable
    {
        protected readonly SqlStandIn _sql = new SqlStandIn();
        protected readonly PromManager _prom = new PromManager();
        protected readonly string _appDir;

        protected PromManagerTestBase(string dirName)
        {
            _appDir = Path.Combine(Path.GetTempPath(), dirName + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_appDir);
        }

        public void Dispose()
        {
            Application.DoEvents();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            _sql.Dispose();
        }

        protected JObject Call(string method, string json) => JObject.Parse(_prom.CallProm(method, Uri.EscapeDataString(json)));

        /// <summary>A database with the back-office base tables, as the host has it before Init.</summary>
        protected DBHelper Db(string name)
        {
            DBHelper db = new DBHelper();
            db.ConnectString = _sql.ConnectionString(name);
            SqlStandIn.RunScript(db.ConnectString, "007_PubConsole/sql/schema.sql");
            return db;
        }

        protected JObject Init(string db, string branch, bool online = true, string productId = "hbposv10") => Call("Init", new JObject
        {
            ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = db, ["LogId"] = "sa", ["LogPass"] = "",
            ["ProductId"] = productId, ["ProductName"] = "pos", ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = branch,
            ["StockNo"] = branch, ["AppDir"] = _appDir, ["IsConnectServer"] = online ? "1" : "0", ["NeedLocalDb"] = online ? "0" : "1"
        }.ToString());
    }
}
