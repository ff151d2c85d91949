using System.Collections.Generic;
using JALVINO.Mall.Service.Model.BO;

namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 支付有礼规则(t_wxsf_pay_reward)
    /// </summary>
    public class PayReward
    {
        /// <summary>
        /// 1:整单 2:指定商品 3:指定类别 4:指定品牌
        /// </summary>
        public int condition_type { get; set; }
        /// <summary>
        /// 条件(json：[{"no":"..."}])
        /// </summary>
        public string value { get; set; }
        public List<RewardCondition> Conditions { get; set; }
        public List<PrizeItem> PrizeItems { get; set; }
    }

    /// <summary>
    /// 奖励档次(t_wxsf_prize_item)
    /// </summary>
    public class PrizeItem
    {
        public long lottery_activity_id { get; set; }
        /// <summary>
        /// 满足金额(分)
        /// </summary>
        public int order_amount { get; set; }
        /// <summary>
        /// 赠送抽奖次数
        /// </summary>
        public int git_value { get; set; }
    }

    /// <summary>
    /// 未上传成功的抽奖次数(t_wxsf_reward_lose)
    /// </summary>
    public class RewardLose
    {
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public string branch_no { get; set; }
        public string openid { get; set; }
        public long lottery_activity_id { get; set; }
        public int git_value { get; set; }
        public decimal order_amount { get; set; }
        /// <summary>
        /// 1:已上传 2:上传失败 3:无匹配规则 空:其他错误
        /// </summary>
        public string upload_flag { get; set; }
    }
}
