/*
 * Lets staff filter winning records by activity, prize, redemption status and phone, and shows one
 * page of results at a time in the grid. Every search and page change goes through LoadData, which
 * builds a WinningRecordRequest from the filters and the shared paging fields, disables the
 * buttons and runs the service call on a BackgroundWorker. worker_RunWorkerCompleted then
 * re-enables the buttons, binds the records and recomputes the page counters. Redemption opens
 * FrmCashPrize modally and restarts at page one when it reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.UI
{
    /// <summary>
    /// 中奖记录查询
    /// </summary>
    public class FrmWinningRecordsQuery : FrmBase
    {
        private LWinningRecordService _service = new LWinningRecordService();
        /// <summary>
        /// Page step for the next load: 0 for a fresh query, -1 for previous, 1 for next. It is
        /// added to _index to form the requested page number, and added to _index again only once
        /// that request succeeds.
        /// </summary>
        private int _offset = 0;
        /// <summary>
        /// Page currently shown, starting at 1. It is 0 after an empty result and -1 before the
        /// first query, which together with _pageCount = -1 keeps both paging buttons inert until a
        /// search has run.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Page count derived from the last successful response's total and _size.
        /// </summary>
        private int _pageCount = -1;
        private int _size = 20;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FrmWinningRecordsQuery()
        {
            InitializeComponent();
            // Only the designer columns, bound through DataPropertyName, are shown; without this
            // the grid would add a column for every public property of the bound records.
            this.dgvData.AutoGenerateColumns = false;
        }

        /// <summary>
        /// 加载下拉
        /// </summary>
        /// <param name="list"></param>
        public void LoadActivity(List<LotteryActivity> list)
        {
            this.cboActName.DataSource = list;
            this.cboActName.DisplayMember = "activityName";
            this.cboActName.ValueMember = "activityAgg";
        }

        /// <summary>
        /// 窗口加载完事件
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void FrmWinningRecordsQuery_Load(object sender, EventArgs e)
        {
            // The status list is built in code with an int value column, so SelectedValue comes
            // back as a boxed int and UData.TryConvertInt takes its direct path.
            DataTable dt = new DataTable();
            dt.Columns.Add("value", typeof(int));
            dt.Columns.Add("name");
            dt.Rows.Add(2, "未兑奖");
            dt.Rows.Add(1, "已兑奖");
            this.cboCashStatus.DataSource = dt;
            this.cboCashStatus.DisplayMember = "name";
            this.cboCashStatus.ValueMember = "value";
            // Selects the value-2 row, so every query carries a status filter; there is no
            // all-statuses entry.
            this.cboCashStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// 活动选中状态变化事件
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void cboActName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 occurs when the list is empty or being rebound; there is then no activity
            // to read prizes from.
            if (this.cboActName.SelectedIndex == -1)
            {
                return;
            }

            LotteryActivity act = this.cboActName.SelectedItem as LotteryActivity;
            List<LItem> list = new List<LItem>();
            LItem item = new LItem();
            // The placeholder at index 0 has no prizeItemAgg; LoadData skips index 0, so choosing
            // it sends no prize filter.
            item.name = "--请选择奖项--";
            list.Add(item);
            if (act.prizeItems != null)
            {
                // Copies the activity's prize items in reverse order, so the last item in
                // prizeItems appears first after the placeholder.
                for (int i = act.prizeItems.Count - 1; i >= 0; i--)
                {
                    list.Add(act.prizeItems[i]);
                }
            }

            this.cboPrize.DataSource = list;
            this.cboPrize.DisplayMember = "name";
            this.cboPrize.ValueMember = "prizeItemAgg";
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            this._index = 1;
            this._offset = 0;
            this.LoadData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            this.lblMsg.Text = "查询中...";
            // The buttons stay disabled until worker_RunWorkerCompleted, so no second request or
            // paging step can start while one is pending.
            this.btnQuery.Enabled = false;
            this.btnPrev.Enabled = false;
            this.btnNext.Enabled = false;
            this.btnCash.Enabled = false;

            WinningRecordRequest request = new WinningRecordRequest();
            // As with prizes, index 0 sends no activity filter.
            if (this.cboActName.SelectedIndex > 0)
            {
                request.activityAgg = this.cboActName.SelectedValue.ToString();
            }

            if (this.cboPrize.SelectedIndex > 0)
            {
                request.prizeItemAgg = this.cboPrize.SelectedValue.ToString();
            }

            request.cashStatus = UData.TryConvertInt(this.cboCashStatus.SelectedValue);
            request.userPhone = this.txtUserPhone.Text.Trim();
            // Example: on page 2 with Next pressed, 2 + 1 asks for page 3; _index itself changes
            // only after the response.
            request.pageNumber = this._index + this._offset;
            request.pageSize = this._size;

            // DoWork runs on a thread-pool thread, and RunWorkerCompleted is raised back on the UI
            // thread where the worker was created, which lets the completed handler touch
            // controls.
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
                worker.RunWorkerAsync(request);
            }
        }

        /// <summary>
        /// 异步工作完成后调用方法
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnQuery.Enabled = true;
            this.btnPrev.Enabled = true;
            this.btnNext.Enabled = true;
            this.btnCash.Enabled = true;

            MInvokeResult invokeResult = e.Result as MInvokeResult;
            // On failure the grid, _index and _pageCount keep their previous values and only the
            // message is shown.
            if (!invokeResult.Success)
            {
                this.lblMsg.Text = invokeResult.Message;
                return;
            }

            this.lblMsg.Text = string.Empty;

            WinningRecordPageResponse data = invokeResult.Result as WinningRecordPageResponse;
            this.dgvData.DataSource = data.records;
            if (data.total > 0)
            {
                // Commits the page step now that the requested page has arrived, so _index becomes
                // the page number that was sent.
                this._index += this._offset;
                // Ceiling division: a total of 45 with _size 20 gives 45 / 20 = 2, plus 1 for the
                // remainder 5, so 3 pages; a total of 40 gives exactly 2.
                this._pageCount = ((data.total % this._size) > 0) ? ((data.total / this._size) + 1) : (data.total / this._size);
            }
            else
            {
                // With no records the label reads 0/0, and both paging guards then block, since 0
                // <= 1 and 0 >= 0.
                this._index = 0;
                this._pageCount = 0;
            }

            this.lblPage.Text = string.Format("{0}/{1}", this._index, this._pageCount);
        }

        /// <summary>
        /// 执行异步工作
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it must not touch controls; the request comes in as
            // e.Argument and the result goes out through e.Result.
            MInvokeResult invokeResult = this._service.Invoke(e.Argument);
            e.Result = invokeResult;
        }

        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void btnPrev_Click(object sender, EventArgs e)
        {
            // Already on page 1, or no results, or no query run yet.
            if (this._index <= 1)
            {
                return;
            }

            this._offset = -1;
            this.LoadData();
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Already on the last page; this also blocks before any query (both -1) and after an
            // empty result (both 0).
            if (this._index >= this._pageCount)
            {
                return;
            }

            this._offset = 1;
            this.LoadData();
        }

        /// <summary>
        /// 兑奖
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void btnCash_Click(object sender, EventArgs e)
        {
            if (this.dgvData.Rows.Count == 0)
            {
                return;
            }

            List<LExchangePrize> listPrize = new List<LExchangePrize>();
            foreach (DataGridViewRow row in this.dgvData.Rows)
            {
                // A checkbox cell the user has never ticked holds null, so null counts as
                // unselected.
                object oSelect = row.Cells["ColSelected"].Value;
                if (oSelect == null || !Convert.ToBoolean(oSelect))
                {
                    continue;
                }

                LWinningRecordIndex item = row.DataBoundItem as LWinningRecordIndex;
                LExchangePrize prize = new LExchangePrize();
                // Ids that are empty or not numeric become 0.
                prize.id = UData.TryParseLong(item.id);
                prize.lotteryActivityId = UData.TryParseLong(item.lotteryActivityId);
                listPrize.Add(prize);
            }

            if (listPrize.Count == 0)
            {
                this.lblMsg.Text = "请选择需要兑奖记录";
                return;
            }

            this.CashPrize(listPrize);
        }

        /// <summary>
        /// 单元格单击事件
        /// </summary>
        /// <param name="sender">引发此事件的对象</param>
        /// <param name="e">引发此事件的数据</param>
        private void dgvData_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex -1 is the column header and ColumnIndex -1 the row header; neither holds a
            // record.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Only the button column redeems; its NullValue supplies the button text for every
            // row.
            if (this.dgvData.Columns[e.ColumnIndex].Name != "ColOper")
            {
                return;
            }

            LWinningRecordIndex item = this.dgvData.Rows[e.RowIndex].DataBoundItem as LWinningRecordIndex;
            List<LExchangePrize> listPrize = new List<LExchangePrize>();
            LExchangePrize prize = new LExchangePrize();
            prize.id = UData.TryParseLong(item.id);
            prize.lotteryActivityId = UData.TryParseLong(item.lotteryActivityId);
            listPrize.Add(prize);
            this.CashPrize(listPrize);
        }

        /// <summary>
        /// 兑奖
        /// </summary>
        /// <param name="listPrize"></param>
        private void CashPrize(List<LExchangePrize> listPrize)
        {
            using (FrmCashPrize frm = new FrmCashPrize(listPrize))
            {
                frm.ShowDialog();
                if (frm.CashResult)
                {
                    // After a successful redemption the search restarts at page 1 with the current
                    // filters, so the grid shows refreshed records.
                    this._index = 1;
                    this._offset = 0;
                    this.LoadData();
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">成功为true 失败为false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// 加载设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            this.tlpMain = new TableLayoutPanel();
            this.pnlCondition = new Panel();
            this.lblMsg = new Label();
            this.btnCash = new Button();
            this.btnQuery = new Button();
            this.txtUserPhone = new TextBox();
            this.lblUserPhone = new Label();
            this.cboCashStatus = new ComboBox();
            this.lblCashStatus = new Label();
            this.cboPrize = new ComboBox();
            this.lblPrize = new Label();
            this.cboActName = new ComboBox();
            this.lblActName = new Label();
            this.dgvData = new DataGridView();
            this.pnlPage = new Panel();
            this.lblPage = new Label();
            this.btnNext = new Button();
            this.btnPrev = new Button();
            this.ColSelected = new DataGridViewCheckBoxColumn();
            this.ColOper = new DataGridViewButtonColumn();
            this.ColCardId = new DataGridViewTextBoxColumn();
            this.ColUserPhone = new DataGridViewTextBoxColumn();
            this.ColPrizeItemName = new DataGridViewTextBoxColumn();
            this.ColPrizeValue = new DataGridViewTextBoxColumn();
            this.ColCreatedTime = new DataGridViewTextBoxColumn();
            this.ColCashStatus = new DataGridViewTextBoxColumn();
            this.ColDeliveryType = new DataGridViewTextBoxColumn();
            this.ColReceiverInfo = new DataGridViewTextBoxColumn();
            this.ColCashTime = new DataGridViewTextBoxColumn();
            this.tlpMain.SuspendLayout();
            this.pnlCondition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.pnlPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.pnlCondition, 0, 0);
            this.tlpMain.Controls.Add(this.dgvData, 0, 1);
            this.tlpMain.Controls.Add(this.pnlPage, 0, 2);
            this.tlpMain.Dock = DockStyle.Fill;
            this.tlpMain.Location = new Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 3;
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 75F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
            this.tlpMain.Size = new Size(800, 500);
            this.tlpMain.TabIndex = 0;
            // 
            // pnlCondition
            // 
            this.pnlCondition.Controls.Add(this.lblMsg);
            this.pnlCondition.Controls.Add(this.btnCash);
            this.pnlCondition.Controls.Add(this.btnQuery);
            this.pnlCondition.Controls.Add(this.txtUserPhone);
            this.pnlCondition.Controls.Add(this.lblUserPhone);
            this.pnlCondition.Controls.Add(this.cboCashStatus);
            this.pnlCondition.Controls.Add(this.lblCashStatus);
            this.pnlCondition.Controls.Add(this.cboPrize);
            this.pnlCondition.Controls.Add(this.lblPrize);
            this.pnlCondition.Controls.Add(this.cboActName);
            this.pnlCondition.Controls.Add(this.lblActName);
            this.pnlCondition.Dock = DockStyle.Fill;
            this.pnlCondition.Location = new Point(3, 3);
            this.pnlCondition.Name = "pnlCondition";
            this.pnlCondition.Size = new Size(794, 69);
            this.pnlCondition.TabIndex = 0;
            // 
            // lblMsg
            // 
            this.lblMsg.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblMsg.ForeColor = Color.Blue;
            this.lblMsg.Location = new Point(234, 36);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new Size(470, 30);
            this.lblMsg.TabIndex = 10;
            this.lblMsg.Text = "[消息]";
            // 
            // btnCash
            // 
            this.btnCash.BackColor = Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(157)))), ((int)(((byte)(57)))));
            this.btnCash.FlatStyle = FlatStyle.Flat;
            this.btnCash.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btnCash.ForeColor = Color.White;
            this.btnCash.Location = new Point(710, 3);
            this.btnCash.Name = "btnCash";
            this.btnCash.Size = new Size(75, 30);
            this.btnCash.TabIndex = 9;
            this.btnCash.Text = "兑奖";
            this.btnCash.UseVisualStyleBackColor = false;
            this.btnCash.Click += new EventHandler(this.btnCash_Click);
            // 
            // btnQuery
            // 
            this.btnQuery.BackColor = Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(140)))), ((int)(((byte)(233)))));
            this.btnQuery.FlatStyle = FlatStyle.Flat;
            this.btnQuery.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.btnQuery.ForeColor = Color.White;
            this.btnQuery.Location = new Point(629, 3);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new Size(75, 30);
            this.btnQuery.TabIndex = 8;
            this.btnQuery.Text = "查询";
            this.btnQuery.UseVisualStyleBackColor = false;
            this.btnQuery.Click += new EventHandler(this.btnQuery_Click);
            // 
            // txtUserPhone
            // 
            this.txtUserPhone.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.txtUserPhone.Location = new Point(97, 34);
            this.txtUserPhone.Name = "txtUserPhone";
            this.txtUserPhone.Size = new Size(130, 23);
            this.txtUserPhone.TabIndex = 7;
            // 
            // lblUserPhone
            // 
            this.lblUserPhone.AutoSize = true;
            this.lblUserPhone.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblUserPhone.Location = new Point(25, 37);
            this.lblUserPhone.Name = "lblUserPhone";
            this.lblUserPhone.Size = new Size(72, 16);
            this.lblUserPhone.TabIndex = 6;
            this.lblUserPhone.Text = "手机号：";
            // 
            // cboCashStatus
            // 
            this.cboCashStatus.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCashStatus.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.cboCashStatus.FormattingEnabled = true;
            this.cboCashStatus.Location = new Point(491, 7);
            this.cboCashStatus.Name = "cboCashStatus";
            this.cboCashStatus.Size = new Size(100, 21);
            this.cboCashStatus.TabIndex = 5;
            // 
            // lblCashStatus
            // 
            this.lblCashStatus.AutoSize = true;
            this.lblCashStatus.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblCashStatus.Location = new Point(403, 9);
            this.lblCashStatus.Name = "lblCashStatus";
            this.lblCashStatus.Size = new Size(88, 16);
            this.lblCashStatus.TabIndex = 4;
            this.lblCashStatus.Text = "兑奖状态：";
            // 
            // cboPrize
            // 
            this.cboPrize.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboPrize.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.cboPrize.FormattingEnabled = true;
            this.cboPrize.Location = new Point(283, 7);
            this.cboPrize.Name = "cboPrize";
            this.cboPrize.Size = new Size(120, 21);
            this.cboPrize.TabIndex = 3;
            // 
            // lblPrize
            // 
            this.lblPrize.AutoSize = true;
            this.lblPrize.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblPrize.Location = new Point(227, 9);
            this.lblPrize.Name = "lblPrize";
            this.lblPrize.Size = new Size(56, 16);
            this.lblPrize.TabIndex = 2;
            this.lblPrize.Text = "奖项：";
            // 
            // cboActName
            // 
            this.cboActName.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboActName.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.cboActName.FormattingEnabled = true;
            this.cboActName.Location = new Point(97, 7);
            this.cboActName.Name = "cboActName";
            this.cboActName.Size = new Size(130, 21);
            this.cboActName.TabIndex = 1;
            this.cboActName.SelectedIndexChanged += new EventHandler(this.cboActName_SelectedIndexChanged);
            // 
            // lblActName
            // 
            this.lblActName.AutoSize = true;
            this.lblActName.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblActName.Location = new Point(9, 9);
            this.lblActName.Name = "lblActName";
            this.lblActName.Size = new Size(88, 16);
            this.lblActName.TabIndex = 0;
            this.lblActName.Text = "活动名称：";
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.BackgroundColor = Color.White;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = Color.White;
            dataGridViewCellStyle1.Font = new Font("宋体", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.dgvData.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvData.Columns.AddRange(new DataGridViewColumn[] {
            this.ColSelected,
            this.ColOper,
            this.ColCardId,
            this.ColUserPhone,
            this.ColPrizeItemName,
            this.ColPrizeValue,
            this.ColCreatedTime,
            this.ColCashStatus,
            this.ColDeliveryType,
            this.ColReceiverInfo,
            this.ColCashTime});
            this.dgvData.Dock = DockStyle.Fill;
            this.dgvData.Location = new Point(3, 78);
            this.dgvData.Name = "dgvData";
            this.dgvData.RowHeadersVisible = false;
            this.dgvData.RowTemplate.DefaultCellStyle.Font = new Font("宋体", 9.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.dgvData.RowTemplate.Height = 23;
            this.dgvData.Size = new Size(794, 374);
            this.dgvData.TabIndex = 1;
            this.dgvData.CellClick += new DataGridViewCellEventHandler(this.dgvData_CellClick);
            // 
            // pnlPage
            // 
            this.pnlPage.Controls.Add(this.lblPage);
            this.pnlPage.Controls.Add(this.btnNext);
            this.pnlPage.Controls.Add(this.btnPrev);
            this.pnlPage.Dock = DockStyle.Top;
            this.pnlPage.Location = new Point(3, 458);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = new Size(794, 39);
            this.pnlPage.TabIndex = 2;
            // 
            // lblPage
            // 
            this.lblPage.AutoSize = true;
            this.lblPage.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblPage.Location = new Point(176, 13);
            this.lblPage.Name = "lblPage";
            this.lblPage.Size = new Size(28, 14);
            this.lblPage.TabIndex = 2;
            this.lblPage.Text = "0/0";
            // 
            // btnNext
            // 
            this.btnNext.BackColor = Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(140)))), ((int)(((byte)(233)))));
            this.btnNext.FlatStyle = FlatStyle.Flat;
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Location = new Point(93, 5);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 30);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "下一页";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // btnPrev
            // 
            this.btnPrev.BackColor = Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(140)))), ((int)(((byte)(233)))));
            this.btnPrev.FlatStyle = FlatStyle.Flat;
            this.btnPrev.ForeColor = Color.White;
            this.btnPrev.Location = new Point(10, 5);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new Size(75, 30);
            this.btnPrev.TabIndex = 0;
            this.btnPrev.Text = "上一页";
            this.btnPrev.UseVisualStyleBackColor = false;
            this.btnPrev.Click += new EventHandler(this.btnPrev_Click);
            // 
            // ColSelected
            // 
            this.ColSelected.HeaderText = "选择";
            this.ColSelected.Name = "ColSelected";
            this.ColSelected.Width = 55;
            // 
            // ColOper
            // 
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.NullValue = "兑奖";
            this.ColOper.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColOper.FlatStyle = FlatStyle.Flat;
            this.ColOper.HeaderText = "操作";
            this.ColOper.Name = "ColOper";
            this.ColOper.Width = 70;
            // 
            // ColCardId
            // 
            this.ColCardId.DataPropertyName = "cardId";
            this.ColCardId.HeaderText = "会员卡号";
            this.ColCardId.Name = "ColCardId";
            this.ColCardId.ReadOnly = true;
            // 
            // ColUserPhone
            // 
            this.ColUserPhone.DataPropertyName = "userPhone";
            this.ColUserPhone.HeaderText = "中奖手机号";
            this.ColUserPhone.Name = "ColUserPhone";
            this.ColUserPhone.ReadOnly = true;
            this.ColUserPhone.Width = 120;
            // 
            // ColPrizeItemName
            // 
            this.ColPrizeItemName.DataPropertyName = "prizeItemName";
            this.ColPrizeItemName.HeaderText = "奖项";
            this.ColPrizeItemName.Name = "ColPrizeItemName";
            this.ColPrizeItemName.ReadOnly = true;
            // 
            // ColPrizeValue
            // 
            this.ColPrizeValue.DataPropertyName = "prizeValue";
            this.ColPrizeValue.HeaderText = "奖品名称";
            this.ColPrizeValue.Name = "ColPrizeValue";
            this.ColPrizeValue.ReadOnly = true;
            this.ColPrizeValue.Width = 200;
            // 
            // ColCreatedTime
            // 
            this.ColCreatedTime.DataPropertyName = "CreatedTimeString";
            this.ColCreatedTime.HeaderText = "中奖时间";
            this.ColCreatedTime.Name = "ColCreatedTime";
            this.ColCreatedTime.ReadOnly = true;
            this.ColCreatedTime.Width = 150;
            // 
            // ColCashStatus
            // 
            this.ColCashStatus.DataPropertyName = "CashStatusName";
            this.ColCashStatus.HeaderText = "兑奖状态";
            this.ColCashStatus.Name = "ColCashStatus";
            this.ColCashStatus.ReadOnly = true;
            // 
            // ColDeliveryType
            // 
            this.ColDeliveryType.DataPropertyName = "DeliveryTypeName";
            this.ColDeliveryType.HeaderText = "奖品领取方式";
            this.ColDeliveryType.Name = "ColDeliveryType";
            this.ColDeliveryType.ReadOnly = true;
            this.ColDeliveryType.Width = 130;
            // 
            // ColReceiverInfo
            // 
            this.ColReceiverInfo.DataPropertyName = "ReceiverInfo";
            this.ColReceiverInfo.HeaderText = "自定义奖品配送地址";
            this.ColReceiverInfo.Name = "ColReceiverInfo";
            this.ColReceiverInfo.ReadOnly = true;
            this.ColReceiverInfo.Width = 150;
            // 
            // ColCashTime
            // 
            this.ColCashTime.DataPropertyName = "CashTimeString";
            this.ColCashTime.HeaderText = "兑奖时间";
            this.ColCashTime.Name = "ColCashTime";
            this.ColCashTime.ReadOnly = true;
            this.ColCashTime.Width = 150;
            // 
            // FrmWinningRecordsQuery
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 500);
            this.Controls.Add(this.tlpMain);
            this.Name = "FrmWinningRecordsQuery";
            this.Text = "FrmWinningRecordsQuery";
            this.Load += new EventHandler(this.FrmWinningRecordsQuery_Load);
            this.tlpMain.ResumeLayout(false);
            this.pnlCondition.ResumeLayout(false);
            this.pnlCondition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.pnlPage.ResumeLayout(false);
            this.pnlPage.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private IContainer components = null;
        private TableLayoutPanel tlpMain;
        private Panel pnlCondition;
        private ComboBox cboPrize;
        private Label lblPrize;
        private ComboBox cboActName;
        private Label lblActName;
        private ComboBox cboCashStatus;
        private Label lblCashStatus;
        private Label lblUserPhone;
        private TextBox txtUserPhone;
        private Button btnQuery;
        private Button btnCash;
        private DataGridView dgvData;
        private Panel pnlPage;
        private Label lblPage;
        private Button btnNext;
        private Button btnPrev;
        private Label lblMsg;
        private DataGridViewCheckBoxColumn ColSelected;
        private DataGridViewButtonColumn ColOper;
        private DataGridViewTextBoxColumn ColCardId;
        private DataGridViewTextBoxColumn ColUserPhone;
        private DataGridViewTextBoxColumn ColPrizeItemName;
        private DataGridViewTextBoxColumn ColPrizeValue;
        private DataGridViewTextBoxColumn ColCreatedTime;
        private DataGridViewTextBoxColumn ColCashStatus;
        private DataGridViewTextBoxColumn ColDeliveryType;
        private DataGridViewTextBoxColumn ColReceiverInfo;
        private DataGridViewTextBoxColumn ColCashTime;
    }
}
