/*
 * A cancellation request names the invoice by invoiceId, invoiceCode and invoiceNo strings.
 * invoiceCancellationTempResult returns one invoiceCancellationResult holding an invoiceId inside
 * the inherited code/describe envelope.
 */
namespace PubConsole.Invoice
{
    public class invoiceCancellationTemp
    {
        /// <summary>
        /// 发票服务商发起的发票标识
        /// </summary>
        public string invoiceId { get; set; }
        /// <summary>
        /// 发票代码
        /// </summary>
        public string invoiceCode { get; set; }
        /// <summary>
        /// 发票号码
        /// </summary>
        public string invoiceNo { get; set; }
    }
    public class invoiceCancellationResult
    {
        /// <summary>
        /// 发票标识
        /// </summary>
        public string invoiceId { get; set; }
    }
    /// <summary>
    /// result stays null when the reply carries none.
    /// </summary>
    public class invoiceCancellationTempResult : resultTemp
    {
        /// <summary>
        /// 结果集
        /// </summary>
        public invoiceCancellationResult result { get; set; }
    }
}
