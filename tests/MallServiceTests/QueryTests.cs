using System.Collections.Generic;
using System.Linq;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using Xunit;

namespace MallServiceTests
{
    public class QueryTests
    {
        public QueryTests() { MallEnv.Reset(); }

        [Fact]
        public void ActivityList_GivesActivitiesWithPrizes()
        {
            MInvokeResult result = new LActivityService().Invoke(null);

            var list = (List<LotteryActivity>)result.Result;
            Assert.Equal("501", list.Single().activityAgg);
            Assert.Equal("p1,p2", string.Join(",", list[0].prizeItems.Select(p => p.prizeItemAgg)));
        }

        [Fact]
        public void LotteryRecordPage_ShowsAddedChancesWithLocalTime()
        {
            MallEnv.Write("times.json", "[{orderNo:'F1',lotteryActivityId:'501',addTimes:1,createdTime:'1797552000000'},{orderNo:'F2',lotteryActivityId:'501',addTimes:2,createdTime:'1797552000000'},{orderNo:'F3',lotteryActivityId:'501',addTimes:3,createdTime:'1797552000000'}]");

            MInvokeResult result = new LRecordService().Invoke(new LRecordRequest() { pageNumber = 2, pageSize = 2 });

            var page = (LRecordPageResponse)result.Result;
            Assert.Equal(3, page.total);
            Assert.Equal("F1", page.records.Single().orderNo);
            Assert.Equal(UDataTime("1797552000000"), page.records[0].CreatedTimeString);
        }

        [Fact]
        public void WinningRecordPage_FiltersAndPages()
        {
            MallEnv.SeedWinnings(5);
            var service = new LWinningRecordService();

            var page = (WinningRecordPageResponse)service.Invoke(new WinningRecordRequest() { activityAgg = "501", prizeItemAgg = "p1", cashStatus = 2, pageNumber = 2, pageSize = 2 }).Result;
            Assert.Equal(3, page.total);
            Assert.Equal("9005", page.records.Single().id);
            Assert.Equal("未兑奖", page.records[0].CashStatusName);

            page = (WinningRecordPageResponse)service.Invoke(new WinningRecordRequest() { userPhone = "13800000004", cashStatus = 2, pageNumber = 1, pageSize = 20 }).Result;
            Assert.Equal("9004", page.records.Single().id);
        }

        [Theory]
        [InlineData("9001", "9002", true, "操作成功")]
        [InlineData("9001", "9999", false, "部分奖品兑换失败，错误码：2003")]
        [InlineData("9998", "9999", false, "兑换失败，错误码：2002")]
        public void BatchExchange_MessageByAnswerCode(string id1, string id2, bool success, string message)
        {
            MallEnv.SeedWinnings(2);
            var list = new List<LExchangePrize>()
            {
                new LExchangePrize() { id = long.Parse(id1), lotteryActivityId = 501 },
                new LExchangePrize() { id = long.Parse(id2), lotteryActivityId = 501 },
            };

            MInvokeResult result = new BatchExchangePrizeService().Invoke(list);

            Assert.Equal(success, result.Success);
            Assert.StartsWith(message, result.Message);
        }

        static string UDataTime(string ms)
        {
            return new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(long.Parse(ms)).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
