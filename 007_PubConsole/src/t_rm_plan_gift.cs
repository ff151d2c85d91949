/*
 * Describes one reward a plan hands out, with its type, value, quantity, rule and validity window.
 */
using System;

namespace PubConsole
{
    public class t_rm_plan_gift
    {
        public t_rm_plan_gift()
        {
            // RulePara defaults to "N" on every new instance. The other strings start null, the
            // numbers at zero and the dates as null until assigned.
            RulePara = "N";
        }

        public int ID { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
        public decimal Value { get; set; }
        public decimal Qty { get; set; }
        /// <summary>
        /// 基本礼品数量
        /// </summary>
        public decimal Base_Qty { get; set; }
        public string RuleNo { get; set; }
        public string RulePara { get; set; }
        public string VaildDayMode { get; set; }
        public decimal Start_Day { get; set; }
        public string select_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public string no_paywaylist { get; set; }
        public string plan_no { get; set; }
    }
}
