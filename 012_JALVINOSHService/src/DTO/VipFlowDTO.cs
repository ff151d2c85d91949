/*
 * One card account movement on a flow. It carries branch, card, POS flow and item, with quantity,
 * account, amount and residual values, type and database codes, and operator fields.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipFlowDTO
    { 
        public int Flow_id { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string Pos_flow { get; set; }
        public string Item_no { get; set; }
        public decimal Item_qty { get; set; }
        public decimal Vip_acc { get; set; }
        public decimal Vip_amt { get; set; }
        public decimal Residual_amt { get; set; }
        public string Type_id { get; set; }
        public string Db_no { get; set; }
        /// <summary>
        /// oper_date is nullable, so rows without an operation time still bind.
        /// </summary>
        public Nullable<System.DateTime> oper_date { get; set; }
        public string oper_id { get; set; }
        public string Record_mark { get; set; }
        public string Com_flag { get; set; }
    }
}
