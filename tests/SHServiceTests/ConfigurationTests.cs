using System;
using System.Configuration;
using System.Linq;
using JALVINO.SH.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SHServiceTests
{
    /// <summary>Head office reads and sets the branch's configuration, POS state and logs over the socket link.</summary>
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            ShEnv.Init();
        }

        private static JToken Call(string action, params object[] args)
        {
            var answer = ShEnv.Socket.Invoke(ShEnv.BranchNo, action, JArray.FromObject(args).ToString(), TimeSpan.FromSeconds(60));
            Assert.True(answer.Error == null, action + ": " + answer.Error);
            return answer.Data == null ? null : JToken.FromObject(answer.Data);
        }

        private static string Setting(string key)
        {
            var config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            var s = config.AppSettings.Settings[key];
            return s == null ? null : s.Value;
        }

        [Fact]
        public void SavedSyncConfigIsWrittenAndReloaded()
        {
            var config = EVMETOREngine.Instance.Config;
            int download = config.DownloadInterval, upload = config.UploadInterval, flush = config.FlushJournalLogDaysBefore;
            try
            {
                Assert.True((bool)Call("BranchConfigureService:SaveSyncConfig",
                    new JObject { ["download_interval"] = 7, ["upload_interval"] = 9, ["flush_days_before"] = 11 }));

                Assert.Equal("7", Setting("download_interval"));
                Assert.Equal("1", Setting("heartbeating_interval"));
                Assert.Equal(9, config.UploadInterval);
                Assert.Equal(11, (int)Call("BranchConfigureService:LoadSyncConfig")["flush_days_before"]);
            }
            finally
            {
                Call("BranchConfigureService:SaveSyncConfig",
                    new JObject { ["download_interval"] = download, ["upload_interval"] = upload, ["flush_days_before"] = flush });
            }
        }

        [Fact]
        public void GrayUpdateSettingIsSavedThoughNoServiceHostIsThere()
        {
            Assert.True((bool)Call("BranchConfigureService:SyncSettingAndRestartService", new JObject { ["oneKeyUpdate"] = "1" }));
            Assert.Equal("1", Setting("one_key_update"));
        }

        [Fact]
        public void SyncLogPagesTheTransferJournal()
        {
            ShEnv.Run("INSERT INTO sys_DataTransferJournal (Dir, DisplayName, TableName, [RowCount], ElapsedTime, Success, TransTime) " +
                      "VALUES (0, N'机构', 't_bd_branch_info', 3, 10, 1, '2030-01-01 10:00')");

            var grid = Call("BranchConfigureService:QueryBranchSyncLog",
                new JObject { ["param"] = new JObject(), ["sort"] = "TransTime", ["asc"] = false, ["beginPosition"] = 1, ["endPosition"] = 1 });

            Assert.Equal("t_bd_branch_info", (string)grid["rows"].Single()["TableName"]);
            Assert.True((int)grid["total"] >= 1);
        }

        [Fact]
        public void DaysumNotYetUploadedIsSeenAndCounted()
        {
            ShEnv.Run("DELETE FROM t_transfer_endpoint WHERE com_table = 't_rm_daysum';" +
                      "INSERT INTO t_transfer_endpoint (com_table, end_timestamp) VALUES ('t_rm_daysum', 0x0000000000000001);" +
                      "INSERT INTO t_rm_daysum (FLOW_NO, branch_no, oper_date) VALUES (990001, '0009', '2026-12-01')");

            Assert.True((bool)Call("PosFlowService:CheckExistsNotUploadDaysum", "0009"));
            Assert.False((bool)Call("PosFlowService:CheckExistsNotUploadDaysum", "0010"));

            var end = Convert.ToBase64String((byte[])ShEnv.Scalar("SELECT MAX(time_stamp) FROM t_rm_daysum"));
            var counted = JObject.Parse((string)Call("PosConfService:GetWaitUploadCount",
                new JArray(new JObject { ["name"] = "daysum", ["end"] = end })));
            Assert.True((bool)counted["ok"]);
            Assert.True((int)counted["a_total"] >= 1);
        }

        [Fact]
        public void OperationLogsAreQueriedByPos()
        {
            ShEnv.Run("INSERT INTO t_rm_cashier (cashier_id, cashier_name) SELECT '2001', N'赵六' WHERE NOT EXISTS (SELECT 1 FROM t_rm_cashier WHERE cashier_id = '2001');" +
                      "INSERT INTO t_rm_log (cash_no, cashier_id, cashier_name, oper_date, record_type, record_descrip) VALUES ('07', '2001', N'赵六', '2026-11-05 09:00', '1', N'开钱箱');" +
                      "INSERT INTO t_rm_operator_log (oper_date, cashier_no, oper_type, item_no, other1) VALUES ('2026-11-05 09:10', '2001', 'del', '6901', '07');" +
                      "INSERT INTO t_rm_operator_log (oper_date, cashier_no, oper_type, item_no, other1) VALUES ('2026-11-05 09:20', '2001', 'gra', '2001', '07')");
            Func<string, JObject> query = sort => new JObject
            {
                ["posIds"] = "07", ["begin"] = "2026-11-05", ["end"] = "2026-11-05", ["page"] = 1, ["rows"] = 10, ["sort"] = sort, ["order"] = "asc"
            };

            Assert.Equal("开钱箱", (string)Call("OperationLogService:QueryPosCashLog", query("oper_date"))["rows"].Single()["record_descrip"]);
            Assert.Equal("del", (string)Call("OperationLogService:QueryPosExceptionLog", query("oper_date"))["rows"].Single()["oper_type"]);
            Assert.Equal("gra", (string)Call("OperationLogService:QueryPosGrantLog", query("oper_date"))["rows"].Single()["oper_type"]);
        }

        [Fact]
        public void LicenceServicesAreRefused()
        {
            var online = Call("BranchLincenseService:QueryCheckinList", new JObject { ["param"] = new JObject() });
            Assert.Empty((JArray)online["data"]);

            Assert.False((bool)Call("BranchLincenseService:ForceLogoutSoft", "1001", ShEnv.BranchNo)["success"]);
        }
    }
}
