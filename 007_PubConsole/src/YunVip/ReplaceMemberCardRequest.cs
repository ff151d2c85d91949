namespace PubConsole.YunVip
{
    /// <summary>
    /// 会员卡号，卡面号替换的参数数据
    /// </summary>
    public class ReplaceMemberCardRequest
    {
        /// <summary>
        /// 服务站编号，server过程中设置的数据
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 新的会员卡面号
        /// </summary>
        public string newCardFaceNo { get; set; }
        /// <summary>
        /// 新的会员卡卡号
        /// </summary>
        public string newCardNo { get; set; }
        /// <summary>
        /// 操作时间，server过程中lazy数据
        /// </summary>
        public string operateTime { get; set; }
        /// <summary>
        /// 备注,server端设置的数据
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 商户编号,server端设置的数据
        /// </summary>
        public int merchantId { get; set; }
        /// <summary>
        /// 操作者名称
        /// </summary>
        public string @operator { get; set; }
    }
}
