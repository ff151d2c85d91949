/*
 * Generic reply with a bool isSuccess and a message; data is one string, so structured content
 * inside it needs a second parse.
 */
namespace PubConsole.Invoice
{
    public class resultSX
    {
        /// <summary>
        /// 是否成功标识
        /// </summary>
        public bool isSuccess { get; set; }
        /// <summary>
        /// 服务器响应消息
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 服务器返回具体数据
        /// </summary>
        public string data { get; set; }
    }
}
