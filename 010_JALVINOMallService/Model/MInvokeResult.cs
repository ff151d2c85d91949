namespace JALVINO.Mall.Service.Model
{
    /// <summary>
    /// 服务调用结果
    /// </summary>
    public class MInvokeResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// 服务端返回码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 结果数据：上传标志("1","2","")或服务端返回对象
        /// </summary>
        public object Result { get; set; }
    }
}
