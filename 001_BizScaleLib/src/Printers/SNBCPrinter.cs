/*
 * Drives a receipt printer through the native POSDLL library. Initialize opens it over USB and
 * configures it. After that, the text, image, feed and cut calls forward to native functions, turn
 * POS_SUCCESS into SNBC_ERROR.NO_ERROR and pass any other native code back unchanged. Most results
 * are also kept in _resultCode for the ResultCode property. The label, paper type, mode and health
 * methods only report success, and GetPrinter hands out one shared instance.
 */
using System.Collections.Generic;    
using System.Runtime.InteropServices;    
    
namespace BizScaleLib.Printers    
{    
    public class SNBCPrinter : Printer    
    {    
        const int POS_PRINT_MODE_STANDARD = 0;    
        const int POS_PRINT_MODE_PAGE = 1;    
        const int POS_OPEN_BYUSB_PORT = 19;    
        const int INVALID_HANDLE_VALUE = -1;    
    
        /// <summary>
        /// Native entry points; their results are compared with POS_SUCCESS from Device, and
        /// POS_Open yields INVALID_HANDLE_VALUE (-1) when it fails.
        /// </summary>
        [DllImport("POSDLL.dll")]    
        public static extern int POS_Open(string lpName,int nComBaudRate,int nDataBits,int nStopBits,int nComParity,int nParam);    
        [DllImport("POSDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]    
        public static extern int POS_Close();    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_Reset();    
        [DllImport("POSDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]    
        public static extern int POS_SetMode(int mode);    
        [DllImport("POSDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]    
        public static extern int POS_SetMotionUnit(int xMu, int yMu);    
        [DllImport("POSDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]    
        public static extern int POS_SetRightSpacing(int distance);    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_SetLineSpacing(int nDistance);    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_S_SetAreaWidth(int nWidth);    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_CutPaper(int nMode, int nDistance);    
        [DllImport("POSDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]    
        public static extern int POS_FeedLine();    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_S_TextOut(string pszString,int nOrgx,int nWidthTimes,int nHeightTimes,int nFontType,int nFontStyle);    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_Raster_DownloadAndPrintBmp(string pszPath, int nOrgx);    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_PL_Print();    
        [DllImport("POSDLL.dll")]    
        public static extern int POS_PL_Clear();   
  
        static SNBCPrinter _printer;  
  
        private SNBCPrinter()  
        {}  
          
        /// <summary>
        /// Returns a fixed one-entry list without asking the library.
        /// </summary>
        public static List<string> GetPrinters()  
        {  
            List<string> printers = new List<string>();  
            printers.Add("printer1");  
            return printers;  
        }  
  
        /// <summary>
        /// Ignores printerNum and lazily creates the single instance; the private constructor keeps
        /// callers from making others.
        /// </summary>
        public static SNBCPrinter GetPrinter(int printerNum)  
        {  
            if (_printer == null)  
            {  
                _printer = new SNBCPrinter();  
            }  
            return _printer;  
        }  
  
        /// <summary>
        /// Each step runs only if the previous one returned POS_SUCCESS: open by USB, reset,
        /// standard mode, 203 by 203 motion units, zero right spacing. If the open fails, POS_FAIL
        /// is returned. If a later step fails, its native code is returned while _isOpen stays
        /// true, so Close still calls POS_Close.
        /// </summary>
        public override int Initialize()  
        {  
            int openRet = 0;  
            _resultCode = POS_FAIL;  
            openRet = POS_Open("824", 0, 0, 0, 0, POS_OPEN_BYUSB_PORT);  
            if (INVALID_HANDLE_VALUE != openRet)  
            {  
                _isOpen = true;  
                _resultCode = POS_Reset();  
            }  
            if (POS_SUCCESS == _resultCode)  
            {  
                _resultCode = POS_SetMode(POS_PRINT_MODE_STANDARD);  
            }  
            if (POS_SUCCESS == _resultCode)  
            {  
                _resultCode = POS_SetMotionUnit(203, 203);  
            }  
            if (POS_SUCCESS == _resultCode)  
            {  
                _resultCode = POS_SetRightSpacing(0);  
            }  
            return _resultCode = (POS_SUCCESS == _resultCode) ? (int)SNBC_ERROR.NO_ERROR : _resultCode;  
        }  
  
        /// <summary>
        /// Calls POS_Close only when open, clearing the flag first; when not open it returns 0, and
        /// it never updates _resultCode.
        /// </summary>
        public override int Close()  
        {  
            int ret = 0;  
            if (_isOpen)  
            {  
                _isOpen = !_isOpen;  
                ret = POS_Close();  
            }  
            return (POS_SUCCESS == ret) ? (int)SNBC_ERROR.NO_ERROR : ret;  
        }  
  
        public override int GetPrinterType()  
        {  
            return (int)TICKET_PRINTER.T1;  
        }  
  
        /// <summary>
        /// This and the other methods that only return NO_ERROR send nothing to the printer, so
        /// their arguments have no effect.
        /// </summary>
        public override int SetPrinterMode(int printerMode)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        public override int SetPaperType(int type)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        /// <summary>
        /// Scales width by 8, so 80 becomes 640; the native code is returned unmapped, so success
        /// reads as POS_SUCCESS here rather than NO_ERROR.
        /// </summary>
        public override int SetPaperWidth(int width)  
        {  
            return _resultCode = POS_S_SetAreaWidth(8 * width);  
        }  
  
        public override int LearningMode()  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        public override int SetLabelOffset(int offsetValue)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        public override int SetReversingDistance(int length)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;   
        }  
  
        public override int CheckPrinterHeadTemperature()  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        public override int CheckHealth()  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        /// <summary>
        /// Distance is scaled by 8 and capped at 255, so 10 gives 80 and 40 gives 320, which is cut
        /// to 255.
        /// </summary>
        public override int CutPaper(int mode, int distance)  
        {  
            int tmpDis = distance * 8;  
            tmpDis = tmpDis > 0xFF ? 0xFF : tmpDis;  
            _resultCode = POS_CutPaper(mode, tmpDis);  
            return _resultCode = (POS_SUCCESS == _resultCode) ? (int)SNBC_ERROR.NO_ERROR : _resultCode;  
        }  
  
        public override int FeedLine()  
        {  
            _resultCode = POS_FeedLine();  
            return _resultCode = (POS_SUCCESS == _resultCode) ? (int)SNBC_ERROR.NO_ERROR : _resultCode;  
        }  
  
        /// <summary>
        /// Maps size to a 1 to 6 magnification used for both width and height. Below 35 gives 1,
        /// above 45 gives 6, and 35 to 45 gives (size - 33) / 2 with integer division, so 37 gives
        /// 2 and 41 gives 4. Line spacing is 31 units per step, e.g. 93 for 3.
        /// </summary>
        public override int PrintText(string text, int size, int fontType, int fontStyle)  
        {  
            // 203dpi Support 1-6 times in width and height  
            size = size < 35 ? 1 : size;  
            size = size > 45 ? 6 : size;  
            size = ((size >= 35) && (size <= 45)) ? ((size - 33) / 2) : size;  
            // This result is overwritten by the text call, so only POS_S_TextOut's outcome is
            // reported.
            _resultCode = POS_SetLineSpacing(31 * size);  
            _resultCode = POS_S_TextOut(text, 5, size, size, fontType, fontStyle);  
            return _resultCode = (POS_SUCCESS == _resultCode) ? (int)SNBC_ERROR.NO_ERROR : _resultCode;  
        }  
  
        public override int PrintImage(string imageFile)  
        {  
            _resultCode = POS_Raster_DownloadAndPrintBmp(imageFile, 0);  
            return _resultCode = (POS_SUCCESS == _resultCode) ? (int)SNBC_ERROR.NO_ERROR : _resultCode;  
        }  
  
        public override int SetLabelLayout(string xmlFile)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
  
        public override int PrintImageOnLabel(string imgFile)  
        {  
            return _resultCode = (int)SNBC_ERROR.NO_ERROR;  
        }  
    }   
}
