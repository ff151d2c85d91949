/*
 * One stored-value card payment within a flow. It records the card type and id, the amount paid,
 * the branch and the card's remaining balance.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipCardPayDTO
    {
        /// <summary>
        /// 流水单号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 储值卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 储值卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 储值卡支付金额
        /// </summary>
        public decimal amount { get; set; }
        /// <summary>
        /// pay_time is nullable, so a payment row may arrive without a time. other1 and other2 are
        /// free string fields that nothing here interprets.
        /// </summary>
        public Nullable<System.DateTime> pay_time { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 卡余额
        /// </summary>
        public decimal residual_amt { get; set; }
        public string com_flag { get; set; }
        public decimal vip_acc { get; set; }
    }
}
