/*
 * Posts an object to an HTTP endpoint and deserialises the JSON reply into T. The payload is
 * serialised, logged, encrypted with SIEntrypt.EncodeAES and wrapped as the signature field of a
 * second JSON object, so the server receives only ciphertext. Relative paths are resolved against
 * the shared static WebApiUrl, which must be set before such calls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace PubElecApi
{
    /// <summary>
    /// WebApiHelper类
    /// </summary>
    public class WebApiHelper
    {
        private static string _WebApiUrl;
        /// <summary>
        /// WebApiUrl
        /// </summary>
        public static string WebApiUrl
        {
            get { return _WebApiUrl; }
            set { _WebApiUrl = value; }
        }

        /// <summary>
        /// Post方式POST请求接口数据，返回实体对象
        /// Post数据body格式为：{"pam":"1","signature":"加密数据"}
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="url">url</param>
        /// <param name="postData">postData(JSON格式)</param>
        /// <param name="requestTimeout">时间20s</param>
        /// <returns></returns>
        public static T PostData2<T>(string url, object postData, int requestTimeout = 20000)
        {
            var result = default(T);
            HttpWebRequest request;
            string postDataStr = "";
            string requestUrl = "";
            // Any url containing an http or https scheme is used as given. Otherwise WebApiUrl is
            // required, and a null value throws at EndsWith before the try block. Example: base B/
            // with url user/get becomes B/api/user/get, and /user/get gives the same result.
            if (url.Contains("http://") || url.Contains("https://")) requestUrl = url;
            else
            {
                requestUrl = WebApiUrl;
                if (requestUrl.EndsWith("/")) requestUrl = requestUrl.Substring(0, requestUrl.LastIndexOf("/"));
                requestUrl = string.Format("{0}/api{1}", requestUrl, url.StartsWith("/") ? url : "/" + url);
            }
            try
            {
                // A zero or negative timeout falls back to 20000 ms.
                if (requestTimeout <= 0)
                {
                    requestTimeout = 20000;
                }

                request = WebRequest.Create(requestUrl) as HttpWebRequest;
                request.Timeout = requestTimeout;
                request.Method = "post";
                request.ContentType = "application/json";
                request.Accept = "text/json";
                request.KeepAlive = false;
                // A null payload is replaced by an object holding the current time, so the
                // encrypted body is never empty.
                if (postData == null) postData = new { dateTime = DateTimeOffset.Now };
                postDataStr = JsonConvert.SerializeObject(postData);   //需要先转换成json字符串
                // This logs the request before encryption, so the log holds the plaintext JSON.
                PubElecP.WriteLogData("发送信息:" + postDataStr, false);
                //对发送的数据进行加密
                postDataStr = SIEntrypt.EncodeAES(postDataStr);
                var p = new { pam = "1", signature = postDataStr };
                var signedPostData = JsonConvert.SerializeObject(p);
                using (var writer = request.GetRequestStream())
                {
                    using (var swriter = new StreamWriter(writer, Encoding.UTF8))
                    {
                        swriter.Write(signedPostData);
                        swriter.Flush();
                        // The response is requested only after the signed body has been flushed
                        // into the request stream.
                        using (var response = request.GetResponse() as HttpWebResponse)
                        {
                            using (var reader = response.GetResponseStream())
                            {
                                using (var sreader = new StreamReader(reader, Encoding.UTF8))
                                {
                                    string returnValue = sreader.ReadToEnd();
                                    PubElecP.WriteLogData("回送信息:" + returnValue, false);
                                    // Malformed or mismatched JSON makes DeserializeObject throw,
                                    // and that exception leaves the method.
                                    result = JsonConvert.DeserializeObject<T>(returnValue);   //对返回值反序列化
                                    reader.Close();
                                }
                            }
                        }
                    }
                }
                return result;
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
