/*
 * Wraps two HTTP calls and turns their replies into strings for the caller. UploadFile posts a
 * local file and returns the reply's JSON code field prefixed to the raw reply. HttpPost takes a
 * JSON envelope, forwards its data to the url it names through WebApiHelper, and reduces the reply
 * to a serialised ErrorCode and ErrorMessage pair. Each failure path handled here yields code "0",
 * and both methods log their input and output through LogHelper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Newtonsoft.Json;

namespace UploadFile
{
   public class UploadFileHelper
    {
       /// <summary>
       /// Shape of the JSON returned by the upload endpoint; only code is read.
       /// </summary>
       public class PicRespone
        {
            public string code
            {
                get;
                set;
            }
            public string msg
            {
                get;
                set;
            }
            public string name
            {
                get;
                set;
            }
            public string response
            {
                get;
                set;
            }
        }

       [Serializable]
       public class ResultClass
       {
           public string ErrorCode { get; set; }
           public string ErrorMessage { get; set; }
       }
       public string UploadFile(string url,string filename)
       {
           string resultMsg = string.Empty;
           string strRet = string.Empty;
           WebClient wc = new WebClient();
           LogHelper.WriteLog(url + "  "+filename);
           try
           {
               // WebClient sends the file as a multipart form upload with POST; a non-success
               // status throws and is handled by the catch.
               byte[] retArr = wc.UploadFile(url,"POST", filename);
               strRet = UTF8Encoding.UTF8.GetString(retArr);
               PicRespone picRes = JsonConvert.DeserializeObject<PicRespone>(strRet);
               // The result is the code value followed by the untouched body, so a reply
               // {"code":"1"} becomes 1{"code":"1"}.
               strRet = picRes.code + strRet;
           }
           catch(Exception ex)
           {
               strRet = "0" + ex.ToString();
           }
           LogHelper.WriteLog(strRet);



           resultMsg = strRet;
           return resultMsg;
       }


       public string HttpPost(string json)
       {
           ResultClass resultObj = new ResultClass();
           string errcode = string.Empty;
           string errMsg = string.Empty;
           try
           {
               LogHelper.WriteLog("HttpPost入参:" + json);
               // The input must hold a url key and a data key; a missing key throws and is
               // reported through the outer catch.
               Dictionary<string, object> tempParadic = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
               string url = string.Empty;
               string data = string.Empty;
               string strRet = string.Empty;
               url = tempParadic["url"].ToString();
               // data is serialised back to JSON text, so an object or array is forwarded as the
               // request body.
               data = JsonConvert.SerializeObject(tempParadic["data"]);
               strRet = WebApiHelper.HttpPost(url, data, "application/json");
               // WebApiHelper.HttpPost does not throw, so an empty body, a body without code, and
               // non-JSON text such as an exception dump all map to code "0", the last with the
               // parse error as its message.
               if (string.IsNullOrEmpty(strRet))
               {
                   errcode = "0";
                   errMsg = "";
               }
               else
               {
                   Dictionary<string, object> tempRetdic = new Dictionary<string, object>();
                   try
                   {
                       tempRetdic = JsonConvert.DeserializeObject<Dictionary<string, object>>(strRet);
                       if (tempRetdic.ContainsKey("code"))
                       {
                           errcode = tempRetdic["code"].ToString();
                           errMsg = tempRetdic.ContainsKey("message") && tempRetdic["message"] != null ? tempRetdic["message"].ToString() : "";
                       }
                       else
                       {
                           errcode = "0";
                           errMsg = "";
                       }
                   }
                   catch (Exception ex)
                   {
                       errcode = "0";
                       errMsg = ex.Message;
                   }
               }
           }
           catch(Exception ex)
           {
               errcode = "0";
               errMsg = ex.Message;
               LogHelper.WriteLog(errMsg);
           }
           resultObj.ErrorCode = errcode;
           resultObj.ErrorMessage = errMsg;
           LogHelper.WriteLog("HttpPost出参:" + JsonConvert.SerializeObject(resultObj));
           return JsonConvert.SerializeObject(resultObj);
       }
    }
}
