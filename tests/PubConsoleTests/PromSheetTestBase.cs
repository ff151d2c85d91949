using System;
using System.Collections.Generic;
using System.Linq;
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
        protected readonly List<string> _boxes = new List<string>();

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

        /// <summary>Runs the body on an STA thread; every "interval" ms message boxes are closed (answering "answer") with their texts kept in _boxes, and other forms go to Answer.</summary>
        protected void OnUi(Action body, DialogResult answer = DialogResult.Yes, int interval = 100)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = interval };
                timer.Tick += (s, e) =>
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
                };
                timer.Start();
                Application.ThreadException += (s, e) => { if (error == null) error = e.Exception; };
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally
                {
                    timer.Stop();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "UI thread hung; boxes: " + string.Join(" / ", _boxes));
            if (error != null) throw new Exception("boxes: " + string.Join(" / ", _boxes), error);
        }

        /// <summary>Called by OnUi's timer for each open form that is not a message box.</summary>
        protected virtual void Answer(Form f)
        {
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

        /// <summary>Types the names into the Mono file dialog that form f shows and clicks its button; false while f is no file dialog
        /// or not ready: half a second of ticks, and the dialog's thumbnail thread let go of its lock (clicking earlier deadlocks Mono's file view).</summary>
        internal static bool AnswerFileDialog(Form f, string names)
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
