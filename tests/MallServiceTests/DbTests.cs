using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Service;
using StandIns;
using Xunit;

namespace MallServiceTests
{
    /// <summary>The jobs with their Business layer on the SQL Server stand-in, tables from sql/schema.sql.</summary>
    public class DbTests : IClassFixture<DbTests.Server>
    {
        public class Server : IDisposable
        {
            public readonly SqlStandIn Sql = new SqlStandIn();
            public void Dispose() { Sql.Dispose(); }
        }

        private readonly string _conn;

        public DbTests(Server server)
        {
            MallEnv.Reset();
            string db = "pos" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MSConfig.Settings["DBServer"] = "127.0.0.1," + server.Sql.Port;
            MSConfig.Settings["DBName"] = db;
            MSConfig.Settings["DBUser"] = "sa";
            MSConfig.Settings["DBPassword"] = "sa";
            _conn = server.Sql.ConnectionString(db);
            SqlStandIn.RunScript(_conn, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "schema.sql"));
            // rule: item 6901 listed; 50 yuan 1 time, 100 yuan 3 times, for activity 501
            Exec("insert into t_wxsf_pay_reward(reward_id, condition_type, value) values(1, 2, '[{\"no\":\"6901\"}]')");
            Exec("insert into t_wxsf_prize_item(reward_id, lottery_activity_id, order_amount, git_value) values(1, 501, 5000, 1)");
            Exec("insert into t_wxsf_prize_item(reward_id, lottery_activity_id, order_amount, git_value) values(1, 501, 10000, 3)");
        }

        private void Exec(string sql) => SqlStandIn.Exec(_conn, sql);

        /// <summary>flow_no:upload_flag:lottery_activity_id:git_value of every retry row, by flow_no.</summary>
        private string LoseRows()
        {
            var rows = new List<string>();
            using (var c = new SqlConnection(_conn))
            {
                c.Open();
                using (var r = new SqlCommand("select flow_no, upload_flag, lottery_activity_id, git_value, order_amount from t_wxsf_reward_lose order by flow_no", c).ExecuteReader())
                    while (r.Read()) rows.Add(r[0] + ":" + r[1] + ":" + r[2] + ":" + r[3]);
            }
            return string.Join(",", rows);
        }

        [Fact]
        public void Sale_TakesRuleFromDatabase_AndSavesUnsentRowForRetry()
        {
            Assert.True(new LotteryServiceV3().Invoke(LotteryTests.Order("F1")).Success);
            Assert.Equal(3, (int)MallEnv.Read("times.json").Single()["addTimes"]);

            MSConfig.Settings["LotteryTestBase"] = "http://127.0.0.1:1";
            Assert.False(new LotteryServiceV3().Invoke(LotteryTests.Order("F2")).Success);
            Assert.Equal("F2::501:3", LoseRows());
        }

        [Fact]
        public void ManualUpload_SavesTheAnswerFlagOnTheRow()
        {
            Exec("insert into t_wxsf_reward_lose(flow_no, card_id, branch_no, openid, lottery_activity_id, git_value, order_amount, upload_flag) values('F1', 'C1', '0001', 'o1', 501, 2, 120, '2')");
            var rows = new List<RewardLose>()
            {
                new RewardLose() { flow_no = "F1", card_id = "C1", openid = "o1", lottery_activity_id = 501, git_value = 2 },
                new RewardLose() { flow_no = "F2", card_id = "C1", openid = "o1", lottery_activity_id = 999, git_value = 2 },
            };

            Assert.Equal(2001, new LotteryServiceV3().Upload(rows).Code);
            Assert.Equal("F1:1:501:2", LoseRows());
        }
    }
}
