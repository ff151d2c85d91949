/*
 * Pairs a card number and level with its recommend and super-recommend ids.
 */
namespace JALVINO.SH.Service.DTO
{
    public class VipFatherDTO
    {
        public string cardNo { get; set; }
        public string levelNo { get; set; }
        public string recommendId { get; set; }
        public string superRecommendId { get; set; }
    }
}
