// The service's own protocol: POS log rows (OperationLogService); the properties are the columns its SQL selects.
using System;

namespace EVMETOR.SH.Trans.Contracts.DTO.Sys
{
    /// <summary>收银日志 (t_rm_log)</summary>
    public class PosCashLogDTO
    {
        public string cashier_id { get; set; }
        public string cashier_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string shift_no { get; set; }
        public string cash_no { get; set; }
        public string flow_no { get; set; }
        public string record_type { get; set; }
        public string record_descrip { get; set; }
        public string other1 { get; set; }
        public string StackTrace { get; set; }
    }

    /// <summary>异常操作日志 (t_rm_operator_log)</summary>
    public class PosExceptionLogDTO
    {
        public string cashier_no { get; set; }
        public string cashier_name { get; set; }
        public string oper_type { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? money { get; set; }
        public string memo { get; set; }
        public string shift { get; set; }
        public string other1 { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? num1 { get; set; }
        public string process { get; set; }
    }

    /// <summary>授权日志 (t_rm_operator_log, oper_type gra)</summary>
    public class PosGrantLogDTO
    {
        public string cashier_no { get; set; }
        public string cashier_name { get; set; }
        public string oper_type { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? money { get; set; }
        public string memo { get; set; }
        public string shift { get; set; }
        public string other1 { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string grant_cashier_name { get; set; }
        public decimal? num1 { get; set; }
        public string process { get; set; }
    }
}
