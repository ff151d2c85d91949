/*
 * Drives a cash drawer through a native kick-out function instead of OPOS, with one shared
 * instance whatever the device number. Only OpenDrawer talks to the hardware; Initialize, Close
 * and OpenDrawerAndWaitForClose just return 0.
 */
using System.Collections.Generic;

namespace BizScaleLib.CashDrawers
{
    internal class SNBCCashDrawer : CashDrawer
    {
        [System.Runtime.InteropServices.DllImport("POSDLL.dll")]
        public extern static int POS_KickOutDrawer(int nID, int nOnTimes, int nOffTimes);

        private static SNBCCashDrawer _cashDrawer;

        /// <summary>
        /// devNo is ignored: every caller gets the same lazily created instance.
        /// </summary>
        public static SNBCCashDrawer GetCashDrawer(int devNo)
        {
            if (_cashDrawer == null)
            {
                _cashDrawer = new SNBCCashDrawer();
            }
            return _cashDrawer;
        }
        public static List<string> GetAllCashDrawers()
        {
            List<string> lst = new List<string>();
            lst.Add("Cashdrawer1");
            return lst;
        }
        private SNBCCashDrawer()
        {
        }

        public override int Initialize()
        {
            return 0;
        }
        public override int Close()
        {
            return 0;
        }
        public override int OpenDrawer()
        {
            // Tries ID 0 first and tries ID 1 only if that fails. Success on the first try gives
            // 0. Otherwise the second call's code goes to the next line, where POS_SUCCESS is
            // turned into 0 and any other code is returned unchanged.
            int resultCode = POS_KickOutDrawer(0, 100, 80) == POS_SUCCESS ? 0 : POS_KickOutDrawer(1, 100, 80);
            return _resultCode = resultCode == POS_SUCCESS ? 0 : resultCode;
        }
        public override int OpenDrawerAndWaitForClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {
            return 0;
        }
        
    }
}
