using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 促销中心: 按类别 (特价, 折扣, 单品买满, 混合) 列出可新建的促销方式 (PromSheetMasterBll.InitPromList),
    /// 点击一种方式新建该方式的促销方案; "促销列表" 打开方案列表
    /// </summary>
    public class FrmSheetPromPlatform : FrmBase
    {
        private string _grantString;
        private SpContext _spCon;

        public FrmSheetPromPlatform(string grantString)
        {
            _grantString = SISString.Str2Str(grantString);
            _spCon = SpContext.GetMcContext();
            if (_spCon.SParam.PromInfoList == null || _spCon.SParam.PromInfoList.Count == 0)
            {
                _spCon.SParam.PromInfoList = new PromSheetMasterBll().InitPromList();
            }
            InitializeComponent();
        }

        /// <summary>
        /// 权限串: 第一位新建/修改, 第二位审核
        /// </summary>
        internal FuncMode GetFuncMode()
        {
            FuncMode funcMode = GPubClass.GetFuncMode(this.Name);
            funcMode.GrantEdit = _grantString.Length == 0 || _grantString.Substring(0, 1) == "1";
            funcMode.GrantApprove = _grantString.Length < 2 || _grantString.Substring(1, 1) == "1";
            return funcMode;
        }

        private void InitializeComponent()
        {
            this.Text = "促销中心";
            this.Width = 900;
            this.Height = 620;
            this.StartPosition = FormStartPosition.CenterScreen;
            FlowLayoutPanel plTiles = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(8) };
            string[,] groups = new string[,] { { "P", "特价促销" }, { "D", "折扣促销" }, { "F", "单品买满促销" }, { "M", "混合买满促销" } };
            for (int g = 0; g < groups.GetLength(0); g++)
            {
                Label lbGroup = new Label { Text = groups[g, 1], Width = 840, Height = 24, Font = new Font(this.Font, FontStyle.Bold) };
                plTiles.Controls.Add(lbGroup);
                plTiles.SetFlowBreak(lbGroup, false);
                foreach (PromInfo info in _spCon.SParam.PromInfoList)
                {
                    if (info.PromFlag != groups[g, 0])
                        continue;
                    Button btn = new Button { Text = info.PromName, Tag = info, Width = 200, Height = 64, Image = info.PicBitmap, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight, Enabled = GetFuncMode().GrantEdit };
                    new ToolTip().SetToolTip(btn, info.PromDetailDesc);
                    btn.Click += btnProm_Click;
                    plTiles.Controls.Add(btn);
                }
            }
            Panel plTop = new Panel { Dock = DockStyle.Top, Height = 40 };
            Button btnList = new Button { Text = "促销列表", Left = 8, Top = 8, Width = 100 };
            btnList.Click += btnList_Click;
            plTop.Controls.Add(btnList);
            this.Controls.Add(plTiles);
            this.Controls.Add(plTop);
        }

        private void btnProm_Click(object sender, EventArgs e)
        {
            FrmSheetProm frm = new FrmSheetProm((PromInfo)((Button)sender).Tag, GetFuncMode());
            frm.Show();
        }

        private void btnList_Click(object sender, EventArgs e)
        {
            FrmSheetListProm frm = new FrmSheetListProm(_grantString);
            frm.Show();
        }
    }

    public partial class FrmSheetProm
    {
        /// <summary>
        /// 促销中心按单号查看/复制方案 (操作类型 "Q"/"C"/"M"), 权限取默认
        /// </summary>
        public FrmSheetProm(string planNo, string operType) : this(planNo, operType, null)
        {
        }
    }
}
