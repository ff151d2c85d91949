/*
 * The exception raised when a JSON request to the server fails. It keeps the requested resource
 * and the posted data as properties, but its message holds only the given text and the length of
 * the data.
 */
namespace JALVINO.SH.Service.Infrastructure {
    using System;

    /// <summary>
    /// 基于JSON的WCF进行通讯所引发的异常
    /// </summary>
    public class CommunicationException : Exception {
        /// <summary>
        /// 请求的资源
        /// </summary>
        public String Url { get; set; }

        /// <summary>
        /// 请求参数
        /// </summary>
        public String PostData { get; set; }

        /// <summary>
        /// 服务端发送的更详细错误信息
        /// </summary>
        public String ServerError { get; set; }

        /// <param name="url">请求的资源</param>
        /// <param name="msg">异常信息</param>
        /// <param name="json">请求参数</param>
        /// <param name="exception">异常</param>
        public CommunicationException(string url, String msg, String json, Exception exception) :
            base(string.Format("<{0}><DATA LENGTH>:{1}", msg, json == null ? 0 : json.Length), exception) {
            // The base message has the form "<msg><DATA LENGTH>:n". For example, msg "timeout"
            // with a 42-character json gives "<timeout><DATA LENGTH>:42", and a null json gives 0.
            // ServerError is not set here and stays null until it is assigned.
            this.Url = url;
            this.PostData = json;
        }
    }
}
