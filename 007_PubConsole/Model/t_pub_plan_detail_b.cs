using System;

namespace PubConsole
{
    /// <summary>
    /// 促销方案明细 (t_pub_plan_detail_b), 另带界面展示的商品信息
    /// </summary>
    [Serializable]
    public class t_pub_plan_detail_b : BaseEntity, ICloneable
    {
        public string plan_no { get; set; }
        public int row_id { get; set; }
        public string range_flag { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public decimal value { get; set; }
        public decimal extvalue { get; set; }
        public decimal limit_qty { get; set; }
        public string group_id { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public decimal num3 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public string memo { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal sale_price { get; set; }
        public decimal in_price { get; set; }
        public decimal? base_rate { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
