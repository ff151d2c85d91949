using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql");
            string init = PromManagerTestBase.InitJson(_sql, "store", _appDir, online: true).ToString();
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

        /// <summary>An item of the store's item master, which the gift list joins and ItemBll.GetItemInfo reads.</summary>
        void GiftItem(string item)
        {
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, item_rem, item_subno, unit_no, sale_price, item_clsno, item_brand, item_size) values('" + item + "', 'gift', '', '" + item + "', 'pc', 3, '09', 'B9', '')");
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

        /// <summary>Item rules priced per line: PT (time-of-day price) when the item is keyed, PQ (price from a quantity) and PE (every second unit at R1) at order entry.</summary>
        [Theory]
        [InlineData("PT", false, 2, 16, new[] { "T1", "00:00:00", "T2", "23:59:59", "R1", "8" })]
        [InlineData("PQ", true, 3, 21, new[] { "T1", "3", "R1", "7" })]
        [InlineData("PQ", true, 2, 20, new[] { "T1", "3", "R1", "7" })]
        [InlineData("PE", true, 2, 16, new[] { "R1", "6" })]
        [InlineData("DQ", true, 3, 24, new[] { "T1", "3", "R1", "0.8" })]
        public void ItemRule_PricesTheItemLines(string rule, bool orderEntry, int qty, int total, string[] paras)
        {
            Plan(rule + "0000001", rule, "I", new[] { "ITEM1", "I1" }.Concat(paras).ToArray());
            var sale = new List<t_rm_saleflow> { Line("I1", 10, qty), Line("I2", 5, 1) };
            if (orderEntry)
                new OperBll(new OperState()).FullAmtTOT("000", sale, "U");
            else
                new OperBll(new OperState()).SaleQtyInPLU("000", sale, true, false);
            Assert.Equal((decimal)total, sale.Where(l => l.item_no == "I1").Sum(l => l.sale_money));
            Assert.Equal(5m, sale.Single(l => l.item_no == "I2").sale_money);
        }

        /// <summary>Order rules that cut the price of the lines in their range: FS (reduction per full amount), DA (rate off),
        /// FM (reduction at a quantity), and the mixed MR/MS/MP whose condition and result sit in the plan's amt/ex_amt.</summary>
        [Theory]
        [InlineData("FS", "I", 0, 0, 7, 60, new[] { "ITEM1", "I1", "T1", "30", "R1", "5" })]
        [InlineData("DA", "I", 0, 0, 2, 16, new[] { "ITEM1", "I1", "R1", "0.8" })]
        [InlineData("FM", "I", 0, 0, 3, 24, new[] { "ITEM1", "I1", "T1", "3", "R1", "6" })]
        [InlineData("MR", "C", 3, 5, 4, 35, new[] { "CLS1", "01" })]
        [InlineData("MS", "C", 7, 1, 7, 60, new[] { "CLS1", "01" })]
        [InlineData("MP", "C", 2, 1, 2, 15, new[] { "CLS1", "01", "R1", "0.5" })]
        public void OrderRule_CutsTheLinesInRange(string rule, string range, int amt, int exAmt, int qty, int total, string[] paras)
        {
            Plan(rule + "0000001", rule, range, paras);
            _db.ExecuteSql("update t_pub_plan_master set amt = " + amt + ", ex_amt = " + exAmt + " where plan_no = '" + rule + "0000001'");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, qty) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal((decimal)total, sale.Sum(l => l.sale_money));
            Assert.Equal(rule + "0000001", sale[0].plan_no);
        }

        [Fact]
        public void FL_GivesTheCertificateWhenTheAmountIsReached()
        {
            Plan("FL0000001", "FL", "I", "ITEM1", "I1", "T1", "30", "GID1", "01", "GAM1", "10", "GQT1", "1");
            var oper = new OperBll(new OperState());
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 4) };
            oper.FullAmtTOT("000", sale, "");
            Assert.Equal(40m, sale.Sum(l => l.sale_money));
            var gift = Assert.Single(oper.listGift);
            Assert.Equal("01", gift.Type);
            Assert.Equal(10m, gift.Value);
        }

        /// <summary>A certificate face value stored as zero with decimals takes R1, as a plain zero does.</summary>
        [Fact]
        public void FL_ZeroFaceValueWithDecimalsTakesR1()
        {
            Plan("FL0000001", "FL", "I", "ITEM1", "I1", "T1", "30", "GID1", "01", "GAM1", "0.00", "GQT1", "1", "R1", "10");
            var oper = new OperBll(new OperState());
            oper.FullAmtTOT("000", new List<t_rm_saleflow> { Line("I1", 10, 4) }, "");
            Assert.Equal(10m, Assert.Single(oper.listGift).Value);
        }

        /// <summary>With the selection window on (is_PopSel), FI opens the plan list and then the gift dialog;
        /// confirming the offered gift adds it as a gift line, cancelling leaves the sale as it was. The dialogs are answered by a timer on the test's thread.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FI_PopSel_GiftIsAddedOnlyWhenConfirmed(bool confirm)
        {
            Plan("FI0000001", "FI", "I", "ITEM1", "I1", "T1", "0", "T2", "30", "BARCODE1", "G1", "R1", "1");
            GiftItem("G1");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 4) };
            Assert.Equal(new[] { "FrmPromotion", "FrmSend" }, PopSel(() => new OperBll(new OperState()).FullAmtTOT("000", sale, ""), confirm));
            Assert.Equal(confirm, sale.Exists(l => l.is_sale_gift && l.item_no == "G1"));
            Assert.Equal(40m, sale.Where(l => !l.is_sale_gift).Sum(l => l.sale_money));
        }

        /// <summary>FG (buy to T1, add T2, get the gift) takes part only through the selection window (or at self-checkout):
        /// confirmed, the gift becomes a gift line priced at the add-on T2.</summary>
        [Theory]
        [InlineData(true, 5)]
        [InlineData(false, 0)]
        public void FG_GiftLineAtTheAddOnPriceOnlyThroughTheWindow(bool popSel, int addOn)
        {
            Plan("FG0000001", "FG", "I", "ITEM1", "I1", "T1", "30", "T2", addOn.ToString(), "BARCODE1", "G1", "R1", "1");
            GiftItem("G1");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 4) };
            if (popSel)
                Assert.Equal(new[] { "FrmPromotion", "FrmSend" }, PopSel(() => new OperBll(new OperState()).FullAmtTOT("000", sale, "")));
            else
                new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(popSel ? 1 : 0, sale.Count(l => l.is_sale_gift && l.item_no == "G1" && l.sale_money == addOn && l.plan_no == "FG0000001"));
            Assert.Equal(40m, sale.Where(l => !l.is_sale_gift).Sum(l => l.sale_money));
        }

        /// <summary>MG (mixed range: buy amt units of the class, get the plan's gift) through the selection window: reached, the gift is added; short of amt, nothing opens.</summary>
        [Theory]
        [InlineData(4, 1)]
        [InlineData(2, 0)]
        public void MG_PopSel_GiftWhenTheQuantityIsReached(int qty, int gifts)
        {
            Plan("MG0000001", "MG", "C", "CLS1", "01", "BARCODE1", "G1", "R1", "1");
            _db.ExecuteSql("update t_pub_plan_master set amt = 3, ex_amt = 0 where plan_no = 'MG0000001'");
            GiftItem("G1");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, qty) };
            PopSel(() => new OperBll(new OperState()).FullAmtTOT("000", sale, ""));
            Assert.Equal(gifts, sale.Count(l => l.is_sale_gift && l.item_no == "G1"));
            Assert.Equal(10m * qty, sale.Where(l => !l.is_sale_gift).Sum(l => l.sale_money));
        }

        /// <summary>FH (T1 units for R1 in all): the set is priced at R1, spread over its lines.</summary>
        [Fact]
        public void FH_SetOfUnitsAtTheFixedPrice()
        {
            Plan("FH0000001", "FH", "I", "ITEM1", "I1", "T1", "2", "R1", "15");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 2), Line("I2", 5, 1) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(15m, sale.Where(l => l.item_no == "I1").Sum(l => l.sale_money));
            Assert.Equal(5m, sale.Single(l => l.item_no == "I2").sale_money);
        }

        /// <summary>PG (item bundle from t_pub_plan_detail_b: extvalue units at value each): whole bundles take the price, the rest stays.</summary>
        [Fact]
        public void PG_BundleUnitsTakeThePlanPrice()
        {
            Plan("PG0000001", "PG", "I");
            _db.ExecuteSql("insert into t_pub_plan_detail_b(plan_no, row_id, range_flag, item_no, value, extvalue, limit_qty, group_id, num1, other2) values('PG0000001', 1, 'I', 'I1', 8, 2, 0, '1', 0, '0')");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 3) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(26m, sale.Sum(l => l.sale_money));
            Assert.Equal(2m, sale.Where(l => l.plan_no == "PG0000001").Sum(l => l.sale_qnty));
        }

        /// <summary>PG bundle of I1 (group 1) and I2 (group 2): a bundle item whose line may not take promotions leaves the whole bundle unpriced.</summary>
        [Fact]
        public void PG_NoBundleWhenAnItemIsNotPromotable()
        {
            Plan("PG0000001", "PG", "I");
            _db.ExecuteSql("insert into t_pub_plan_detail_b(plan_no, row_id, range_flag, item_no, value, extvalue, limit_qty, group_id, num1, other2) values('PG0000001', 1, 'I', 'I1', 8, 1, 0, '1', 0, '0')");
            _db.ExecuteSql("insert into t_pub_plan_detail_b(plan_no, row_id, range_flag, item_no, value, extvalue, limit_qty, group_id, num1, other2) values('PG0000001', 2, 'I', 'I2', 4, 1, 0, '2', 0, '0')");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 1), Line("I2", 5, 1) };
            sale[1].promote_flag = "N";
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(15m, sale.Sum(l => l.sale_money));
            Assert.Equal("", sale[0].plan_no);
        }

        /// <summary>MH over the item list I10|I20 (amt 2 units for ex_amt 15): a sold I1 is not in the list, so one listed unit does not reach the plan.</summary>
        [Fact]
        public void MH_ItemListMatchesWholeItemNumbers()
        {
            Plan("MH0000001", "MH", "I", "ITEM1", "I10", "ITEM2", "I20");
            _db.ExecuteSql("update t_pub_plan_master set amt = 2, ex_amt = 15 where plan_no = 'MH0000001'");
            var sale = new List<t_rm_saleflow> { Line("I10", 10, 1), Line("I1", 10, 1) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(20m, sale.Sum(l => l.sale_money));
            Assert.Equal("", sale[1].plan_no);
        }

        /// <summary>DM (rate R1 once T1 units of the range are bought): reached, every range line takes the rate.</summary>
        [Theory]
        [InlineData(3, 24)]
        [InlineData(2, 20)]
        public void DM_RateWhenTheQuantityIsReached(int qty, int total)
        {
            Plan("DM0000001", "DM", "I", "ITEM1", "I1", "T1", "3", "R1", "0.8");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, qty) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal((decimal)total, sale.Sum(l => l.sale_money));
        }

        /// <summary>DM over the classes 0 and 01 (a class and its sub-class): a line of class 01 matches both, yet its 2 units stay short of T1 3.</summary>
        [Fact]
        public void DM_LineInTwoRangesCountsOnce()
        {
            Plan("DM0000001", "DM", "C", "CLS1", "0", "CLS2", "01", "T1", "3", "R1", "0.8");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 2) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(20m, sale.Sum(l => l.sale_money));
        }

        /// <summary>DM per unit (sect_dis) with over_nodis: the 3rd unit, between the tiers 2 and 4, keeps tier 2's rate; only the 5th, past the top tier, keeps its price.</summary>
        [Fact]
        public void DM_PerUnit_UnitBetweenTiersTakesTheLowerTier()
        {
            Plan("DM0000001", "DM", "I", "ITEM1", "I1", "T1", "2", "R1", "0.9", "T2", "4", "R2", "0.8");
            _db.ExecuteSql("update t_pub_plan_master set sect_dis = '1', over_nodis = '1' where plan_no = 'DM0000001'");
            var sale = new List<t_rm_saleflow> { Line("I1", 10, 5) };
            new OperBll(new OperState()).FullAmtTOT("000", sale, "");
            Assert.Equal(new[] { 10m, 9m, 9m, 8m, 10m }, sale.Select(l => l.sale_money).ToArray());
        }

        /// <summary>Runs the engine with the selection window on, confirming each pop-up once (the gift dialog FrmSend cancelled unless confirm).</summary>
        List<string> PopSel(Action run, bool confirm = true)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (!seen.Contains(form.GetType().Name) && form.AcceptButton != null)
                    {
                        seen.Add(form.GetType().Name);
                        if (confirm || !(form is FrmSend))
                            ((Button)form.AcceptButton).PerformClick();
                        else
                            form.DialogResult = DialogResult.Cancel;
                    }
            };
            SpContext.GetMcContext().SParam.is_PopSel = true;
            timer.Start();
            try
            {
                run();
            }
            finally
            {
                timer.Stop();
                SpContext.GetMcContext().SParam.is_PopSel = false;
            }
            return seen;
        }
    }
}
