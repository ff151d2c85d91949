/*
 * Carries one row of a deduction flow tying a card to a father card. It holds branch, item, sale
 * quantity and amount, two deduct rates, the deduct amount, plan, type and status fields, plus
 * several dates. The properties are plain auto-properties with no logic. The nullable decimals and
 * fa_date accept missing column values, while the other value-type fields always hold a value.
 */
using System;

namespace JALVINO.SH.Service.Entities
{
    public class t_vip_fathercard_deduct_flow
    {
        public decimal flow_id { get; set; }
        public string father_card { get; set; }
        public string card_id { get; set; }
        public string deduct_no { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public DateTime oper_date { get; set; }
        public string item_no { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? deduct_rate { get; set; }
        public decimal? deduct_amt { get; set; }
        public string push_way { get; set; }
        public string plan_no { get; set; }
        public string deduct_type { get; set; }
        public string Fa_status { get; set; }
        public DateTime? fa_date { get; set; }
        public string fa_flow_no { get; set; }
        public decimal? deduct_rate2 { get; set; }
        public string memo { get; set; }
        public decimal com_no { get; set; }               
        public DateTime calculate_date { get; set; }
        public DateTime flow_date { get; set; }
        /// <summary>
        /// Raw bytes, kept as-is and not interpreted by this class.
        /// </summary>
        public Byte[] TIME_STAMP { get; set; }    
    }
}
