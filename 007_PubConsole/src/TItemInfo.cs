using System.Collections.Generic;

namespace PubConsole
{
    /// <summary>
    /// TItemInfo 的摘要说明
    /// </summary>
    public class TItemInfo
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 方案类型
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal sale_price { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal sale_qty { get; set; }

        /// <summary>
        /// 退货数
        /// </summary>
        public decimal ret_qty { get; set; }

        /// <summary>
        /// 可退数
        /// </summary>
        public decimal dep_qty { get; set; }

        /// <summary>
        /// 提货数
        /// </summary>
        public decimal pick_qty { get; set; }

        /// <summary>
        /// 可提数
        /// </summary>
        public decimal valid_qty { get; set; }

        /// <summary>
        /// 当前退货数量
        /// </summary>
        public decimal cur_ret_qty { get; set; }

        /// <summary>
        /// 销售商品的销售方案编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 收银优惠原价
        /// </summary>
        public decimal source_price { get; set; }
        /// <summary>
        /// 商品相关的销售方案集合
        /// </summary>
        public List<t_rm_plan_master> InvolvedSalePlans { get; set; }
    }
}
