/*
 * Holds one set of module-wide settings as a plain mutable object with no logic beyond cleaning a
 * few identity strings. The setters for the connection string, branch, stock, till, operator and
 * directory turn null into an empty string and trim whitespace. Their backing fields start empty,
 * so those getters never return null. All other members keep whatever is assigned, and default to
 * null, false or zero until set. No order of assignment is required.
 */
using System;

namespace PubConsole.Gift
{
    /// <summary>
    /// Has no static members, so settings are shared only by passing the same instance around.
    /// </summary>
    class GGiftParm
    {
        // 商品
        private string _appId;
        internal string AppId { get { return _appId; } set { _appId = value; } }
        private string _productId;
        internal string ProductId { get { return _productId; } set { _productId = value; } }
        public System.Drawing.Color ThemeColor { get; set; }
        private string _productName;
        internal string ProductName { get { return _productName; } set { _productName = value; } }
        /// <summary>
        /// These are public fields, not properties, assigned as-is with no null check; they stay
        /// null until a caller sets them.
        /// </summary>
        public DBHelper dbHelper;
        public DBHelper hqDbHelper;
        private GConn _sGConn;
        // 一级、门店
        internal string ServerConnStr {
            get { return _serverConnStr; }
            // A value of " 0001 " is stored as "0001" and null as "", so the getter always returns
            // a trimmed, non-null string.
            set { _serverConnStr = value == null ? string.Empty : value.Trim(); }
        }
        internal string BranchNo {
            get { return _branchNo; }
            set { _branchNo = value == null ? string.Empty : value.Trim(); }
        }
        internal string StockNo {
            get { return _stockNo; }
            set { _stockNo = value == null ? string.Empty : value.Trim(); }
        }
        // 收银机
        internal string PosId {
            get { return _posId; }
            set { _posId = value == null ? string.Empty : value.Trim(); }
        }
        // 操作员
        internal string OperId {
            get { return _operId; }
            set { _operId = value == null ? string.Empty : value.Trim(); }
        }
        // 程序目录
        internal string AppDir {
            get { return _appDir; }
            set { _appDir = value == null ? string.Empty : value.Trim(); }
        }
        /// <summary>
        /// Unlike the string settings, this reference is stored unchanged, null included.
        /// </summary>
        internal GConn SGConn { get { return _sGConn; } set { _sGConn = value; } }
        internal bool EnterToNextCell { get; set; }
        /// <summary>
        /// This and the following strings are stored exactly as assigned, whitespace and null
        /// included.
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
        internal string ItemStatusSQL { get; set; }
        internal int yPos { get; set; }
        internal string enabled_wcf { get; set; }
        internal string Oper_GrantBranch { get; set; }
        internal string AppDbConnectionString { get; set; }
        internal bool IsCertUse { get; set; }
        internal bool PosUseOneTypeGiftPerSale { get; set; }
        internal bool ShowPosPayGiftList { get; set; }
        internal bool CanHandlerGift { get; set; }
        internal bool Sale_Use_OneCoupons { get; set; }
        internal bool PosVipGiftInvisible { get; set; }
        internal bool PubGiftAutoUse { get; set; }
        internal bool is_SelfPos { get; set; }
        public bool IsWdForWinXp { get; set; }
        internal string wx_secretkey { get; set; }
        internal string wx_iv { get; set; }
        internal bool PosVipGiftNormalPrice { get; set; }

        internal string DoMain { get; set; }
        internal string Access_token { get; set; }

        /*----私有变量定义---*/
        private string _serverConnStr = string.Empty;
        /// <summary>
        /// These fields start as empty strings, so the trimming getters return "" rather than null
        /// before their setters ever run.
        /// </summary>
        private string _branchNo = string.Empty;
        private string _stockNo = string.Empty;
        private string _posId = string.Empty;
        private string _operId = string.Empty;
        private string _appDir = string.Empty;
    }
}
