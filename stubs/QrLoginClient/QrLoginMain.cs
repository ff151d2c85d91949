// Stand-in for the vendor's QR sign-in client (JalviNo.QrLogin.Client.dll), used by 006 ProLibrary and
// 007 PubConsole; it isn't in the repo. It asks the sign-in service for a login code for this till and
// draws it as a QR image, then polls the service for the member who scanned it. The service address is
// the host's appSettings "QrLoginUrl" (default the HTTP stand-in on 127.0.0.1:8090, route /qrlogin/).
using System;
using System.Configuration;
using System.Drawing;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace JalviNo.QrLogin.Client
{
    public class QrLoginMain
    {
        public static readonly QrLoginMain Instance = new QrLoginMain();

        private static string BaseUrl
        {
            get { return (ConfigurationManager.AppSettings["QrLoginUrl"] ?? "http://127.0.0.1:8090/").TrimEnd('/') + "/qrlogin/"; }
        }

        /// <summary>
        /// The login QR of size x size pixels, or null with err set. reqRate is the poll interval in seconds
        /// and extReq whether the service wants extra polling, both as the service answers.
        /// </summary>
        public Image Qr(string dogId, string branchNo, string posId, string product, ref string err, ref int reqRate, ref bool extReq, bool isAppLogin, int size)
        {
            try
            {
                JObject reply = JObject.Parse(Post("qr", JsonConvert.SerializeObject(new { dogId, branchNo, posId, product, isAppLogin })));
                if (!(bool)reply["success"])
                {
                    err = (string)reply["msg"];
                    return null;
                }
                reqRate = (int)reply["reqRate"];
                extReq = (bool)reply["extReq"];
                using (var generator = new QRCodeGenerator())
                using (QRCodeData data = generator.CreateQrCode((string)reply["content"], QRCodeGenerator.ECCLevel.M))
                using (var code = new QRCode(data))
                using (Bitmap bitmap = code.GetGraphic(Math.Max(1, size / data.ModuleMatrix.Count)))
                {
                    return new Bitmap(bitmap, size, size);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>The scan result as Response JSON (msg holds WxUserInfo JSON), or "" while nobody has scanned.</summary>
        public string LoopRet(string branchNo, string operId, string operName)
        {
            return Post("loop", JsonConvert.SerializeObject(new { branchNo, operId, operName }));
        }

        private static string Post(string action, string json)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(BaseUrl + action, json);
            }
        }
    }

    public class Response
    {
        public bool success { get; set; }
        public string msg { get; set; }
    }

    public class WxUserInfo
    {
        public string openId { get; set; }
    }
}
