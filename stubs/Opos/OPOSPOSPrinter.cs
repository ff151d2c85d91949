// Stand-in for the OPOS POS printer control object (POS.Devices.OPOSPOSPrinter).
// What the printer would print is appended to the device file <OPOS_DEVICE_DIR>/<name>.txt: text as printed
// (escape sequences "ESC|..." left out), "[cut n%]" per cut and "[bitmap file]" per image.
using System.IO;
using System.Text.RegularExpressions;

namespace POS.Devices
{
    public interface OPOSPOSPrinter
    {
        int Open(string deviceName);
        int ClaimDevice(int timeout);
        int ReleaseDevice();
        int Close();
        bool DeviceEnabled { get; set; }
        int ResultCode { get; }
        int PrintNormal(int station, string data);
        int CutPaper(int percentage);
        int PrintBitmap(int station, string fileName, int width, int alignment);
        int CheckHealth(int level);
    }

    public class OPOSPOSPrinterClass : OposDevice, OPOSPOSPrinter
    {
        public int PrintNormal(int station, string data)
        {
            if (!Ready()) return ResultCode;
            File.AppendAllText(_file, Regex.Replace(data, "\x1b\\|[0-9a-z]*[A-Z]", ""));
            return ResultCode;
        }

        public int CutPaper(int percentage)
        {
            if (!Ready()) return ResultCode;
            File.AppendAllText(_file, "[cut " + percentage + "%]\n");
            return ResultCode;
        }

        public int PrintBitmap(int station, string fileName, int width, int alignment)
        {
            if (!Ready()) return ResultCode;
            if (!File.Exists(fileName)) return Result(OPOS_E_NOEXIST);
            File.AppendAllText(_file, "[bitmap " + fileName + "]\n");
            return ResultCode;
        }

        public int CheckHealth(int level)
        {
            if (!Ready()) return ResultCode;
            return ResultCode;
        }
    }
}
