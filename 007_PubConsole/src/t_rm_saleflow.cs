/*
 * Represents one line of a sales receipt as a serializable record: receipt and line identity, item
 * master data copied onto the line, the price chain from original to final price, discounts,
 * promotion and card fields, and several temp_ prefixed values. It only stores values; no property
 * derives or checks another, so whoever changes a price or quantity must keep the related amounts
 * in step. Clone gives a copy that shares nothing mutable, because every field is a value type or
 * a string.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// Every field is a string, number, bool or DateTime, so binary serialization carries the whole
    /// line, including the hidden fields behind the auto-properties.
    /// </summary>
    [Serializable]
    public class t_rm_saleflow
    {
        /// <summary>
        /// String fields start as empty strings, so reading an unset one gives empty rather than
        /// null; the exceptions are the auto-properties further down and _type_id, which start
        /// null.
        /// </summary>
        string _flow_no = string.Empty;
        string _branch_no = string.Empty;
        string _item_no = string.Empty;
        /// <summary>
        /// Numeric fields have no initializer and start at zero, so a line that is never priced
        /// reads 0 for its price, quantity and money.
        /// </summary>
        decimal _com_no;
        decimal _flow_id;
        decimal _source_price;
        decimal _sale_price;
        decimal _cost_price;
        decimal _sale_qnty;
        /// <summary>
        /// sale_money is stored, not computed: with sale_price 5 and sale_qnty 3 the caller sets 15
        /// itself, and nothing here recomputes it when either input changes.
        /// </summary>
        decimal _sale_money;
        /// <summary>
        /// Starts at A, so a fresh line holds that sale-way code until a caller changes it.
        /// </summary>
        string _sell_way = "A";
        string _oper_id = string.Empty;
        string _sale_man = string.Empty;
        string _com_flag = string.Empty;
        /// <summary>
        /// Has no initializer, so a line whose date is never set reads DateTime.MinValue.
        /// </summary>
        DateTime _oper_date;
        decimal _shift_no;
        decimal _pref_amt;
        decimal _in_price;
        decimal _acc_num;
        decimal _dec_rate;
        string _card_id = string.Empty;
        string _card_no = string.Empty;
        /// <summary>
        /// _pro_id and the other int fields also start at zero.
        /// </summary>
        int _pro_id;
        decimal _clss_rate;
        decimal _brand_rate;
        decimal _sale_rate;
        decimal _sale_duty_rate;
        string _plan_no = string.Empty;
        string _serials_no = string.Empty;
        string _memo = "";
        string _mainItem = string.Empty;
        string _spec_flag = "";
        /// <summary>
        /// Starts false.
        /// </summary>
        bool _isPrefer;
        /// <summary>
        /// Starts as the text 0 rather than empty, so a fresh line carries that code until changed.
        /// </summary>
        string _cash_flag = "0";
        string _item_picture = string.Empty;

        /// <summary>
        /// Held as a decimal, so fractional usage counts are stored unrounded.
        /// </summary>
        decimal _jc_qty;//记次卡使用数量
        string _vip_saleman = string.Empty;
        string _is_onlycard = string.Empty;
        /// <summary>
        /// Starts at zero, so a new line counts as not limited until a caller sets a nonzero cap.
        /// </summary>
        decimal _limited_num;
        string _giftcert_no = string.Empty;//赠刮卡编号

        string _posid = string.Empty;//收银机号
        string _last_item_name = string.Empty;//系统输入的商品名
        decimal _source_money;

        string _item_name = string.Empty;
        string _item_subname = string.Empty;
        string _item_subno = string.Empty;
        string _item_clsno = string.Empty;
        decimal _price;
        /// <summary>
        /// Five price fields declared together; all start at zero like the other decimals.
        /// </summary>
        decimal _vip_price, _vip_price2, _vip_price3, _vip_price4, _vip_price5;
        string _item_brand = string.Empty;
        /// <summary>
        /// combine_sta, sale_flag and measure_flag are ints that start at 0. By the summaries on
        /// their properties, a fresh line therefore reads as a single item, as a return rather than
        /// a sale, and as not weighed, until callers set them.
        /// </summary>
        int _combine_sta;
        int _sale_flag;
        string _item_stock = string.Empty;
        string _en_dis = string.Empty;
        string _change_price = string.Empty;
        int _measure_flag;
        /// <summary>
        /// Starts as Y, so a new line reads as taking part in promotions unless a caller changes
        /// it.
        /// </summary>
        string _promote_flag = "Y";//是否参与促销
        string _dpfm_type = string.Empty;//店型分类编号
        string _vip_acc_flag = string.Empty;//会员储值消费账户类型
        decimal _vip_acc_num;
        string _allow_flag = string.Empty;
        decimal _source_vip_price;
        string _procode1 = string.Empty;
        string _procode2 = string.Empty;
        /// <summary>
        /// Starts at zero; nothing in this class checks sale_price against it, so any floor is
        /// enforced by the code that sets prices.
        /// </summary>
        decimal _sale_min_price;//最低售价
        bool _is_sale_gift;//是否允许销售赠品
        string _unit_no = string.Empty;//单位编号
        string _item_size = string.Empty;
        decimal _stock_num;//库存数量
        /// <summary>
        /// Starts as the text 0 rather than empty.
        /// </summary>
        string _en_gift = "0";
        string _item_rem = string.Empty;//商品备注
        bool _isFreshItem;//是否称重商品
        string _SaleManName = string.Empty;
        string _promote_plan = string.Empty;//促销名称
        /// <summary>
        /// Set false explicitly; _ret_gift and _is_sale_gift start false by default, so all three
        /// read the same on a fresh line.
        /// </summary>
        bool _not_acct = false;//卡券领用时是否不要结算
        bool _ret_gift;//退赠品时是否允许退货

        string _vmplan_no = string.Empty;//VM方案号
        /// <summary>
        /// Starts at zero like the other decimals.
        /// </summary>
        decimal _presell_num;//此商品预购数量
        string _kz_flag = "1";//卡折扣  可以修改成（订制） 是否参加折扣  Y N
        string _update_flag = string.Empty;
        string _sup_no = string.Empty;//供应商编号
        decimal _ps_price;

        /// <summary>
        /// These two strings start empty and are exposed through wxddSheetNo and Gift_Msg near the
        /// end of the class.
        /// </summary>
        string _wxddSheetNo = string.Empty;

        string _gift_msg = string.Empty;

        /// <summary>
        /// Like every property in this class, the setter stores the value as given, so negative or
        /// zero amounts pass through unchecked.
        /// </summary>
        public decimal ps_price { get { return _ps_price; } set { _ps_price = value; } }

        /// <summary>
        /// 企业代码***
        /// </summary>
        public decimal com_no { get { return _com_no; } set { _com_no = value; } }
        /// <summary>
        ///本销售小票号内的流水号****
        /// </summary>
        public decimal flow_id { get { return _flow_id; } set { _flow_id = value; } }
        /// <summary>
        /// 销售小票号*****
        /// </summary>
        public string flow_no { get { return _flow_no; } set { _flow_no = value; } }
        /// <summary>
        /// 柜组编号*****
        /// </summary>
        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
        /// <summary>
        /// 商品编码*****
        /// </summary>
        public string item_no { get { return _item_no; } set { _item_no = value; } }
        /// <summary>
        /// 原金额
        /// </summary>
        public decimal source_price { get { return _source_price; } set { _source_price = value; } }
        /// <summary>
        /// 最终销售价****
        /// </summary>
        public decimal sale_price { get { return _sale_price; } set { _sale_price = value; } }
        /// <summary>
        /// 成本价*****
        /// </summary>
        public decimal cost_price { get { return _cost_price; } set { _cost_price = value; } }
        /// <summary>
        /// 销售数量****
        /// </summary>
        public decimal sale_qnty { get { return _sale_qnty; } set { _sale_qnty = value; } }
        /// <summary>
        /// 销售金额****
        /// </summary>
        public decimal sale_money { get { return _sale_money; } set { _sale_money = value; } }
        /// <summary>
        /// 销售方式 A 销售 G赠送 X 取消 D5折 L 零售 I进销 F 百分比 J积分换购M商场扣款
        /// </summary>
        public string sell_way { get { return _sell_way; } set { _sell_way = value; } }
        /// <summary>
        /// 操作员代码****
        /// </summary>
        public string oper_id { get { return _oper_id; } set { _oper_id = value; } }
        /// <summary>
        /// 营业员代码**** 
        /// </summary>
        public string sale_man { get { return _sale_man; } set { _sale_man = value; } }
        /// <summary>
        /// 日期*****
        /// </summary>
        public DateTime oper_date { get { return _oper_date; } set { _oper_date = value; } }
        /// <summary>
        ///时次号****
        /// </summary>
        public decimal shift_no { get { return _shift_no; } set { _shift_no = value; } }

        /// <summary>
        /// 成本重新计算标记 1 零售 2 进货
        /// </summary>
        public string com_flag { get { return _com_flag; } set { _com_flag = value; } }

        /// <summary>
        /// 统购标记  统购=1 不统购=0
        /// </summary>
        public string spec_flag { get { return _spec_flag; } set { _spec_flag = value; } }

        /// <summary>
        ///优惠金额****
        /// </summary>
        public decimal pref_amt { get { return _pref_amt; } set { _pref_amt = value; } }
        /// <summary>
        ///  供货价
        /// </summary>
        public decimal in_price { get { return _in_price; } set { _in_price = value; } }
        /// <summary>
        /// 积分****
        /// </summary>
        public decimal acc_num { get { return _acc_num; } set { _acc_num = value; } }
        /// <summary>
        /// 打折比率           
        /// </summary>
        public decimal dec_rate { get { return _dec_rate; } set { _dec_rate = value; } }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get { return _card_id; } set { _card_id = value; } }
        /// <summary>
        /// Has its own field, separate from card_id; setting one leaves the other unchanged.
        /// </summary>
        public string card_no { get { return _card_no; } set { _card_no = value; } }

        /// <summary>
        /// 柜组核算方法
        /// </summary>
        public int pro_id { get { return _pro_id; } set { _pro_id = value; } }
        /// <summary>
        /// 小类折扣
        /// </summary>
        public decimal clss_rate { get { return _clss_rate; } set { _clss_rate = value; } }
        /// <summary>
        /// 品牌折扣
        /// </summary>
        public decimal Brand_rate { get { return _brand_rate; } set { _brand_rate = value; } }
        /// <summary>
        /// 柜组销售折扣
        /// </summary>
        public decimal sale_rate { get { return _sale_rate; } set { _sale_rate = value; } }
        /// <summary>
        /// 柜组销项税扣率
        /// </summary>
        public decimal sale_duty_rate { get { return _sale_duty_rate; } set { _sale_duty_rate = value; } }

        /// <summary>
        /// 促销方案号*****
        /// </summary>
        public string plan_no { get { return _plan_no; } set { _plan_no = value; } }

        /// <summary>
        /// 促销流水号*****
        /// </summary>
        public string serials_no { get { return _serials_no; } set { _serials_no = value; } }

        /// <summary>
        /// 备注备用标记
        /// </summary>
        public string memo { get { return _memo; } set { _memo = value; } }

        /// <summary>
        /// 附属商品所对应的主品的商品编号*****
        /// </summary>
        public string MainItem { get { return _mainItem; } set { _mainItem = value; } }

        /// <summary>
        /// 优惠组合返回标记
        /// </summary>
        public bool IsPrefer { get { return _isPrefer; } set { _isPrefer = value; } }

        /// <summary>
        /// 是否使用购物卡
        /// </summary>
        public string cash_flag { get { return _cash_flag; } set { _cash_flag = value; } }

        /// <summary>
        /// 商品图片路径
        /// </summary>
        public string ItemPicture { get { return _item_picture; } set { _item_picture = value; } }

        /// <summary>
        /// 摊位使用数量
        /// </summary>
        public decimal jc_qty { get { return _jc_qty; } set { _jc_qty = value; } }
        /// <summary>
        /// 会员使用业务员
        /// </summary>
        public string vip_saleman { get { return _vip_saleman; } set { _vip_saleman = value; } }
        /// <summary>
        /// 是否会员价专售商品标记
        /// </summary>
        public string is_onlycard { get { return _is_onlycard; } set { _is_onlycard = value; } }
        /// <summary>
        /// 最高限购数量 不为0 就是限购商品
        /// </summary>
        public decimal limited_num { get { return _limited_num; } set { _limited_num = value; } }
        /// <summary>
        /// 赠品刮卡编号，货物销售成功后，也需要释放此券样
        /// </summary>
        public string giftcert_no { get { return _giftcert_no; } set { _giftcert_no = value; } }
        /// <summary>
        /// 收银机号
        /// </summary>
        public string posid { get { return _posid; } set { _posid = value; } }
        /// <summary>
        /// 系统输入的商品名
        /// </summary>
        public string last_item_name { get { return _last_item_name; } set { _last_item_name = value; } }
        /// <summary>
        /// 原始金额-用于保存商品的原始金额
        /// </summary>
        public decimal source_money { get { return _source_money; } set { _source_money = value; } }

        /// <summary>
        /// 商品名
        /// </summary>
        public string item_name { get { return _item_name; } set { _item_name = value; } }
        /// <summary>
        /// 二级名称
        /// </summary>
        public string item_subname { get { return _item_subname; } set { _item_subname = value; } }
        /// <summary>
        /// 二级编码
        /// </summary>
        public string item_subno { get { return _item_subno; } set { _item_subno = value; } }
        /// <summary>
        /// 小类
        /// </summary>
        public string item_clsno { get { return _item_clsno; } set { _item_clsno = value; } }
        /// <summary>
        /// 原价*****
        /// </summary>
        public decimal price { get { return _price; } set { _price = value; } }

        /// <summary>
        /// 原会员价
        /// </summary>
        public decimal vip_price { get { return _vip_price; } set { _vip_price = value; } }
        /// <summary>
        /// 原批发价
        /// </summary>
        public decimal vip_price2 { get { return _vip_price2; } set { _vip_price2 = value; } }
        /// <summary>
        /// 原通道费1
        /// </summary>
        public decimal vip_price3 { get { return _vip_price3; } set { _vip_price3 = value; } }
        /// <summary>
        /// 原通道费2
        /// </summary>
        public decimal vip_price4 { get { return _vip_price4; } set { _vip_price4 = value; } }
        /// <summary>
        /// EASY平台上级编号
        /// </summary>
        public decimal vip_price5 { get { return _vip_price5; } set { _vip_price5 = value; } }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get { return _item_brand; } set { _item_brand = value; } }
        /// <summary>
        /// 商品标志 1套件 2 套件商品  0 单件商品 *****
        /// </summary>
        public int combine_sta { get { return _combine_sta; } set { _combine_sta = value; } }
        /// <summary>
        /// 销售标志 1 销售 0 退货*****
        /// </summary>
        public int sale_flag { get { return _sale_flag; } set { _sale_flag = value; } }
        /// <summary>
        /// 商品库存*****
        /// </summary>
        public string item_stock { get { return _item_stock; } set { _item_stock = value; } }
        /// <summary>
        /// 是否折扣 促销后是否可折扣 商品级
        /// </summary>
        public string en_dis { get { return _en_dis; } set { _en_dis = value; } }
        /// <summary>
        /// 是否允许改价 商品级
        /// </summary>
        public string change_price { get { return _change_price; } set { _change_price = value; } }
        /// <summary>
        /// 是否称重商品 称重=1 非称重=0 
        /// </summary>
        public int measure_flag { get { return _measure_flag; } set { _measure_flag = value; } }
        /// <summary>
        /// 是否参与促销
        /// </summary>
        public string promote_flag { get { return _promote_flag; } set { _promote_flag = value; } }
        /// <summary>
        /// 店型分类编号
        /// </summary>
        public string dpfm_type { get { return _dpfm_type; } set { _dpfm_type = value; } }
        /// <summary>
        /// 会员储值消费的账户类型
        /// </summary>
        public string vip_acc_flag { get { return _vip_acc_flag; } set { _vip_acc_flag = value; } }
        /// <summary>
        /// 会员储值消费账户累计项
        /// </summary>
        public decimal vip_acc_num { get { return _vip_acc_num; } set { _vip_acc_num = value; } }
        /// <summary>
        /// 是否允许参加
        /// </summary>
        public string allow_flag { get { return _allow_flag; } set { _allow_flag = value; } }
        /// <summary>
        /// 原会员价
        /// </summary>
        public decimal source_vip_price { get { return _source_vip_price; } set { _source_vip_price = value; } }
        /// <summary>
        /// 当期进款日期 yyyyMM
        /// </summary>
        public string Procode1 { get { return _procode1; } set { _procode1 = value; } }
        /// <summary>
        /// 当期付款日期 yyyyMM
        /// </summary>
        public string Procode2 { get { return _procode2; } set { _procode2 = value; } }
        /// <summary>
        /// 最低售价
        /// </summary>
        public decimal sale_min_price { get { return _sale_min_price; } set { _sale_min_price = value; } }
        /// <summary>
        /// 是否允许销售赠品
        /// </summary>
        public bool is_sale_gift { get { return _is_sale_gift; } set { _is_sale_gift = value; } }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string unit_no { get { return _unit_no; } set { _unit_no = value; } }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get { return _item_size; } set { _item_size = value; } }
        /// <summary>
        /// 库存数量，
        /// </summary>
        public decimal stock_num { get { return _stock_num; } set { _stock_num = value; } }
        /// <summary>
        /// 是否是赠品
        /// </summary>
        public string en_gift { get { return _en_gift; } set { _en_gift = value; } }
        /// <summary>
        /// 是否是称重商品
        /// </summary>
        public bool IsFreshItem { get { return _isFreshItem; } set { _isFreshItem = value; } }
        /// <summary>
        /// 营业员名字
        /// </summary>
        public string SaleManName { get { return _SaleManName; } set { _SaleManName = value; } }
        /// <summary>
        /// 商品备注
        /// </summary>
        public string item_rem { get { return _item_rem; } set { _item_rem = value; } }
        /// <summary>
        /// 促销名称
        /// </summary>
        public string promote_plan { get { return _promote_plan; } set { _promote_plan = value; } }
        /// <summary>
        /// 是否不需要会员消费结算
        /// </summary>
        public bool not_acct { get { return _not_acct; } set { _not_acct = value; } }
        /// <summary>
        /// 是否允许退赠品
        /// </summary>
        public bool ret_gift { get { return _ret_gift; } set { _ret_gift = value; } }
        /// <summary>
        /// VIP方案号
        /// </summary>
        public string vmplan_no { get { return _vmplan_no; } set { _vmplan_no = value; } }
        /// <summary>
        /// 此商品预购数量
        /// </summary>
        public decimal presell_num { get { return _presell_num; } set { _presell_num = value; } }
        /// <summary>
        /// 卡折扣  可以修改成（订制） 是否参加折扣  Y N
        /// </summary>
        public string kz_flag { get { return _kz_flag; } set { _kz_flag = value; } }
        /// <summary>
        /// 修改标志
        /// </summary>
        public string update_flag { get { return _update_flag; } set { _update_flag = value; } }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get { return _sup_no; } set { _sup_no = value; } }

        /// <summary>
        /// 指定编码不参加整单折扣
        /// </summary>
        public string IsSpecNoDis { get; set; }

        /// <summary>
        /// 颜色代码
        /// </summary>
        public string color_code { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码代码
        /// </summary>
        public string size_code { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// Wraps the field declared with the other strings, so it reads empty until set.
        /// </summary>
        public string wxddSheetNo { get { return _wxddSheetNo; } set { _wxddSheetNo = value; } }
        public string Gift_Msg { get { return _gift_msg; } set { _gift_msg = value; } }

        /// <summary>
        /// An auto-property that starts null and is independent of sell_way; writing one never
        /// changes the other.
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// Returns a shallow member-by-member copy typed as object, so callers cast it back to
        /// t_rm_saleflow. Because no field holds a mutable reference type, the copy can change
        /// without touching the original: setting sale_qnty on the copy from 1 to 2 leaves the
        /// source at 1.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The selection flag starts false and is tied to no other field.
        /// </summary>
        private bool _is_select = false;
        public bool Is_Select
        {
            get
            {
                return _is_select;
            }
            set
            {
                _is_select = value;
            }
        }

        /// <summary>
        /// Starts at 0 explicitly, the same as the implicit default of the other decimals.
        /// </summary>
        private decimal _temp_vip_price = 0;
        public decimal temp_vip_price
        {
            get
            {
                return _temp_vip_price;
            }
            set
            {
                _temp_vip_price = value;
            }
        }

        /// <summary>
        /// IsWeight, IsFreshItem and measure_flag are three separate fields and none updates the
        /// others, so a caller that marks a line as weighed through one has to set the rest itself
        /// if they should agree.
        /// </summary>
        private bool _isWeight = false;//是否称重
        public bool IsWeight
        {
            get { return _isWeight; }
            set { _isWeight = value; }
        }

        /// <summary>
        /// Held as a decimal, so fractional point values are stored without rounding.
        /// </summary>
        private decimal _temp_vip_jf = 0;//存储积分
        public decimal temp_vip_jf
        {
            get { return _temp_vip_jf; }
            set { _temp_vip_jf = value; }
        }

        /// <summary>
        /// An int while flow_id is a decimal; copying flow_id in needs an explicit cast, which
        /// truncates 12.7 to 12 and throws OverflowException beyond the int range.
        /// </summary>
        private int _temp_rec_flow_id;
        public int temp_rec_flow_id
        {
            get { return _temp_rec_flow_id; }
            set { _temp_rec_flow_id = value; }
        }

        /// <summary>
        /// Starts as the text 0, like cash_flag and en_gift.
        /// </summary>
        private string _temp_dram_flag = "0";
        //退款标记                      
        public string temp_dram_flag
        {
            get { return _temp_dram_flag; }
            set { _temp_dram_flag = value; }
        }

        /// <summary>
        /// Has no initializer, so type_id reads null on a new line, unlike the fields set to
        /// string.Empty.
        /// </summary>
        string _type_id;

        /// <summary>
        /// 记次卡使用类型
        /// </summary>
        public string type_id
        {
            get { return _type_id; }
            set { _type_id = value; }
        }
    }
}
