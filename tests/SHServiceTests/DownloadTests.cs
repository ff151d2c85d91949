using System;
using System.IO;
using System.Threading.Tasks;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Business.Trans;
using Xunit;
using Shared;

namespace SHServiceTests
{
    /// <summary>
    /// Download kinds that go the generic way (batches, bulk copy into a staging table, update and
    /// insert into the local table, breakpoint kept in t_transfer_endpoint), and those each written by
    /// their own {DownloadType}DownloadHandler.
    /// </summary>
    public class DownloadTests
    {
        public DownloadTests()
        {
            ShEnv.Init();
        }

        [Theory]
        [InlineData(DownloadType.ItemData, "t_bd_item_info", "[{item_no:'DL-1',item_name:'下载商品',sale_price:3.5},{item_no:'DL-2',item_name:'下载商品2',sale_price:4}]",
            "SELECT sale_price FROM t_bd_item_info WHERE item_no = 'DL-1'")]
        [InlineData(DownloadType.PlusItemData, "t_vip_plus_item", "[{item_no:'DL-1',plus_price:3.5,branch_no:'0001'},{item_no:'DL-2',plus_price:4,branch_no:'0001'}]",
            "SELECT plus_price FROM t_vip_plus_item WHERE item_no = 'DL-1'")]
        public void DownloadWritesHeadOfficeRows(DownloadType type, string table, string rows, string check)
        {
            ShEnv.HeadOffice((int)type, rows);
            ShEnv.Run($"DELETE FROM t_transfer_endpoint WHERE com_table = '{table}'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(type);

            Assert.Equal(3.5m, Convert.ToDecimal(ShEnv.Scalar(check)));
            Assert.Equal(2, Convert.ToInt32(ShEnv.Scalar($"SELECT COUNT(1) FROM {table} WHERE item_no LIKE 'DL-%'")));
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar($"SELECT COUNT(1) FROM t_transfer_endpoint WHERE com_table = '{table}'")));
        }

        [Fact]
        public void BatchThatCannotBeSavedEndsTheDownload()
        {
            // The same item twice in one batch breaks the key on insert, so the breakpoint stays.
            ShEnv.HeadOffice((int)DownloadType.ItemData, "[{item_no:'DL-3',sale_price:1},{item_no:'DL-3',sale_price:2}]");
            ShEnv.Run("DELETE FROM t_bd_item_info WHERE item_no = 'DL-3'; DELETE FROM t_transfer_endpoint WHERE com_table = 't_bd_item_info'");

            var handler = EVMETOREngine.Instance.Container.Get<DownloadHandler>();
            handler.OnException = e => { };
            var download = Task.Run(() => handler.Download(DownloadType.ItemData));

            Assert.True(download.Wait(TimeSpan.FromSeconds(60)), "the download kept asking for the batch it could not save");
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_bd_item_info WHERE item_no = 'DL-3'")));
            ShEnv.HeadOffice((int)DownloadType.ItemData, "[]");
        }

        [Fact]
        public void PlusVipReplacesTheRowsOfEachCard()
        {
            ShEnv.HeadOffice((int)DownloadType.PlusVip, "[{card_id:'PV-1',lstPlusVip:[{card_id:'PV-1',plus_type:'M',status:'1'},{card_id:'PV-1',plus_type:'Y',status:'1'}]}]");
            ShEnv.Run("DELETE FROM t_vip_plus_info WHERE card_id LIKE 'PV-%';" +
                      "INSERT INTO t_vip_plus_info (card_id, plus_type, status) VALUES ('PV-1', 'Q', '0');" +
                      "DELETE FROM t_transfer_endpoint WHERE com_table = 't_vip_plus_info'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.PlusVip);

            Assert.Equal("MY", ShEnv.Scalar("SELECT MIN(plus_type) + MAX(plus_type) FROM t_vip_plus_info WHERE card_id = 'PV-1'"));
            Assert.Equal(2, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_vip_plus_info WHERE card_id = 'PV-1'")));
        }

        [Theory]
        [InlineData(DownloadType.IntegralRuleCollection, "[{vip_item_cls:'DR1',vip_amt:1,branch_no:'0001',levelNo:'1',other1:'A'},{vip_item_cls:'DR1',vip_amt:2,branch_no:'0001',levelNo:'1',other1:'B'}]",
            "SELECT other1 FROM t_rm_vip_set WHERE vip_item_cls = 'DR1'", "B")]
        [InlineData(DownloadType.VipSetParameter, "[{vip_item_cls:'DR2',vip_amt:1,branch_no:'0001',levelNo:'1',other1:'A'},{vip_item_cls:'DR2',vip_amt:2,branch_no:'0001',levelNo:'1',other1:'B'}]",
            "SELECT other1 FROM t_rm_vip_set WHERE vip_item_cls = 'DR2'", "B")]
        [InlineData(DownloadType.VipSysParameter, "[{sys_var_id:'dl_vip_var',sys_var_name:'下载',sys_var_value:'1',branch_no:'0001',levelNo:'1'}]",
            "SELECT sys_var_value FROM t_vip_system WHERE sys_var_id = 'dl_vip_var'", "1")]
        [InlineData(DownloadType.SysParameter, "[{sys_var_id:'dl_sys_var',sys_var_name:'下载',sys_var_value:'7'}]",
            "SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'dl_sys_var'", "7")]
        public void ParametersAreWrittenByKey(DownloadType type, string rows, string check, string expected)
        {
            ShEnv.HeadOffice((int)type, rows);
            ShEnv.Run("DELETE FROM t_vip_system WHERE sys_var_id = 'dl_vip_var';" +
                      "INSERT INTO t_vip_system (sys_var_id, sys_var_value, branch_no, levelNo) VALUES ('dl_vip_var', '0', '0001', '1');" +
                      "DELETE FROM t_sys_system WHERE sys_var_id = 'dl_sys_var'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(type);

            Assert.Equal(expected, ShEnv.Scalar(check));
        }

        [Fact]
        public void NinthParameterRunsTheAgentJob()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "error.log");
            long from = File.Exists(log) ? new FileInfo(log).Length : 0;
            ShEnv.HeadOffice((int)DownloadType.SysParameter, "[{sys_var_id:'permitted_9z_data_param',sys_var_value:'1'}]");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.SysParameter);

            // No Windows service control here: the job finds no agent service and logs so.
            Wait.Until(() => LogSince(log, from).Contains("IDASSyncAgent未安装"), "the agent job did not run");
        }

        private static string LogSince(string log, long from)
        {
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(from, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void DualSettingDeletesRowsAndKeepsTheDownloadedFile()
        {
            var logo = Path.Combine(ShEnv.Web.DataDir, "UploadFiles", "DualScreen", "Logo");
            Directory.CreateDirectory(logo);
            File.WriteAllBytes(Path.Combine(logo, "dl-logo.png"), new byte[] { 1, 2, 3 });
            ShEnv.HeadOffice((int)DownloadType.DualSetting, "[{id:9002,var_id:'logo',var_value:'dl-logo.png'}]", "[{id:9001}]");
            ShEnv.Run("DELETE FROM t_sys_dual WHERE id IN (9001, 9002);" +
                      "INSERT INTO t_sys_dual (id, var_id, var_value) VALUES (9001, 'welcome', 'x');" +
                      "DELETE FROM t_transfer_endpoint WHERE com_table = 't_sys_dual'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.DualSetting);

            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])ShEnv.Scalar("SELECT file_body FROM t_sys_dual WHERE id = 9002"));
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_sys_dual WHERE id = 9001")));
        }

        [Fact]
        public void ItemPriceUpdatesTheItemsHeld()
        {
            ShEnv.HeadOffice((int)DownloadType.ItemPrice, "[{item_no:'IP-1',sale_price:2.5,vip_price:2,supcust_no:'S9',sale_way:'C'},{item_no:'IP-2',sale_price:9}]");
            ShEnv.Run("DELETE FROM t_bd_item_info WHERE item_no LIKE 'IP-%';" +
                      "INSERT INTO t_bd_item_info (item_no, sale_price) VALUES ('IP-1', 1);" +
                      "DELETE FROM t_transfer_endpoint WHERE com_table IN ('t_bd_item_info', 't_bd_item_price');" +
                      "INSERT INTO t_transfer_endpoint (com_table, end_timestamp) VALUES ('t_bd_item_info', 0x0000000000000007)");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.ItemPrice);

            // The items' own breakpoint stays: ItemPrice keeps its own.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 7 }, (byte[])ShEnv.Scalar("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table = 't_bd_item_info'"));

            Assert.Equal(2.5m, Convert.ToDecimal(ShEnv.Scalar("SELECT sale_price FROM t_bd_item_info WHERE item_no = 'IP-1'")));
            Assert.Equal("S9C", ShEnv.Scalar("SELECT main_supcust + item_sup_flag FROM t_bd_item_info WHERE item_no = 'IP-1'"));
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_bd_item_info WHERE item_no = 'IP-2'")));
        }

        [Fact]
        public void PosFlowReplacesTheFlowAndItsLines()
        {
            ShEnv.Run("DELETE FROM t_rm_posflow WHERE pos_no = 'P-PF-1'; DELETE FROM t_rm_possale WHERE pos_no = 'P-PF-1'; DELETE FROM t_rm_pospay WHERE pos_no = 'P-PF-1'");
            foreach (var amount in new[] { 9m, 12m })
            {
                ShEnv.HeadOffice((int)DownloadType.PosFlow, "[{pos_no:'P-PF-1',flow_no:'PF-1',branch_no:'0001'," +
                    $"PosSales:[{{pos_no:'P-PF-1',flow_no:'PF-1',flow_id:1,item_no:'I1',sale_qnty:1,sale_money:{amount},sell_way:'A'}}]," +
                    $"PosPays:[{{pos_no:'P-PF-1',flow_no:'PF-1',flow_id:1,pay_way:'RMB',pay_amount:{amount},sale_amount:{amount}}}]}}]");
                ShEnv.Run("DELETE FROM t_transfer_endpoint WHERE com_table = 't_rm_posflow_ipad'");

                EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.PosFlow);

                Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_rm_posflow WHERE flow_no = 'PF-1'")));
                Assert.Equal(amount, Convert.ToDecimal(ShEnv.Scalar("SELECT SUM(sale_money) FROM t_rm_possale WHERE flow_no = 'PF-1'")));
                Assert.Equal(amount, Convert.ToDecimal(ShEnv.Scalar("SELECT SUM(pay_amount) FROM t_rm_pospay WHERE flow_no = 'PF-1'")));
            }
        }

        [Theory]
        [InlineData(DownloadType.VipDeductPlan, "t_vip_father_card_plan", "t_vip_father_card_detail", "(plan_no, item_no, level_no) VALUES ('DP-1', 'I1', '1')",
            "[{plan_no:'DP-1',plan_name:'提成',status:'1',Details:[{plan_no:'DP-1',item_no:'I2',level_no:'1',deduct_rate:0.1}]}]")]
        [InlineData(DownloadType.VipRebatePlan, "t_vip_rebate_plan", "t_vip_rebate_plan_detail", "(plan_no, item_no) VALUES ('DP-1', 'I1')",
            "[{plan_no:'DP-1',plan_name:'返利',status:'1',Details:[{plan_no:'DP-1',item_no:'I2',rebate_rate:0.1}],Branches:[{plan_no:'DP-1',branch_no:'0001'}]}]")]
        public void PlanReplacesItsDetails(DownloadType type, string planTable, string detailTable, string oldDetail, string rows)
        {
            ShEnv.HeadOffice((int)type, rows);
            ShEnv.Run($"DELETE FROM {planTable} WHERE plan_no = 'DP-1'; DELETE FROM {detailTable} WHERE plan_no = 'DP-1';" +
                      $"INSERT INTO {detailTable} {oldDetail}; DELETE FROM t_transfer_endpoint WHERE com_table = '{planTable}'");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(type);

            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar($"SELECT COUNT(1) FROM {planTable} WHERE plan_no = 'DP-1'")));
            Assert.Equal("I2I2", ShEnv.Scalar($"SELECT MIN(item_no) + MAX(item_no) FROM {detailTable} WHERE plan_no = 'DP-1'"));
        }
    }
}
