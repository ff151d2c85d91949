// Stand-in for the lottery mall services that 010 JALVINO.Mall.Service calls:
//  - /vstore/lottery-service/offline/...: JSON {shopId, timestamp, data}, data = Base64 AES-128-CBC of the JSON
//    body with the shop's key/offset, kept in <dataDir>/lottery/<shopId>/key.txt (line 1 key, line 2 offset);
//    a body that does not decrypt with it is answered 1001 (key stale).
//  - /OperAtion/C?operation=GetCarveupList|SendCarveup: carve-up vouchers, answered as a quoted JSON text.
//  - /OperAtion/T?operation=UpdateAwardVipNum: receipt-mode lottery, hex DES body with the code's placeholder key.
// What a shop has lives in <dataDir>/lottery/<shopId>/: activities.json, winning.json and carveups.json (set by
// the tester), times.json, carveup_sent.json and awards.json (written here).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class LotteryRoutes : IRouteModule
    {
        private const string V3Prefix = "/vstore/lottery-service/offline/";
        private const string DesKey = "YOUR_DES_KEY";
        private static readonly object Sync = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            lock (Sync)
            {
                if (path.StartsWith(V3Prefix, StringComparison.Ordinal))
                    HandleV3(ctx, server, path.Substring(V3Prefix.Length));
                else if (path == "/OperAtion/C")
                    HandleCarveup(ctx, server);
                else if (path == "/OperAtion/T" && ctx.Request.QueryString["operation"] == "UpdateAwardVipNum")
                    HandleAward(ctx, server);
                else
                    return false;
            }
            return true;
        }

        private static void HandleV3(HttpListenerContext ctx, StandInServer server, string route)
        {
            JObject request = JObject.Parse(StandInServer.ReadBody(ctx));
            string shopId = (string)request["shopId"] ?? "";
            string dir = ShopDir(server, shopId);
            JToken body;
            try
            {
                string[] key = File.ReadAllLines(Path.Combine(dir, "key.txt"));
                body = JToken.Parse(StandInServer.AesDecrypt((string)request["data"], key[0].Trim(), key[1].Trim()));
            }
            catch (Exception ex)
            {
                server.Log("lottery: shop " + shopId + " body not readable with its key: " + ex.Message);
                Answer(ctx, new JObject { ["code"] = 1001, ["message"] = "密钥已失效" });
                return;
            }
            switch (route)
            {
                case "lottery/payreward/addLotteryTime": AddLotteryTime(ctx, dir, (JArray)body); break;
                case "lottery/record/getActivityList":
                    Answer(ctx, new JObject { ["code"] = 1000, ["message"] = "", ["data"] = Load(dir, "activities.json") });
                    break;
                case "lottery/record/page": Page(ctx, Load(dir, "times.json").Reverse(), body); break;
                case "winning/record/page":
                    var records = Load(dir, "winning.json").Where(r =>
                        (string.IsNullOrEmpty((string)body["activityAgg"]) || (string)r["lotteryActivityId"] == (string)body["activityAgg"])
                        && (string.IsNullOrEmpty((string)body["prizeItemAgg"]) || (string)r["prizeItemAgg"] == (string)body["prizeItemAgg"])
                        && (((int?)body["cashStatus"] ?? 0) == 0 || ((int?)r["cashStatus"] ?? 2) == (int)body["cashStatus"])
                        && (string.IsNullOrEmpty((string)body["userPhone"]) || ((string)r["userPhone"] ?? "").Contains((string)body["userPhone"])));
                    Page(ctx, records, body);
                    break;
                case "winning/record/batchExchangePrize": Exchange(ctx, dir, (JArray)body); break;
                default: StandInServer.Reply(ctx, "no route " + route, "text/plain", 404); break;
            }
        }

        /// <summary>Adds each order's chances once; an order whose activity the shop does not run fails.</summary>
        private static void AddLotteryTime(HttpListenerContext ctx, string dir, JArray list)
        {
            JArray activities = Load(dir, "activities.json");
            JArray times = Load(dir, "times.json");
            var done = new JArray();
            foreach (JObject t in list)
            {
                string activity = (string)t["lotteryActivityId"];
                if (!activities.Any(a => (string)a["activityAgg"] == activity) || (int)t["addTimes"] <= 0)
                    continue;
                if (!times.Any(x => (string)x["orderNo"] == (string)t["orderNo"] && (string)x["lotteryActivityId"] == activity))
                {
                    var row = (JObject)t.DeepClone();
                    row["createdTime"] = Now();
                    times.Add(row);
                }
                done.Add((string)t["orderNo"]);
            }
            Save(dir, "times.json", times);
            int code = done.Count == list.Count ? 1000 : done.Count == 0 ? 2002 : 2001;
            Answer(ctx, new JObject { ["code"] = code, ["message"] = code == 1000 ? "" : "活动不存在或次数无效", ["data"] = done });
        }

        /// <summary>Marks each prize cashed; one that is unknown or already cashed fails.</summary>
        private static void Exchange(HttpListenerContext ctx, string dir, JArray list)
        {
            JArray records = Load(dir, "winning.json");
            var failed = list.Cast<JObject>().Where(p =>
            {
                var r = records.FirstOrDefault(x => (string)x["id"] == (string)p["id"] && (string)x["lotteryActivityId"] == (string)p["lotteryActivityId"]);
                if (r == null || ((int?)r["cashStatus"] ?? 2) == 1)
                    return true;
                r["cashStatus"] = 1;
                r["cashTime"] = Now();
                return false;
            }).Select(p => (string)p["id"]).ToList();
            Save(dir, "winning.json", records);
            int code = failed.Count == 0 ? 1000 : failed.Count == list.Count ? 2002 : 2003;
            Answer(ctx, new JObject { ["code"] = code, ["message"] = failed.Count == 0 ? "" : "未兑换：" + string.Join(",", failed) });
        }

        private static void Page(HttpListenerContext ctx, System.Collections.Generic.IEnumerable<JToken> rows, JToken body)
        {
            var all = rows.ToList();
            int size = Math.Max(1, (int?)body["pageSize"] ?? 20);
            int number = Math.Max(1, (int?)body["pageNumber"] ?? 1);
            Answer(ctx, new JObject { ["code"] = 1000, ["message"] = "", ["total"] = all.Count, ["records"] = new JArray(all.Skip((number - 1) * size).Take(size)) });
        }

        private static void HandleCarveup(HttpListenerContext ctx, StandInServer server)
        {
            var q = ctx.Request.QueryString;
            StandInServer.ReadBody(ctx);
            string shopId = q["shopid"];
            if (string.IsNullOrEmpty(shopId))
            {
                StandInServer.Reply(ctx, "\"error\"");
                return;
            }
            string dir = ShopDir(server, shopId);
            JArray vouchers = Load(dir, "carveups.json");
            if (q["operation"] == "GetCarveupList")
            {
                StandInServer.Reply(ctx, "\"" + new JObject { ["code"] = 1, ["data"] = vouchers }.ToString(Formatting.None) + "\"");
            }
            else if (q["operation"] == "SendCarveup" && vouchers.Any(v => (string)v["id"] == q["carveup_id"]))
            {
                JArray sent = Load(dir, "carveup_sent.json");
                sent.Add(new JObject { ["carveup_id"] = q["carveup_id"], ["openid"] = q["openid"], ["cardid"] = q["cardid"], ["orderno"] = q["orderno"], ["amount"] = q["amount"] });
                Save(dir, "carveup_sent.json", sent);
                StandInServer.Reply(ctx, "\"" + new JObject { ["code"] = 1 }.ToString(Formatting.None) + "\"");
            }
            else
            {
                StandInServer.Reply(ctx, "\"error\"");
            }
        }

        /// <summary>Body: "shop\n\nopenid\ncfgid\nprize\nnum", DES with the first 8 of MD5-hex(key) as key and IV, hex text.</summary>
        private static void HandleAward(HttpListenerContext ctx, StandInServer server)
        {
            string[] f;
            try
            {
                string hex = StandInServer.ReadBody(ctx).Trim();
                byte[] cipher = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                string md5;
                using (var h = MD5.Create())
                    md5 = string.Concat(h.ComputeHash(Encoding.UTF8.GetBytes(DesKey)).Select(b => b.ToString("X2")));
                using (var des = new DESCryptoServiceProvider())
                {
                    des.Key = des.IV = Encoding.ASCII.GetBytes(md5.Substring(0, 8));
                    f = Encoding.Default.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length)).Split('\n');
                }
            }
            catch (Exception ex)
            {
                server.Log("lottery: award body not readable: " + ex.Message);
                Answer(ctx, new JObject { ["ErrorNo"] = 1, ["ErrorInfo"] = "数据解密失败" });
                return;
            }
            int num;
            if (f.Length != 6 || f[0].Length == 0 || f[2].Length == 0 || !int.TryParse(f[5], out num) || num <= 0)
            {
                Answer(ctx, new JObject { ["ErrorNo"] = 2, ["ErrorInfo"] = "参数错误" });
                return;
            }
            string dir = ShopDir(server, f[0]);
            JArray awards = Load(dir, "awards.json");
            awards.Add(new JObject { ["openid"] = f[2], ["cfgid"] = f[3], ["prize"] = f[4], ["num"] = num, ["createdTime"] = Now() });
            Save(dir, "awards.json", awards);
            int total = awards.Where(a => (string)a["openid"] == f[2] && (string)a["prize"] == f[4]).Sum(a => (int)a["num"]);
            Answer(ctx, new JObject { ["ErrorNo"] = 0, ["ErrorInfo"] = "", ["Data"] = total.ToString() });
        }

        private static string ShopDir(StandInServer server, string shopId)
        {
            string dir = Path.Combine(server.DataDir, "lottery", Path.GetFileName(shopId));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static JArray Load(string dir, string name)
        {
            string file = Path.Combine(dir, name);
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        private static void Save(string dir, string name, JArray list)
        {
            File.WriteAllText(Path.Combine(dir, name), list.ToString());
        }

        private static string Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        }

        private static void Answer(HttpListenerContext ctx, JObject reply)
        {
            StandInServer.Reply(ctx, reply.ToString(Formatting.None));
        }
    }
}
