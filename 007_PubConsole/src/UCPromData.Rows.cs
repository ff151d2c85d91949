using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    public partial class UCPromData : UserControl
    {
        #region 列定义
        /// <summary>
        /// 明细表的全部字段 (各规则读写的列都在数据源里, 显示哪些列由 SetDetailSheetColumns 决定)
        /// </summary>
        private static readonly string[] _allCols = {
            "row_id", "flag", "item_no", "item_subno", "item_name", "item_size", "unit_no", "sale_price", "in_price", "profit_rate", "stock_qty",
            "item_clsno", "item_clsname", "brand_no", "brand_name", "icb_type", "icb_no", "icb_name", "sup_no", "sup_name",
            "spec_price", "rate", "dec_rate", "value", "je", "qty", "limit", "limit_qty", "limit_vip", "max_money", "max_qty", "exp_sale_qty",
            "group_id", "num_start", "num_end", "from_date", "to_date", "begin_time", "end_time", "time_limit", "vip_time_limit", "memo",
            "gift_type", "send_flag", "is_Specsav", "send_Specsav", "check_cls", "pay_rate", "valid_day_mode", "valid_day", "start_day",
            "valid_begin_date", "valid_end_date", "base_rate", "dis_price" };

        private DataColumnParm Col(string name, string head, int width, bool readOnly)
        {
            return new DataColumnParm(name, head, width, AlignmentMethod.Left, true, GlobalFormatType.None, PriceGrantType.None, false, readOnly, true);
        }

        /// <summary>
        /// 按数据类型和规则给出显示列, 同时建好数据源
        /// </summary>
        private List<object> SetDetailSheetColumns()
        {
            List<object> list = new List<object>();
            string rule = _ruleNo.Length >= 2 ? _ruleNo.Substring(0, 2) : _ruleNo;
            if (NeedRowId)
                list.Add(new DataColumnParm("row_id", "行号", 40, AlignmentMethod.Left, false, GlobalFormatType.Quantity, PriceGrantType.None, false, true, true));
            switch (_typeFlag)
            {
                case PromDataType.MainItem:
                case PromDataType.JoinItem:
                case PromDataType.SendItem:
                    list.Add(Col("item_no", "商品编码", 110, false));
                    list.Add(Col("item_name", "商品名称", 160, true));
                    list.Add(Col("item_size", "规格", 60, true));
                    list.Add(Col("unit_no", "单位", 40, true));
                    list.Add(Col("sale_price", "售价", 70, true));
                    if (_typeFlag == PromDataType.JoinItem)
                        list.Add(Col("flag", "标志", 40, true));
                    break;
                case PromDataType.ItemCls:
                    list.Add(Col("item_clsno", "类别编码", 100, false));
                    list.Add(Col("item_clsname", "类别名称", 160, true));
                    break;
                case PromDataType.ItemPP:
                    list.Add(Col("brand_no", "品牌编码", 100, false));
                    list.Add(Col("brand_name", "品牌名称", 160, true));
                    break;
                case PromDataType.ClsPP:
                    list.Add(Col("icb_type", "类型", 60, false));
                    list.Add(Col("icb_no", "编码", 100, false));
                    list.Add(Col("icb_name", "名称", 160, true));
                    break;
                case PromDataType.ItemSUP:
                    list.Add(Col("sup_no", "供应商编码", 100, false));
                    list.Add(Col("sup_name", "供应商名称", 160, true));
                    break;
                case PromDataType.SendGift:
                    list.Add(Col("gift_type", "礼券类型", 100, false));
                    list.Add(Col("qty", "数量", 60, false));
                    list.Add(Col("sale_price", "面值", 70, false));
                    list.Add(Col("valid_day", "有效天数", 60, false));
                    list.Add(Col("start_day", "生效天数", 60, false));
                    list.Add(Col("valid_begin_date", "有效开始", 90, false));
                    list.Add(Col("valid_end_date", "有效结束", 90, false));
                    break;
            }
            if (_typeFlag == PromDataType.SendItem)
            {
                list.Add(Col("qty", "数量", 60, false));
                list.Add(Col("value", "加价", 60, false));
                list.Add(Col("rate", "折扣", 60, false));
            }
            else if (_typeFlag != PromDataType.JoinItem && _typeFlag != PromDataType.SendGift)
            {
                // 条件列按规则
                if (rule == "PS" || rule == "PM" || rule == "PT" || rule == "PE")
                {
                    list.Add(Col("spec_price", "特价", 70, false));
                    list.Add(Col("limit_qty", "限量", 60, false));
                }
                else if (rule == "PQ" || rule == "PG")
                {
                    if (rule == "PG") list.Add(Col("group_id", "组号", 40, false));
                    list.Add(Col("qty", "数量", 60, false));
                    list.Add(Col("spec_price", "特价", 70, false));
                }
                else if (rule == "DD")
                {
                    list.Add(Col("rate", "折扣", 60, false));
                }
                else if (rule.StartsWith("D"))
                {
                    list.Add(Col("value", "买满", 70, false));
                    list.Add(Col("rate", "折扣", 60, false));
                }
                else if (rule.StartsWith("F") || rule.StartsWith("M"))
                {
                    list.Add(Col("value", "买满", 70, false));
                    list.Add(Col("je", "金额", 70, false));
                }
                list.Add(Col("memo", "备注", 120, false));
            }
            if (_dtSource == null)
            {
                _dtSource = new DataTable();
                foreach (string c in _allCols)
                    _dtSource.Columns.Add(c);
            }
            return list;
        }
        #endregion

        #region 表格操作
        /// <summary>
        /// 换规则时丢掉旧数据源, Init 时按新列重建
        /// </summary>
        public void ResetSource()
        {
            _dtSource = null;
            _curFindRowIndex = -1;
        }

        public bool ExistsCol(string colName)
        {
            return dgvData.Columns.Contains(colName);
        }

        /// <summary>
        /// 在当前视图里找第一个不合格的行: mode 0 空值, 1/2 不大于0, 3 不在(0,1], 4 不大于0或非整数; value 非空时找等于 value 的行
        /// </summary>
        public int GetDefautViewRowIndex(string colName, string value, string mode)
        {
            if (dgvData.DtSource == null)
                return 0;
            DataView dv = dgvData.DtSource.DefaultView;
            for (int i = 0; i < dv.Count; i++)
            {
                string v = SISString.TryStr(dv[i][colName]).Trim();
                decimal d = SISString.TryDec(v);
                bool hit;
                if (value.Length > 0) hit = v == value;
                else if (mode == "0") hit = v == "";
                else if (mode == "3") hit = d <= 0 || d > 1;
                else if (mode == "4") hit = d <= 0 || d != Math.Truncate(d);
                else hit = d <= 0;
                if (hit)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// 删除指定列为空的行
        /// </summary>
        public void DeleteBadRow(string colName)
        {
            if (dgvData.DtSource == null || !dgvData.DtSource.Columns.Contains(colName))
                return;
            for (int i = dgvData.DtSource.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dgvData.DtSource.Rows[i];
                if (dr.RowState != DataRowState.Deleted && SISString.TryStr(dr[colName]).Trim() == "")
                    dgvData.DtSource.Rows.RemoveAt(i);
            }
        }

        /// <summary>
        /// 行号为 rowId 的第一行位置, 没有返回 -1
        /// </summary>
        public int ExistsRowIdValue(int rowId)
        {
            if (dgvData.DtSource == null)
                return -1;
            for (int i = 0; i < dgvData.DtSource.Rows.Count; i++)
            {
                if (SISString.TryInt(dgvData.DtSource.Rows[i]["row_id"]) == rowId)
                    return i;
            }
            return -1;
        }

        public void SetCurentCellByRowID(int rowId)
        {
            if (!dgvData.Columns.Contains("row_id"))
                return;
            foreach (DataGridViewRow row in dgvData.Rows)
            {
                if (SISString.TryInt(row.Cells["row_id"].Value) == rowId)
                {
                    dgvDataCellFocus(row.Index, GetFirstEditColIndex());
                    break;
                }
            }
        }

        public int GetFirstEditColIndex()
        {
            foreach (DataGridViewColumn col in dgvData.Columns)
            {
                if (col.Visible && !col.ReadOnly)
                    return col.Index;
            }
            return 0;
        }

        public int GetMaxRowId()
        {
            int max = 0;
            if (dgvData.DtSource != null && dgvData.DtSource.Columns.Contains("row_id"))
            {
                foreach (DataRow dr in dgvData.DtSource.Rows)
                {
                    if (dr.RowState != DataRowState.Deleted && SISString.TryInt(dr["row_id"]) > max)
                        max = SISString.TryInt(dr["row_id"]);
                }
            }
            return max;
        }

        /// <summary>
        /// 锁定(只读)或放开某列
        /// </summary>
        public void LockCumon(bool bLock, string colName)
        {
            if (dgvData.CurrentRow != null && dgvData.Columns.Contains(colName))
                dgvData.CurrentRow.Cells[colName].ReadOnly = bLock;
        }

        private void dgvDataCellFocus(int rowIndex, int colIndex)
        {
            if (rowIndex < 0 || rowIndex >= dgvData.RowCount || colIndex < 0 || colIndex >= dgvData.ColumnCount)
                return;
            try
            {
                dgvData.CurrentCell = dgvData.Rows[rowIndex].Cells[colIndex];
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ProcessCellFocus()
        {
            if (_curRIndex >= 0 && _curCIndex >= 0)
                dgvDataCellFocus(_curRIndex, _curCIndex);
        }

        /// <summary>
        /// 表格末尾加一空行 (主商品给新行号, 附属表用当前主行号)
        /// </summary>
        public void AddNew()
        {
            if (dgvData.DtSource == null)
                return;
            DataRow nrow = dgvData.DtSource.NewRow();
            if (dgvData.DtSource.Columns.Contains("row_id"))
                nrow["row_id"] = IsMainData ? GetMaxRowId() + 1 : RowId;
            if (_typeFlag == PromDataType.JoinItem)
                nrow["flag"] = rbExtItem.Checked ? "E" : "F";
            dgvData.DtSource.Rows.Add(nrow);
            dgvData.DataBind();
            dgvDataCellFocus(dgvData.RowCount - 1, GetFirstEditColIndex());
        }

        /// <summary>
        /// 有有效调价单的商品提示
        /// </summary>
        private void AdjustPriceShow(string itemNo)
        {
            string msg;
            _bll.GetCurSpecPrice(BranchList ?? "", itemNo, DateTime.Today, out msg);
            if (!string.IsNullOrEmpty(msg))
                MsgBox.Show(msg);
        }

        private void ShowItemRelaInfo(string itemNo)
        {
            ItemRelaSaleQueryCond cond = new ItemRelaSaleQueryCond();
            cond.ItemNo = itemNo;
            cond.BranchList = BranchList ?? "";
            cond.SaleBranch = FrmProm == null ? "" : FrmProm.StockQtyBranch;
            cond.BranchLen = _spCon.SParam.BranchNo.Length;
            cond.ProductId = _spCon.SParam.ProductId;
            cond.Dt4WeekStart = DateTime.Today.AddDays(-28);
            cond.dt4WeekEnd = DateTime.Today;
            cond.DtLastWeekStart = DateTime.Today.AddDays(-7);
            cond.dtLastWeekEnd = DateTime.Today;
            ucItemRela.ShowData("商品关联信息[" + itemNo + "]", itemNo.Length == 0 ? null : _bll.GetItemRelaSaleData(cond));
        }
        #endregion

        #region 按钮
        private void btnRela_Click(object sender, EventArgs e)
        {
            ucItemRela.Visible = !ucItemRela.Visible;
            pnlGvData.Height = this.Height - pnlGvData.Location.Y - 2 - (ucItemRela.Visible ? ucItemRela.Height : 0);
            if (ucItemRela.Visible && dgvData.CurrentRow != null && dgvData.Columns.Contains("item_no"))
                ShowItemRelaInfo(SISString.TryStr(dgvData.CurrentRow.Cells["item_no"].Value).Trim());
        }

        private void btnChoose_Click(object sender, EventArgs e)
        {
            FrmItemSelect frm = new FrmItemSelect(_spCon.SParam.BranchNo);
            frm.SelectItemsCallback += dgvData_SelectItemsCallback;
            frm.ShowDialog();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            AddNew();
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            if (dgvData.CurrentRow == null)
                return;
            DataRowView drv = dgvData.CurrentRow.DataBoundItem as DataRowView;
            if (drv != null)
            {
                drv.Row.Delete();
                dgvData.DtSource.AcceptChanges();
                _isChange = true;
            }
        }

        /// <summary>
        /// 公式: 把当前列的值填到其下所有行
        /// </summary>
        private void btnFormaula_Click(object sender, EventArgs e)
        {
            if (dgvData.CurrentCell == null || dgvData.CurrentCell.ReadOnly)
                return;
            string colName = dgvData.Columns[dgvData.CurrentCell.ColumnIndex].Name;
            object v = dgvData.CurrentCell.Value;
            for (int i = dgvData.CurrentCell.RowIndex + 1; i < dgvData.RowCount; i++)
                dgvData.Rows[i].Cells[colName].Value = v;
            _isFormmuala = true;
            _isChange = true;
        }

        /// <summary>
        /// 设置: 保存当前列顺序与宽度为本操作员的列设置
        /// </summary>
        private void btnSet_Click(object sender, EventArgs e)
        {
            SetDataGridViewColumns(dgvData, _frmName + RuleNo, 0);
            if (dgvData.DtSource != null)
                dgvData.DataBind();
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter || txtFind.Text.Trim() == "" || !dgvData.Columns.Contains("item_no"))
                return;
            string key = txtFind.Text.Trim();
            for (int n = 1; n <= dgvData.RowCount; n++)
            {
                int i = (_curFindRowIndex + n) % dgvData.RowCount;
                string itemNo = SISString.TryStr(dgvData.Rows[i].Cells["item_no"].Value);
                string itemName = dgvData.Columns.Contains("item_name") ? SISString.TryStr(dgvData.Rows[i].Cells["item_name"].Value) : "";
                if (itemNo.IndexOf(key) >= 0 || itemName.IndexOf(key) >= 0)
                {
                    _curFindRowIndex = i;
                    dgvDataCellFocus(i, dgvData.Columns["item_no"].Index);
                    return;
                }
            }
        }
        #endregion
    }
}
