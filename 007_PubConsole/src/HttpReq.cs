/*
 * CallProm percent-decodes its second argument into a URL. For the only recognized name, "GetURL",
 * it fetches that URL through GetURL; any other name returns an error string.
 */
using System;

namespace PubConsole
{
    public class HttpReq
    {
        public string CallProm(string methodName, string utf8)
        {
            string rv = string.Empty;
            // Decoding runs before the name check, even when the name is then rejected.
            string url = Uri.UnescapeDataString(utf8).ToString();
            switch (methodName)
            {
                case "GetURL":
                    {
                        rv = GetURL(url);
                        break;
                    }
                default:
                    {
                        rv = "ERROR无效的函数名称！";
                        break;
                    }
            }
            return rv;
        }

        public string GetURL(string url)
        {
            string res = "";
            try
            {
                res = HttpHelper.Get(url);
                LogWriter.WriteLog(res,false);
            }
            catch (Exception ex)
            {
                // Failures return "ERROR^" plus the message instead of throwing, unlike the
                // unknown-name reply, which uses "ERROR" with no caret.
                res = "ERROR^"+ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return res;
        }
    }
}
