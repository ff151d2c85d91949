using System;

namespace PubConsole
{
    /// <summary>
    /// 商品档案 (t_bd_item_info), 促销计算用到的列
    /// </summary>
    [Serializable]
    public class t_bd_item_info
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_subname { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string main_supcust { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal sale_price { get; set; }
        public decimal vip_price { get; set; }
        public decimal base_price { get; set; }
        public string measure_flag { get; set; }
        public string item_rem { get; set; }
    }
}
