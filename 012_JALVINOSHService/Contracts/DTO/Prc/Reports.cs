// The service's own protocol: report rows; the properties are the columns each report service's SQL selects.
using System;

namespace EVMETOR.SH.Trans.Contracts.DTO.Prc
{
    public class HotItemSaleQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string rela_item_times { get; set; }
        public string item_clsname { get; set; }
        public string rela_item_name { get; set; }
        public string rela_item_clsname { get; set; }
        public decimal? rela_sale_price { get; set; }
        public string item_brandname { get; set; }
        public string rela_item_brandname { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public decimal? sale_price { get; set; }
        public string rela_item_no { get; set; }
        public string item_times { get; set; }
        public string tog_times { get; set; }
        public string sim { get; set; }
        public string vip_no { get; set; }
    }

    public class RptGiftUseStatisticsDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string sell_way { get; set; }
        public string pay_way { get; set; }
        public decimal? pay_amount { get; set; }
        public DateTime? oper_date { get; set; }
        public string card_no { get; set; }
        public int? lq_qty { get; set; }
    }

    public class RptOLDMPromQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string unit_no { get; set; }
        public string brand_name { get; set; }
        public string supcust_no { get; set; }
        public decimal? exp_sale_qty { get; set; }
        public decimal? exp_sale_money { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string plan_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string item_clsname { get; set; }
        public decimal? source_price { get; set; }
        public string spec_id { get; set; }
        public string spec_name { get; set; }
    }

    public class RptOLPayWayPromQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public string ot_spec_sheet_no { get; set; }
        public string pos_no { get; set; }
        public string cashier_name { get; set; }
        public decimal? sheet_amt { get; set; }
        public DateTime? oper_date { get; set; }
        public string spec_sheet_no { get; set; }
        public decimal? spec_pref_amt { get; set; }
        public string spec_type { get; set; }
        public string oper_name { get; set; }
        public string prom_way { get; set; }
    }

    public class RptOLPromBrandSaleSummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string brand_name { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_brand { get; set; }
    }

    public class RptOLPromClsSaleSummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
    }

    public class RptOLPromItemSaleSummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public decimal? avg_price { get; set; }
        public string item_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
    }

    public class RptOLPromProSaleSummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string plan_no { get; set; }
        public string range_flag { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string plan_name { get; set; }
    }

    public class RptOLPromSaleFlowQueryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string spec_flag { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public string unit_no { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string sell_way { get; set; }
        public string range_flag { get; set; }
        public string confirm_man { get; set; }
        public string confirm_name { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_price { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string spec_id { get; set; }
        public string spec_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public string plan_no { get; set; }
        public string plan_name { get; set; }
    }

    public class RptOLPromTypeSaleSummaryDTO : EVMETOR.SH.Trans.Contracts.DTO.Rtm.BaseReportDTO
    {
        public string spec_flag { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? source_money { get; set; }
        public decimal? dec_money { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string spec_id { get; set; }
        public string spec_name { get; set; }
    }
}
