using System;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.Business.Trans;

namespace JALVINO.SH.Service.Business.Trans {

    /// <summary>
    /// 自定义数据处理
    /// </summary>
    public interface ICustomDownloadHandler {

        /// <summary>
        /// 报告执行过程信息
        /// </summary>
        Action<string> OnReportProgress { get; set; }

        /// <summary>
        /// 异常出现时执行
        /// </summary>
        Action<Exception> OnException { get; set; }

        /// <summary>
        /// 实际处理数据
        /// </summary>
        /// <param name="downloadParameter"></param>
        /// <param name="responseDTO"></param>
        /// <returns></returns>
        int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO);
    }
}
