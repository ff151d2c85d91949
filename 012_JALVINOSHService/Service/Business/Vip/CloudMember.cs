/*
 * Calls to the cloud-member platform (YunMemberConfig.OnlineUrl): the request object is sent as
 * JSON, AES-128-CBC encrypted with the merchant key and secret offset, inside
 * {"merchantId":..,"data":..}; the answer is returned as text. VipCommon converts the platform's
 * 13-digit millisecond timestamps and its amounts in cents.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Utils;
using Newtonsoft.Json;

namespace JALVINO.SH.Service.Business.Vip
{
    public class AuthenticationService
    {
        private readonly string _onlineUrl;

        public AuthenticationService(string onlineUrl)
        {
            _onlineUrl = onlineUrl;
        }

        public string AuthenticationAES(object obj, string path, long merchantId, string merchantKey, string secretOffset)
        {
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var body = new AesInfoDTO
            {
                merchantId = merchantId,
                data = EncodeAES(JsonConvert.SerializeObject(obj, settings), merchantKey, secretOffset)
            };
            var client = AppUtil.CreateHttpClient(_onlineUrl.TrimEnd('/') + "/" + path.TrimStart('/'));
            return client.Post(JsonConvert.SerializeObject(body));
        }

        public static string EncodeAES(string text, string key, string iv)
        {
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                aes.Key = Encoding.UTF8.GetBytes(key ?? string.Empty);
                aes.IV = Encoding.UTF8.GetBytes(iv ?? string.Empty);
                var plain = Encoding.UTF8.GetBytes(text);
                using (var transform = aes.CreateEncryptor())
                    return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }

    /// <summary>Posts JSON to one address, through a proxy when one is set.</summary>
    public class RestClient
    {
        private readonly string _uri;

        public RestClient(string uri)
        {
            _uri = uri;
        }

        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }

        public string Post(string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(_uri);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            request.Timeout = 100000;
            if (UseProxy) request.Proxy = new WebProxy(ProxyHost, ProxyPort);
            var bytes = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }

    public static class VipCommon
    {
        private static DateTime Epoch
        {
            get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); }
        }

        /// <summary>13位时间戳(毫秒), null为当前时间</summary>
        public static string GetTimeStamp(DateTime? dateTime)
        {
            var time = dateTime ?? DateTime.Now;
            return ((time.ToUniversalTime().Ticks - Epoch.Ticks) / 10000).ToString();
        }

        /// <summary>13位时间戳转时间</summary>
        public static DateTime StampToDateTime(string timeStamp)
        {
            return Epoch.AddMilliseconds(long.Parse(timeStamp)).ToLocalTime();
        }

        /// <summary>分转元</summary>
        public static decimal Amount2Decimal(decimal amount)
        {
            return amount / 100m;
        }
    }
}
