/*
 * Runs a point-of-sale payment dialog that settles part of a sale with a gift certificate or an
 * online coupon and hands the result back to the caller through the gift property. The constructor
 * takes the sale's G_giftuse and places the form, and Load may pre-fill a certificate bound to the
 * member card. When the number box is left, tbxInput_Leave first calls CheckScanTicketOnLine; that
 * method either finishes an online coupon itself or sends control back for a local certificate.
 * The local path goes from lookup through redemption, a yes/no prompt and UpdateGiftStatus, then
 * ends in btn_OK. When certificates are switched off, the cashier types the amount and Enter in
 * the amount box goes straight to btn_OK.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using ThoughtWorks.QRCode.Codec;
using System.Drawing.Imaging;

namespace PubConsole.Gift
{
    public partial class FrmGiftPayEx : FrmChild
    {
        /// <summary>
        /// The caller's payment record; the methods below write giftcert_no, use_amt, bsFlag and
        /// listGift into it, and UpdateGiftStatus can replace it with the redemption result.
        /// </summary>
        private G_giftuse _gift;
        public G_giftuse gift
        {
            get { return _gift; }
            set { _gift = value; }
        }
        /// <summary>
        /// Sale flow number set by the caller; sent as useorderno when an online coupon is redeemed
        /// and as FlowNo when a certificate's status is updated.
        /// </summary>
        public string flowNo = string.Empty;
        /// <summary>
        /// Keeps the object passed to the constructor even after UpdateGiftStatus swaps _gift for
        /// the redemption result.
        /// </summary>
        private G_giftuse _tempGift;
        private AbandonGiftManager _gman;
        private GiftBll _giftBll;
        private SpContext _spCon;
        /// <summary>
        /// Re-entry guard for the local certificate path: set before the lookup and cleared on
        /// every failure or decline so the next Leave can try again; it stays set after a
        /// successful redemption.
        /// </summary>
        private bool ibBegin;
        /// <summary>
        /// Read only in Load; with IsMobilePayAvailable and IsCertUse it decides whether the number
        /// box stays enabled.
        /// </summary>
        public bool Project25;
        public bool IsMobilePayAvailable;
        /// <summary>
        /// Certificate found by the latest local lookup, cleared at the start of each one; btn_OK
        /// copies its item-range fields into the payment entry.
        /// </summary>
        private t_rm_gift_certificate _giftficate;
        /// <summary>
        /// Scanned coupon details: CheckScanTicketOnLine fills it from FrmScanCode, and
        /// CheckOnlineGiftType reads its store and item restrictions.
        /// </summary>
        public DVResult dvr = new DVResult();
        /// <summary>
        /// Sets up only the controls and the context; _gift, the managers and the keypad handler
        /// are assigned only by the other constructor.
        /// </summary>
        public FrmGiftPayEx()
        {
            InitializeComponent();
            _spCon = SpContext.GetMcContext();
        }

        public FrmGiftPayEx(G_giftuse gUse)
        {
            InitializeComponent();
            // Keypad presses are routed to whichever text box has focus (see
            // UcKeyBoard1_ClickBackEvent).
            nKey.ClickBackEvent += new NumKeyBoard.ClickBackEventHandler(UcKeyBoard1_ClickBackEvent);
            _spCon = SpContext.GetMcContext();
            _gift = gUse;
            // Both fields start as the same object.
            _tempGift = gUse;
            _gman = new AbandonGiftManager();
            _giftBll = new GiftBll(_spCon.SGiftParam.dbHelper);



            // A caller coordinate of zero or less means centre on that axis. Example: a
            // 1024-pixel-wide screen and a 380-pixel form give X = (1024 - 380) / 2 = 322.
            Point p = new Point(0, 0);
            if (gUse.point.X <= 0)
                p.X = (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;
            else
                p.X = gUse.point.X;

            if (gUse.point.Y <= 0)
                p.Y = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;
            else
                p.Y = gUse.point.Y;
            this.Location = p;
        }

        private void FrmGiftPay_Load(object sender, EventArgs e)
        {
            this.InitBorder();
            // A certificate is applied automatically only when the sale has a member card and both
            // automatic use and certificate use are switched on. The whole record goes out as
            // JSON, and ErrorCode "1" in the reply means the number and amount can be pre-filled.
            if (_gift.card_id != null && _gift.card_id.Length > 0 && _spCon.SGiftParam.PubGiftAutoUse && _spCon.SGiftParam.IsCertUse)
            {
                string str = JsonConvert.SerializeObject(_gift);
                LogWriter.WriteLog("AutoUseGiftCert:begin:" + str, false);
                string giftInfo = _gman.AutoUseGiftCert(str);
                LogWriter.WriteLog("AutoUseGiftCert:end:" + giftInfo, false);
                G_giftuse aThPopupGift = new G_giftuse();
                aThPopupGift = JsonConvert.DeserializeObject<G_giftuse>(giftInfo);
                if (aThPopupGift.result.ErrorCode == "1")
                {
                    tbxInput.Text = aThPopupGift.giftcert_no;
                    tbxMoney.Text = aThPopupGift.use_amt.ToString("0.00");
                }
            }
            // Without certificate use there is nothing to look up, so the amount box (disabled in
            // the designer) is opened for a typed face value and the tip label is shown.
            if (!_spCon.SGiftParam.IsCertUse)
            {
                tbxMoney.Enabled = true;
                lbGiftPayTip.Visible = true;
            }
            // The number box is disabled only when all three flags are false.
            if (!Project25 && !_spCon.SGiftParam.IsCertUse && !IsMobilePayAvailable)
            {
                tbxInput.Enabled = false;
            }
        }

        private void FrmGiftPay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.F4)
            {
                return;
            }

            // A physical Enter takes the same route as the keypad's Enter.
            if (e.KeyData == Keys.Enter)
            {
                FuncEnter(null, null);
            }
        }
        /// <summary>
        /// In manual mode with the amount box focused, Enter completes the payment; in every other
        /// case it only calls Focus on the tip label and returns.
        /// </summary>
        void FuncEnter(object obj, KeyEventArgs args)
        {
            if (!_spCon.SGiftParam.IsCertUse && tbxMoney.Focused)
            {
                this.btn_OK();
                return;
            }
            else
            {
                lbGiftPayTip.Focus();
                return;
            }

        }
        /// <summary>
        /// Main entry for a typed or scanned number. An empty number keeps focus in the box and
        /// shows a message.
        /// </summary>
        private void tbxInput_Leave(object sender, EventArgs e)
        {
            string giftNo = tbxInput.Text.Trim();
            if (string.IsNullOrEmpty(giftNo))
            {
                tbxInput.Focus();
                tbxInput.SelectAll();
                MsgBox.Show("请输入正确的券号！");
                return ;
            }
            string error = string.Empty;
            // Result codes: 0 means the online flow dealt with the number or there is nothing more
            // to do; 1 means it was rejected; 2 means it is not an online coupon and the local
            // certificate path follows.
            int scanResult = CheckScanTicketOnLine(giftNo, ref error);
            if (scanResult < 2)
            {
                if (scanResult == 0)
                {
                    return;
                }
                else if (scanResult == 1)
                {
                    // A rejected coupon may already have been put into listGift, so the list is
                    // emptied. An empty error means the message was already shown.
                    if (_gift.listGift != null)
                        _gift.listGift.Clear();
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        MsgBox.Show(error);
                        tbxInput.Focus();
                        tbxInput.SelectAll();
                        LogWriter.WriteLog("CheckScanTicketOnLine::" + error, false);
                    }
                    return;
                }
                return;
            }

            // In manual mode no lookup takes place; focus moves on so the cashier can type the
            // amount.
            if (!_spCon.SGiftParam.IsCertUse)
            {
                tbxMoney.Focus();
                tbxMoney.SelectAll();
                return;
            }
            // A redemption is already under way or finished for this form.
            if (ibBegin)
            {
                return;
            }

            ibBegin = true;
            _gift.giftcert_no = giftNo;
            _giftficate = null;
            //查询券面额
            t_rm_gift_certificate cert = _giftBll.GetCertificate(_gift.giftcert_no);
            // The lookup returns null both for an unknown number and for one outside its validity
            // dates, as the message says.
            if (cert == null)
            {
                MsgBox.Show(string.Format("礼券[{0}]不存在，或者不在有效日期范围内！", _gift.giftcert_no));
                tbxInput.Focus();
                tbxInput.SelectAll();
                ibBegin = false;
                return;
            }

            _giftficate = cert;
            // A certificate bound to a member can be used only when the sale's card is that
            // member's.
            if (!string.IsNullOrEmpty(cert.card_id) && cert.card_id != _gift.card_id)
            {
                if (string.IsNullOrEmpty(_gift.card_id))
                {
                    MsgBox.Show(string.Format("未录入会员，请先录入会员再使用此礼券[{0}]!", giftNo));
                }
                else
                {
                    MsgBox.Show(string.Format("礼券[{0}]指定会员可用,此单录入的会员与此礼券指定会员不一致!", giftNo));
                }
                tbxInput.Focus();
                tbxInput.SelectAll();
                ibBegin = false;
                return;
            }

            // The gift type is attached as TypeInfo, and btn_OK copies the item range only when
            // TypeInfo is set.
            t_rm_gift_type gt = _giftBll.GetGiftType(cert.gift_type);
            cert.TypeInfo = gt;

            if (gt != null)
            {
                // Maps the gift type onto the range codes used by payment entries: "0" stays "0";
                // "2" becomes "4" with gift_range as brand numbers; "3" becomes "2" with
                // gift_range as single-item types. "4" and any other value leave the range unset.
                switch (gt.type_flag)
                {
                    case "0":
                        _giftficate.itemselected = "0";
                        break;
                    case "2":
                        //指定单品
                        _giftficate.itemselected = "4";
                        _giftficate.itembrandnos = gt.gift_range;
                        break;
                    case "3":
                        //指定类别
                        _giftficate.itemselected = "2";
                        _giftficate.itemsingletypes = gt.gift_range;
                        break;
                    case "4":
                        break;
                    default:
                        break;
                }
            }

            // gt is null-checked here, as in the switch above.
            if (gt != null && gt.gift_type == "1")
            {
                // bsFlag "1" marks a discount certificate, where gift_money is a rate, and "0"
                // marks a cash voucher. The flag selects the prompt text, the amount formula in
                // UpdateGiftStatus, and whether btn_OK adds a listGift entry.
                _gift.bsFlag = "1";
            }
            else
            {
                _gift.bsFlag = "0";
            }
            // The record, now carrying giftcert_no and bsFlag, is sent for redemption; the reply
            // is a G_giftuse whose use_amt is the amount that may be used.
            string strUse = JsonConvert.SerializeObject(_gift);
            string sReuse = _gman.GiftCertUse(strUse);
            LogWriter.WriteLog("GiftCertUse::" + sReuse, false);
            G_giftuse gUse = new G_giftuse();
            gUse = JsonConvert.DeserializeObject<G_giftuse>(sReuse);
            if (gUse.result.ErrorCode != "1")
            {
                tbxInput.Focus();
                tbxInput.SelectAll();
                ibBegin = false;
                // On a self-service POS the message box is suppressed, but the failure is still
                // logged.
                if (!_spCon.SGiftParam.is_SelfPos)
                {
                    MsgBox.Show(string.Format("券号[{0}]，核销失败！失败原因：" + gUse.result.ErrorMessage, giftNo));
                }
                LogWriter.WriteLog(string.Format("券号[{0}]，核销失败！失败原因：" + gUse.result.ErrorMessage, giftNo), false);
                return;
            }
            string showStr = string.Empty;
            if (_gift.bsFlag == "1")
            {
                showStr = string.Format("当前使用礼券折扣券[{0}]，折扣[{1}]，是否确认使用？", cert.giftcert_no, SISString.TryStr(cert.gift_money));
            }
            else
            {
                // The face value is capped at the usable amount. Example: a 50.00 voucher with
                // use_amt 30.00 is shown and paid as 30.00.
                if (cert.gift_money > gUse.use_amt)
                {
                    cert.gift_money = gUse.use_amt;
                }

                showStr = string.Format("当前使用礼券代金券[{0}]，支付金额[{1}]，是否确认使用？", cert.giftcert_no, SISString.TryStr(cert.gift_money));
                //核销返回可用金额gUse.use_amt，券面额大于该金额时按实际可用金额显示
                tbxInput.Text = cert.giftcert_no;
                tbxMoney.Text = SISString.TryStr(cert.gift_money);
            }

            DialogResult dr = MsgBox.ShowYesNo(showStr);
            // On No the number box takes focus again and ibBegin is cleared; no status update or
            // close follows.
            if (dr == DialogResult.No)
            {
                tbxInput.Focus();
                tbxInput.SelectAll();
                ibBegin = false;
                gUse.use_amt = 0.00m;
                gUse.giftcert_no = "";

                gUse.needPayAmt = _tempGift.needPayAmt;
                gUse.listSaleFlow = _tempGift.listSaleFlow;
                return;
            }

            // A single-entry list; UpdateGiftStatus reads its first gift_money as the discount
            // rate when bsFlag is "1".
            List<t_rm_gift_certificate> list = new List<t_rm_gift_certificate>();
            t_rm_gift_certificate tmpCert = new t_rm_gift_certificate();
            tmpCert.giftcert_no = cert.giftcert_no;
            tmpCert.gift_money = cert.gift_money;
            list.Add(tmpCert);
            gUse.lstTmpCertificate = list;

            // On success UpdateGiftStatus has already set gift to gUse, so btn_OK builds listGift
            // on the redemption result and not on the original record.
            if (UpdateGiftStatus(gUse))
            {
                btn_OK();
            }
        }

        private void btnScanCode_Click(object sender, EventArgs e)
        {
        }

        #region 线上扫优惠券
        /// <summary>
        /// 扫描线上优惠券
        /// </summary>
        int CheckScanTicketOnLine(string ticketNo, ref string error)
        {
            
            // One-coupon rule: with Sale_Use_OneCoupons on, a sale that already has an SHP payment
            // or any listGift entry cannot take another coupon.
            if ((_gift.listPay != null && _gift.listPay.Exists(a => a.pay_way == "SHP")) || (_gift.listGift!=null && _gift.listGift.Count >= 1))
            {
                if (_spCon.SGiftParam.Sale_Use_OneCoupons)
                {
                    error = "一单只能使用一张优惠券,请使用其他付款方式!";
                    return 1;
                }
            }
            // A sale line flagged "py" also counts as a coupon already used under the same rule.
            if(_gift.listSaleFlow!=null)
            {
                if(_gift.listSaleFlow.Exists(a=>a.spec_flag=="py") && _spCon.SGiftParam.Sale_Use_OneCoupons)
                {
                    error = "一单只能使用一张优惠券,请使用其他付款方式.";
                    return 1;
                }
            }
            // The number is checked as an online coupon. Code 1 from RunOKSHP means it is not one,
            // so 2 sends the caller on to the local certificate path.
            FrmScanCode code = new FrmScanCode("");
            code.OptState = "SHP";
            var rep = code.RunOKSHP(ticketNo, "");
            if (rep.Code == 1)
            {
                return 2; //使用传统优惠券流程
            }

            else if (rep.Code == 0 && rep.Data.Count > 1)
            {
                //上优惠券
                _gift.UsedGiftListTemp = _gift.UsedGiftList;
                // One code can yield several coupons; these are handed to the list form, with the
                // current UsedGiftList kept in UsedGiftListTemp first. If the list form returns
                // OK, this form also closes with OK; either way 0 stops the caller.
                _gift.IsChangeToPayListForm = true;
                var dvr = new TempGiftData { Code = 1, Data = rep.Data };
                var NePay = new FrmGiftCerfPayList(_gift, dvr);
                var result = NePay.ShowDialog();
                NePay.Dispose();
                if (result == DialogResult.OK)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                return 0; //跳过此次优惠券流程，去下一个付款流程
            }
            // A single coupon was resolved and CodeNo holds the scanned code; when CodeNo is empty
            // the method falls through to return 0 and nothing else happens.
            if (!string.IsNullOrEmpty(code.CodeNo))
            {
                
                // Copied into the field so CheckOnlineGiftType can read the restrictions.
                dvr = code.dvr;
                decimal totalAmt = 0.00m;
                // Fixed-width year-month-day strings compare in the same order as the days they
                // name, so the time of day is ignored and both the start day and the end day count
                // as valid.
                if (string.Compare(DateTime.Now.ToString("yyyy-MM-dd"), dvr.starttime.ToString("yyyy-MM-dd")) < 0 ||
                    string.Compare(DateTime.Now.ToString("yyyy-MM-dd"), dvr.endtime.ToString("yyyy-MM-dd")) > 0)
                {
                    error = string.Format("购物券[{0}]不在有效日期范围内!", dvr.voucherid);
                    tbxInput.Focus();
                    return 1;
                }
                // CheckOnlineGiftType shows its own message and leaves error empty, so the caller
                // adds nothing.
                if (!CheckOnlineGiftType(ref totalAmt))
                {
                    tbxInput.Focus();
                    return 1;
                }

                // Spending threshold against the eligible total from CheckOnlineGiftType. Example:
                // a fullmoney of 100 and qualifying lines worth 80 are rejected, and the message
                // names the item, category or brand limit when one is set.
                if (Math.Abs(code.dvr.fullmoney) > Math.Abs(totalAmt))
                {
                    string limitMsg = string.Format("消费满{0:N2}才可使用该券！", code.dvr.fullmoney);

                    if (!string.IsNullOrEmpty(dvr.itemsingletypes))
                    {
                        limitMsg += string.Format("\r\n\r\n礼券限制购买单品[{0}]", dvr.itemsingletypes);
                    }
                    else if (!string.IsNullOrEmpty(dvr.itemtypes))
                    {
                        limitMsg += string.Format("\r\n\r\n礼券限制购买类别[{0}]", dvr.itemtypes);
                    }
                    else if (!string.IsNullOrEmpty(dvr.itembrandnos))
                    {
                        limitMsg += string.Format("\r\n\r\n礼券限制购买品牌[{0}]", dvr.itembrandnos);
                    }

                    MsgBox.Show(limitMsg);
                    return 1;
                }

                // A coupon that does not allow offline promotions is refused when any sale line is
                // on promotion.
                if (dvr != null && dvr.allow_offline_promotion==false)
                {
                    bool existsPromote = _giftBll.CheckIsExistsPromote(_gift.listSaleFlow);
                    if (existsPromote)
                    {
                        error=string.Format("线下存在促销，不能使用这个券:[{0}]", dvr.voucherid);
                        LogWriter.WriteLog(error, false);
                        return 1;
                    }
                }

                // Receives the coupon entry when recalculation reports the coupon as not
                // applicable.
                List<G_giftInfo> tmpList = null;
                G_giftInfo couponGift = new G_giftInfo();
                couponGift.giftcert_no = dvr.coupon_code;
                couponGift.itemselected = dvr.itemselected;
                couponGift.itembrandnos = dvr.itembrandnos;
                couponGift.giftcert_amt = dvr.discountmoney;
                couponGift.itemsingletypes = dvr.itemsingletypes;
                couponGift.itemtypes = dvr.itemtypes;
                // listGift is reduced to this one coupon before recalculation.
                if (_gift.listGift == null)
                {
                    _gift.listGift = new List<G_giftInfo>();
                }
                _gift.listGift.Clear();
                _gift.listGift.Add(couponGift);

                var result = new BaseResponse<decimal>();
                // Each limit option is run against a copy of listGift. The loop stops at the first
                // failure or Code 1, so result holds that outcome, or otherwise the last one.
                foreach (var option in GPubClass.ListLimitGift)
                {
                    result = GPubClass.ReCalcAmt<decimal>(new GiftOption
                    {
                        giftUse = _gift,
                        listSelected = SISString.CopyType(_gift.listGift),
                        needPayAmt = _gift.needPayAmt,
                        option = option
                    });
                    if (!(result.Success && result.Code != 1))
                    {
                        break;
                    }
                }

                // Failure rejects with the returned message. Code 1 keeps the coupon in tmpList
                // and empties listGift, and the coupon still goes on to be redeemed.
                if (!result.Success)
                {
                    error = result.Msg;
                    LogWriter.WriteLog(error, false);
                    return 1;
                }
                else if (result.Code == 1)
                {
                    //优惠券不适用，保存到临时变量
                    tmpList = SISString.CopyType(_gift.listGift);
                    _gift.listGift.Clear();
                }

                // The voucher id is shown, the scanned code is kept in Tag, and the box is made
                // read-only so the coupon cannot be edited.
                tbxInput.Text = dvr.voucherid;
                tbxInput.Tag = code.CodeNo;
                tbxInput.ReadOnly = true;
                tbxMoney.Text = dvr.discountmoney.ToString("0.00");
                LogWriter.WriteLog(string.Format("二维码扫描结果：券号[{0}],二维码随机数[{1}],券金额[{2}]", dvr.voucherid, code.CodeNo, dvr.discountmoney.ToString("0.00")), false);

                _gift.giftcert_no = dvr.voucherid;
                _gift.use_amt = dvr.discountmoney;

                string msg = string.Empty;
                //开始更新优惠券状态
                bool redeemPending = true;
                LogWriter.WriteLog("开始修改线上券状态！", false);
                List<Results2> UsePayListdata = new List<Results2>();
                // Redemption is retried until UseCoupon succeeds or the cashier answers No. On No
                // the form closes without setting DialogResult to OK, and 1 is returned with error
                // empty because the message has already been shown.
                while (redeemPending)
                {
                        PubConsole.Gift.FrmScanCode frm = new FrmScanCode("");
                        LogWriter.WriteLog("2线上优惠券状态修改开始 单号：" + flowNo, false);
                        usecoupondata data0 = new usecoupondata();
                        data0.data = new usecoupon
                        {
                            branchno = _spCon.SGiftParam.BranchNo,
                            useorderno = flowNo,
                            coupon = new List<coupon>(),
                            cardid =_gift.card_id
                        };
                        data0.data.coupon.Add(new coupon
                        {
                            platform = dvr.platform,
                            amount = dvr.discountmoney,
                            coupon_code = dvr.coupon_code
                        });
                        douyin dydata = null;
                    bool bllCan = frm.UseCoupon(data0, ref msg,ref UsePayListdata, ref dydata);
                        
                        if (!bllCan)
                        {
                            LogWriter.WriteLog(msg, false);
                            if (MsgBox.ShowYesNo(msg + "是否重试？") == System.Windows.Forms.DialogResult.No)
                            {
                                MsgBox.Show(msg);
                                Close();
                                return 1;
                            }
                        }
                        else
                        {
                            redeemPending = false;
                            LogWriter.WriteLog("线上优惠券状态修改完成", false);
                        }

                }
                if (!redeemPending)
                {
                    // A redeemed online coupon is recorded as "=" plus its coupon code, and its
                    // shop id is appended to giftmemo.
                    _gift.giftcert_no = "=" + dvr.coupon_code.ToString();
                    _gift.giftmemo = "||shopid:" + dvr.shopid;
                    LogWriter.WriteLog("返回的券号[" + _gift.giftcert_no + "]", false);
                }
                LogWriter.WriteLog("结束修改线上券状态!", false);
                if (_gift.listGift == null)
                {
                    _gift.listGift = new List<G_giftInfo>();
                }
                else
                {
                    _gift.listGift.Clear();
                }
                // Only non-discount payments get a listGift entry. coupon_id comes from the first
                // record UseCoupon returned.
                if (_gift.bsFlag != "1")
                {
                    G_giftInfo paygift = new G_giftInfo();
                    paygift.giftcert_no = _gift.giftcert_no;
                    paygift.giftcert_amt = _gift.use_amt;
                    paygift.platform = dvr.platform;
                    paygift.coupon_id = UsePayListdata.FirstOrDefault().id.ToString();
                    paygift.itemselected = dvr.itemselected;
                    paygift.itembrandnos = dvr.itembrandnos;
                    paygift.itemsingletypes = dvr.itemsingletypes;
                    paygift.itemtypes = dvr.itemtypes;
                    // For a coupon carrying douyin data, the entry number becomes "=" plus the
                    // coupon's Id and the code goes to giftcert_id; _gift.giftcert_no follows the
                    // entry.
                    if (dvr.douyin != null)
                    {
                        paygift.giftcert_id = dvr.douyin.code;
                        paygift.giftcert_no = "=" + dvr.Id;

                        _gift.giftcert_no = paygift.giftcert_no;
                    }
                 
                    // tmpList entries hold the bare coupon code, so prefixing "=" matches an entry
                    // numbered from coupon_code; a match supplies the amount, and otherwise the
                    // scanned amount stays.
                    if (tmpList != null)
                    {
                        var cy = tmpList.Find(t => "=" + t.giftcert_no == paygift.giftcert_no);
                        paygift.giftcert_amt = cy != null ? cy.giftcert_amt : paygift.giftcert_amt;
                        tbxMoney.Text = paygift.giftcert_amt.ToString("0.00");
                        _gift.use_amt = paygift.giftcert_amt;
                    }
                    
                    _gift.listGift.Add(paygift);
                }
                // The online path closes the form with OK itself and returns 0 so the caller
                // stops.
                DialogResult = DialogResult.OK;
                Close();
                return 0;

            }
            return 0;
            
        }

        /// <summary>
        /// 检查使用范围
        /// </summary>
        /// <param name="totalAmt">有效金额</param>
        bool CheckOnlineGiftType(ref decimal totalAmt)
        {
            //检查指定门店
            if (!string.IsNullOrEmpty(dvr.branchtypes))
            {
                // The store list is comma-separated; the coupon is accepted when it contains
                // either the branch number or the stock number.
                var lstSelected = dvr.branchtypes.Split(',').ToList();
                if (!lstSelected.Contains(_spCon.SGiftParam.BranchNo) && !lstSelected.Contains(_spCon.SGiftParam.StockNo))
                {
                    MsgBox.Show(string.Format("当前销售商品不在礼券限定使用门店内，无法使用该券！\r\n\r\n限定门店：{0}", dvr.branchtypes));
                    return false;
                }
            }

            // Range codes: "2" counts the listed items, "1" the listed category prefixes, "5"
            // everything outside those prefixes, "3" everything except the listed items, "4" the
            // listed brand prefixes. Only lines with a positive sale_money are added to totalAmt,
            // and a total of zero rejects the coupon.
            if (dvr.itemselected == "2" && !string.IsNullOrEmpty(dvr.itemsingletypes))
            {
                var lstSelected = new List<string>(dvr.itemsingletypes.Split(','));
                foreach (var item in _gift.listSaleFlow)
                {
                    if (item.sale_money > 0 && lstSelected.Exists(item_no => item.item_no == item_no))
                    {
                        totalAmt += item.sale_money;
                    }
                }

                if (totalAmt == 0.00m)
                {
                    MsgBox.Show(string.Format("当前销售商品不在礼券限定单品内，无法使用该券！\r\n\r\n限定单品：{0}", dvr.itemsingletypes));
                    return false;
                }
            }
            else if (dvr.itemselected == "1" && !string.IsNullOrEmpty(dvr.itemtypes))
            {
                // Example: with category "01", lines of class "0102" worth 30 and "0201" worth 20
                // give 30 here; code "5" would give 20.
                var lstSelected = new List<string>(dvr.itemtypes.Split(','));
                foreach (var item in _gift.listSaleFlow)
                {
                    if (item.sale_money > 0 && lstSelected.Exists(item_clsno => item.item_clsno.StartsWith(item_clsno)))
                    {
                        totalAmt += item.sale_money;
                    }
                }

                if (totalAmt == 0.00m)
                {
                    MsgBox.Show(string.Format("当前销售商品不在礼券限定类别内，无法使用该券！\r\n\r\n限定类别：{0}", dvr.itemtypes));
                    return false;
                }
            }
            else if (dvr.itemselected == "5" && !string.IsNullOrEmpty(dvr.itemtypes))
            {
                var lstSelected = new List<string>(dvr.itemtypes.Split(','));
                foreach (var item in _gift.listSaleFlow)
                {
                    if (item.sale_money > 0 && !lstSelected.Any(item_clsno => item.item_clsno.StartsWith(item_clsno)))
                    {
                        totalAmt += item.sale_money;
                    }
                }

                if (totalAmt == 0.00m)
                {
                    MsgBox.Show(string.Format("当前销售商品不在礼券限定类别内，无法使用该券！\r\n\r\n限定类别：{0}", dvr.itemtypes));
                    return false;
                }
            }
            else if (dvr.itemselected == "3" && !string.IsNullOrEmpty(dvr.itemsingletypes))
            {
                var lstSelected = new List<string>(dvr.itemsingletypes.Split(','));
                foreach (var item in _gift.listSaleFlow)
                {
                    if (item.sale_money > 0 && !lstSelected.Exists(item_no => item.item_no == item_no))
                    {
                        totalAmt += item.sale_money;
                    }
                }

                if (totalAmt == 0.00m)
                {
                    MsgBox.Show(string.Format("当前销售商品在礼券限定不参与单品内，无法使用该券！\r\n\r\n限定不参与单品：{0}", dvr.itemsingletypes));
                    return false;
                }
            }
            else if (dvr.itemselected == "4" && !string.IsNullOrEmpty(dvr.itembrandnos))
            {
                // A trailing comma is dropped because Split would otherwise yield an empty brand,
                // and StartsWith("") matches every line.
                if (dvr.itembrandnos.Substring(dvr.itembrandnos.Length - 1) == ",")
                {
                    dvr.itembrandnos = dvr.itembrandnos.Substring(0, dvr.itembrandnos.Length - 1);
                }

                var lstSelected = new List<string>(dvr.itembrandnos.Split(','));
                foreach (var item in _gift.listSaleFlow)
                {
                    if (item.sale_money > 0 && lstSelected.Exists(item_brand => item.item_brand.StartsWith(item_brand)))
                    {
                        totalAmt += item.sale_money;
                    }
                }

                if (totalAmt == 0.00m)
                {
                    MsgBox.Show(string.Format("当前销售商品不在礼券限定品牌内，无法使用该券！\r\n\r\n限定品牌：{0}", dvr.itembrandnos));
                    return false;
                }
            }
            else
            {
                // With no range, every line is summed, including those at zero or below.
                foreach (var item in _gift.listSaleFlow)
                {
                    totalAmt += item.sale_money;
                }
            }
            return true;
        }
        #endregion

        bool UpdateGiftStatus(G_giftuse retGift)
        {
            // Builds the status update for the redeemed certificate; OptType "0" and the memo go
            // out unchanged with every call.
            GiftUseJson giftInfo = new GiftUseJson();
            giftInfo.OptType = "0";
            giftInfo.GiftCertNo = retGift.giftcert_no;
            giftInfo.FlowNo = flowNo; 
            // The redemption result's operator is used when present, else the logged-in operator.
            giftInfo.PayOper = retGift.oper_id != null ? retGift.oper_id : _spCon.SGiftParam.OperId;
            giftInfo.PayBranch = _spCon.SGiftParam.BranchNo;
            giftInfo.CardNo = retGift.card_id;
            giftInfo.Memo = "核销券更新券状态";
            giftInfo.needPayAmt = retGift.needPayAmt;
            List<G_giftInfo> listGift = new List<G_giftInfo>();
            G_giftInfo gf = new G_giftInfo();
            // A voucher reports its use_amt. A discount reports the share taken off: needPayAmt
            // 100 with rate 0.9 gives 100 × (1 - 0.9) = 10.
            if (retGift.bsFlag == "0")
            {
                gf.giftcert_amt = retGift.use_amt;
            }
            else
            {
                gf.giftcert_amt = retGift.needPayAmt * (1 - retGift.lstTmpCertificate[0].gift_money.Value);
            }
            gf.giftcert_no = retGift.giftcert_no;
            listGift.Add(gf);
            giftInfo.listGift = listGift;
            ResultClass result = new ResultClass();
            string str = JsonConvert.SerializeObject(giftInfo);
            // ErrorCode "1" in the reply means the update succeeded.
            string giftUpdtRet = _gman.UpdateGiftCertState(str);
            result = JsonConvert.DeserializeObject<ResultClass>(giftUpdtRet);
            if (result.ErrorCode != "1")
            {
                tbxInput.Focus();
                tbxInput.SelectAll();
                ibBegin = false;

                // The failure log holds the reason returned by this update.
                if (!_spCon.SGiftParam.is_SelfPos)
                {
                    MsgBox.Show(string.Format("券号[{0}]，更新状态失败！失败原因：" + result.ErrorMessage, retGift.giftcert_no));
                }
                LogWriter.WriteLog(string.Format("券号[{0}]，更新状态失败！失败原因：" + result.ErrorMessage, retGift.giftcert_no), false);
                return false;
            }
            // On success the form closes with OK and the caller sees the redemption result through
            // gift.
            DialogResult = DialogResult.OK;
            this.gift = retGift;
            this.Close();
            return true;
        }

        private void tbxMoney_Leave(object sender, EventArgs e)
        {
            // Validates the typed face value: empty or above 99999 keeps focus in the box with a
            // message; otherwise the text is rewritten as the value TryDec parses.
            string str = tbxMoney.Text.Trim();
            if (string.IsNullOrEmpty(str))
            {
                tbxMoney.Focus();
                tbxMoney.SelectAll();
                MsgBox.Show("请输入正确的面额！");
                return;
            }
            else if (SISString.TryDec(str) > 99999)
            {
                tbxMoney.Focus();
                tbxMoney.SelectAll();
                MsgBox.Show("请检查面额输入是否正确，面额输入值超过[99999]！");
                return;
            }
            tbxMoney.Text = SISString.TryDec(str).ToString();
        }
        /// <summary>
        /// 确定按钮触发：录入券面额
        /// </summary>
        /// <returns></returns>
        private bool btn_OK()
        {
            // Both boxes must hold text before the payment is written.
            if (string.IsNullOrEmpty(tbxInput.Text))
            {
                tbxInput.Focus();
                tbxInput.SelectAll();
                MsgBox.Show("券号错误，请重新录入");
                return false;
            }
            if (string.IsNullOrEmpty(tbxMoney.Text))
            {
                tbxMoney.Focus();
                tbxMoney.SelectAll();
                MsgBox.Show("面额错误，请重新录入");
                return false;
            }

            // update_flag "1" is set on every completed payment; listGift is then rebuilt from
            // scratch.
            _gift.giftcert_no = tbxInput.Text.Trim();
            _gift.use_amt = SISString.TryDec(tbxMoney.Text.Trim());
            _gift.update_flag = "1";
            if (_gift.listGift == null)
            {
                _gift.listGift = new List<G_giftInfo>();
            }
            else
            {
                _gift.listGift.Clear();
            }
            // A voucher gets one entry with the typed or confirmed amount, plus the item range
            // when a typed certificate was found. A discount gets no entry and its use_amt is
            // zeroed.
            if (_gift.bsFlag != "1")
            {
                G_giftInfo paygift = new G_giftInfo();
                paygift.giftcert_no = _gift.giftcert_no;
                paygift.giftcert_amt = _gift.use_amt;

                if (_giftficate!=null && _giftficate.TypeInfo != null)
                {
                    paygift.itembrandnos = _giftficate.itembrandnos;
                    paygift.itemselected = _giftficate.itemselected;
                    paygift.itemsingletypes = _giftficate.itemsingletypes;
                    paygift.itemtypes = _giftficate.itemtypes;
                }
                _gift.listGift.Add(paygift);
            }
            else
            {
                _gift.use_amt = 0.00m;
            }
            DialogResult = DialogResult.OK;
            this.Close();
            return true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        #region 自定义键盘
        // 自定义键盘
        void UcKeyBoard1_ClickBackEvent(string value)
        {
            // Passes the key value to KeyBoardHelper together with the focused box; ESC closes the
            // form and Enter runs FuncEnter. Errors are logged and shown rather than thrown.
            try
            {
                TextBox tbx = FindFocusCtrl();
                KeyBoardHelper.SetTextValue(new ActionSet
                {
                    Form = this,
                    Text = value,
                    TxtInput = tbx,
                    KeyESC = KeyEsc,
                    KeyEnter = FuncEnter
               });
            }
            catch (Exception exception)
            {
                LogWriter.WriteErrLog(exception);
                MsgBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Only direct children of plMain are searched; null means no text box there has focus.
        /// </summary>
        private TextBox FindFocusCtrl()
        {
            foreach (var item in plMain.Controls)
            {
                var txt = item as TextBox;
                if (txt != null && txt.Focused)
                    return txt;
            }
            return null;
        }
        void KeyEsc(object sender, KeyEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 换肤

        /// <summary>
        /// 应用自定义皮肤函数
        /// </summary>
        public override void ResetTheme()
        {
            // The title colour is reused for the keypad's OK key and the scan button.
            IThemeFrmLock classTtheme = this.ThisTheme as IThemeFrmLock;
            this.BackColor = classTtheme.BaseFormBackgroundColor;
            plTitle.BackColor = classTtheme.BaseFormTitleColor;

            nKey.OkBtnBaseColor = classTtheme.BaseFormTitleColor;

            //按钮设置按钮颜色
            btnScanCode.BaseColor = classTtheme.BaseFormTitleColor;
            btnScanCode.BeginColor = classTtheme.BaseFormTitleColor;
        }
        /// <summary>
        /// 获取默认皮肤函数
        /// </summary>
        public override void SetThemeInit()
        {
            // The theme is chosen from the product id and colour in the gift parameters.
            Theme.CurrentTheme = GPubClass.GetTheme(this._spCon.SGiftParam.ProductId, this._spCon.SGiftParam.ThemeColor);
        }
        #endregion
    }

}
