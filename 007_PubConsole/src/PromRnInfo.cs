/*
 * Carries one row of a plan's per-range amount setting, keyed by plan number and row id. row_id
 * starts at 0 and specAmt at zero until assigned.
 */
namespace PubConsole
{
    public class PromRnInfo
    {
        /// <summary>
        /// 活动编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 行号
        /// </summary>
        public int row_id { get; set; }
        /// <summary>
        /// 促销范围，S--单品，C--类别，DT--部类，BR--品牌，IS--供应商，WHOLE--全单
        /// </summary>
        public string range_flag { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 设置的金额数据
        /// </summary>
        public decimal specAmt { get; set; }
    }
}
