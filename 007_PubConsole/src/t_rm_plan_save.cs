/*
 * Describes one saving reward of a plan. It has the same shape as the gift reward, plus amount,
 * rate, limit and check fields.
 */
using System;

namespace PubConsole
{
    public class t_rm_plan_save
    {
        public t_rm_plan_save()
        {
            // RulePara starts as "N", as in the gift reward. Every other member starts null, or
            // zero for the numbers.
            RulePara = "N";
        }

        public int ID { get; set; }
        public string Type { get; set; }
        public decimal Value { get; set; }
        public decimal Qty { get; set; }

        /// <summary>
        /// 基本礼品数量
        /// </summary>
        public decimal Base_Qty { get; set; }
        public string RuleNo { get; set; }
        public string RulePara { get; set; }
        public string VaildDayMode { get; set; }
        public string select_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        /// <summary>
        /// send_amt, totalMoney and pay_rate are independent decimals; the class computes none of
        /// them from the others.
        /// </summary>
        public decimal send_amt { get; set; }
        public decimal totalMoney { get; set; }
        public string plan_no { get; set; }
        public string no_paywaylist { get; set; }
        public string is_Specsav { get; set; }
         public string limit_type { get; set; }
        public string check_cls { get; set; }
        public decimal pay_rate { get; set; }
    }
}
