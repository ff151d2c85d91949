/*
 * Base for each device wrapper: it keeps the last result code, its text and an open flag, and
 * requires Initialize and Close.
 */
namespace BizScaleLib
{
    public abstract class Device
    {
        protected const int POS_SUCCESS = 1001;
        protected const int POS_FAIL = 1002;
        protected int _resultCode;
        protected string _resultString;
        protected bool _isOpen = false;
        public string ResultString { get { return _resultString; } }
        public int ResultCode { get { return _resultCode; } }
        public abstract int Initialize();
        public abstract int Close();
    }
}
