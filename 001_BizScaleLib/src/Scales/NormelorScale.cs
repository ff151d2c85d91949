/*
 * Runs one OPOS scale, opened under a fixed logical name, and reads state, weight and tare mostly
 * through DirectIO replies made of '|'-separated text. GetScale always returns the same instance.
 * Initialize must run before the other members because it creates the control; it opens, claims
 * and enables it, then sends two DirectIO commands. Replies are split into fields indexed by
 * ScaleCurrentStatusIndex. GetStateWeightTare keeps the last weight in _weight so that an
 * unchanged reading can override the reported state.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using KTraceLib;

namespace BizScaleLib.Scales
{
    public class NormelorScale : Scale
    {
        private const string SCALE1 = "BizerbaScale1";
        public const int WEIGHT_UNDERFLOW = 10025;
        public const int WEIGHT_OVERFLOW = 10024;
        /// <summary>
        /// Field positions in the status text; for example "0|1|0.000|1.234" gives state 0, unit 1,
        /// tare 0.000 and net weight 1.234.
        /// </summary>
        public enum ScaleCurrentStatusIndex
        {
            STATE = 0,
            WEIGHT_UNIT = 1,
            TARE = 2,
            NET_WEIGHT = 3
        }
        public static readonly decimal UNDERLOAD_INFO_VALUE = -999;
        public const int SCAL_PCM_SELF_SERVICE = 0;
        public const int SCAL_PCM_PRICE_LABELING = 1;
        public const int SCAL_PCM_OPERATOR = 2;
        public const int PARAMETER_ERROR = 0xFF;
        public const int BIZ_OPOS_OK = 0xF0;
        public const int BIZ_OPOS_EXCEPTION = 0xFE;

        private POS.Devices.OPOSScale _scale;
        private int _lastRes;
        private static NormelorScale _scale1;
        private string _name;
        private double _weight;

        private NormelorScale()
        {
        }

        public static List<string> GetAllScales()
        {
            List<string> lst = new List<string>();
            lst.Add("Scale1");
            return lst;
        }

        /// <summary>
        /// scaleNo is ignored; the single instance is created on the first call and given SCALE1 as
        /// the name that Initialize opens.
        /// </summary>
        public static NormelorScale GetScale(int scaleNo)
        {
            if (_scale1 == null)
            {
                _scale1 = new NormelorScale();
                _scale1._name = SCALE1;
            }
            return _scale1;
        }
        private int _priceCalculationMode = -1;
        public override int Initialize()
        {
            _scale = new POS.Devices.OPOSScaleClass();
            _scale.Open(_name);
            if (_scale.ResultCode == 0)
            {
                _scale.ClaimDevice(500);
                _scale.DeviceEnabled = true;
                string data = "";
                int timeout = 1000;
                _lastRes = _scale.DirectIO(17, ref timeout, ref data);
                timeout = 3000;
                // The mode is fixed here, so the -1 check below always passes;
                // SetPriceCalculationMode can change the mode later.
                _priceCalculationMode = SCAL_PCM_PRICE_LABELING;
                if (_priceCalculationMode != -1)
                {
                    data = _priceCalculationMode.ToString();
                    //set calculate mode
                    _lastRes = _scale.DirectIO(18, ref timeout, ref data);
                }
            }
            // Logged and returned even when Open failed; the code is whatever the last control
            // call left.
            LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Init scale result:" + _scale.ResultCode);
            return _resultCode = _scale.ResultCode;
        }

        public override int Zero()
        {
            _scale.ZeroScale();
            return _resultCode = _scale.ResultCode;
        }
        public override int Tare()
        {
            int timeout = 1000;
            string data = "";
            _scale.DirectIO(2, ref timeout, ref data);
            return _resultCode = _scale.ResultCode;
        }
        public override int GetTare(out decimal tare)
        {
            tare = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.TARE);
            return _resultCode = _scale.ResultCode;
        }
        public override int GetStateWeightTare(out int state, out double weight, out decimal tare)
        {
            int timeout = 1000;
            string data = "";
            _scale.DirectIO(800, ref timeout, ref data);
            // Fields are read by position: index 2 is tare and index 3 is net weight; with fewer
            // than three fields, tare falls back to 0.
            string[] strs = data.Split('|');
            tare = strs.Length < 3 ? 0.00M : decimal.Parse(strs[2]);
            // Underflow and overflow come from the extended code, not the text, and report the
            // fixed weights -999 and 999 with the base UNDERLOAD and OVERLOAD states.
            if (_scale.ResultCodeExtended == WEIGHT_UNDERFLOW)
            {
                state = UNDERLOAD;
                weight =  -999;
            }
            else if (_scale.ResultCodeExtended == WEIGHT_OVERFLOW)
            {
                state = OVERLOAD;
                weight = 999;
            }
            else if (strs.Length < 4)
            {
                // With no weight field, this reports state 4, which IsWeightStable treats as not
                // stable, and the last remembered weight.
                state = 4;
                weight = _weight;
            }
            else
            {
                weight = Convert.ToDouble(strs[3]);
                // An unchanged reading overrides the device state: 0 twice in a row gives 3, and
                // 1.25 twice gives 0. A changed reading is stored, and the device's own state
                // field is used.
                if (weight == _weight)
                {
                    state = weight == 0 ? 3 : 0;
                }
                else
                {
                    _weight = weight;
                    state = Convert.ToInt32(strs[0]);
                }
            }
            LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Get weight state tare result:" + _scale.ResultCode + " Description:" + data);
            // Unlike the other overrides, this code is not stored in _resultCode.
            return _scale.ResultCode;
        }
        /// <summary>
        /// Keeps the mode in _priceCalculationMode and sends it as decimal text with a 3000 ms
        /// timeout.
        /// </summary>
        public int SetPriceCalculationMode(int priceCalMode)
        {
            int timeout = 3000;
            string data = "";
            _priceCalculationMode = priceCalMode;
            data = priceCalMode.ToString();
            _scale.DirectIO(18, ref timeout, ref data);
            return _scale.ResultCode;
        }
        
        private string GetCurrentScaleStatus()
        {
            int timeout = 1000;
            string data = "";

            _lastRes = _scale.DirectIO(800, ref timeout, ref data);
       
            return data;
        }
        private decimal GetCurrentScaleStatusValue(ScaleCurrentStatusIndex idx)
        {
            string status = GetCurrentScaleStatus();
            decimal result = 0.00M;
            string[] arr = status.Split('|');
            int i = (int)idx;
            // Reads the field only if it exists and is not empty; for example, index 3 needs at
            // least four fields.
            if (i + 1 <= arr.Length && arr[i].Length > 0)
            {
                result = Convert.ToDecimal(arr[i]);
            }
            else
            {
                // If the field is missing and the call failed, underflow or overflow return the
                // extended code itself (10025 or 10024) and other errors return -999. A missing
                // field after a successful call stays 0.
                if (_scale.ResultCode != 0)
                {
                    if (_scale.ResultCodeExtended == NormelorScale.WEIGHT_UNDERFLOW || _scale.ResultCodeExtended == NormelorScale.WEIGHT_OVERFLOW)
                    {
                        result = _scale.ResultCodeExtended;
                    }
                    else
                    {
                        result = -999.00M;
                    }
                }
            }
            return result;
        }

        public decimal GetCurrentWeight()
        {
            decimal weight = 0.000M;
            weight = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.NET_WEIGHT);
            return weight;
        }
        public decimal GetCurrentWeightUnit()
        {
            decimal unit = 0.000M;
            unit = GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.WEIGHT_UNIT);
            return unit;
        }
        public int GetCurrentScaleState()
        {
            string data = "";
            int timeout = 1000; //ms
            _lastRes = _scale.DirectIO(9, ref timeout, ref data);
            return timeout;
        }
        /// <summary>
        /// Only state 4 counts as unstable, so a missing field (0), -999 and the extended codes all
        /// count as stable.
        /// </summary>
        public bool IsWeightStable()
        {
            bool isStable = false;
            int status = (int)GetCurrentScaleStatusValue(ScaleCurrentStatusIndex.STATE);
            if (status != 4)
            {
                isStable = true;
            }
            return isStable;
        }
        public override int Close()
        {

            if (_scale != null)
            {
                _scale.DeviceEnabled = false;
                LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Close--Disable:" + _scale.ResultCode);
                _lastRes = _scale.ReleaseDevice();
                LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Close--Release Device:" + _scale.ResultCode);
                _lastRes = _scale.Close();
                LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Close--Release:" + _scale.ResultCode);
            }
            // Returns 0 when Initialize never ran; otherwise returns the Close call's code after
            // logging each step.
            if (_scale == null)
            {
                return 0;
            }
            LogManager.GetInstance().WriteLog(LogManager.LogFile.EXCEPTION_LOG, "Close scale result:" + _scale.ResultCode);
            return _scale.ResultCode;
        }

    }
}
