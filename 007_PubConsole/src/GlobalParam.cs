/*
 * Holds the shared settings that the rest of the console reads and writes: connection strings,
 * branch, stock, station and operator identifiers, display formats, many boolean switches,
 * database helpers and a list of promotion records. GParm has no logic apart from its setters. The
 * string members backed by explicit fields trim their input and turn null into an empty string,
 * while auto-properties keep whatever they are given. PromInfo is a plain record of one
 * promotion's number, name, descriptions, flag and picture, filled through one of two
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Defaults differ by member. Auto-property strings start as null and bools start as false. The
    /// trimmed strings start empty, gift_num starts at 1, IPosLogDays at -1, PubUpdateDesVer at 3,
    /// IsNetCall at "0", and ExistPrPubGetPromNew at true.
    /// </summary>
    public class GParm
    {
        public bool IsRecordPosIoParam = false;
        public bool IsPromPageQuery = false;
        public int IPosLogDays = -1;
        /// <summary>
        /// Null until assigned, because nothing in this class creates the table.
        /// </summary>
        public DataTable NewFuncDt;
        public bool DoNullMethod;
        public bool NullMethodFlag;

        /// <summary>
        /// AppId, ProductId and ProductName pass values through unchanged, so unlike the
        /// connection-string members they can hold null or padded text.
        /// </summary>
        private string _appId;
        internal string AppId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        private string _productId;
        internal string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        private string _productName;
        internal string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        private string _serverConnStr = string.Empty;
        internal string ServerConnStr
        {
            get { return _serverConnStr; }
            // Null is stored as an empty string and whitespace is stripped from both ends, so the
            // getter never returns null. For example, " x " is stored as "x".
            set { _serverConnStr = value == null ? string.Empty : value.Trim(); }
        }

        private string _localConnStr = string.Empty;
        internal string LocalConnStr
        {
            get { return _localConnStr; }
            set { _localConnStr = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// The same null-to-empty and trim rule covers this member and the following ones through
        /// LocalDbFile. A value of " 001 " is stored and read back as "001", so comparisons against
        /// these members need no null check.
        /// </summary>
        private string _branchNo = string.Empty;
        internal string BranchNo
        {
            get { return _branchNo; }
            set { _branchNo = value == null ? string.Empty : value.Trim(); }
        }

        private string _stockNo = string.Empty;
        internal string StockNo
        {
            get { return _stockNo; }
            set { _stockNo = value == null ? string.Empty : value.Trim(); }
        }

        private string _posId = string.Empty;
        internal string PosId
        {
            get { return _posId; }
            set { _posId = value == null ? string.Empty : value.Trim(); }
        }

        private string _operId = string.Empty;
        internal string OperId
        {
            get { return _operId; }
            set { _operId = value == null ? string.Empty : value.Trim(); }
        }

        private string _appDir = string.Empty;
        internal string AppDir
        {
            get { return _appDir; }
            set { _appDir = value == null ? string.Empty : value.Trim(); }
        }

        private string _localDbFile = string.Empty;
        internal string LocalDbFile
        {
            get { return _localDbFile; }
            set { _localDbFile = value == null ? string.Empty : value.Trim(); }
        }

        internal bool EnterToNextCell { get; set; }

        /// <summary>
        /// Unlike BranchNo, this auto-property is neither trimmed nor defaulted, so it is null
        /// until set.
        /// </summary>
        internal string zbBranchNo { get; set; }
        internal string DataGrantType { get; set; }
        internal string ItemBrandDataGrant { get; set; }
        internal string ItemClsDataGrant { get; set; }
        internal string DateFormat { get; set; }
        internal string DateTimeFormat { get; set; }
        internal string NumberFormat { get; set; }
        internal string PriceFormat { get; set; }
        internal string AmountFormat { get; set; }
        internal string RateFormat { get; set; }
        internal string PriceRight { get; set; }
        internal string AccFlag { get; set; }
        internal string giftFlag { get; set; }
        internal string DecRateFlag { get; set; }
        /// <summary>
        /// This public field starts as an empty string, whereas the DecRateFlag property next to it
        /// starts as null.
        /// </summary>
        public string DecRateColName = "";
        internal string NotUseFQ { get; set; }
        internal string SaveFlag { get; set; }
        internal string VipNewFlag { get; set; }
        internal string ItemStatusSQL { get; set; }

        internal int yPos { get; set; }
        internal string enabled_wcf { get; set; }

        internal string Oper_GrantBranch { get; set; }
        internal bool IsConnectServer { get; set; }

        internal bool IsItemQLocal { get; set; }
        internal bool IsSumItem { get; set; }
        internal bool IsNotPosCxMaMultiple { get; set; }
        internal bool IsNonStockSale { get; set; }

        /// <summary>
        /// Starts at 1 rather than 0. The setter stores any value unchanged, including zero or
        /// negative amounts.
        /// </summary>
        private decimal _gift_num = 1;
        internal decimal gift_num
        {
            get { return _gift_num; }
            set { _gift_num = value; }
        }

        /// <summary>
        /// No trimming or default applies, so this is null until assigned.
        /// </summary>
        private string _oct_enable;
        internal string oct_enable
        {
            get { return _oct_enable; }
            set { _oct_enable = value; }
        }

        internal bool Pos_cx_num_modify { get; set; }

        private bool _pos_use_vipprice;
        internal bool Pos_use_vipprice
        {
            get { return _pos_use_vipprice; }
            set { _pos_use_vipprice = value; }
        }

        internal bool IsPriceDctVip { get; set; }

        /// <summary>
        /// Held as a string field, not a bool, so readers must compare it against text such as "0".
        /// </summary>
        public string IsNetCall ="0";

        internal bool PosReturnTj { get; set; }

        internal bool PosNoChangeitem { get; set; }

        private bool _alternativeShqEnable;
        internal bool AlternativeShqEnable
        {
            get { return _alternativeShqEnable; }
            set { _alternativeShqEnable = value; }
        }

        private bool _isSpePriceJoinFull;
        internal bool IsSpePriceJoinFull
        {
            get { return _isSpePriceJoinFull; }
            set { _isSpePriceJoinFull = value; }
        }

        private bool _isSpePriceJoinFullex;
        internal bool IsSpePriceJoinFullex
        {
            get { return _isSpePriceJoinFullex; }
            set { _isSpePriceJoinFullex = value; }
        }

        private bool _isPromotionSourceCx;
        internal bool IsPromotionSourceCx
        {
            get { return _isPromotionSourceCx; }
            set { _isPromotionSourceCx = value; }
        }

        internal bool IsPos_Js_NsNz { get; set; }
        internal bool IsPos_Js_Overstep { get; set; }

        private bool _isPromotionBySource;
        internal bool IsPromotionBySource
        {
            get { return _isPromotionBySource; }
            set { _isPromotionBySource = value; }
        }

        internal bool ExtGiftPromotionDis { get; set; }
        internal bool ExtGiftPromotionCon { get; set; }
        internal bool PosOnePromotionForFgMg { get; set; }

        /// <summary>
        /// This connection string is an auto-property, so unlike ServerConnStr and LocalConnStr it
        /// is neither trimmed nor turned from null into empty.
        /// </summary>
        internal string AppDbConnectionString{ get; set; }


        public bool is_PopSel { get; set; }
        public bool is_SelfPos { get; set; }


        internal bool AdjustPriceShow { get; set; }

        public bool SalesPromotionHint { get; set; }

        public bool SynLoadLocalProm { get; set; }

        public bool IsNotPosCxMaMultiplePlan { get; set; }
        public bool IsFRMultiplePlan { get; set; }
        public bool IsPsNoPu { get; set; }
        public bool IsItemQtyCtrol { get; set; }
        public bool IsUnenDisNodis { get; set; }
        public bool IsAutoSelForOne { get; set; }
        public bool PosPlanAutoSelALL { get; set; }
        public bool IsSpecPriceNotJoinPE { get; set; }
        public bool UseEqualForPP { get; set; }

        /// <summary>
        /// This is the only boolean in the class that starts true; every other one starts false.
        /// </summary>
        public bool ExistPrPubGetPromNew =true;

        /// <summary>
        /// All four helpers are null until assigned, and each can hold a separate instance.
        /// </summary>
        public DBHelper dbHelper;
        public DBHelper hqDbHelper;
        public DBHelper downDbHelper;
        public DBHelper giftDbHelper;

        /// <summary>
        /// Null until a caller supplies a GConn, because nothing here creates one.
        /// </summary>
        private GConn _sGConn;
        internal GConn SGConn
        {
            get { return _sGConn; }
            set { _sGConn = value; }
        }


        /// <summary>
        /// IsPOS is typed as a string, not a bool, so it starts as null rather than false.
        /// </summary>
        public string IsPOS { get; set; }


        #region 桌式机用参数  pos update into it
        public bool IsSupportAI = false;
        public bool IsNoSupportAI = false;
        public bool IsSupportEP = false;
        public bool IsPromCaculate4Decimal = false;
        /// <summary>
        /// Starts as null rather than an empty list, so a caller must create the list before adding
        /// PromInfo entries.
        /// </summary>
        public List<PromInfo> PromInfoList = null;
        #endregion

        #region pos 传dog_id参数
        public string DogId { get; set; }
        #endregion

        #region pos join
        public string ProductNumId { get; set; }
        public string ProductShortName { get; set; }
        public string TheadExecFH { get; set; }
        public bool PosLimitSpec = false;
        #endregion


        public bool vip_privacy_visible { get; set; }
        public bool IsDefaultHeadquarters = false;
        public int PubUpdateDesVer = 3;
        public bool UseSpecPriceDis = false;
        /// <summary>
        /// 卡券需要提示验证通过标识
        /// </summary>
        public bool PromptApprove = false;
        public bool PromSheetFullRowSelect = false;
    }
    #region 桌式机参数
    /// <summary>
    /// 促销信息类
    /// </summary>
    public class PromInfo
    {
        /// <summary>
        /// 促销单/活动单单号
        /// </summary>
        public string RuleNo { get; set; }

        /// <summary>
        /// 促销单/活动单名称
        /// </summary>
        public string PromName { get; set; }

        /// <summary>
        /// 促销单/活动单补充说明（扩展字段）
        /// </summary>
        public string PromSubDesc { get; set; }

        /// <summary>
        /// 促销单/活动单详细说明（扩展字段）
        /// </summary>
        public string
            PromDetailDesc { get; set; }

        /// <summary>
        /// 活动单标识
        /// </summary>
        public string PromFlag { get; set; }

        /// <summary>
        /// 扩页图片（扩展字段）
        /// </summary>
        public System.Drawing.Bitmap PicBitmap { get; set; }

        /// <summary>
        /// Assigns all six properties exactly as given, with no null checks. The bitmap reference
        /// itself is stored, so the caller and this record share one Bitmap object.
        /// </summary>
        public PromInfo(string ruleNo, string promName, string promSubDesc, string promDetailDesc, string promFlag, System.Drawing.Bitmap picBitmap)
        {
            this.RuleNo = ruleNo;
            this.PromName = promName;
            this.PromSubDesc = promSubDesc;
            this.PromDetailDesc = promDetailDesc;
            this.PromFlag = promFlag;
            this.PicBitmap = picBitmap;
        }

        /// <summary>
        /// Sets only the rule number and name, so PromSubDesc, PromDetailDesc, PromFlag and
        /// PicBitmap stay null.
        /// </summary>
        public PromInfo(string ruleNo, string promName)
        {
            this.RuleNo = ruleNo;
            this.PromName = promName;
        }
    }
    #endregion
}
