/*
 * Extends the WinForms DataGridView with descriptor-driven columns, plus a totals strip and a
 * paging bar drawn under the grid. Callers fill ListColumn through the Add overloads and call
 * SetDataGridViewColumns, which turns each DataColumnParm into a grid column that keeps the
 * descriptor in its Tag. They then set DtSource and call DataBind. DataBind adds expression
 * columns, computes sums into the descriptors, docks the footer container and rebuilds the paging
 * controls; the totals painter reads the sums back from the column Tags. EndInit moves the grid
 * into a wrapper panel so that container can dock beneath it. Paging clicks update PageIndex,
 * raise PagingEvent so the caller can reload, then rebind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.ComponentModel;
namespace PubConsole
{
    /// <summary>
    /// DataGridViewEx
    /// </summary>
    public class DataGridViewEx : DataGridView, ISupportInitialize
    {
        #region 传入参数

        /// <summary>
        /// Descriptors for the columns, in display order. Each entry is cast to DataColumnParm when
        /// columns are built, summed or redrawn, so an entry of any other type raises
        /// InvalidCastException there. The Add overloads only append, so adding the same column
        /// name twice produces two descriptors and two grid columns.
        /// </summary>
        private List<object> listColumn = new List<object>();//字段设置
        /// <summary>
        /// Replacing the list does not touch the grid; the new descriptors take effect on the next
        /// SetDataGridViewColumns call.
        /// </summary>
        public virtual List<object> ListColumn
        {
            get { return this.listColumn; }
            set { this.listColumn = value; }
        }
        //合计面板
        public Panel FooterPanel = new Panel();//合计Panel
        /// <summary>
        /// 是否显示合计面板
        /// </summary>
        private bool _footerVisible;
        //分页面板
        public Panel PagingPanel = new Panel();//分页Panel
        //是否允许分页
        private bool _allowPaging;
        //分页字段
        private int _PageSize = 20;//页面大小
        /// <summary>
        /// Set by the caller, normally inside a PagingEvent handler. SetPagingControlStatus clamps
        /// the page index to this value and disables the whole paging bar when it is 0.
        /// </summary>
        private int _PageCount;//总页数
        /// <summary>
        /// One-based page number. It also offsets the row numbers painted in OnCellPainting.
        /// </summary>
        private int _PageIndex = 1;//当前页码
        /// <summary>
        /// Only shown in the record label of the paging bar; nothing here derives it from the bound
        /// rows.
        /// </summary>
        private int _TotalCount;//记录总条数

        /// <summary>
        /// Both values are written by Sort and passed unchanged in every PagingEventArg, so a
        /// paging handler can reload the page in the same order; Direction is "asc" or "desc".
        /// </summary>
        private string _sortName;//默认排序
        private string _Direction;//排序方法

        /// <summary>
        /// 系统上下文
        /// </summary>
        private SpContext _spCon = null;
        /// <summary>
        /// 是否显示行号
        /// </summary>
        private bool rowNoVisible = true;
        /// <summary>
        /// 是否显示行号
        /// </summary>
        public virtual bool RowNoVisible
        {
            // Read when columns are built, where it adds the rownum column, and on every cell
            // paint, where it writes row numbers into column 0. Set it before calling
            // SetDataGridViewColumns.
            get { return this.rowNoVisible; }
            set { this.rowNoVisible = value; }
        }

        /// <summary>
        /// 可编辑的颜色
        /// </summary>
        private Color _editcolor = Color.Snow;
        /// <summary>
        /// 可编辑的颜色
        /// </summary>
        public virtual Color Editcolor
        {
            get { return this._editcolor; }
            set { this._editcolor = value; }
        }

        /// <summary>
        /// 合计面板高度及样式参数设定
        /// </summary>
        public int FooterHeight = 20;
        /// <summary>
        /// Background of the footer container, the totals strip and the paging bar, and the colour
        /// those strips are cleared to before each redraw.
        /// </summary>
        public Color FooterColor = Color.FromArgb(231, 234, 237);

        /// <summary>
        /// 控件创建
        /// </summary>
        public DataGridViewEx()
        {
            // These match the DefaultValue attributes on UserKeyDowns and EnterToNextCell: by
            // default Enter is handled here and moves right along the row.
            this._userKeyDowns = false;
            this._enterToNextCell = true;

            // panel becomes the grid's wrapper once ChangeParent runs; footerPanelContainer is
            // docked inside it at the bottom and holds FooterPanel and PagingPanel.
            this.panel = new System.Windows.Forms.Panel();
            this.spacePanel = new System.Windows.Forms.Panel();
            this.footerPanelContainer = new System.Windows.Forms.Panel();

            // Rows come only from the bound table, and row headers are hidden because row numbers
            // go into an ordinary rownum column instead.
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.RowHeadersVisible = false;
            this.EnableHeadersVisualStyles = false;

            // Border and colours are taken from the shared SIGListVar settings rather than set per
            // grid.
            this.BorderStyle = SIGListVar.DgvBorderStyle;
            this.BackgroundColor = SIGListVar.DgvBackColor;
            this.AlternatingRowsDefaultCellStyle.BackColor = SIGListVar.DgvRowColor;

            this.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(231, 234, 237);
            this.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            this.AllowUserToResizeRows = false;
            // Parse and format errors raised while committing an edited value are routed to
            // DataGridViewList_DataError.
            this.DataError += new DataGridViewDataErrorEventHandler(DataGridViewList_DataError);
            // The footer strips are painted with CreateGraphics rather than in their own Paint
            // handlers, so they are redrawn from the grid's Paint and Resize events.
            this.Paint += new PaintEventHandler(DataGridViewEx_Paint);
            this.Resize += new System.EventHandler(this.DataGridViewEx_Resize);
            // The two scroll bar handlers have empty bodies, so horizontal scrolling by itself
            // does not redraw the totals strip.
            this.HorizontalScrollBar.VisibleChanged += new EventHandler(HorizontalScrollBar_VisibleChanged);
            this.HorizontalScrollBar.Scroll += new ScrollEventHandler(HorizontalScrollBar_Scroll);
            // The context is fetched once and later passed to GPubClass.GetParam when the column
            // format strings are read.
            _spCon = SpContext.GetMcContext();
        }
        /// <summary>
        /// true: Enter moves to the next editable visible cell on the right, wrapping to the next
        /// row. false: Enter moves down within the same column.
        /// </summary>
        private bool _enterToNextCell;

        /// <summary>
        /// 是否Enter定位下一格
        /// </summary>
        [DefaultValue(true)]
        [Description("是否Enter定位下一格")]
        public virtual bool EnterToNextCell
        {
            get { return this._enterToNextCell; }
            set
            {
                // The control is invalidated only when the value really changes; the new value is
                // stored either way.
                if (this._enterToNextCell != value)
                {
                    this.Invalidate();
                }
                this._enterToNextCell = value;
            }
        }
        /// <summary>
        /// Pixel gap between the grid's height and FooterPanel's top, used by
        /// AdjustFooterPanelToGrid.
        /// </summary>
        private int summaryRowSpace;
        [Category("Summary")]
        [Browsable(true)]
        public virtual int SummaryRowSpace
        {
            get { return summaryRowSpace; }
            set { summaryRowSpace = value; }
        }
        /// <summary>
        /// When true, Enter is consumed and forwarded to OnEnterKeyDown, and the subscriber decides
        /// any cell movement.
        /// </summary>
        private bool _userKeyDowns;
        /// <summary>
        /// 是否用户自定义keydown事件
        /// </summary>
        [Description("是否用户自定义keydown事件")]
        [DefaultValue(false)]
        public virtual bool UserKeyDowns
        {

            get { return this._userKeyDowns; }
            set
            {
                if (this._userKeyDowns != value)
                {
                    this.Invalidate();
                }
                this._userKeyDowns = value;
            }

        }

        /// <summary>
        /// 改变当前单元格: 先结束编辑
        /// </summary>
        // Mono takes the new cell before it ends the edit. A CellEndEdit that resets the list (AcceptChanges, DataBind)
        // rebuilds the rows, and that cell is then no longer in the grid, so the edit is ended first.
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            // If the pending edit cannot be committed, for example because validation rejects it,
            // the move is refused and the current cell stays where it is.
            if (this.IsCurrentCellInEditMode && !this.EndEdit())
                return false;
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }

        /// <summary>
        /// 命令Keys事件
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // IsDefaultCmdKey bypasses all custom key handling, so Enter behaves exactly as in the
            // stock grid.
            if (this.IsDefaultCmdKey)
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }


            // Only Enter is handled. Every other key, and any Enter that finds no target cell,
            // falls through to base.ProcessCmdKey.
            switch (keyData)
            {
                case Keys.Enter :
                // Returning true marks Enter as handled, so the grid does not move even when
                // nobody has subscribed to OnEnterKeyDown.
                if (this._userKeyDowns)
                {
                    //用户处理
                    if (this.OnEnterKeyDown != null)
                    {
                        this.OnEnterKeyDown.Invoke(this, new KeyEventArgs(keyData));
                    }
                    return true;
                }

                // With no current cell there is no position to move from, so the key goes to the
                // base handler.
                if (this.CurrentCell != null)
                {
                    int j = this.CurrentCell.ColumnIndex;
                    int k = this.CurrentCell.RowIndex;
                    // Down mode applies only from a column that is editable and visible; from a
                    // read-only or hidden column the key falls through to the base handler.
                    if (!this._enterToNextCell)
                    {
                        if ((!this.Columns[j].ReadOnly) && (this.Columns[j].Visible))
                        {
                            // Example: with 5 rows, Enter in row 2 of column 3 makes row 3 of
                            // column 3 current and consumes the key.
                            if (k + 1 < this.Rows.Count)
                            {
                                this.CurrentCell = this[j, ++k];
                                return true;
                            }
                            else if ((k + 1) == this.Rows.Count)
                            {
                                int n = j;
                                for (int i = j + 1; i < this.ColumnCount; i++)
                                {
                                    if ((!this.Columns[i].ReadOnly) && (this.Columns[i].Visible))
                                    {
                                        this.CurrentCell = this[i, k];
                                        this.CurrentCell = this[n, k];

                                        //移到下一行
                                        if ((k + 1) < this.Rows.Count)
                                        {
                                            this.CurrentCell = this[n, ++k];
                                            return true;
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                    else
                    {
                        // Across mode scans right from the current column for the first column
                        // that is neither read-only nor hidden. Example: with columns 0 to 4 where
                        // column 2 is read-only, Enter in column 1 lands on column 3.
                        for (int i = j + 1; i < this.ColumnCount; i++)
                        {
                            if ((!this.Columns[i].ReadOnly) && (this.Columns[i].Visible))
                            {
                                this.CurrentCell = this[i, k];
                                return true;
                            }
                        }

                        // No editable column is left on the right, so the cursor wraps to the
                        // first editable visible column of the next row. On the last row nothing
                        // moves here and the key goes to the base handler.
                        if ((k + 1) < this.Rows.Count)
                        {
                            //移到下一行的第一个位置
                            k++;
                            for (int i = 0; i < this.ColumnCount; i++)
                            {
                                if ((!this.Columns[i].ReadOnly) && (this.Columns[i].Visible))
                                {
                                    this.CurrentCell = this[i, k];
                                    return true;
                                }
                            }
                        }
                    }
                }
                break;


            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// 未知错误处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DataGridViewList_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = false;
            bool verify = false;
            // Errors not tied to a real column, with an index of -1 or beyond the column count,
            // are ignored without a message.
            if (e.ColumnIndex < 0 || e.ColumnIndex >= this.ColumnCount)
            {
                return;
            }

            // The message is shown only for columns whose Tag is null, such as rownum. Columns
            // built by SetDataGridViewColumns carry a DataColumnParm in Tag and stay silent.
            if (this.Columns[e.ColumnIndex].Tag == null)
                verify = true;
            else if (this.Columns[e.ColumnIndex].Tag.GetType() == typeof(DataColumnParm))
                ;

            if (verify && CurrentCell.ColumnIndex >= 0)
            {
                MessageBox.Show("[" + Columns[e.ColumnIndex].HeaderText + "]输入的数值的格式或范围不对！\n请按照系统要求的正确数字格式或数值范围输入，或按ESC键取消！");
            }
        }

        /// <summary>
        /// 表格列设置
        /// </summary>
        public void SetDataGridViewColumns(InterfaceFlag iFlag)
        {
            if (this.DesignMode)
                return;

            // An empty descriptor list is rejected before the existing columns are cleared, so a
            // failed call leaves the grid as it was.
            if (this.ListColumn.Count <= 0)
            {
                throw new ArgumentNullException("还没有初始化列表！");
            }
            // 清除原有
            this.Columns.Clear();
            // With automatic generation off, binding DtSource later adds no columns of its own.
            // Table fields without a descriptor are simply not shown.
            this.AutoGenerateColumns = false;

            // 设置表格属性
            if (this.RowNoVisible == true)
            {
                // rownum has no DataPropertyName, so it stays unbound. Being added first makes it
                // column 0, which OnCellPainting fills with row numbers.
                this.Columns.Add("rownum", "行号");
                this.Columns["rownum"].Width = 40;
                this.Columns["rownum"].ReadOnly = true;
                this.Columns["rownum"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            // The literal defaults are replaced straight away by the values GetParam returns for
            // this interface flag.
            string dateFormat = "yyyy-MM-dd";
            string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            string numberFormat = "N2";
            string priceFormat = "N2";
            string amountFormat = "N2";
            string rateFormat = "N2";
            dateFormat = GPubClass.GetParam(_spCon, StrFlag.DateFormat, iFlag);
            dateTimeFormat = GPubClass.GetParam(_spCon, StrFlag.DateTimeFormat, iFlag);
            numberFormat = GPubClass.GetParam(_spCon, StrFlag.NumberFormat, iFlag);
            priceFormat = GPubClass.GetParam(_spCon, StrFlag.PriceFormat, iFlag);
            amountFormat = GPubClass.GetParam(_spCon, StrFlag.AmountFormat, iFlag);
            rateFormat = GPubClass.GetParam(_spCon, StrFlag.RateFormat, iFlag);

            if (this.listColumn.Count > 0)
            {
                // Each descriptor becomes one column, and ColumnCtl chooses the column type. Every
                // column gets its descriptor in Tag, which DataError, DataBind and the totals
                // painter read back.
                foreach (DataColumnParm model in this.listColumn)
                {
                    if (model.ColumnCtl == ColumnControl.CombBox)
                    {
                        // DtData must hold at least two columns. The cell's DataPropertyName is
                        // replaced by DtData's first column name, and the text shown comes from
                        // DtData's second column. A missing second column throws here.
                        DataGridViewComboBoxColumn dgvcboColumn = new DataGridViewComboBoxColumn();
                        dgvcboColumn.Name = model.ColumnName;
                        dgvcboColumn.DataPropertyName = model.ColumnName;
                        dgvcboColumn.HeaderText = model.HeadText;
                        dgvcboColumn.Visible = model.IsVisiable;
                        dgvcboColumn.ReadOnly = model.IsReadonly;
                        dgvcboColumn.Width = model.Width;
                        dgvcboColumn.ValueMember = model.ColumnName;
                        dgvcboColumn.DataPropertyName = model.DtData.Columns[0].ColumnName;
                        dgvcboColumn.DisplayMember = model.DtData.Columns[1].ColumnName;
                        dgvcboColumn.DataSource = model.DtData;
                        // The cell is drawn as plain text, without a drop-down button, until it is
                        // edited.
                        dgvcboColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                        dgvcboColumn.Tag = model;
                        this.Columns.Add(dgvcboColumn);
                    }
                    else if (model.ColumnCtl == ColumnControl.CheckBox)
                    {
                        DataGridViewCheckBoxColumn dgvchkColumn = new DataGridViewCheckBoxColumn();
                        dgvchkColumn.Name = model.ColumnName;
                        dgvchkColumn.DataPropertyName = model.ColumnName;
                        dgvchkColumn.HeaderText = model.HeadText;
                        dgvchkColumn.Visible = model.IsVisiable;
                        dgvchkColumn.ReadOnly = model.IsReadonly;
                        dgvchkColumn.Width = model.Width;
                        // The check state is stored as the strings "1" and "0", so the bound field
                        // holds those text values rather than booleans.
                        dgvchkColumn.ValueType = typeof(string);
                        dgvchkColumn.TrueValue = "1";
                        dgvchkColumn.FalseValue = "0";
                        dgvchkColumn.Tag = model;
                        this.Columns.Add(dgvchkColumn);
                    }
                    else if (model.ColumnCtl == ColumnControl.Calendar)
                    {
                        // Calendar columns take no alignment or format string from the descriptor,
                        // unlike text columns.
                        DataGridViewCalendarColumn dgvdtpColumn = new DataGridViewCalendarColumn();
                        dgvdtpColumn.Name = model.ColumnName;
                        dgvdtpColumn.DataPropertyName = model.ColumnName;
                        dgvdtpColumn.HeaderText = model.HeadText;
                        dgvdtpColumn.Visible = model.IsVisiable;
                        dgvdtpColumn.ReadOnly = model.IsReadonly;
                        dgvdtpColumn.Width = model.Width;
                        dgvdtpColumn.Tag = model;
                        this.Columns.Add(dgvdtpColumn);
                    }
                    else
                    {
                        // add column head
                        DataGridViewTextBoxColumn dgvTxtColumn = new DataGridViewTextBoxColumn();
                        dgvTxtColumn.HeaderText = model.HeadText;
                        dgvTxtColumn.Name = model.ColumnName;
                        dgvTxtColumn.DataPropertyName = model.ColumnName;
                        dgvTxtColumn.Visible = model.IsVisiable;
                        dgvTxtColumn.ReadOnly = model.IsReadonly;
                        dgvTxtColumn.Width = model.Width;
                        // Text columns are the only ones whose cell alignment comes from the
                        // descriptor's Direction.
                        dgvTxtColumn.DefaultCellStyle.Alignment = GetAlignment(model.Direction);
                        dgvTxtColumn.Tag = model;
                        //数字列格式化
                        switch (model.GlobalFormat)
                        {
                            // The configured format overwrites any GlobalFormatString already on
                            // the descriptor. A GlobalFormat value not listed here keeps the
                            // string given to Add, as with the strFormat overload.
                            case GlobalFormatType.Date:
                                model.GlobalFormatString = dateFormat;
                                break;
                            case GlobalFormatType.DateTime:
                                model.GlobalFormatString = dateTimeFormat;
                                break;
                            case GlobalFormatType.Quantity:
                                model.GlobalFormatString = numberFormat;
                                break;
                            case GlobalFormatType.Price:
                                model.GlobalFormatString = priceFormat;
                                break;
                            case GlobalFormatType.Money:
                                model.GlobalFormatString = amountFormat;
                                break;
                            case GlobalFormatType.Percent:
                                // Percent uses the standard .NET "p" format, which multiplies by
                                // 100, so 0.125 displays as about 12.50 %, with the exact text
                                // depending on culture.
                                model.GlobalFormatString = "p";
                                break;
                            case GlobalFormatType.Rate:
                                model.GlobalFormatString = rateFormat;
                                break;
                        }
                        // A null format string leaves the column's values unformatted.
                        dgvTxtColumn.DefaultCellStyle.Format = model.GlobalFormatString;
                        this.Columns.Add(dgvTxtColumn);
                    }
                }
            }
        }


        /// <summary>
        /// 数据绑定
        /// </summary>
        public void DataBind()
        {
            if (this.DesignMode)
                return;

            // DtSource must be set first; the check runs before anything else is changed.
            if (this.DtSource == null)
            {
                throw new ArgumentNullException("数据源DtSource未被设置！");
            }

            // 绑定数据的合计
            if (this.DtSource.Rows.Count >= 0)
            {
                int j = 0;//变量还是从0列开始
                foreach (DataColumnParm model in this.listColumn)
                {
                    // A descriptor flagged IsNewColumn adds a decimal expression column to
                    // DtSource only when no column of that name exists yet. Later binds find it by
                    // name and skip it, so changing CalculateType afterwards does not alter an
                    // existing column.
                    if (model.IsNewColumn && !this.DtSource.Columns.Contains(model.ColumnName))
                    {
                        // CalculateType is a DataColumn expression such as "qty * price",
                        // evaluated by the DataTable for each row.
                        this.DtSource.Columns.Add(model.ColumnName, typeof(decimal), model.CalculateType);
                    }
                    if (model.IsSum)
                    {
                        // Sums come from the whole table only when paging is off and the table has
                        // rows. With paging, or with an empty table, SumDec keeps its previous
                        // value.
                        if (this.DtSource.Rows.Count > 0 && !this.AllowPaging)
                        {
                            // An empty filter sums every row, and a column holding only nulls
                            // returns DBNull, which becomes 0. Example: the values 1.5, null and 2
                            // give 3.5.
                            object obj = this.DtSource.Compute("Sum(" + model.ColumnName + ")", "");
                            if (obj is DBNull)
                            {
                                model.SumDec = 0;
                            }
                            else
                            {
                                model.SumDec = Convert.ToDecimal(obj);
                            }
                        }

                        // Re-attaching the descriptor to the grid column lets the totals painter
                        // find this SumDec through the column's Tag.
                        if (this.Columns.Contains(model.ColumnName))
                            this.Columns[model.ColumnName].Tag = model;
                    }
                    j++;
                }
            }

            // Binding happens after the expression columns are added, so the descriptor columns
            // bound to them find their fields.
            this.DataSource = this.DtSource;
            // Putting the grid at the front of panel's z-order makes it dock last. Its Fill then
            // takes only the space left after the bottom-docked footer container.
            this.BringToFront();
            if (this.AllowPaging || this.FooterVisible)
            {
                if (this.AllowPaging && this.FooterVisible)
                {
                    // The container is one FooterHeight tall for either strip alone and two for
                    // both. Example: FooterHeight 20 gives 40 with both totals and paging.
                    this.footerPanelContainer.Height = this.FooterHeight * 2;
                }
                else
                {
                    this.footerPanelContainer.Height = this.FooterHeight;
                }
                this.footerPanelContainer.Dock = DockStyle.Bottom;
                this.footerPanelContainer.BackColor = this.FooterColor;
                // The container joins the grid inside panel, which ChangeParent set up, and docks
                // at the bottom beneath the grid.
                this.panel.Controls.Add(this.footerPanelContainer);
            }
            // The Contains checks keep repeated binds from adding FooterPanel or PagingPanel a
            // second time.
            if (this.FooterVisible && !this.footerPanelContainer.Controls.Contains(this.FooterPanel))
            {
                this.FooterPanel.Dock = DockStyle.Fill;
                this.FooterPanel.BackColor = this.FooterColor;
                this.footerPanelContainer.Controls.Add(this.FooterPanel);
            }
            // The paging bar docks at the bottom of the container, so with both strips it sits
            // under the totals strip, which fills the rest.
            if (this.AllowPaging && !this.footerPanelContainer.Controls.Contains(this.PagingPanel))
            {
                this.PagingPanel.Dock = DockStyle.Bottom;
                this.PagingPanel.BackColor = this.FooterColor;
                this.footerPanelContainer.Controls.Add(this.PagingPanel);
            }


            // 设置页脚和分页Panel
            this.PagingPanelRefresh(true);

            // Every row is marked Unchanged after binding, so edits made before this call no
            // longer show as changes. Read GetChanges before calling DataBind.
            this.DtSource.AcceptChanges();
        }
        /// <summary>
        /// 控件排序方式改变
        /// </summary>
        /// <param name="dataGridViewColumn"></param>
        /// <param name="direction"></param>
        public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
        {
            // The column name and direction are recorded for later PagingEventArg values before
            // the bound view is sorted.
            this.SortName = dataGridViewColumn.Name;
            this.Direction = (direction == ListSortDirection.Ascending) ? "asc" : "desc";
            base.Sort(dataGridViewColumn, direction);
        }
        /// <summary>
        /// 标题点击排序事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);

            //判断是不是表头列
            if (e.ColumnIndex <= -1)
                return;

            if (e.Button == MouseButtons.Right)
                return;


            // Unbound columns such as rownum are ignored. A bound column is switched to
            // Programmatic before the handler runs, so the grid itself stops sorting it. The
            // handler receives the grid's current SortOrder and the column index.
            if (this.DgvCol_Sort != null)
            {
                if (!this.Columns[e.ColumnIndex].IsDataBound)
                {
                    return;
                }

                //不扩展在外部排序失效
                this.Columns[e.ColumnIndex].SortMode = DataGridViewColumnSortMode.Programmatic;//必须在用户调用之前重置（因为ASC和DESC都是客户自定义）

                DgvCol_Sort(this.SortOrder, e.ColumnIndex);
            }
        }
        #endregion

        #region 辅助函数

        /// <summary>
        /// 获取列样式
        /// </summary>
        private DataGridViewContentAlignment GetAlignment(AlignmentMethod direction)
        {
            // Right and Center map to their middle alignments; any other value, Left included,
            // gives MiddleLeft.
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

        /// <summary>
        ///  列2元素
        /// </summary>
        public void Add(string columnName, string headerText)
        {
            // A left-aligned plain column. Width, visibility and read-only state keep the
            // DataColumnParm defaults.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Direction = AlignmentMethod.Left;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 3元素
        /// </summary>
        public void Add(string columnName, string headerText, int width)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Width = width;
            clmPara.Direction = AlignmentMethod.Left;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 添加字段设置合计列的数据
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isSum">是否合计</param>
        public void Add(string columnName,string headerText,bool isSum )
        {
            // Summed columns added this way are right-aligned, so their values line up with the
            // right-aligned totals drawn in the footer.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Direction = AlignmentMethod.Right;
            clmPara.IsSum = isSum;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        ///  添加格式化数字字段
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="width">字段宽度</param>
        /// <param name="globalFormatType">设置全系统格式化标志</param>
        public void Add(string columnName, string headerText, int width, GlobalFormatType globalFormatType)
        {
            // No alignment is set, so the DataColumnParm default applies. GlobalFormat selects the
            // configured format string when columns are built.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Width = width;
            clmPara.GlobalFormat = globalFormatType;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 添加字段格式化字段
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isStatus">是否单据状态格式化</param>
        /// <param name="statusText">状态格式化列表      ed:status="1,2,3" text="草稿,新增,审核"</param>
        public void Add(string columnName, string headerText, bool isStatus, string statusText)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.IsStatus = isStatus;
            clmPara.StatusText = statusText;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 4元素
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isvisiable">显示状态 true=显示,false=隐藏</param>
        /// <param name="isreadonly">编辑状态 true=只读,false=可编辑 </param>
        public void Add(string columnName, string headerText, bool isvisiable, bool isreadonly)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.IsVisiable = isvisiable;
            clmPara.IsReadonly = isreadonly;
            this.listColumn.Add(clmPara);
        }
        /// <summary>
        ///  添加普通字段下拉列表及日期控件
        /// </summary>
        public void Add(string columnName, string headerText, int width, ColumnControl columnCtl)
        {
            // For CombBox, prefer the overload that takes dtData, because building a combo column
            // reads the first two columns of DtData.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Width = width;
            clmPara.ColumnCtl = columnCtl;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 添加普通字段下拉列表
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="width">字段宽度</param>
        /// <param name="columnCtl">列控件类型</param>
        /// <param name="dtData">下拉列表数据</param>
        public void Add(string columnName, string headerText, int width, ColumnControl columnCtl, DataTable dtData)
        {
            // dtData supplies the drop-down rows: its first column names the bound field and its
            // second gives the text shown.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.Width = width;
            clmPara.ColumnCtl = columnCtl;
            clmPara.DtData = dtData;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 5元素
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isvisiable">显示状态 true=显示,false=隐藏</param>
        /// <param name="isreadonly">编辑状态 true=只读,false=可编辑 </param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        public void Add(string columnName, string headerText, bool isvisiable, bool isreadonly, int width, AlignmentMethod direction)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.IsVisiable = isvisiable;
            clmPara.IsReadonly = isreadonly;
            clmPara.Width = width;
            clmPara.Direction = direction;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        ///  6元素
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isvisiable">显示状态 true=显示,false=隐藏</param>
        /// <param name="isreadonly">编辑状态 true=只读,false=可编辑 </param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isSum">是否合计</param>
        public void Add(string columnName, string headerText, bool isvisiable, bool isreadonly, int width, AlignmentMethod direction, bool isSum)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.IsVisiable = isvisiable;
            clmPara.IsReadonly = isreadonly;
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsSum = isSum;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 添加GlobalFormatType,PriceGrandType格式化字段
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="isvisiable">显示状态 true=显示,false=隐藏</param>
        /// <param name="isreadonly">编辑状态 true=只读,false=可编辑 </param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isSum">是否合计</param>
        /// <param name="globalFormatType">设置全系统格式化标志</param>
        /// <param name="priceGrandType">设置价格格式化标志</param>
        public void Add(string columnName, string headerText, bool isvisiable, bool isreadonly, int width, AlignmentMethod direction, bool isSum, GlobalFormatType globalFormatType, PriceGrantType priceGrandType)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;
            clmPara.IsVisiable = isvisiable;
            clmPara.IsReadonly = isreadonly;
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsSum = isSum;
            clmPara.GlobalFormat = globalFormatType;
            clmPara.PriceGrant = priceGrandType;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 7元素
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isSum">是否合计</param>
        /// <param name="strFormat">格式化字符串</param>
        public void Add(string columnName, string headerText, int width, AlignmentMethod direction, bool isSum, string strFormat)
        {
            // strFormat goes straight into GlobalFormatString and becomes the cell format, as long
            // as GlobalFormat keeps a value that the format switch does not handle.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;            
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsSum = isSum;
            clmPara.GlobalFormatString = strFormat;
            this.listColumn.Add(clmPara);
        }
       

        /// <summary>
        /// 添加GlobalFormatType,PriceGrandType格式化字段
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isSum">是否合计</param>
        /// <param name="globalFormatType">设置全系统格式化标志</param>
        /// <param name="priceGrandType">设置价格格式化标志</param>
        public void Add(string columnName, string headerText, int width, AlignmentMethod direction, bool isSum, GlobalFormatType globalFormatType, PriceGrantType priceGrandType)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;            
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsSum = isSum;
            clmPara.GlobalFormat = globalFormatType;
            clmPara.PriceGrant = priceGrandType;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        /// 添加GlobalFormatType,PriceGrandType格式化字段
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headerText">列标题</param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isSum">是否合计</param>
        /// <param name="globalFormatType">设置全系统格式化标志</param>
        /// <param name="priceGrandType">设置价格格式化标志</param>
        /// <param name="isVisiable">表格中是否显示该列</param>
        public void Add(string columnName, string headerText, int width, AlignmentMethod direction, bool isSum, GlobalFormatType globalFormatType, PriceGrantType priceGrandType, bool isVisiable)
        {
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headerText;            
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsSum = isSum;
            clmPara.GlobalFormat = globalFormatType;
            clmPara.PriceGrant = priceGrandType;
            clmPara.IsVisiable = isVisiable;
            this.listColumn.Add(clmPara);
        }


        /// <summary>
        /// 添加自定义列：设置间接列
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headText">列标题</param>
        /// <param name="isvisiable">是否显示列</param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isNewColumn">是否是新列</param>
        /// <param name="calculateType">列计算表达式</param>
        public void Add(string columnName, string headText, bool isvisiable, int width, AlignmentMethod direction, bool isNewColumn, string calculateType)
        {
            // IsNewColumn together with CalculateType makes DataBind add a decimal expression
            // column to DtSource when the table lacks that name.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headText;            
            clmPara.IsVisiable = isvisiable;
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsNewColumn = isNewColumn;
            clmPara.CalculateType = calculateType;
            this.listColumn.Add(clmPara);
        }

        /// <summary>
        ///  添加自定义列：设置间接列
        /// </summary>
        /// <param name="columnName">字段名称</param>
        /// <param name="headText">列标题</param>
        /// <param name="isvisiable">是否显示列</param>
        /// <param name="width">列宽</param>
        /// <param name="direction">列水平对齐方式</param>
        /// <param name="isNewColumn">是否是新列</param>
        /// <param name="calculateType">列计算表达式</param>
        /// <param name="isSum">是否合计</param>
        public void Add(string columnName, string headText, bool isvisiable, int width, AlignmentMethod direction, bool isNewColumn, string calculateType, bool isSum)
        {
            // Same as the overload above, but isSum also puts the computed column's total into the
            // footer.
            DataColumnParm clmPara = new DataColumnParm();
            clmPara.ColumnName = columnName;
            clmPara.HeadText = headText;            
            clmPara.IsVisiable = isvisiable;
            clmPara.Width = width;
            clmPara.Direction = direction;
            clmPara.IsNewColumn = isNewColumn;
            clmPara.CalculateType = calculateType;
            clmPara.IsSum = isSum;
            this.listColumn.Add(clmPara);
        }
        #endregion

        #region 合计区


        /// <summary>
        /// 数据源
        /// </summary>
        private DataTable _dtSource;
        /// <summary>
        /// 数据源
        /// </summary>
        [Browsable(true)]
        [Description("自定义的DataTable类型数据源")]
        [Category("扩展")]
        public virtual DataTable DtSource
        {
            // Setting the table does not rebind; DataBind must be called for the grid to show it.
            get { return this._dtSource; }
            set { this._dtSource = value; }
        }

        /// <summary>
        /// While true, the paging buttons and Go ignore clicks, though Enter in the page box still
        /// works. Paint then draws a loading message instead of refreshing the footer.
        /// </summary>
        public bool IsDataLoading { get; set; }
        /// <summary>
        /// Read by DataBind to attach FooterPanel and by each refresh to show or hide it. Turning
        /// it off later hides the strip but does not shrink the container.
        /// </summary>
        public bool FooterVisible
        {
            get { return _footerVisible; }
            set { _footerVisible = value; }
        }
        #endregion




        /// <summary>
        /// 分页属性
        /// </summary>
        public bool AllowPaging
        {
            // Shows the paging bar and turns off automatic sums in DataBind and FooterDataRefresh,
            // leaving SumDec for the caller to set.
            get { return _allowPaging; }
            set { _allowPaging = value; }
        }

        /// <summary>
        /// Used for the row-number offset and the record label only. Nothing here limits how many
        /// rows are bound, so the caller loads one page into DtSource.
        /// </summary>
        public int PageSize
        {
            get { return _PageSize; }
            set { _PageSize = value; }
        }
        /// <summary>
        /// The setter does not clamp; SetPagingControlStatus brings the value into 1..PageCount.
        /// </summary>
        public int PageIndex
        {
            get { return _PageIndex; }
            set { _PageIndex = value; }
        }
        public int PageCount
        {
            get { return _PageCount; }
            set { _PageCount = value; }
        }
        public int TotalCount
        {
            get { return _TotalCount; }
            set { _TotalCount = value; }
        }

        /// <summary>
        /// 排序字段名
        /// </summary>
        [Description("排序字段名")]
        public string SortName
        {
            get { return _sortName; }
            set { _sortName = value; }
        }
        public string Direction
        {
            get { return _Direction; }
            set { _Direction = value; }
        }
        //单据表格设置对应列用的column事件
        public delegate void DSort(SortOrder SOrder, int ColIndex);
        /// <summary>
        /// Raised after a left click on a bound column header, once that column has been switched
        /// to programmatic sorting.
        /// </summary>
        public event DSort DgvCol_Sort;
        /// <summary>
        /// 功能键是否采用默认
        /// </summary>
        public bool IsDefaultCmdKey { get; set; }

        /// <summary>
        /// 输入框回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void KeyDownCallbackHandler(object sender, KeyEventArgs e);
        /// <summary>
        /// Raised for Enter only when UserKeyDowns is true and IsDefaultCmdKey is false.
        /// </summary>
        public event KeyDownCallbackHandler OnEnterKeyDown;
        /// <summary>
        /// 分页事件
        /// </summary>
        /// <param name="e"></param>
        public delegate void PagingEventHandler(PagingEventArg e);
        /// <summary>
        /// Raised synchronously by each paging control before the control status is clamped and
        /// DataBind runs. A handler that reloads DtSource and sets PageCount and TotalCount has
        /// that data bound right afterwards.
        /// </summary>
        public event PagingEventHandler PagingEvent;
        /// <summary>
        /// Recomputes totals for the rows visible through a filtered DataView, then repaints the
        /// strip. Call it after changing a RowFilter.
        /// </summary>
        public void FooterDataRefresh(DataView sourceDV)
        {
            // With the strip hidden nothing is recomputed, so SumDec keeps its old values.
            if (!this.FooterVisible)
                return;

            if (sourceDV.Count > 0)
            {
                //计算列合计
                foreach (DataColumnParm model in this.listColumn)
                {
                    if (model.IsSum && !this.AllowPaging)
                    {
                        // Compute runs on the underlying table with the RowFilter of sourceDV, so
                        // the sum covers the rows the view shows. An empty view resets the totals
                        // to 0 instead.
                        object obj = sourceDV.Table.Compute("Sum(" + model.ColumnName + ")", sourceDV.RowFilter);
                        if (obj is DBNull)
                        {
                            model.SumDec = 0;
                        }
                        else
                        {
                            model.SumDec = Convert.ToDecimal(obj);
                        }
                    }
                }
            }
            else
            {
                foreach (DataColumnParm model in this.listColumn)
                {
                    if (model.IsSum && !this.AllowPaging)
                    {
                        model.SumDec = 0;
                    }
                }
            }

            // Passing false means that while the horizontal scroll bar shows, the strip keeps its
            // current size.
            FooterPanelRefresh(false);
        }
        public void FooterPanelRefresh(bool ScrollBarVisibleChange)
        {
            // Called before the visibility check, so the paging bar's top line is redrawn even
            // when the totals strip is hidden and the method returns early.
            DrawPaingPanelTopLine();
            if (this.FooterVisible)
            {
                this.FooterPanel.Visible = true;
            }
            else
            {
                this.FooterPanel.Visible = false;
                return;
            }

            // Size is left alone only when the horizontal scroll bar shows and
            // ScrollBarVisibleChange is false. Otherwise the strip takes the grid's width and
            // FooterHeight.
            if (this.HorizontalScrollBar.Visible)
            {
                if (ScrollBarVisibleChange)
                {
                    this.FooterPanel.Width = this.Width;
                    //横不停滚动
                    this.FooterPanel.Height = FooterHeight;
                }
            }
            else
            {
                this.FooterPanel.Width = this.Width;
                this.FooterPanel.Height = FooterHeight;
            }

            int columncount = 0;
            FooterPanel.Controls.Clear();
            // Drawing through CreateGraphics is not retained. Anything that repaints FooterPanel
            // erases it until the grid's next Paint or Resize calls this method again.
            Graphics g = this.FooterPanel.CreateGraphics();
            g.Clear(this.FooterColor);
            using (SolidBrush linebrush = new SolidBrush(GridColor))
            {
                using (SolidBrush backColorBrush = new SolidBrush(this.FooterColor))
                {
                    using (Pen linepen = new Pen(linebrush))
                    {
                        using (Label lbltxt = new Label()) // 标签，生成列头后面的可被移动宽度的控件，并隐藏
                        {
                            FooterPanel.Controls.Clear();
                            lbltxt.AutoSize = false;
                            this.FooterPanel.Controls.Add(lbltxt);
                            lbltxt.Visible = false;

                            // A line in GridColor across the top separates the strip from the
                            // grid.
                            g.DrawLine(linepen, new Point(0, 0), new Point(this.FooterPanel.Width, 0));

                            foreach (DataGridViewColumn dgvc in this.Columns)
                            {
                                if (dgvc.Visible)
                                {
                                    // With cutOverflow false this gives the column's whole
                                    // displayed rectangle; a column scrolled out of view gives an
                                    // empty one.
                                    Rectangle rect = this.GetColumnDisplayRectangle(dgvc.Index, false);
                                    // The cell starts one pixel to the right of the column's left
                                    // edge and two pixels down from the top line.
                                    rect.X = rect.X + 1;
                                    rect.Height = FooterHeight;
                                    rect.Y = 2;
                                    // columncount counts only visible columns, so the total label
                                    // lands in the first visible column (rownum when shown), and
                                    // that column never shows a sum.
                                    if (columncount == 0)
                                    {
                                        DrawText(g, backColorBrush, linepen, rect, System.Drawing.StringAlignment.Center, "合计");
                                    }
                                    else if (dgvc.Tag != null)
                                    {
                                        DataColumnParm model = (DataColumnParm)dgvc.Tag;
                                        if (model.IsSum)
                                        {
                                            // Sums are drawn right-aligned with two decimals,
                                            // whatever the column's own format. Example: 1234.5
                                            // appears as 1234.50, with the current culture's
                                            // separator.
                                            DrawText(g, backColorBrush, linepen, rect, System.Drawing.StringAlignment.Far, model.SumDec.ToString("0.00"));
                                        }
                                    }
                                    columncount++;
                                }
                            }
                        }
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// 分页事件刷新
        /// </summary>
        /// <param name="ScrollBarVisibleChange"></param>
        public void PagingPanelRefresh(bool ScrollBarVisibleChange)
        {
            // Rebuilds the paging bar from scratch on every call. The old controls are disposed,
            // then a record label, four navigation buttons, a page box and a Go button are laid
            // out left to right.
            if (this.AllowPaging)
            {
                this.PagingPanel.Visible = true;
            }
            else
            {
                this.PagingPanel.Visible = false;
                return;
            }

            // Height is FooterHeight + 2, e.g. 22 for the default 20. As with the totals strip, it
            // is kept unchanged only while the horizontal scroll bar shows and
            // ScrollBarVisibleChange is false.
            if (this.HorizontalScrollBar.Visible)
            {
                if (ScrollBarVisibleChange)
                {
                    this.PagingPanel.Width = this.Width;
                    //横不停滚动
                    this.PagingPanel.Height = FooterHeight + 2;
                }
            }
            else
            {
                this.PagingPanel.Width = this.Width;
                this.PagingPanel.Height = FooterHeight + 2;
            }
            // Disposing a child removes it from Controls, which shifts the later indexes, so the
            // loop runs from the end.
            for (int i = PagingPanel.Controls.Count - 1; i >= 0; i--)
            {
                PagingPanel.Controls[i].Dispose();
            }
            PagingPanel.Controls.Clear();
            DrawPaingPanelTopLine();
            PagingPanel.BorderStyle = BorderStyle.None;

            Label lblRecord = new Label();
            lblRecord.Text = string.Format("共{0}条记录,每页{1}条,共{2}页", this._TotalCount, this._PageSize, this._PageCount);
            lblRecord.Top = PagingPanel.Top + 1;
            // Left = (Width - label width - 320) / 2, clamped at 0. Example: a grid 800 wide with
            // the label's default width of 100 gives (800 - 100 - 320) / 2 = 190.
            if ((this.Width - lblRecord.Width - 320) / 2 < 0)
            {
                lblRecord.Left = 0;
            }
            else
            {
                lblRecord.Left = (this.Width - lblRecord.Width - 320) / 2;
            }
            lblRecord.AutoSize = true;
            PagingPanel.Controls.Add(lblRecord);

            //首页                    
            btnFirst = new ButtonEx();
            btnFirst.Top = 1;
            // Each control's Left is the previous control's Right plus 2, so the buttons and page
            // box chain after the label.
            btnFirst.Left = lblRecord.Right + 2;
            btnFirst.Text = "首页";
            btnFirst.Width = 50;
            btnFirst.Height = 21;
            btnFirst.Click += new EventHandler(btnFirst_Click);
            PagingPanel.Controls.Add(btnFirst);
            lblRecord.Top = btnFirst.Top + 4;

            //上一页
            btnPre = new ButtonEx();
            btnPre.Top = 1;
            btnPre.Left = btnFirst.Right + 2;
            btnPre.Text = "上一页";
            btnPre.Width = 50;
            btnPre.Height = 21;
            btnPre.Click += new EventHandler(btnPre_Click);
            PagingPanel.Controls.Add(btnPre);

            //下一页                    
            btnNext = new ButtonEx();
            btnNext.Top = 1;
            btnNext.Left = btnPre.Right + 2;
            btnNext.Text = "下一页";
            btnNext.Width = 50;
            btnNext.Height = 21;
            btnNext.Click += new EventHandler(btnNext_Click);
            PagingPanel.Controls.Add(btnNext);

            //尾页                    
            btnEnd = new ButtonEx();
            btnEnd.Top = 1;
            btnEnd.Left = btnNext.Right + 2;
            btnEnd.Text = "末页";
            btnEnd.Width = 50;
            btnEnd.Height = 21;
            btnEnd.Click += new EventHandler(btnEnd_Click);
            PagingPanel.Controls.Add(btnEnd);

            //当前页
            Label lblCurrNo = new Label();
            lblCurrNo.Top = btnEnd.Top + 4;
            lblCurrNo.Left = btnEnd.Right + 2;
            lblCurrNo.Text = "当前页:";
            lblCurrNo.AutoSize = true;
            PagingPanel.Controls.Add(lblCurrNo);

            // Multiline allows the fixed 19-pixel height; a single-line TextBox takes its height
            // from the font.
            txtCurrPage = new TextBox();
            txtCurrPage.Multiline = true;
            txtCurrPage.Top = 2;
            txtCurrPage.Left = lblCurrNo.Right + 2;
            txtCurrPage.Width = 30;
            txtCurrPage.Height = 19;
            txtCurrPage.Text = this._PageIndex.ToString();
            // Enter in this box does what Go does, but without the IsDataLoading check.
            txtCurrPage.KeyDown += new KeyEventHandler(txtCurrPage_KeyDown);
            PagingPanel.Controls.Add(txtCurrPage);

            Button btnGo = new ButtonEx();
            btnGo.Top = 1;
            btnGo.Left = txtCurrPage.Right + 2;
            btnGo.Text = "Go";
            btnGo.Width = 30;
            btnGo.Height = 21;
            btnGo.Click += new EventHandler(btnGo_Click);
            PagingPanel.Controls.Add(btnGo);

            // This must run after the buttons and page box exist, because it sets their Enabled
            // state and the box's text.
            SetPagingControlStatus();
        }
        /// <summary>
        /// Clamps the page index into 1..PageCount, then enables or disables the buttons. Example:
        /// with PageCount 5, index 7 becomes 5, so Next and End are disabled.
        /// </summary>
        private void SetPagingControlStatus()
        {
            // With PageCount 0, an index of 1 is not below 1 but is above 0, so it becomes 0.
            // First and Prev stay enabled, but the whole bar is disabled below.
            if (this._PageIndex < 1)
            {
                this._PageIndex = 1;
            }
            else if (this._PageIndex > this.PageCount)
            {
                this._PageIndex = this.PageCount;
            }

            if (this.PageIndex == 1)
            {
                this.btnFirst.Enabled = false;
                this.btnPre.Enabled = false;
            }
            else
            {
                this.btnFirst.Enabled = true;
                this.btnPre.Enabled = true;
            }

            // On the last page Next and End are disabled. PageCount 1 disables all four navigation
            // buttons.
            if (this.PageIndex == this.PageCount)
            {
                this.btnNext.Enabled = false;
                this.btnEnd.Enabled = false;
            }
            else
            {
                this.btnNext.Enabled = true;
                this.btnEnd.Enabled = true;
            }

            if (this.PageCount == 0)
            {
                this.PagingPanel.Enabled = false;
            }
            else
            {
                this.PagingPanel.Enabled = true;
            }

            // The box shows the clamped index, so an out-of-range entry is corrected on screen.
            txtCurrPage.Text = this.PageIndex.ToString();
        }
        /// <summary>
        /// Clears the paging bar to FooterColor and draws a line in GridColor across its top. Like
        /// the totals strip, this drawing is not retained when the panel repaints.
        /// </summary>
        private void DrawPaingPanelTopLine()
        {
            if (this.AllowPaging)
            {
                Graphics g = this.PagingPanel.CreateGraphics();
                g.Clear(this.FooterColor);
                using (SolidBrush linebrush = new SolidBrush(GridColor))
                {
                    using (Pen linepen = new Pen(linebrush))
                    {
                        g.DrawLine(linepen, new Point(0, 0), new Point(this.PagingPanel.Width, 0));
                    }
                }
                g.Dispose();
            }
        }
        /// <summary>
        /// Example: with PageCount 5 and 9 typed in the box, PagingEvent receives 9, then the index
        /// is clamped to 5 and the box shows 5.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e)
        {
            if (this.IsDataLoading)
                return;

            this._PageIndex = SISString.TryInt(this.txtCurrPage.Text);

            if (this.AllowPaging && this.PagingEvent != null)
            {
                this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
            }
            SetPagingControlStatus();

            this.DataBind();
        }

        private void txtCurrPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this._PageIndex = SISString.TryInt(this.txtCurrPage.Text);

                if (this.AllowPaging && this.PagingEvent != null)
                {
                    this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
                }
                SetPagingControlStatus();

                this.DataBind();
            }

        }
        /// <summary>
        /// Recreated on each PagingPanelRefresh; the previous instances are disposed along with the
        /// panel's other children.
        /// </summary>
        private Button btnFirst;
        private Button btnPre;
        private Button btnNext;
        private Button btnEnd;
        private TextBox txtCurrPage;

        private void btnEnd_Click(object sender, EventArgs e)
        {
            if (this.IsDataLoading)
                return;

            // The index jumps to the PageCount known before the event, so a handler that changes
            // PageCount still receives the old last page.
            this._PageIndex = this.PageCount;

            if (this.AllowPaging && this.PagingEvent != null)
            {
                this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
            }
            SetPagingControlStatus();

            this.DataBind();
        }

        private void btnFirst_Click(object sender, EventArgs e)
        {
            if (this.IsDataLoading)
                return;

            this._PageIndex = 1;

            if (this.AllowPaging && this.PagingEvent != null)
            {
                this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
            }
            SetPagingControlStatus();

            this.DataBind();
        }

        private void btnPre_Click(object sender, EventArgs e)
        {
            if (this.IsDataLoading)
                return;

            // The decrement happens before clamping, but Prev is disabled on page 1, so a click
            // from the bar does not pass 0 to the event.
            this._PageIndex--;

            if (this.AllowPaging && this.PagingEvent != null)
            {
                this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
            }
            SetPagingControlStatus();

            this.DataBind();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (this.IsDataLoading)
                return;

            // Next is disabled on the last page, so a click from the bar does not send an index
            // past PageCount.
            this._PageIndex++;

            if (this.AllowPaging && this.PagingEvent != null)
            {
                this.PagingEvent(new PagingEventArg(this._PageIndex, this._sortName, this._Direction));
            }
            SetPagingControlStatus();

            this.DataBind();
        }

        /// <summary>
        /// 画文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="backColorBrush"></param>
        /// <param name="linePen"></param>
        /// <param name="rect"></param>
        /// <param name="txtAlign"></param>
        /// <param name="strText"></param>
        private void DrawText(Graphics g, SolidBrush backColorBrush, Pen linePen, Rectangle rect, System.Drawing.StringAlignment txtAlign, string strText)
        {
            //设置文本对齐方式
            StringFormat txtAlignment = new StringFormat();
            // Horizontal alignment comes from the caller (Center for the label, Far for sums); the
            // text is always centred vertically.
            txtAlignment.Alignment = txtAlign; //水平对齐
            txtAlignment.LineAlignment = StringAlignment.Center;

            // 输出文本
            g.FillRectangle(backColorBrush, rect);
            using (SolidBrush txtBrush = new SolidBrush(Color.Black))
            {
                // A vertical separator is drawn at the cell's last pixel column, from y = 2 to
                // Height - 2, before the text.
                g.DrawLine(linePen, new Point(rect.X + rect.Width - 1, 2), new Point(rect.X + rect.Width - 1, rect.Height - 2));
                g.DrawString(strText, this.Font, txtBrush, rect, txtAlignment);
            }
            txtAlignment.Dispose();
        }

        #region 表格或合计Panel
        /// <summary>
        /// Wrapper created in the constructor. ChangeParent puts it where the grid was and moves
        /// the grid inside it with Dock Fill.
        /// </summary>
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Panel spacePanel;
        private System.Windows.Forms.Panel footerPanelContainer;
        #endregion

        #region 事件响应
        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void HorizontalScrollBar_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void DataGridViewEx_Resize(object sender, EventArgs e)
        {
            // Passing true makes both strips adopt the new grid width, even while the horizontal
            // scroll bar shows.
            this.FooterPanelRefresh(true);
            this.PagingPanelRefresh(true);
        }
        private void DataGridViewEx_Paint(object sender, PaintEventArgs e)
        {
            // While loading, only the message is drawn over the grid and the footer is not
            // refreshed. Example: a 600 x 400 grid places the text at (250, 150).
            if (this.IsDataLoading)
            {
                using (SolidBrush brush = new SolidBrush(Color.Blue))
                using (Font font = new Font("宋体", 13.6f, FontStyle.Regular))
                {
                    e.Graphics.DrawString("正在加载数据，请稍等.....", font, brush, new Point((this.Width - 100) / 2, (this.Height - 100) / 2));

                }
                return;
            }
            this.FooterPanelRefresh(true);
            this.DrawPaingPanelTopLine();
        }

        /// <summary>
        /// Invalidates only while IsDataLoading, so the loading message is redrawn.
        /// </summary>
        private void OnFrameChanged(object o, EventArgs e)
        {
            if (this.IsDataLoading)
            {
                this.Invalidate();
            }
        }
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            // The outer catch swallows exceptions from the row-number step, and then
            // base.OnCellPainting is skipped for that cell. Errors from the price check are logged
            // and painting continues.
            try
            {
                //行号
                if (rowNoVisible && e.RowIndex > -1 && e.ColumnIndex == 0)
                {
                    if (this.AllowPaging)
                    {
                        int TempRow = 1;
                        if (this.PageIndex == 0)
                        {
                            TempRow = e.RowIndex + 1;
                        }
                        else
                        {
                            // Example: PageSize 20 on page 3 gives row 0 the number 41. A page
                            // index of 0, which SetPagingControlStatus produces when PageCount is
                            // 0, numbers from 1.
                            TempRow = PageSize * (this.PageIndex - 1) + e.RowIndex + 1;
                        }
                        // The number is written into the cell value during painting, so it always
                        // reflects the current page and position (only when it differs: a write
                        // repaints the cell, and repainting on each write never ends).
                        if (!TempRow.ToString().Equals(Rows[e.RowIndex].Cells[0].Value))
                            Rows[e.RowIndex].Cells[0].Value = TempRow.ToString();
                    }
                    else if (!(e.RowIndex + 1).ToString().Equals(Rows[e.RowIndex].Cells[0].Value))
                    {
                        Rows[e.RowIndex].Cells[0].Value = (e.RowIndex + 1).ToString();
                    }
                }

                //特价低于进价时以红色显示
                try
                {
                    // The spec_price cell turns red when its value is below in_price in the same
                    // row. Example: in_price 10 and spec_price 9.5 give red, and equal prices stay
                    // black. Without an in_price column it stays black.
                    if (e.RowIndex > -1 && Columns[e.ColumnIndex].Name == "spec_price")
                    {
                        Color tmpColor = Color.Black;
                        if (Columns.Contains("in_price"))
                        {
                            decimal inPrice = SISString.TryDec(Rows[e.RowIndex].Cells["in_price"].Value);
                            decimal specPrice = SISString.TryDec(Rows[e.RowIndex].Cells["spec_price"].Value);
                            if (specPrice < inPrice)
                            {
                                tmpColor = Color.Red;
                            }

                        }
                        // The colour is set on the cell's own style and reapplied on each paint,
                        // so it follows edits to either price.
                        Rows[e.RowIndex].Cells[e.ColumnIndex].Style.ForeColor = tmpColor;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }

                base.OnCellPainting(e);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Places FooterPanel in the grid's parent coordinates. Top is the grid's Height plus
        /// SummaryRowSpace, e.g. 300 + 5 = 305, and width matches the grid.
        /// </summary>
        private void AdjustFooterPanelToGrid()
        {
            if (FooterVisible)
            {
                this.FooterPanel.Top = this.Height + summaryRowSpace;
                this.FooterPanel.Left = this.Left;
                this.FooterPanel.Width = this.Width;
                this.FooterPanel.Height = this.FooterHeight;
            }
        }
        #endregion

        #region ISupportInitialize 成员
        /// <summary>
        /// 改变表格父类容器
        /// </summary>
        private void ChangeParent()
        {
            // Does nothing without a parent or in the designer, so the wrapper only exists at run
            // time once the grid is sited.
            if (this.Parent == null || this.DesignMode)
            {
                return;
            }
            // panel takes over the grid's bounds, dock, anchor, spacing and border, so it occupies
            // exactly the grid's slot in the parent.
            this.panel.Bounds = this.Bounds;
            this.panel.BackColor = this.BackgroundColor;
            this.panel.Dock = this.Dock;
            this.panel.Anchor = this.Anchor;
            this.panel.Padding = this.Padding;
            this.panel.Margin = this.Margin;
            this.panel.Top = this.Top;
            this.panel.Left = this.Left;
            this.panel.BorderStyle = this.BorderStyle;

            // The grid then fills panel with no spacing; the bottom-docked footer container added
            // by DataBind takes its share of that area.
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            this.Top = 0;
            this.Left = 0;
            this.Dock = DockStyle.Fill;

            // In a TableLayoutPanel the wrapper goes into the grid's cell with the same row and
            // column spans, read before the grid is removed.
            if (this.Parent is TableLayoutPanel)
            {
                TableLayoutPanel parent = this.Parent as TableLayoutPanel;
                TableLayoutPanelCellPosition cellPosition = parent.GetCellPosition(this);
                int rowSpan = parent.GetRowSpan(this);
                int columnSpan = parent.GetColumnSpan(this);

                parent.Controls.Remove(this);

                parent.Controls.Add(this.panel, cellPosition.Column, cellPosition.Row);

                parent.SetRowSpan(this.panel, rowSpan);
                parent.SetColumnSpan(this.panel, columnSpan);
            }
            else
            {
                // For any other parent the wrapper is appended to the parent's controls and keeps
                // the Dock or Bounds copied from the grid.
                Control parent = this.Parent;
                parent.Controls.Remove(this);
                parent.Controls.Add(this.panel);
            }
            //DataGridView的自带边框显示不正常
            this.BorderStyle = BorderStyle.None;
            // Bringing panel to the front of its parent's z-order also makes it dock last among
            // docked siblings.
            panel.BringToFront();
            // At this point the grid is panel's only child; footerPanelContainer joins it when
            // DataBind runs.
            panel.Controls.Add(this);
        }
        void ISupportInitialize.BeginInit()
        {
        }
        /// <summary>
        /// Designer code calls EndInit after adding the grid to its parent. A grid created in code
        /// without an EndInit call is never wrapped, and the footer container then goes into a
        /// panel that is not on the form.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
            ChangeParent();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridViewEx
            // 
            this.AllowUserToResizeRows = false;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(244)))), ((int)(((byte)(247)))));
            dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnHeadersHeight = 20;
            this.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.RowTemplate.Height = 23;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
