// Stand-in for the online shop services that 006 ProLibrary (and 007's copies of its calls) use:
//  - POST .../ShopInfoService/OfflineGetShopInfo {dogno}: {result:{success, shopid | message}}
//  - POST .../ShopInfoService/OfflineGetBossShopInfo {dogno}: {success, shopid, <the shop's "boss" fields> | message}
//  - POST /api/Wechat/SaveQRCode {shopid, scene}: draws the scene's QR code into Images/, {isSuccess, data:{qrFileName}}
//  - GET /Images/<file>, GET /prolibrary/img/<file>: the images
//  - POST .../VipInfo/GetQRCoderByOffline {shopId}: {result:{code:1000000, <the shop's "microshop" image urls>}}
//  - POST .../MallOpenOAuth/access_token {shopid (base64), sign}: checks sign = MD5("shopid=" + AES-128-CBC(shopid)
//    with the shop's secretKey/secretOffset), issues {code:1000000, data:{access_token}}
//  - GET .../shop/GetAppId, Authorization: Bearer <token>: {code:1000000, data:<the shop's appids>}, 2000001 for
//    a token it did not issue.
// The shops are what the tester puts in <dataDir>/prolibrary/shops.json: [{dogno, shopid, secretKey, secretOffset,
// boss:{...}, microshop:{...}, appids:[{type, appid}]}]; string values starting with "/" are answered as
// addresses on this server. Images come from <dataDir>/prolibrary/img/; issued tokens and drawn codes are kept in
// <dataDir>/prolibrary/tokens/ and <dataDir>/prolibrary/Images/.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace HttpStandIn
{
    public class ProLibraryRoutes : IRouteModule
    {
        private static readonly object Sync = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string dir = Path.Combine(server.DataDir, "prolibrary");
            lock (Sync)
            {
                if (path.EndsWith("/ShopInfoService/OfflineGetShopInfo"))
                {
                    JObject shop = Shop(server, dir, "dogno", (string)JObject.Parse(StandInServer.ReadBody(ctx))["dogno"]);
                    Reply(ctx, new JObject { ["result"] = shop == null
                        ? new JObject { ["success"] = false, ["message"] = "no shop for this dongle" }
                        : new JObject { ["success"] = true, ["shopid"] = shop["shopid"] } });
                    return true;
                }
                if (path.EndsWith("/ShopInfoService/OfflineGetBossShopInfo"))
                {
                    JObject shop = Shop(server, dir, "dogno", (string)JObject.Parse(StandInServer.ReadBody(ctx))["dogno"]);
                    JObject reply = new JObject { ["success"] = shop != null };
                    if (shop == null) reply["message"] = "no shop for this dongle";
                    else
                    {
                        reply["shopid"] = shop["shopid"];
                        reply.Merge(shop["boss"] ?? new JObject());
                    }
                    Reply(ctx, reply);
                    return true;
                }
                if (path.EndsWith("/api/Wechat/SaveQRCode"))
                {
                    JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                    JObject shop = Shop(server, dir, "shopid", (string)req["shopid"]);
                    if (shop == null)
                    {
                        Reply(ctx, new JObject { ["isSuccess"] = false, ["message"] = "unknown shop" });
                        return true;
                    }
                    string name = Path.GetFileName((string)shop["shopid"] + "_" + (string)req["scene"]) + ".jpg";
                    Directory.CreateDirectory(Path.Combine(dir, "Images"));
                    using (var generator = new QRCodeGenerator())
                    using (QRCodeData data = generator.CreateQrCode((string)req["scene"], QRCodeGenerator.ECCLevel.M))
                    using (var code = new QRCode(data))
                    using (Bitmap bitmap = code.GetGraphic(8))
                        bitmap.Save(Path.Combine(dir, "Images", name), ImageFormat.Jpeg);
                    Reply(ctx, new JObject { ["isSuccess"] = true, ["data"] = new JObject { ["qrFileName"] = name } });
                    return true;
                }
                if (path.StartsWith("/Images/") || path.StartsWith("/prolibrary/img/"))
                {
                    string file = Path.Combine(dir, path.StartsWith("/Images/") ? "Images" : "img", Path.GetFileName(path));
                    if (File.Exists(file)) StandInServer.Reply(ctx, File.ReadAllBytes(file), "image/jpeg");
                    else StandInServer.Reply(ctx, "no image", "text/plain", 404);
                    return true;
                }
                if (path.EndsWith("/VipInfo/GetQRCoderByOffline"))
                {
                    JObject shop = Shop(server, dir, "shopid", (string)JObject.Parse(StandInServer.ReadBody(ctx))["shopId"]);
                    JObject result = shop == null
                        ? new JObject { ["code"] = 4000004, ["message"] = "unknown shop" }
                        : new JObject { ["code"] = 1000000 };
                    if (shop != null) result.Merge(shop["microshop"] ?? new JObject());
                    Reply(ctx, new JObject { ["result"] = result });
                    return true;
                }
                if (path.EndsWith("/MallOpenOAuth/access_token"))
                {
                    JObject req = JObject.Parse(StandInServer.ReadBody(ctx));
                    string shopBase64 = (string)req["shopid"] ?? "";
                    JObject shop = null;
                    try { shop = Shop(server, dir, "shopid", Encoding.UTF8.GetString(Convert.FromBase64String(shopBase64))); }
                    catch (FormatException) { }
                    if (shop == null || Sign(shopBase64, (string)shop["secretKey"], (string)shop["secretOffset"]) != (string)req["sign"])
                    {
                        Reply(ctx, new JObject { ["code"] = 4000001, ["message"] = "sign check failed" });
                        return true;
                    }
                    string token = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Path.Combine(dir, "tokens"));
                    File.WriteAllText(Path.Combine(dir, "tokens", token), (string)shop["shopid"]);
                    Reply(ctx, new JObject { ["code"] = 1000000, ["data"] = new JObject { ["access_token"] = token } });
                    return true;
                }
                if (path.EndsWith("/shop/GetAppId"))
                {
                    string auth = ctx.Request.Headers["Authorization"] ?? "";
                    string tokenFile = Path.Combine(dir, "tokens", Path.GetFileName(auth.Replace("Bearer ", "").Trim()));
                    JObject shop = File.Exists(tokenFile) ? Shop(server, dir, "shopid", File.ReadAllText(tokenFile)) : null;
                    Reply(ctx, shop == null
                        ? new JObject { ["code"] = 2000001, ["message"] = "token invalid" }
                        : new JObject { ["code"] = 1000000, ["data"] = shop["appids"] ?? new JArray() });
                    return true;
                }
            }
            return false;
        }

        /// <summary>The shop whose field equals value, with its "/..." addresses made absolute; null if none.</summary>
        private static JObject Shop(StandInServer server, string dir, string field, string value)
        {
            string file = Path.Combine(dir, "shops.json");
            if (!File.Exists(file) || string.IsNullOrEmpty(value)) return null;
            JObject shop = JArray.Parse(File.ReadAllText(file)).OfType<JObject>().FirstOrDefault(s => (string)s[field] == value);
            if (shop == null) return null;
            foreach (JValue v in shop.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String && ((string)v).StartsWith("/")).ToList())
                v.Value = server.BaseUrl + ((string)v).Substring(1);
            return shop;
        }

        private static string Sign(string shopBase64, string key, string iv)
        {
            string cipher = StandInServer.AesEncrypt(shopBase64, key ?? "", iv ?? "");
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("shopid=" + cipher)).Select(b => b.ToString("X2")));
        }

        private static void Reply(HttpListenerContext ctx, JObject body)
        {
            StandInServer.Reply(ctx, body.ToString(Formatting.None));
        }
    }
}
