/*
 * Holds a token reply with snake_case members; error and access_token are independent, and
 * expires_in is text to parse before any expiry arithmetic.
 */
namespace PubConsole.Invoice
{
    public class resultTokenTemp
    {
        /// <summary>
        /// 错误编码
        /// </summary>
        public string error { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string error_description { get; set; }
        /// <summary>
        /// 访问账户唯一标识
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// token有效时长
        /// </summary>
        public string expires_in { get; set; }
        /// <summary>
        /// userId
        /// </summary>
        public string userId { get; set; }
    }
}
