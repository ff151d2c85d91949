/*
 * Builds the columns of this control's DataGridViewEx grid, either from a saved column layout or
 * from the grid's own ListColumn definitions, and handles the grid's events.
 * SetDataGridViewColumns clears the grid and may add a row-number column. For a main-item rule it
 * then looks up a layout by operator id, form id and table id. If the lookup returns rows,
 * ReSetColumns adds columns in the saved order and applies the saved visibility, print flag,
 * header and width. Otherwise every ListColumn entry is added as defined. ResetColumns turns one
 * DataColumnParm into one appended grid column. The event handlers pass row entry on to the owning
 * form and keep the cell value from before an edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace PubConsole
{
    public partial class UCPromData : UserControl
    {
        #region 返回列表内容
        /// <summary>
        /// Supplies the grid's own column definition list as the default column set.
        /// </summary>
        private List<object> frmSet_GetDefaultColumns()
        {
            return dgvData.ListColumn;
        }
        #endregion

        #region -- 设置表格列相关事件---
        /// <summary>
        /// Throws when the grid has no column definitions. In the designer it returns at once
        /// without touching the grid.
        /// </summary>
        public virtual void SetDataGridViewColumns(DataGridViewEx grid, string frmId, int tableId)
        {
            if (DesignMode) return;
            if (grid.ListColumn.Count <= 0)
            {
                throw (new ArgumentNullException("还没有初始化列表！"));
            }

            //判断是否存在 row_id 字段
            bool isHaveRowId = false;
            // Remembers whether the definitions include row_id, so that column can be added back
            // if a saved layout leaves it out.
            foreach (DataColumnParm item in grid.ListColumn)
            {
                if (item.ColumnName == "row_id")
                {
                    isHaveRowId = true;
                    break;
                }
            }

            // Clearing first makes every call rebuild all columns from scratch, appended in order.
            grid.Columns.Clear();
            
            //首列不允许自动增加
            grid.AutoGenerateColumns = false;
            
            //添加序号
            if (grid.RowNoVisible)
            {
                //属性
                grid.Columns.Add("rownum", "行号");
                grid.Columns["rownum"].Width = 40;
                grid.Columns["rownum"].ReadOnly = true;
                grid.Columns["rownum"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            DataTable dtSetData = new DataTable();
            // A saved layout is used only for main-item data with a rule number whose last
            // character is "I". Every other case keeps dtSetData as an empty table and falls
            // through to the definition list.
            if (!string.IsNullOrEmpty(this.RuleNo) 
                && SISString.Right(this.RuleNo, 1) == "I"  && _typeFlag == PromDataType.MainItem)
            {
                // Any failure while fetching the layout is swallowed. The table then stays empty,
                // so the grid is built from ListColumn instead.
                try
                {
                    DBHelper spHelper = GPubClass.GetHelper(_spCon, InterfaceFlag.Prom);
                    string operId = "";
                    operId = GPubClass.GetParam(_spCon, StrFlag.OperID, InterfaceFlag.Prom);
                    SYSColumnsBll Sbll = new SYSColumnsBll(spHelper);
                    dtSetData = Sbll.SelectTableColumn(operId, frmId, tableId);
                }
                catch { }
            }
            int colIndex = 0;
            // With a saved layout, only the ListColumn entries named in the layout are added.
            // Definitions the layout does not mention get no grid column.
            if (dtSetData != null && dtSetData.Rows.Count > 0)
            {
                colIndex = ReSetColumns(grid, dtSetData,colIndex);
                // row_id is appended after the saved columns only when the definitions contain it
                // and the layout did not already place it.
                if (isHaveRowId && !grid.Columns.Contains("row_id"))
                {
                    DataColumnParm li = new DataColumnParm("row_id", "row_id", 80, AlignmentMethod.Left, false,
                        GlobalFormatType.Quantity,
                        PriceGrantType.None, false, true, true);
                    ResetColumns(grid, li);
                }
            }
            else
            {
                foreach (DataColumnParm li in grid.ListColumn)
                {
                    ResetColumns(grid, li);
                }
            }
        }

        /// <summary>
        /// Reads only the first layout row. Each of its five fields is a comma-separated list, and
        /// position r in every list describes one column. For example, col_id "item_no,item_name"
        /// with col_visible "Y,N" shows item_no and hides item_name. Each list is indexed by r, so
        /// the other lists need at least as many entries as col_visible. The method returns the
        /// index one past the last column added.
        /// </summary>
        private int ReSetColumns(DataGridViewEx grid, DataTable dtSetData,int colIndex)
        {
            string[] colsPrint = dtSetData.Rows[0]["col_print"].ToString().Split(new char[] { ',' });
            string[] colsVisible = dtSetData.Rows[0]["col_visible"].ToString().Split(new char[] { ',' });
            string[] colsName = dtSetData.Rows[0]["col_name"].ToString().Split(new char[] { ',' });
            string[] colsId = dtSetData.Rows[0]["col_id"].ToString().Split(new char[] { ',' });
            string[] colsWidth = dtSetData.Rows[0]["col_width"].ToString().Split(new char[] { ',' });

            if (grid.RowNoVisible)
            {
                // Skip past the row-number column so colIndex points at the column that
                // ResetColumns is about to append.
                colIndex = colIndex + 1;
            }

            int index = 0;
            // The number of saved columns is taken from the col_visible list.
            for (int r = 0; r < colsVisible.Length; r++)
            {
                index = -1;
                for (int i = 0; i<grid.ListColumn.Count; i++)
                {
                    if (((DataColumnParm)grid.ListColumn[i]).ColumnName == colsId[r])
                    {
                        index = i;
                        break;
                    }
                }

                // Ids with no matching definition are skipped. colIndex is not advanced, because
                // no column was appended.
                if (index < 0) continue;
                DataColumnParm li = grid.ListColumn[index] as DataColumnParm;
                // Only an exact "Y" counts as true; "y", "N" or an empty entry all give false.
                li.IsVisiable = colsVisible[r] == "Y" ? true : false;
                    li.IsPrint = colsPrint[r] == "Y" ? true : false;
                    ResetColumns(grid, li);
                    // ResetColumns always appends, so colIndex is the index of the column just
                    // added. The header and width must be set on that column.
                    grid.Columns[colIndex].HeaderText = colsName[r];
                    // Width rule: an empty entry gives 0, four or more characters give 1000, and
                    // anything else is parsed. So "120" gives 120 and "1500" gives 1000. A short
                    // non-numeric entry such as "ab" makes Convert.ToInt32 throw.
                    int width = 0;
                    if (string.IsNullOrEmpty(colsWidth[r]))
                    {
                        width = 0;
                    }
                    else if (colsWidth[r].Length >= 4)
                    {
                        width = 1000;
                    }
                    else
                    {
                        width = Convert.ToInt32(colsWidth[r]);
                    }
                    grid.Columns[colIndex].Width = width;
                    // Writes the width and header back into the definition, so later reads of
                    // ListColumn reflect the saved layout.
                    li.Width = width;
                    li.HeadText = colsName[r];
                    colIndex = colIndex + 1;
            }
            return colIndex;
        }

        /// <summary>
        /// Always appends exactly one column at the end of grid.Columns. The column's Name is the
        /// definition's ColumnName, and its Tag holds the definition itself. Combo box, check box
        /// and calendar columns return early, so they skip the price visibility and format handling
        /// below.
        /// </summary>
        public void ResetColumns(DataGridViewEx grid, DataColumnParm li)
        {
            if (li.ColumnCtl == ColumnControl.CombBox)
            {
                // The combo column binds its cell to the first column of li.DtData and displays
                // the second. DtData therefore needs at least two columns. DataPropertyName is set
                // twice, and the later value from DtData wins.
                DataGridViewComboBoxColumn cboBox = new DataGridViewComboBoxColumn();
                cboBox.Name = li.ColumnName;
                cboBox.DataPropertyName = li.ColumnName;
                cboBox.HeaderText = li.HeadText;
                cboBox.Visible = li.IsVisiable;
                cboBox.ReadOnly = li.IsReadonly;
                cboBox.Width = li.Width;
                cboBox.ValueMember = li.ColumnName;
                cboBox.DataPropertyName = li.DtData.Columns[0].ColumnName;
                cboBox.DisplayMember = li.DtData.Columns[1].ColumnName;
                cboBox.DataSource = li.DtData;
                cboBox.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;

                cboBox.Tag = li;
                grid.Columns.Add(cboBox);
                return;
            }
            if (li.ColumnCtl == ColumnControl.CheckBox)
            {
                // Check box cells store the strings "1" and "0" rather than booleans.
                DataGridViewCheckBoxColumn chkColumn = new DataGridViewCheckBoxColumn();
                chkColumn.Name = li.ColumnName;
                chkColumn.DataPropertyName = li.ColumnName;
                chkColumn.HeaderText = li.HeadText;
                chkColumn.Visible = li.IsVisiable;
                chkColumn.ReadOnly = li.IsReadonly;
                chkColumn.Width = li.Width;
                chkColumn.ValueType = typeof(string);

                chkColumn.TrueValue = "1";
                chkColumn.FalseValue = "0";
                chkColumn.Tag = li;
                grid.Columns.Add(chkColumn);
                return;
            }
            if (li.ColumnCtl == ColumnControl.Calendar)
            {
                DataGridViewCalendarColumn calColumn = new DataGridViewCalendarColumn();
                calColumn.Name = li.ColumnName;
                calColumn.DataPropertyName = li.ColumnName;
                calColumn.HeaderText = li.HeadText;
                calColumn.Visible = li.IsVisiable;
                calColumn.ReadOnly = li.IsReadonly;
                calColumn.Width = li.Width;
                calColumn.Tag = li;
                grid.Columns.Add(calColumn);
                return;
            }
            // Text box columns are the only kind that get alignment, edit colouring, price
            // visibility and a display format.
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = li.HeadText;
            col.Name = li.ColumnName;
            col.DataPropertyName = li.ColumnName;
            col.ReadOnly = li.IsReadonly;
            col.Width = li.Width;
            col.DefaultCellStyle.Alignment = GetAlignment(li.Direction);
            col.Tag = li;
            col.Visible = li.IsVisiable;
            // Editable columns get the grid's Editcolor background so they stand apart from
            // read-only ones.
            if (!col.ReadOnly)
            {
                col.DefaultCellStyle.BackColor = grid.Editcolor;
            }
            // Each character of PriceRight controls one price type. Position 0 covers both InPrice
            // and CostPrice; positions 1 to 4 cover SalePrice, WsPrice, VipPrice and DcPrice. A
            // "1" keeps the defined visibility, anything else hides the column. For example,
            // "10100" shows in and cost prices and wholesale prices, and hides sale, VIP and DC
            // prices. PriceRight must reach the position being read, or Substring throws.
            switch (li.PriceGrant)
            {
                case PriceGrantType.InPrice:
                    if (_spCon.SParam.PriceRight.Substring(0, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                case PriceGrantType.CostPrice:
                    if (_spCon.SParam.PriceRight.Substring(0, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                case PriceGrantType.SalePrice:
                    if (_spCon.SParam.PriceRight.Substring(1, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                case PriceGrantType.WsPrice:
                    if (_spCon.SParam.PriceRight.Substring(2, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                case PriceGrantType.VipPrice:
                    if (_spCon.SParam.PriceRight.Substring(3, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                case PriceGrantType.DcPrice:
                    if (_spCon.SParam.PriceRight.Substring(4, 1).Equals("1"))
                    {
                        col.Visible = li.IsVisiable;
                    }
                    else
                    {
                        col.Visible = false;
                    }
                    break;
                default:
                    col.Visible = li.IsVisiable;
                    break;
            }
            // Overwrites the definition's format string from the session parameters. Percent uses
            // the .NET standard "p" percent format. Types not listed keep whatever format string
            // the definition already had.
            switch (li.GlobalFormat)
            {
                case GlobalFormatType.Date:
                    li.GlobalFormatString = _spCon.SParam.DateFormat;
                    break;
                case GlobalFormatType.DateTime:
                    li.GlobalFormatString = _spCon.SParam.DateTimeFormat;
                    break;
                case GlobalFormatType.Quantity:
                    li.GlobalFormatString = _spCon.SParam.NumberFormat;
                    break;
                case GlobalFormatType.Price:
                    li.GlobalFormatString = _spCon.SParam.PriceFormat;
                    break;
                case GlobalFormatType.Money:
                    li.GlobalFormatString = _spCon.SParam.AmountFormat;
                    break;
                case GlobalFormatType.Percent:
                    li.GlobalFormatString = "p";
                    break;
                case GlobalFormatType.Rate:
                    li.GlobalFormatString = _spCon.SParam.RateFormat;
                    break;
            }
            col.DefaultCellStyle.Format = li.GlobalFormatString;
            grid.Columns.Add(col);
        }
        #endregion

        #region --其他业务逻辑--
        /// <summary>
        /// Right maps to MiddleRight and Center to MiddleCenter. Every other value falls back to
        /// MiddleLeft.
        /// </summary>
        private DataGridViewContentAlignment GetAlignment(AlignmentMethod direction)
        {
            if (direction == AlignmentMethod.Right)
            {
                return DataGridViewContentAlignment.MiddleRight;
            }
            else if (direction == AlignmentMethod.Center)
            {
                return DataGridViewContentAlignment.MiddleCenter;
            }
            else
            {
                return DataGridViewContentAlignment.MiddleLeft;
            }
        }
        #endregion

        #region --事件--
        /// <summary>
        /// Main data rows go to one callback on the owning form and send-gift rows to another.
        /// Other data types notify the form of nothing.
        /// </summary>
        protected void dgvData_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (FrmProm != null)
            {
                if (IsMainData)
                {
                    FrmProm.ucData_DataRowEnterCallBack(sender, e);
                }
                else if(_typeFlag == PromDataType.SendGift)
                {
                    FrmProm.ucSendGift_DataRowEnterCallBack(sender, e);
                }
            }
            
            // The item relation panel is refreshed with the entered row's item_no. It gets an
            // empty string when the row index is negative or the grid has no item_no column.
            if (ucItemRela.Visible)
            {
                string itemNo = "";
                if (e.RowIndex >= 0 && dgvData.Columns.Contains("item_no"))
                {
                    itemNo = SISString.TryStr(dgvData.Rows[e.RowIndex].Cells["item_no"].Value).Trim();
                }
                ShowItemRelaInfo(itemNo);
            }
        }

        /// <summary>
        /// Notifications for the header row (RowIndex -1) are ignored.
        /// </summary>
        protected void dgvData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            int columnIndex = e.ColumnIndex;


        }

        protected void dgvData_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        protected void dgvData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            int columnIndex = e.ColumnIndex;

        }

        /// <summary>
        /// Keeps the current cell's value before editing starts in _backUpData. Each new edit
        /// overwrites the value stored by the previous one.
        /// </summary>
        public void dgvData_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dgvData.CurrentCell != null)
            {
                _backUpData = dgvData.CurrentCell.Value;
            }
        }

        #endregion

    }
}
