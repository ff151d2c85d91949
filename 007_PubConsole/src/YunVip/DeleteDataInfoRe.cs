/*
 * Response for clearing table data: ReVipDTOBase fields plus an untyped dataInfo payload.
 */
namespace PubConsole.YunVip
{
	public class DeleteDataInfoRe:ReVipDTOBase
	{
		public object dataInfo { get; set; }
	}
}
