/*
 * Shapes the uniform reply: message, integer status, success flag and a list of result entries,
 * each a plain property over a private field; nothing ties IsSuccess to MessageCode.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PubElecApi
{
    /// <summary>
    /// 接口统一返回
    /// </summary>
    public class ApiResult
    {
        private string _Message;
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Message { get => _Message; set => _Message = value; }

        private int _MessageCode;
        /// <summary>
        /// 返回状态
        /// </summary>
        public int MessageCode { get => _MessageCode; set => _MessageCode = value; }

        private bool _IsSuccess;
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get => _IsSuccess; set => _IsSuccess = value; }

        /// <summary>
        /// Starts null rather than empty, so readers must check for null before iterating.
        /// </summary>
        private List<ApiResultData> _Data = null;
        /// <summary>
        /// 具体数据
        /// </summary>
        public List<ApiResultData> Data { get => _Data; set => _Data = value; }
    }
}
