/*
 * Holds process-wide settings for the points and discount rules as static auto-properties, so
 * every caller on every thread reads and writes the same values for the life of the process.
 * Nothing here loads, checks or locks them. Until other code assigns them, strings and lists are
 * null, numbers are zero and the flags are false.
 */
using System;
using System.Collections.Generic;

namespace JALVINO.NorraNix.Models
{
    /// <summary>
    /// Static, so it cannot be instantiated, and values assigned by one caller are what every other
    /// caller sees.
    /// </summary>
    public static class GAccParam
    {
        public static String ls_vip_spce_price { get; set; }//允许卡号特价优惠
        public static String ls_vip_price { get; set; }//指定生日价格
        public static String payway_integral { get; set; }//积分支付方式
        public static Decimal ln_bytiem_limit { get; set; }//POS机收银次数限制
        public static Decimal ln_bytiem_score { get; set; }//次数积分兑换
        public static String ls_tj { get; set; }//卡自动升级
        public static String ls_cs { get; set; }//卡自动升级
        public static Decimal ln_scale { get; set; }//卡自动升级
        public static String ls_value { get; set; }//卡自动升级
        public static String ls_pos_acc_int { get; set; }//POS机会员商品折扣是否积分
        public static String ls_temp { get; set; }//POS机会员商品折扣是否积分

        public static Decimal ldec_child_jf { get; set; }//子机,
        public static Decimal ldec_father_jf { get; set; }//子机,

        public static string pos_use_bank_card { get; set; }//是否允许使用银行卡
        public static string pos_use_sav_noacc { get; set; }
        public static string pos_use_shp_noacc { get; set; }
        public static string pos_vip_auto_int { get; set; }
        /// <summary>
        /// Stored as int, unlike the decimal points fields.
        /// </summary>
        public static int pos_vip_auto_int_dec { get; set; }
        public static string ls_consume_type { get; set; }
        public static string ls_pos_record_vip { get; set; }
        public static string ls_acc_flag { get; set; }
        public static int li_clslen { get; set; }
        public static string ls_max_mult { get; set; }
        public static string ls_lessrate_flag { get; set; }
        public static string pos_vip_birthmonth { get; set; }//生日月份积分乘以倍数
        public static string pos_vip_birthmonth_v { get; set; }//生日月份积分乘以倍数  积分倍数
        public static string ls_multi_birthday { get; set; }
        public static string pos_vip_multiple { get; set; } //月份/节假日积分  
        public static string pos_vip_multi_month { get; set; }  //月份/节假日积分  月份及倍数

        public static string pos_vip_weekn_double { get; set; } //周一到周五积分加倍
        public static string pos_vip_multi_week { get; set; }   //月份/节假日积分  星期几及倍数

        public static string pos_vip_date_range { get; set; } //指定日期段加倍
        /// <summary>
        /// The date bounds are kept as strings, so any parsing into dates is left to the code that
        /// reads them.
        /// </summary>
        public static string ls_daterange_s { get; set; }     //开始日期
        public static string ls_daterange_e { get; set; }     //结束日期
        /// <summary>
        /// A decimal multiplier, kept apart from the string bounds above.
        /// </summary>
        public static Decimal ld_daterange { get; set; }    //日期段倍数

        public static String vipday_mode { get; set; }
        public static String vipday_value { get; set; }
        public static Decimal vipday_acc { get; set; }


        /// <summary>
        /// 是否已经初始化,初始化完成后才允许保存积分账面
        /// </summary>
        public static bool InitFlag { get; set; }
        /// <summary>
        /// 数据库连接是否成功
        /// </summary>
        public static bool IsConnectServer { get; set; }

        /// <summary>
        /// Null until assigned, so callers must check before enumerating it.
        /// </summary>
        public static List<t_rm_vip_set> listVipSet { get; set; }

        /// <summary>
        /// Also null until assigned.
        /// </summary>
        public static List<t_pc_price_flow> listPriceFlow { get; set; }
        /// <summary>
        /// 最后一次积分规则数据变动时间
        /// </summary>
        public static DateTime? LastVipSetChange { get; set; }


    }
}
