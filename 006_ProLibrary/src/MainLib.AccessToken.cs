/*
 * Returns an access token for the online shop API, reusing the copy cached in the t_sys_system row
 * 'wx_accesstoken' while it is under two hours old and otherwise requesting a new one. The cached
 * token and its save time are read through dbHelper. When a refresh is needed, a signed request is
 * built from the shop id and the AES key and offset stored as system parameters, then posted. A
 * returned token is written back to the same row with the current time. Every failure sets errMsg,
 * is logged, and yields an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;//-----------------------------生成二维码控件
using ThoughtWorks.QRCode.Codec.Util;//----------------------------二维码工具箱控件
using System.Net;
using Newtonsoft.Json;
using System.Drawing.Drawing2D;
using JalviNo.QrLogin.Client;

namespace ProLibrary
{
    public partial class MainLib
    {
        /// <summary>
        /// bRetGet true skips the cache and always refreshes; strTest and strhd only count when
        /// they equal the literal "true". On success errMsg is "".
        /// </summary>
        private string getAccessToken(dbHelper helper, string shopid, string strTest, string strhd, bool bRetGet, out string errMsg)
        {
            try
            {
                // errMsg is set first because it is an out parameter and every return path,
                // including the catch, must leave it assigned.
                errMsg = "";
                string access_token = "";
                bool bRunGet = false;
                if (bRetGet)
                {
                    bRunGet = true;
                }

                else
                {
                    // vch_file holds the token and sys_var_desc holds the time it was saved, in
                    // the format written by the update below.
                    string sql = "select vch_file,sys_var_desc from t_sys_system with(nolock) where sys_var_id='wx_accesstoken'";
                    DataTable dt = helper.GetData(sql, null);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bRunGet = true;
                    }
                    else
                    {
                        string dtdate = SISString.TryStr(dt.Rows[0]["sys_var_desc"], "");
                        if (dtdate.Length == 0)
                        {
                            bRunGet = true;
                        }
                        else
                        {
                            // Text that cannot be parsed as a date throws here; the outer catch
                            // then returns "" with an error message instead of refreshing.
                            DateTime tokenSavedAt = Convert.ToDateTime(dtdate);
                            // Example: a token saved at 09:00 is reused up to 10:59:59 and
                            // refreshed from 11:00 on.
                            if (tokenSavedAt.AddHours(2) <= DateTime.Now)
                            {
                                bRunGet = true;
                            }
                            else
                            {
                                access_token = SISString.TryStr(dt.Rows[0]["vch_file"], "");
                                if (access_token.Length == 0)
                                {
                                    bRunGet = true;
                                }
                            }
                        }
                    }
                }

                if (bRunGet)
                {

                    string url = ""; ;
                    bool bTest = (strTest == "true");
                    bool bhd = (strhd == "true");
                    // This sets TLS 1.2 for the whole process through ServicePointManager, not
                    // just for this request.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string responseData = string.Empty;
                    string headerJsonStr = string.Empty;
                    string key = SISString.Str2Str(helper.GetSysParm("wxsf_privateSecretKey"));
                    string offset = SISString.Str2Str(helper.GetSysParm("wxsf_privateSecretOffset"));
                    if (key == "")
                    {
                        errMsg = "数据库中wxsf_privateSecretKey为空，请检查微小店或微商店助手是否正常运行！";
                        LogWriter.WriteLog(errMsg);
                        return "";
                    }
                    if (offset == "")
                    {
                        errMsg = "数据库中wxsf_privateSecretOffset为空，请检查微小店或微商店助手是否正常运行！";
                        LogWriter.WriteLog(errMsg);
                        return "";
                    }

                    string postParam = "";
                    if (bTest)
                    {
                        // Shop ids starting with "88" use the first host of each pair. A shop id
                        // shorter than two characters makes Substring throw, which ends in the
                        // catch.
                        if (shopid.Substring(0, 2) == "88")
                            url = ServiceUrl.Of("https://test-microshop.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                        else
                            url = ServiceUrl.Of("https://test-storeapi.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                    }
                    else if (shopid.Substring(0, 2) == "88")
                    {
                        url = ServiceUrl.Of("https://microshop.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                    }
                    else
                    {
                        url = ServiceUrl.Of("https://shopapi.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                    }
                    // Checked after the test/production choice, so strhd "true" overrides it, even
                    // in test mode.
                    if (bhd)
                    {
                        if (shopid.Substring(0, 2) == "88")
                        {
                            url = ServiceUrl.Of("https://microshop-hd.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                        }
                        else
                            url = ServiceUrl.Of("https://shopapi-hd.example/o2o/open/api/services/app/MallOpenOAuth/access_token");
                    }

                    // The Base64 of the UTF-8 shop id is sent as is. The signature is the MD5 of
                    // "shopid=" plus that Base64 text AES-encrypted with the stored key and
                    // offset.
                    byte[] bytestr = Encoding.UTF8.GetBytes(shopid);
                    string shopBase64 = System.Convert.ToBase64String(bytestr);
                    string sharidAes = AESHelper.EncodeAES(shopBase64, key, offset);
                    string strSign = "shopid=" + sharidAes;
                    string sign = MD5UtilHelper.GetMD5(strSign, System.Text.Encoding.UTF8.BodyName);
                    postParam = "{\"shopid\":\"" + shopBase64 + "\",\"sign\":\"" + sign + "\"}";
                    responseData = ProLibraryAES.MU.HttpReqJson(url, headerJsonStr, postParam, 10);
                    dynamic dyn_urlMessage = Newtonsoft.Json.JsonConvert.DeserializeObject(responseData);
                    // Only code 1000000 counts as success. Any other code builds errMsg from the
                    // response's message and code, and the raw response is logged.
                    if (dyn_urlMessage.code != 1000000)
                    {
                        string errUrlMessage = "获取授权码失败：" + dyn_urlMessage.message + "(" + dyn_urlMessage.code.ToString() + ")";
                        errMsg = errUrlMessage;
                        LogWriter.WriteLog(responseData);
                        return "";
                    }
                    else
                    {
                        // A success response with an empty token returns "" with errMsg still
                        // empty, and nothing is cached.
                        access_token = SISString.TryStr(dyn_urlMessage.data.access_token, "");
                        if (access_token.Length > 0)
                        {
                            // Single quotes are doubled because the token is placed inside SQL
                            // string literals.
                            string safeToken = access_token.Replace("'", "''");
                            // The row is inserted on first use and updated after that. Style 121
                            // cut to 19 characters stores yyyy-mm-dd hh:mi:ss, the text parsed
                            // back as the save time.
                            string updSql = @"if not exists(select 1 from t_sys_system where sys_var_id='wx_accesstoken')
                                  insert into t_sys_system(sys_var_id,sys_var_name,vch_file,sys_var_desc)
                                     values('wx_accesstoken','wx_accesstoken','" + safeToken + @"',convert(varchar(19),getdate(),121)) 
                               else
                                  update t_sys_system set vch_file='" + safeToken + @"',sys_var_desc =convert(varchar(19),getdate(),121) where sys_var_id = 'wx_accesstoken'";
                            helper.ExecuteSql(updSql);
                        }
                    }
                }
                return access_token;
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, HTTP, JSON or SQL all end here, so callers get "" and a
                // message instead of an exception.
                errMsg = "获取线上token出现异常：" + ex.Message;
                LogWriter.WriteLog(errMsg);
                return "";
            }
        }
    }
}
