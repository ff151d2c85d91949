/*
 * ReVipInfoDTO adds an untyped dataInfo payload to the shared returnCode and message reply fields
 * (ReVipDTOBase, shared with 007 in 011).
 * AesInfoDTO pairs a merchant id with a data string.
 */
namespace JALVINO.SH.Service.DTO
{
    public class ReVipInfoDTO : ReVipDTOBase
    {
        public object dataInfo { get; set; }
    }

    public class AesInfoDTO
    {
        public long merchantId { get; set; }

        public string data { get; set; }
    }
}
