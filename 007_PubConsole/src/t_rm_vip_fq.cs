/*
 * A plain holder for one member gift entitlement, made of unchecked auto-properties whose strings
 * start null and whose BuyQty starts at zero.
 */
namespace PubConsole
{
                   
    /// <summary>
    /// 获取会员赠品，记录会员满足赠送条件时赠送的赠品
    /// </summary>
    public class t_rm_vip_fq
    {
        //会员卡号
        public string CardId { get; set; }

        //满足方案编号
        public string PlanNo { get; set; }

        //购买数量
        public decimal BuyQty { get; set; }


        public string icb_no { get; set; }

        public string icb_type { get; set; }

        public string icb_type_name { get; set; }

        public string GiftNo { get; set; }

    }
}
