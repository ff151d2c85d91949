// Stand-in for the OPOS Common Control Objects (COM) that 001 BizScaleLib opens by device name.
// No device hardware here: a device named N is configured when the file <OPOS_DEVICE_DIR>/N.txt exists
// (OPOS_DEVICE_DIR defaults to "opos" under the current directory). What the device reads comes from
// that file and what it does is appended to it; see OPOSScaleClass / OPOSCashDrawerClass.
using System;
using System.IO;

namespace POS.Devices
{
    public abstract class OposDevice
    {
        public const int OPOS_SUCCESS = 0;
        public const int OPOS_E_CLOSED = 101;
        public const int OPOS_E_CLAIMED = 102;
        public const int OPOS_E_NOTCLAIMED = 103;
        public const int OPOS_E_DISABLED = 105;
        public const int OPOS_E_ILLEGAL = 106;
        public const int OPOS_E_NOEXIST = 109;
        public const int OPOS_E_EXTENDED = 114;

        protected string _file;
        private bool _claimed;
        private bool _enabled;

        public int ResultCode { get; protected set; }
        public int ResultCodeExtended { get; protected set; }

        public static string DeviceFile(string deviceName)
        {
            string dir = Environment.GetEnvironmentVariable("OPOS_DEVICE_DIR");
            return Path.Combine(string.IsNullOrEmpty(dir) ? "opos" : dir, deviceName + ".txt");
        }

        protected int Result(int code, int extended = 0)
        {
            ResultCodeExtended = extended;
            return ResultCode = code;
        }

        public int Open(string deviceName)
        {
            if (_file != null) return Result(OPOS_E_ILLEGAL);
            string file = DeviceFile(deviceName);
            if (!File.Exists(file)) return Result(OPOS_E_NOEXIST);
            _file = file;
            return Result(OPOS_SUCCESS);
        }

        public int ClaimDevice(int timeout)
        {
            if (_file == null) return Result(OPOS_E_CLOSED);
            _claimed = true;
            return Result(OPOS_SUCCESS);
        }

        public bool DeviceEnabled
        {
            get { return _enabled; }
            set
            {
                if (_file == null) { Result(OPOS_E_CLOSED); return; }
                if (!_claimed) { Result(OPOS_E_NOTCLAIMED); return; }
                _enabled = value;
                Result(OPOS_SUCCESS);
            }
        }

        public int ReleaseDevice()
        {
            if (_file == null) return Result(OPOS_E_CLOSED);
            if (!_claimed) return Result(OPOS_E_ILLEGAL);
            _claimed = _enabled = false;
            return Result(OPOS_SUCCESS);
        }

        public int Close()
        {
            if (_file == null) return Result(OPOS_E_CLOSED);
            _file = null;
            _claimed = _enabled = false;
            return Result(OPOS_SUCCESS);
        }

        /// <summary>Sets ResultCode to the error that keeps a method from running on the device, or to success.</summary>
        protected bool Ready()
        {
            if (_file == null) Result(OPOS_E_CLOSED);
            else if (!_claimed) Result(OPOS_E_NOTCLAIMED);
            else if (!_enabled) Result(OPOS_E_DISABLED);
            else return Result(OPOS_SUCCESS) == OPOS_SUCCESS;
            return false;
        }
    }
}
