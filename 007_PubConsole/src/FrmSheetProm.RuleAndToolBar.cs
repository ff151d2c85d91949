using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 促销方案: 方式/范围/星期/时段/页签的处理, 工具条, 单号, 审核
    /// </summary>
    public partial class FrmSheetProm : FrmBase
    {
        /// <summary>
        /// 窗体关闭后通知宿主
        /// </summary>
        public Action yg;

        #region 方式与范围
        private void rbMode_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null || !rb.Checked)
                return;
            UCPromRuleBase uc;
            string prefix;
            if (rb == rbZK) { if (_ucZK == null) _ucZK = new UCPromZK(); uc = _ucZK; _type = "0"; prefix = "D"; }
            else if (rb == rbTJ) { if (_ucTJ == null) _ucTJ = new UCPromTJ(); uc = _ucTJ; _type = "1"; prefix = "P"; }
            else { if (_ucMM == null) _ucMM = new UCPromMM(); uc = _ucMM; _type = rb == rbMM ? "2" : "3"; prefix = rb == rbMM ? "F" : "M"; }

            foreach (Control c in new Control[] { _ucZK, _ucTJ, _ucMM })
            {
                if (c != null && c != uc) c.Visible = false;
            }
            if (!gbType.Controls.Contains(uc))
            {
                uc.Location = new Point(6, 20);
                uc.OnRuleChanged += RuleChanged;
                gbType.Controls.Add(uc);
            }
            uc.Visible = true;
            // 只列出本方式的规则, 选第一个
            RadioButton rbFirst = null;
            foreach (Control c in uc.Controls)
            {
                RadioButton r = c as RadioButton;
                if (r == null || c.Parent != uc) continue;
                string rule = SISString.TryStr(r.Tag, "");
                r.Visible = rule.StartsWith(prefix);
                if (r.Visible && rbFirst == null) rbFirst = r;
            }
            // 混合规则只按"混合"范围
            bool bMix = prefix == "M";
            ucMix.Visible = bMix;
            foreach (RadioButton r in new RadioButton[] { rbAll, rbItem, rbCls, rbPP, rbClsPPJc, rbClsPPBl, rbSUP })
                r.Enabled = !bMix;
            if (bMix) _rangeFlag = "M";
            else if (_rangeFlag == "" || _rangeFlag == "M") { rbAll.Checked = true; _rangeFlag = "A"; }

            string cur = uc.RuleNo;
            if (_ruleNo.Length > 0 && _ruleNo.StartsWith(prefix))
                uc.SetRuleType(_ruleNo.Substring(0, 2));
            else if (rbFirst != null)
            {
                if (rbFirst.Checked) RuleChanged(SISString.TryStr(rbFirst.Tag, ""));
                else rbFirst.Checked = true;
            }
            ChangeToEditingStatus();
        }

        /// <summary>
        /// 方式面板里选中的规则变化
        /// </summary>
        private void RuleChanged(string ruleNo)
        {
            _ruleNo = ruleNo;
            CurrentRuleChanged();
        }

        private void rbRange_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null || !rb.Checked)
                return;
            if (rb == rbAll) _rangeFlag = "A";
            else if (rb == rbItem) _rangeFlag = "I";
            else if (rb == rbCls) _rangeFlag = "C";
            else if (rb == rbPP) _rangeFlag = "B";
            else if (rb == rbSUP) _rangeFlag = "S";
            else { _rangeFlag = "M"; _crossFlag = rb == rbClsPPJc ? "1" : "0"; }
            CurrentRuleChanged();
            ChangeToEditingStatus();
        }

        /// <summary>
        /// 规则+范围变了就按新规则重建明细
        /// </summary>
        private void CurrentRuleChanged()
        {
            _currentRuleNo = _ruleNo + _rangeFlag;
            if (_currentRuleNo != _lastRuleNo)
            {
                _lastRuleNo = _currentRuleNo;
                SetDetail();
            }
            SetIsTime();
        }

        /// <summary>
        /// 按方案的规则选中促销方式
        /// </summary>
        private void InitMode()
        {
            if (_ruleNo.Length == 0)
                return;
            RadioButton rb;
            switch (_ruleNo.Substring(0, 1))
            {
                case "D": rb = rbZK; break;
                case "P": rb = rbTJ; break;
                case "F": rb = rbMM; break;
                default: rb = rbMMMix; break;
            }
            rb.Checked = true;
            rbMode_CheckedChanged(rb, null);
        }

        /// <summary>
        /// 按方案的范围标志选中范围
        /// </summary>
        private void InitRange()
        {
            RadioButton rb;
            switch (_rangeFlag)
            {
                case "I": rb = rbItem; break;
                case "C": rb = rbCls; break;
                case "B": rb = rbPP; break;
                case "S": rb = rbSUP; break;
                case "M": rb = _crossFlag == "1" ? rbClsPPJc : rbClsPPBl; break;
                default: rb = rbAll; break;
            }
            rb.Checked = true;
            rbRange_CheckedChanged(rb, null);
        }

        private void chkW1_CheckedChanged(object sender, EventArgs e)
        {
            ChangeToEditingStatus();
        }

        private void chkIsTime_CheckedChanged(object sender, EventArgs e)
        {
            tBegin.Enabled = chkIsTime.Checked && chkIsTime.Enabled;
            tEnd.Enabled = chkIsTime.Checked && chkIsTime.Enabled;
            if (sender != null)
                ChangeToEditingStatus();
        }

        private void tcnMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_newStyleRuleNo.Length > 0)
                return;
            btnPre.Enabled = tcnMain.SelectedIndex > 0;
            btnNext.Text = tcnMain.SelectedIndex == tcnMain.TabCount - 1 ? "保存(&S)" : "下一步(&N)";
        }
        #endregion

        #region 明细
        /// <summary>
        /// 按当前规则和范围重设明细表: 主表类型, 赠送/换购/例外商品/限量/混合条件的显示, 清空数据
        /// </summary>
        private void SetDetail()
        {
            if (_currentRuleNo.Length < 3)
                return;
            string rule = _currentRuleNo.Substring(0, 2);
            PromDataType mainType;
            switch (_rangeFlag)
            {
                case "I": mainType = PromDataType.MainItem; break;
                case "C": mainType = PromDataType.ItemCls; break;
                case "B": mainType = PromDataType.ItemPP; break;
                case "M": mainType = PromDataType.ClsPP; break;
                case "S": mainType = PromDataType.ItemSUP; break;
                default: mainType = PromDataType.RangeAll; break;
            }
            bool bSendItem = "FI/FG/FQ/MI/MG".IndexOf(rule) >= 0;
            bool bSendGift = "FG/FQ/FL/ML/FV/MV/FW/MG".IndexOf(rule) >= 0;
            bool bExt = _rangeFlag != "I";
            ucSendItem.Visible = bSendItem;
            ucSendGift.Visible = bSendGift;
            ucExtItem.Visible = bExt;
            ucLimit.Visible = rule.StartsWith("P");
            ucMix.Visible = rule.StartsWith("M");

            bool bRowId = bSendItem || bSendGift;
            SetDetailGrid(ucData, mainType, bRowId, true);
            SetDetailGrid(ucSendItem, PromDataType.SendItem, bRowId, false);
            SetDetailGrid(ucSendGift, PromDataType.SendGift, bRowId, false);
            SetDetailGrid(ucExtItem, PromDataType.JoinItem, false, false);
            if (ucLimit.Visible && ucLimit.CombLimit.Items.Count == 0)
                ucLimit.SetListData(true, "0", false);
        }

        private void SetDetailGrid(UCPromData uc, PromDataType typeFlag, bool needRowId, bool isMain)
        {
            uc.RuleNo = _currentRuleNo;
            uc.TypeFlag = typeFlag;
            uc.NeedRowId = needRowId;
            uc.IsMainData = isMain;
            uc.BranchList = txtBranchList.Text;
            uc.ResetSource();
            uc.Init();
        }

        /// <summary>
        /// 新样式: 明细面板按当前规则准备好
        /// </summary>
        private void PrePerDetailInfo()
        {
            _lastRuleNo = "";
            CurrentRuleChanged();
            tcnMain.SelectedIndex = 0;
        }

        /// <summary>
        /// 复制方案时按当前门店刷新售价
        /// </summary>
        private void InitDetailItemPrice()
        {
            if (ucData.DgvData.DtSource == null || !ucData.DgvData.DtSource.Columns.Contains("sale_price"))
                return;
            List<string> items = new List<string>();
            foreach (DataRow dr in ucData.DgvData.DtSource.Rows)
            {
                string itemNo = SISString.TryStr(dr["item_no"]).Trim();
                if (itemNo.Length > 0) items.Add("'" + itemNo.Replace("'", "''") + "'");
            }
            if (items.Count == 0)
                return;
            DataTable dt = _bll.GetItemPrice(_spCon.SParam.BranchNo, "(" + string.Join(",", items.ToArray()) + ")");
            foreach (DataRow dr in ucData.DgvData.DtSource.Rows)
            {
                DataRow[] rows = dt.Select("item_no='" + SISString.TryStr(dr["item_no"]).Trim().Replace("'", "''") + "'");
                if (rows.Length > 0)
                    dr["sale_price"] = rows[0]["sale_price"];
            }
            ucData.DgvData.DtSource.AcceptChanges();
        }

        /// <summary>
        /// 混合规则: 条件金额必须录入
        /// </summary>
        private bool CheckHMix()
        {
            if (!ucMix.Visible)
                return true;
            if (SISString.TryDec(ucMix.TxtValue.Text) <= 0)
            {
                MsgBox.Show("请输入买满条件！");
                ucMix.TxtValue.Focus();
                return false;
            }
            return true;
        }
        #endregion

        #region 单号/审核/其他
        /// <summary>
        /// 修改时沿用原单号, 新增/复制时取 PS+门店+yyMMdd+4位流水
        /// </summary>
        private string GetPlanNo()
        {
            if (_operType == "M" && txtPlanNo.Text.Trim().Length > 0)
                return txtPlanNo.Text.Trim();
            string today = _comBll.GetServerTime().ToString("yyMMdd");
            string maxNo = SISString.Str2Str(_bll.GetMaxPlanNo(_spCon.SParam.BranchNo, today));
            if (maxNo == "")
                return "PS" + _spCon.SParam.BranchNo + today + "0001";
            return maxNo.Substring(0, maxNo.Length - 4) + (SISString.TryInt(SISString.Right(maxNo, 4)) + 1).ToString("0000");
        }

        private bool HaveOtherWork()
        {
            if (_strWorkingInfo.Length > 0)
            {
                MsgBox.Show("正在" + _strWorkingInfo + "，请稍候！");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 审核已保存的方案
        /// </summary>
        private bool ApproveSheet(out string strErrMsg)
        {
            strErrMsg = "";
            string planNo = txtPlanNo.Text.Trim();
            if (_menuModel != null && !_menuModel.GrantApprove)
            {
                strErrMsg = "没有审核权限！";
                return false;
            }
            if (planNo.Length == 0 || !_bll.ExistsPlan(planNo))
            {
                strErrMsg = "请先保存促销方案！";
                return false;
            }
            if (_bEditing)
            {
                strErrMsg = "促销方案有修改，请先保存！";
                return false;
            }
            t_pub_plan_master m = new t_pub_plan_master();
            m.plan_no = planNo;
            m.confirm_man = _spCon.SParam.OperId;
            if (!_bll.Approve(m))
            {
                strErrMsg = "促销方案[" + planNo + "]审核失败，可能已审核！";
                return false;
            }
            return true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ucBranch_ButtonClick(object sender, EventArgs e)
        {
            txtBranchList.Text = ucBranch.OrgiValue == "ALL" ? GetAllBranchList() : ucBranch.OrgiValue.Replace(',', '|') + "|";
            ChangeToEditingStatus();
        }

        private void ucVipType_ButtonClick(object sender, EventArgs e)
        {
            FrmSearchCode frm = new FrmSearchCode(SearchCodeFlag.PromVipType2, "会员等级", true, InterfaceFlag.Prom);
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            ucscVipType.Value = frm.Value;
            ucscVipType.ObjName = frm.Value.IndexOf(',') >= 0 ? "多等级" : frm.CodeName;
            SetLimitVip(frm.Value, false);
            ChangeToEditingStatus();
        }

        /// <summary>
        /// 复制当前方案为新方案 (保存时取新单号)
        /// </summary>
        private void btnCopyNew_Click(object sender, EventArgs e)
        {
            if (sender != null && !CheckChanged()) return;
            _operType = "C";
            _planNO = "";
            _isPassState = false;
            txtPlanNo.Text = "";
            txtOperDate.Text = ""; txtOperMan.Text = ""; txtWorkDate.Text = ""; txtConfirmMan.Text = ""; txtStopMan.Text = ""; txtStopDate.Text = "";
            if (ucdtStart.DateValue < DateTime.Today) ucdtStart.DateValue = DateTime.Today;
            if (_master != null) _master.approve_flag = "0";
            if (_tlMain != null)
            {
                SetCanEditStatus();
                _tlMain.Items["tliSave"].Enabled = true;
                _tlMain.Items["tliApprove"].Enabled = false;
                _tlMain.Items["tliEnd"].Enabled = false;
                _tlMain.Items["tliCopy"].Enabled = false;
                _tlMain.Items["tliDelete"].Enabled = false;
                this.Text = _newStyleRuleName + "[复制]";
                pnlTitle.Text = this.Text;
            }
            _bEditing = true;
        }
        #endregion

        #region 新样式工具条
        private void LoadToolBar()
        {
            AddToolItem("tliNew", "新增", tliNew_Click);
            AddToolItem("tliSave", "保存", (s, e) => btnNext_Click(btnNext, e));
            AddToolItem("tliApprove", "审核", (s, e) => btnApprove_Click(s, e));
            AddToolItem("tliEnd", "终止", tliEnd_Click);
            AddToolItem("tliCopy", "复制", btnCopyNew_Click);
            AddToolItem("tliDelete", "删除", tliDelete_Click);
            AddToolItem("tliPrint", "打印", tliPrint_Click);
            if (_newStyleRuleNo == "PS" && "hbposv10/okbh11/hbposepro/hbposev9".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
                AddToolItem("tliRunTag", "打印价签", tliPrint_Click);
        }

        private void AddToolItem(string name, string text, EventHandler handler)
        {
            ToolStripButton tli = new ToolStripButton(text);
            tli.Name = name;
            tli.TextImageRelation = TextImageRelation.ImageAboveText;
            tli.Click += handler;
            _tlMain.Items.Add(tli);
        }

        private void tliNew_Click(object sender, EventArgs e)
        {
            if (!CheckChanged()) return;
            _operType = "N";
            _planNO = "";
            _isPassState = false;
            txtPlanNo.Text = ""; txtPlanName.Text = ""; txtPlanMemo.Text = "";
            txtOperDate.Text = ""; txtOperMan.Text = ""; txtWorkDate.Text = ""; txtConfirmMan.Text = ""; txtStopMan.Text = ""; txtStopDate.Text = "";
            ucdtStart.DateValue = DateTime.Today;
            ucdtEnd.DateValue = DateTime.Today.AddDays(30);
            _master = new t_pub_plan_master();
            _lastRuleNo = "";
            CurrentRuleChanged();
            SetCanEditStatus();
            _tlMain.Items["tliSave"].Enabled = true;
            _tlMain.Items["tliApprove"].Enabled = false;
            _tlMain.Items["tliEnd"].Enabled = false;
            _tlMain.Items["tliCopy"].Enabled = false;
            _tlMain.Items["tliDelete"].Enabled = false;
            this.Text = _newStyleRuleName + "[新增]";
            pnlTitle.Text = this.Text;
            _bEditing = false;
        }

        private void tliEnd_Click(object sender, EventArgs e)
        {
            string planNo = txtPlanNo.Text.Trim();
            if (planNo.Length == 0 || MsgBox.ShowYesNo("确认终止促销方案[" + planNo + "]？") != DialogResult.Yes)
                return;
            t_pub_plan_master m = new t_pub_plan_master();
            m.plan_no = planNo;
            m.stop_man = _spCon.SParam.OperId;
            if (_bll.EndSheet(m))
            {
                _master.approve_flag = "2";
                ucPromStats.lbStatus.Text = "已终止";
                ucPromStats.Visible = true;
                _tlMain.Items["tliEnd"].Enabled = false;
                _ucpPromList.btnQuery_Click(null, null);
                MsgBox.Show("促销方案终止成功！");
            }
        }

        private void tliDelete_Click(object sender, EventArgs e)
        {
            string planNo = txtPlanNo.Text.Trim();
            if (planNo.Length == 0 || MsgBox.ShowYesNo("确认删除促销方案[" + planNo + "]？") != DialogResult.Yes)
                return;
            t_pub_plan_master m = new t_pub_plan_master();
            m.plan_no = planNo;
            if (_bll.DeleteSheet(m))
            {
                _bEditing = false;
                _ucpPromList.btnQuery_Click(null, null);
                tliNew_Click(null, null);
            }
        }

        /// <summary>
        /// 打印: 明细导出为文本 (沿用明细表的导出)
        /// </summary>
        private void tliPrint_Click(object sender, EventArgs e)
        {
            ucData.BtnExport.PerformClick();
        }

        private void DrawMaster_Click(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            bool bFold = pb == null || SISString.TryStr(pb.Tag) == "-";
            int h = bFold ? 30 : _iNewStyleMasterHeight;
            int dy = h - pnlMaster.Height;
            pnlMaster.Height = h;
            pnlMode.Top += dy;
            pnlDetail.Top += dy;
            if (pb != null) pb.Tag = bFold ? "+" : "-";
        }

        private void DrawList_Click(object sender, EventArgs e)
        {
            DrawPromList();
        }

        /// <summary>
        /// 展开/收起方案列表
        /// </summary>
        private void DrawPromList()
        {
            bool bOpen = SISString.TryStr(_picDrawList.Tag) == "+";
            _pnlPromList.Height = bOpen ? pnlPromData.Height - _pnlPromList.Top - 30 : 24;
            _ucpPromList.Height = _pnlPromList.Height;
            _picDrawList.Tag = bOpen ? "-" : "+";
            _lbDrawList.Text = bOpen ? "收起" : "展开";
            if (bOpen) _ucpPromList.btnQuery_Click(null, null);
        }
        #endregion
    }
}
