using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model
{
    /// <summary>
    /// 销售单
    /// </summary>
    public class MOrder
    {
        public string FlowNo { get; set; }
        public string CardId { get; set; }
        public string OpenId { get; set; }
        public decimal PayAmt { get; set; }
        public List<MItem> Items { get; set; }
    }

    /// <summary>
    /// 销售明细
    /// </summary>
    public class MItem
    {
        public string FlowNo { get; set; }
        public string ItemNo { get; set; }
        public string ClsNo { get; set; }
        public string BrandNo { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// 系统参数
    /// </summary>
    public class MParam
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
