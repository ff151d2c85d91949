/*
 * Describes a coupon type: its name and flags, its scope and threshold text, item include and
 * exclude lists, a branch list and usage limits. The constructor makes Items and ExtItems empty
 * lists and sets four strings to empty. ExtItemNames and Branches stay null, so code that reads
 * those two must check for null first.
 */
using System.Collections.Generic;

namespace PubConsole
{
    public class t_rm_gift_type
    {
        public t_rm_gift_type()
        {
            Items = new List<string>();
            ExtItems = new List<string>();
            ConsumeRange = string.Empty;
            ApplyCondition = string.Empty;

            gift_type = string.Empty;
            iorgi_flag = string.Empty;
        }

        public string gift_type_id { get; set; }
        public string gift_type_name { get; set; }
        public string type_flag { get; set; }
        public string gift_range { get; set; }
        public string gift_cond { get; set; }
        /// <summary>
        /// gift_sum is a decimal starting at zero. The string flags around it start null.
        /// </summary>
        public decimal gift_sum { get; set; }
        public string not_giftflag { get; set; }
        public string not_promotion_item { get; set; }
        public string not_spec_item { get; set; }

        /// <summary>
        /// 1-一次性、2-多次性
        /// </summary>
        public string gift_type { get; set; }

        /// <summary>
        /// 使用范围
        /// </summary>
        public string ConsumeRange { get; set; }
        /// <summary>
        /// 申请门槛
        /// </summary>
        public string ApplyCondition { get; set; }

        /// <summary>
        /// 优惠券使用商品编号
        /// </summary>
        public List<string> Items { get; set; }
        /// <summary>
        /// 优惠券不适用商品编号
        /// </summary>
        public List<string> ExtItems { get; set; }

        /// <summary>
        /// 优惠券不适用商品名称
        /// </summary>
        public List<string> ExtItemNames { get; set; }
        
        /// <summary>
        /// 优惠券使用门店编码
        /// </summary>
        public List<string> Branches { get; set; }

        /// <summary>
        /// 原价使用标记
        /// </summary>
        public string iorgi_flag { get; set; }

        /// <summary>
        /// vipsale_ispv and the other members the constructor does not set start as null, false or
        /// zero.
        /// </summary>
        public string vipsale_ispv { get; set; }

        /// <summary>
        /// 优惠券固定领取
        /// </summary>
        public string keep_send_lqorgift { get; set; }
        /// <summary>
        /// 允许当天重复使用
        /// </summary>
        public bool IsDoubleUse { get; set; }

        /// <summary>
        /// 每日使用
        /// </summary>
        public int EverydayUse { get; set; }
    }
}
