using System;
using System.IO;
using JALVINO.SH.Service.Jobs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SHServiceTests
{
    /// <summary>The VIP points job on a sale taken while offline, against the cloud-member stand-in.</summary>
    public class VipAccTests
    {
        public VipAccTests()
        {
            ShEnv.Init();
        }

        /// <summary>Points the service at the cloud-member stand-in (merchant 1001) and puts a member there; returns the
        /// stand-in's folder.</summary>
        static string CloudMember(string cardNo, string accountCode, string name)
        {
            JobsTests.Setting("vipurl", ShEnv.Web.BaseUrl.TrimEnd('/'));
            JobsTests.Setting("vip_merchant_id", "1001");
            JobsTests.Setting("vip_merchant_key", "0123456789abcdef");
            JobsTests.Setting("vip_secret_offset", "fedcba9876543210");
            string dir = Path.Combine(ShEnv.Web.DataDir, "vipacc");
            Directory.CreateDirectory(Path.Combine(dir, "members"));
            File.WriteAllText(Path.Combine(dir, "merchants.json"), "{\"1001\":{\"key\":\"0123456789abcdef\",\"iv\":\"fedcba9876543210\"}}");
            File.WriteAllText(Path.Combine(dir, "members", cardNo + ".json"),
                "{\"cardNo\":\"" + cardNo + "\",\"accountCode\":\"" + accountCode + "\",\"memberName\":\"" + name + "\",\"levelNo\":\"1\",\"status\":1,\"scoredAbility\":1,\"financeAbility\":1}");
            return dir;
        }

        [Fact]
        public void VipAccJobPostsTheSaleWithItsPointsAndClearsTheFlag()
        {
            string dir = CloudMember("V7001", "A7001", "A");
            // Points by amount: class 01 earns one point per 10.
            JobsTests.Setting("pos_record_vip", "1");
            JobsTests.Setting("pos_consume_type", "1");
            JobsTests.Setting("gl_itm_cls_nolen", "2");
            ShEnv.Run("INSERT INTO t_rm_vip_set (vip_item_cls, vip_amt) VALUES ('01', 10);" +
                      "INSERT INTO t_bd_item_info (item_no, item_clsno) VALUES ('VA-ITEM-1', '0101');" +
                      "INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, oper_date) VALUES ('VA0001', 1, '0001', 'VA-ITEM-1', 25, 25, 2, 50, 'A', GETDATE());" +
                      "INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, sale_amount, pay_way, pay_amount, sell_way) VALUES ('VA0001', 1, '0001', 50, 'RMB', 50, 'A');" +
                      "INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date, points_flag) VALUES ('P-VA0001', 'VA0001', '0001', 'V7001', GETDATE(), '1');" +
                      "INSERT INTO t_rm_pospay (pos_no, flow_id, flow_no, pay_way, pay_amount, sale_amount) VALUES ('P-VA0001', 1, 'VA0001', 'RMB', 50, 50);" +
                      // A sale whose points are still to post (flag 3), by the member's account code, and a return of VA0001.
                      "INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, oper_date) VALUES ('VA0002', 1, '0001', 'VA-ITEM-1', 30, 30, 1, 30, 'A', GETDATE());" +
                      "INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, sale_amount, pay_way, pay_amount, sell_way) VALUES ('VA0002', 1, '0001', 30, 'RMB', 30, 'A');" +
                      "INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date, points_flag) VALUES ('P-VA0002', 'VA0002', '0001', 'A7001', GETDATE(), '3');" +
                      "INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_price, source_price, sale_qnty, sale_money, sell_way, oper_date) VALUES ('VA0003', 1, '0001', 'VA-ITEM-1', 20, 20, 1, 20, 'B', GETDATE());" +
                      "INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, sale_amount, pay_way, pay_amount, sell_way) VALUES ('VA0003', 1, '0001', 20, 'RMB', 20, 'B');" +
                      "INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, voucher_no, oper_date, points_flag) VALUES ('P-VA0003', 'VA0003', '0001', 'V7001', 'VA0001', GETDATE(), '1')");

            new VipAccJob().Execute(null);

            var order = JObject.Parse(File.ReadAllText(Path.Combine(dir, "orders", "VA0001.json")));
            Assert.Equal("V7001", (string)order["cardNo"]);
            Assert.Equal(5m, (decimal)order["scored"]);
            Assert.Equal(5000m, (decimal)order["amount"]);
            Assert.Equal(0, Convert.ToInt32(ShEnv.Scalar("SELECT COUNT(1) FROM t_rm_posflow WHERE pos_no LIKE 'P-VA%' AND points_flag <> '0'")));
            // VA0002's 3 points added, VA0003's 2 refunded against VA0001.
            Assert.Equal(1m, (decimal)JObject.Parse(File.ReadAllText(Path.Combine(dir, "members", "V7001.json")))["surplusScore"]);
        }

        [Fact]
        public void VipAccJobFailsASaleWhoseMemberDataCannotBeCopied()
        {
            string dir = CloudMember("V7201", "A7201", "C");
            // A quantity that is not whole stops the copy of the member record half way.
            File.WriteAllText(Path.Combine(dir, "members", "V7201.json"), File.ReadAllText(Path.Combine(dir, "members", "V7201.json")).Replace("}", ",\"limitQuantity\":1.5}"));
            JobsTests.Setting("pos_record_vip", "1");
            ShEnv.Run("INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date, points_flag) VALUES ('P-VX0201', 'VA0201', '0001', 'V7201', GETDATE(), '1')");

            new VipAccJob().Execute(null);

            Assert.False(File.Exists(Path.Combine(dir, "orders", "VA0201.json")));
            Assert.Equal("2", ShEnv.Scalar("SELECT points_flag FROM t_rm_posflow WHERE pos_no = 'P-VX0201'").ToString().Trim());
        }

        [Fact]
        public void VipAccJobPostsASaleThatHasNoPaymentRow()
        {
            string dir = CloudMember("V7101", "A7101", "B");
            JobsTests.Setting("pos_record_vip", "1");
            JobsTests.Setting("pos_consume_type", "1");
            JobsTests.Setting("gl_itm_cls_nolen", "2");
            ShEnv.Run("INSERT INTO t_rm_posflow (pos_no, flow_no, branch_no, vip_no, oper_date, points_flag) VALUES ('P-VA0101', 'VA0101', '0001', 'V7101', GETDATE(), '1')");

            new VipAccJob().Execute(null);

            Assert.True(File.Exists(Path.Combine(dir, "orders", "VA0101.json")));
            Assert.Equal("0", ShEnv.Scalar("SELECT points_flag FROM t_rm_posflow WHERE pos_no = 'P-VA0101'").ToString().Trim());
        }
    }
}
