// Stand-in for the vendor's QR sign-in service that the QrLogin client stand-in (stubs/QrLoginClient) talks to:
//  - POST /qrlogin/qr {dogId, branchNo, posId, product, isAppLogin}: issues a login ticket for the branch and
//    answers {success, content (what the QR holds: the scan address), reqRate, extReq}.
//  - GET|POST /qrlogin/scan?ticket=..&openId=..: the member's phone scanning the code.
//  - POST /qrlogin/loop {branchNo, operId, operName}: {success:true, msg:"{\"openId\":..}"} once the branch's
//    ticket was scanned (then used up), an empty body before.
// Tickets and scans live in <dataDir>/qrlogin/<branchNo>.ticket and <branchNo>.scan.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class QrLoginRoutes : IRouteModule
    {
        private static readonly object Sync = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath.ToLowerInvariant();
            if (!path.StartsWith("/qrlogin/")) return false;
            string dir = Path.Combine(server.DataDir, "qrlogin");
            Directory.CreateDirectory(dir);
            lock (Sync)
            {
                switch (path)
                {
                    case "/qrlogin/qr":
                        {
                            JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                            string branchNo = Path.GetFileName((string)req["branchNo"] ?? "");
                            if (string.IsNullOrEmpty((string)req["dogId"]) || branchNo.Length == 0)
                            {
                                StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { success = false, msg = "dogId and branchNo are required" }));
                                return true;
                            }
                            string ticket = Guid.NewGuid().ToString("N");
                            File.WriteAllText(Path.Combine(dir, branchNo + ".ticket"), ticket);
                            File.Delete(Path.Combine(dir, branchNo + ".scan"));
                            StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { success = true, content = server.BaseUrl + "qrlogin/scan?ticket=" + ticket, reqRate = 3, extReq = false }));
                            return true;
                        }
                    case "/qrlogin/scan":
                        {
                            string ticket = ctx.Request.QueryString["ticket"] ?? "";
                            string openId = ctx.Request.QueryString["openId"] ?? "";
                            foreach (string file in Directory.GetFiles(dir, "*.ticket"))
                            {
                                if (ticket.Length > 0 && File.ReadAllText(file) == ticket && openId.Length > 0)
                                {
                                    File.WriteAllText(Path.ChangeExtension(file, ".scan"), openId);
                                    StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { success = true }));
                                    return true;
                                }
                            }
                            StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { success = false, msg = "unknown ticket" }));
                            return true;
                        }
                    case "/qrlogin/loop":
                        {
                            JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                            string scan = Path.Combine(dir, Path.GetFileName((string)req["branchNo"] ?? "") + ".scan");
                            if (!File.Exists(scan))
                            {
                                StandInServer.Reply(ctx, "");
                                return true;
                            }
                            string openId = File.ReadAllText(scan);
                            File.Delete(scan);
                            File.Delete(Path.ChangeExtension(scan, ".ticket"));
                            StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { success = true, msg = JsonConvert.SerializeObject(new { openId }) }));
                            return true;
                        }
                }
            }
            return false;
        }
    }
}
