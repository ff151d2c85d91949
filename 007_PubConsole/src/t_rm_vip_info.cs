/*
 * Holds one loyalty member card as a mutable record. It covers identity and contact data, validity
 * and stored-value dates, balances, point totals and card-type settings. Most values are public
 * properties over private fields; the rest are four public baby fields and three auto-properties
 * that start at 0. Setters store values unchecked, so a date range may end before it starts and a
 * balance may be negative. The class derives from BaseEntity and adds a shallow Clone. Some fields
 * have chosen defaults, such as a sex value, empty strings and a lone comma, so a new object is
 * not all nulls and zeros.
 */
using System;

namespace PubConsole
{       
    /// <summary>
    /// 会员卡信息表(基本信息表):292:会员卡信息表(基本信息表)
    /// </summary>
    [Serializable]
    public class t_rm_vip_info : BaseEntity, ICloneable
    {
        #region  属性
        /// <summary>
        /// card_id and card_no are separate strings of widths 10 and 13. Neither has a default, so
        /// both are null on a new object, and nothing here ties one to the other.
        /// </summary>
        private string _card_id;
        /// <summary>
        /// 卡流水号: char(10)
        /// </summary>
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }
        private string _card_no;
        /// <summary>
        /// 客户卡号: char(13)
        /// </summary>
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }
        /// <summary>
        /// card_type holds a code. type_name, sale_way, discount and the other card-type values
        /// further down are kept as separate fields, and none of them is derived from card_type
        /// here.
        /// </summary>
        private string _card_type;
        /// <summary>
        /// type 编码: char(3)
        /// </summary>
        public string card_type
        {
            get { return _card_type; }
            set { _card_type = value; }
        }
        private string _vip_name;
        /// <summary>
        /// 会员姓名: char(20)
        /// </summary>
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }
        /// <summary>
        /// vip_sex defaults to "女" rather than null, so a record built without a sex value reports
        /// that default.
        /// </summary>
        private string _vip_sex = "女";
        /// <summary>
        /// 会员性别: char(2)
        /// </summary>
        public string vip_sex
        {
            get { return _vip_sex; }
            set { _vip_sex = value; }
        }
        /// <summary>
        /// The address and contact strings from here on have no defaults and start null. Their
        /// summaries give column widths, but the setters accept longer text.
        /// </summary>
        private string _vip_add;
        /// <summary>
        /// 会员地址: char(70)
        /// </summary>
        public string vip_add
        {
            get { return _vip_add; }
            set { _vip_add = value; }
        }
        private string _vip_zip;
        /// <summary>
        /// 会员邮政编码: char(6)
        /// </summary>
        public string vip_zip
        {
            get { return _vip_zip; }
            set { _vip_zip = value; }
        }
        private string _vip_tel;
        /// <summary>
        /// 会员电话: char(20)
        /// </summary>
        public string vip_tel
        {
            get { return _vip_tel; }
            set { _vip_tel = value; }
        }
        private string _vip_email;
        /// <summary>
        /// 会员电子邮件: char(30)
        /// </summary>
        public string vip_email
        {
            get { return _vip_email; }
            set { _vip_email = value; }
        }
        /// <summary>
        /// vip_tax is a non-nullable decimal that reads 0 until set. The discount field further
        /// down shares its money(8,3) type but is stored separately and is not derived from it.
        /// </summary>
        private decimal _vip_tax;
        /// <summary>
        /// 会员折扣: money(8,3)
        /// </summary>
        public decimal vip_tax
        {
            get { return _vip_tax; }
            set { _vip_tax = value; }
        }
        /// <summary>
        /// card_status is a one-character string with no default, so a new object has a null
        /// status.
        /// </summary>
        private string _card_status;
        /// <summary>
        /// 卡状态: char(1)
        /// </summary>
        public string card_status
        {
            get { return _card_status; }
            set { _card_status = value; }
        }
        private string _oper_id;
        /// <summary>
        /// 操作员代码: char(7)
        /// </summary>
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        /// <summary>
        /// oper_date is a non-nullable DateTime, so an unset value is DateTime.MinValue rather than
        /// null. That value lies below the range of a SQL Server datetime column, so a real date
        /// has to be set before it is stored there.
        /// </summary>
        private DateTime _oper_date;
        /// <summary>
        /// 操作日期: datetime
        /// </summary>
        public DateTime oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }
        /// <summary>
        /// vip_start_date and vip_end_date are nullable, so a card can have an open start or end.
        /// The setters accept an end that is earlier than the start.
        /// </summary>
        private DateTime? _vip_start_date;
        /// <summary>
        /// 会员卡有效起始日期: datetime
        /// </summary>
        public DateTime? vip_start_date
        {
            get { return _vip_start_date; }
            set { _vip_start_date = value; }
        }
        private DateTime? _vip_end_date;
        /// <summary>
        /// 会员卡有效截止日期: datetime
        /// </summary>
        public DateTime? vip_end_date
        {
            get { return _vip_end_date; }
            set { _vip_end_date = value; }
        }
        /// <summary>
        /// use_num is a plain int that starts at 0, so an unset count and an explicit zero look the
        /// same.
        /// </summary>
        private int _use_num;
        /// <summary>
        /// 会员卡可使用次数: int
        /// </summary>
        public int use_num
        {
            get { return _use_num; }
            set { _use_num = value; }
        }
        /// <summary>
        /// birthday is nullable. The calendar it refers to is recorded only in the separate
        /// bth_flag field, and nothing here links the two.
        /// </summary>
        private DateTime? _birthday;
        /// <summary>
        /// 会员生日: datetime
        /// </summary>
        public DateTime? birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }
        private string _social_id;
        /// <summary>
        /// 身份证号: char(20)
        /// </summary>
        public string social_id
        {
            get { return _social_id; }
            set { _social_id = value; }
        }
        /// <summary>
        /// save_amt, consum_amt and consum_count start at 0 rather than null, so a new record reads
        /// as having no stored value and no purchases.
        /// </summary>
        private decimal? _save_amt = 0;
        /// <summary>
        /// 累计储值额: money(16,3)
        /// </summary>
        public decimal? save_amt
        {
            get { return _save_amt; }
            set { _save_amt = value; }
        }
        /// <summary>
        /// residual_amt is text, not a number, and any reader has to parse its parts itself. Its
        /// default is a single comma: splitting that on ',' yields two empty strings, while a value
        /// such as "100,50" splits into "100" and "50".
        /// </summary>
        private string _residual_amt = ",";
        /// <summary>
        /// 剩余储值,按,分割
        /// </summary>
        public string residual_amt
        {
            get { return _residual_amt; }
            set { _residual_amt = value; }
        }
        private decimal? _consum_amt = 0;
        /// <summary>
        /// 累计消费额: money(16,3)
        /// </summary>
        public decimal? consum_amt
        {
            get { return _consum_amt; }
            set { _consum_amt = value; }
        }
        private int? _consum_count = 0;
        /// <summary>
        /// 累计消费次数: int
        /// </summary>
        public int? consum_count
        {
            get { return _consum_count; }
            set { _consum_count = value; }
        }
        /// <summary>
        /// company, duty and the other profile strings below have no defaults and stay null until
        /// set.
        /// </summary>
        private string _company;
        /// <summary>
        /// 会员单位: char(20)
        /// </summary>
        public string company
        {
            get { return _company; }
            set { _company = value; }
        }
        private string _duty;
        /// <summary>
        /// 会员职务: char(20)
        /// </summary>
        public string duty
        {
            get { return _duty; }
            set { _duty = value; }
        }
        /// <summary>
        /// degree, marriage and salary_level are one-character codes in char(1) columns. This class
        /// gives no list of their allowed values and checks none.
        /// </summary>
        private string _degree;
        /// <summary>
        /// 会员学历: char(1)
        /// </summary>
        public string degree
        {
            get { return _degree; }
            set { _degree = value; }
        }
        private string _mobile;
        /// <summary>
        /// 会员手机: char(20)
        /// </summary>
        public string mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
        private string _homeplace;
        /// <summary>
        /// 籍贯: char(20)
        /// </summary>
        public string homeplace
        {
            get { return _homeplace; }
            set { _homeplace = value; }
        }
        private string _reg_place;
        /// <summary>
        /// 户口所在地: char(20)
        /// </summary>
        public string reg_place
        {
            get { return _reg_place; }
            set { _reg_place = value; }
        }
        private string _live_place;
        /// <summary>
        /// 现居住地: char(20)
        /// </summary>
        public string live_place
        {
            get { return _live_place; }
            set { _live_place = value; }
        }
        private string _marriage;
        /// <summary>
        /// 婚姻状况: char(1)
        /// </summary>
        public string marriage
        {
            get { return _marriage; }
            set { _marriage = value; }
        }
        private string _salary_level;
        /// <summary>
        /// 月收入: char(1)
        /// </summary>
        public string salary_level
        {
            get { return _salary_level; }
            set { _salary_level = value; }
        }
        private string _nation;
        /// <summary>
        /// 民族: char(10)
        /// </summary>
        public string nation
        {
            get { return _nation; }
            set { _nation = value; }
        }
        /// <summary>
        /// height and weight are nullable decimals, so a missing measurement is null rather than 0.
        /// </summary>
        private decimal? _height;
        /// <summary>
        /// 身高: money(16,2)
        /// </summary>
        public decimal? height
        {
            get { return _height; }
            set { _height = value; }
        }
        private decimal? _weight;
        /// <summary>
        /// 体重: money(16,2)
        /// </summary>
        public decimal? weight
        {
            get { return _weight; }
            set { _weight = value; }
        }
        private string _blood_type;
        /// <summary>
        /// 血型: char(4)
        /// </summary>
        public string blood_type
        {
            get { return _blood_type; }
            set { _blood_type = value; }
        }
        private string _favor;
        /// <summary>
        /// 爱好: char(60)
        /// </summary>
        public string favor
        {
            get { return _favor; }
            set { _favor = value; }
        }
        /// <summary>
        /// now_acc_num, acc_num and dec_num are non-nullable decimals that read 0 until set. The
        /// class computes none of them from the others.
        /// </summary>
        private decimal _now_acc_num;
        /// <summary>
        /// 计算累积积分值: money(16,3)
        /// </summary>
        public decimal now_acc_num
        {
            get { return _now_acc_num; }
            set { _now_acc_num = value; }
        }
        private decimal _acc_num = 0;
        /// <summary>
        /// 累积积分: money(16,3)
        /// </summary>
        public decimal acc_num
        {
            get { return _acc_num; }
            set { _acc_num = value; }
        }
        private decimal _dec_num;
        /// <summary>
        /// 已经兑换积分值: money(16,3)
        /// </summary>
        public decimal dec_num
        {
            get { return _dec_num; }
            set { _dec_num = value; }
        }
        private string _pass;
        /// <summary>
        /// 卡密码: char(15)
        /// </summary>
        public string pass
        {
            get { return _pass; }
            set { _pass = value; }
        }
        /// <summary>
        /// Like oper_date, modify_date is a non-nullable DateTime that reads DateTime.MinValue
        /// until set, while most other dates in this record are nullable.
        /// </summary>
        private DateTime _modify_date;
        /// <summary>
        /// 修改日期（导出日期）: datetime
        /// </summary>
        public DateTime modify_date
        {
            get { return _modify_date; }
            set { _modify_date = value; }
        }
        /// <summary>
        /// This com_flag has no default and starts null, unlike the same-named field on the
        /// special-price record, which starts at "0".
        /// </summary>
        private string _com_flag;
        /// <summary>
        /// 专柜标识（0 非专柜 1 专柜）: char(1)
        /// </summary>
        public string com_flag
        {
            get { return _com_flag; }
            set { _com_flag = value; }
        }
        private string _photo;
        /// <summary>
        /// 会员照片（暂时不用）: char(33)
        /// </summary>
        public string photo
        {
            get { return _photo; }
            set { _photo = value; }
        }
        private string _memo;
        /// <summary>
        /// 备注: char(40)
        /// </summary>
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        /// <summary>
        /// father_card holds another card's number as a plain string. No reference to that card's
        /// object is kept, so cloning or changing this record never touches the main card.
        /// </summary>
        private string _father_card;
        /// <summary>
        /// 主卡的卡号: char(15)
        /// </summary>
        public string father_card
        {
            get { return _father_card; }
            set { _father_card = value; }
        }
        /// <summary>
        /// item_amt starts at 0 rather than null.
        /// </summary>
        private decimal? _item_amt = 0;
        /// <summary>
        /// 总积分: money(16,3)
        /// </summary>
        public decimal? item_amt
        {
            get { return _item_amt; }
            set { _item_amt = value; }
        }
        /// <summary>
        /// branch_no starts as an empty string, not null, so string methods can be called on it
        /// without a null check. The same holds for modify_oper_id, modify_operbranch, face_id,
        /// is_makecard and sale_way1.
        /// </summary>
        private string _branch_no=string.Empty;
        /// <summary>
        /// 门店号: char(3)
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// sav_start_date and sav_end_date bound the stored value apart from vip_start_date and
        /// vip_end_date. The class keeps no rule linking the two ranges.
        /// </summary>
        private DateTime? _sav_start_date;
        /// <summary>
        /// 储值起始有效期: datetime
        /// </summary>
        public DateTime? sav_start_date
        {
            get { return _sav_start_date; }
            set { _sav_start_date = value; }
        }
        private DateTime? _sav_end_date;
        /// <summary>
        /// 储值截止有效期: datetime
        /// </summary>
        public DateTime? sav_end_date
        {
            get { return _sav_end_date; }
            set { _sav_end_date = value; }
        }
        /// <summary>
        /// source_card_id has the same char(10) width as card_id but is a plain string with no
        /// default, set independently of it.
        /// </summary>
        private string _source_card_id;
        /// <summary>
        /// 源会员卡流水号: char(10)
        /// </summary>
        public string source_card_id
        {
            get { return _source_card_id; }
            set { _source_card_id = value; }
        }
        /// <summary>
        /// The address, annex_property and vip_spec_date fields that follow are open slots with no
        /// defaults. Their contents are whatever the setting code puts there.
        /// </summary>
        private string _vip_add1;
        /// <summary>
        /// 地址1(厂商自定义使用): char(50)
        /// </summary>
        public string vip_add1
        {
            get { return _vip_add1; }
            set { _vip_add1 = value; }
        }
        private string _vip_add2;
        /// <summary>
        /// 地址2(厂商自定义使用): char(50)
        /// </summary>
        public string vip_add2
        {
            get { return _vip_add2; }
            set { _vip_add2 = value; }
        }
        private string _annex_property1;
        /// <summary>
        /// 保留属性1(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property1
        {
            get { return _annex_property1; }
            set { _annex_property1 = value; }
        }
        private string _annex_property2;
        /// <summary>
        /// 保留属性2(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property2
        {
            get { return _annex_property2; }
            set { _annex_property2 = value; }
        }
        private string _annex_property3;
        /// <summary>
        /// 保留属性3(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property3
        {
            get { return _annex_property3; }
            set { _annex_property3 = value; }
        }
        private string _annex_property4;
        /// <summary>
        /// 保留属性4(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property4
        {
            get { return _annex_property4; }
            set { _annex_property4 = value; }
        }
        private string _annex_property5;
        /// <summary>
        /// 保留属性5(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property5
        {
            get { return _annex_property5; }
            set { _annex_property5 = value; }
        }
        private string _annex_property6;
        /// <summary>
        /// 保留属性6(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property6
        {
            get { return _annex_property6; }
            set { _annex_property6 = value; }
        }
        private string _annex_property7;
        /// <summary>
        /// 保留属性7(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property7
        {
            get { return _annex_property7; }
            set { _annex_property7 = value; }
        }
        private string _annex_property8;
        /// <summary>
        /// 保留属性8(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property8
        {
            get { return _annex_property8; }
            set { _annex_property8 = value; }
        }
        private string _annex_property9;
        /// <summary>
        /// 保留属性9(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property9
        {
            get { return _annex_property9; }
            set { _annex_property9 = value; }
        }
        private string _annex_property10;
        /// <summary>
        /// 保留属性10(厂商自定义使用): char(50)
        /// </summary>
        public string annex_property10
        {
            get { return _annex_property10; }
            set { _annex_property10 = value; }
        }
        private string _picture_type;
        /// <summary>
        /// 照片文件名(厂商自定义使用): char(50)
        /// </summary>
        public string picture_type
        {
            get { return _picture_type; }
            set { _picture_type = value; }
        }
        private DateTime? _vip_spec_date1;
        /// <summary>
        /// 保留日期属性1(厂商自定义使用): datetime
        /// </summary>
        public DateTime? vip_spec_date1
        {
            get { return _vip_spec_date1; }
            set { _vip_spec_date1 = value; }
        }
        private DateTime? _vip_spec_date2;
        /// <summary>
        /// 保留日期属性2(厂商自定义使用): datetime
        /// </summary>
        public DateTime? vip_spec_date2
        {
            get { return _vip_spec_date2; }
            set { _vip_spec_date2 = value; }
        }
        private DateTime? _vip_spec_date3;
        /// <summary>
        /// 保留日期属性3(厂商自定义使用): datetime
        /// </summary>
        public DateTime? vip_spec_date3
        {
            get { return _vip_spec_date3; }
            set { _vip_spec_date3 = value; }
        }
        private string _bth_flag;
        /// <summary>
        /// 阳历农历(0公1农)(厂商自定义使用): char(1)
        /// </summary>
        public string bth_flag
        {
            get { return _bth_flag; }
            set { _bth_flag = value; }
        }
        private string _vip_credentials;
        /// <summary>
        /// 证件类型(厂商自定义使用): char(30)
        /// </summary>
        public string vip_credentials
        {
            get { return _vip_credentials; }
            set { _vip_credentials = value; }
        }
        private string _vip_work;
        /// <summary>
        /// 工作年限(厂商自定义使用): char(30)
        /// </summary>
        public string vip_work
        {
            get { return _vip_work; }
            set { _vip_work = value; }
        }
        private string _vip_intent;
        /// <summary>
        /// 意向(厂商自定义使用): char(30)
        /// </summary>
        public string vip_intent
        {
            get { return _vip_intent; }
            set { _vip_intent = value; }
        }
        private string _pur_hobbies;
        /// <summary>
        /// 购物兴趣(厂商自定义使用): char(30)
        /// </summary>
        public string pur_hobbies
        {
            get { return _pur_hobbies; }
            set { _pur_hobbies = value; }
        }
        private string _characteristics;
        /// <summary>
        /// 特性(厂商自定义使用): char(30)
        /// </summary>
        public string characteristics
        {
            get { return _characteristics; }
            set { _characteristics = value; }
        }
        private string _vip_trade;
        /// <summary>
        /// 客户行业(厂商自定义使用): char(30)
        /// </summary>
        public string vip_trade
        {
            get { return _vip_trade; }
            set { _vip_trade = value; }
        }
        private string _vip_rem;
        /// <summary>
        /// 客户经理备注(厂商自定义使用): char(30)
        /// </summary>
        public string vip_rem
        {
            get { return _vip_rem; }
            set { _vip_rem = value; }
        }
        /// <summary>
        /// oper_id_make, oper_id_gi and order_man share the char(7) width of oper_id. oper_id_name
        /// is a separate string and is not looked up from any of them.
        /// </summary>
        private string _oper_id_make;
        /// <summary>
        /// 制卡人(厂商自定义使用): char(7)
        /// </summary>
        public string oper_id_make
        {
            get { return _oper_id_make; }
            set { _oper_id_make = value; }
        }
        private DateTime? _oper_date_make;
        /// <summary>
        /// 制卡日期(厂商自定义使用): datetime
        /// </summary>
        public DateTime? oper_date_make
        {
            get { return _oper_date_make; }
            set { _oper_date_make = value; }
        }
        private DateTime? _oper_date_gi;
        /// <summary>
        /// 发卡日期(厂商自定义使用): datetime
        /// </summary>
        public DateTime? oper_date_gi
        {
            get { return _oper_date_gi; }
            set { _oper_date_gi = value; }
        }
        private string _oper_id_gi;
        /// <summary>
        /// 发卡人(厂商自定义使用): char(7)
        /// </summary>
        public string oper_id_gi
        {
            get { return _oper_id_gi; }
            set { _oper_id_gi = value; }
        }
        private string _oper_id_name;
        /// <summary>
        /// 操作员名称: char(30)
        /// </summary>
        public string oper_id_name
        {
            get { return _oper_id_name; }
            set { _oper_id_name = value; }
        }
        private string _order_man;
        /// <summary>
        /// 预审员(厂商自定义使用): char(7)
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }
        private string _modify_oper_id=string.Empty;
        /// <summary>
        /// 修改操作员: char(7)
        /// </summary>
        public string modify_oper_id
        {
            get { return _modify_oper_id; }
            set { _modify_oper_id = value; }
        }
        private string _modify_operbranch = string.Empty;
        /// <summary>
        /// 操作员所在门店号: char(3)
        /// </summary>
        public string modify_operbranch
        {
            get { return _modify_operbranch; }
            set { _modify_operbranch = value; }
        }
        /// <summary>
        /// The four sale dates are separate nullable fields. Nothing here moves them along when a
        /// new sale happens, so the caller must keep first, second, third and last in order.
        /// </summary>
        private DateTime? _saledate_one;
        /// <summary>
        /// 第一次消费的时间: datetime
        /// </summary>
        public DateTime? saledate_one
        {
            get { return _saledate_one; }
            set { _saledate_one = value; }
        }
        private DateTime? _saledate_two;
        /// <summary>
        /// 第二次消费的时间: datetime
        /// </summary>
        public DateTime? saledate_two
        {
            get { return _saledate_two; }
            set { _saledate_two = value; }
        }
        private DateTime? _saledate_three;
        /// <summary>
        /// 第三次消费的时间: datetime
        /// </summary>
        public DateTime? saledate_three
        {
            get { return _saledate_three; }
            set { _saledate_three = value; }
        }
        private DateTime? _saledate_last;
        /// <summary>
        /// 最近消费时间: datetime
        /// </summary>
        public DateTime? saledate_last
        {
            get { return _saledate_last; }
            set { _saledate_last = value; }
        }
        private string _face_id = string.Empty;
        /// <summary>
        /// 人脸ID，当选择启用人脸  卡参数23时，进行保存人脸ID: char(50)
        /// </summary>
        public string face_id
        {
            get { return _face_id; }
            set { _face_id = value; }
        }
        /// <summary>
        /// type_name, sale_way, discount, acc_flag, acc_amt, sale_amt, price_type and item_flag sit
        /// on the member record next to card_type. Each is stored on its own, and none is
        /// recomputed when card_type changes.
        /// </summary>
        private string _type_name;
        /// <summary>
        /// 卡类型名称: char(40)
        /// </summary>
        public string type_name
        {
            get { return _type_name; }
            set { _type_name = value; }
        }
        private string _sale_way;
        /// <summary>
        /// 卡使用方式: char(1)
        /// </summary>
        public string sale_way
        {
            get { return _sale_way; }
            set { _sale_way = value; }
        }
        private decimal _discount;
        /// <summary>
        /// 卡折扣: money(8,3)
        /// </summary>
        public decimal discount
        {
            get { return _discount; }
            set { _discount = value; }
        }
        /// <summary>
        /// acc_flag and saving_flag default to "0" rather than null, so a new record already
        /// carries that code in both.
        /// </summary>
        private string _acc_flag = "0";
        /// <summary>
        /// 是否产生积分: char(1)
        /// </summary>
        public string acc_flag
        {
            get { return _acc_flag; }
            set { _acc_flag = value; }
        }
        private decimal _acc_amt;
        /// <summary>
        /// 会员卡储值充值达到多少积分: money(16,3)
        /// </summary>
        public decimal acc_amt
        {
            get { return _acc_amt; }
            set { _acc_amt = value; }
        }
        private decimal _sale_amt;
        /// <summary>
        /// 会员卡消费达到多少积分: money(16,3)
        /// </summary>
        public decimal sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        /// <summary>
        /// limit_times is a nullable decimal mapped to a money(16,0) column, so only whole amounts
        /// survive in that column.
        /// </summary>
        private decimal? _limit_times;
        /// <summary>
        /// 他行合计累计使用总额度: money(16,0)
        /// </summary>
        public decimal? limit_times
        {
            get { return _limit_times; }
            set { _limit_times = value; }
        }
        /// <summary>
        /// ic_type is meant to hold one of the single letters in its summary, but the setter
        /// accepts any string.
        /// </summary>
        private string _ic_type;
        /// <summary>
        /// 标识卡的类型,是电子卡(E)还是预制卡(F)还是发行卡(I): char(1)
        /// </summary>
        public string ic_type
        {
            get { return _ic_type; }
            set { _ic_type = value; }
        }
        private string _saving_flag = "0";
        /// <summary>
        /// 是否充值活的积分标记: char(1)
        /// </summary>
        public string saving_flag
        {
            get { return _saving_flag; }
            set { _saving_flag = value; }
        }
        /// <summary>
        /// price_type is a plain int that starts at 0.
        /// </summary>
        private int _price_type;
        /// <summary>
        /// 价格类型: int
        /// </summary>
        public int price_type
        {
            get { return _price_type; }
            set { _price_type = value; }
        }
        private string _item_flag;
        /// <summary>
        /// 积分类型: char(1)
        /// </summary>
        public string item_flag
        {
            get { return _item_flag; }
            set { _item_flag = value; }
        }
        /// <summary>
        /// update_acc and update_amt are nullable, so a change that was never set (null) stays
        /// distinct from an explicit zero change.
        /// </summary>
        private decimal? _update_acc;
        /// <summary>
        /// 变化积分: money(16,3)
        /// </summary>
        public decimal? update_acc
        {
            get { return _update_acc; }
            set { _update_acc = value; }
        }
        private decimal? _update_amt;
        /// <summary>
        /// 变化储值金额: money(16,3)
        /// </summary>
        public decimal? update_amt
        {
            get { return _update_amt; }
            set { _update_amt = value; }
        }
        /// <summary>
        /// send_amt is non-nullable and reads 0 until set, while its start and end dates below are
        /// nullable.
        /// </summary>
        private decimal _send_amt;
        /// <summary>
        /// 导出导入储值: money(16,3)
        /// </summary>
        public decimal send_amt
        {
            get { return _send_amt; }
            set { _send_amt = value; }
        }
        private DateTime? _send_start_date;
        /// <summary>
        /// 导出导入储值开始时间: datetime
        /// </summary>
        public DateTime? send_start_date
        {
            get { return _send_start_date; }
            set { _send_start_date = value; }
        }
        private DateTime? _send_end_date;
        /// <summary>
        /// 导出导入截至时间: datetime
        /// </summary>
        public DateTime? send_end_date
        {
            get { return _send_end_date; }
            set { _send_end_date = value; }
        }
        private string _open_id;
        /// <summary>
        /// 微信联盟唯一ID: char(10)
        /// </summary>
        public string open_id
        {
            get { return _open_id; }
            set { _open_id = value; }
        }
        private string _sale_man;
        /// <summary>
        /// 会员联系人: char(10)
        /// </summary>
        public string sale_man
        {
            get { return _sale_man; }
            set { _sale_man = value; }
        }
        /// <summary>
        /// remain_amt and last_remain_amt are non-nullable decimals that start at 0.
        /// </summary>
        private decimal _remain_amt;
        /// <summary>
        /// 比重点提前消费  money(16,3)
        /// </summary>
        public decimal remain_amt
        {
            get { return _remain_amt; }
            set { _remain_amt = value; }
        }
        private decimal _last_remain_amt;
        /// <summary>
        /// 宁波积分最后冲零的金额  money(16,3)
        /// </summary>
        public decimal last_remain_amt
        {
            get { return _last_remain_amt; }
            set { _last_remain_amt = value; }
        }

        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string baby_name;
        /// <summary>
        /// 宝宝备注
        /// </summary>
        public string baby_rem;
        /// <summary>
        /// 宝宝性别
        /// </summary>
        public string baby_sex;
        /// <summary>
        /// 宝宝生日
        /// </summary>
        public DateTime? baby_birthday;

        /// <summary>
        /// The four baby values above are public fields, not properties. Property-based Windows
        /// Forms data binding and PropertyGrid therefore do not list them, though Clone and
        /// serialization still copy them. send_sav_rate itself starts at 0.
        /// </summary>
        private decimal _send_sav_rate;
        /// <summary>
        /// 积分充值消费赠送储值比例  money(16,4)，如：0.15，则充值储值为100元时，赠送15元储值；只针对积分充值消费赠送储值。
        /// </summary>
        public decimal send_sav_rate
        {
            get { return _send_sav_rate; }
            set { _send_sav_rate = value; }
        }
        /// <summary>
        /// patch_sav_amt is nullable, while patch_use_amt, patch_sumgive_amt and patch_allcoate_amt
        /// are non-nullable and start at 0. The class does not compare the used or given amounts
        /// against the limit.
        /// </summary>
        private decimal? _patch_sav_amt;
        /// <summary>
        /// 洗浴私人定制会员额度  money(16,3)
        /// </summary>
        public decimal? patch_sav_amt
        {
            get { return _patch_sav_amt; }
            set { _patch_sav_amt = value; }
        }
        private decimal _patch_use_amt;
        /// <summary>
        /// 洗浴私人定制会员已使用额度  money(16,3)
        /// </summary>
        public decimal patch_use_amt
        {
            get { return _patch_use_amt; }
            set { _patch_use_amt = value; }
        }
        private decimal _patch_sumgive_amt;
        /// <summary>
        /// 洗浴私人定制会员累计可赠送额度  money(16,3)
        /// </summary>
        public decimal patch_sumgive_amt
        {
            get { return _patch_sumgive_amt; }
            set { _patch_sumgive_amt = value; }
        }
        private decimal _patch_allcoate_amt;
        /// <summary>
        /// 洗浴私人定制会员已赠送额度  money(16,3)
        /// </summary>
        public decimal patch_allcoate_amt
        {
            get { return _patch_allcoate_amt; }
            set { _patch_allcoate_amt = value; }
        }

        #endregion

        /// <summary>
        /// 最低消费金额  money(16,2)
        /// </summary>   
        public decimal min_saleamt { get; set; }
  
        /// <summary>
        /// 最大超额额度(可以超过会员信用额度) money(16,0)
        /// </summary>   
        public decimal max_excamt { get; set; }
        
        /// <summary>
        /// 不打印小票 money(16,4)
        /// </summary>   
         public decimal d_max_excamt { get; set; }
       
        /// <summary>
        /// 制卡类型: char(1)
        /// </summary>
        private string _is_makecard = string.Empty;
        /// <summary>
        /// The summary above documents the private field _is_makecard, so XML documentation shows
        /// it on the field rather than on this property. The value starts as an empty string.
        /// </summary>
        public string is_makecard
        {
            get { return _is_makecard; }
            set { _is_makecard = value; }
        }

        /// <summary>
        /// 进行浅复制对象
        /// </summary>
        /// <returns>浅复制的对象</returns>
        public Object Clone()
        {
            // MemberwiseClone copies every field, inherited BaseEntity fields included. The
            // members declared here are all strings, value types or nullables, so the copy can be
            // edited without affecting the original. Any reference-type fields from BaseEntity
            // would be shared between both objects.
            return this.MemberwiseClone();
        }

        
        /// <summary>
        /// sale_way1 starts as an empty string, whereas sale_way starts null.
        /// </summary>
        private string _sale_way1 = string.Empty;
        /// <summary>
        /// 卡使用方式1: char(1)
        /// </summary>
        public string sale_way1
        {
            get { return _sale_way1; }
            set { _sale_way1 = value; }
        }

        /// <summary>
        /// bindwx_ext is a plain flag that starts false. As a field of a [Serializable] class, it
        /// is serialized and cloned with the rest.
        /// </summary>
        private bool _bindwx_ext = false;
        public bool bindwx_ext
        {
            get { return _bindwx_ext; }
            set { _bindwx_ext = value; }
        }
    }
}
