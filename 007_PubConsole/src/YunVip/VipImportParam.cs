namespace PubConsole.YunVip
{
    /// <summary>
    /// Bulk import options; the balance and score flags are 1 or 0, not booleans, because they are
    /// sent as integers.
    /// </summary>
    public class VipImportParam
    {
        /// <summary>
        /// 导入的会员帐户积分是否是积分的绝对值 是：1 否：0
        /// </summary>
        public int accountScore { get; set; }
        /// <summary>
        /// 异常数据“允许修改手机号”是否合并明细手机号一致的数据 是：1 否：0
        /// </summary>
        public int allowRepeatMobile { get; set; }
        /// <summary>
        /// 导入的会员帐户余额是否是余额绝对值 是：1 否：0
        /// </summary>
        public int cashBalance { get; set; }
        /// <summary>
        /// 批量修改大小、每次最多处理数
        /// </summary>
        public int dataSize { get; set; }
        /// <summary>
        /// 商户id
        /// </summary>
        public int merchantId { get; set; }
        /// <summary>
        /// 导入的会员帐户赠送余额是否是赠送余额绝对值 是：1 否：0
        /// </summary>
        public int pettyBalance { get; set; }
    }
}
