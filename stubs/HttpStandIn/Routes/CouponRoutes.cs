// Stand-in for the online coupon platform that 007 PubConsole's FrmScanCode calls (base URL: the host's appSettings
// CouponUrl). The coupons are <dataDir>/coupon/coupons.json, a JSON array of coupons as 007 reads them (coupon_code,
// voucherid, discountmoney, fullmoney, starttime, endtime, platform, itemselected, ...) plus "scan" (another number
// that finds it, e.g. a member's code holding several coupons); a use adds "used", "useorderno" and "use_id".
// Every answer is {code, msg, data}, code 0 on success.
//  - POST /coupon/query {code}: the unused coupons whose coupon_code or scan is the code.
//  - POST /coupon/use {data:{useorderno, coupon:[{coupon_code, ...}]}}: marks every coupon used by the order and
//    answers a use id for each, [{id}] in order; refused, nothing marked, when one is unknown or used.
//  - POST /coupon/usevoucher {useorderno, coupon_code}: marks that one coupon used by the order.
//  - POST /coupon/refund {coupon_id}: the coupon used under that id is unused again.
//  - POST /coupon/returnvoucher {useorderno, coupon_code}: the coupon that order used is unused again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class CouponRoutes : IRouteModule
    {
        private static readonly object Sync = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath.ToLowerInvariant();
            string[] actions = { "/coupon/query", "/coupon/use", "/coupon/usevoucher", "/coupon/refund", "/coupon/returnvoucher" };
            if (!actions.Contains(path))
                return false;
            string file = Path.Combine(server.DataDir, "coupon", "coupons.json");
            lock (Sync)
            {
                JArray all = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
                JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                string order = (string)req["useorderno"], error = null;
                JArray data = null;
                if (path == "/coupon/query")
                {
                    string code = (string)req["code"];
                    data = new JArray(all.Where(c => !Used(c) && ((string)c["coupon_code"] == code || (string)c["scan"] == code)));
                }
                else if (path == "/coupon/use" || path == "/coupon/usevoucher")
                {
                    JToken use = path == "/coupon/use" ? req["data"] : null;
                    List<string> codes = use == null ? new List<string> { (string)req["coupon_code"] } : use["coupon"].Select(c => (string)c["coupon_code"]).ToList();
                    List<JToken> found = codes.Select(code => all.FirstOrDefault(c => (string)c["coupon_code"] == code)).ToList();
                    int bad = found.FindIndex(c => c == null || Used(c));
                    if (bad >= 0)
                        error = "券[" + codes[bad] + "]不存在或已使用";
                    else
                    {
                        long id = all.Select(c => (long?)c["use_id"] ?? 0).DefaultIfEmpty(0).Max();
                        data = new JArray();
                        foreach (JToken c in found)
                        {
                            c["used"] = true;
                            c["useorderno"] = use == null ? order : (string)use["useorderno"];
                            c["use_id"] = ++id;
                            data.Add(new JObject { ["id"] = id });
                        }
                    }
                }
                else
                {
                    JToken c = path == "/coupon/refund"
                        ? all.FirstOrDefault(t => Used(t) && (string)t["use_id"] == (string)req["coupon_id"])
                        : all.FirstOrDefault(t => Used(t) && (string)t["coupon_code"] == (string)req["coupon_code"] && (string)t["useorderno"] == order);
                    if (c == null)
                        error = "没有这张券的核销记录";
                    else
                        c["used"] = false;
                }
                if (error == null && path != "/coupon/query")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, all.ToString());
                }
                StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { code = error == null ? 0 : 1, msg = error ?? "", data }));
            }
            return true;
        }

        private static bool Used(JToken c)
        {
            return (bool?)c["used"] == true;
        }
    }
}
