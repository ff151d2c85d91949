// Plays the part of the host programs of 001, 002 and 008 (not in the repo), input from the command line:
//   ScaleHost elec <url> <dogid> <productid> <productname> <productver> <scalever> <wintype> [smtpHost] [smtpPort]
//       reports the scale drivers named in the current folder's scale list to the API (008 PubElecP.GetPubFuncData)
//   ScaleHost plu <scaleIp> <items.csv> [internal] [<scale goods.csv>]
//       sends the rows of a CSV file (first line: column names) to a label scale (002 Provider.Download),
//       only those whose item_no is in the scale's goods list when one is given
//   ScaleHost devices [bizerba=<dir>] [snbc=<driver file>] [scalessdk=<weight file>] <receipt line>...
//       opens scale 1, drawer 1 and printer 1 as DevicesControler picks them from these settings,
//       reads a weight, opens the drawer and prints the receipt lines (001 BizScaleLib)
using System;
using System.Data;
using System.IO;
using System.Linq;
using BizScaleLib;

namespace ScaleHost
{
    class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "elec": return Elec(args);
                case "plu": return Plu(args);
                case "devices": return Devices(args);
            }
            Console.WriteLine("usage: ScaleHost elec|plu|devices ... (see Program.cs)");
            return 2;
        }

        static int Elec(string[] a)
        {
            if (a.Length > 8) PubElecApi.GParam.SmtpHost = a[8];
            if (a.Length > 9) PubElecApi.GParam.SmtpPort = int.Parse(a[9]);
            string errMsg = "";
            int ret = new PubElecApi.PubElecP().GetPubFuncData(a[1], a[2], a[3], a[4], a[5], a[6], a[7], ref errMsg);
            Console.WriteLine("GetPubFuncData: " + ret + " " + errMsg);
            return ret == 1 ? 0 : 1;
        }

        static int Plu(string[] a)
        {
            DataTable table = Csv(a[2]), goods = a.Skip(3).Where(s => s != "internal").Select(Csv).FirstOrDefault();
            string msg = EVMETOR.ElectronicScale.Dll14.Provider.Download(a[1], table.Select(), goods, a.Skip(3).Contains("internal"));
            Console.WriteLine(msg == "" ? "sent to " + a[1] + " from " + table.Rows.Count + " rows" : "error: " + msg);
            return msg == "" ? 0 : 1;
        }

        static DataTable Csv(string file)
        {
            var table = new DataTable();
            string[] lines = File.ReadAllLines(file);
            foreach (string col in lines[0].Split(',')) table.Columns.Add(col.Trim());
            foreach (string line in lines.Skip(1).Where(l => l.Trim() != "")) table.Rows.Add(line.Split(','));
            return table;
        }

        static int Devices(string[] a)
        {
            var receipt = a.Skip(1).Where(s => !s.Contains("=")).ToList();
            foreach (string s in a.Skip(1).Where(s => s.Contains("=")))
            {
                string key = s.Substring(0, s.IndexOf('=')), value = s.Substring(s.IndexOf('=') + 1);
                if (key == "bizerba") DevicesControler.NORMELOR_DIR1 = value;
                if (key == "snbc") DevicesControler.SNBC_PRINTER_FLAG_64 = value;
                if (key == "scalessdk") Environment.SetEnvironmentVariable("SCALESSDK_WEIGHT_FILE", DevicesControler.ONE_PLUS_ONE_DLL = value);
            }

            Scale scale = DevicesControler.GetScale(1);
            int ret = scale.Initialize();
            Console.WriteLine(scale.GetType().Name + " Initialize: " + ret);
            if (ret == 0)
            {
                int state; double weight; decimal tare;
                ret = scale.GetStateWeightTare(out state, out weight, out tare);
                Console.WriteLine("weight: result " + ret + " state " + state + " weight " + weight + " tare " + tare);
                scale.Close();
            }

            Printer printer = DevicesControler.GetPrinter(1);
            ret = printer.Initialize();
            Console.WriteLine(printer.GetType().Name + " Initialize: " + ret);
            if (ret == 0)
            {
                foreach (string line in receipt)
                {
                    printer.PrintText(line, 24, 0, 0);
                    printer.FeedLine();
                }
                Console.WriteLine("cut: " + printer.CutPaper(0, 3));
            }

            CashDrawer drawer = DevicesControler.GetCashDrawer(1);
            ret = drawer.Initialize();
            Console.WriteLine(drawer.GetType().Name + " Initialize: " + ret);
            if (ret == 0) Console.WriteLine("open drawer: " + drawer.OpenDrawer());
            drawer.Close();
            printer.Close();
            return 0;
        }
    }
}
