// The service's own protocol: report rows; the properties are the columns each report service's SQL selects.
using System;

namespace EVMETOR.SH.Trans.Contracts.DTO.Rtm
{
    public class RptBranchCashDailySummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string sale_cash_RMB { get; set; }
        public string sale_way { get; set; }
        public string sale_cash_HKD { get; set; }
        public string sale_cash_USD { get; set; }
        public string sale_bill_RMB { get; set; }
        public string sale_card_BANK { get; set; }
        public string sale_card_SAV { get; set; }
        public string sale_card_SHP { get; set; }
        public string sale_card_VIP { get; set; }
        public string give_cash_RMB { get; set; }
        public string sale_cash_WXZ { get; set; }
        public string sale_cash_WXF { get; set; }
        public string sale_cash_ZFB { get; set; }
        public string sale_cash_JFP { get; set; }
        public string sale_cash_SWX { get; set; }
        public string sale_cash_SZF { get; set; }
        public string sale_cash_SUP { get; set; }
        public string all_payway { get; set; }
        public string trade_cash_RMB { get; set; }
        public string trade_cash_other { get; set; }
        public string other_payway { get; set; }
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
    }

    public class RptSaleAnalyzeByHourClsDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string hour { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string id { get; set; }
        public int? count { get; set; }
        public int? flowno1 { get; set; }
        public int? flowno2 { get; set; }
        public decimal? qnty { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? promotion_sale_amt { get; set; }
    }

    public class RptSaleAnalyzeByHourDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string hour { get; set; }
        public decimal? sale_amt { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public int? count { get; set; }
    }

    public class RptBranchWxsfVipSaleDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        // the columns pr_wxsf_vip_sale_flow_new returns
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? sale_amt { get; set; }
    }

    public class RptCDKDailyShiftDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string cashier_name { get; set; }
        public decimal? payin_amount { get; set; }
        public string shift_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string casher_no { get; set; }
        public decimal? sale_amount { get; set; }
        public string pay_name { get; set; }
        public string pay_way { get; set; }
        public decimal? sale_amount_o { get; set; }
        public decimal? sale_amount_c { get; set; }
        public string cashier_id { get; set; }
        public decimal? sale_amount_y { get; set; }
        public decimal? sale_amount_no { get; set; }
    }

    public class RptCashierCheckDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string pay_name { get; set; }
        public string cashier_name { get; set; }
        public string sale_way { get; set; }
        public decimal? real_amt { get; set; }
        public string pay_flag { get; set; }
        public string c_100 { get; set; }
        public string c_50 { get; set; }
        public string c_10 { get; set; }
        public string branch_no { get; set; }
        public string casher_no { get; set; }
        public string pay_way { get; set; }
        public string coin_no { get; set; }
        public decimal? rate { get; set; }
        public decimal? amt_exchange { get; set; }
    }

    public class RptCashierDailyReportDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string cashier_name { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public string sale_cash_RMB { get; set; }
        public string sale_way { get; set; }
        public string sale_cash_HKD { get; set; }
        public string sale_cash_USD { get; set; }
        public string sale_bill_RMB { get; set; }
        public string sale_card_BANK { get; set; }
        public string sale_card_SAV { get; set; }
        public string sale_card_SHP { get; set; }
        public string sale_card_VIP { get; set; }
        public string give_cash_RMB { get; set; }
        public string trade_cash_RMB { get; set; }
        public string trade_cash_other { get; set; }
        public string sale_cash_WXZ { get; set; }
        public string sale_cash_WXF { get; set; }
        public string sale_cash_ZFB { get; set; }
        public string sale_cash_JFP { get; set; }
        public string sale_cash_SWX { get; set; }
        public string sale_cash_SZF { get; set; }
        public string sale_cash_SUP { get; set; }
        public string other_payway { get; set; }
        public decimal? chg_amt { get; set; }
        public decimal? lep_amt { get; set; }
        public string all_payway { get; set; }
        public string sale_LEV { get; set; }
        public string branch_no { get; set; }
        public string casher_no { get; set; }
    }

    public class RptCustomerConsumeBranchDayDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal count { get; set; }
        public decimal amt { get; set; }
        public string branch_no { get; set; }
        public decimal avg_amt { get; set; }
        public string branch_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string flow_no { get; set; }
        public decimal amt_per { get; set; }
        public decimal count_per { get; set; }
    }

    public class RptCustomerConsumeBranchDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal count { get; set; }
        public decimal amt { get; set; }
        public string branch_no { get; set; }
        public decimal avg_amt { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public decimal amt_per { get; set; }
        public decimal count_per { get; set; }
    }

    public class RptCustomerConsumeClassDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string cls_no { get; set; }
        public string flow_no { get; set; }
        public string cls_name { get; set; }
        public int? count { get; set; }
        public decimal? amt { get; set; }
        public decimal? avg_amt { get; set; }
    }

    public class RptDeliveryQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string flowno_rand { get; set; }
        public string branch_no { get; set; }
        public string cashier_name { get; set; }
        public string flow_no { get; set; }
        public string cust_name { get; set; }
        public string cust_man { get; set; }
        public string cust_addr { get; set; }
        public string cust_tel { get; set; }
        public string cust_other1 { get; set; }
        public string cust_other2 { get; set; }
        public string cust_other3 { get; set; }
        public decimal? take_change { get; set; }
        public string send_oper { get; set; }
        public decimal? sale_amt { get; set; }
        public string pay_flag { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
    }

    public class RptDepositQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string flowno_rand { get; set; }
        public string branch_no { get; set; }
        public string flow_no { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string oper_date { get; set; }
        public string cust_no { get; set; }
        public string cust_name { get; set; }
        public string cust_addr { get; set; }
        public string cust_tel { get; set; }
        public decimal? order_amt { get; set; }
        public string out_date { get; set; }
        public string memo { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
    }

    public class RptInvoiceQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string kpflow_no { get; set; }
        public string flow_no { get; set; }
        public DateTime? invoice_date { get; set; }
        public string oper_no { get; set; }
        public string branch_name { get; set; }
        public string oper_name { get; set; }
        public string qrcode_url { get; set; }
        public decimal? invoice_amt { get; set; }
        public string branch_no { get; set; }
    }

    public class RptMemberBrandSaleSummeryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string card_no { get; set; }
        public string item_brand { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_amount { get; set; }
    }

    public class RptMemberClsSaleSummeryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string cls_no { get; set; }
        public string cls_name { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? source_amt { get; set; }
    }

    public class RptOperatorCheckDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string sale_man { get; set; }
        public string sell_way { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? realsale_money { get; set; }
        public decimal? qty_percent { get; set; }
        public decimal? money_percent { get; set; }
        public string sale_name { get; set; }
    }

    public class RptPOSCheckDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal? diff_amt { get; set; }
        public string cashier_name { get; set; }
        public string flow_id { get; set; }
        public string branch_no { get; set; }
        public string pos_no { get; set; }
        public string cashier_id { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? start_time { get; set; }
        public DateTime? end_time { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? hand_amt { get; set; }
        public string com_flag { get; set; }
    }

    public class RptPayFlowTradeDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal? sale_amount_dst { get; set; }
        public string branch_name { get; set; }
        public string cashier_name { get; set; }
        public string sale_name { get; set; }
        public string pay_name { get; set; }
        public decimal? sheet_amount { get; set; }
        public string pay_way { get; set; }
        public string counter_name { get; set; }
        public string flow_no { get; set; }
        public string flowno_rand { get; set; }
        public decimal? sale_amount { get; set; }
        public string branch_no { get; set; }
        public string sell_way { get; set; }
        public string card_no { get; set; }
        public string vip_no { get; set; }
        public string coin_no { get; set; }
        public decimal? coin_rate { get; set; }
        public decimal? pay_amount { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string counter_no { get; set; }
        public decimal? pay_amount1 { get; set; }
        public decimal? pay_rmb1 { get; set; }
        public string oper_name { get; set; }
        public string pay_way_name { get; set; }
        public int? flow_id { get; set; }
        public decimal? pay_rmb { get; set; }
        public string sale_man { get; set; }
        public string memo { get; set; }
        public string voucher_no { get; set; }
        public string posid { get; set; }
        public DateTime? uptime { get; set; }
        public string scs_flag { get; set; }
        public string data_sources { get; set; }
    }

    public class RptPayFlowNotTradeDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string flowno_rand { get; set; }
        public decimal? sale_amount { get; set; }
        public string branch_no { get; set; }
        public string cashier_name { get; set; }
        public string pay_name { get; set; }
        public string pay_way { get; set; }
        public string sell_way { get; set; }
        public decimal? pay_amount { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string sale_type { get; set; }
        public string memo { get; set; }
    }

    public class RptVipCardPayflow1DTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_no { get; set; }
        public decimal? pay_amount { get; set; }
        public string card_no { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string cashier_name { get; set; }
    }

    public class RptVipCardPayflow2DTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal? source_money { get; set; }
        public string card_no { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? source_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public string oper_id { get; set; }
        public string item_clsname { get; set; }
        public string cashier_name { get; set; }
        public string main_supcust { get; set; }
        public string item_brand { get; set; }
        public string item_cls_name { get; set; }
        public string item_cls { get; set; }
    }

    public class RptVipPlusSaleDetailDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string card_no { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
    }

    public class RptVipPlusSaleItemDetailDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string item_brandname { get; set; }
        public string sale_man { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string item_name { get; set; }
        public string item_clsname { get; set; }
        public decimal? source_price { get; set; }
        public decimal? sale_price { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
    }

    public class RptVipPlusSaleItemSumDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string item_no { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
    }

    public class RptVipPlusSaleQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string card_no { get; set; }
        public decimal? day_notconsume { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_count { get; set; }
    }

    public class RptShopAssBrandSaleCommissionDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string sale_name { get; set; }
        public string sale_man { get; set; }
        public string code_name { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public decimal? dpfm_amt { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_num { get; set; }
    }

    public class RptShopAssClsSaleCommissionDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string sale_name { get; set; }
        public string sale_man { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public decimal? dpfm_amt { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_num { get; set; }
    }

    public class RptShopAssSaleCommissionDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public decimal? dpfm_amt { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_num { get; set; }
        public string branch_no { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
    }

    public class RptShopAssSaleCommissionDetailsDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? dpfm_money { get; set; }
        public decimal? sale_money { get; set; }
        public string branch_no { get; set; }
        public decimal? rate { get; set; }
        public decimal? ret_amt { get; set; }
        public string item_clsname { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public decimal? sale_price { get; set; }
        public string dpfm_type { get; set; }
        public string item_clsno { get; set; }
    }

    public class RptPosSaleQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string flowno_rand { get; set; }
        public string branch_no { get; set; }
        public string cashier_name { get; set; }
        public string sale_name { get; set; }
        public string counter_name { get; set; }
        public string code_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string oper_man { get; set; }
        public string sale_man { get; set; }
        public string resFlag { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public DateTime? oper_date { get; set; }
        public string flow_id { get; set; }
        public string item_name { get; set; }
        public decimal? source_price { get; set; }
        public string sell_way { get; set; }
        public string oper_id { get; set; }
        public string pay_card { get; set; }
        public string pay_name { get; set; }
        public string other1 { get; set; }
        public string item_supcust { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? pref_amt { get; set; }
        public decimal? pref { get; set; }
        public string oper_name { get; set; }
        public string counter_no { get; set; }
        public string spec_flag { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_size { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public string vip_no { get; set; }
        public string spec_name { get; set; }
        public string posid { get; set; }
        public DateTime? uptime { get; set; }
    }
}
