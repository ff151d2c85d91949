namespace PubConsole.YunVip
{
	/// <summary>
	/// 公共查询借口参数(根据id查询，可以是统计放in ID)
	/// </summary>
	public class CommonQueryParam
	{
        /// <summary>
        /// 参数集合
        /// </summary>
		public long paramData { get; set; }
	}
}
