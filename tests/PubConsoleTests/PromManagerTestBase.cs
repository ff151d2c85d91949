using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using Shared;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>What the PromManager tests share: the SQL Server stand-in, one manager, its AppDir, CallProm, a database with the base tables, Init, and running a window's calls with its dialogs answered.</summary>
    public abstract class PromManagerTestBase : IDisposable
    {
        protected readonly SqlStandIn _sql = new SqlStandIn();
        protected readonly PromManager _prom = new PromManager();
        protected readonly string _appDir;
        protected readonly List<string> _boxes = new List<string>();

        protected PromManagerTestBase(string dirName)
        {
            _appDir = Path.Combine(Path.GetTempPath(), dirName + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_appDir);
        }

        public virtual void Dispose()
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

        protected JObject Init(string db, string branch, bool online = true, string productId = "hbposv10")
        {
            JObject init = InitJson(_sql, db, _appDir, productId, "pos", online);
            init["BranchNo"] = branch;
            init["StockNo"] = branch;
            return Call("Init", init.ToString());
        }

        /// <summary>The Init JSON the managers take: the database on the SQL stand-in as sa, operator 1001 of branch 000,
        /// the product and AppDir given; online or not (IsConnectServer, NeedLocalDb) only when given.</summary>
        internal static JObject InitJson(SqlStandIn sql, string db, string appDir, string productId = "pos", string productName = "pos", bool? online = null)
        {
            var init = new JObject
            {
                ["ServerName"] = "127.0.0.1," + sql.Port, ["Database"] = db, ["LogId"] = "sa", ["LogPass"] = "",
                ["ProductId"] = productId, ["ProductName"] = productName, ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = "000",
                ["StockNo"] = "000", ["AppDir"] = appDir
            };
            if (online != null)
            {
                init["IsConnectServer"] = online.Value ? "1" : "0";
                init["NeedLocalDb"] = online.Value ? "0" : "1";
            }
            return init;
        }

        /// <summary>Runs the body on the UI thread; every "interval" ms message boxes are closed (answering "answer") with their texts kept in _boxes, and other forms go to Answer.</summary>
        protected void OnUi(Action body, DialogResult answer = DialogResult.Yes, int interval = 100)
        {
            try
            {
                Ui.Run(() =>
                {
                    try { body(); }
                    finally { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose(); }
                }, () =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            _boxes.Add(fi == null ? f.Text : (string)fi.GetValue(f));
                            f.DialogResult = answer;
                        }
                        else
                            Answer(f);
                }, interval);
            }
            catch (Exception ex)
            {
                throw new Exception("boxes: " + string.Join(" / ", _boxes), ex);
            }
        }

        /// <summary>Called by OnUi's timer for each open form that is not a message box.</summary>
        protected virtual void Answer(Form f)
        {
        }

        /// <summary>Types the names into the Mono file dialog that form f shows and clicks its button; false while f is no file dialog
        /// or not ready: half a second of ticks, and the dialog's thumbnail thread let go of its lock (clicking earlier deadlocks Mono's file view).</summary>
        protected static bool AnswerFileDialog(Form f, string names)
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            if (!(f.GetType().GetField("owner", hidden)?.GetValue(f) is FileDialog dialog))
                return false;
            dialog.Tag = (int)(dialog.Tag ?? 0) + 1;
            object view = typeof(FileDialog).GetField("mwfFileView", hidden).GetValue(dialog);
            object creator = view.GetType().GetField("thumbCreator", hidden).GetValue(view);
            object thumbLock = creator == null ? new object() : creator.GetType().GetField("lockobject", hidden).GetValue(creator);
            if ((int)dialog.Tag < 5 || !Monitor.TryEnter(thumbLock))
                return false;
            Monitor.Exit(thumbLock);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", hidden).GetValue(dialog)).Text = names;
            ((Button)typeof(FileDialog).GetField("openSaveButton", hidden).GetValue(dialog)).PerformClick();
            return true;
        }
    }
}
