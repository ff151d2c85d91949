// Stand-in for Mdll.DAL.goods of the vendor label-scale SDK Mdll.dll: one PLU record as the scale takes it.
namespace Mdll.DAL
{
    public class goods
    {
        public string goodsid { get; set; }
        public string goodsname { get; set; }
        public string unit { get; set; }
        public string item_no { get; set; }
        public string deptid { get; set; }
        public decimal price { get; set; }
        public decimal price2 { get; set; }
        public decimal price4 { get; set; }
        public int price_model { get; set; }
        public int label_no { get; set; }
        public int barcode_type { get; set; }
    }
}
