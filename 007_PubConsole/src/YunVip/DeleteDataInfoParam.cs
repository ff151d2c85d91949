namespace PubConsole.YunVip
{
	/// <summary>
	/// 清除数据表中数据数量参数
	/// </summary>
	public class DeleteDataInfoParam
	{
        /// <summary>
        /// 参数集合
        /// </summary>
        public long paramData { get; set; }
	}
}
