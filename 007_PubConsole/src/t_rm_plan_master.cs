/*
 * Holds one promotion plan's settings and running state as a mutable, serializable set of
 * properties that other code fills and reads; nothing here computes a price or evaluates a rule.
 * The constructor gives every collection an empty instance, so a newly built plan has no null
 * lists or table until a setter replaces them. Most settings are plain strings or decimals with
 * fixed defaults, and several flags are the text "0" rather than a bool. Clone makes a shallow
 * copy, so the range table and all the lists stay shared between the copy and the original.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// [Serializable] puts every field into serialized state, including the hidden backing fields
    /// of the auto-properties, so any field added here must be of a serializable type or
    /// serializing the whole plan fails.
    /// </summary>
    [Serializable]
    public class t_rm_plan_master
    {
        /// <summary>
        /// Runs for every new plan, including the one t_rm_plan_master_extend creates for itself,
        /// and allocates a DataTable and five lists for each instance.
        /// </summary>
        public t_rm_plan_master() //构造方法，对DATAGRID自动添加的列特别处理
        {
            // Columns are added by name only, so both get the default string type. A range type is
            // therefore stored as text such as "3", not as a number, and positional Rows.Add calls
            // must pass RangeType first and RangeCode second.
            this.DtMixRange = new DataTable("MixRange");
            DtMixRange.Columns.Add("RangeType");//范围类型1.品牌2.供应商3.商品4.门店
            DtMixRange.Columns.Add("RangeCode");//范围代码（1.品牌代码2.供应商代码3.商品代码4.门店代码）
            // These collections start empty so callers can Add without a null check; assigning
            // null through a setter removes that guarantee.
            this.GiftList = new List<t_rm_plan_gift>();
            this.SaveList = new List<t_rm_plan_save>();
            this.ExtItems = new List<string>();
            this.OnlItems = new List<string>();
            this.Details = new List<PlanDetail>();
        }

        #region 属性
        /// <summary>
        /// String fields default to empty rather than null, so a plan that was built but never
        /// loaded reads as empty text.
        /// </summary>
        private string _plan_no = string.Empty;//方案号
        public string plan_no//方案号
        {
            get { return this._plan_no; }
            set { this._plan_no = value; }
        }

        private string _plan_name = string.Empty;//方案名称
        public string plan_name//方案名称
        {
            get { return this._plan_name; }
            set { this._plan_name = value; }
        }
        private string _vip_type = string.Empty;//会员类型
        public string vip_type//会员类型
        {
            get { return this._vip_type; }
            set { this._vip_type = value; }
        }
        private string _range_flag = string.Empty;//范围标识
        public string range_flag//范围标识
        {
            get { return this._range_flag; }
            set { this._range_flag = value; }
        }
        private string _rule_flag = string.Empty;//规则标识
        public string rule_flag//规则标识
        {
            get { return this._rule_flag; }
            set { this._rule_flag = value; }
        }
        private string _rule_no = string.Empty;//规则号
        public string rule_no//规则号
        {
            get { return this._rule_no; }
            set { this._rule_no = value; }
        }
        private string _rule_condition = string.Empty;//规则条件
        public string rule_condition//规则条件
        {
            get { return this._rule_condition; }
            set { this._rule_condition = value; }
        }
        private string _rule_result = string.Empty;//规则结果
        public string rule_result//规则结果
        {
            get { return this._rule_result; }
            set { this._rule_result = value; }
        }
        private string _rule_describe = string.Empty;//规则描述
        public string rule_describe//规则描述
        {
            get { return this._rule_describe; }
            set { this._rule_describe = value; }
        }
        /// <summary>
        /// Held as text with default "0", not as a bool. VipNew_Flag, Plusonly, Multiple_Flag,
        /// card_limit and cross_flag follow the same pattern, so tests on all of them must compare
        /// strings.
        /// </summary>
        private string _plu_flag = "0";//POS端机器不认[1赠送/0销售]
        public string plu_flag//POS端机器不认[1赠送/0销售]
        {
            get { return this._plu_flag; }
            set { this._plu_flag = value; }
        }
        /// <summary>
        /// Defaults to -1 rather than the int default 0, so a plan whose row_id was never set reads
        /// -1.
        /// </summary>
        private int _row_id = -1;//N_ID
        public int row_id//N_ID
        {
            get { return this._row_id; }
            set { this._row_id = value; }
        }
        private string _branch_no = string.Empty;//适用门店(65)
        public string branch_no//适用门店(65)
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _confirm_date;//生效日期
        public DateTime confirm_date//生效日期
        {
            get { return this._confirm_date; }
            set { this._confirm_date = value; }
        }
        private string _buy_item = string.Empty;//购买商品
        public string Buy_Item//购买商品
        {
            get { return this._buy_item; }
            set { this._buy_item = value; }
        }
        /// <summary>
        /// One decimal holds either a quantity or an amount, and the class keeps nothing that says
        /// which.
        /// </summary>
        private decimal _buy_qty_moeny;//购买数量／金额
        public decimal Buy_Qty_Money//购买数量／金额
        {
            get { return this._buy_qty_moeny; }
            set { this._buy_qty_moeny = value; }
        }
        /// <summary>
        /// Both ends of the time window are nullable and default to null, so an unset window can be
        /// told apart from one set to a real time. Nothing here checks that the start comes before
        /// the end.
        /// </summary>
        private DateTime? _buy_start_time = null;//时间段开始时间
        public DateTime? Buy_Start_Time//时间段开始时间
        {
            get { return this._buy_start_time; }
            set { this._buy_start_time = value; }
        }
        private DateTime? _buy_end_time = null;//时间段结束时间
        public DateTime? Buy_End_Time//时间段结束时间
        {
            get { return this._buy_end_time; }
            set { this._buy_end_time = value; }
        }
        private decimal _add_qty_money;//加购数量／金额
        public decimal Add_Qty_Money//加购数量／金额
        {
            get { return this._add_qty_money; }
            set { this._add_qty_money = value; }
        }
        private decimal _result_price;//结果（特价／换购价）
        public decimal Result_Price//结果（特价／换购价）
        {
            get { return this._result_price; }
            set { this._result_price = value; }
        }
        private string _result_item = string.Empty;//结果商品(赠送商品)
        public string Result_Item//结果商品(赠送商品)
        {
            get { return this._result_item; }
            set { this._result_item = value; }
        }
        private decimal _result_item_qty;//结果商品数量(赠送商品数量)
        public decimal Result_Item_Qty//结果商品数量(赠送商品数量)
        {
            get { return this._result_item_qty; }
            set { this._result_item_qty = value; }
        }
        /// <summary>
        /// select_flag and PromoteFlag are real bools defaulting to false, unlike the text flags
        /// around them.
        /// </summary>
        private bool _select_flag;//是否选赠
        public bool select_flag//是否选赠
        {
            get { return this._select_flag; }
            set { this._select_flag = value; }
        }
        private bool _promoteFlag;//是否货源助销
        public bool PromoteFlag//是否货源助销
        {
            get { return this._promoteFlag; }
            set { this._promoteFlag = value; }
        }
        private int _group_no;//赠品分组序号
        public int Group_NO//赠品分组序号
        {
            get { return this._group_no; }
            set { this._group_no = value; }
        }
        private string _vipnew_flag = "0";//取会员最近七天｛0｝、当月｛1｝、上一月份｛2｝购买过额度
        public string VipNew_Flag//取会员最近七天｛0｝、当月｛1｝、上一月份｛2｝购买过额度
        {
            get { return this._vipnew_flag; }
            set { this._vipnew_flag = value; }
        }
        private decimal _vipnew_inqty;//取会员最近七天｛0｝、当月｛1｝
        public decimal VipnewInqty//取会员最近七天｛0｝、当月｛1｝
        {
            get { return this._vipnew_inqty; }
            set { this._vipnew_inqty = value; }
        }
        private string _mutex_plan = string.Empty;//互斥方案
        public string mutex_plan//互斥方案
        {
            get { return this._mutex_plan; }
            set { this._mutex_plan = value; }
        }
        private string _plusonly = "0";//唯一
        public string Plusonly//唯一
        {
            get { return this._plusonly; }
            set { this._plusonly = value; }
        }
        private string _no_paywaylist = string.Empty;//不参与付款方式列表
        public string no_paywaylist//不参与付款方式列表
        {
            get { return this._no_paywaylist; }
            set { this._no_paywaylist = value; }
        }
        private string _multiple_flag = "0";//多选一标识
        public string Multiple_Flag//多选一标识
        {
            get { return this._multiple_flag; }
            set { this._multiple_flag = value; }
        }
        /// <summary>
        /// These three accumulators start at 0 and are only ever written by callers; nothing in the
        /// class adds to them or resets them.
        /// </summary>
        private decimal _allSaleAmt;//期间总销售额
        public decimal AllSaleAmt//期间总销售额
        {
            get { return this._allSaleAmt; }
            set { this._allSaleAmt = value; }
        }
        private decimal _saleAmt;//期间累计范围销售额
        public decimal SaleAmt//期间累计范围销售额
        {
            get { return this._saleAmt; }
            set { this._saleAmt = value; }
        }
        private decimal _saleQty;//期间累计范围销售量
        public decimal SaleQty//期间累计范围销售量
        {
            get { return this._saleQty; }
            set { this._saleQty = value; }
        }
        /// <summary>
        /// The constructor creates this table with the name MixRange. As an auto-property it can be
        /// replaced wholesale, and Clone shares the same table instance rather than copying it, so
        /// rows added through a clone also appear in the original.
        /// </summary>
        public DataTable DtMixRange//混合范围参数
        {
            get;
            set;
        }
        private string _card_limit = "0";//是否使用原会员价
        public string card_limit//是否使用原会员价
        {
            get { return this._card_limit; }
            set { this._card_limit = value; }
        }
        private string _cross_flag = "0";//是否第二件再 t 折
        public string cross_flag//是否第二件再 t 折
        {
            get { return this._cross_flag; }
            set { this._cross_flag = value; }
        }
        private decimal _lowPriceItemDec;//满足件数中最低价商品的查询折扣率
        public decimal LowPriceItemDec
        {
            get { return this._lowPriceItemDec; }
            set { this._lowPriceItemDec = value; }
        }
        private decimal _sourceAmt;// 达到满足条件，实际满足额
        public decimal SourceAmt
        {
            get { return this._sourceAmt; }
            set { this._sourceAmt = value; }
        }
        private string _notacc_flag = string.Empty;//是否参与面积促销
        public string notacc_flag//是否参与面积促销
        {
            get { return this._notacc_flag; }
            set { this._notacc_flag = value; }
        }
        private decimal _et_give_qty;//赠送份数
        public decimal et_give_qty//赠送份数
        {
            get { return this._et_give_qty; }
            set { this._et_give_qty = value; }
        }
        /// <summary>
        /// Both flags default to false. Clone copies their current values, so a clone taken after
        /// evaluation starts with the same state.
        /// </summary>
        private bool _orgi_cond = false;//原始条件是否满足
        public bool orgi_cond//原始条件是否满足
        {
            get { return this._orgi_cond; }
            set { this._orgi_cond = value; }
        }
        private bool _orgi_compute = false;//原始条件是否满足
        public bool orgi_compute//原始条件是否满足
        {
            get { return this._orgi_compute; }
            set { this._orgi_compute = value; }
        }
        private bool _pub_flag = false;//公共变动检测比
        public bool pub_flag//公共变动检测比
        {
            get { return this._pub_flag; }
            set { this._pub_flag = value; }
        }
        private string _gift_type = string.Empty;//gift_type类型
        public string gift_type//gift_type类型
        {
            get { return this._gift_type; }
            set { this._gift_type = value; }
        }
        /// <summary>
        /// Clone copies only these references, so adding to a clone's GiftList or SaveList changes
        /// the original's list as well.
        /// </summary>
        public List<t_rm_plan_gift> GiftList { get; set; }//方案对应赠送集合
        public List<t_rm_plan_save> SaveList { get; set; }//方案可优惠集合
        public List<string> ExtItems { get; set; }//降价系列品
        public List<string> OnlItems { get; set; }//此方案为开始时间结束时间与时间段相同的特价方案，修复时间段特价是的查询后多次相同特价的BUG
        private string _plan_desc = string.Empty;//方案详细表示
        public string plan_desc//方案详细表示
        {
            get { return this._plan_desc; }
            set { this._plan_desc = value; }
        }
        /// <summary>
        /// vip_limit, limit and dLimit default to -1 instead of 0, so a plan whose limits were
        /// never set reads -1. vip_limit is a decimal, while the two counts are ints.
        /// </summary>
        private decimal _vip_limit = -1;//适用客户级别
        public decimal vip_limit//适用客户级别
        {
            get { return this._vip_limit; }
            set { this._vip_limit = value; }
        }
        private int _limit = -1;//限制次数
        public int limit//限制次数
        {
            get { return this._limit; }
            set { this._limit = value; }
        }
        private int _dLimit = -1;//每天限制次数
        public int dLimit//每天限制次数
        {
            get { return this._dLimit; }
            set { this._dLimit = value; }
        }
        private bool _itemHasLimit = false;//是否有商品策略发货限制
        public bool ItemHasLimit
        {
            get { return this._itemHasLimit; }
            set { this._itemHasLimit = value; }
        }
        private string _sect_dis = string.Empty;//时间段折扣叠加标识
        public string sect_dis
        {
            get { return this._sect_dis; }
            set { this._sect_dis = value; }
        }
        private string _over_nodis = string.Empty;//折扣满足条件不打折标识
        public string over_nodis
        {
            get { return this._over_nodis; }
            set { this._over_nodis = value; }
        }
        /// <summary>
        /// dec_rate and the rn_ auto-properties have no initialiser and start at 0M, which is the
        /// same value that discount sets explicitly.
        /// </summary>
        public decimal dec_rate { get; set; }//折扣比率
        private string _pay_way = string.Empty;//支付限制
        public string pay_way//支付限制
        {
            get { return this._pay_way; }
            set { this._pay_way = value; }
        }
        private decimal _discount = 0M;//折扣
        public decimal discount//折扣
        {
            get { return this._discount; }
            set { this._discount = value; }
        }
        public decimal rn_max_m { get; set; }//单次赠送限额
        public decimal rn_max_q { get; set; }//总赠送数量
        public decimal rn_num_e { get; set; }//每满数额
        public decimal rn_num_s { get; set; }//每满数额
        public decimal rn_rate { get; set; }//赠送比例
        public decimal rn_sold_qty { get; set; }//累计销售数量
        public decimal rn_sold_amt { get; set; }//累计销售金额
        /// <summary>
        /// Starts as an empty list; like the other lists, Clone shares it rather than copying it.
        /// </summary>
        public List<PlanDetail> Details { get; set; }//记录具体的执行步骤
        /// <summary>
        /// Defaults to 0, so plans that were never given an order all tie at 0.
        /// </summary>
        public int order_id { get; set; }//排序号
        #endregion

        /// <summary>
        /// MemberwiseClone copies every field in one step. Value types and strings end up
        /// independent, but DtMixRange and the five lists are the same instances in both objects.
        /// The result is typed object, so callers must cast it to t_rm_plan_master.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
