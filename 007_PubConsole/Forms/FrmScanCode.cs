// Stand-in for the online coupon platform (Douyin and similar) that FrmScanCode talks to: its host
// and protocol are not in the code, so no coupon is ever found online. A scanned number goes the
// store-voucher way (RunOKSHP Code 1), and redeem/refund of an online coupon is refused with a message.
using System.Collections.Generic;
using System.Windows.Forms;

namespace PubConsole.Gift
{
    public class FrmScanCode : Form
    {
        public string CodeNo { get; set; } = "";
        public string OptState { get; set; } = "";
        public DVResult dvr { get; set; }

        private const string NoService = "线上券服务不可用！";

        public FrmScanCode(string codeNo)
        {
            CodeNo = "";
            this.Text = "扫码";
        }

        /// <summary>
        /// 扫码查券: Code 1 走传统礼券流程
        /// </summary>
        public TempGiftData RunOKSHP(string ticketNo, string memo)
        {
            return new TempGiftData { Code = 1 };
        }

        public bool UseCoupon(usecoupondata data, ref string msg, ref List<Results2> results, ref douyin dy)
        {
            msg = NoService;
            return false;
        }

        public bool RefundCoupon(string couponId, ref string msg)
        {
            msg = NoService;
            return false;
        }

        public bool UseDiscountVoucherInfoCardId(string cardId, string flowNo, string couponNo, string branchNo, ref string msg)
        {
            msg = NoService;
            return false;
        }

        public static bool ReturnVoucher(string flowNo, string cardId, string couponNo, string memo, ref string msg)
        {
            msg = NoService;
            return false;
        }
    }
}
