using System;
using System.Collections.Generic;
using System.Drawing;

namespace PubConsole.Gift
{
    /// <summary>
    /// 礼券使用 (与POS交换的JSON): 销售流水, 支付流水, 已选礼券与结果
    /// </summary>
    public class G_giftuse
    {
        public bool ClearGift { get; set; }
        public bool IsChangeToPayListForm { get; set; }
        public string IsConnectServer { get; set; }
        /// <summary>已用券号, "|"分隔</summary>
        public string UsedGiftList { get; set; }
        public string UsedGiftListTemp { get; set; }
        public bool VipSaleState { get; set; }
        /// <summary>1 销售, 0 退货</summary>
        public string bsFlag { get; set; }
        public string card_id { get; set; }
        public t_rm_gift_certificate certificate { get; set; }
        public string flowNo { get; set; }
        public string giftcert_no { get; set; }
        public string giftmemo { get; set; }
        public List<G_giftInfo> listGift { get; set; }
        public List<G_payflow> listPay { get; set; }
        public List<G_saleflow> listSaleFlow { get; set; }
        public List<t_rm_gift_certificate> lstTmpCertificate { get; set; }
        public decimal needPayAmt { get; set; }
        public string oper_id { get; set; }
        public Point point { get; set; }
        public ResultClass result { get; set; } = new ResultClass();
        public string update_flag { get; set; }
        public decimal use_amt { get; set; }
    }

    /// <summary>
    /// 礼券信息
    /// </summary>
    public class G_giftInfo
    {
        public string coupon_id { get; set; }
        public decimal giftcert_amt { get; set; }
        public string giftcert_id { get; set; }
        public string giftcert_no { get; set; }
        public string giftcert_uid { get; set; }
        public string itembrandnos { get; set; }
        public string itemselected { get; set; }
        public string itemsingletypes { get; set; }
        public string itemtypes { get; set; }
        public int platform { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 计算用礼券信息: RealAmt 为本次实际可用金额
    /// </summary>
    public class G_giftInfoCalc : G_giftInfo
    {
        public decimal RealAmt { get; set; }
    }

    /// <summary>
    /// 销售流水
    /// </summary>
    public class G_saleflow
    {
        public decimal giftAddMoney { get; set; }
        public string giftcert_no { get; set; }
        public bool is_sale_gift { get; set; }
        public string item_brand { get; set; }
        public string item_clsno { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public string plan_no { get; set; }
        public decimal pref_amt { get; set; }
        public decimal sale_money { get; set; }
        public decimal sale_price { get; set; }
        public decimal sale_qnty { get; set; }
        public string sell_way { get; set; }
        public decimal source_price { get; set; }
        public string spec_flag { get; set; }
        public string update_flag { get; set; }
        public decimal vip_price { get; set; }
        public string vmplan_no { get; set; }
    }

    /// <summary>
    /// 支付流水
    /// </summary>
    public class G_payflow
    {
        public string card_no { get; set; }
        public decimal payAmt { get; set; }
        public string pay_way { get; set; }
        public string itemselected { get; set; }
        public string itembrandnos { get; set; }
        public string itemsingletypes { get; set; }
        public string itemtypes { get; set; }
    }

    /// <summary>
    /// 礼券核销/退回
    /// </summary>
    public class GiftUseJson
    {
        public string CardNo { get; set; }
        /// <summary>新线上券 (CoupleType 1) 按 Coupon_Id 退回</summary>
        public List<GiftCoupleData> CoupleData { get; set; }
        /// <summary>0 旧线上券, 1 新线上券</summary>
        public int CoupleType { get; set; }
        public string FlowNo { get; set; }
        public string GiftCertNo { get; set; }
        public string Memo { get; set; }
        public string OptType { get; set; }
        public decimal PayAmt { get; set; }
        public string PayBranch { get; set; }
        public string PayOper { get; set; }
        public decimal giftcert_amt { get; set; }
        public List<G_giftInfo> listGift { get; set; }
        public decimal needPayAmt { get; set; }
    }

    /// <summary>
    /// 新线上券 (退回时用)
    /// </summary>
    public class GiftCoupleData
    {
        public string Coupon_Id { get; set; }
    }

    /// <summary>
    /// 礼券收款入参: G_giftuse 加上 POS 的支付选项
    /// </summary>
    public class G_giftPay : G_giftuse
    {
        public bool IsMobilePayAvailable { get; set; }
        public bool Project25 { get; set; }
    }

    /// <summary>
    /// 礼券增加
    /// </summary>
    public class G_CertAdd
    {
        public string giftcert_no { get; set; }
        public string gift_type { get; set; }
        public decimal gift_money { get; set; }
        public string oper_id { get; set; }
        public DateTime begin_date { get; set; }
        public DateTime end_date { get; set; }
        public string send_branch { get; set; }
        public string card_id { get; set; }
        public string vmplan_no { get; set; }
        public string sale_flow_no { get; set; }
        public string bag_no { get; set; }
        public string memo { get; set; }
        public string source_type { get; set; }
    }

    /// <summary>
    /// 会员礼券查询入参
    /// </summary>
    public class G_CerfList
    {
        public string IsConnectServer { get; set; }
        public string card_id { get; set; }
    }

    /// <summary>
    /// 会员礼券
    /// </summary>
    public class G_CertVipGift
    {
        public string giftcert_no { get; set; }
        public string gift_type { get; set; }
        public decimal gift_money { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
    }

    public class G_VipGiftList
    {
        public List<G_CertVipGift> data { get; set; } = new List<G_CertVipGift>();
    }

    /// <summary>
    /// 礼券 Init 入参
    /// </summary>
    public class InitGiftJson
    {
        public string ServerName { get; set; }
        public string Database { get; set; }
        public string LogId { get; set; }
        public string LogPass { get; set; }
        public string webApiUrl { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string OperId { get; set; }
        public string zbBranchNo { get; set; }
        public string BranchNo { get; set; }
        public string StockNo { get; set; }
        public string AppDir { get; set; } = "";
        public string ThemeColor { get; set; }
        public bool IsWdForWinXp { get; set; }
        public bool is_SelfPos { get; set; }
        public string Oper_GrantBranch { get; set; }
    }

    public class GiftSetJson
    {
        public string GrantString { get; set; }
    }

    public class GiftTypeJson
    {
        public string GrantString { get; set; }
        public string ItemStatusSQL { get; set; }
        public string yPos { get; set; }
    }

    public class GiftCertJson
    {
        public string GrantString { get; set; }
        public string yPos { get; set; }
    }

    public class GiftCertConvetClass
    {
        public string grantString { get; set; }
    }

    /// <summary>
    /// 发券后回显
    /// </summary>
    public class t_rm_gift_certificate_pl_temp
    {
        public string Giftcert_no { get; set; }
        public string TypeName { get; set; }
        public decimal Value { get; set; }
        public string begin_date { get; set; }
        public string end_date { get; set; }
    }
}
