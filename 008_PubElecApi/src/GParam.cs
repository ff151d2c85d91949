using System;
using System.Collections.Generic;

namespace PubElecApi
{
    public class GParam
    {

        //系统参数变量
        static string _httpServer;
        internal static string http_server { get => _httpServer; set => _httpServer = value; }//中控服务IP
        static int _productId;
        internal static int ProductId { get => _productId; set => _productId = value; }
        static string _productName;
        internal static string ProductName { get => _productName; set => _productName = value; }
        static string _productIdText;
        internal static string ProductID { get => _productIdText; set => _productIdText = value; }
        static string _keyId;
        internal static string KeyID { get => _keyId; set => _keyId = value; }
        static string _serisNo;
        internal static string SerisNo { get => _serisNo; set => _serisNo = value; }
        static string _userNum;
        internal static string UserNum { get => _userNum; set => _userNum = value; }
        static string _branchFlag;
        internal static string BranchFlag { get => _branchFlag; set => _branchFlag = value; }
        static string _idHq;
        internal static string IdHq { get => _idHq; set => _idHq = value; }
        /// <summary>
        /// 产品版本号
        /// </summary>
        static string _productVerNo;
        internal static string ProductVerNo { get => _productVerNo; set => _productVerNo = value; }
        /// <summary>
        /// HQ版本信息
        /// </summary>
        static string _productVerHq;
        internal static string ProductVerHq { get => _productVerHq; set => _productVerHq = value; }
        /// <summary>
        /// 版本号使用的参数
        /// </summary>
        static string _scaleVerno;
        internal static string ScaleVerno { get => _scaleVerno; set => _scaleVerno = value; }
        static string _scaleWinType;

      

        /// <summary>
        /// hq中的规格为 0
        /// zy中的规格数值 1
        /// </summary>

        internal static string ScaleWinType { get => _scaleWinType; set => _scaleWinType = value; }

        //基础参数变量
        /// <summary>
        /// 当前版本
        /// </summary>
        public static ProductVer CurrProductVer = ProductVer.ZM9;
        /// <summary>
        /// 当前服务连接信息
        /// </summary>
        public static string CurrConnStr = string.Empty;
        /// <summary>
        /// 当前计算机编号
        /// </summary>
        public static string POS_ID = "1001";
        /// <summary>
        /// 当前操作员
        /// </summary>
        public static string OperID = "1001";
        /// <summary>
        /// 当前分店编号
        /// </summary>
        public static string StockNo = "000001";
        /// <summary>
        /// 当前总部编号
        /// </summary>
        public static string BranchNo = "000001";
        /// <summary>
        /// 服务器时间
        /// </summary>
        public static string time = "00:00:00";
        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static string IniFilePath = @"\eShop4Balance.ini";
        /// <summary>
        /// 仅设备无线化服务调用的IniFilePath 与 hbpos ev9选择中控项目 是同一个报致称方法，只为区分读取路基，实际路径怎么修改，名称可考虑复原   "\HQMultiChecHis.ini"
        /// 注册表没有该路径时，通过ExtendFunc.ini  的路径地址支持
        /// </summary>
        public static string IniFilePathForHbposev9 = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\ExtendFunc.ini";

        public static string IsHQuse = "0";

        /// <summary>
        /// 程序传入参数
        /// 脚本传入机构号,机构号 0时,需要远程连接中控 非0时,连接本地服务
        /// </summary>
        public static string[] InArgs = new string[] { "0" };
        /// <summary>
        /// 有无中控链接
        /// </summary>
        public static bool IsConnectServer = true;

        /// <summary>
        /// * 参数说明： true 服务独立启动，不依赖流程插件调用，单独读取秤数据方案为1时
        /// * false 服务非独立启动，依赖流程插件调用
        /// </summary>
        public static bool IsAlone = false;
        /// <summary>
        /// 默认计量单位
        /// </summary>
        public static string DefaultUnit = string.Empty;
        /// <summary>
        /// 默认价格id
        /// </summary>
        public static string ItemPriceBiidNo = string.Empty;
        /// <summary>
        /// 读取售价是否是促销价
        /// </summary>
        public static string IsPubProm = string.Empty;
        /// <summary>
        /// 下载多条返回
        /// </summary>
        public static bool MoreDownload = false;
        /// <summary>
        /// 本地保存一份互动信息
        /// </summary>
        public static bool SaveLocalMsg = false;
        /// <summary>
        /// 自动改价单单据编号
        /// </summary>
        public static string AdjustPriceSheetNo = string.Empty;
        /// <summary>
        /// 适配BC4000称大字体
        /// </summary>
        public static bool BC4000_BigFont = false;
        /// <summary>
        /// 是否开启debuglog日志
        /// </summary>
        public static bool DebugLog = false;
        /// <summary>
        /// 是否分组下发电子秤
        /// </summary>
        public static bool DownloadGroupByType = false;
        /// <summary>
        /// 记住上次选择的电子秤设备
        /// </summary>
        public static bool RemberLastSelect = false;
        /// <summary>
        /// 自动打开下传电子秤端口， 默认关闭，解决超市中控pos与当前樱花值称冲突问题
        /// </summary>
        public static bool DownCheckPortEnable = false;
        /// <summary>
        /// 发送秤文件邮件的SMTP服务器，为空时为 "mail." + 发件人域名
        /// </summary>
        public static string SmtpHost = string.Empty;
        /// <summary>
        /// 发送秤文件邮件的SMTP端口
        /// </summary>
        public static int SmtpPort = 25;

        /// <summary>
        /// 已加载电子秤DLL文件列表，避免重复加载
        /// </summary>
        internal static List<string> hasLoadedDll = new List<string>();
    }
}
