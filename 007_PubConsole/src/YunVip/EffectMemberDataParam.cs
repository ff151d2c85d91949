namespace PubConsole.YunVip
{
	/// <summary>
	/// 生效会员导入数据的参数
	/// </summary>
	public class EffectMemberDataParam
	{
		/// <summary>
		/// 异常数据“允许修改手机号”是否合并明细手机号一致的数据 是：1 否：0
		/// </summary>
		public int allowRepeatMobile { get; set; }
		/// <summary>
		/// 文件id
		/// </summary>
		public long progressId { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public int merchantId { get; set; }

	}
}
