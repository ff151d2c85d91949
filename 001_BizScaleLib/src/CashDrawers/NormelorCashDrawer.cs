/*
 * Wraps an OPOS cash drawer control behind the CashDrawer base and keeps at most one instance for
 * each device number 1 or 2, each bound to its own OPOS logical name. Callers get an instance from
 * GetCashDrawer and call Initialize to open, claim and enable the device. They then use OpenDrawer
 * or OpenDrawerAndWaitForClose, and finally Close. Initialize and both open calls copy the
 * control's ResultCode into the inherited _resultCode and return it, with 0 meaning success.
 */
using System.Collections.Generic;

namespace BizScaleLib.CashDrawers
{
    public class NormelorCashDrawer : CashDrawer
    {
        private const string CashDrawer1 = "BizerbaCashDrawer1";
        private const string CashDrawer2 = "BizerbaCashDrawer2";
        /// <summary>
        /// Null until Initialize runs, and DrawerOpened, OpenDrawer and OpenDrawerAndWaitForClose
        /// use it without a null check, so Initialize must be called first.
        /// </summary>
        private POS.Devices.OPOSCashDrawer _cashDrawer;//1,2
        private string _name;
        private static NormelorCashDrawer _cashdrawer1;
        private static NormelorCashDrawer _cashdrawer2;

        /// <summary>
        /// Creates the instance for 1 or 2 on first use and caches it, so repeated calls with the
        /// same number return the same object; any other number returns null.
        /// </summary>
        public static NormelorCashDrawer GetCashDrawer(int devNo)
        {
            NormelorCashDrawer cash = null;
            if (devNo == 1)
            {
                cash = _cashdrawer1 ?? (_cashdrawer1 = new NormelorCashDrawer(CashDrawer1));
            }
            if (devNo == 2)
            {
                cash = _cashdrawer2 ?? (_cashdrawer2 = new NormelorCashDrawer(CashDrawer2));
            }
            return cash;
        }
        /// <summary>
        /// These display names are not the OPOS logical names that Initialize passes to Open.
        /// </summary>
        public static List<string> GetAllCashDrawers()
        {
            List<string> lst = new List<string>();
            lst.Add("CashDrawer1");
            lst.Add("CashDrawer2");
            return lst;
        }
        private NormelorCashDrawer(string name)
        {
            _name = name;
        }

        public override int Initialize()
        {
            _cashDrawer = new POS.Devices.OPOSCashDrawerClass();
            _cashDrawer.Open(_name);
            if (_cashDrawer.ResultCode == 0)
            {
                // The claim happens only when Open succeeded, but DeviceEnabled is set either way,
                // so the returned code is whatever that last step left.
                _cashDrawer.ClaimDevice(1000);
            }
            _cashDrawer.DeviceEnabled = true;
            return _resultCode = _cashDrawer.ResultCode;
        }

        public bool DrawerOpened()
        {
            return _cashDrawer.DrawerOpened;
        }

        public override int OpenDrawer()
        {
            // When the drawer already reports open, no request is sent and the returned code is
            // whatever the control last recorded.
            if (!_cashDrawer.DrawerOpened)
            {
                _cashDrawer.OpenDrawer();
            }
            return _resultCode = _cashDrawer.ResultCode;
        }
        public override int OpenDrawerAndWaitForClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {
            if (!_cashDrawer.DrawerOpened)
            {
                _cashDrawer.OpenDrawer();
                // Waits for the close only when the open call succeeded and the drawer really
                // reports open, so a failed open returns at once with its error code.
                if (_cashDrawer.ResultCode == 0 && _cashDrawer.DrawerOpened)
                {
                    _cashDrawer.WaitForDrawerClose(beepTimeout, beepFrequency, beepDuration, beepDelay);
                }
            }
            return _resultCode = _cashDrawer.ResultCode;
        }
        public override int Close()
        {
            if (_cashDrawer != null)
            {
                _cashDrawer.DeviceEnabled = false;
                _cashDrawer.ReleaseDevice();
                _cashDrawer.Close();
            }
            // Returns 0 when Initialize never ran; otherwise returns the code from the control's
            // Close call, which is not stored in _resultCode.
            return _cashDrawer == null ? 0 : _cashDrawer.ResultCode;
        }
    }
}
