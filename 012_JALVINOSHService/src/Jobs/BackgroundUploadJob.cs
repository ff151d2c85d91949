/*
 * Quartz job that pushes pending transfer data through the static BaseTransHandler.UploadAll,
 * passing a no-op progress callback and an exception logger. Concurrent runs are disallowed, and
 * any exception escaping UploadAll is logged rather than rethrown.
 */
using System;
using Quartz;
using JALVINO.SH.Service.Business.Trans;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.Utils;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>
    /// 后台数据上传任务
    /// </summary>
    [DisallowConcurrentExecution]
    public class BackgroundUploadJob : IJob
    {
        public BackgroundUploadJob()
        {
        }

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                BaseTransHandler.UploadAll(true, ReportProgress, LogException);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        } 

        private void ReportProgress(string message)
        {
        }

        private void LogException(Exception exception)
        {
            Logger.Error("后台上传任务异常：", exception);
        }
    }
}
