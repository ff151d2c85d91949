// The service's own protocol with head office: the rows each download kind carries (class name =
// DownloadType name; properties = the local table's columns used), and the day-end rows uploaded.
using System;
using System.Collections.Generic;

namespace EVMETOR.SH.Trans.Contracts.DTO.Trans
{
    public class Branch
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string property { get; set; }
        public string branch_man { get; set; }
        public string branch_tel { get; set; }
        public string branch_add { get; set; }
        public string trade_type { get; set; }
        public string display_flag { get; set; }
    }

    public class DualSetting
    {
        public int id { get; set; }
        public string var_id { get; set; }
        public string var_value { get; set; }
        public string file_path { get; set; }
        public string memo { get; set; }
    }

    public class IntegralRuleCollection
    {
        public string vip_item_cls { get; set; }
        public decimal vip_amt { get; set; }
        public decimal? vip_num { get; set; }
        public string other1 { get; set; }
        public decimal? num1 { get; set; }
        public string branch_no { get; set; }
        public string levelNo { get; set; }
        public string memo { get; set; }
    }

    public class VipSetParameter
    {
        public string vip_item_cls { get; set; }
        public decimal vip_amt { get; set; }
        public decimal? vip_num { get; set; }
        public string other1 { get; set; }
        public decimal? num1 { get; set; }
        public string branch_no { get; set; }
        public string levelNo { get; set; }
        public string memo { get; set; }
    }

    public class ItemPrice
    {
        public string item_no { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price1 { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? trans_price { get; set; }
        public decimal? base_price { get; set; }
        public string supcust_no { get; set; }
        public string sale_way { get; set; }
    }

    public class PlusItemData
    {
        public string item_no { get; set; }
        public decimal? plus_price { get; set; }
        public string branch_no { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
    }

    public class PlusVip
    {
        public string card_id { get; set; }
        public string plus_type { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string status { get; set; }
    }

    public class SysParameter
    {
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string vch_file { get; set; }
    }

    public class VipSysParameter
    {
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string branch_no { get; set; }
        public string levelNo { get; set; }
    }

    public class VipDeductDetail
    {
        public string plan_no { get; set; }
        public string item_no { get; set; }
        public string level_no { get; set; }
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_rate1 { get; set; }
        public decimal? deduct_amt { get; set; }
    }

    public class VipRebatePlanDetail
    {
        public string plan_no { get; set; }
        public string item_no { get; set; }
        public decimal? rebate_rate { get; set; }
        public decimal? rebate_amt { get; set; }
    }

    public class VipRebatePlanBranch
    {
        public string plan_no { get; set; }
        public string branch_no { get; set; }
    }

    public class WddRepairPayway
    {
        public string orderno { get; set; }
        public string payway { get; set; }
    }

    public class WXOrderShareCard
    {
        public string sheet_no { get; set; }
        public string share_cardid { get; set; }
        public string item_no { get; set; }
        public string card_no { get; set; }
        public decimal? share_amt { get; set; }
    }

    public class PosSale
    {
        public string pos_no { get; set; }
        public string flow_no { get; set; }
        public int flow_id { get; set; }
        public string item_no { get; set; }
        public decimal sale_price { get; set; }
        public decimal sale_qnty { get; set; }
        public decimal sale_money { get; set; }
        public string sell_way { get; set; }
        public DateTime? oper_date { get; set; }
        public string item_no_Fresh { get; set; }
        public decimal? source_price { get; set; }
        public decimal? in_price { get; set; }
        public decimal? pref_amt { get; set; }
        public string sale_man { get; set; }
        public string counter_no { get; set; }
        public string chr_stan { get; set; }
        public string kz_flag { get; set; }
        public string spec_flag { get; set; }
        public string spec_sheet_no { get; set; }
        public string pr_spec_sheet_no { get; set; }
        public decimal? pr_spec_pref_amt { get; set; }
        public string ot_spec_sheet_no { get; set; }
        public decimal? ot_spec_pref_amt { get; set; }
        public DateTime? update_date { get; set; }
    }

    public class PosPay
    {
        public string pos_no { get; set; }
        public string flow_no { get; set; }
        public int flow_id { get; set; }
        public string pay_way { get; set; }
        public decimal pay_amount { get; set; }
        public decimal sale_amount { get; set; }
        public string sell_way { get; set; }
        public string card_no { get; set; }
        public string memo { get; set; }
    }

    public class PlusVipMaster
    {
        public string card_id { get; set; }
        public List<PlusVip> lstPlusVip { get; set; }
    }

    public class PosFlow
    {
        public string pos_no { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string vip_no { get; set; }
        public string remote_flag { get; set; }
        public string shift_no { get; set; }
        public string com_flag { get; set; }
        public string posid { get; set; }
        public DateTime? uptime { get; set; }
        public string voucher_no { get; set; }
        public string flowno_rand { get; set; }
        public string paysum_flag { get; set; }
        public string exchange_flag { get; set; }
        public string kz_no { get; set; }
        public string scs_flag { get; set; }
        public string points_flag { get; set; }
        public List<PosSale> PosSales { get; set; }
        public List<PosPay> PosPays { get; set; }
    }

    public class VipDeductPlan
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string status { get; set; }
        public List<VipDeductDetail> Details { get; set; }
    }

    public class VipRebatePlan
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string status { get; set; }
        public List<VipRebatePlanDetail> Details { get; set; }
        public List<VipRebatePlanBranch> Branches { get; set; }
    }

    public class ItemData : BatchIncrementData
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string unit_no { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        public string status { get; set; }
    }

    public class StockPriceData : BatchIncrementData
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
    }

    public class Daysum : IncrementUploadData
    {
        public decimal FLOW_NO { get; set; }
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public const string TABLE_NAME = "t_rm_daysum";
    }

    public class CasherDaysum : IncrementUploadData
    {
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string casher_no { get; set; }
        public string pay_way { get; set; }
        public const string TABLE_NAME = "t_rm_casher_daysum";
    }

    public class SalemanDaysum : IncrementUploadData
    {
        public string branch_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string sale_man { get; set; }
        public const string TABLE_NAME = "t_rm_saleman_daysum";
    }
}
