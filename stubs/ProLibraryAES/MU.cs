// Stand-in for ProLibraryAES.dll (MU), the companion library that 006 ProLibrary and 007 PubConsole call for
// their JSON requests to the online services; it isn't in the repo. headerJson, where not empty, is a JSON
// object of extra request headers; a token goes as "Authorization: Bearer <token>". The reply body comes back
// as text, also for an error status that carries one.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ProLibraryAES
{
    public static class MU
    {
        /// <summary>POSTs jsonBody as application/json and returns the reply body.</summary>
        public static string HttpReqJson(string url, string headerJson, string jsonBody, int timeoutSec)
        {
            HttpWebRequest request = Create(url, headerJson, timeoutSec);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            byte[] body = Encoding.UTF8.GetBytes(jsonBody ?? "");
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return Read(request);
        }

        /// <summary>GETs url with the token and returns the reply body.</summary>
        public static string HttpReqJsonGet(string url, string headerJson, string token, int timeoutSec)
        {
            HttpWebRequest request = Create(url, headerJson, timeoutSec);
            request.Method = "GET";
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers["Authorization"] = "Bearer " + token;
            }
            return Read(request);
        }

        private static HttpWebRequest Create(string url, string headerJson, int timeoutSec)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeoutSec * 1000;
            request.ReadWriteTimeout = timeoutSec * 1000;
            request.Accept = "application/json";
            if (!string.IsNullOrEmpty(headerJson))
            {
                foreach (var header in JObject.Parse(headerJson))
                {
                    request.Headers[header.Key] = header.Value.ToString();
                }
            }
            return request;
        }

        private static string Read(HttpWebRequest request)
        {
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (WebResponse response = ex.Response)
                {
                    string body = ReadBody(response);
                    if (body.Length == 0) throw;
                    return body;
                }
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
