using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service;
using JALVINO.SH.Service.Business.Trans;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;
using Shared;

namespace SHServiceTests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            ShEnv.Init();
        }

        /// <summary>The service boot as the program is started (-Service): under Mono it runs in the foreground, on its own
        /// branch database, and opens the socket link to head office.</summary>
        [Fact]
        public void ServiceBootRunsInTheForegroundAndConnects()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, exe = Path.Combine(bin, "JALVINO.SH.Service.exe");
            string db = ShEnv.Sql.ConnectionString("branch2");
            SqlStandIn.RunScript(db, Path.Combine(bin, "Database", "schema.sql"));
            Configuration config = ConfigurationManager.OpenExeConfiguration(exe);
            config.ConnectionStrings.ConnectionStrings["BranchDb"].ConnectionString = db;
            config.AppSettings.Settings["server_address"].Value = ShEnv.Web.BaseUrl.TrimEnd('/');
            config.AppSettings.Settings["socket_address"].Value = "127.0.0.1:" + ShEnv.Socket.Port;
            config.AppSettings.Settings["branch_no"].Value = "0002";
            config.Save(ConfigurationSaveMode.Modified);
            using (Process service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" -Service") { WorkingDirectory = bin, UseShellExecute = false }))
                try
                {
                    Assert.True(ShEnv.Socket.WaitForClient("0002", TimeSpan.FromSeconds(60)), "the service did not connect");
                    Assert.False(service.HasExited);
                }
                finally
                {
                    service.Kill();
                }
        }

        /// <summary>-Upgrade with an argument it can't read logs so and ends (the engine's scheduler must not hold it).</summary>
        [Fact]
        public void UpgradeBootEndsAfterABadArgument()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, exe = Path.Combine(bin, "JALVINO.SH.Service.exe");
            Configuration config = ConfigurationManager.OpenExeConfiguration(exe);
            config.ConnectionStrings.ConnectionStrings["BranchDb"].ConnectionString = ShEnv.ConnectionString;
            config.Save(ConfigurationSaveMode.Modified);
            using (Process upgrade = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" -Upgrade not-base64") { WorkingDirectory = bin, UseShellExecute = false }))
                try
                {
                    Assert.True(upgrade.WaitForExit(60000), "-Upgrade did not end");
                    Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM sys_DataTransferJournal WHERE Error LIKE '%not-base64%'")));
                }
                finally
                {
                    if (!upgrade.HasExited) upgrade.Kill();
                }
        }

        [Fact]
        public void BranchDownloadMarksOwnAndChildBranches()
        {
            ShEnv.HeadOffice((int)DownloadType.Branch,
                "[{branch_no:'0001',branch_name:'本店'},{branch_no:'0002',branch_name:'二店'},{branch_no:'000101',branch_name:'本店仓'}]");
            ShEnv.Run("DELETE FROM t_transfer_endpoint");

            EVMETOREngine.Instance.Container.Get<DownloadHandler>().Download(DownloadType.Branch);

            Assert.Equal("1", ShEnv.Scalar("SELECT property FROM t_bd_branch_info WHERE branch_no = '0001'"));
            Assert.Equal("0", ShEnv.Scalar("SELECT property FROM t_bd_branch_info WHERE branch_no = '0002'"));
            Assert.Equal("2", ShEnv.Scalar("SELECT property FROM t_bd_branch_info WHERE branch_no = '000101'"));
        }

        [Fact]
        public void PushedDataTransCommandDownloadsThatKind()
        {
            ShEnv.HeadOffice((int)DownloadType.Branch, "[{branch_no:'0003',branch_name:'三店'}]");
            ShEnv.Run("DELETE FROM t_transfer_endpoint");

            ShEnv.Socket.Push(ShEnv.BranchNo, "DataTrans/" + (int)DownloadType.Branch);

            Wait.Until(() => Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_bd_branch_info WHERE branch_no = '0003'")) > 0,
                "the pushed download did not arrive");
        }

        [Fact]
        public void AddinFunctionIsNotRegisteredWithoutTheLicence()
        {
            var answer = ShEnv.Socket.Invoke(ShEnv.BranchNo, "BranchConfigureService:RegistAddinFunction", "[\"vafunc_17\",\"ABCD-1234\"]", TimeSpan.FromSeconds(60));

            Assert.False((bool)((JObject)answer.Data)["success"]);
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_sys_system WHERE sys_var_id = 'vafunc_17'")));
        }
    }
}
