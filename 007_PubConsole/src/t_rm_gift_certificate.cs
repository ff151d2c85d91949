/*
 * Models one issued coupon with its number, type, amount, validity, issuing and paying details,
 * item scope and source platform. Most members are plain get/set. Two are read-only and derived on
 * each read: one takes the name from the attached type object, and one turns the platform number
 * into display text. Clone makes a shallow copy that shares the attached type object with the
 * original.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 礼品券
    /// </summary>
    public class t_rm_gift_certificate
    {
        /// <summary>
        /// The empty constructor leaves most reference fields null. The exceptions are card_id and
        /// the string fields declared with string.Empty near the end of the class;
        /// _allow_offline_promotion starts true.
        /// </summary>
        public t_rm_gift_certificate()
        {
        }

        private string _giftcert_no;
        private string _gift_type;
        /// <summary>
        /// gift_money is nullable, so a coupon can have no amount at all, which is distinct from an
        /// amount of zero.
        /// </summary>
        private Nullable<decimal> _gift_money;
        private string _oper_id;
        private Nullable<DateTime> _oper_date;
        private string _status;
        private Nullable<DateTime> _begin_date;
        private Nullable<DateTime> _end_date;
        private string _send_branch;
        private string _flow_no;
        private string _pay_oper;
        private Nullable<DateTime> _pay_date;
        private string _pay_branch;
        private string _memo;
        private string _memo1;
        /// <summary>
        /// card_id is the only early field that starts as an empty string rather than null.
        /// </summary>
        private string _card_id = string.Empty;//会员卡号
        /// <summary>
        /// valid_days, dayafter_use and use_amt start at zero, and nothing here derives one from
        /// another.
        /// </summary>
        private int _valid_days;
        private int _dayafter_use;
        private decimal _use_amt;
        /// <summary>
        /// 优惠券
        /// </summary>
        public string giftcert_no
        {
            get { return _giftcert_no; }
            set { _giftcert_no = value; }

        }
        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string gift_type
        {
            get { return _gift_type; }
            set { _gift_type = value; }

        }

        /// <summary>
        /// 金额
        /// </summary>
        public Nullable<decimal> gift_money
        {
            get { return _gift_money; }
            set { _gift_money = value; }

        }

        /// <summary>
        ///发行人
        /// </summary>
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }

        }

        /// <summary>
        /// 发行时间
        /// </summary>
        public Nullable<DateTime> oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 状态
        /// </summary>

        public string status
        {
            get { return _status; }
            set { _status = value; }

        }
        public Nullable<DateTime> begin_date
        {
            get { return _begin_date; }
            set { _begin_date = value; }

        }
        public Nullable<DateTime> end_date
        {
            get { return _end_date; }
            set { _end_date = value; }

        }

        public string send_branch
        {
            get { return _send_branch; }
            set { _send_branch = value; }
        }
        public string flow_no
        {
            get { return _flow_no; }
            set { _flow_no = value; }

        }
        public string pay_oper
        {
            get { return _pay_oper; }
            set { _pay_oper = value; }

        }
        public Nullable<DateTime> pay_date
        {
            get { return _pay_date; }
            set { _pay_date = value; }

        }
        public string pay_branch
        {
            get { return _pay_branch; }
            set { _pay_branch = value; }
        }
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        public string memo1
        {
            get { return _memo1; }
            set { _memo1 = value; }
        }

        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        /// <summary>
        /// Links the coupon to its type record. It may be null, and gift_type_name allows for that.
        /// </summary>
        private t_rm_gift_type _typeInfo;
        public t_rm_gift_type TypeInfo
        {
            get { return _typeInfo; }
            set { _typeInfo = value; }
        }

        public string vmplan_no
        {
            get { return _vmplan_no; }
            set { _vmplan_no = value; }
        }

        public string bag_no
        {
            get { return _bag_no; }
            set { _bag_no = value; }
        }

        public string sale_flow_no
        {
            get { return _sale_flow_no; }
            set { _sale_flow_no = value; }
        }

        public int valid_days
        {
            get { return _valid_days; }
            set { _valid_days = value; }
        }

        public int dayafter_use
        {
            get { return _dayafter_use; }
            set { _dayafter_use = value; }
        }
        public decimal use_amt
        {
            get { return _use_amt; }
            set { _use_amt = value; }
        }
        public string gift_msg
        {
            get { return _gift_msg; }
            set { _gift_msg = value; }
        }

        /// <summary>
        /// Returns the linked type's name, or an empty string when no type is attached. It can
        /// still return null if the type is present but its own name is null.
        /// </summary>
        public string gift_type_name
        {
            get
            {
                if (TypeInfo != null)
                {
                    return TypeInfo.gift_type_name;
                }
                else
                {
                    return "";
                }
            }
        }

        public string is_use
        {
            get { return _is_use; }
            set { _is_use =value; }
        }

        /// <summary>
        /// These auto-properties start as null, unlike the string fields declared with string.Empty
        /// below.
        /// </summary>
        public string giftcert_id { get; set; }

        public string itemselected { get; set; }

        public string itembrandnos { get; set; }

        public string itemsingletypes { get; set; }

        public string itemtypes { get; set; }

        /// <summary>
        /// 允许线下线上同时使用 true=允许 false=禁止
        /// </summary>
        public bool allow_offline_promotion
        {
            // Returns true on a new coupon, because its backing field is initialised to true
            // below.
            get { return _allow_offline_promotion; }
            set { _allow_offline_promotion = value; }
        }

        /// <summary>
        /// platform starts at 0, which GetPlatformText maps to an empty string.
        /// </summary>
        private int _platform;

        public int platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        /// <summary>
        /// 将平台编号转换为文本显示
        /// </summary>
        private string GetPlatformText(int platformValue)
        {
            // Maps 1, 2 and 3 to three platform names. Every other value, including 0 and
            // negatives, gives an empty string; for example, platform 4 shows as blank.
            switch (platformValue)
            {
                case 1:
                    return "微商店";
                case 2:
                    return "支付宝";
                case 3:
                    return "抖音";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Recomputes the text on every read from the current platform, so it always follows a
        /// later change to platform.
        /// </summary>
        public string platformval
        {
            get { return GetPlatformText(this.platform); }
        }

        /// <summary>
        /// These fields back properties declared higher up. C# allows fields to be declared after
        /// the members that use them.
        /// </summary>
        private string _vmplan_no = string.Empty;
        private string _bag_no = string.Empty;
        private string _sale_flow_no = string.Empty;
        private string _gift_msg = string.Empty;
        private string _is_use = string.Empty;
        private bool _allow_offline_promotion = true; // 默认允许活动

        /// <summary>
        /// giftcert_uid has no initializer and starts null.
        /// </summary>
        public string giftcert_uid { get; set; }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies field values, so the copy shares the same TypeInfo object.
        /// Changing that type through the copy changes it for the original too.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
