using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 电子海报: 列出进行中的促销方案 (t_pub_plan_flow), 选中方案后画出海报 (方案名, 日期, 商品与促销价),
    /// 可另存为 jpg 供电子屏播放
    /// </summary>
    public class FrmElecPoster : FrmBase
    {
        private SpContext _spc;
        internal DataGridView dgvPlan;
        internal PictureBox picPoster;
        private DataTable _dtFlow;

        public FrmElecPoster(SpContext spc)
        {
            _spc = spc;
            InitializeComponent();
            LoadPlans();
        }

        private void InitializeComponent()
        {
            this.Text = "电子海报";
            this.Width = 960;
            this.Height = 640;
            this.StartPosition = FormStartPosition.CenterScreen;
            dgvPlan = new DataGridView { Dock = DockStyle.Left, Width = 360, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
            dgvPlan.SelectionChanged += dgvPlan_SelectionChanged;
            picPoster = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Button btnSave = new Button { Text = "保存海报", Left = 8, Top = 8, Width = 100 };
            btnSave.Click += btnSave_Click;
            plBottom.Controls.Add(btnSave);
            this.Controls.Add(picPoster);
            this.Controls.Add(dgvPlan);
            this.Controls.Add(plBottom);
        }

        /// <summary>
        /// 进行中的促销商品
        /// </summary>
        private void LoadPlans()
        {
            string sql = @"select f.plan_no, f.plan_name, f.plan_desc, f.rule_no, f.begin_date, f.end_date, f.item_no, i.item_name, f.price, f.sale_price, f.rate
                from t_pub_plan_flow f left join t_bd_item_info i on i.item_no = f.item_no
                where f.begin_date <= @today and f.end_date >= @today order by f.plan_no, f.id";
            _dtFlow = _spc.SParam.dbHelper.GetData(sql, new SqlParameter("@today", DateTime.Today));
            DataTable dtPlan = _dtFlow.DefaultView.ToTable(true, "plan_no", "plan_name", "begin_date", "end_date");
            dgvPlan.DataSource = dtPlan;
        }

        private void dgvPlan_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvPlan.CurrentRow == null)
                return;
            Image old = picPoster.Image;
            picPoster.Image = DrawPoster(SISString.TryStr(dgvPlan.CurrentRow.Cells["plan_no"].Value));
            if (old != null) old.Dispose();
        }

        /// <summary>
        /// 画出一个方案的海报
        /// </summary>
        internal Bitmap DrawPoster(string planNo)
        {
            DataRow[] rows = _dtFlow.Select("plan_no = '" + planNo.Replace("'", "''") + "'");
            Bitmap bmp = new Bitmap(600, 140 + Math.Max(rows.Length, 1) * 36);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font fTitle = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold))
            using (Font fText = new Font(FontFamily.GenericSansSerif, 14))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Firebrick, 0, 0, bmp.Width, 64);
                if (rows.Length == 0)
                    return bmp;
                DataRow first = rows[0];
                g.DrawString(SISString.TryStr(first["plan_name"]), fTitle, Brushes.White, 16, 12);
                g.DrawString(SISString.TryDateTime(first["begin_date"]).Value.ToString("yyyy-MM-dd") + " 至 " + SISString.TryDateTime(first["end_date"]).Value.ToString("yyyy-MM-dd") + "  " + SISString.TryStr(first["plan_desc"]), fText, Brushes.Black, 16, 76);
                int y = 116;
                foreach (DataRow row in rows)
                {
                    string name = SISString.TryStr(row["item_name"]);
                    if (name == "") name = SISString.TryStr(row["item_no"]);
                    g.DrawString(name, fText, Brushes.Black, 16, y);
                    if (SISString.TryDec(row["price"]) != 0)
                        g.DrawString("原价 " + SISString.TryDec(row["price"]).ToString("0.00"), fText, Brushes.Gray, 300, y);
                    if (SISString.TryDec(row["sale_price"]) != 0)
                        g.DrawString("促销价 " + SISString.TryDec(row["sale_price"]).ToString("0.00"), fText, Brushes.Firebrick, 440, y);
                    else if (SISString.TryDec(row["rate"]) != 0)
                        g.DrawString("折扣 " + SISString.TryDec(row["rate"]).ToString("0.##"), fText, Brushes.Firebrick, 440, y);
                    y += 36;
                }
            }
            return bmp;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (picPoster.Image == null)
                return;
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "JPG|*.jpg", FileName = SISString.TryStr(dgvPlan.CurrentRow.Cells["plan_no"].Value) + ".jpg" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                    picPoster.Image.Save(dlg.FileName, ImageFormat.Jpeg);
            }
        }
    }
}
