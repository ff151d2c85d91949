/*
 * Carries a reply's integer status code, message text and error code as settable properties over
 * private fields, marked serializable so those fields travel with the object.
 */
using System;

namespace PubElecApi
{
    /// <summary>
    /// api封装返回数据类
    /// </summary>
    [Serializable]
    public class ResultApiInfoDTO
    {
        private int _Code;
        /// <summary>
        /// 状态码
        /// </summary>
        public int Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        private string _Message;
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// A string, unlike Code, and null until set.
        /// </summary>
        private string _ErrorCode;
        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }
    }
}
