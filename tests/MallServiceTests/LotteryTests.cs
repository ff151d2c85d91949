using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Service;
using Xunit;

namespace MallServiceTests
{
    public class LotteryTests
    {
        public LotteryTests() { MallEnv.Reset(); }

        /// <summary>Tiers of activity 501: 50 yuan 1 time, 100 yuan 2 or 3 times, 200 yuan 5 times.</summary>
        internal static PayReward Rule(int type, string value)
        {
            return new PayReward()
            {
                condition_type = type,
                value = value,
                PrizeItems = new List<PrizeItem>()
                {
                    new PrizeItem() { lottery_activity_id = 501, order_amount = 5000, git_value = 1 },
                    new PrizeItem() { lottery_activity_id = 501, order_amount = 10000, git_value = 3 },
                    new PrizeItem() { lottery_activity_id = 501, order_amount = 10000, git_value = 2 },
                    new PrizeItem() { lottery_activity_id = 501, order_amount = 20000, git_value = 5 },
                }
            };
        }

        /// <summary>228.50 paid: item 6901 (class 0101, brand B01) 100.00 and item 6902 (0202, B02) 128.50.</summary>
        internal static MOrder Order(string flowNo)
        {
            return new MOrder()
            {
                FlowNo = flowNo, CardId = "C1", OpenId = "o1", PayAmt = 228.5m,
                Items = new List<MItem>()
                {
                    new MItem() { FlowNo = flowNo, ItemNo = "6901", ClsNo = "0101", BrandNo = "B01", Amount = 100m },
                    new MItem() { FlowNo = flowNo, ItemNo = "6902", ClsNo = "0202", BrandNo = "B02", Amount = 128.5m },
                }
            };
        }

        [Theory]
        [InlineData(1, null, 5)]              // whole order 228.50 reaches the 200 tier
        [InlineData(2, "[{\"no\":\"6901\"}]", 3)] // only the listed item counts: 100.00, best of the two 100 tiers
        [InlineData(3, "[{\"no\":\"01\"}]", 3)]   // class-number prefix
        [InlineData(4, "[{\"no\":\"B01\"}]", 3)]  // brand-number prefix
        public void Sale_AddsChancesOfBestTierForEachMatchKind(int type, string value, int times)
        {
            var service = new LotteryServiceV3();
            service.InvokePrepared += o => Rule(type, value);

            MInvokeResult result = service.Invoke(Order("F1"));

            Assert.True(result.Success);
            var added = MallEnv.Read("times.json").Single();
            Assert.Equal("F1", (string)added["orderNo"]);
            Assert.Equal("501", (string)added["lotteryActivityId"]);
            Assert.Equal(times, (int)added["addTimes"]);
            Assert.Equal("F1", (string)MallEnv.Read("carveup_sent.json").Single()["orderno"]);
            Assert.Empty(CacheProbe.Cache);
        }

        [Fact]
        public void Sale_KeepsForRetryWhatDidNotGoUp()
        {
            List<RewardLose> kept = null;
            var service = new LotteryServiceV3();
            service.InvokePrepared += o => Rule(1, null);
            service.InvokeCompleted += o => { kept = (List<RewardLose>)o; return true; };

            MallEnv.Write("activities.json", "[]");           // 2002: none went up, kept in cache and as a RewardLose row
            Assert.False(service.Invoke(Order("F1")).Success);
            Assert.Equal("F1", kept.Single().flow_no);
            Assert.Equal("F1", CacheProbe.Cache.Single().orderNo);

            MallEnv.Reset();                                   // server unreachable: kept in cache and as a RewardLose row
            MSConfig.Settings["LotteryTestBase"] = "http://127.0.0.1:1";
            Assert.False(service.Invoke(Order("F2")).Success);
            Assert.Equal("F2", CacheProbe.Cache.Single().orderNo);
            RewardLose row = kept.Single();
            Assert.Equal(new object[] { "F2", "0001", 501L, 5, 228.5m, null },
                new object[] { row.flow_no, row.branch_no, row.lottery_activity_id, row.git_value, row.order_amount, row.upload_flag });
        }

        [Fact]
        public void Sale_RuleNotReadable_ReturnsItsErrorInsteadOfThrowing()
        {
            var service = new LotteryServiceV3();
            service.InvokePrepared += o => Rule(2, "{\"no\":\"6901\"}"); // one condition, not a list: Json.NET's message quotes {"name":"value"}

            MInvokeResult result = service.Invoke(Order("F1"));

            Assert.False(result.Success);
            Assert.StartsWith("Cannot deserialize the current JSON object (e.g. {", result.Message);
        }

        static RewardLose Lose(string flowNo, long activity)
        {
            return new RewardLose() { flow_no = flowNo, card_id = "C1", openid = "o1", lottery_activity_id = activity, git_value = 2 };
        }

        [Theory]
        [InlineData(501, 501, 1000, "1", "F1,F2")] // all added
        [InlineData(501, 999, 2001, "1", "F1")]    // part done: only the added row is flagged sent
        [InlineData(999, 999, 2002, "2", "F1,F2")] // all failed
        public void Upload_FlagsRowsByAnswerCode(long a1, long a2, int code, string flag, string flagged)
        {
            List<RewardLose> done = null;
            var service = new LotteryServiceV3();
            service.InvokeCompleted += o => { done = (List<RewardLose>)o; return true; };

            MInvokeResult result = service.Upload(new List<RewardLose>() { Lose("F1", a1), Lose("F2", a2) });

            Assert.Equal(code, result.Code);
            Assert.Equal(flag, result.Result);
            Assert.Equal(flagged, string.Join(",", done.Select(r => r.flow_no)));
            Assert.All(done, r => Assert.Equal(flag, r.upload_flag));
        }

        [Fact]
        public void Answer1001_ReloadsKeyAndRetriesOnce_OnlyWhenKeyChanged()
        {
            var service = new LotteryServiceV3();
            service.InvokeCompleted += o => true;
            string serverKey = MallEnv.Key;
            service.ParamLoad += o => new List<MParam>() { new MParam() { Name = "wxsf_privateSecretKey", Value = serverKey }, new MParam() { Name = "wxsf_privateSecretOffset", Value = MallEnv.IV } };

            MSConfig.PrivateKey = "FEDCBA9876543210";
            MInvokeResult result = service.Upload(new List<RewardLose>() { Lose("F1", 501) });
            Assert.Equal(1000, result.Code);
            Assert.Equal(MallEnv.Key, MSConfig.PrivateKey);

            serverKey = MSConfig.PrivateKey = "FEDCBA9876543210"; // reload gives the same stale key: no retry
            result = service.Upload(new List<RewardLose>() { Lose("F2", 501) });
            Assert.Equal(1001, result.Code);
            Assert.Equal("", result.Result);
        }

        [Fact]
        public void RetryTimer_ResendsRowsAndRebuildsOrdersWithoutActivity()
        {
            var rows = new List<RewardLose>() { Lose("FA", 501), Lose("FB", 0), Lose("FC", 0) };
            var timer = new LotteryUploadTimer();
            timer.InvokePrepared += o => Rule(2, "[{\"no\":\"6901\"}]");
            timer.RewardLoseDataLoad += o => rows;
            timer.SaleItemsLoad += nos => new List<MItem>()
            {
                new MItem() { FlowNo = "FB", ItemNo = "6901", ClsNo = "01", BrandNo = "B01", Amount = 120m },
                new MItem() { FlowNo = "FC", ItemNo = "7000", ClsNo = "02", BrandNo = "B02", Amount = 500m },
            };
            List<RewardLose> done = null;
            var ran = new ManualResetEvent(false);
            timer.InvokeCompleted += o => { done = (List<RewardLose>)o; ran.Set(); return true; };

            timer.Start();
            Assert.True(ran.WaitOne(30000));

            // FC matches no rule: "3"; FA (resent as it was) and FB (rebuilt: 120.00 of item 6901, 3 times) went up: "1"
            Assert.Equal("FC:3:2,FA:1:2,FB:1:3", string.Join(",", done.Select(r => r.flow_no + ":" + r.upload_flag + ":" + r.git_value)));
            Assert.Equal("FA,FB", string.Join(",", MallEnv.Read("times.json").Select(t => (string)t["orderNo"])));
            Assert.Empty(CacheProbe.Cache);
        }

        [Fact]
        public void RetryTimer_FlagsOrdersMatchingNoRuleWhenNothingIsLeftToResend()
        {
            var timer = new LotteryUploadTimer();
            timer.InvokePrepared += o => Rule(2, "[{\"no\":\"6901\"}]");
            timer.RewardLoseDataLoad += o => new List<RewardLose>() { Lose("FC", 0) };
            timer.SaleItemsLoad += nos => new List<MItem>() { new MItem() { FlowNo = "FC", ItemNo = "7000", ClsNo = "02", BrandNo = "B02", Amount = 500m } };
            List<RewardLose> done = null;
            var ran = new ManualResetEvent(false);
            timer.InvokeCompleted += o => { done = (List<RewardLose>)o; ran.Set(); return true; };

            timer.Start();
            Assert.True(ran.WaitOne(30000));
            Assert.Equal("FC:3", string.Join(",", done.Select(r => r.flow_no + ":" + r.upload_flag)));
        }

        [Theory]
        [InlineData("1", "72", 2)] // amount tiers: 228.50 reaches the 100 tier, not the 300 one
        [InlineData("2", "80", 4)] // linked items: 6902 is on the receipt
        public void ReceiptModeLottery_SendsPrizeFromHookConfig(string typeflag, string prize, int num)
        {
            var service = new LotteryServiceV2();
            service.InvokePrepared += o => new LotteryDrawInfo()
            {
                id = 7, typeflag = typeflag, award_id = 80, num = 4,
                Conditions = new List<LotteryDrawCondition>()
                {
                    new LotteryDrawCondition() { Amount = 50, AwardId = 71, Num = 1 },
                    new LotteryDrawCondition() { Amount = 100, AwardId = 72, Num = 2 },
                    new LotteryDrawCondition() { Amount = 300, AwardId = 73, Num = 9 },
                },
                RefItems = new List<LotteryRefItem>() { new LotteryRefItem() { item_no = "6902" } }
            };

            Assert.True(service.Invoke(Order("F1")).Success);
            var award = MallEnv.Read("awards.json").Single();
            Assert.Equal(new[] { "o1", "7", prize, num.ToString() }, new[] { (string)award["openid"], (string)award["cfgid"], (string)award["prize"], (string)award["num"] });
        }
    }
}
