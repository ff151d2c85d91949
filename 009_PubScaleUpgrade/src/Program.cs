/*
 * Entry point that allows only one running copy machine-wide, then opens the upgrade form with the
 * command-line arguments, or exits at once when there are none.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace PubScaleUpgrade
{
    static class Program
    {
        //程序标志   
        private static Mutex appMutex;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] parm)
        {
            //通过系统名称，判断是否有程序实例在运行
            String strPrgGlobalID = "EVMETORElectronicScaleUpgrade";
            String strMutexName = "Global\\" + strPrgGlobalID;
            bool bFirstRun;
            // The Global\ prefix shares the mutex across user sessions; keeping it in a static
            // field holds ownership until the process ends.
            appMutex = new Mutex(true, strMutexName, out bFirstRun);
            if (!bFirstRun)
            {
                appMutex.Close();
                appMutex = null;
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (parm.Length == 0)
            {
                Application.Exit();
                return;
            }
            try
            {
                Application.Run(new FrmUpgrade(parm));
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
