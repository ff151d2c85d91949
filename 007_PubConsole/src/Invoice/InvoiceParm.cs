/*
 * Holds settings that invoice code passes around as one object: database helpers, app and product
 * identity, branch, stock, POS and operator codes, display formats, invoice API credentials and
 * settings lists. It has no logic of its own. The only behaviour is in six string setters
 * (ServerConnStr, BranchNo, StockNo, PosId, OperId, AppDir), which trim the value and turn null
 * into an empty string. Every other member is stored exactly as assigned, and reference-typed ones
 * stay null until a caller sets them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Web;
using System.Windows.Forms;

namespace PubConsole.Invoice
{
    public class InvoiceParm
    {
        /// <summary>
        /// Public fields, not properties, so any holder of the object can replace them; both are
        /// null until a caller assigns them.
        /// </summary>
        public DBHelper dbHelper;
        public DBHelper hqDbHelper;

        private string _appId;
        /// <summary>
        /// Unlike the trimmed properties below, AppId, ProductId and ProductName store the value
        /// unchanged, so they can hold null or surrounding spaces.
        /// </summary>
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

        /// <summary>
        /// The initializer means the getter returns an empty string even if the setter is never
        /// called.
        /// </summary>
        private string _serverConnStr = string.Empty;
        internal string ServerConnStr
        {
            get { return _serverConnStr; }
            // Trimming means "  Server=x;  " is stored as "Server=x;", and null is stored as "",
            // so readers never need a null check here.
            set { _serverConnStr = value == null ? string.Empty : value.Trim(); }
        }

        private string _branchNo = string.Empty;
        /// <summary>
        /// The same trim-and-null rule applies, but BranchNo is public while the other trimmed
        /// properties are internal.
        /// </summary>
        public string BranchNo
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

        /// <summary>
        /// This auto-property is an int, so it reads 0 until set.
        /// </summary>
        internal int yPos
        {
            get;
            set;
        }

        /// <summary>
        /// This and the other auto-implemented strings have no initializer or trimming, so each
        /// reads null until assigned; callers must allow for that.
        /// </summary>
        internal string DataGrantType
        {
            get;
            set;
        }

        internal string ItemBrandDataGrant
        {
            get;
            set;
        }

        internal string ItemClsDataGrant
        {
            get;
            set;
        }

        internal string DateFormat
        {
            get;
            set;
        }

        internal string DateTimeFormat
        {
            get;
            set;
        }

        internal string NumberFormat
        {
            get;
            set;
        }

        internal string PriceFormat
        {
            get;
            set;
        }

        internal string AmountFormat
        {
            get;
            set;
        }

        internal string RateFormat
        {
            get;
            set;
        }

        internal string PriceRight
        {
            get;
            set;
        }

        internal string ItemStatusSQL
        {
            get;
            set;
        }

        public string zbBranchNo
        {
            get;
            set;
        }

        /// <summary>
        /// The Invoice_Api_* values are kept exactly as given, so any whitespace around them stays
        /// in place.
        /// </summary>
        public string Invoice_Api_Url
        {
            get;
            set;
        }

        public string Invoice_Api_Identity
        {
            get;
            set;
        }

        public string Invoice_Api_Appsecret
        {
            get;
            set;
        }

        public string Invoice_Api_Taxno
        {
            get;
            set;
        }

        public string Invoice_Api_Phone
        {
            get;
            set;
        }

        public string Invoice_Api_Address
        {
            get;
            set;
        }

        public string Invoice_Api_Account
        {
            get;
            set;
        }

        public string Invoice_Tip_Msg { get; set; }

        public string InvoiceType { get; set; }
        internal string Invoice_Detail { get; set; }

        internal string Invoice_Pos_Msg_Send { get; set; }
        internal string Invoice_Pos_Print { get; set; }
        internal string SendType { get; set; }
        internal string Oper_GrantBranch { get; set; }
        internal string AppDbConnectionString { get; set; }

        /// <summary>
        /// No list is created here, so the property is null until a caller assigns one; adding
        /// items before that throws.
        /// </summary>
        internal List<t_rm_invoice_setting> InvoiceSetingList { get; set; }

        public string APPKey { get; set; }
        public string APPSecret { get; set; }
        public string InvoiceLine { get; set; }
        public string NNCooperateType { get; set; }

        /// <summary>
        /// Like InvoiceSetingList, this list starts as null.
        /// </summary>
        public List<t_rm_invoice_taxnum> taxnumTokenList { get; set; }
        public string DataBase { get; set; }

        private GConn _sGConn;
        /// <summary>
        /// Both get and set pass straight through to _sGConn, with no null check or copy.
        /// </summary>
        internal GConn SGConn
        {
            get { return _sGConn; }
            set { _sGConn = value; }
        }
    }
}
