/*
 * Flat record of one score change on a card. It carries merchant, branch, operator, the operation
 * type and subtype codes, status, the scored amount, and the main and refund order numbers.
 */
namespace JALVINO.SH.Service.DTO
{
    public class ScoredOrderSimpleBoDTO
    {
        public string branchNo { get; set; }
        public string description { get; set; }
        public string cardNo { get; set; }
        public long merchantId { get; set; }
        public string operateBy { get; set; }
        public string operateOrderNo { get; set; }
        public int operateSubType { get; set; }
        /// <summary>
        /// operateTime is a string, so its format is whatever the producer writes, and nothing here
        /// parses it.
        /// </summary>
        public string operateTime { get; set; }
        public int operateType { get; set; }
        public decimal scored { get; set; }
        public int status { get; set; }
        public int limitQuantityFlag { get; set; }
        public string mainOrderNo { get; set; }
        public string refundOrderNo { get; set; }
    }
}
