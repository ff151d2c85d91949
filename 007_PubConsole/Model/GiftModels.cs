using System.Collections.Generic;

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
        public string VipSaleState { get; set; }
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
        public decimal point { get; set; }
        public ResultClass result { get; set; }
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
    }

    /// <summary>
    /// 计算用礼券信息: RealAmt 为本次实际可用金额
    /// </summary>
    public class G_giftInfoCalc : G_giftInfo
    {
        public decimal RealAmt { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 销售流水
    /// </summary>
    public class G_saleflow
    {
        public decimal giftAddMoney { get; set; }
        public string giftcert_no { get; set; }
        public string is_sale_gift { get; set; }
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
        public string CoupleData { get; set; }
        public string CoupleType { get; set; }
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
}
