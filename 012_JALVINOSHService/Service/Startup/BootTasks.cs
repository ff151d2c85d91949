/*
 * The boot tasks (Order 999): EVMETOREngine.Execute runs the one for the running boot type.
 * Service runs as a Windows service (under Mono, in the foreground); Config runs the same service in this console, printing the
 * socket host's messages, until Enter (or the end of input); Upgrade copies the new version in
 * place (PostUpgrader) with the argument PreUpgrader started it with.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using EVMETOR.Core;

namespace JALVINO.SH.Service.Infrastructure
{
    public class BootTask : IStartupTask
    {
        public int Order { get { return 999; } }

        public string Description { get { return "启动程序"; } }

        public void Execute()
        {
            var engine = EVMETOREngine.Instance;
            switch (engine.RunningType)
            {
                case BootType.Service:
                    if (Type.GetType("Mono.Runtime") == null)
                    {
                        System.ServiceProcess.ServiceBase.Run(new BranchWinService());
                        break;
                    }
                    // Mono has no service control manager here: the service runs in the foreground until stopped.
                    engine.StartService();
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                    break;
                case BootType.Upgrade:
                    var args = engine.StartupArgs;
                    new Upgrade.PostUpgrader(args.Length > 2 ? args[2] : string.Empty).CopyToNewVersion();
                    // The engine built the (unstarted) scheduler, whose threads would keep the process alive.
                    engine.BackgroundWorker.JobScheduler.Shutdown();
                    break;
                default:
                    engine.SocketHost.DisplayMsg = Console.WriteLine;
                    engine.StartService();
                    Console.WriteLine("服务已启动，按回车键退出。");
                    Console.ReadLine();
                    BranchWinService.StopEngine();
                    break;
            }
        }
    }

    /// <summary>Windows服务</summary>
    public class BranchWinService : System.ServiceProcess.ServiceBase
    {
        public BranchWinService()
        {
            ServiceName = Constant.WinServiceName;
        }

        protected override void OnStart(string[] args)
        {
            // StartService waits for the database, so it runs beside the service control manager.
            Task.Factory.StartNew(() => EVMETOREngine.Instance.StartService());
        }

        protected override void OnStop()
        {
            StopEngine();
        }

        public static void StopEngine()
        {
            try
            {
                EVMETOREngine.Instance.BackgroundWorker.Stop();
                EVMETOREngine.Instance.SocketHost.CloseConnection(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
