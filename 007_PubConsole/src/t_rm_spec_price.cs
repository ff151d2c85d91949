/*
 * Holds one row of the member special-price table as a mutable record. Each private field backs a
 * public property of the same name with no checks, so any value is stored exactly as given,
 * including null, a longer string or a negative number. Several fields start with set values
 * instead of null, so a new object already reads as zero prices, zero quantities and a week string
 * of all '1' characters until a loader overwrites them. IsNew sits outside the column region as a
 * flag that callers set. Clone returns a shallow copy, which the caller can edit apart from the
 * original.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 厂商会员特价表,描述:291:厂商会员特价表
    /// </summary>
    [Serializable]
    public class t_rm_spec_price : ICloneable
    {
        #region  单元ID字段
        /// <summary>
        /// flow_no is a non-nullable decimal, so an unset record reports 0 rather than null. Its
        /// column is numeric(16,0), which holds no fractional digits, though the decimal type here
        /// accepts them.
        /// </summary>
        private decimal _flow_no;
        /// <summary>
        /// 名称：2255001行水流号: numeric(16, 0)
        /// </summary>
        public decimal flow_no
        {
            get { return _flow_no; }
            set { _flow_no = value; }
        }
        private string _item_no;
        /// <summary>
        /// 名称：29101商品编码: char(15)
        /// </summary>
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }
        private string _branch_no;
        /// <summary>
        /// 名称：1101门店号: char(3)
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// special_type defaults to the one-character string "0" to match char(1). The setter
        /// accepts any other string unchanged, longer ones included.
        /// </summary>
        private string _special_type = "0";
        /// <summary>
        /// 名称：存储特价类型: char(1)
        /// </summary>
        public string special_type
        {
            get { return _special_type; }
            set { _special_type = value; }
        }

        /// <summary>
        /// vip_type has no initializer and stays null until assigned.
        /// </summary>
        private string _vip_type;
        /// <summary>
        /// 名称：5101type编码: char(3)
        /// </summary>
        public string vip_type
        {
            get { return _vip_type; }
            set { _vip_type = value; }
        }
        private string _sheet_no;
        /// <summary>
        /// 名称：45011单号: char(16)
        /// </summary>
        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }
        private string _pro_des;
        /// <summary>
        /// 名称：0806方案:为空时表示厂商方案 char(30)
        /// </summary>
        public string pro_des
        {
            get { return _pro_des; }
            set { _pro_des = value; }
        }
        /// <summary>
        /// The two priority values in the summary are kept as the strings "0" and "1", not as
        /// numbers. The setter rejects no other value.
        /// </summary>
        private string _sort_no;
        /// <summary>
        /// 名称：2242优先顺序 0:特价单商品 1:特价方案商品: char(1)
        /// </summary>
        public string sort_no
        {
            get { return _sort_no; }
            set { _sort_no = value; }
        }
        /// <summary>
        /// old_price and spe_price start at 0 rather than null, so HasValue is already true on a
        /// new object. discount, dec_rate, reach_val and add_val start null, which is how an unset
        /// amount differs from an explicit zero in this record.
        /// </summary>
        private decimal? _old_price = 0;
        /// <summary>
        /// 名称：0522原价: money(8,3)
        /// </summary>
        public decimal? old_price
        {
            get { return _old_price; }
            set { _old_price = value; }
        }
        private decimal? _spe_price = 0;
        /// <summary>
        /// 名称：2244特价: money(8,3)
        /// </summary>
        public decimal? spe_price
        {
            get { return _spe_price; }
            set { _spe_price = value; }
        }
        /// <summary>
        /// discount has no initializer, so a new record has a null rate here.
        /// </summary>
        private decimal? _discount;
        /// <summary>
        /// 名称：2245折扣率: money(8,3)
        /// </summary>
        public decimal? discount
        {
            get { return _discount; }
            set { _discount = value; }
        }
        /// <summary>
        /// sale_qty, limited_qty and sold_qty all start at 0, so a fresh record holds a start
        /// quantity, limit and sold count of zero rather than nulls.
        /// </summary>
        private decimal? _sale_qty = 0;
        /// <summary>
        /// 名称：销售起始量: money(16,2)
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }
        private decimal? _limited_qty = 0;
        /// <summary>
        /// 名称：限量值: money(16,2)
        /// </summary>
        public decimal? limited_qty
        {
            get { return _limited_qty; }
            set { _limited_qty = value; }
        }
        /// <summary>
        /// sold_qty is held as decimal? while its column is numeric(10,0), with no fractional
        /// digits.
        /// </summary>
        private decimal? _sold_qty = 0;
        /// <summary>
        /// 名称：已售值: numeric(10,0)
        /// </summary>
        public decimal? sold_qty
        {
            get { return _sold_qty; }
            set { _sold_qty = value; }
        }
        /// <summary>
        /// start_date and end_date are nullable, so a record can carry no date bounds. The setters
        /// store any pair as given, including one whose start is later than its end.
        /// </summary>
        private DateTime? _start_date;
        /// <summary>
        /// 名称：2046开始日期: datetime
        /// </summary>
        public DateTime? start_date
        {
            get { return _start_date; }
            set { _start_date = value; }
        }
        private DateTime? _end_date;
        /// <summary>
        /// 名称：2056截止日期: datetime
        /// </summary>
        public DateTime? end_date
        {
            get { return _end_date; }
            set { _end_date = value; }
        }
        /// <summary>
        /// begin_time and end_time are times of day kept as char(8) text, apart from the date
        /// fields. The setters store the text without parsing it.
        /// </summary>
        private string _begin_time;
        /// <summary>
        /// 名称：2051开始时间: char(8)
        /// </summary>
        public string begin_time
        {
            get { return _begin_time; }
            set { _begin_time = value; }
        }
        private string _end_time;
        /// <summary>
        /// 名称：2055截止时间: char(8)
        /// </summary>
        public string end_time
        {
            get { return _end_time; }
            set { _end_time = value; }
        }
        /// <summary>
        /// week defaults to seven '1' characters, one for each position of its char(7) column. The
        /// summary's example shows a pattern with some positions set to '0' instead.
        /// </summary>
        private string _week = "1111111";
        /// <summary>
        /// 名称：0733周次（如：1000111）: char(7)
        /// </summary>
        public string week
        {
            get { return _week; }
            set { _week = value; }
        }
        /// <summary>
        /// dec_rate has no initializer and starts null, like reach_val and add_val below.
        /// </summary>
        private decimal? _dec_rate;
        /// <summary>
        /// 名称：2255005减价 折扣 折让: money(8,3)
        /// </summary>
        public decimal? dec_rate
        {
            get { return _dec_rate; }
            set { _dec_rate = value; }
        }
        private decimal? _reach_val;
        /// <summary>
        /// 名称：2246满足金额: money(16,3)
        /// </summary>
        public decimal? reach_val
        {
            get { return _reach_val; }
            set { _reach_val = value; }
        }
        private decimal? _add_val;
        /// <summary>
        /// 名称：企业2255007减价值: money(16,3)
        /// </summary>
        public decimal? add_val
        {
            get { return _add_val; }
            set { _add_val = value; }
        }
        /// <summary>
        /// gift_item has no default, so a record without a gift item holds null here.
        /// </summary>
        private string _gift_item;
        /// <summary>
        /// 名称：2255021赠品编码: char(15)
        /// </summary>
        public string gift_item
        {
            get { return _gift_item; }
            set { _gift_item = value; }
        }
        /// <summary>
        /// gift_qty and gift_price are kept as strings at the char(1) column width, not as numeric
        /// types.
        /// </summary>
        private string _gift_qty;
        /// <summary>
        /// 名称：0690赠送数量（折扣赠）: char(1)
        /// </summary>
        public string gift_qty
        {
            get { return _gift_qty; }
            set { _gift_qty = value; }
        }
        /// <summary>
        /// modify_date is nullable, so null shows it was never set on this object.
        /// </summary>
        private DateTime? _modify_date;
        /// <summary>
        /// 名称：30102修改时间: datetime
        /// </summary>
        public DateTime? modify_date
        {
            get { return _modify_date; }
            set { _modify_date = value; }
        }
        /// <summary>
        /// com_flag defaults to "0" and, like special_type, is a one-character string.
        /// </summary>
        private string _com_flag = "0";
        /// <summary>
        /// 名称：20071专柜标识: char(1)
        /// </summary>
        public string com_flag
        {
            get { return _com_flag; }
            set { _com_flag = value; }
        }
        private string _gift_price;
        /// <summary>
        /// 名称：0691赠送价格（折扣赠）: char(1)
        /// </summary>
        public string gift_price
        {
            get { return _gift_price; }
            set { _gift_price = value; }
        }
        /// <summary>
        /// reach_vip has no initializer and starts null.
        /// </summary>
        private decimal? _reach_vip;
        /// <summary>
        /// 名称：企业2247满足会员积分: money(16,3)
        /// </summary>
        public decimal? reach_vip
        {
            get { return _reach_vip; }
            set { _reach_vip = value; }
        }
        /// <summary>
        /// cls_flag and cls_list are separate strings. The setters do not keep them consistent with
        /// each other or with cls_no.
        /// </summary>
        private string _cls_flag;
        /// <summary>
        /// 名称：2257类别标志: char(3)
        /// </summary>
        public string cls_flag
        {
            get { return _cls_flag; }
            set { _cls_flag = value; }
        }
        private string _cls_list;
        /// <summary>
        /// 名称：2058类别序列: char(30)
        /// </summary>
        public string cls_list
        {
            get { return _cls_list; }
            set { _cls_list = value; }
        }
        private string _other1;
        /// <summary>
        /// 名称：2060其他条件: char(30)
        /// </summary>
        public string other1
        {
            get { return _other1; }
            set { _other1 = value; }
        }
        /// <summary>
        /// cls_no and pp_no have no column width in their summaries and no default, so both start
        /// null.
        /// </summary>
        private string _cls_no;
        /// <summary>
        /// 用于物品包含促销类别的条件，同 item_kind_c
        /// </summary>
        public string cls_no
        {
            get { return _cls_no; }
            set { _cls_no = value; }
        }

        private string _pp_no;
        /// <summary>
        /// 用于物品包含促销品牌的条件， 同 item_kind_c
        /// /// </summary>
        public string pp_no
        {
            get { return _pp_no; }
            set { _pp_no = value; }
        }

        /// <summary>
        /// send_val starts at 0 rather than null, so a new record reads as having zero points to
        /// give.
        /// </summary>
        private decimal? _send_val = 0;
        /// <summary>
        /// 满足金额送积分时，赠送积分数
        /// /// </summary>
        public decimal? send_val
        {
            get { return _send_val; }
            set { _send_val = value; }
        }

        /// <summary>
        /// num_flag has no summary and no default; it starts null and is stored as given.
        /// </summary>
        private string _num_flag;

        public string num_flag
        {
            get { return _num_flag; }
            set { _num_flag = value; }
        }
        #endregion

        /// <summary>
        /// IsNew lies outside the column region. It starts false and changes only when a caller
        /// sets it. Because the class is [Serializable], the flag is serialized along with the
        /// column fields.
        /// </summary>
        private bool _isNew = false;
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// 进行浅复制对象
        /// </summary>
        /// <returns>浅复制的对象</returns>
        public Object Clone()
        {
            // MemberwiseClone copies every field value. Here those are strings, decimals, nullable
            // values and a bool, and strings are immutable. So changing a property on the copy
            // leaves the original as it was.
            return this.MemberwiseClone();
        }
    }
}
