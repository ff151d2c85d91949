/*
 * The reply fields every cloud-member API answer carries: a return code (1000 = success) and a
 * message. Shared by PubConsole (007, YunVip) and the branch service (012).
 * ReVipInfoDTO adds the untyped dataInfo payload; typed replies hide it with their own dataInfo.
 */
namespace PubConsole.YunVip
{
    public class ReVipDTOBase
    {
        public int returnCode { get; set; }

        public string message { get; set; }
    }

    public class ReVipInfoDTO : ReVipDTOBase
    {
        public object dataInfo { get; set; }
    }
}
