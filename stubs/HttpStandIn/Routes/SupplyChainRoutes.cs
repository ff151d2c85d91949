// Stand-in for the cloud supply-chain service that 007 PubConsole's PromManager.SendMpMessage calls (base URL: the
// host's appSettings CloudUrl / CloudTestUrl, default the real constants). The shop services it also calls
// (OfflineGetShopInfo, SaveQRCode, /Images/) are in ProLibraryRoutes.
//  - POST /api/SupplyChain/ListSupplyAccounts {ShopId, ParentPhone}: the sub-accounts listed in
//    <dataDir>/supplychain/accounts.json (a JSON array) with that shopId and parentPhone; {isSuccess, data}.
//  - POST /api/SupplyChain/SendMpMessage {Touser, ShopId, Template_id, PagePath, Data}: appends the message to
//    <dataDir>/supplychain/messages.txt (one JSON a line); {errcode:0, errmsg:"ok"}, 40003 without Touser.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class SupplyChainRoutes : IRouteModule
    {
        private static readonly object Sync = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string dir = Path.Combine(server.DataDir, "supplychain");
            lock (Sync)
            {
                if (path.Equals("/api/SupplyChain/ListSupplyAccounts", StringComparison.OrdinalIgnoreCase))
                {
                    JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                    string file = Path.Combine(dir, "accounts.json");
                    JArray all = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                    JArray data = new JArray(all.Where(a => (string)a["shopId"] == (string)req["ShopId"] && (string)a["parentPhone"] == (string)req["ParentPhone"]));
                    StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { isSuccess = true, data }));
                    return true;
                }
                if (path.Equals("/api/SupplyChain/SendMpMessage", StringComparison.OrdinalIgnoreCase))
                {
                    JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                    if (string.IsNullOrEmpty((string)req["Touser"]))
                    {
                        StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { errcode = 40003, errmsg = "invalid openid" }));
                        return true;
                    }
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "messages.txt"), req.ToString(Formatting.None) + Environment.NewLine);
                    StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { errcode = 0, errmsg = "ok" }));
                    return true;
                }
            }
            return false;
        }
    }
}
