/*
 * Sends simple HTTP POST and GET requests and returns the response body as a string. A separate
 * helper treats a body as failed only when it is exactly "404" or "500". The short Post overload
 * fixes the content type to form encoding and passes everything to the full overload. That
 * overload adds the optional headers, sends the data as UTF-8 and strips double quotes from both
 * ends of the reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;

namespace PubConsole
{
    public class HttpHelper
    {
        /// <summary>
        /// Http(GET/POST)请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="data">POST时传的数据</param>
        /// <param name="dic">连接Header中的值</param>
        /// <returns></returns>
        public static string Post(string url, string data, Dictionary<string, object> dic)
        {
            // Form-urlencoded is the default, so callers sending JSON or other bodies must use the
            // four-argument overload.
            return Post(url,data, dic, "application/x-www-form-urlencoded");
        }

        public static string Post(string url, string data, Dictionary<string, object> dic, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (dic != null && dic.Count > 0)
            {
                foreach (var val in dic)
                {
                    // Each header value goes through ToString, so a null value in dic throws here
                    // before anything is sent.
                    request.Headers.Add(val.Key, val.Value.ToString());
                }
            }
            // Timeout is in milliseconds, so a POST waits at most ten seconds for the response.
            request.Timeout = 10000;
            request.Method = "POST";
            request.ContentType = contentType;
            // ContentLength comes from the UTF-8 byte count rather than the character count, so
            // Chinese text still reports the right length.
            byte[] byteData = Encoding.UTF8.GetBytes(data);
            request.ContentLength = byteData.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteData, 0, byteData.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Stream stream = response.GetResponseStream();
                string text = string.Empty;
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    text = sr.ReadToEnd();
                    // Only quote characters at both ends are removed, so a JSON string reply written
                    // with quotes around OK becomes OK, while inner quotes stay.
                    text = text.Trim('"');
                }
                return text;
            }
        }

        /// <summary>
        /// Http GET请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <returns></returns>
        public static string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Timeout = 90000;
            request.Headers.Set("Pragma", "no-cache");
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
                string text = sr.ReadToEnd();
                return text;
            }

        }

        public static bool IsRequestSuccess(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // An empty or whitespace-only body counts as success, and only the exact texts
                // "404" and "500" count as failure, so "404 Not Found" still returns true.
                return true;
            }
            if (text == "404" || text == "500")
            {
                return false;
            }
            return true;
        }
    }
}
