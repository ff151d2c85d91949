using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

namespace PubConsole
{
    public class t_bd_item_infoAI
    {
        public string Dongle_no { get; set; }

        public string Product_id { get; set; }

        public string Item_no { get; set; }

        public string Item_name { get; set; }

        public string Unit_no { get; set; }

        public string Item_size { get; set; }

        /// <summary>
        /// Decimal keeps money amounts exact, with no binary rounding.
        /// </summary>
        public decimal Sale_price { get; set; }
    }

    /// <summary>
    /// Holds the pieces of a goods-selection query; the flags say which of the string parts are
    /// applied.
    /// </summary>
    public class t_bd_item_info_select
    {
        /// <summary>
        /// 单据选货类型 0全部 1订货
        /// </summary>
        public ItemSelectType SelectType { get; set; }
        /// <summary>
        /// SELECT语
        /// </summary>
        public string StrSelect { get; set; }
        /// <summary>
        /// 是否使用Where条件
        /// </summary>
        public bool IsSelectWhere { get; set; }
        /// <summary>
        /// Where条件语句
        /// </summary>
        public string StrWhere { get; set; }
        /// <summary>
        /// 是否只显示部分记录 
        /// </summary>
        public bool IsSelectTop { get; set; }
        /// <summary>
        /// 是否SELECT后只返回第一行
        /// </summary>
        public bool IsSelectSingle { get; set; }
        /// <summary>
        /// 数据权限类型
        /// </summary>
        public string DataGrantType { get; set; }

        /// <summary>
        /// 类别数据权限
        /// </summary>
        public string ItemClsDataGrant { get; set; }

        /// <summary>
        /// 品牌数据权限
        /// </summary>
        public string ItemBrandDataGrant { get; set; }

        public string LastWhereSql { get; set; }

        public string SheetTransNo { get; set; }

        /// <summary>
        /// 商品状态标识(0 启用 1预开户 2 注销 3草稿) '
        /// </summary>
        public string ItemStatusSQL { get; set; }
        /// <summary>
        /// 商品SQL语句的字段中是否含有sale_flag字段标识
        /// </summary>
        public bool ExistsSaleFlagCol { get; set; }

        /// <summary>
        /// 是否要对供应商查询条件做like处理
        /// </summary>
        public bool SupNoLike { get; set; }

        public bool IsBranch { get; set; }
        public string StrMuCondition { get; set; }
    }

    /// <summary>
    /// Marked Serializable so instances can pass through binary serialization together with the
    /// other serializable models here.
    /// </summary>
    [Serializable]
    public class t_bd_item_subcode
    {
        /// <summary>
        /// A new sub-code counts as chosen by default; a caller must set IsChoosed to false to
        /// leave it out.
        /// </summary>
        public t_bd_item_subcode()
        {
            // Defaulting to true means every freshly built sub-code is included until someone
            // clears the flag.
            IsChoosed = true;
        }

        public string item_barcode { get; set; }

        public string item_no { get; set; }

        public string color_code { get; set; }

        public string size_code { get; set; }

        /// <summary>
        /// Nullable, so a sub-code with no batch validity date carries null rather than
        /// DateTime.MinValue; readers must check HasValue.
        /// </summary>
        public DateTime? valid_date { get; set; }
        public DateTime? produce_date { get; set; }
        public string color_name { get; set; }

        public string size_name { get; set; }

        /// <summary>
        /// 是否选择了该细码
        /// </summary>
        public bool IsChoosed { get; set; }
        /// <summary>
        /// Decimal quantities allow fractional stock, for example goods sold by weight.
        /// </summary>
        public decimal stock_qty { get; set; }


        /// <summary>
        /// Nullable like the dates above; null means no shelf-life count was recorded, which is
        /// different from zero days.
        /// </summary>
        public int? valid_days { get; set; }

        /// <summary>
        /// Decimal, so a fractional actual quantity is allowed just as with stock_qty.
        /// </summary>
        public decimal real_qty { get; set; }
    }

    [Serializable]
    public class t_promote_info
    {
        public string Dongle_no { get; set; }

        public string Product_id { get; set; }

        public string Plan_no { get; set; }

        public string Rule_no { get; set; }

        /// <summary>
        /// Unlike t_pub_plan_flow, the dates here are not nullable, so an unset value is
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime Work_date { get; set; }

        public DateTime begin_date { get; set; }

        public DateTime End_date { get; set; }

        public string week { get; set; }

        public string is_time { get; set; }

        public string time_begin { get; set; }

        public string Time_end { get; set; }

        public string vip_type { get; set; }
    }

    [Serializable]
    public class t_promote_item_detail
    {
        public string Dongle_no { get; set; }

        public string Product_id { get; set; }

        public string Plan_no { get; set; }

        public string Item_no { get; set; }

        public decimal Item_qty { get; set; }

        public decimal Sale_price { get; set; }
    }

    /// <summary>
    /// Description: 礼品类型
    /// </summary>
    public class t_pub_gift_type:BaseEntity, ICloneable
    {
        /// <summary>
        ///礼品ID
        /// </summary>
        public string gift_type_id { get; set; }
        /// <summary>
        ///礼品名称
        /// </summary>
        public string gift_type_name { get; set; }
        /// <summary>
        ///有效标志:1－ 启用 0－暂停
        /// </summary>
        public string type_flag { get; set; }
        /// <summary>
        ///适用范围:1－ 仅全场 2－全场及限部分商品,3－仅指定商品,4－仅指定三级分类下商品
        /// </summary>
        public string gift_range { get; set; }
        /// <summary>
        ///消费条件（1,2,3)
        /// </summary>
        public string gift_cond { get; set; }
        /// <summary>
        ///消费总金额
        /// </summary>
        public decimal gift_sum { get; set; }
        /// <summary>
        ///是否剔除非促销商品(Y,N)
        /// </summary>
        public string not_giftflag { get; set; }
        /// <summary>
        ///不参加活动商品(1,2,3)
        /// </summary>
        public string not_promotion_item { get; set; }
        /// <summary>
        ///礼品分类(限用代金券)
        /// </summary>
        public string gift_class_id { get; set; }
        /// <summary>
        ///礼品类型(0-通用 1-赔偿)
        /// </summary>
        public string gift_type { get; set; }
        /// <summary>
        ///适用门店范围（1同组织 2同渠道）
        /// </summary>
        public string iorgi_flag { get; set; }
        /// <summary>
        ///是否允许与其他优惠叠加(Y,N)
        /// </summary>
        public string double_use { get; set; }
        /// <summary>
        ///剔除特定商品(Y,N)
        /// </summary>
        public string not_spec_item { get; set; }
        /// <summary>
        ///vip专享(Y,N)
        /// </summary>
        public string vipsale_ispv { get; set; }
        /// <summary>
        ///是否重发(Y,N)
        /// </summary>
        public string keep_send_lqorgift { get; set; }

        /// <summary>
        /// Plain int, so zero is the value when nothing is assigned.
        /// </summary>
        public int everyday_usernum { get; set; }

        public string ConsumeRange { get; set; }

        /// <summary>
        /// 适用条件(1,2,3)
        /// </summary>
        public string ApplyCondition { get; set; }

        /// <summary>
        /// Starts as an empty list in the constructor and is shared, not copied, by Clone.
        /// </summary>
        public List<string> Items { get; set; }

        /// <summary>
        /// Starts as an empty list in the constructor and is shared, not copied, by Clone.
        /// </summary>
        public List<string> ExtItems { get; set; }

        /// <summary>
        /// New instances start with empty Items and ExtItems lists and empty strings in
        /// ConsumeRange, ApplyCondition, gift_type and iorgi_flag, so code reading these never
        /// meets null unless a caller assigns null afterwards. Other string members are not
        /// initialised and stay null.
        /// </summary>
        public t_pub_gift_type()
        {
            // Both lists start empty rather than null, so callers can add to them or enumerate
            // them straight away.
            Items = new List<string>();
            ExtItems = new List<string>();

            ConsumeRange = String.Empty;
            ApplyCondition = String.Empty;
            
            gift_type = String.Empty;
            iorgi_flag = String.Empty;
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so a clone shares the same Items and ExtItems list
            // instances with its source; adding to or removing from either list on the clone
            // changes the original too. Assign new lists on the clone before editing them
            // independently.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Description: 礼品适用门店
    /// </summary>
    public class t_pub_gift_type_branch:BaseEntity, ICloneable
    {
        /// <summary>
        ///礼品ID
        /// </summary>
        public string gift_type_id { get; set; }
        /// <summary>
        ///门店
        /// </summary>
        public string use_branch { get; set; }

        /// <summary>
        /// Every member is a string, so this shallow copy produces a fully separate object.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Description: 活动礼品剔除商品(不适用的商品)
    /// </summary>
    public class t_pub_gift_type_extitem:BaseEntity, ICloneable
    {
        /// <summary>
        ///礼品ID
        /// </summary>
        public string gift_type_id { get; set; }
        /// <summary>
        ///剔除商品
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// Every member is a string, so this shallow copy produces a fully separate object.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Description: 礼券表
    /// </summary>
    public class t_pub_gift_certificate :BaseEntity, ICloneable
    {
        /// <summary>
        ///礼券号
        /// </summary>
        public string giftcert_no { get; set; }
        /// <summary>
        ///礼券金额
        /// </summary>
        public decimal gift_money { get; set; }
        /// <summary>
        ///经手人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        ///操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        ///状态(01:已发行02:已领取03:已使用04:无效)
        /// </summary>
        public string status { get; set; }
        /// <summary>
        ///开始日期
        /// </summary>
        public DateTime? begin_date { get; set; }
        /// <summary>
        ///结束日期
        /// </summary>
        public DateTime? end_date { get; set; }
        /// <summary>
        ///发行门店
        /// </summary>
        public string send_branch { get; set; }
        /// <summary>
        ///礼品类型
        /// </summary>
        public string gift_type { get; set; }
        /// <summary>
        ///VIP卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        ///备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        ///备注1
        /// </summary>
        public string memo1 { get; set; }
        /// <summary>
        ///0-自动发放1-人工发放
        /// </summary>
        public string source_type { get; set; }

        /// <summary>
        /// Members are strings, decimals and nullable dates, so the shallow copy shares no mutable
        /// state with the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    #region t_pub_plan_detail


    /// <summary>
    ///促销方案详细条件
    /// </summary>
    [Serializable]
    public class t_pub_plan_detail:BaseEntity, ICloneable
    {
        #region Model
        /// <summary>
        ///促销单号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        ///行号
        /// </summary>
        public int row_id { get; set; }
        /// <summary>
        ///引用参数
        /// </summary>
        public string rule_para { get; set; }
        /// <summary>
        ///参数内容
        /// </summary>
        public string rule_val { get; set; }

        /// <summary>
        /// Members are strings and an int, so the shallow copy is fully independent of the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion Model

    }
    #endregion  Model

    #region t_pub_plan_sendext
    /// <summary>
    ///活动实做赠送分录
    /// </summary>
    [Serializable]
    public class t_pub_plan_sendext:BaseEntity, ICloneable
    {
        #region Model

        public string plan_no { get; set; }

        public int row_id { get; set; }

        public string item_flag { get; set; }

        public string item_no { get; set; }

        public decimal qty { get; set; }

        public decimal amt { get; set; }

        public string valid_day_mode { get; set; }

        /// <summary>
        /// A plain int, so when no validity day count is given it reads as zero, not as missing.
        /// </summary>
        public int valid_day { get; set; }

        /// <summary>
        /// Nullable; null means no fixed start date was set for this gift line.
        /// </summary>
        public DateTime? valid_begin_date { get; set; }

        public DateTime? valid_end_date { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public decimal sale_price { get; set; }

        public int start_day { get; set; }

        public string is_Specsav { get; set; }

        public string send_Specsav { get; set; }

        /// <summary>
        /// 赠送模式
        /// 0  赠送金额内
        /// 1  加价购
        /// </summary>
        public string check_cls { get; set; }

        /// <summary>
        /// 付款比例
        /// </summary>
        public decimal pay_rate { get; set; }

        /// <summary>
        /// Members are value types, nullable dates and strings, so changing the clone never affects
        /// the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion Model

    }
    #endregion  Model

    #region t_pub_plan_flow


    /// <summary>
    ///促销方案
    /// </summary>
    [Serializable]
    public class t_pub_plan_flow:BaseEntity, ICloneable
    {
        #region Model

        /// <summary>
        ///促销单号
        /// </summary>
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string plan_desc { get; set; }
        /// <summary>
        ///促销规则:1赠送商品,2赠送积分,3赠送已发行礼券,4赠送团购价,6指定专柜折扣,7优惠券，8排队时间,11赠送十全十美项目,12秒杀,13赠送券
        /// </summary>
        public string rule_no { get; set; }

        /// <summary>
        /// VIP方案类型：0 普通促销 1 生日折扣 2 老带新
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        ///开始日期
        /// </summary>
        public DateTime? begin_date { get; set; }
        /// <summary>
        ///结束日期
        /// </summary>
        public DateTime? end_date { get; set; }
        /// <summary>
        ///星期(7个字符,第一个代表星期天,0表示不执行,1表示执行)
        /// </summary>
        public string week { get; set; }
        /// <summary>
        ///每天开始时间
        /// </summary>
        public string begin_time { get; set; }
        /// <summary>
        ///每天结束时间
        /// </summary>
        public string end_time { get; set; }
        /// <summary>
        ///组号(当rule_no为1 时表示某组换购商品)
        /// </summary>
        public int group_no { get; set; }
        /// <summary>
        ///商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        ///商品品牌
        /// </summary>
        public string item_brandno { get; set; }
        /// <summary>
        ///商品
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        ///专柜
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        ///消费金额/赠送门槛
        /// </summary>
        public decimal amt { get; set; }
        /// <summary>
        ///加价购金额/赠送金额
        /// </summary>
        public decimal ex_amt { get; set; }
        /// <summary>
        ///折扣
        /// </summary>
        public decimal rate { get; set; }
        /// <summary>
        /// Neither price has a doc comment; check how each is set before relying on one over the
        /// other.
        /// </summary>
        public decimal sale_price { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// 上限
        /// </summary>
        public decimal limit { get; set; }
        public decimal limit_vip { get; set; }
        public decimal ex_amt1 { get; set; }
        /// <summary>
        ///礼品赠送活动的类型ID
        /// </summary>
        public string gift_type { get; set; }

        /// <summary>
        /// Members are value types, nullable dates and strings, so the shallow copy is independent
        /// of the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion Model

    }
    #endregion  Model
}
