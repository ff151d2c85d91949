using System;
using CSock.Message;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using Xunit;
using Shared;

namespace SHServiceTests
{
    /// <summary>Commands head office pushes over the socket link, each run by the handler it names.</summary>
    public class SocketTests
    {
        public SocketTests()
        {
            ShEnv.Init();
        }

        [Fact]
        public void NotificationNewDataDownloadsTheNamedKind()
        {
            ShEnv.HeadOffice((int)DownloadType.Branch, "[{branch_no:'0004',branch_name:'四店'}]");
            ShEnv.Run("DELETE FROM t_transfer_endpoint");

            ShEnv.Socket.Push(ShEnv.BranchNo, "NotificationNewData/Branch");

            Wait.Until(() => Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_bd_branch_info WHERE branch_no = '0004'")) == 1,
                "the notified download did not arrive");
        }

        [Fact]
        public void RecoDaySumCommandRunsOnlyTheFlaggedProcedures()
        {
            foreach (var name in new[] { "pr_gen_item_like", "pr_gen_vip_buy_his" })
                JobsTests.Procedure(name, "");
            ShEnv.Run("DELETE FROM t_sys_system WHERE sys_var_id IN ('test_pr_gen_item_like', 'test_pr_gen_vip_buy_his', 'use_Pub_RecoIF', 'reco_daysum_flag');" +
                      "INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('use_Pub_RecoIF', '1')");

            ShEnv.Socket.Push(ShEnv.BranchNo, "reco_auto_daysum10");

            Wait.Until(() => "0".Equals(ShEnv.Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'reco_daysum_flag'")),
                "the day-sum did not finish");
            Assert.Equal(1, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_sys_system WHERE sys_var_id = 'test_pr_gen_item_like'")));
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_sys_system WHERE sys_var_id = 'test_pr_gen_vip_buy_his'")));
        }

        [Fact]
        public void VipDeductCommandSendsTheCommissionRows()
        {
            string day = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
            ShEnv.Run($"INSERT INTO t_vip_fathercard_deduct_flow (com_no, flow_id, father_card, card_id, flow_no, branch_no, oper_date, deduct_amt, Fa_status, calculate_date, flow_date) " +
                      $"VALUES (970001, 1, 'F001', 'V001', 'FL-PUSH-1', '0001', '{day}', 2.5, '0', GETDATE(), '{day}')");

            ShEnv.Socket.Push(ShEnv.BranchNo, $"vip_deduct_job_execute/{day}/{day}");

            Wait.Until(() => JobsTests.Uploaded("UploadVipDeductFlow").Contains("FL-PUSH-1"), "the deduct rows were not sent");
        }

        [Fact]
        public void HeartbeatIsSentOnTheLink()
        {
            var until = DateTime.Now.AddSeconds(100);
            MessageDataPacket beat;
            do
            {
                var left = until - DateTime.Now;
                Assert.True(ShEnv.Socket.Received.TryTake(out beat, left > TimeSpan.Zero ? left : TimeSpan.Zero), "no heartbeat arrived");
            } while (beat.MessageType != MessageType.Default);

            Assert.Equal(ShEnv.BranchNo, beat.ClientId);
        }
    }
}
