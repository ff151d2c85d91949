/*
 * Checks, starts and stops Windows services through ServiceController. Start and stop retry a
 * number of times, waiting up to the given seconds each time; with autoSearchSvc a service not
 * found under its exact name is looked up among the installed services by a name that contains it.
 * Where no service control manager is available every call reports failure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace JALVINO.SH.Service.Utils
{
    public static class WinServiceHelper
    {
        private static ServiceController FindService(string serviceName, bool autoSearchSvc)
        {
            try
            {
                var services = ServiceController.GetServices();
                var svc = services.FirstOrDefault(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
                if (svc == null && autoSearchSvc)
                    svc = services.FirstOrDefault(s => s.ServiceName.IndexOf(serviceName, StringComparison.OrdinalIgnoreCase) >= 0);
                return svc;
            }
            catch (Exception ex)
            {
                Logger.Error("读取Windows服务列表失败：" + ex.Message);
                return null;
            }
        }

        public static bool CheckServiceInstalled(string serviceName)
        {
            return FindService(serviceName, false) != null;
        }

        public static bool StartupService(string serviceName, bool autoSearchSvc = false, int retryTimes = 1, int timeoutSeconds = 30)
        {
            return Control(serviceName, autoSearchSvc, retryTimes, timeoutSeconds, ServiceControllerStatus.Running, s => s.Start());
        }

        public static bool StopService(string serviceName, bool autoSearchSvc = false, int retryTimes = 1, int timeoutSeconds = 30)
        {
            return Control(serviceName, autoSearchSvc, retryTimes, timeoutSeconds, ServiceControllerStatus.Stopped, s => { if (s.CanStop) s.Stop(); });
        }

        /// <summary>停止服务，停不下来时结束其进程。</summary>
        public static bool StopServiceMandatory(string serviceName)
        {
            if (StopService(serviceName, false, 3, 30)) return true;
            var svc = FindService(serviceName, false);
            if (svc == null) return true;
            try
            {
                foreach (var p in Process.GetProcessesByName(serviceName)) p.Kill();
                svc.Refresh();
                return svc.Status == ServiceControllerStatus.Stopped;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("强制停止服务{0}失败。", serviceName), ex);
                return false;
            }
        }

        private static bool Control(string serviceName, bool autoSearchSvc, int retryTimes, int timeoutSeconds,
            ServiceControllerStatus target, Action<ServiceController> action)
        {
            var svc = FindService(serviceName, autoSearchSvc);
            if (svc == null)
            {
                Logger.Error(string.Format("服务{0}未安装。", serviceName));
                return false;
            }
            for (int i = 0; i < Math.Max(1, retryTimes); i++)
            {
                try
                {
                    svc.Refresh();
                    if (svc.Status == target) return true;
                    action(svc);
                    svc.WaitForStatus(target, TimeSpan.FromSeconds(timeoutSeconds));
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("服务{0}操作失败，第{1}次。", serviceName, i + 1), ex);
                }
            }
            return false;
        }
    }
}
