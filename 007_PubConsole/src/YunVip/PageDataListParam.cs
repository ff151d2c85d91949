namespace PubConsole.YunVip
{
	/// <summary>
	/// 获取会员导入分页数据参数
	/// </summary>
	public class PageDataListParam
	{
        /// <summary>
        /// 异常数据“允许修改手机号”是否合并明细手机号一致的数据 是：1 否：0
        /// </summary>
        public int allowRepeatMobile { get; set; }
        /// <summary>
        /// businessType 必填 业务类型 优惠券码批量删除:0001 会员积分批量修改:0002 优惠券码批量修改:0003
        /// 会员信息批量修改:0004 店员信息批量修改:0005
        /// </summary>
        public int businessType { get; set; }
        /// <summary>
        /// 手机号码或块码
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public int merchantId { get; set; }
        /// <summary>
		/// 当前页
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// 每页显示数量
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// progressId 必填 进度标识
        /// </summary>
        public long progressId { get; set; }
        /// <summary>
        /// startRow 必填 从第几行开始查询
        /// </summary>
        public int startRow { get; set; }
        /// <summary>
        /// wrongType 必填 错误类型 全部 0000 会员卡号重复 0001 会员卡面号重复 0002 手机号已存在 0003 生日无效 0004 性别无效 0005 地址无效 0006 邮箱无效 0007 允许修改手机号
        /// </summary>
        public int wrongType { get; set; }
	}
}
