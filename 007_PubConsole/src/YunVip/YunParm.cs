/*
 * Holds the settings that the cloud membership calls read: connection strings, branch, stock, POS
 * and operator numbers, data permissions, dongle and product identifiers, merchant credentials and
 * the service URL. The trimmed string setters turn null into an empty string, so those getters
 * never return null. YunVipUrl picks its value from two sources. A non-empty "posUriDomain" entry
 * in DicYunUrl wins; otherwise it returns the value from the YunVipUrl app setting or one assigned
 * later. YunVip.AuthenticationAES reads the merchant id, key, offset, branch, operator, product id
 * and URL from here on every call.
 */
using System.Collections.Generic;
using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 云会员用参数
    /// </summary>
    internal class YunParm
    {
        /// <summary>
        /// These start as empty strings, and their setters keep them non-null, so callers can
        /// compare them without null checks.
        /// </summary>
        private string _serverConnStr = string.Empty;
        private string _localConnStr = string.Empty;
        private string _branchNo = string.Empty;
        private string _stockNo = string.Empty;
        private string _posId = string.Empty;
        private string _operId = string.Empty;
        private string _appDir = string.Empty;
        /// <summary>
        /// These three have no default and plain setters, so they may hold null or untrimmed text,
        /// unlike the fields above.
        /// </summary>
        private string _appId;
        private string _productId;
        private string _productName;
        /// <summary>
        /// YunVipUrl reads this; any non-empty "posUriDomain" entry overrides the configured URL.
        /// </summary>
        public Dictionary<string, string> DicYunUrl = new Dictionary<string, string>();
        /// <summary>
        /// 应用程序Id
        /// </summary>
        internal string AppId
        {
            get { return _appId; }
            set { _appId = value; }
        }
        /// <summary>
        /// 软件唯一Id-二进制文件传入
        /// </summary>
        internal string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }
        /// <summary>
        /// 软件名称
        /// </summary>
        internal string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        /// <summary>
        /// 服务器数据库连接字符串
        /// </summary>
        internal string ServerConnStr
        {
            get { return _serverConnStr; }
            set
            {
                // Example: " Server=a " is stored as "Server=a", and null is stored as "".
                _serverConnStr = value == null ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// 本地数据库连接字符串
        /// </summary>
        internal string LocalConnStr
        {
            get { return _localConnStr; }
            set
            {
                _localConnStr = value == null ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// 柜组机构号
        /// </summary>
        internal string BranchNo
        {
            get { return _branchNo; }
            set
            {
                // AuthenticationAES compares this value with "0000" and "00" to choose the data
                // permission flag; trimming lets " 0000 " match too.
                _branchNo = value == null ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// 库房机构号
        /// </summary>
        internal string StockNo
        {
            get { return _stockNo; }
            set
            {
                _stockNo = value == null ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// 机器号
        /// </summary>
        internal string PosId
        {
            get { return _posId; }
            set
            {
                _posId = value == null ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// 操作员号
        /// </summary>
        internal string OperId
        {
            get { return _operId; }
            set
            {
                // AuthenticationAES sends this as userAccount in each request.
                _operId = value == null ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// App路径
        /// </summary>
        internal string AppDir
        {
            get { return _appDir; }
            set
            {
                // When this is empty, RecordYunVipLog looks for pubProm.ini in the executable's
                // startup directory instead.
                _appDir = value == null ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// 机构号
        /// </summary>
        internal string zbBranchNo { get; set; }
        /// <summary>
        /// 数据权限 1全部 2机构 3柜
        /// </summary>
        internal string DataGrantType { get; set; }
        /// <summary>
        /// 商品品牌权限
        /// </summary>
        internal string ItemBrandDataGrant { get; set; }
        /// <summary>
        /// 商品类型权限
        /// </summary>
        internal string ItemClsDataGrant { get; set; }

        /// <summary>
        /// 操作员数据权限
        /// </summary>
        internal string Oper_GrantBranch { get; set; }
        /// <summary>
        /// 是否能够访问服务器
        /// </summary>
        internal bool IsConnectServer { get; set; }





        /// <summary>
        /// 加密狗动态Id
        /// </summary>
        public string DogId { get; set; }
        /// <summary>
        /// 加密狗长序列号
        /// </summary>
        public string DogSerialNo { get; set; }
        /// <summary>
        /// 软件产品Id
        /// </summary>
        public string ProductNumId { get; set; }
        /// <summary>
        /// 软件产品短名称(英文缩写)
        /// </summary>
        public string ProductShortName { get; set; }

        /// <summary>
        /// 执行销售前事件名称
        /// </summary>
        public string TheadExecFH { get; set; }

        /// <summary>
        /// 云商家id
        /// </summary>
        public int YunMerchantId { get; set; }
        /// <summary>
        /// 云商家Key
        /// </summary>
        public string YunMerchantKey { get; set; }
        /// <summary>
        /// iv
        /// </summary>
        public string YunSecretOffset { get; set; }
        /// <summary>
        /// Read once when the object is built; `??` replaces only a missing key, so an empty app
        /// setting stays empty.
        /// </summary>
        private string _yunVipUrl = System.Configuration.ConfigurationManager.AppSettings["YunVipUrl"] ?? "vip.example";
        /// <summary>
        /// 云会员Url
        /// </summary>
        public string YunVipUrl
        {
            get
            {
                // ContainsKey runs before the indexer so a missing key does not throw; a null or
                // empty entry falls back to _yunVipUrl.
                if (DicYunUrl.ContainsKey("posUriDomain") && !string.IsNullOrEmpty(DicYunUrl["posUriDomain"]))
                {
                    return DicYunUrl["posUriDomain"];
                }
                return _yunVipUrl;
            }
            set
            {
                // Only the fallback changes, so while DicYunUrl holds a non-empty "posUriDomain",
                // the assigned value is not what the getter returns.
                _yunVipUrl = value;
            }
        }
    }
}
