namespace PubElecApi
{
    /// <summary>
    /// API返回数据
    /// </summary>
    public class ApiResultData
    {
        /// <summary>
        /// 秤号
        /// </summary>
        public string dogNo { get; set; }
        /// <summary>
        /// 账套编码
        /// </summary>
        public string balanceCode { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string collectIp { get; set; }
        /// <summary>
        /// 上次密钥获取时间
        /// </summary>
        public string lastTime { get; set; }
        /// <summary>
        /// 是否需要校验
        /// </summary>
        public bool isNeedCheck { get; set; }
    }
}
