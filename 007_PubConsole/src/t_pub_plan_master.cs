/*
 * Holds one promotion plan as a mutable record: its identity, dates, rule text, range, add-on
 * purchase settings and per-sale running totals. The constructor gives every instance its own
 * empty two-column mix-range table and empty gift, item and detail lists, so callers can add to
 * them at once without null checks. Almost every property is a plain get/set over a backing field
 * with no validation, so values are only as consistent as the code that fills them. Clone copies
 * fields shallowly, so the copy and the original then share those lists and that table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Every private field starts with a value, mostly an empty string. Reading one of those
    /// properties on a new plan never yields null. The exceptions are the nullable dates and the
    /// auto-properties declared without an initializer.
    /// </summary>
    [Serializable]
    public class t_pub_plan_master : BaseEntity, ICloneable
    {
        private string _plan_no = string.Empty;
        private string _plan_name = string.Empty;
        private String _plan_memo = string.Empty;
        private string _vip_type = string.Empty;
        private string _range_flag = string.Empty;
        private string _rule_flag = string.Empty;
        private string _rule_no = string.Empty;
        private string _rule_condition = string.Empty;
        private string _rule_result = string.Empty;
        private string _rule_describe = string.Empty;
        /// <summary>
        /// plu_flag starts as the string "0" rather than empty, so a test against "0" already
        /// matches on a new plan.
        /// </summary>
        private string _plu_flag = "0";
        /// <summary>
        /// row_id starts at -1, so a plan whose row was never assigned can be told apart from one
        /// at row 0.
        /// </summary>
        private int _row_id = -1;
        private string _branch_no = string.Empty;
        /// <summary>
        /// confirm_date stays null until assigned. The begin and end dates below have no
        /// initializer and start as DateTime.MinValue, which any date-range check would see as long
        /// past.
        /// </summary>
        private DateTime? _confirm_date = null;
        private DateTime _begin_date;
        private DateTime _end_date;
        #region copy item offline
        /// <summary>
        /// The fields from here to the end of the region back the add-on purchase settings and the
        /// per-sale working values. No logic in this class reads any of them.
        /// </summary>
        private string _buy_item = string.Empty;
        private DateTime? _buy_start_time = null;
        private DateTime? _buy_end_time = null;
        /// <summary>
        /// Backs Buy_Qty_Money and, like the other decimals here, starts at zero.
        /// </summary>
        private decimal _buy_qty_moeny;
        private decimal _add_qty_money;
        private decimal _result_price;
        private string _result_item = string.Empty;
        private decimal _result_item_qty;
        private bool _select_flag;
        private bool _promoteFlag;
        private int _group_no;
        private String _vipnew_flag = "0";//是否会员专享
        private string _mutex_plan = string.Empty;//互斥活动
        private string _no_paywaylist = string.Empty;//不参与活动的支付类型
        /// <summary>
        /// ex_amt and ex_amt1 are auto-properties with no backing field and start at zero.
        /// </summary>
        public decimal ex_amt { get; set; }
        public decimal ex_amt1 { get; set; }
        private string _multiple_flag = "0";
        private decimal _vipnew_inqty;
        private decimal _allSaleAmt;
        private decimal _saleAmt;
        private decimal _saleQty;
        /// <summary>
        /// card_limit and cross_flag start as "0", so a new plan reads as the zero setting of each.
        /// </summary>
        private string _card_limit = "0";
        private string _cross_flag = "0";
        private decimal _lowPriceItemDec = decimal.Zero;
        /// <summary>
        /// The constructor replaces this on every new instance. Its RangeType and RangeCode columns
        /// are added without a type, so they hold strings.
        /// </summary>
        public DataTable DtMixRange { get; set; }
        private decimal _sourceAmt = decimal.Zero;
        private string _notacc_flag = string.Empty;
        private decimal _et_give_qty = decimal.Zero;
        private bool _orgi_cond = false;
        private bool _orgi_compute = false;
        private bool _pub_flag = false;
        #endregion
        private string _gift_type = string.Empty;
        /// <summary>
        /// These lists and Details have public setters, so a caller can swap in null. Only the
        /// constructor guarantees that they start empty.
        /// </summary>
        public List<t_rm_plan_gift> GiftList { get; set; }
        public List<string> ExtItems { get; set; }
        public List<string> OnlItems { get; set; }
        private string _plan_desc = string.Empty;
        /// <summary>
        /// vip_limit starts at -1, a value kept distinct from zero.
        /// </summary>
        private int _vip_limit = -1;
        private string _sect_dis = string.Empty;
        private string _over_nodis = string.Empty;

        /// <summary>
        /// Builds the per-instance containers here rather than at the field declarations. Each new
        /// plan gets its own table and lists, so two plans share them only after Clone or an
        /// explicit assignment.
        /// </summary>
        public t_pub_plan_master()
        {
            // The table is named MixRange and starts with no rows.
            DtMixRange = new DataTable("MixRange");
            DtMixRange.Columns.Add("RangeType");
            DtMixRange.Columns.Add("RangeCode");
            GiftList = new List<t_rm_plan_gift>();
            ExtItems = new List<string>();
            OnlItems = new List<string>();
            this.Details = new List<PlanDetail>();
        }
        public string plan_no
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }
        public string plan_name
        {
            get { return _plan_name; }
            set { _plan_name = value; }
        }
        public string plan_memo
        {
            get { return _plan_memo; }
            set { _plan_memo = value; }
        }
        public string vip_type
        {
            get { return _vip_type; }
            set { _vip_type = value; }
        }
        public string range_flag
        {
            get { return _range_flag; }
            set { _range_flag = value; }
        }
        public string rule_flag
        {
            get { return _rule_flag; }
            set { _rule_flag = value; }
        }
        public string rule_no
        {
            get { return _rule_no; }
            set { _rule_no = value; }
        }
        public string rule_condition
        {
            get { return _rule_condition; }
            set { _rule_condition = value; }
        }
        public string rule_result
        {
            get { return _rule_result; }
            set { _rule_result = value; }
        }
        public string rule_describe
        {
            get { return _rule_describe; }
            set { _rule_describe = value; }
        }
        public String plu_flag
        {
            get { return _plu_flag; }
            set { _plu_flag = value; }
        }
        public int row_id
        {
            get { return _row_id; }
            set { _row_id = value; }
        }
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        public DateTime? confirm_date
        {
            get { return _confirm_date; }
            set { _confirm_date = value; }
        }
        public DateTime begin_date
        {
            get { return _begin_date; }
            set { _begin_date = value; }
        }
        public DateTime end_date
        {
            get { return _end_date; }
            set { _end_date = value; }
        }
        /// <summary>
        /// The auto-properties below have no initializer. The strings start as null, oper_date as
        /// DateTime.MinValue, stop_date as null, and amt and sale_price as zero.
        /// </summary>
        public string week { get; set; }
        public DateTime oper_date { get; set; }
        public string oper_man { get; set; }
        public string confirm_man { get; set; }
        public string approve_flag { get; set; }
        public DateTime? stop_date { get; set; }
        public string oper_branch { get; set; }
        public decimal amt { get; set; } //merge
        public string is_time { get; set; }//促销活动是否有时段 0无时段  1有时间段 2会员储值有时间段优先 3会员储值无时间段优先
        /// <summary>
        /// time_begin and time_end are held as text. Nothing here parses them or checks them
        /// against is_time.
        /// </summary>
        public string time_begin { get; set; }
        public string time_end { get; set; }
        public decimal sale_price { get; set; }
        #region 线上加量/加价购
        public string Buy_Item
        {
            get { return _buy_item; }
            set { _buy_item = value; }
        }

        public decimal Buy_Qty_Money
        {
            get { return _buy_qty_moeny; }
            set { _buy_qty_moeny = value; }
        }

        /// <summary>
        /// Buy_Start_Time and Buy_End_Time are nullable and start as null until each is assigned.
        /// </summary>
        public DateTime? Buy_Start_Time
        {
            get { return _buy_start_time; }
            set { _buy_start_time = value; }
        }

        public DateTime? Buy_End_Time
        {
            get { return _buy_end_time; }
            set { _buy_end_time = value; }
        }

        public decimal Add_Qty_Money
        {
            get { return _add_qty_money; }
            set { _add_qty_money = value; }
        }

        public decimal Result_Price
        {
            get { return _result_price; }
            set { _result_price = value; }
        }

        public string Result_Item
        {
            get { return _result_item; }
            set { _result_item = value; }
        }

        public decimal Result_Item_Qty
        {
            get { return _result_item_qty; }
            set { _result_item_qty = value; }
        }
        public bool select_flag
        {
            get { return _select_flag; }
            set { _select_flag = value; }
        }
        public bool PromoteFlag
        {
            get { return _promoteFlag; }
            set { _promoteFlag = value; }
        }
        public int Group_NO
        {
            get { return _group_no; }
            set { _group_no = value; }
        }
        public string VipNew_Flag
        {
            get { return _vipnew_flag; }
            set { _vipnew_flag = value; }
        }
        public decimal VipnewInqty
        {
            get { return _vipnew_inqty; }
            set { _vipnew_inqty = value; }
        }
        public string mutex_plan
        {
            get { return _mutex_plan; }
            set { _mutex_plan = value; }
        }
        public string no_paywaylist
        {
            get { return _no_paywaylist; }
            set { _no_paywaylist = value; }
        }
        public string Multiple_Flag
        {
            get { return _multiple_flag; }
            set { _multiple_flag = value; }
        }//加量购标记0--不,//1--阶梯式,//2--倍增式
        public decimal AllSaleAmt
        {
            get { return _allSaleAmt; }
            set { _allSaleAmt = value; }
        }//   活动范围内所有商品的总金额

        public decimal SaleAmt
        {
            get { return _saleAmt; }
            set { _saleAmt = value; }
        }//活动范围内参与满足条件的总金额
        public decimal SaleQty
        {
            get { return _saleQty; }
            set { _saleQty = value; }
        }//活动范围内参与满足条件的总数量
        #endregion
        #region v4.3.0.2
        public string card_limit
        {
            get { return _card_limit; }
            set { _card_limit = value; }
        }
        public string cross_flag
        {
            get { return _cross_flag; }
            set { _cross_flag = value; }
        } //是否跨店促销  跨店促销 0/null--不跨店 1--跨店
        /// <summary>
        /// LowPriceItemDec and SourceAmt start at decimal.Zero. They are only stored here; this
        /// class computes neither.
        /// </summary>
        public decimal LowPriceItemDec
        {
            get { return _lowPriceItemDec; }
            set { _lowPriceItemDec = value; }
        }
        public decimal SourceAmt
        {
            get { return _sourceAmt; }
            set { _sourceAmt = value; }
        }
        public string notacc_flag
        {
            get { return _notacc_flag; }
            set { _notacc_flag = value; }
        } //累计标记 0 -- 累计 1--不进行金额累计 试穿
        public decimal et_give_qty
        {
            get { return _et_give_qty; }
            set { _et_give_qty = value; }
        }  //前几件给赠：前几件
        
        public bool orgi_cond
        {
            get { return _orgi_cond; }
            set { _orgi_cond = value; }
        }//前几个商品享受促销优惠：若勾选，赠送条件进行原价累计
        public bool orgi_compute
        {
            get { return _orgi_compute; }
            set { _orgi_compute = value; }
        } //后几个商品享受促销优惠：若勾选，赠送进行原价累计

        #endregion
        //整单满赠换购
        public bool pub_flag
        {
            get { return _pub_flag; }
            set { _pub_flag = value; }
        }
        public string gift_type
        {
            get { return _gift_type; }
            set { _gift_type = value; }
        }

        public string plan_desc
        {
            get { return _plan_desc; }
            set { _plan_desc = value; }
        }

        public int vip_limit
        {
            get { return _vip_limit; }
            set { _vip_limit = value; }
        }

        public string sect_dis
        {
            get { return _sect_dis; }
            set { _sect_dis = value; }
        }

        public string over_nodis
        {
            get { return _over_nodis; }
            set { _over_nodis = value; }
        }
        /// <summary>
        /// other1 to other5 are free-form strings that start as null. Any splitting of their text
        /// happens outside this class.
        /// </summary>
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public string other4 { get; set; }
        public string other5 { get; set; }//other4以(;)分割 fx,fs,code
        public string stop_man { get; set; }
        /// <summary>
        /// The constructor fills Details through this setter, so on a new plan it is an empty list
        /// rather than null.
        /// </summary>
        public List<PlanDetail> Details { get; set; }
        #region ICloneable 成员

        /// <summary>
        /// MemberwiseClone copies each field once. Strings, numbers and dates end up independent,
        /// but GiftList, ExtItems, OnlItems, Details and DtMixRange are the same objects in both
        /// plans. Adding a gift or a range row through the copy therefore changes the original too.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
