using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PubConsole.WebApi
{
    /// <summary>
    /// Web接口地址与HTTP提交
    /// </summary>
    public class WebApiHelper
    {
        private string _webApiUrl = string.Empty;

        /// <summary>
        /// 接口地址 (由Init传入)
        /// </summary>
        public string WebApiUrl
        {
            get { return _webApiUrl; }
            set { _webApiUrl = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// 表单方式提交, urlEncode为true时对值做URL编码; 返回(是否成功, 返回内容或错误信息)
        /// </summary>
        public static Tuple<bool, string> PostHttp(string url, Dictionary<object, object> parameters, bool urlEncode, string encoding)
        {
            Encoding enc = Encoding.GetEncoding(encoding);
            StringBuilder sb = new StringBuilder();
            if (parameters != null)
            {
                foreach (KeyValuePair<object, object> kv in parameters)
                {
                    if (sb.Length > 0) sb.Append("&");
                    string value = kv.Value == null ? "" : kv.Value.ToString();
                    sb.Append(kv.Key + "=" + (urlEncode ? HttpUtility.UrlEncode(value, enc) : value));
                }
            }
            return Post(url, null, enc.GetBytes(sb.ToString()), "application/x-www-form-urlencoded", enc);
        }

        /// <summary>
        /// 提交文本内容(如JSON), headers为附加请求头
        /// </summary>
        public static Tuple<bool, string> PostHttp(string url, Dictionary<object, object> headers, string body, string contentType)
        {
            return Post(url, headers, Encoding.UTF8.GetBytes(body ?? ""), contentType, Encoding.UTF8);
        }

        private static Tuple<bool, string> Post(string url, Dictionary<object, object> headers, byte[] data, string contentType, Encoding enc)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = 30000;
                request.ContentType = contentType;
                if (headers != null)
                {
                    foreach (KeyValuePair<object, object> kv in headers)
                        request.Headers[kv.Key.ToString()] = kv.Value == null ? "" : kv.Value.ToString();
                }
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), enc))
                {
                    return new Tuple<bool, string>(true, reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return new Tuple<bool, string>(false, ex.Message);
            }
        }
    }

    /// <summary>
    /// AES加解密 (CBC, PKCS7, Base64); 密钥与向量由调用方给出 (Init可设置默认值)
    /// </summary>
    public static class SIEntrypt
    {
        public static string SecretKey = string.Empty;
        public static string SecretIV = string.Empty;

        public static string EncodeAES(string text, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform tf = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(tf.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecodeAES(string text, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform tf = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text ?? "");
                return Encoding.UTF8.GetString(tf.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }
    }
}
