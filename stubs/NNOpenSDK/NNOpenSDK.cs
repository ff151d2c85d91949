// Stand-in for the e-invoice platform's open-API client (NNOpenSDK), used by 007 PubConsole's
// InvoiceManager for the "NNFP" invoice kind; it isn't in the repo. Calls go over plain HTTP:
//  - sendPostSyncRequest posts the JSON content to the invoice service URL the caller passes (from
//    its settings table), with the app key, access token, tax number, API method name, request id,
//    time stamp and an HMAC-SHA1 signature (app secret over method+senid+timestamp+content) as headers;
//  - getMerchantToken / getISVToken ask the token service (host appSettings "NNOpenSDK.TokenUrl") for
//    an access token by client credentials or by an authorization code.
// Each returns (true, reply body) when the service answered, else (false, error text).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

public static class NNOpenSDK
{
    public static string TokenUrl
    {
        get { return ConfigurationManager.AppSettings["NNOpenSDK.TokenUrl"] ?? "https://open.nuonuo.com/accessToken"; }
    }

    public static Tuple<bool, string> sendPostSyncRequest(string url, string senid, string appKey, string appSecret,
        string token, string taxnum, string method, string content)
    {
        string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        string sign;
        using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(appSecret ?? "")))
        {
            sign = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + senid + timestamp + content)));
        }
        Dictionary<string, string> headers = new Dictionary<string, string>
        {
            { "X-Nuonuo-Sign", sign }, { "accessToken", token }, { "userTax", taxnum }, { "method", method },
            { "appKey", appKey }, { "senid", senid }, { "timestamp", timestamp }
        };
        return Post(url, headers, content, "application/json;charset=utf-8");
    }

    public static Tuple<bool, string> getMerchantToken(string client_id, string client_secret)
    {
        return Post(TokenUrl, null, "client_id=" + HttpUtility.UrlEncode(client_id) + "&client_secret=" + HttpUtility.UrlEncode(client_secret)
            + "&grant_type=client_credentials", "application/x-www-form-urlencoded;charset=utf-8");
    }

    public static Tuple<bool, string> getISVToken(string client_id, string client_secret, string code, string taxNum, string redirectUri)
    {
        return Post(TokenUrl, null, "client_id=" + HttpUtility.UrlEncode(client_id) + "&client_secret=" + HttpUtility.UrlEncode(client_secret)
            + "&code=" + HttpUtility.UrlEncode(code) + "&taxNum=" + HttpUtility.UrlEncode(taxNum)
            + "&redirect_uri=" + HttpUtility.UrlEncode(redirectUri) + "&grant_type=authorization_code", "application/x-www-form-urlencoded;charset=utf-8");
    }

    private static Tuple<bool, string> Post(string url, Dictionary<string, string> headers, string body, string contentType)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                    request.Headers[h.Key] = h.Value ?? "";
            }
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            using (Stream s = request.GetRequestStream())
                s.Write(data, 0, data.Length);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return Tuple.Create(true, reader.ReadToEnd());
        }
        catch (Exception ex)
        {
            return Tuple.Create(false, ex.Message);
        }
    }
}
