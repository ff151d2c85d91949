/*
 * Holds four string settings: merchant id, merchant key, a secret offset and an online URL.
 */
namespace JALVINO.SH.Service.DTO
{
    public class YunMemberConfigDTO
    {
        public string MerchantId { get; set; }

        public string MerchantKey { get; set; }

        public string SecretOffset { get; set; }

        public string OnlineUrl { get; set; }
    }
}
