/*
 * Quartz job that uploads branch lock information after a random wait, using a
 * BranchLockInfoHandler resolved from the engine container when the job is constructed. Exceptions
 * from the wait or the upload are logged and swallowed.
 */
using System;
using Quartz;
using JALVINO.SH.Service.Business.Trans;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.Utils;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>
    /// 定时上传分店锁信息数据
    /// </summary>
    [DisallowConcurrentExecution]
    public class BranchLockInfoJob : IJob
    {
        BranchLockInfoHandler _handler;

        public BranchLockInfoJob()
        {
            _handler = EVMETOREngine.Instance.Container
                .Get<BranchLockInfoHandler>();
        }

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                //延时上传分店锁信息数据
                int delayMillisecond = new Random().Next(1, 10 * 60 * 1000);
                Logger.DebugFormat("定时执行定时上传分店锁信息数据任务延时：{0}毫秒后开始。", delayMillisecond);
                // The delay is between 1 ms and just under 600000 ms (ten minutes), and this
                // thread stays blocked for all of it before the upload starts.
                System.Threading.Thread.Sleep(delayMillisecond);
                _handler.BranchLockInfoUpload();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
