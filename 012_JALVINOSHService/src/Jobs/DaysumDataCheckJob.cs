/*
 * Quartz job that resolves a DaysumUploadCheckHandler from the engine container on each run and
 * calls VerifyUploadData. It catches nothing, so exceptions reach Quartz.
 */
using JALVINO.SH.Service.Business.Trans;
using Quartz;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>
    /// 日结数据异常检查
    /// </summary>
    [DisallowConcurrentExecution]
    public class DaysumDataCheckJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            EVMETOREngine.Instance.Container
                .Get<DaysumUploadCheckHandler>()
                .VerifyUploadData();
        }
    }
}
