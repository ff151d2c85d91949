namespace PubConsole.YunVip
{
    /// <summary>
    /// Service address reply; the addresses arrive in dataInfo alongside the base reply fields.
    /// </summary>
    public class ReVipUriDomainDTO : ReVipInfoDTO
    {
        /// <summary>
        /// Null when the reply carries no address data, so check before reading any domain.
        /// </summary>
        public VipUriDomain dataInfo { get; set; }
    }

    /// <summary>
    /// Set of base addresses the client uses for each service, plus how often to refresh them.
    /// </summary>
    public class VipUriDomain
    {
        /// <summary>
        /// api
        /// </summary>
        public string posUriDomain { get; set; }
        /// <summary>
        /// 静态文件服务器
        /// </summary>
        public string clientUriDomain { get; set; }
        /// <summary>
        /// 云平台(shopkeeper)
        /// </summary>
        public string cloudUriDomain { get; set; }
        /// <summary>
        /// 小票
        /// </summary>
        public string reportUriDomain { get; set; }
        /// <summary>
        /// 数据刷新时间
        /// </summary>
        public int flushPeriod { get; set; }
    }
}
