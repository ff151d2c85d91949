/*
 * Dialog that redeems a list of prizes through BatchExchangePrizeService on a background worker
 * and shows the outcome. On load it shows a processing message and starts the worker. When the
 * worker finishes, the message is replaced by the service's message, the confirm button appears,
 * and CashResult records success for the caller to read after the dialog closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using System.ComponentModel;

namespace JALVINO.Mall.Service.UI
{
    /// <summary>
    /// 奖品兑换对话框
    /// </summary>
    public partial class FrmCashPrize : FrmBase
    {
        private List<LExchangePrize> _listPrize;
        public bool CashResult { get; set; }
       
        private Color _borderColor = Color.Black;
        private BatchExchangePrizeService _service = new BatchExchangePrizeService();

        public FrmCashPrize()
        {
            InitializeComponent();
        }

        public FrmCashPrize(List<LExchangePrize> listPrize)
            : this()
        {
            _listPrize = listPrize;
        }

        /// <summary>
        /// Draws a one-pixel border just inside the form's edge, since the base form has no border
        /// style.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Pen pen = new Pen(_borderColor))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        private void FrmCashPrize_Load(object sender, System.EventArgs e)
        {
            lblMsg.Text = "系统处理中...";
            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MInvokeResult result = e.Result as MInvokeResult;
            // Failure messages are left-aligned; a successful result keeps the centered alignment.
            if (!result.Success)
            {
                lblMsg.TextAlign = ContentAlignment.MiddleLeft;
            }
            lblMsg.Text = result.Message;
            btnConfirm.Visible = true;
            // CashResult is set only here, so it stays false if the dialog closes before the
            // worker finishes.
            this.CashResult = result.Success;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, and the result reaches RunWorkerCompleted through e.Result.
            MInvokeResult result = _service.Invoke(_listPrize);
            e.Result = result;
        }

        private void btnConfirm_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
