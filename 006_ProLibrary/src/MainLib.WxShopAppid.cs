/*
 * Fetches the pay-as-membership appids for a shop from an online service and returns them as one
 * string. It builds a database connection and gets an access token through getAccessToken. It then
 * picks an endpoint from the test and hd flags and the shop id prefix, and calls it. If the reply
 * code is 2000001 it refreshes the token and calls once more. Failures come back as text starting
 * with "ERROR:" instead of exceptions.
 */
using System;
using Newtonsoft.Json;

namespace ProLibrary
{
    public partial class MainLib
    {
        /// <summary>
        /// 获取支付即会员appid
        /// </summary>
        public string GetWxShopAppid(string productid, string servername, string database, string logid, string logpass, string shopid, string strTest, string strhd = "false")
        {
            // Callers tell failures apart from success by this prefix; a successful result may
            // still be an empty string.
            string errorPrefix = "ERROR:";
            try
            {
                string appids = "";
                // Only product "hbposv10" with a blank shop id takes this path, which logs and
                // returns an empty string without the error prefix.
                if (SISString.Str2Str(shopid).Length == 0 && productid == "hbposv10")
                {
                    LogWriter.WriteLog("商云X必须开通微小店（或微商店）才可使用支付即会员功能！");
                    return "";
                }

                dbHelper db = new dbHelper();
                db.connectstring = db.GetConnectString(servername, database, logid, logpass);

                string tokenError = "";
                // The fifth argument is false here and true on the retry call below.
                string token = getAccessToken(db, shopid, strTest, strhd, false, out tokenError);
                // The retry counter caps the loop at two requests.
                int retry = 0;
                string response;
                dynamic result;
                while (true)
                {
                    // This check runs on every pass, so a failed refresh on the retry also ends
                    // with an error.
                    if (SISString.Str2Str(token).Length == 0)
                    {
                        return errorPrefix + "获取线上token失败：" + tokenError;
                    }

                    bool isTest = strTest == "true";
                    bool isHd = strhd == "true";
                    string url = "";
                    if (isTest)
                    {
                        // A shop id shorter than two characters makes Substring throw, which the
                        // catch turns into an error string.
                        if (shopid.Substring(0, 2) == "88")
                        {
                            url = ServiceUrl.Of("https://test-shop-a.example/o2o/open/api/services/app/shop/GetAppId");
                        }
                        else
                        {
                            url = ServiceUrl.Of("http://test-store-api.example/o2o/open/api/services/app/shop/GetAppId");
                        }
                    }
                    else if (shopid.Substring(0, 2) == "88")
                    {
                        url = ServiceUrl.Of("https://shop-a.example/o2o/open/api/services/app/shop/GetAppId");
                    }
                    else
                    {
                        url = ServiceUrl.Of("https://shop-api.example/o2o/open/api/services/app/shop/GetAppId");
                    }

                    // The hd choice overrides the test choice, so when both flags are "true" the
                    // hd URL is used.
                    if (isHd)
                    {
                        if (shopid.Substring(0, 2) == "88")
                        {
                            url = ServiceUrl.Of("https://shop-a-hd.example/o2o/open/api/services/app/shop/GetAppId");
                        }
                        else
                        {
                            url = ServiceUrl.Of("https://shop-api-hd.example/o2o/open/api/services/app/shop/GetAppId");
                        }
                    }

                    response = ProLibraryAES.MU.HttpReqJsonGet(url, string.Empty, token, 10);
                    result = JsonConvert.DeserializeObject<dynamic>(response);

                    // token失效时重新获取一次
                    if (!(result.code == 2000001 && retry < 1))
                    {
                        break;
                    }
                    retry = 1;
                    token = getAccessToken(db, shopid, strTest, strhd, true, out tokenError);
                }

                if (result.code != 1000000)
                {
                    LogWriter.WriteLog(response);
                    return errorPrefix + "获取授权码失败：" + result.message + "(" + result.code.ToString() + ")";
                }

                dynamic data = result.data;
                appids = "";
                string appid = "";
                string appidType9 = "";
                // Items of other types are ignored, and if several items share a type, the last
                // one wins.
                foreach (dynamic item in data)
                {
                    if (SISString.TryStr(item.type) == "0")
                    {
                        appid = SISString.TryStr(item.appid, "");
                    }
                    if (SISString.TryStr(item.type) == "9")
                    {
                        appidType9 = SISString.TryStr(item.appid, "");
                    }
                }

                appids = appid;
                // For example, type 0 "wx1" and type 9 "wx9" give "wx1$$wx9", only type 0 gives
                // "wx1", and only type 9 gives "$$wx9".
                if (appidType9.Length > 0)
                {
                    appids = appids + "$$" + appidType9;
                }
                return appids;
            }
            catch (Exception ex)
            {
                // Connection, HTTP, JSON and dynamic member errors all end here and are both
                // logged and returned.
                LogWriter.WriteLog("获取支付即会员appid出现异常：" + ex.Message);
                return errorPrefix + "获取支付即会员appid出现异常：" + ex.Message;
            }
        }
    }
}
