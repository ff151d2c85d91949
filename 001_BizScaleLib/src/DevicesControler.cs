/*
 * Chooses device implementations by probing the local file system and hands out printers, cash
 * drawers and scales through static factory calls. Printer and cash drawer calls look for either
 * of two printer driver files: if one exists, the SNBC classes are used, otherwise the Normelor
 * ones. Scale calls check the Normelor install folders first, then the one-plus-one native library
 * file, and otherwise fall back to TScale. The probes run again on every call, so adding or
 * removing these files changes the choice without a restart.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace BizScaleLib
{
    public class DevicesControler
    {
        private enum ScaleType
        {
            NORMELOR=0,
            ONE_PLUS_ONE,
            TSCALE
        }
        public static string NORMELOR_DIR1 = @"C:\Program Files\Bizerba";
        public static string NORMELOR_DIR2 = @"C:\Program Files (x86)\Bizerba";
        public static string SNBC_PRINTER_FLAG_64 = @"C:\Windows\System32\spool\drivers\x64\3\BTPS80.GPD";
        public static string SNBC_PRINTER_FLAG_32 = @"C:\Windows\System32\spool\drivers\w32x86\3\BTPS80XP.GPD";
        public static string ONE_PLUS_ONE_DLL = "ScalesSDK.dll";
        

        /// <summary>
        /// Order of precedence: a Normelor folder, then the DLL, then TSCALE. The DLL name is a
        /// relative path, so File.Exists resolves it against the process's current directory. For
        /// example, with no folder but ScalesSDK.dll in that directory, the result is ONE_PLUS_ONE.
        /// </summary>
        private static ScaleType GetScaleType()
        {
            ScaleType type = ScaleType.NORMELOR;// default NORMELOR
            bool normelorInstalled = Directory.Exists(NORMELOR_DIR1) || Directory.Exists(NORMELOR_DIR2);
            type = normelorInstalled ? ScaleType.NORMELOR : (File.Exists(ONE_PLUS_ONE_DLL) ? ScaleType.ONE_PLUS_ONE : ScaleType.TSCALE);
            return type;
        }
        private static bool IsSNBCPrinter()
        {
            bool finded = File.Exists(SNBC_PRINTER_FLAG_64) || File.Exists(SNBC_PRINTER_FLAG_32);
            return finded;
        }

        public static Printer GetPrinter(int printerNo)
        {
            Printer printer = null;
            // Only numbers 1 and 2 reach the factories; any other number returns null without
            // probing the driver files.
            if (printerNo > 0 && printerNo < 3)
            {
                printer = !IsSNBCPrinter() ? (Printer)BizScaleLib.Printers.NormelorPrinter.GetPrinter(printerNo) : (Printer)BizScaleLib.Printers.SNBCPrinter.GetPrinter(printerNo);
            }
            return printer;
        }
        public static List<string> GetPrinters()
        {
            List<string> printerLst = new List<string>();
            return !IsSNBCPrinter() ? BizScaleLib.Printers.NormelorPrinter.GetPrinters() : BizScaleLib.Printers.SNBCPrinter.GetPrinters();
        }
        public static List<string> GetPrinterModes()
        {
            List<string> modes = new List<string>();
            // On the SNBC branch this returns null rather than an empty list, so callers must
            // handle null.
            return !IsSNBCPrinter() ? BizScaleLib.Printers.NormelorPrinter.GetPrinterModes() : null;
        }

        public static List<string> GetAllCashDrawers()
        {
            List<string> cashDrawersLst = new List<string>();
            return !IsSNBCPrinter() ? BizScaleLib.CashDrawers.NormelorCashDrawer.GetAllCashDrawers() : BizScaleLib.CashDrawers.SNBCCashDrawer.GetAllCashDrawers();
        }
        public static CashDrawer GetCashDrawer(int devNo)
        {
            CashDrawer cashDrawer = null;
            // Same 1 to 2 range as GetPrinter; on the SNBC branch the number is then ignored by
            // that class.
            if (devNo > 0 && devNo < 3)
            {
                cashDrawer = !IsSNBCPrinter() ? (CashDrawer)BizScaleLib.CashDrawers.NormelorCashDrawer.GetCashDrawer(devNo) : BizScaleLib.CashDrawers.SNBCCashDrawer.GetCashDrawer(devNo);
            }
            return cashDrawer;
        }

        public static List<string> GetAllScales()
        {
            List<string> scalesLst = new List<string>();
            // With only three enum values the default branch is never taken, but it would return
            // the empty list created above.
            switch (GetScaleType())
            {
                case ScaleType.NORMELOR:
                    scalesLst = BizScaleLib.Scales.NormelorScale.GetAllScales();
                    break;
                case ScaleType.ONE_PLUS_ONE:
                    scalesLst = BizScaleLib.Scales.OnePlus1Scale.GetAllScales();
                    break;
                case ScaleType.TSCALE:
                    scalesLst = BizScaleLib.Scales.TScale.GetAllScales();
                    break;
                default:
                    break;
            }
            return scalesLst;
        }

        /// <summary>
        /// devNo is passed through without a range check, unlike the printer and cash drawer
        /// factories.
        /// </summary>
        public static Scale GetScale(int devNo)
        { 
            Scale scale = null;
            switch (GetScaleType())
            {
                case ScaleType.NORMELOR:
                    scale = BizScaleLib.Scales.NormelorScale.GetScale(devNo);
                    break;
                case ScaleType.ONE_PLUS_ONE:
                    scale = BizScaleLib.Scales.OnePlus1Scale.GetScale(devNo);
                    break;
                case ScaleType.TSCALE:
                    scale = BizScaleLib.Scales.TScale.GetScale(devNo);
                    break;
                default:
                    break;
            }

            return scale;
        }
    }
}
