using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using Shared;
using StandIns;
using static Shared.Reflect;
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

        /// <summary>Lets the window's messages run for a while.</summary>
        protected static void Pump(int ms = 300)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            Wait.Until(() => DateTime.Now >= until, "pumping", 5, Application.DoEvents);
        }

        protected static void Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);

        /// <summary>Picks the rows whose codes are in "codes" (comma-separated) in a shown FrmSearchCode and presses OK; false for other forms.</summary>
        internal static bool AnswerSearchCode(Form f, string codes)
        {
            if (!(f is FrmSearchCode) || !f.Visible)
                return false;
            DataGridView dgv = Field<DataGridView>(f, "dgvCode");
            dgv.ClearSelection();
            foreach (DataGridViewRow row in dgv.Rows)
                row.Selected = codes.Split(',').Contains(row.Cells[0].Value.ToString().Trim());
            Call(f, "btnOk_Click", null, EventArgs.Empty);
            return true;
        }
    }
}
