/*
 * One sold item on a member's sale flow. It carries company, flow number, member card, branch,
 * item, sale money and quantity, plus an order number and a shared card number.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipSaleFlowDTO
    {
        /// <summary>
        /// 公司编码
        /// </summary>
        public decimal com_no { get; set; }
        /// <summary>
        /// 流水编码
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vip_no { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品销售金额
        /// </summary>
        public decimal sale_money { get; set; }
        /// <summary>
        /// 商品销售数量
        /// </summary>
        public decimal sale_qnty { get; set; }
        /// <summary>
        /// 微生活订单号
        /// </summary>
        public string wxsf_order { get; set; }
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
