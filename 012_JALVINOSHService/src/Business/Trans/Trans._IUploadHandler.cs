using System;

namespace JALVINO.SH.Service.Business.Trans {

    /// <summary>
    /// 数据上传处理类
    /// </summary>
    public interface IUploadHandler {

        /// <summary>
        /// 执行时间
        /// </summary>
        long ExecuteTime { get; }

        /// <summary>
        /// 异常信息
        /// </summary>
        Action<Exception> OnException { get; set; }

        /// <summary>
        /// 报告进度
        /// </summary>
        Action<string> OnReportProgress { get; set; }

        /// <summary>
        /// 上传数据到云服务器
        /// </summary>
        /// <param name="incrementUpload">是否是增量上传，对于首次上传，应该是全量上传策略</param>
        void UploadData(bool incrementUpload);
    }
}
