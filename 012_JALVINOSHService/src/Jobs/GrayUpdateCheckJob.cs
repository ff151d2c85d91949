/*
 * Quartz job that resolves a GrayUpdateCheckJobHandler from the engine container on each run and
 * calls its GrayUpdateCheckJob method. It catches no exceptions, and concurrent runs are
 * disallowed.
 */
using Quartz;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>
    /// 定时更新灰度
    /// </summary>
    [DisallowConcurrentExecution]
    public class GrayUpdateCheckJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            EVMETOREngine.Instance.Container
                .Get<GrayUpdateCheckJobHandler>()
                .GrayUpdateCheckJob();
        }
    }
}
