using System;
using System.IO;
using BizScaleLib;
using BizScaleLib.NORMELOR;
using Xunit;

namespace ScaleDeviceTests
{
    /// <summary>001 BizScaleLib: devices picked by DevicesControler from its settings, on the stand-ins.</summary>
    public class DeviceTests
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "scaledev_" + Guid.NewGuid().ToString("N"));

        public DeviceTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "opos"));
            Directory.CreateDirectory(Path.Combine(dir, "bizerba"));
            Environment.SetEnvironmentVariable("OPOS_DEVICE_DIR", Path.Combine(dir, "opos"));
            Environment.SetEnvironmentVariable("SCALESSDK_WEIGHT_FILE", Path.Combine(dir, "weight.txt"));
            Environment.SetEnvironmentVariable("POSDLL_OUTPUT", Path.Combine(dir, "posdll.txt"));
            File.WriteAllText(Path.Combine(dir, "BTPS80.GPD"), "");
        }

        private void UseOpos()
        {
            DevicesControler.NORMELOR_DIR1 = Path.Combine(dir, "bizerba");
            DevicesControler.SNBC_PRINTER_FLAG_64 = Path.Combine(dir, "none");
        }

        private void UseOnePlusOneAndSnbc()
        {
            DevicesControler.NORMELOR_DIR1 = Path.Combine(dir, "none");
            DevicesControler.ONE_PLUS_ONE_DLL = Path.Combine(dir, "weight.txt");
            DevicesControler.SNBC_PRINTER_FLAG_64 = Path.Combine(dir, "BTPS80.GPD");
        }

        private static int ReadWeight(out int state, out double weight)
        {
            Scale scale = DevicesControler.GetScale(1);
            Assert.Equal(0, scale.Initialize());
            decimal tare;
            int ret = scale.GetStateWeightTare(out state, out weight, out tare);
            scale.Close();
            return ret;
        }

        [Fact]
        public void ReadsWeightFromEachScaleKind()
        {
            UseOpos();
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaScale1.txt"), "1.250");
            int state; double weight;
            Assert.Equal(0, ReadWeight(out state, out weight));
            Assert.Equal("NormelorScale", DevicesControler.GetScale(1).GetType().Name);
            Assert.Equal(1.25, weight);

            UseOnePlusOneAndSnbc();
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "2.5");
            Assert.Equal(0, ReadWeight(out state, out weight));
            Assert.Equal("OnePlus1Scale", DevicesControler.GetScale(1).GetType().Name);
            Assert.Equal(0, state);
            Assert.Equal(2.5, weight);
        }

        [Fact]
        public void ScalesReportOverAndUnderLoad()
        {
            int state; double weight;
            UseOpos();
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaScale1.txt"), "20");
            Assert.NotEqual(0, ReadWeight(out state, out weight));
            Assert.Equal(Scale.OVERLOAD, state);
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaScale1.txt"), "-0.5");
            ReadWeight(out state, out weight);
            Assert.Equal(Scale.UNDERLOAD, state);

            UseOnePlusOneAndSnbc();
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "20");
            ReadWeight(out state, out weight);
            Assert.Equal(Scale.OVERLOAD, state);
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "-0.5");
            ReadWeight(out state, out weight);
            Assert.Equal(Scale.UNDERLOAD, state);
        }

        [Fact]
        public void OnePlusOneScaleReadsNetAndTareOfAFullResult()
        {
            UseOnePlusOneAndSnbc();
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "1.25");
            Scale scale = DevicesControler.GetScale(1);
            Assert.Equal(0, scale.Initialize());
            Assert.Equal(0, scale.Tare());
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "11.375");
            int state; double weight; decimal tare;
            Assert.Equal(0, scale.GetStateWeightTare(out state, out weight, out tare));
            Assert.Equal(10.125, weight);
            Assert.Equal(1.25m, tare);
            Assert.Equal(0, scale.GetTare(out tare));
            Assert.Equal(1.25m, tare);
            File.WriteAllText(Path.Combine(dir, "weight.txt"), "0");
            scale.Tare();
            scale.Close();
        }

        [Fact]
        public void LabelPriceFromThePricePer100gIsForTheWeight()
        {
            Product product = new Product("1", "Apple", "", "", 0.5, 0.5, 0, 0.5, 0, 0, new UnitPriceUnit(100, "g", 2.5, true));
            Assert.Equal(12.5, product.Price);
        }

        [Fact]
        public void ScaleThatFailsToReadReportsIt()
        {
            int state; double weight; decimal tare;
            UseOpos();
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaScale1.txt"), "1.250");
            ReadWeight(out state, out weight);
            // the scale is closed now: its status read comes back empty
            Scale scale = DevicesControler.GetScale(1);
            Assert.NotEqual(0, scale.GetStateWeightTare(out state, out weight, out tare));
            Assert.NotEqual(0, scale.GetTare(out tare));
        }

        [Fact]
        public void SerialScaleThatGetsNoAnswerReportsIt()
        {
            DevicesControler.NORMELOR_DIR1 = DevicesControler.ONE_PLUS_ONE_DLL = Path.Combine(dir, "none");
            Scale scale = DevicesControler.GetScale(1);
            decimal tare;
            Assert.NotEqual(0, scale.Zero());
            Assert.NotEqual(0, scale.Tare());
            Assert.NotEqual(0, scale.GetTare(out tare));
        }

        private static void PrintReceiptAndOpenDrawer()
        {
            Printer printer = DevicesControler.GetPrinter(1);
            Assert.Equal(0, printer.Initialize());
            Assert.Equal(0, printer.PrintText("Apple 1.250 kg", 24, 0, 0));
            Assert.Equal(0, printer.FeedLine());
            Assert.Equal(0, printer.CutPaper(0, 1));
            CashDrawer drawer = DevicesControler.GetCashDrawer(1);
            Assert.Equal(0, drawer.Initialize());
            Assert.Equal(0, drawer.OpenDrawer());
            drawer.Close();
            printer.Close();
        }

        [Fact]
        public void PrintsReceiptAndOpensDrawerOnEachKind()
        {
            UseOpos();
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaPrinter1.txt"), "");
            File.WriteAllText(Path.Combine(dir, "opos", "BizerbaCashDrawer1.txt"), "");
            PrintReceiptAndOpenDrawer();
            Assert.Equal("Apple 1.250 kg\n\n[cut 100%]\n", File.ReadAllText(Path.Combine(dir, "opos", "BizerbaPrinter1.txt")));
            Assert.StartsWith("open ", File.ReadAllText(Path.Combine(dir, "opos", "BizerbaCashDrawer1.txt")));

            UseOnePlusOneAndSnbc();
            PrintReceiptAndOpenDrawer();
            Assert.Equal("Apple 1.250 kg\n[cut 0 8]\n[drawer 0 100 80]\n", File.ReadAllText(Path.Combine(dir, "posdll.txt")));
        }

        [Fact]
        public void PrinterThatFailsToOpenReportsIt()
        {
            UseOpos();
            Assert.NotEqual(0, DevicesControler.GetPrinter(2).Initialize());

            UseOnePlusOneAndSnbc();
            Environment.SetEnvironmentVariable("POSDLL_OUTPUT", Path.Combine(dir, "offline", "posdll.txt"));
            Assert.Equal(1002, DevicesControler.GetPrinter(1).Initialize());
        }
    }
}
