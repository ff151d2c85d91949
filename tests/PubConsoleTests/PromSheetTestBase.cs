using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>What the promotion sheet tests share: promdb with the base and promotion tables, Init, and the form-driving helpers.</summary>
    public abstract class PromSheetTestBase : PromManagerTestBase
    {
        protected readonly DBHelper _db;

        protected PromSheetTestBase(string dirName) : base(dirName)
        {
            _db = Db("promdb");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/prom_base.sql");
        }

        /// <summary>PromManager's Init online on promdb as the given product.</summary>
        protected void Init(string productId)
        {
            JObject ret = Init("promdb", "000", true, productId);
            Assert.True("1" == ret["ErrorCode"].ToString(), ret.ToString());
        }

        protected static void Pump(int ms = 300)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(20); }
        }

        protected static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        protected static void Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);

        /// <summary>Picks the row whose code is "code" in a shown FrmSearchCode and presses OK; false for other forms.</summary>
        internal static bool AnswerSearchCode(Form f, string code)
        {
            if (!(f is FrmSearchCode) || !f.Visible)
                return false;
            DataGridView dgv = Field<DataGridView>(f, "dgvCode");
            dgv.ClearSelection();
            foreach (DataGridViewRow row in dgv.Rows)
                row.Selected = row.Cells[0].Value.ToString().Trim() == code;
            Call(f, "btnOk_Click", null, EventArgs.Empty);
            return true;
        }
    }
}
