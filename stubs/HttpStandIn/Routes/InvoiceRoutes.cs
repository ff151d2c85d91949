// Stand-in for the e-invoice services 007 PubConsole's InvoiceManager calls, kept under <dataDir>/invoice/:
//   POST /invoice/nn        "NN" kind: form identity=<id>&order=<hex DES of the order JSON>; the key/iv are the
//                           first/second 8 chars of the identity's app secret (invoice/identities.json
//                           {"identity":"secret",...}). A readable order with orderno and ordertotal is kept as
//                           invoice/orders/<orderno>.json and answered {"status":"0000","qrcodeUrl":...}, else
//                           status 9999 with msg.
//   POST /invoice/open      "NNFP" kind (NNOpenSDK): the accessToken header must be one this service issued for
//                           the userTax header; the method header picks saveScanTemp (keeps the order, answers
//                           code E0000 with result.ewmUrl) or queryInvoiceResult (the kept orders asked for by
//                           orderNos, each with its own status). Errors answer another code with describe.
//   GET  /invoice/qr/<no>   the buyer opening an order's QR address (query payerName, payerTaxNo; both empty for a
//                           person): a kept order still 0 (开票中) is issued, status 2 (开票成功).
//   POST /invoice/token     form client_id, client_secret (invoice/clients.json {"appKey":"secret"}), grant_type
//                           client_credentials, or authorization_code with a code from /invoice/authcode and its
//                           taxNum: {"access_token":...,"expires_in":...} or {"error":...,"error_description":...};
//                           tokens are kept in invoice/tokens.json (token -> tax number, "" for merchant tokens).
//   POST /invoice/authcode  {"Key":"<tax number>"}: {"isSuccess":true,"data":"<authorization code>"}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class InvoiceRoutes : IRouteModule
    {
        private static readonly object _lock = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            bool scan = path.StartsWith("/invoice/qr/", StringComparison.Ordinal);
            if (!path.StartsWith("/invoice/", StringComparison.Ordinal) || (ctx.Request.HttpMethod != "POST" && !scan))
                return false;
            string dir = Path.Combine(server.DataDir, "invoice");
            Directory.CreateDirectory(Path.Combine(dir, "orders"));
            string body = StandInServer.ReadBody(ctx);
            JObject answer;
            lock (_lock)
            {
                switch (scan ? "/invoice/qr/" : path)
                {
                    case "/invoice/qr/": answer = Scan(dir, Path.GetFileName(path), ctx.Request.QueryString); break;
                    case "/invoice/nn": answer = IssueNN(dir, HttpUtility.ParseQueryString(body), server.BaseUrl); break;
                    case "/invoice/open": answer = Open(dir, ctx.Request.Headers, body, server.BaseUrl); break;
                    case "/invoice/token": answer = Token(dir, HttpUtility.ParseQueryString(body)); break;
                    case "/invoice/authcode": answer = AuthCode(dir, JObject.Parse(body)); break;
                    default: StandInServer.Reply(ctx, "no route", "text/plain", 404); return true;
                }
            }
            server.Log(path + " -> " + answer.ToString(Formatting.None));
            StandInServer.Reply(ctx, answer.ToString(Formatting.None));
            return true;
        }

        private static JObject IssueNN(string dir, System.Collections.Specialized.NameValueCollection form, string baseUrl)
        {
            string secret = (string)Load(dir, "identities.json")[form["identity"] ?? ""];
            if (string.IsNullOrEmpty(secret) || secret.Length < 16)
                return new JObject { ["status"] = "9999", ["msg"] = "身份认证无效" };
            JObject order;
            try
            {
                order = JObject.Parse(DesDecrypt(form["order"] ?? "", secret.Substring(0, 8), secret.Substring(8, 8)));
            }
            catch (Exception)
            {
                return new JObject { ["status"] = "9999", ["msg"] = "订单数据无法解密" };
            }
            string orderNo = (string)order["orderno"];
            if (string.IsNullOrEmpty(orderNo) || string.IsNullOrEmpty((string)order["ordertotal"]))
                return new JObject { ["status"] = "9999", ["msg"] = "订单号或金额为空" };
            string url = baseUrl + "invoice/qr/" + orderNo;
            Keep(dir, orderNo, order, url);
            return new JObject { ["status"] = "0000", ["msg"] = "", ["qrcodeUrl"] = url };
        }

        private static JObject Open(string dir, System.Collections.Specialized.NameValueCollection headers, string body, string baseUrl)
        {
            JObject tokens = Load(dir, "tokens.json");
            string token = headers["accessToken"] ?? "";
            JToken tax = tokens[token];
            if (tax == null || ((string)tax != "" && (string)tax != headers["userTax"]))
                return new JObject { ["code"] = "E9100", ["describe"] = "accessToken无效" };
            JObject request = JObject.Parse(body);
            switch (headers["method"])
            {
                case "nuonuo.ElectronInvoice.saveScanTemp":
                    string orderNo = (string)request["orderNo"];
                    if (string.IsNullOrEmpty(orderNo) || !(request["detail"] is JArray) || !((JArray)request["detail"]).Any())
                        return new JObject { ["code"] = "E9106", ["describe"] = "订单号或明细为空" };
                    string url = baseUrl + "invoice/qr/" + orderNo;
                    Keep(dir, orderNo, request, url);
                    return new JObject { ["code"] = "E0000", ["describe"] = "", ["result"] = new JObject { ["ewmUrl"] = url } };
                case "nuonuo.ElectronInvoice.queryInvoiceResult":
                    JArray result = new JArray();
                    foreach (JToken no in (request["orderNos"] as JArray) ?? new JArray())
                    {
                        string file = Path.Combine(dir, "orders", (string)no + ".json");
                        if (!File.Exists(file)) continue;
                        result.Add(Invoice((string)no, JObject.Parse(File.ReadAllText(file))));
                    }
                    return new JObject { ["code"] = "E0000", ["describe"] = "", ["result"] = result };
                default:
                    return new JObject { ["code"] = "E9101", ["describe"] = "未知的方法" };
            }
        }

        private static JObject Scan(string dir, string orderNo, System.Collections.Specialized.NameValueCollection query)
        {
            string file = Path.Combine(dir, "orders", orderNo + ".json");
            if (!File.Exists(file))
                return new JObject { ["code"] = "E9107", ["describe"] = "订单不存在" };
            JObject order = JObject.Parse(File.ReadAllText(file));
            if ((string)order["status"] == "0")
            {
                order["status"] = "2";
                order["statusMsg"] = "开票成功";
                order["payerName"] = query["payerName"] ?? "";
                order["payerTaxNo"] = query["payerTaxNo"] ?? "";
                order["invoiceTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                File.WriteAllText(file, order.ToString());
            }
            return new JObject { ["code"] = "E0000", ["describe"] = "", ["result"] = Invoice(orderNo, order) };
        }

        private static JObject Invoice(string orderNo, JObject kept)
        {
            return new JObject { ["orderNo"] = orderNo, ["serialNo"] = kept["serialNo"], ["status"] = kept["status"], ["statusMsg"] = kept["statusMsg"],
                ["failCause"] = "", ["invoiceTime"] = kept["invoiceTime"], ["payerName"] = kept["payerName"], ["payerTaxNo"] = kept["payerTaxNo"],
                ["orderAmount"] = kept["orderTotal"] ?? kept["ordertotal"] };
        }

        private static JObject Token(string dir, System.Collections.Specialized.NameValueCollection form)
        {
            string secret = (string)Load(dir, "clients.json")[form["client_id"] ?? ""];
            if (secret == null || secret != form["client_secret"])
                return new JObject { ["error"] = "invalid_client", ["error_description"] = "client_id或client_secret错误" };
            string tax = "";
            if (form["grant_type"] == "authorization_code")
            {
                JObject codes = Load(dir, "codes.json");
                if ((string)codes[form["code"] ?? ""] != form["taxNum"])
                    return new JObject { ["error"] = "invalid_grant", ["error_description"] = "授权码无效" };
                codes.Remove(form["code"]);
                Save(dir, "codes.json", codes);
                tax = form["taxNum"];
            }
            else if (form["grant_type"] != "client_credentials")
                return new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "grant_type错误" };
            string token = Guid.NewGuid().ToString("N");
            JObject tokens = Load(dir, "tokens.json");
            tokens[token] = tax;
            Save(dir, "tokens.json", tokens);
            return new JObject { ["access_token"] = token, ["expires_in"] = "86400" };
        }

        private static JObject AuthCode(string dir, JObject request)
        {
            string tax = (string)request["Key"];
            if (string.IsNullOrEmpty(tax))
                return new JObject { ["isSuccess"] = false, ["message"] = "税号为空" };
            string code = Guid.NewGuid().ToString("N").Substring(0, 16);
            JObject codes = Load(dir, "codes.json");
            codes[code] = tax;
            Save(dir, "codes.json", codes);
            return new JObject { ["isSuccess"] = true, ["message"] = "", ["data"] = code };
        }

        private static void Keep(string dir, string orderNo, JObject order, string url)
        {
            order["qrcodeUrl"] = url;
            order["serialNo"] = DateTime.Now.ToString("yyMMddHHmmssfff");
            order["status"] = "0";
            order["statusMsg"] = "开票中";
            File.WriteAllText(Path.Combine(dir, "orders", orderNo + ".json"), order.ToString());
        }

        private static JObject Load(string dir, string name)
        {
            string file = Path.Combine(dir, name);
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        private static void Save(string dir, string name, JObject data)
        {
            File.WriteAllText(Path.Combine(dir, name), data.ToString());
        }

        private static string DesDecrypt(string hex, string key, string iv)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider { Key = Encoding.UTF8.GetBytes(key), IV = Encoding.UTF8.GetBytes(iv) })
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}
