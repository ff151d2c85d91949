using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.BO
{
    /// <summary>
    /// 支付有礼条件(商品/类别/品牌编号)
    /// </summary>
    public class RewardCondition
    {
        public string no { get; set; }
    }

    /// <summary>
    /// 小票抽奖配置(由宿主通过 InvokePrepared 提供)
    /// </summary>
    public class LotteryDrawInfo
    {
        public long id { get; set; }
        /// <summary>
        /// 1:按金额档次 其他:按关联商品
        /// </summary>
        public string typeflag { get; set; }
        public long award_id { get; set; }
        public int num { get; set; }
        /// <summary>
        /// 金额档次(按Amount升序)
        /// </summary>
        public List<LotteryDrawCondition> Conditions { get; set; }
        public List<LotteryRefItem> RefItems { get; set; }
    }

    public class LotteryDrawCondition
    {
        public decimal Amount { get; set; }
        public long AwardId { get; set; }
        public int Num { get; set; }
    }

    public class LotteryRefItem
    {
        public string item_no { get; set; }
    }
}
