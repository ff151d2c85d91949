// Stand-in for the OPOS cash drawer control object (POS.Devices.OPOSCashDrawer).
// Each opening is appended to the device file <OPOS_DEVICE_DIR>/<name>.txt as a line "open <time>".
// No one stands at the drawer: WaitForDrawerClose returns once the drawer is shut (it logs "closed").
using System;
using System.IO;

namespace POS.Devices
{
    public interface OPOSCashDrawer
    {
        int Open(string deviceName);
        int ClaimDevice(int timeout);
        int ReleaseDevice();
        int Close();
        bool DeviceEnabled { get; set; }
        int ResultCode { get; }
        bool DrawerOpened { get; }
        int OpenDrawer();
        int WaitForDrawerClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay);
    }

    public class OPOSCashDrawerClass : OposDevice, OPOSCashDrawer
    {
        public bool DrawerOpened { get; private set; }

        public int OpenDrawer()
        {
            if (!Ready()) return ResultCode;
            File.AppendAllText(_file, "open " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
            DrawerOpened = true;
            return ResultCode;
        }

        public int WaitForDrawerClose(int beepTimeout, int beepFrequency, int beepDuration, int beepDelay)
        {
            if (!Ready()) return ResultCode;
            if (DrawerOpened)
            {
                File.AppendAllText(_file, "closed " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
                DrawerOpened = false;
            }
            return ResultCode;
        }
    }
}
