namespace PubConsole
{
    /// <summary>
    /// 活动商品详情模型
    /// </summary>
    public class PlanDetail
    {
        /// <summary>
        /// 编号
        /// </summary>
        public decimal row_id { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 购买数量
        /// </summary>
        public decimal buy_qty { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal discount { get; set; }
        /// <summary>
        /// 特价
        /// </summary>
        public decimal spec_price { get; set; }
        /// <summary>
        /// 分组编号
        /// </summary>
        public string group_id { get; set; }
    }
}
