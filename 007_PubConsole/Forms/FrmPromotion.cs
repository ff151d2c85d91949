using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 促销方案选择: 本单符合条件的多个方案列出供收银员勾选 (默认全选); 方案不允许叠加时只能选一个,
    /// 满减(FR/MR)方案不叠加时满减方案只能选一个; 确定后 lstRetPlan 中 select_flag 为选中
    /// </summary>
    public class FrmPromotion : FrmBase
    {
        public List<t_rm_plan_master> lstRetPlan { get; private set; }

        private bool _notMultiplePlan;
        private bool _frNotMultiplePlan;
        internal CheckedListBox clbPlan;

        public FrmPromotion(List<t_rm_plan_master> lstPlan, bool notMultiplePlan, bool frNotMultiplePlan, t_rm_vip_info vipInfo)
        {
            lstRetPlan = lstPlan;
            _notMultiplePlan = notMultiplePlan;
            _frNotMultiplePlan = frNotMultiplePlan;
            InitializeComponent();
            for (int i = 0; i < lstPlan.Count; i++)
            {
                clbPlan.Items.Add("[" + lstPlan[i].plan_no + "] " + lstPlan[i].plan_name);
                clbPlan.SetItemChecked(i, !_notMultiplePlan || i == 0);
            }
            clbPlan.ItemCheck += clbPlan_ItemCheck;
        }

        private void InitializeComponent()
        {
            this.Text = "选择促销方案";
            this.Width = 480;
            this.Height = 360;
            this.StartPosition = FormStartPosition.CenterScreen;
            clbPlan = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Button btnOk = new Button { Text = "确定", Left = 280, Top = 8, DialogResult = DialogResult.OK };
            btnOk.Click += (s, e) => SetSelected();
            Button btnCancel = new Button { Text = "取消", Left = 370, Top = 8, DialogResult = DialogResult.Cancel };
            plBottom.Controls.Add(btnOk);
            plBottom.Controls.Add(btnCancel);
            this.Controls.Add(clbPlan);
            this.Controls.Add(plBottom);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        private bool IsFR(int index)
        {
            return lstRetPlan[index].rule_no == "FR" || lstRetPlan[index].rule_no == "MR";
        }

        /// <summary>
        /// 不允许叠加时勾选一个就取消其他的
        /// </summary>
        private void clbPlan_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue != CheckState.Checked)
                return;
            for (int i = 0; i < clbPlan.Items.Count; i++)
            {
                if (i != e.Index && clbPlan.GetItemChecked(i) && (_notMultiplePlan || (_frNotMultiplePlan && IsFR(i) && IsFR(e.Index))))
                    clbPlan.SetItemChecked(i, false);
            }
        }

        internal void SetSelected()
        {
            for (int i = 0; i < lstRetPlan.Count; i++)
            {
                lstRetPlan[i].select_flag = clbPlan.GetItemChecked(i);
            }
        }
    }
}
