/*
 * Runs a scheduled check for staged software updates. After a pause of 1 to 59 seconds it goes on
 * only when running as the service, on an initialised system that has a branch number. If the
 * pre-upgrader starts an update, it stops the background worker, waits a second and ends the
 * process with exit code 1. Errors are logged and never rethrown.
 */
using System;
using System.Threading;
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.Upgrade;
using EVMETOR.Core;

namespace JALVINO.SH.Service.Business.Trans
{
    public class GrayUpdateCheckJobHandler : BaseTransHandler
    {
        public GrayUpdateCheckJobHandler()
            : base(string.Empty)
        {
        }

        public void GrayUpdateCheckJob()
        {
            try
            {
                Thread.Sleep(TimeSpan.FromSeconds(Math.Abs(new Random().Next(1, 60))));

                if (EVMETOREngine.Instance.RunningType != BootType.Service) { return; }

                if (!EVMETOREngine.Instance.Config.SystemInitilized || string.IsNullOrEmpty(EVMETOREngine.Instance.Config.BranchNo)) { return; }

                PreUpgrader preUpgrader = new PreUpgrader();
                if (preUpgrader.CheckAndStartUpdate())
                {
                    EVMETOREngine.Instance.BackgroundWorker.Stop();
                    // Close Server
                    Thread.Sleep(1000);
                    Environment.Exit(1);
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp);
            }
        }
    }
}
