using System.Collections.Generic;

namespace BizScaleLib.Printers
{
    public class NormelorPrinter : Printer
    {
        private const string PRINTER1 = "BizerbaPrinter1";
        private const string PRINTER2 = "BizerbaPrinter2";
        private const int OPOS_SUCCESS = 0;
        private const int PTR_S_RECEIPT = 2;
        private const int PTR_BM_ASIS = -11;
        private const int PTR_BM_CENTER = -2;
        private const int PTR_CH_INTERNAL = 1;
        private const string ESC = "\x1b";
        private static readonly string[] PRINTER_MODES = { "Ticket", "Label" };

        private POS.Devices.OPOSPOSPrinter _printer;//1,2
        private string _name;
        private static NormelorPrinter _printer1;
        private static NormelorPrinter _printer2;

        public static NormelorPrinter GetPrinter(int printerNo)
        {
            NormelorPrinter printer = null;
            if (printerNo == 1)
            {
                printer = _printer1 ?? (_printer1 = new NormelorPrinter(PRINTER1));
            }
            if (printerNo == 2)
            {
                printer = _printer2 ?? (_printer2 = new NormelorPrinter(PRINTER2));
            }
            return printer;
        }
        public static List<string> GetPrinters()
        {
            List<string> lst = new List<string>();
            lst.Add("Printer1");
            lst.Add("Printer2");
            return lst;
        }
        public static List<string> GetPrinterModes()
        {
            return new List<string>(PRINTER_MODES);
        }
        private NormelorPrinter(string name)
        {
            _name = name;
        }

        public override int Initialize()
        {
            _printer = new POS.Devices.OPOSPOSPrinterClass();
            _printer.Open(_name);
            if (_printer.ResultCode == 0)
            {
                _printer.ClaimDevice(1000);
                _printer.DeviceEnabled = true;
                _isOpen = _printer.ResultCode == 0;
            }
            return _resultCode = _printer.ResultCode;
        }
        public override int Close()
        {
            if (_printer != null)
            {
                _isOpen = false;
                _printer.DeviceEnabled = false;
                _printer.ReleaseDevice();
                _printer.Close();
            }
            return _printer == null ? 0 : _printer.ResultCode;
        }

        public override int GetPrinterType()
        {
            return (int)TICKET_PRINTER.T1;
        }
        public override int SetPrinterMode(int mode)
        {
            if (mode < 0 || mode >= PRINTER_MODES.Length)
            {
                return _resultCode = POS_FAIL;
            }
            return _resultCode = OPOS_SUCCESS;
        }
        public override int SetPaperType(int paperType)
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int SetPaperWidth(int width)
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int LearningMode()
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int SetLabelOffset(int offsetValue)
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int SetReversingDistance(int length)
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int CheckPrinterHeadTemperature()
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int CheckHealth()
        {
            return _resultCode = _printer.CheckHealth(PTR_CH_INTERNAL);
        }
        public override int CutPaper(int mode, int distance)
        {
            for (int i = 0; i < distance && _printer.ResultCode == 0; i++)
            {
                _printer.PrintNormal(PTR_S_RECEIPT, "\n");
            }
            // mode 0: full cut, otherwise partial cut
            return _resultCode = _printer.ResultCode == 0 ? _printer.CutPaper(mode == 0 ? 100 : 90) : _printer.ResultCode;
        }
        public override int FeedLine()
        {
            return _resultCode = _printer.PrintNormal(PTR_S_RECEIPT, "\n");
        }
        public override int PrintText(string text, int fontSize, int fontType, int fontStyle)
        {
            // as SNBCPrinter: sizes from 35 print double width and height
            string size = fontSize >= 35 ? ESC + "|4C" : ESC + "|1C";
            return _resultCode = _printer.PrintNormal(PTR_S_RECEIPT, size + text + ESC + "|N");
        }
        public override int PrintImage(string imageFile)
        {
            return _resultCode = _printer.PrintBitmap(PTR_S_RECEIPT, imageFile, PTR_BM_ASIS, PTR_BM_CENTER);
        }
        public override int SetLabelLayout(string xmlFile)
        {
            return _resultCode = OPOS_SUCCESS;
        }
        public override int PrintImageOnLabel(string imgFile)
        {
            return _resultCode = _printer.PrintBitmap(PTR_S_RECEIPT, imgFile, PTR_BM_ASIS, PTR_BM_CENTER);
        }
    }
}
