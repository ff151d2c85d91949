// Stand-in for the cloud-member calls 012 SH service's VipAccHandler makes (Vip.AuthenticationService.AuthenticationAES),
// kept under <dataDir>/vipacc/. Each call is POST <base><path> with {"merchantId":n,"data":"<base64 AES-128-CBC PKCS7
// of the request object itself>"} (no paramData envelope as 007's YunVipRoutes expects); key and iv are the merchant's
// (vipacc/merchants.json {"<merchantId>":{"key":"...","iv":"..."}}). Answers carry returnCode (1000 = success) and message.
//   saveConsumeOrder       consumption order with its points: kept as vipacc/orders/<operateOrderNo>.json
//   queryMemberCommonInfo  the member vipacc/members/<paramData>.json as dataInfo (no dataInfo when there is none)
// StandInServer asks YunVipRoutes (any POST under /member/) after this module.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class VipAccRoutes : IRouteModule
    {
        private const string SaveConsumeOrder = "/member/system-service/app/consume/order/saveConsumeOrder";
        private const string QueryMemberCommonInfo = "/member/system-service/app/user/member/queryMemberCommonInfo";

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if ((path != SaveConsumeOrder && path != QueryMemberCommonInfo) || ctx.Request.HttpMethod != "POST")
                return false;
            string dir = Path.Combine(server.DataDir, "vipacc");
            Directory.CreateDirectory(Path.Combine(dir, "orders"));
            Directory.CreateDirectory(Path.Combine(dir, "members"));
            JObject answer = Answer(dir, path, StandInServer.ReadBody(ctx));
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
                return new JObject { ["returnCode"] = 1002, ["message"] = "商户验证失败" };
            }
            JObject answer = new JObject { ["returnCode"] = 1000, ["message"] = "" };
            if (path == SaveConsumeOrder)
            {
                File.WriteAllText(Path.Combine(dir, "orders", (string)request["operateOrderNo"] + ".json"), request.ToString());
            }
            else
            {
                string memberFile = Path.Combine(dir, "members", (string)request["paramData"] + ".json");
                if (File.Exists(memberFile)) answer["dataInfo"] = JObject.Parse(File.ReadAllText(memberFile));
            }
            return answer;
        }
    }
}
