using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>The POS promotion engine (OperBll over PromoteBll/PromotionHelper/PromoteFor*) pricing a sale from plans on the SQL Server stand-in.</summary>
    [Collection("SpContext")]
    public class PromEngineTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly string _appDir = Path.Combine(Path.GetTempPath(), "promengine" + Guid.NewGuid().ToString("N"));

        public PromEngineTests()
        {
            Directory.CreateDirectory(_appDir);
            _db.ConnectString = _sql.ConnectionString("store");
            foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot(), "007_PubConsole", "sql", "schema.sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
                if (batch.Trim().Length > 0)
                    _db.ExecuteSql(batch);
            string init = new JObject
            {
                ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = "store", ["LogId"] = "sa", ["LogPass"] = "",
                ["ProductId"] = "pos", ["ProductName"] = "pos", ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = "000",
                ["StockNo"] = "000", ["AppDir"] = _appDir, ["IsConnectServer"] = "1", ["NeedLocalDb"] = "0"
            }.ToString();
            Assert.Equal("1", JObject.Parse(new PromManager().CallProm("Init", Uri.EscapeDataString(init)))["ErrorCode"].ToString());
        }

        public void Dispose()
        {
            _sql.Dispose();
        }

        /// <summary>An approved plan for branch 000, valid today, with its rule parameters in row 1.</summary>
        void Plan(string planNo, string ruleNo, string rangeFlag, params string[] paras)
        {
            _db.ExecuteSql("insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, vip_type, oper_date, oper_man, approve_flag, rule_no, range_flag) " +
                "values('" + planNo + "', '" + ruleNo + "', '', convert(char(10), getdate() - 1, 121), convert(char(10), getdate() + 30, 121), '1111111', 'ALL', getdate(), '1001', '1', '" + ruleNo + "', '" + rangeFlag + "')");
            _db.ExecuteSql("insert into t_pub_plan_branch(plan_no, branch_no) values('" + planNo + "', '000')");
            for (int i = 0; i < paras.Length; i += 2)
                _db.ExecuteSql("insert into t_pub_plan_detail(plan_no, row_id, rule_para, rule_val) values('" + planNo + "', 1, '" + paras[i] + "', '" + paras[i + 1] + "')");
        }

        static t_rm_saleflow Line(string item, decimal price, decimal qty) => new t_rm_saleflow
        {
            item_no = item, item_clsno = "01", item_brand = "B1", sup_no = "S1", source_price = price, sale_price = price, sale_qnty = qty,
            sale_money = price * qty, spec_flag = "", plan_no = "", sell_way = "A", flow_id = 1
        };

        [Fact]
        public void PS_SpecialPriceReplacesTheItemPrice()
        {
            Plan("PS0000001", "PS", "I", "ITEM1", "I1", "R1", "8");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 2), Line("I2", 5, 1) };
            new OperBll(new OperState()).SaleQtyInPLU("000", sale, true, false);
            Assert.Equal(8m, sale[0].sale_price);
            Assert.Equal(16m, sale[0].sale_money);
            Assert.Equal("PS0000001", sale[0].plan_no);
            Assert.Equal(5m, sale[1].sale_price);
        }
            [Fact]
        public void DD_DirectDiscountOnTheItem()
        {
            Plan("DD0000001", "DD", "I", "ITEM1", "I1", "R1", "0.9");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 2) };
            new OperBll(new OperState()).SaleQtyInPLU("000", sale, true, false);
            Assert.Equal(9m, sale[0].sale_price);
            Assert.Equal(18m, sale[0].sale_money);
        }

        [Fact]
        public void FR_ReducesTheOrderOnlyWhenTheAmountIsReached()
        {
            Plan("FR0000001", "FR", "I", "ITEM1", "I1", "T1", "30", "R1", "5");
            var below = new List<t_rm_saleflow> { Line("I1", 10, 2) };
            new OperBll(new OperState()).FullAmtTOT("000", below, "");
            Assert.Equal(20m, below.Sum(l => l.sale_money));
            var above = new List<t_rm_saleflow> { Line("I1", 10, 4) };
            new OperBll(new OperState()).FullAmtTOT("000", above, "");
            Assert.Equal(35m, above.Sum(l => l.sale_money));
            Assert.Equal("FR0000001", above[0].plan_no);
        }
    }
}
