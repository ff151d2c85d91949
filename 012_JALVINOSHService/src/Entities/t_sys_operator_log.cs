/*
 * Holds one operator log record: transaction number, description, memo, decimal flow id, operation
 * time, operator id and computer name.
 */
using System;

namespace JALVINO.SH.Service.Entities
{
    public class t_sys_operator_log
    {
        public string trans_no { get; set; }
        public string description { get; set; }
        public string memo { get; set; }
        public decimal flow_id { get; set; }
        public DateTime oper_date { get; set; }
        public string oper_id { get; set; }
        public string computer_name { get; set; }
    }
}
