using System;
using System.Data;
using System.IO;
using EVMETOR.ElectronicScale.Dll14;
using Xunit;

namespace ScaleDeviceTests
{
    /// <summary>002: products sent to a label scale through the Mdll stand-in.</summary>
    public class PluDownloadTests
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "scaleplu_" + Guid.NewGuid().ToString("N"));

        private static DataRow[] Items()
        {
            var table = new DataTable();
            foreach (string col in new[] { "row_id", "item_name", "unit_no", "item_no", "item_subno", "partno", "sale_price", "weighing", "bartype", "vip_price" })
                table.Columns.Add(col);
            table.Rows.Add("1", "苹果", "kg", "200001", "A01", "01", "12.50", "1", "7", "11.00");
            table.Rows.Add("2", "鸡蛋", "个", "200002", "A02", "01", "0.80", "计数", "7", "0.70");
            return table.Select();
        }

        [Fact]
        public void SendsTheScalesItemsToTheScale()
        {
            Environment.SetEnvironmentVariable("MDLL_SCALE_DIR", dir);
            var balanceItem = new DataTable();
            balanceItem.Columns.Add("item_no");
            balanceItem.Rows.Add("200002");

            Assert.Equal("", Provider.Download("127.0.0.1", Items(), balanceItem, false));

            string[] sent = File.ReadAllLines(Path.Combine(dir, "127.0.0.1.txt"));
            Assert.Single(sent);
            Assert.Equal("2\t200002\t鸡蛋\t个\t01\t0.80\t0.7\t0\t1\t0\t7", sent[0]);
        }
    }
}
