using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Jobs;
using Xunit;

namespace SHServiceTests
{
    /// <summary>
    /// Each scheduled job run once, as the scheduler runs it, on the service ShEnv started against
    /// the SQL Server and head-office stand-ins. The store database's own procedures the jobs call
    /// are not part of this product; where a job calls one, the test gives it one that marks it ran.
    /// </summary>
    public class JobsTests
    {
        private static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

        public JobsTests()
        {
            ShEnv.Init();
        }

        [Fact]
        public void UploadJobSendsDaysumRows()
        {
            ShEnv.Run($"INSERT INTO t_rm_daysum (FLOW_NO, branch_no, oper_date) VALUES (910001, '0001', '{Yesterday}')");

            new BackgroundUploadJob().Execute(null);

            Assert.Contains("910001", Uploaded("Upload"));
        }

        [Fact]
        public void FullUploadSendsTheTableAndEnds()
        {
            ShEnv.Run($"INSERT INTO t_rm_daysum (FLOW_NO, branch_no, oper_date) VALUES (920001, '0001', '{Yesterday}')");

            var upload = Task.Run(() => EVMETOREngine.Instance.Container.Get<DaysumUploadHandler>().UploadData(false));

            Assert.True(upload.Wait(TimeSpan.FromSeconds(30)), "the full upload kept sending the same rows");
            Assert.Contains("920001", Uploaded("Upload"));
        }

        [Fact]
        public void DaysumCheckJobResendsFlowsHeadOfficeLacks()
        {
            string day = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd");
            ShEnv.Run($"INSERT INTO t_rm_daysum (FLOW_NO, branch_no, oper_date) VALUES (930001, '0001', '{day}')");
            Setting("daysum_verify_date", DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd"));

            new DaysumDataCheckJob().Execute(null);

            Assert.Contains("930001", Uploaded("Upload"));
            Assert.True(DateTime.Parse(Setting("daysum_verify_date")) >= DateTime.Parse(day));
        }

        [Fact]
        public void PosPayInJobSendsSheetsAndClearsThem()
        {
            ShEnv.Run("INSERT INTO t_rm_payin_master (sheet_no, branch_no, oper_date, sheet_amt) VALUES ('PI0001', '0001', GETDATE(), 100);" +
                      "INSERT INTO t_rm_payin_detail (sheet_no, pay_way, amount, row_id) VALUES ('PI0001', 'RMB', 100, 1)");

            new PosPayInJob().Execute(null);

            Assert.Contains("PI0001", Uploaded("UploadPosPayIn"));
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_rm_payin_master")));
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_rm_payin_detail")));
        }

        [Fact]
        public void PayWayItemNoJobSendsNewRowsAndKeepsTheBreakpoint()
        {
            Procedure("pr_rm_payway", "@cbranch_no VARCHAR(10)");
            ShEnv.Run($"INSERT INTO t_rm_payway_itemno (branch_no, oper_date, item_no, pay_way, pay_amount) VALUES ('0001', '{Yesterday}', 'PW-ITEM-1', 'ZFB', 12.5)");

            new PayWayItemNoUploadJob().Execute(null);

            Assert.Contains("PW-ITEM-1", Uploaded("UploadPayWayItemNo"));
            Assert.Equal("pr_rm_payway", Setting("test_pr_rm_payway"));
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_transfer_endpoint WHERE com_table = 't_rm_payway_itemno'")));
        }

        [Fact]
        public void SaleAnalyseJobSendsTheDayAndMovesItsMarker()
        {
            Procedure("Pr_customer_count", "@compute_day VARCHAR(10)");
            Procedure("pr_rm_period_analyse", "@compute_day VARCHAR(10)");
            string day = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");
            Setting("upload_sale_analysis_date", day);
            Setting("upload_period_analysis_date", day);
            ShEnv.Run($"INSERT INTO t_rm_sale_analyze (branch_no, oper_date, data_type, num, real_amt) VALUES ('0001', '{day}', 'SA-1', 3, 30);" +
                      $"INSERT INTO t_rm_period_sale (branch_no, oper_date, period, cust_num, qty, consume_amt, avg_consume) VALUES ('0001', '{day}', 'P-0910', 2, 4, 40, 20)");

            new SaleAnalyseJob().Execute(null);

            Assert.Contains("SA-1", Uploaded("UploadSaleAnalyse"));
            Assert.Contains("P-0910", Uploaded("UploadSaleAnalysePeriod"));
            string next = DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd");
            Assert.Equal(next, Setting("upload_sale_analysis_date"));
            Assert.Equal(next, Setting("upload_period_analysis_date"));
        }

        [Fact]
        public void RecoDaySumJobRunsBothProceduresWhenEnabled()
        {
            Procedure("pr_gen_item_like", "");
            Procedure("pr_gen_vip_buy_his", "");
            Setting("use_Pub_RecoIF", "1");

            new RecoDaySumJob().Execute(null);

            Assert.Equal("pr_gen_item_like", Setting("test_pr_gen_item_like"));
            Assert.Equal("pr_gen_vip_buy_his", Setting("test_pr_gen_vip_buy_his"));
            Assert.Equal("0", Setting("reco_daysum_flag"));
        }

        [Fact]
        public void RecoDaySumJobClearsItsFlagWhenAProcedureFails()
        {
            Procedure("pr_gen_item_like", "");
            ShEnv.Run("IF OBJECT_ID('pr_gen_vip_buy_his') IS NOT NULL DROP PROCEDURE pr_gen_vip_buy_his");
            Setting("use_Pub_RecoIF", "1");
            Setting("reco_daysum_flag", "0");

            new RecoDaySumJob().Execute(null);

            // The missing procedure fails the run, and the next run must still find the flag at 0.
            Assert.Equal("0", Setting("reco_daysum_flag"));
        }

        [Fact]
        public void VipSaleFlowJobSendsMemberSalesCardPaysAndVipFlows()
        {
            ShEnv.Run("INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date) VALUES ('POS-VIP-1', 'FL-VIP-1', '0001', 'V001', GETDATE());" +
                      "INSERT INTO t_rm_possale (pos_no, flow_id, item_no, sale_qnty, sale_money, sell_way) VALUES ('POS-VIP-1', 1, 'IT-VIP-1', 1, 9, 'A');" +
                      "INSERT INTO t_rm_card_paylist (flow_no, branch_no, card_id, amount, pay_time) VALUES ('FL-CARD-1', '0001', 'C001', 9, GETDATE());" +
                      "INSERT INTO t_rm_vipflow (Flow_id, flow_no, branch_no, card_id, Vip_amt, oper_date) VALUES (1, 'FL-VF-1', '0001', 'V001', 9, GETDATE())");

            new VipSaleFlowJob().Execute(null);

            Assert.Contains("FL-VIP-1", Uploaded("UploadPosFlowVip"));
            Assert.Contains("IT-VIP-1", Uploaded("UploadPosSaleVip"));
            Assert.Contains("FL-CARD-1", Uploaded("UploadCardPayList"));
            Assert.Contains("FL-VF-1", Uploaded("UploadVipFlow"));
        }

        [Fact]
        public void VipDeductJobSendsCommissionRows()
        {
            ShEnv.Run($"INSERT INTO t_vip_fathercard_deduct_flow (com_no, flow_id, father_card, card_id, flow_no, branch_no, oper_date, deduct_amt, Fa_status, calculate_date, flow_date) " +
                      $"VALUES (950001, 1, 'F001', 'V001', 'FL-DED-1', '0001', '{Yesterday}', 1.5, '0', GETDATE(), '{Yesterday}')");

            new VipDeductJob().Execute(null);

            Assert.Contains("FL-DED-1", Uploaded("UploadVipDeductFlow"));
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_transfer_endpoint WHERE com_table = 't_vip_fathercard_deduct_flow'")));
        }

        [Fact]
        public void VipDeductPaysNoReferrerForAWebOrderWhoseSharerCouldNotBeFetched()
        {
            string day = DateTime.Today.AddDays(-8).ToString("yyyy-MM-dd");
            ShEnv.Run("CREATE PROCEDURE pr_getsheetno @sheet_id VARCHAR(2), @branch_no VARCHAR(4), @v_no VARCHAR(30) OUTPUT AS BEGIN SET @v_no = 'FD0001' END");
            ShEnv.Run("CREATE PROCEDURE pr_sq_vip_deduct_calculate @oper_date DATETIME, @item_no VARCHAR(20), @sale_money DECIMAL(16,4), @sale_qnty DECIMAL(16,4), @card_id VARCHAR(20), " +
                      "@card_type VARCHAR(255), @father_card VARCHAR(20), @father_card2 VARCHAR(20), @share_cardid VARCHAR(20) AS BEGIN " +
                      "SELECT 'PL01' AS plan_no, CAST(10 AS NUMERIC(16,4)) AS deduct_amt, CAST(0.5 AS NUMERIC(16,4)) AS deduct_rate1, CAST(0.1 AS NUMERIC(16,4)) AS deduct_rate2, '1' AS share_flag END");
            ShEnv.Run("INSERT INTO t_vip_father_card_master (sheet_no, approve_flag) VALUES ('FM-WX', '1');" +
                      "INSERT INTO t_vip_father_card_info (card_no, level_no, father_no) VALUES ('V-WX', '1', 'F-WX');" +
                      $"INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date, other_memo) VALUES ('P-WX-1', 'FL-WX-1', '0001', 'V-WX', '{day}', '微订单:WXORDER00000000000000001');" +
                      "INSERT INTO t_rm_possale (pos_no, flow_id, item_no, sale_qnty, sale_money, sell_way) VALUES ('P-WX-1', 1, 'WX-ITEM', 1, 10, 'A')");
            string address = EVMETOREngine.Instance.Config.ServerAddress;
            EVMETOREngine.Instance.Config.ServerAddress = "http://127.0.0.1:" + Shared.Ports.Free();
            try
            {
                EVMETOREngine.Instance.Container.Get<VipDeductHandler>().VipDeductUpload(day, day);
            }
            finally
            {
                EVMETOREngine.Instance.Config.ServerAddress = address;
                ShEnv.Run("DELETE FROM t_vip_father_card_master");
            }

            // Head office is down, so the web order's sharer is unknown: its referrer must not be paid instead.
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_vip_fathercard_deduct_flow WHERE flow_no = 'FL-WX-1'")));
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_vip_fathercard_deduct_error WHERE flow_no = 'FL-WX-1'")));
        }

        [Fact]
        public void VipDeductCheckJobResendsRowsHeadOfficeLacks()
        {
            string day = DateTime.Today.AddDays(-6).ToString("yyyy-MM-dd");
            ShEnv.Run($"INSERT INTO t_vip_fathercard_deduct_flow (com_no, flow_id, flow_no, branch_no, oper_date, Fa_status, calculate_date, flow_date) " +
                      $"VALUES (960001, 1, 'FL-DCK-1', '0001', '{day}', '1', GETDATE(), '{day}')");
            Setting("vip_deduct_verify_date", DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"));

            new VipDeductCheckJob().Execute(null);

            Assert.Contains("FL-DCK-1", Uploaded("UploadVipDeductFlow"));
            Assert.True(DateTime.Parse(Setting("vip_deduct_verify_date")) >= DateTime.Parse(day));
        }

        /// <summary>The head office's keeping of what a route was sent.</summary>
        internal static string Uploaded(string route)
        {
            string dir = Path.Combine(ShEnv.Web.DataDir, "hq", "upload", route);
            return Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).OrderBy(f => f).Select(File.ReadAllText)) : string.Empty;
        }

        internal static string Setting(string id)
        {
            var value = ShEnv.Scalar($"SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = '{id}'");
            return value == null || value is DBNull ? null : value.ToString().Trim();
        }

        internal static void Setting(string id, string value)
        {
            ShEnv.Run($"DELETE FROM t_sys_system WHERE sys_var_id = '{id}'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('{id}', '{id}', '{value}')");
        }

        /// <summary>A store-database procedure the job calls: it only notes in t_sys_system that it ran.</summary>
        internal static void Procedure(string name, string parameters)
        {
            if (!(ShEnv.Scalar($"SELECT OBJECT_ID('{name}')") is DBNull)) return;
            ShEnv.Run($"CREATE PROCEDURE {name} {parameters} AS BEGIN " +
                      $"DELETE FROM t_sys_system WHERE sys_var_id = 'test_{name}'; " +
                      $"INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('test_{name}', 'test_{name}', '{name}') END");
        }
    }
}
