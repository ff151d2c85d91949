/*
 * Quartz job that downloads data through a DownloadHandler taken from the engine container, then
 * reloads the Yun member config. The constructor wires three callbacks onto the handler. Progress
 * messages are ignored, handler exceptions are logged, and on completion FlushLog seeds an
 * init_download row and prunes old transfer journal rows. DisallowConcurrentExecution stops Quartz
 * from running two instances of this job at the same time.
 */
using System;
using Quartz;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data.Flying;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>
    /// 后台数据下载任务
    /// </summary>
    [DisallowConcurrentExecution]
    public class BackgroundDownloadJob : IJob
    {
        JALVINO.SH.Service.Business.Trans.DownloadHandler
            _downloadHandler;

        public BackgroundDownloadJob()
        {
            _downloadHandler = EVMETOREngine.Instance.Container
                .Get<JALVINO.SH.Service.Business.Trans.DownloadHandler>();
            _downloadHandler.OnReportProgress = ReportProgress;
            _downloadHandler.OnException = LogException;
            // FlushLog runs when the handler signals completion, not when Execute returns.
            _downloadHandler.Complete = FlushLog;
        }

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                //无需写入传输日志
                _downloadHandler.Download("");
                // Runs only after Download returns without throwing. Exceptions from either call
                // are logged and swallowed, so Quartz sees the run as finished.
                EVMETOREngine.Instance.Config.GetYunMemberConfig(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 刷新必要的日志数据
        /// </summary>
        private void FlushLog()
        { 
            // The INSERT is guarded by IF NOT EXISTS, so repeated completions leave a single
            // init_download row with value '1'.
            var dbContext = EVMETOREngine.Instance.Container.Get<IDbContext>();
            //初始化下载日志表信息
            dbContext.SqlQuery(
                @"IF NOT EXISTS (SELECT 1 FROM dbo.t_sys_system WHERE sys_var_id = 'init_download')
                              BEGIN INSERT INTO dbo.t_sys_system ( sys_var_id, sys_var_name, sys_var_value )
                              VALUES ('init_download', 'init_download',  '1') END", new { });
            int deleteSpan = EVMETOREngine.Instance.Config.FlushJournalLogDaysBefore;
            // Zero or a negative value disables pruning. With 30, rows whose TransTime is before
            // midnight 30 days back from today are deleted.
            if (deleteSpan > 0)
            {
                dbContext.SqlQuery(
                    "DELETE FROM dbo.sys_DataTransferJournal WHERE TransTime < @TransTime",
                    new { TransTime = DateTime.Now.Date.AddDays(-deleteSpan) });
            }
        }

        private void ReportProgress(string message)
        {
        }

        private void LogException(Exception exception)
        {
            Logger.Error("后台下载任务异常：", exception);
        }
    }


}
