/*
 * One rebate plan. It holds a fixed deduction amount and how it is computed, a separate way and
 * amount for online recommendation, two father-card rates and a shared-goods flag.
 */
namespace JALVINO.SH.Service.DTO
{
    public class VipDeductPlanDTO
    {
        /// <summary>
        /// 返点方案号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 固定返点优惠额
        /// </summary>
        public decimal? deduct_amt { get; set; }
        /// <summary>
        /// 固定返点优惠额计算方式
        /// </summary>
        public string deduct_type { get; set; }
        /// <summary>
        /// 线上有推荐关系返点方式
        /// </summary>
        public string push_way { get; set; }
        /// <summary>
        /// 有推荐人返点金额
        /// </summary>
        public decimal? push_amt { get; set; }
        /// <summary>
        /// 父卡推荐优惠比例1
        /// </summary>
        public decimal? deduct_rate1 { get; set; }
        /// <summary>
        /// 父卡推荐优惠比例2
        /// </summary>
        public decimal? deduct_rate2 { get; set; }
        /// <summary>
        /// 是否共享商品
        /// </summary>
        public string share_flag { get; set; }
    }
}
