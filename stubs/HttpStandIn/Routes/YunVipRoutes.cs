// Stand-in for the cloud-member service 007 PubConsole's YunVip calls (YunVip.AuthenticationAES), kept under
// <dataDir>/yunvip/. Every call is POST <base>/<service>/<action> with {"merchantId":n,"data":"<base64 AES-128-CBC
// PKCS7 of the request envelope>"}; key and iv are the merchant's (yunvip/merchants.json
// {"<merchantId>":{"key":"...","iv":"..."}}) and the request itself is the envelope's paramData. Answers carry
// returnCode (1000 = success) and message; data answers carry dataInfo.
//   queryMchMember, queryFinanceAccount, queryScoredAccountByCardNo   the card's "card", "finance" or "scored" part of
//                 yunvip/cards/<cardNo>.json (no dataInfo when there is no such card)
//   queryBaseByNo the level yunvip/levels.json {"<levelNo>":{...}}; 2001 when unknown
//   addScoredOrder  points order: operateType 1 adds scored to surplusScore/accruedScore, 2 takes it off
//                 (surplusScore, haveUsedScore; 2002 when short); 2001 unknown card, 2003 repeated operateOrderNo
//   addFinanceOrder stored-value order: operateType 1 adds amount to balance and rechargeAmount/rebateAmount/
//                 pettyAmount to their balances, 2 takes amount off balance (2002 when short); the answer's
//                 dataInfo and top level carry orderId, mainOrderNo, operateOrderNo and signature = MD5 (upper hex)
//                 of orderId + mainOrderNo + operateOrderNo + merchant key (its "signKey" instead when one is given)
// Orders are kept as yunvip/orders/<operateOrderNo>.json. Other actions answer 1004 (not offered here).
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
    public class YunVipRoutes : IRouteModule
    {
        private static readonly object _lock = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string[] parts = ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || (parts[0] != "member" && parts[0] != "basic-program") || ctx.Request.HttpMethod != "POST")
                return false;
            string dir = Path.Combine(server.DataDir, "yunvip");
            Directory.CreateDirectory(Path.Combine(dir, "cards"));
            Directory.CreateDirectory(Path.Combine(dir, "orders"));
            JObject answer;
            lock (_lock)
            {
                answer = Answer(dir, parts[parts.Length - 1], StandInServer.ReadBody(ctx));
            }
            server.Log(ctx.Request.Url.AbsolutePath + " -> " + answer.ToString(Formatting.None));
            StandInServer.Reply(ctx, answer.ToString(Formatting.None));
            return true;
        }

        private static JObject Answer(string dir, string action, string body)
        {
            JObject envelope = JObject.Parse(body);
            JObject merchant = Load(Path.Combine(dir, "merchants.json"))[(string)envelope["merchantId"] ?? ""] as JObject;
            JObject request;
            try
            {
                request = (JObject)JObject.Parse(StandInServer.AesDecrypt((string)envelope["data"], (string)merchant["key"], (string)merchant["iv"]))["paramData"];
            }
            catch (Exception)
            {
                return Fail(1002, "商户验证失败");
            }
            string cardFile = Path.Combine(dir, "cards", (string)request["cardNo"] + ".json");
            JObject card = File.Exists(cardFile) ? JObject.Parse(File.ReadAllText(cardFile)) : null;
            switch (action)
            {
                case "queryMchMember": return Ok(card == null ? null : card["card"]);
                case "queryFinanceAccount": return Ok(card == null ? null : card["finance"]);
                case "queryScoredAccountByCardNo": return Ok(card == null ? null : card["scored"]);
                case "queryBaseByNo":
                    JToken level = Load(Path.Combine(dir, "levels.json"))[(string)request["levelNo"] ?? ""];
                    return level == null ? Fail(2001, "会员等级不存在") : Ok(level);
                case "addScoredOrder":
                case "addFinanceOrder":
                    if (card == null) return Fail(2001, "会员卡不存在");
                    string orderNo = (string)request["operateOrderNo"];
                    string orderFile = Path.Combine(dir, "orders", orderNo + ".json");
                    if (string.IsNullOrEmpty(orderNo) || File.Exists(orderFile)) return Fail(2003, "订单号重复");
                    bool refill = (int)request["operateType"] == 1;
                    JObject answer = action == "addScoredOrder" ? Scored(card, request, refill) : Finance(card, request, refill, (string)merchant["signKey"] ?? (string)merchant["key"]);
                    if ((int)answer["returnCode"] != 1000) return answer;
                    File.WriteAllText(cardFile, card.ToString());
                    File.WriteAllText(orderFile, request.ToString());
                    return answer;
                default:
                    return Fail(1004, "接口未提供: " + action);
            }
        }

        private static JObject Scored(JObject card, JObject request, bool refill)
        {
            JObject acc = (JObject)card["scored"];
            decimal scored = (decimal)request["scored"];
            if (!refill && (decimal)acc["surplusScore"] < scored) return Fail(2002, "积分不足");
            acc["surplusScore"] = (decimal)acc["surplusScore"] + (refill ? scored : -scored);
            if (refill) acc["accruedScore"] = (decimal)acc["accruedScore"] + scored;
            else acc["haveUsedScore"] = (decimal)acc["haveUsedScore"] + scored;
            return Ok(new JObject { ["orderId"] = Guid.NewGuid().ToString("N"), ["surplusScore"] = acc["surplusScore"] });
        }

        private static JObject Finance(JObject card, JObject request, bool refill, string key)
        {
            JObject acc = (JObject)card["finance"];
            long amount = (long)request["amount"];
            if (!refill && (long)acc["balance"] < amount) return Fail(2002, "余额不足");
            acc["balance"] = (long)acc["balance"] + (refill ? amount : -amount);
            if (refill)
            {
                foreach (string part in new[] { "recharge", "rebate", "petty" })
                {
                    long value = (long?)request[part + "Amount"] ?? 0;
                    acc[part + "Amount"] = ((long?)acc[part + "Amount"] ?? 0) + value;
                    acc[part + "Balance"] = ((long?)acc[part + "Balance"] ?? 0) + value;
                }
            }
            else
            {
                acc["consumeAmount"] = ((long?)acc["consumeAmount"] ?? 0) + amount;
                acc["consumeQuantity"] = ((int?)acc["consumeQuantity"] ?? 0) + 1;
            }
            string orderId = Guid.NewGuid().ToString("N");
            string orderNo = (string)request["operateOrderNo"];
            string mainOrderNo = (string)request["mainOrderNo"] ?? orderNo;
            string signature;
            using (MD5 md5 = MD5.Create())
                signature = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(orderId + mainOrderNo + orderNo + key)).Select(b => b.ToString("X2")));
            JObject info = new JObject { ["orderId"] = orderId, ["mainOrderNo"] = mainOrderNo, ["operateOrderNo"] = orderNo, ["signature"] = signature };
            JObject answer = Ok(info);
            foreach (JProperty p in info.Properties()) answer[p.Name] = p.Value;
            return answer;
        }

        private static JObject Ok(JToken data)
        {
            JObject answer = new JObject { ["returnCode"] = 1000, ["message"] = "" };
            if (data != null && data.Type != JTokenType.Null) answer["dataInfo"] = data;
            return answer;
        }

        private static JObject Fail(int code, string message)
        {
            return new JObject { ["returnCode"] = code, ["message"] = message };
        }

        private static JObject Load(string file)
        {
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }
    }
}
