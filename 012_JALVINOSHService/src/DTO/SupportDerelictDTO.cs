/*
 * AesInfoDTO pairs a merchant id with a data string.
 * (ReVipInfoDTO, the untyped dataInfo reply, is shared with 007 and written once in 011.)
 */
namespace JALVINO.SH.Service.DTO
{
    public class AesInfoDTO
    {
        public long merchantId { get; set; }

        public string data { get; set; }
    }
}
