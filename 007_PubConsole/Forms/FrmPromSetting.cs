using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 促销参数设置: 总部的促销计算参数 (PromManager.InitCalculateParam 读取的那些 t_sys_system 参数),
    /// 勾选后保存; 权限串第一位为 1 才可保存
    /// </summary>
    public class FrmPromSetting : FrmBase
    {
        /// <summary>
        /// 参数编码, 名称
        /// </summary>
        internal static readonly string[,] PromParms = new string[,]
        {
            { "pos_cx_ma_sepcitem", "特价商品参与买满" },
            { "pos_cx_ma_sepcitemex", "特价商品按原价参与买满" },
            { "pos_cx_ma_NoMultiple", "买满赠送不翻倍" },
            { "pos_one_fgmg", "单品只参与一个买赠方案" },
            { "pos_cx_num_modify", "促销商品允许修改数量" },
            { "pos_return_tj", "退货按特价" },
            { "pos_sp_hint", "收银时提示促销" },
            { "pub_NoMultiplePlan", "多个方案不叠加" },
            { "pub_prom_IsItemQtyCtrol", "控制促销商品限量" },
            { "pos_ps_nopu", "特价商品不参与整单折扣" },
            { "unen_dis_nodis", "不打折商品不参与折扣" },
            { "pos_autoSelForOne", "只有一个赠品时自动选择" },
            { "pos_no_changeitem", "赠品不允许更换" },
            { "pos_plan_auto_selaLL", "自动选择全部方案" },
            { "pos_limit_spec", "特价限购" },
            { "pub_fr_nomultiplan", "满返方案不叠加" },
            { "pos_pe_nospecitem", "特价商品不参与第N件优惠" }
        };

        private string _grantString;
        private GCommonBll _gCommonBll;
        private string _branchNo;
        internal Dictionary<string, CheckBox> dicChk = new Dictionary<string, CheckBox>();
        internal TextBox txtGiftNum;
        internal Button btnSave;

        public FrmPromSetting(string grantString)
        {
            _grantString = SISString.Str2Str(grantString);
            SpContext spCont = SpContext.GetMcContext();
            _gCommonBll = new GCommonBll(spCont.SParam.dbHelper);
            _branchNo = spCont.SParam.zbBranchNo;
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            this.Text = "促销参数设置";
            this.Width = 480;
            this.Height = 560;
            this.StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel plParms = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(12) };
            for (int i = 0; i < PromParms.GetLength(0); i++)
            {
                CheckBox chk = new CheckBox { Text = PromParms[i, 1], Width = 400 };
                dicChk[PromParms[i, 0]] = chk;
                plParms.Controls.Add(chk);
            }
            Panel plGiftNum = new Panel { Width = 400, Height = 28 };
            plGiftNum.Controls.Add(new Label { Text = "赠品倍数", Left = 0, Top = 4, Width = 80 });
            txtGiftNum = new TextBox { Left = 84, Top = 0, Width = 80 };
            plGiftNum.Controls.Add(txtGiftNum);
            plParms.Controls.Add(plGiftNum);
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            btnSave = new Button { Text = "保存(&S)", Left = 270, Top = 8, Enabled = _grantString.StartsWith("1") };
            btnSave.Click += btnSave_Click;
            Button btnClose = new Button { Text = "关闭", Left = 360, Top = 8, DialogResult = DialogResult.Cancel };
            btnClose.Click += (s, e) => this.Close();
            plBottom.Controls.Add(btnSave);
            plBottom.Controls.Add(btnClose);
            this.Controls.Add(plParms);
            this.Controls.Add(plBottom);
        }

        private void LoadData()
        {
            foreach (KeyValuePair<string, CheckBox> kv in dicChk)
            {
                kv.Value.Checked = _gCommonBll.GetSysParm(_branchNo, kv.Key, "0") == "1";
            }
            txtGiftNum.Text = _gCommonBll.GetSysParm(_branchNo, "gift_num", "1");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                SaveData();
                MessageBox.Show("保存成功！", this.Text);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                MessageBox.Show(ex.Message, this.Text);
            }
        }

        /// <summary>
        /// 把勾选结果写回总部参数
        /// </summary>
        internal void SaveData()
        {
            foreach (KeyValuePair<string, CheckBox> kv in dicChk)
            {
                _gCommonBll.SetSysParm(_branchNo, kv.Key, kv.Value.Checked ? "1" : "0");
            }
            _gCommonBll.SetSysParm(_branchNo, "gift_num", SISString.TryDec(txtGiftNum.Text, 1).ToString("0.##"));
        }
    }
}
