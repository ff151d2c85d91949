// Stand-in for the AI promotion service that 007 PubConsole tells when a plan is stopped (GCommonDal.sendStopAIToOL):
// POST <AiPromoteUrl>/AI/ClrPromote with the request JSON AES-128-CBC encrypted and base64 encoded under the key and IV
// the caller names (placeholders in this repo). The stopped plan numbers are added to <dataDir>/aipromote/stopped.txt and
// the encrypted answer is {"res_code":0,...}; a request without a plan or item is answered res_code 1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class AiPromoteRoutes : IRouteModule
    {
        private const string Key = "YOUR-AES-KEY-16B", IV = "YOUR-AES-IV--16B";

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            if (ctx.Request.Url.AbsolutePath != "/AI/ClrPromote" || ctx.Request.HttpMethod != "POST")
                return false;
            JObject req = JObject.Parse(StandInServer.AesDecrypt(StandInServer.ReadBody(ctx), Key, IV));
            string[] plans = (req["clr_t_promote_sheet"] ?? new JArray()).Concat(req["clr_t_promote_item_detail"] ?? new JArray())
                .Select(p => (string)p["Plan_no"]).Where(p => !string.IsNullOrEmpty(p)).ToArray();
            if (plans.Length > 0)
            {
                Directory.CreateDirectory(Path.Combine(server.DataDir, "aipromote"));
                lock (this) File.AppendAllLines(Path.Combine(server.DataDir, "aipromote", "stopped.txt"), plans);
            }
            JObject ans = new JObject { ["res_code"] = plans.Length > 0 ? 0 : 1, ["msg"] = plans.Length > 0 ? "stopped " + string.Join(",", plans) : "no plan" };
            StandInServer.Reply(ctx, "\"" + StandInServer.AesEncrypt(ans.ToString(), Key, IV) + "\"");
            return true;
        }
    }
}
