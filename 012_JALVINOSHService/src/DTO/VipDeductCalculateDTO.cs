/*
 * Input row for rebate calculation. It holds one sold item on a date, with its amount and
 * quantity, the card's id and type, two levels of father card and a shared card number.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipDeductCalculateDTO
    {
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal sale_amt { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal sale_qty { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 父卡号
        /// </summary>
        public string father_card { get; set; }
        /// <summary>
        /// 二级父卡号
        /// </summary>
        public string father_card2 { get; set; }
        /// <summary>
        /// 共享卡号
        /// </summary>
        public string share_cardid { get; set; }
        /// <summary>
        /// 流水日期
        /// </summary>
        public DateTime flow_date { get; set; }
    }
}
