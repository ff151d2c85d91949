using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubConsole.WebApi;

namespace PubConsole.Gift
{
    /// <summary>
    /// 扫码: 扫到的号码先到线上券平台 (appSettings CouponUrl) 查券; 线上券的核销与退回也经平台,
    /// 平台回 {code, msg, data}, code 0 为成功
    /// </summary>
    public class FrmScanCode : Form
    {
        public string CodeNo { get; set; } = "";
        public string OptState { get; set; } = "";
        public DVResult dvr { get; set; }

        private readonly TextBox tbxCode = new TextBox { Dock = DockStyle.Top };

        public FrmScanCode(string codeNo)
        {
            this.Text = "扫码";
            this.Width = 320;
            this.Height = 100;
            this.StartPosition = FormStartPosition.CenterScreen;
            tbxCode.Text = codeNo;
            Button btnOK = new Button { Text = "确定", Dock = DockStyle.Bottom };
            btnOK.Click += (s, e) => { RunOKSHP(tbxCode.Text.Trim(), ""); DialogResult = DialogResult.OK; Close(); };
            this.Controls.Add(tbxCode);
            this.Controls.Add(btnOK);
            this.AcceptButton = btnOK;
        }

        /// <summary>
        /// 扫码查券: Code 1 走传统礼券流程; Code 0 时 Data 为找到的线上券, 只有一张时记入 CodeNo 和 dvr
        /// </summary>
        public TempGiftData RunOKSHP(string ticketNo, string memo)
        {
            CodeNo = "";
            dvr = null;
            string msg = string.Empty;
            TempGiftData rep = new TempGiftData { Code = 1 };
            JObject reply = Post("query", new { code = ticketNo, optstate = OptState, memo = memo }, ref msg);
            if (reply == null)
            {
                LogWriter.WriteLog("线上券查询：" + msg, false);
                return rep;
            }
            rep.Data = reply["data"].ToObject<List<DVResult>>();
            if (rep.Data.Count == 0)
            {
                return rep;
            }
            rep.Code = 0;
            if (rep.Data.Count == 1)
            {
                CodeNo = ticketNo;
                dvr = rep.Data[0];
            }
            return rep;
        }

        public bool UseCoupon(usecoupondata data, ref string msg, ref List<Results2> results, ref douyin dy)
        {
            JObject reply = Post("use", data, ref msg);
            if (reply == null)
                return false;
            results = reply["data"].ToObject<List<Results2>>();
            dy = reply["douyin"] == null ? null : reply["douyin"].ToObject<douyin>();
            return true;
        }

        public bool RefundCoupon(string couponId, ref string msg)
        {
            return Post("refund", new { coupon_id = couponId }, ref msg) != null;
        }

        public bool UseDiscountVoucherInfoCardId(string cardId, string flowNo, string couponNo, string branchNo, ref string msg)
        {
            return Post("usevoucher", new { cardid = cardId, useorderno = flowNo, coupon_code = couponNo, branchno = branchNo }, ref msg) != null;
        }

        public static bool ReturnVoucher(string flowNo, string cardId, string couponNo, string memo, ref string msg)
        {
            return Post("returnvoucher", new { useorderno = flowNo, cardid = cardId, coupon_code = couponNo, memo = memo }, ref msg) != null;
        }

        /// <summary>
        /// 提交到平台 /coupon/{action}; 失败时返回 null, msg 为原因
        /// </summary>
        private static JObject Post(string action, object body, ref string msg)
        {
            string url = (System.Configuration.ConfigurationManager.AppSettings["CouponUrl"] ?? "http://coupon.example") + "/coupon/" + action;
            Tuple<bool, string> res = WebApiHelper.PostHttp(url, null, JsonConvert.SerializeObject(body), "application/json;charset=utf-8");
            if (!res.Item1)
            {
                msg = "线上券服务不可用：" + res.Item2;
                return null;
            }
            JObject reply = JObject.Parse(res.Item2);
            if ((int)reply["code"] != 0)
            {
                msg = (string)reply["msg"];
                return null;
            }
            return reply;
        }
    }
}
