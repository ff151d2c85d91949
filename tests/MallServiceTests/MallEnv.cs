using System;
using System.Collections.Generic;
using System.IO;
using HttpStandIn;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using Newtonsoft.Json.Linq;
using Xunit;
using Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MallServiceTests
{
    /// <summary>The HTTP stand-in in-process, one shop S001 on it, MSConfig pointed at it.</summary>
    public static class MallEnv
    {
        public const string Key = "0123456789ABCDEF", IV = "ABCDEF0123456789";
        public static readonly StandInServer Server;
        public static readonly string ShopDir;

        static MallEnv()
        {
            string data = Path.Combine(Path.GetTempPath(), "malltests-" + Guid.NewGuid().ToString("N"));
            Server = StandInServer.Start(Ports.Free(), data);
            ShopDir = Path.Combine(data, "lottery", "S001");
        }

        /// <summary>Fresh shop: key, activity 501 (prizes p1, p2), one carve-up voucher; no times, winnings or awards.</summary>
        public static void Reset()
        {
            if (Directory.Exists(ShopDir)) Directory.Delete(ShopDir, true);
            Directory.CreateDirectory(ShopDir);
            File.WriteAllText(Path.Combine(ShopDir, "key.txt"), Key + "\n" + IV + "\n");
            Write("activities.json", "[{activityName:'支付有礼',activityAgg:'501',prizeItems:[{name:'一等奖',prizeItemAgg:'p1'},{name:'二等奖',prizeItemAgg:'p2'}]}]");
            Write("carveups.json", "[{id:'cv1'}]");
            MSConfig.ShopId = "S001";
            MSConfig.BranchNo = "0001";
            MSConfig.IsTest = true;
            MSConfig.PrivateKey = Key;
            MSConfig.IV = IV;
            MSConfig.Settings["LotteryTestBase"] = Server.BaseUrl.TrimEnd('/');
            MSConfig.Settings["LotteryV2TestUrl"] = Server.BaseUrl + "OperAtion/T?operation=UpdateAwardVipNum";
            MSConfig.Settings.Remove("DBServer");
            CacheProbe.Cache.Clear();
        }

        public static void Write(string name, string json)
        {
            File.WriteAllText(Path.Combine(ShopDir, name), JArray.Parse(json).ToString());
        }

        public static JArray Read(string name)
        {
            string file = Path.Combine(ShopDir, name);
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        /// <summary>Winning records w1..wN of activity 501: odd ones prize p1 and phone 1380000000x, all unredeemed.</summary>
        public static void SeedWinnings(int count)
        {
            var list = new JArray();
            for (int i = 1; i <= count; i++)
                list.Add(new JObject { ["id"] = (9000 + i).ToString(), ["lotteryActivityId"] = "501", ["prizeItemAgg"] = i % 2 == 1 ? "p1" : "p2",
                    ["userPhone"] = "1380000" + i.ToString("0000"), ["prizeItemName"] = "奖" + i, ["createdTime"] = "1797552000000", ["cashStatus"] = 2 });
            File.WriteAllText(Path.Combine(ShopDir, "winning.json"), list.ToString());
        }
    }

    /// <summary>Reads the retry cache that LotteryServiceV3 keeps between runs.</summary>
    public class CacheProbe : LotteryServiceV3
    {
        public static List<LotteryTime> Cache { get { return _cacheList; } }
    }
}
