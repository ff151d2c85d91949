// Stand-in for the OPOS scale control object (POS.Devices.OPOSScale) of a checkout scale.
// The gross weight on the platter, in kg, is the first number in the device file <OPOS_DEVICE_DIR>/<name>.txt,
// written by the tester. The device keeps its own zero and tare. Capacity 15 kg: above it the scale reports
// overload, below zero underload (ResultCode OPOS_E_EXTENDED with the extended codes the caller checks).
// DirectIO: 2 = tare the current weight, 9 = state into the int argument, 17 = read the price calculation
// mode, 18 = set it from the string argument, 800 = status "state|unit|tare|net" (unit 3 = kg; state 0 stable, 3 zero).
using System;
using System.Globalization;
using System.IO;

namespace POS.Devices
{
    public interface OPOSScale
    {
        int Open(string deviceName);
        int ClaimDevice(int timeout);
        int ReleaseDevice();
        int Close();
        bool DeviceEnabled { get; set; }
        int ResultCode { get; }
        int ResultCodeExtended { get; }
        int DirectIO(int command, ref int data, ref string text);
        int ZeroScale();
    }

    public class OPOSScaleClass : OposDevice, OPOSScale
    {
        public const decimal CAPACITY = 15m;
        public const int EXT_WEIGHT_OVERFLOW = 10024;
        public const int EXT_WEIGHT_UNDERFLOW = 10025;
        private const int WEIGHT_UNIT_KG = 3;

        private decimal _zero;
        private decimal _tare;
        private int _priceCalculationMode;

        private decimal Gross()
        {
            string text = File.ReadAllText(_file).Trim();
            string first = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            return decimal.Parse(first, CultureInfo.InvariantCulture) - _zero;
        }

        /// <summary>Reads the platter; false (with the extended result set) when the weight is out of range.</summary>
        private bool InRange(out decimal gross)
        {
            gross = Gross();
            if (gross > CAPACITY) { Result(OPOS_E_EXTENDED, EXT_WEIGHT_OVERFLOW); return false; }
            if (gross < 0) { Result(OPOS_E_EXTENDED, EXT_WEIGHT_UNDERFLOW); return false; }
            return true;
        }

        public int ZeroScale()
        {
            if (!Ready()) return ResultCode;
            _zero += Gross();
            _tare = 0;
            return Result(OPOS_SUCCESS);
        }

        public int DirectIO(int command, ref int data, ref string text)
        {
            if (!Ready()) return ResultCode;
            decimal gross;
            switch (command)
            {
                case 2:
                    if (!InRange(out gross)) return ResultCode;
                    _tare = gross;
                    break;
                case 9:
                    data = !InRange(out gross) ? -1 : gross - _tare == 0 ? 3 : 0;
                    return ResultCode;
                case 17:
                    text = _priceCalculationMode.ToString();
                    break;
                case 18:
                    _priceCalculationMode = int.Parse(text);
                    break;
                case 800:
                    if (!InRange(out gross)) { text = ""; return ResultCode; }
                    decimal net = gross - _tare;
                    text = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2:0.000}|{3:0.000}", net == 0 ? 3 : 0, WEIGHT_UNIT_KG, _tare, net);
                    break;
                default:
                    return Result(OPOS_E_ILLEGAL);
            }
            return Result(OPOS_SUCCESS);
        }
    }
}
