using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SHServiceTests
{
    /// <summary>Head office calls the report services over the socket link, on sales of 2026-12-01 at branch 0001.</summary>
    public class ReportServiceTests
    {
        private static bool _seeded;

        public ReportServiceTests()
        {
            ShEnv.Init();
            lock (typeof(ReportServiceTests))
            {
                if (_seeded) return;
                ShEnv.Run(@"
INSERT INTO t_bd_branch_info (branch_no, branch_name, property) SELECT '0001', N'本店', '1' WHERE NOT EXISTS (SELECT 1 FROM t_bd_branch_info WHERE branch_no = '0001');
INSERT INTO t_bd_item_cls VALUES ('01', N'饮料', NULL);
INSERT INTO t_bd_base_code VALUES ('PP', 'B1', N'品牌一');
INSERT INTO t_bd_base_code VALUES ('SP', 'S', N'特价');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, item_size, unit_no, sale_price, main_supcust, item_supcust, dept_clsno, dpfm_type, return_rate, sup_ly_rate, other1) VALUES ('6901', '6901', N'可乐', '01', 'B1', '500ml', N'瓶', 3.5, 'S1', 'S1', '01', '0', 0.05, 0.1, NULL);
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, item_size, unit_no, sale_price, main_supcust, item_supcust, dept_clsno, dpfm_type, return_rate, sup_ly_rate, other1) VALUES ('6902', '6902', N'雪碧', '01', 'B1', '500ml', N'瓶', 3.0, 'S1', 'S1', '01', '0', 0.05, 0.1, NULL);
INSERT INTO t_bd_payment_info VALUES ('RMB', N'人民币', '0', 1, '01');
INSERT INTO t_bd_payment_info VALUES ('SAV', N'储值卡', '0', 1, '01');
INSERT INTO t_bd_payment_info VALUES ('SHP', N'购物券', '0', 1, '01');
INSERT INTO t_bd_payment_info VALUES ('GIF', N'促销', '1', 1, '01');
INSERT INTO t_rm_cashier VALUES ('1001', N'张三', '0001');
INSERT INTO t_rm_saleman VALUES ('S01', N'李四', '0001');
INSERT INTO t_rm_counter VALUES ('C1', N'一号柜');
INSERT INTO t_sys_operator VALUES ('1001', N'张三');
INSERT INTO t_pub_plan_master VALUES ('PL001', N'满减', N'满10减1', 'I', '1001');
INSERT INTO t_pub_plan_detail_b VALUES ('PL001', 'I', '6901', '1', NULL, 0);
INSERT INTO t_pub_plan_rule VALUES ('DM', N'买满打折');
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, oper_id, sale_man, counter_no, oper_date, voucher_no, flowno_rand, spec_flag, spec_sheet_no, pref_amt)
  VALUES ('0001202612010001', 1, '0001', '6901', 3.5, 3.5, 2, 7, 'A', '1001', 'S01', 'C1', '2026-12-01 10:00', '', '1234', '^DM', 'PL001', 0.5);
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, sale_amount, pay_way, pay_amount, coin_no, coin_rate, sell_way, card_no, vip_no, oper_id, oper_date, counter_no, sale_man, memo, voucher_no, flowno_rand, posid)
  VALUES ('0001202612010001', 1, '0001', 7, 'RMB', 6, 'RMB', 1, 'A', '', 'V001', '1001', '2026-12-01 10:00', 'C1', 'S01', '', '', '1234', '01'),
         ('0001202612010001', 2, '0001', 7, 'SHP', 1, 'RMB', 1, 'A', 'Q001', 'V001', '1001', '2026-12-01 10:00', 'C1', 'S01', '', '', '1234', '01'),
         ('0001202612010002', 1, '0001', 3, 'SAV', 3, 'RMB', 1, 'A', 'V001', 'V001', '1001', '2026-12-01 11:00', 'C1', 'S01', '', '', '1235', '01'),
         ('0001202612010003', 1, '0001', 10, 'MOY', 10, 'RMB', 1, 'A', '', '', '1001', '2026-12-01 12:00', 'C1', '', N'备用金', '', '1236', '01');
INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, oper_id, vip_no, oper_date, posid, uptime, voucher_no, flowno_rand)
  VALUES ('P0001', '0001202612010001', '0001', '1001', 'V001', '2026-12-01 10:00', '01', NULL, '', '1234'),
         ('P0002', '0001202612010002', '0001', '1001', 'V001', '2026-12-01 11:00', '01', NULL, '', '1235');
INSERT INTO t_rm_possale (pos_no, flow_id, item_no, sale_price, source_price, sale_qnty, sale_money, pref_amt, sell_way, sale_man, counter_no, spec_flag, spec_sheet_no, ot_spec_sheet_no)
  VALUES ('P0001', 1, '6901', 3.5, 3.5, 2, 7, 0.5, 'A', 'S01', 'C1', '^fr', 'PL001', 'PL001'),
         ('P0001', 2, '6902', 3.0, 3.0, 1, 3, 0, 'A', 'S01', 'C1', '^PM', 'PL001', ''),
         ('P0002', 1, '6902', 3.0, 3.0, 1, 3, 0, 'A', 'S01', 'C1', 'VPS', '', '');
INSERT INTO t_rm_pospay (pos_no, flow_id, flow_no, pay_way, pay_amount, sale_amount, sell_way, card_no, memo)
  VALUES ('P0001', 1, '0001202612010001', 'GIF', 1, 7, 'A', 'V001', N'满减付款方式促销'),
         ('P0002', 1, '0001202612010002', 'SAV', 3, 3, 'A', 'V001', '');
INSERT INTO t_rm_casher_daysum (branch_no, oper_date, casher_no, pay_way, sale_way, coin_no, pay_amt, real_amt, other1)
  VALUES ('0001', '2026-12-01', '1001', 'RMB', 'A', 'RMB', 7, 7, '');
INSERT INTO t_rm_shift_daysum VALUES ('0001', '2026-12-01', '1001', '1', 'A', 'RMB', 'RMB', 7, 7, '', '2026-12-01');
INSERT INTO t_rm_operator_log (branch_no, pos_id, oper_date, cashier_no, oper_type, item_no, num1, money, memo, process, sheet_no, shift, other1)
  VALUES ('0001', '01', '2026-12-01 10:00', '1001', '1', '6901', 1, 3.5, N'删除商品', N'销售', 'P0001', '1', '');
INSERT INTO t_rm_pos_account VALUES ('0001', '01', '1001', 1, '2026-12-01', '2026-12-01 08:00', '2026-12-01 20:00', 7, 7, '1');
INSERT INTO t_rm_salecust_send VALUES ('0001202612010001', '0001', '1001', '2026-12-01 10:00', N'王五', N'一路1号', '123', N'王五', '', '', '', 7, '0', '1001', 0);
INSERT INTO t_rm_order_saleflow (flow_no, flow_id, branch_no, pos_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, sale_man, oper_id, oper_date, cust_no, cust_name, cust_addr, cust_tel, order_amt, out_date, memo, other1, other2)
  VALUES ('0001202612010001', 1, '0001', 'P0001', '6901', 3.5, 3.5, 2, 7, 'A', 'S01', '1001', '2026-12-01 10:00', 'K1', N'王五', N'一路1号', '123', 7, '2026-12-02', '', '0', '');
INSERT INTO t_rm_invoice_flow VALUES ('KP0001', '0001202612010001', '2026-12-01 10:00', '1001', 'http://127.0.0.1/i', 7, '0001');
INSERT INTO t_rm_like VALUES ('6901', '6902', 3, 0.8);
INSERT INTO t_rm_item_sale_times VALUES ('6901', 10);
INSERT INTO t_rm_item_sale_times VALUES ('6902', 6);
-- One sale at branch 0002 in the last minute of the day, and its till count.
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, oper_id, sale_man, counter_no, oper_date, voucher_no, flowno_rand, spec_flag, spec_sheet_no, pref_amt)
  VALUES ('0002202612010001', 1, '0002', '6901', 3.5, 3.5, 1, 3.5, 'A', '1001', 'S01', 'C1', '2026-12-01 23:59:30', '', '2234', '', '', 0);
INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, oper_id, vip_no, oper_date, posid, uptime, voucher_no, flowno_rand)
  VALUES ('P0003', '0002202612010001', '0002', '1001', '', '2026-12-01 23:59:30', '01', NULL, '', '2234');
INSERT INTO t_rm_possale (pos_no, flow_id, item_no, sale_price, source_price, sale_qnty, sale_money, pref_amt, sell_way, sale_man, counter_no, spec_flag, spec_sheet_no, ot_spec_sheet_no)
  VALUES ('P0003', 1, '6901', 3.5, 3.5, 1, 3.5, 0, 'A', 'S01', 'C1', '', '', '');
INSERT INTO t_rm_pos_account VALUES ('0002', '01', '1001', 1, '2026-12-01', '2026-12-01 08:00', '2026-12-01 23:59', 7.25, 7.5, '1');
-- One shift at branch 0003 paid in cash and by card, with 2 of change.
INSERT INTO t_bd_payment_info VALUES ('CHG', N'找零', '0', 1, '01');
INSERT INTO t_rm_shift_daysum VALUES ('0003', '2026-12-01', '1001', '2', 'A', 'RMB', 'RMB', 10, 10, '', '2026-12-01');
INSERT INTO t_rm_shift_daysum VALUES ('0003', '2026-12-01', '1001', '2', 'A', 'SAV', 'RMB', 5, 5, '', '2026-12-01');
INSERT INTO t_rm_shift_daysum VALUES ('0003', '2026-12-01', '1001', '2', 'A', 'CHG', 'RMB', 2, 2, '', '2026-12-01');");
                _seeded = true;
            }
        }

        private static readonly string[] Reports =
        {
            "RptBranchCashDailySummaryService", "RptBranchSaleAnalyzeByHourClsService", "RptBranchSaleAnalyzeByHourService",
            "RptBranchWxsfVipSaleService", "RptCDKDailyShiftService", "RptCashierCheckService", "RptCashierDailyReportService",
            "RptCustomerConsumeBranchDayService", "RptCustomerConsumeBranchService", "RptCustomerConsumeClassService",
            "RptDeliveryQueryService", "RptDepositQueryService", "RptInvoiceQueryService", "RptMemberBrandSaleSummeryService",
            "RptMemberClsSaleSummeryService", "RptOperatorCheckService", "RptPOSCheckService", "RptPayFlowTradeService",
            "RptPayFlowNotTradeService", "RptVipCardPayflow1Service", "RptVipCardPayflow2Service", "RptVipPlusSaleDetailService",
            "RptVipPlusSaleItemDetailService", "RptVipPlusSaleItemSumService", "RptVipPlusSaleService", "RptVipSaleItemflowService",
            "SaleManBrandSaleCommissionService", "SaleManClsSaleCommissionService", "SaleManSaleCommissionService",
            "SaleManSaleCommissionDetailsService", "SaleflowRptService",
            "HotItemSaleService", "RptGiftStatisticsService", "RptOLDMPromQueryService", "RptOLPayWayPromQueryService",
            "RptOLPromBrandSaleSummaryService", "RptOLPromClsSaleSummaryService", "RptOLPromItemSaleSummaryService",
            "RptOLPromProSaleSummaryService", "RptOLPromSaleFlowQueryService", "RptOLPromTypeSaleSummaryService",
        };

        private static JToken Call(string action, params object[] args)
        {
            var answer = ShEnv.Socket.Invoke(ShEnv.BranchNo, action, JArray.FromObject(args).ToString(), TimeSpan.FromSeconds(60));
            Assert.True(answer.Error == null, action + ": " + answer.Error);
            return answer.Data == null ? null : JToken.FromObject(answer.Data);
        }

        [Fact]
        public void EveryReportReturnsTheSaleOfTheDay() => EveryReportReturnsTheSale(true);

        [Fact]
        public void EveryReportWithoutDatesReturnsTheSale() => EveryReportReturnsTheSale(false);

        private static void EveryReportReturnsTheSale(bool dated)
        {
            var failures = new List<string>();
            // Without dates RptBranchWxsfVipSaleService reports today, as its own default.
            foreach (var name in Reports.Where(n => dated || n != "RptBranchWxsfVipSaleService"))
            {
                var param = new JObject { ["branch_no"] = ShEnv.BranchNo, ["branchNo"] = ShEnv.BranchNo, ["data_from"] = "A" };
                if (dated)
                {
                    param["beginDate"] = "2026-12-01 00:00:00";
                    param["endDate"] = "2026-12-01 23:59:59";
                }
                var query = new JObject { ["param"] = param, ["beginPosition"] = 1, ["endPosition"] = 100 };
                var answer = ShEnv.Socket.Invoke(ShEnv.BranchNo, name + ":Query", new JArray(query).ToString(), TimeSpan.FromSeconds(60));
                var grid = answer.Error == null ? JToken.FromObject(answer.Data) : new JObject { ["success"] = false, ["message"] = answer.Error, ["rows"] = new JArray() };
                if (!(bool)grid["success"] || ((JArray)grid["rows"]).Count == 0)
                    failures.Add(name + ": " + grid["message"] + " rows=" + ((JArray)grid["rows"]).Count);
            }
            Assert.True(failures.Count == 0, failures.Count + " reports failed:\n" + string.Join("\n", failures));
        }

        [Fact]
        public void PosDetailsShowTheSaleLinesOfTheFlow()
        {
            var details = Call("SaleflowRptService:GetPosDetails", "0001202612010001");
            Assert.Equal("6901", details["sale_items"][0]["item_no"].ToString().Trim());
        }

        [Fact]
        public void CashierDaysumComesBackForTheDayAndBranch()
        {
            var daysum = (JArray)Call("JKAppService:GetCasherDaysumForJK",
                new JObject { ["param"] = new JObject { ["oper_date"] = "2026-12-01", ["branch_no"] = ShEnv.BranchNo } });
            Assert.Equal("1001", daysum.Single()["casher_no"].ToString().Trim());
        }

        private static List<JToken> QueryDay(string report, JObject param)
        {
            param["beginDate"] = "2026-12-01 00:00:00";
            param["endDate"] = "2026-12-01 23:59:59";
            var grid = Call(report + ":Query", new JObject { ["param"] = param, ["beginPosition"] = 1, ["endPosition"] = 100 });
            Assert.True((bool)grid["success"], report + ": " + grid["message"]);
            return ((JArray)grid["rows"]).ToList();
        }

        [Fact]
        public void GroupSubtotalsKeepTheirDecimals()
        {
            var rows = QueryDay("RptPOSCheckService", new JObject { ["branch_no"] = "0002", ["groupFields"] = "pos_no" });
            // The till's one count, then its subtotal row.
            Assert.Equal(2, rows.Count);
            var subtotal = rows.Last();
            Assert.Equal(7.25m, (decimal)subtotal["sale_amt"]);
            Assert.Equal(7.5m, (decimal)subtotal["hand_amt"]);
        }

        [Fact]
        public void CommissionCountsSalesInTheLastSecondsOfTheDay()
        {
            var rows = QueryDay("SaleManSaleCommissionService", new JObject { ["branch_no"] = "0002" });
            Assert.Equal(3.5m, (decimal)rows.Single()["sale_money"]);
        }

        [Fact]
        public void ShiftChangeCountsOnceInTheTotals()
        {
            var param = new JObject { ["branch_no"] = "0003", ["beginDate"] = "2026-12-01 00:00:00", ["endDate"] = "2026-12-01 23:59:59" };
            var grid = Call("RptCDKDailyShiftService:Query", new JObject { ["param"] = param, ["beginPosition"] = 1, ["endPosition"] = 100 });
            Assert.Equal(2, ((JArray)grid["rows"]).Count);
            Assert.Equal(2m, (decimal)grid["footer"][0]["sale_amount_o"]);
            Assert.Equal(17m, (decimal)grid["footer"][0]["sale_amount_y"]);
        }

        [Fact]
        public void RestrictedReportsLeaveOutOtherBranchesAndFlows()
        {
            var sales = QueryDay("SaleflowRptService", new JObject { ["data_from"] = "A", ["grant_branch_no"] = "'0001'" });
            Assert.NotEmpty(sales);
            Assert.All(sales, r => Assert.Equal("0001", r["branch_no"].ToString().Trim()));

            // Flow 0001202612010002 has no promotion lines; those of flow 0001202612010001 must not show.
            Assert.Empty(QueryDay("RptOLPromSaleFlowQueryService", new JObject { ["flow_no"] = "0001202612010002" }));
        }
    }
}
