/*
 * The scheduled jobs that BackgroundTransWorker.Start schedules besides the ones in src/Jobs: each
 * resolves its handler from the container and runs it, as the existing jobs do.
 */
using System;
using Quartz;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Utils;

namespace JALVINO.SH.Service.Jobs
{
    /// <summary>云会员断网积分上传</summary>
    [DisallowConcurrentExecution]
    public class VipAccJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<VipAccHandler>().ScoreUpload();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>会员消费流水上传: POS流水、POS消费、储值卡付款、会员流水</summary>
    [DisallowConcurrentExecution]
    public class VipSaleFlowJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                var handler = EVMETOREngine.Instance.Container.Get<VipSaleFlowHandler>();
                handler.UploadPosFlow();
                handler.UploadPosSale();
                handler.UploadCardPayList();
                handler.UploadVipFlow();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>销售分析上传</summary>
    [DisallowConcurrentExecution]
    public class SaleAnalyseJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<SaleAnalyseHandler>().SaleAnalyseUpload();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>缴款数据上传</summary>
    [DisallowConcurrentExecution]
    public class PosPayInJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<PosPayInHandler>().Upload();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>付款方式商品编码上传</summary>
    [DisallowConcurrentExecution]
    public class PayWayItemNoUploadJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<PaywayItemNoUploadHandler>().UploadData();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>推荐商品日结</summary>
    [DisallowConcurrentExecution]
    public class RecoDaySumJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<RecoDaySumHandler>().DaySum();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>会员分销提成计算并上传(日期为空时取昨天)</summary>
    [DisallowConcurrentExecution]
    public class VipDeductJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            EVMETOREngine.Instance.Container.Get<VipDeductHandler>().VipDeductUpload(string.Empty, string.Empty);
        }
    }

    /// <summary>会员分销提成上传核对</summary>
    [DisallowConcurrentExecution]
    public class VipDeductCheckJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                EVMETOREngine.Instance.Container.Get<VipDeductUploadCheckHandler>().VerifyUploadData();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>
    /// 安装并启动数据同步代理服务(IDASSyncAgent)。The agent's installer is not part of this product;
    /// the job starts the service when it is installed and logs that it is missing otherwise.
    /// </summary>
    [DisallowConcurrentExecution]
    public class NinthJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                if (WinServiceHelper.CheckServiceInstalled("IDASSyncAgent"))
                    WinServiceHelper.StartupService("IDASSyncAgent", autoSearchSvc: true, 3, 30);
                else
                    Logger.Error("数据同步代理服务IDASSyncAgent未安装。");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
