/*
 * Models a BLD field with ID 21 that holds a unit price and can add a per-unit suffix when
 * printed. The parameterized constructor fills Content with the price in two-decimal form, but
 * only when the price is positive. ToPrintStr adds "/", the unit amount and its description when
 * description printing is enabled.
 */
namespace BizScaleLib.NORMELOR
{
    public class UnitPriceUnit : BLDField
    {
        private int _unit = 100;
        private double _unitPrice = -10;
        private string _unitDesc = "g";
        private bool _isPrintDesc = true;
        public int Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
            }
        }

        public double UnitPrice
        {
            get
            {
                return _unitPrice;
            }
            set
            {
                _unitPrice = value;
            }
        }

        public string UnitDescription
        {
            set
            {
                _unitDesc = value;
            }
        }
        public bool IsPrintDescription
        {
            set
            {
                _isPrintDesc = value;
            }
        }
        public UnitPriceUnit()
        {
            ID = 21;
        }
        public UnitPriceUnit(int unit, string unitDesc, double unitPrice, bool isPrintDesc)
        {
            ID = 21;
            if (unitPrice > 0)
            {
                // "N2" uses the current culture's separators; for example 1234.5 becomes
                // "1,234.50" under an en-US culture.
                Content = unitPrice.ToString("N2");
            }
            _unit = unit;
            _unitPrice = unitPrice;
            _unitDesc = unitDesc;
            _isPrintDesc = isPrintDesc;
        }
        /// <summary>
        /// Declared without override, so a call through a BLDField reference runs the base version
        /// without the suffix. For example, a base string "12.50" with unit 100 and "g" gives
        /// "12.50/100g".
        /// </summary>
        public string ToPrintStr()
        {
            string rst = base.ToPrintStr();
            if (_isPrintDesc)
            {
                rst = rst + "/" + _unit + _unitDesc;
            }
            return rst;
        }
    }
}
