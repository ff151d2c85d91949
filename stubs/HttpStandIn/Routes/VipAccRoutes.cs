// Stand-in for the cloud-member calls 012 SH service's VipAccHandler makes (Vip.AuthenticationService.AuthenticationAES),
// kept under <dataDir>/vipacc/. Each call is POST <base><path> with {"merchantId":n,"data":"<base64 AES-128-CBC PKCS7
// of the request object itself>"} (no paramData envelope as 007's YunVipRoutes expects); key and iv are the merchant's
// (vipacc/merchants.json {"<merchantId>":{"key":"...","iv":"..."}}). Answers carry returnCode (1000 = success) and message.
//   saveConsumeOrder       consumption order with its points: kept as vipacc/orders/<operateOrderNo>.json
//   queryMemberCommonInfo  the member vipacc/members/<paramData>.json as dataInfo (2001 when there is none)
//   queryMemberAccount     the members whose accountCode is the request's, as a dataInfo list
//   addScoredOrder         points order on the member <cardNo>: operateType 2 takes the points off surplusScore,
//                          others add them to surplusScore and accruedScore; kept like a consumption order
//   refundScoredOrder      takes the points off the member's surplusScore for the kept order refundOrderNo
// Points orders answer 2001 for an unknown card or refunded order, 2003 for a repeated operateOrderNo.
// StandInServer asks YunVipRoutes (any POST under /member/) after this module; 007's points orders, on the same paths,
// go on to it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class VipAccRoutes : IRouteModule
    {
        private const string SaveConsumeOrder = "/member/system-service/app/consume/order/saveConsumeOrder";
        private const string QueryMemberCommonInfo = "/member/system-service/app/user/member/queryMemberCommonInfo";
        private const string QueryMemberAccount = "/basic-program/user-service/app/memberinfo/queryMemberAccount";
        private const string ScoredOrder = "/member/scored-service/app/scored/order/";

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            bool scored = path == ScoredOrder + "addScoredOrder" || path == ScoredOrder + "refundScoredOrder";
            if ((path != SaveConsumeOrder && path != QueryMemberCommonInfo && path != QueryMemberAccount && !scored)
                || ctx.Request.HttpMethod != "POST")
                return false;
            string dir = Path.Combine(server.DataDir, "vipacc");
            Directory.CreateDirectory(Path.Combine(dir, "orders"));
            Directory.CreateDirectory(Path.Combine(dir, "members"));
            JObject answer = Answer(dir, path, StandInServer.ReadBody(ctx));
            if (answer == null) return false;
            server.Log(path + " -> " + answer.ToString(Formatting.None));
            StandInServer.Reply(ctx, answer.ToString(Formatting.None));
            return true;
        }

        private static JObject Answer(string dir, string path, string body)
        {
            JObject envelope = JObject.Parse(body);
            string merchantsFile = Path.Combine(dir, "merchants.json");
            JObject merchants = File.Exists(merchantsFile) ? JObject.Parse(File.ReadAllText(merchantsFile)) : new JObject();
            JObject merchant = merchants[(string)envelope["merchantId"] ?? ""] as JObject;
            JObject request;
            try
            {
                request = JObject.Parse(StandInServer.AesDecrypt((string)envelope["data"], (string)merchant["key"], (string)merchant["iv"]));
            }
            catch (Exception)
            {
                request = null;
            }
            // 007's points orders (its merchants, its paramData envelope) are left to YunVipRoutes.
            if (path.StartsWith(ScoredOrder) && (request == null || request["paramData"] is JObject)) return null;
            if (request == null) return new JObject { ["returnCode"] = 1002, ["message"] = "商户验证失败" };
            JObject answer = new JObject { ["returnCode"] = 1000, ["message"] = "" };
            if (path == SaveConsumeOrder)
            {
                File.WriteAllText(Path.Combine(dir, "orders", (string)request["operateOrderNo"] + ".json"), request.ToString());
            }
            else if (path == QueryMemberAccount)
            {
                answer["dataInfo"] = new JArray(Directory.GetFiles(Path.Combine(dir, "members"), "*.json").Select(f => JObject.Parse(File.ReadAllText(f)))
                    .Where(m => (string)m["accountCode"] == (string)request["accountCode"]));
            }
            else if (path == QueryMemberCommonInfo)
            {
                string memberFile = Path.Combine(dir, "members", (string)request["paramData"] + ".json");
                if (!File.Exists(memberFile)) return new JObject { ["returnCode"] = 2001, ["message"] = "会员不存在" };
                answer["dataInfo"] = JObject.Parse(File.ReadAllText(memberFile));
            }
            else
                return Scored(dir, path.EndsWith("refundScoredOrder"), request) ?? answer;
            return answer;
        }

        /// <summary>A points order on the member's surplusScore (and accruedScore when added); null when done, else the refusal.</summary>
        private static JObject Scored(string dir, bool refund, JObject request)
        {
            string memberFile = Path.Combine(dir, "members", (string)request["cardNo"] + ".json");
            string orderFile = Path.Combine(dir, "orders", (string)request["operateOrderNo"] + ".json");
            if (!File.Exists(memberFile)) return new JObject { ["returnCode"] = 2001, ["message"] = "会员卡不存在" };
            if (refund && !File.Exists(Path.Combine(dir, "orders", (string)request["refundOrderNo"] + ".json")))
                return new JObject { ["returnCode"] = 2001, ["message"] = "原订单不存在" };
            if (File.Exists(orderFile)) return new JObject { ["returnCode"] = 2003, ["message"] = "订单号重复" };
            JObject member = JObject.Parse(File.ReadAllText(memberFile));
            decimal points = (decimal)request["scored"];
            if (refund || (int)request["operateType"] == 2) points = -Math.Abs(points);
            member["surplusScore"] = ((decimal?)member["surplusScore"] ?? 0) + points;
            if (points > 0) member["accruedScore"] = ((decimal?)member["accruedScore"] ?? 0) + points;
            File.WriteAllText(memberFile, member.ToString());
            File.WriteAllText(orderFile, request.ToString());
            return null;
        }
    }
}
