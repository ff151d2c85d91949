/*
 * ReVipInfoDTO adds an untyped dataInfo payload to the shared returnCode and message reply fields.
 * AesInfoDTO pairs a merchant id with a data string.
 */
namespace JALVINO.SH.Service.DTO
{
    public class ReVipInfoDTO : ReVipDTOBase
    {
        public object dataInfo { get; set; }
    }

    public class ReVipDTOBase
    {
        public int returnCode { get; set; }

        public string message { get; set; }
    }

    public class AesInfoDTO
    {
        public long merchantId { get; set; }

        public string data { get; set; }
    }
}
