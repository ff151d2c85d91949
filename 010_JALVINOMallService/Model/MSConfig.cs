using System.Collections.Specialized;

namespace JALVINO.Mall.Service.Model
{
    /// <summary>
    /// 服务配置，由宿主程序(POS)启动时填写
    /// </summary>
    public static class MSConfig
    {
        /// <summary>
        /// 其他设置：DBServer、DBName、DBUser、DBPassword(数据库)；
        /// LotteryTestBase、LotteryProBase、LotteryV2TestUrl、LotteryV2ProUrl(服务地址，不填用默认地址)
        /// </summary>
        public static NameValueCollection Settings = new NameValueCollection();
        /// <summary>
        /// 商户号
        /// </summary>
        public static string ShopId;
        /// <summary>
        /// 门店编号
        /// </summary>
        public static string BranchNo;
        /// <summary>
        /// 是否测试环境
        /// </summary>
        public static bool IsTest;
        /// <summary>
        /// AES密钥(wxsf_privateSecretKey，16位)
        /// </summary>
        public static string PrivateKey { get; set; }
        /// <summary>
        /// AES偏移量(wxsf_privateSecretOffset，16位)
        /// </summary>
        public static string IV { get; set; }
    }
}
