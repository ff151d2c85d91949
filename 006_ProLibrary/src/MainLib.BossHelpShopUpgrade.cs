/*
 * Runs a background sync with a remote shop-info service and applies the reply to local state. The
 * method posts a device identifier built from dogid and guid, then reads back a shop id,
 * advertising URLs and flags, a version number and several image URLs. The shop id and two ad URLs
 * are upserted into t_sys_system rows, and the flags are written to the app_env section of the ini
 * file. Up to seven images are downloaded into appDir. The boss_u_ver and boss_guid ini values are
 * written last, and they drive whether the next run downloads again.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace ProLibrary
{
	/// <summary>
	/// 主开放式调用函数
	/// 备注:开放式调用函数都要启动线程执行,要求在200ms以内执行完成返回
	/// </summary>
	public partial class MainLib
	{
        /// <summary>
        /// 启动线程更新商户助手广告和小程序码
        /// </summary>
        public void CheckBossHelpShopUpgrade(String servername, String database, String logid, String logpass, String strTest, String guid, String dogid, string appDir, string initFile)
        {
            // The Task returned by StartNew is not kept, so the caller cannot await it or see its
            // failures. All HTTP, database and file work runs on the thread-pool thread while the
            // method itself returns at once.
            Task.Factory.StartNew(() =>
            {
                if (!String.IsNullOrEmpty(appDir))
                {
                    // Set before the first WriteLog call, so even the version line below already
                    // sees the caller's directory.
                    LogWriter.appDir = appDir;
                }
                LogWriter.WriteLog("类库文件ProLibrary版本号：" + LogWriter.libVer);
                String shopid = String.Empty;
                try
                {
                    // A path with no ":\" after its first character is treated as relative to
                    // appDir. For example, "sys.ini" becomes appDir\sys.ini, while
                    // "D:\cfg\sys.ini" (index 1) is kept as is. A null initFile throws here and
                    // ends in the catch block.
                    if (initFile.IndexOf(":\\") <= 0)
                    {
                        initFile = Path.Combine(appDir, initFile);
                    }
                    // Only the exact value "1" turns on the verbose logging of the request URL,
                    // raw response and every image URL below.
                    Boolean boss_req_log = SIIniFile.GetLocalSysParam("app_env", "boss_req_log", "", initFile) == "1";
                    string boss_guid = SIIniFile.GetLocalSysParam("app_env", "boss_guid", "", initFile);
                    // A missing ini value is normalised to empty so the Trim and ToLower calls
                    // that follow cannot throw.
                    if (String.IsNullOrEmpty(boss_guid))
                    {
                        boss_guid = "";
                    }
                    boss_guid = boss_guid.Trim();
                    Boolean boss_guid_notsame = false;
                    // The comparison ignores case and surrounding spaces. A mismatch forces every
                    // image below to be downloaded again, and the current guid is stored at the
                    // end so the next run compares against it.
                    if (boss_guid.ToLower() != guid.Trim().ToLower())
                    {
                        boss_guid_notsame = true;
                    }
                    String requestUrl = String.Empty;
                    String reqJsonStr = String.Empty;
                    String headerJsonStr = String.Empty;
                    // Example: dogid "A1" and guid "g7" give the body {"dogno":"A1_g7"}.
                    String reqPostData = "{\"dogno\":\"" + dogid + "_" + guid + "\"}";
                    // Any value other than "true" (in any case, with spaces trimmed) selects the
                    // production endpoint.
                    Boolean bTest = strTest.ToLower().Trim() == "true";
                    LogWriter.WriteLog("是否测试环境:" + strTest);
                    if (bTest)
                    {
                        requestUrl = ServiceUrl.Of("http://test-api.example/api/services/app/ShopInfoService/OfflineGetBossShopInfo");
                    }
                    else
                    {
                        requestUrl = ServiceUrl.Of("http://api.example/api/services/app/ShopInfoService/OfflineGetBossShopInfo");
                    }
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("请求地址：" + requestUrl);
                    }
                    reqJsonStr = ProLibraryAES.MU.HttpReqJson(requestUrl, headerJsonStr, reqPostData, 10);
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("请求返回串：" + reqJsonStr);
                    }

                    // The reply is parsed as dynamic JSON, so every member access below is
                    // resolved at run time. A missing member yields null or throws, and a throw
                    // lands in the catch block.
                    dynamic jsonVal = JsonConvert.DeserializeObject<dynamic>(reqJsonStr);
                    // This string is only used for the log line. The decision below reads success
                    // as a boolean directly.
                    string successFlag = SISString.TryStr(jsonVal.success.Value, "");
                    LogWriter.WriteLog("获取商户信息是否成功标志:" + successFlag);
                    if (!jsonVal.success.Value)
                    {
                        string errMsg = "取商户id失败：" + jsonVal.message;
                        LogWriter.WriteLog(errMsg);
                        // Returning here ends only the task. Nothing has been written to the
                        // database or ini file yet, so the stored version and guid stay as they
                        // were.
                        return;
                    }
                    shopid = jsonVal.shopid;
                    shopid = SISString.TryStr(shopid, "").Trim();
                    LogWriter.WriteLog("商户号:" + shopid);
                    // The database is only touched after the service reports success, using a
                    // connection string built from the caller's server and login arguments.
                    dbHelper dbu = new dbHelper();
                    dbu.connectstring = dbu.GetConnectString(servername, database, logid, logpass);
                    // An empty shop id leaves any stored boss3_shopid row untouched.
                    if (shopid.Length > 0)
                    {
                        // TryStr turns a missing row (null) into "", so an absent row compares as
                        // empty and triggers the insert branch.
                        string oldboss3_shopid = SISString.TryStr(dbu.GetSingle("select sys_var_value from t_sys_system with(nolock) where sys_var_id='boss3_shopid'", null), "");
                        if (oldboss3_shopid != shopid)
                        {
                            // The statement updates the row if it exists and inserts it otherwise,
                            // so the row is never duplicated. Single quotes are doubled so the
                            // value stays inside the T-SQL string literal.
                            dbu.ExecuteSql(@"if exists(select 1 from t_sys_system where sys_var_id='boss3_shopid') 
                                                   update t_sys_system set sys_var_value='" + shopid.Replace("'", "''") + @"' where  sys_var_id='boss3_shopid' 
                                                else
                                                   insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value) values('boss3_shopid','boss3_shopid','" + shopid.Replace("'", "''") + @"')");
                        }
                    }
                    string newad_weburl = SISString.TryStr(jsonVal.ad_weburl, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("获取的内嵌网址:" + newad_weburl);
                    }
                    // An empty or blank URL from the service is replaced by a fixed default, so
                    // boss_ad_weburl is never written as empty.
                    if (newad_weburl.Trim()=="")
                    {
                        newad_weburl = "http://img.example/shopinfo/bosshelper3";
                    }
                    string oldboss_ad_weburl = SISString.TryStr(dbu.GetSingle("select sys_var_value from t_sys_system with(nolock) where sys_var_id='boss_ad_weburl'", null), "");
                    if (oldboss_ad_weburl != newad_weburl)
                    {
                        dbu.ExecuteSql(@"if exists(select 1 from t_sys_system where sys_var_id='boss_ad_weburl') 
                                                   update t_sys_system set sys_var_value='" + newad_weburl.Replace("'", "''") + @"' where  sys_var_id='boss_ad_weburl' 
                                                else
                                                   insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value) values('boss_ad_weburl','boss_ad_weburl','" + newad_weburl.Replace("'", "''") + @"')");
                    }
                    // Unlike the embedded URL there is no default here. An empty value from the
                    // service replaces a non-empty stored one.
                    string oldboss_ad6_url = SISString.TryStr(dbu.GetSingle("select sys_var_value from t_sys_system with(nolock) where sys_var_id='boss_ad6_url'", null), "");
                    String newad6_url = SISString.TryStr(jsonVal.ad6_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("获取的弹窗广告网址："+newad6_url);
                    }

                    if (oldboss_ad6_url != newad6_url)
                    {
                        dbu.ExecuteSql(@"if exists(select 1 from t_sys_system where sys_var_id='boss_ad6_url') 
                                                   update t_sys_system set sys_var_value='" + newad6_url.Replace("'", "''") + @"' where  sys_var_id='boss_ad6_url' 
                                                else
                                                   insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value) values('boss_ad6_url','boss_ad6_url','" + newad6_url.Replace("'", "''") + @"')");
                    }
                    // Each of the seven flags defaults to "0" when missing from the reply and is
                    // written to the ini file on every successful run, even when unchanged.
                    String ad_flag = SISString.TryStr(jsonVal.ad_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad_flag", ad_flag, initFile);
                    String ad1_flag = SISString.TryStr(jsonVal.ad1_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad1_flag", ad1_flag, initFile);
                    String ad2_flag = SISString.TryStr(jsonVal.ad2_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad2_flag", ad2_flag, initFile);
                    String ad3_flag = SISString.TryStr(jsonVal.ad3_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad3_flag", ad3_flag, initFile);
                    String ad4_flag = SISString.TryStr(jsonVal.ad4_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad4_flag", ad4_flag, initFile);
                    String ad5_flag = SISString.TryStr(jsonVal.ad5_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad5_flag", ad5_flag, initFile);
                    String ad6_flag = SISString.TryStr(jsonVal.ad6_flag, "0");
                    SIIniFile.SetLocalSysParam("app_env", "ad6_flag", ad6_flag, initFile);
                    // The local version is read before it is overwritten at the end of the run, so
                    // the comparisons below use the previous run's value. A missing ver in the
                    // reply parses as 0.
                    String localVer = SIIniFile.GetLocalSysParam("app_env", "boss_u_ver", "", initFile);
                    Int64 newVer = SISString.TryLong(jsonVal.ver, 0);
                    LogWriter.WriteLog("线上版本号：" + newVer.ToString() + "，本地版本号：" + localVer);

                    // One client is shared by all seven possible downloads and disposed after the
                    // last one.
                    WebClient mywebClient = new WebClient();
                    string wxid = SISString.TryStr(jsonVal.bossqrurl, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("老板助手小程序码URL：" + wxid);
                    }
                    String wxCodeImage = Path.Combine(appDir, "bosshelperQRCodeImage.jpg");
                    // Nothing is downloaded while boss_u_ver is absent from the ini file. For
                    // example, on a first run localVer is "", all downloads are skipped, and
                    // newVer (say 5) is written at the end. On the next run localVer is "5", so a
                    // missing file, a newer ver such as 6, or a changed guid triggers the
                    // download.
                    if (wxid.Length > 0 && localVer.Length > 0)
                    {
                        // Any one of three reasons triggers a download: the file is absent, the
                        // online version is higher, or the guid differs from the one stored last
                        // time.
                        if (!File.Exists(wxCodeImage) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载老板助手小程序码：" + wxCodeImage);
                            // Image.FromStream decodes the bytes first, so a reply that is not an
                            // image throws before the old file is deleted. The exception skips the
                            // version update at the end, so the next run tries again.
                            byte[] wxbts = mywebClient.DownloadData(wxid);//根据图片网址获得文件流
                            MemoryStream wxstream = new MemoryStream(wxbts);//把文件流写入内存流
                            System.Drawing.Image wximg = System.Drawing.Image.FromStream(wxstream);
                            // The old file is removed before saving. Save is called without a
                            // format, so the .jpg name does not choose the encoding.
                            if (System.IO.File.Exists(wxCodeImage))
                                System.IO.File.Delete(wxCodeImage);
                            wximg.Save(wxCodeImage);
                            wximg.Dispose();
                        }
                    }


                    // Same pattern as the image above, for a second QR code saved as
                    // sygjQRCodeImage.jpg.
                    string syswxid = SISString.TryStr(jsonVal.sygjqrurl, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("商云管家小程序码URL：" + syswxid);
                    }
                    String syswxCodeImage = Path.Combine(appDir, "sygjQRCodeImage.jpg");
                    if (syswxid.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(syswxCodeImage) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载商云管家小程序码：" + syswxCodeImage);
                            byte[] syswxbts = mywebClient.DownloadData(syswxid);//根据图片网址获得文件流
                            MemoryStream syswxstream = new MemoryStream(syswxbts);//把文件流写入内存流
                            System.Drawing.Image syswximg = System.Drawing.Image.FromStream(syswxstream);
                            if (System.IO.File.Exists(syswxCodeImage))
                                System.IO.File.Delete(syswxCodeImage);
                            syswximg.Save(syswxCodeImage);
                            syswximg.Dispose();
                        }
                    }

                    // Ad images 1 to 5 repeat the same pattern. Each has its own URL field adN_url
                    // and file bossadNImage.jpg in appDir, with the same three download
                    // conditions.
                    string image1Url = SISString.TryStr(jsonVal.ad1_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("图片1URL：" + image1Url);
                    }
                    string image1JPG = Path.Combine(appDir, @"bossad1Image.jpg");
                    if (image1Url.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(image1JPG) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载广告1图片：" + image1JPG);
                            byte[] bts = mywebClient.DownloadData(image1Url);//根据图片网址获得文件流
                            MemoryStream stream = new MemoryStream(bts);//把文件流写入内存流
                            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                            if (System.IO.File.Exists(image1JPG))
                                System.IO.File.Delete(image1JPG);
                            img.Save(image1JPG);
                            img.Dispose();
                        }
                    }

                    // Shares the WebClient and the localVer and newVer comparison with the other
                    // images. A throw here leaves images 3 to 5 unprocessed for this run.
                    string image2Url = SISString.TryStr(jsonVal.ad2_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("图片2URL：" + image2Url);
                    }
                    string image2JPG = Path.Combine(appDir, @"bossad2Image.jpg");
                    if (image2Url.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(image2JPG) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载广告2图片：" + image2JPG);
                            byte[] bts = mywebClient.DownloadData(image2Url);//根据图片网址获得文件流
                            MemoryStream stream = new MemoryStream(bts);//把文件流写入内存流
                            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                            if (System.IO.File.Exists(image2JPG))
                                System.IO.File.Delete(image2JPG);
                            img.Save(image2JPG);
                            img.Dispose();
                        }
                    }

                    // The third ad image follows the same download rules as ad images 1 and 2.
                    string image3Url = SISString.TryStr(jsonVal.ad3_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("图片3URL：" + image3Url);
                    }
                    string image3JPG = Path.Combine(appDir, @"bossad3Image.jpg");
                    if (image3Url.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(image3JPG) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载广告3图片：" + image3JPG);
                            byte[] bts = mywebClient.DownloadData(image3Url);//根据图片网址获得文件流
                            MemoryStream stream = new MemoryStream(bts);//把文件流写入内存流
                            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                            if (System.IO.File.Exists(image3JPG))
                                System.IO.File.Delete(image3JPG);
                            img.Save(image3JPG);
                            img.Dispose();
                        }
                    }

                    // The fourth ad image follows the same download rules.
                    string image4Url = SISString.TryStr(jsonVal.ad4_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("图片4URL：" + image4Url);
                    }
                    string image4JPG = Path.Combine(appDir, @"bossad4Image.jpg");
                    if (image4Url.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(image4JPG) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载广告4图片：" + image4JPG);
                            byte[] bts = mywebClient.DownloadData(image4Url);//根据图片网址获得文件流
                            MemoryStream stream = new MemoryStream(bts);//把文件流写入内存流
                            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                            if (System.IO.File.Exists(image4JPG))
                                System.IO.File.Delete(image4JPG);
                            img.Save(image4JPG);
                            img.Dispose();
                        }
                    }

                    // The fifth and last ad image. After it, the shared client is released.
                    string image5Url = SISString.TryStr(jsonVal.ad5_url, "");
                    if (boss_req_log)
                    {
                        LogWriter.WriteLog("图片5URL：" + image5Url);
                    }
                    string image5JPG = Path.Combine(appDir, @"bossad5Image.jpg");
                    if (image5Url.Length > 0 && localVer.Length > 0)
                    {
                        if (!File.Exists(image5JPG) || SISString.TryLong(localVer) < newVer || boss_guid_notsame)
                        {
                            LogWriter.WriteLog("下载广告5图片：" + image5JPG);
                            byte[] bts = mywebClient.DownloadData(image5Url);//根据图片网址获得文件流
                            MemoryStream stream = new MemoryStream(bts);//把文件流写入内存流
                            System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                            if (System.IO.File.Exists(image5JPG))
                                System.IO.File.Delete(image5JPG);
                            img.Save(image5JPG);
                            img.Dispose();
                        }
                    }
                    mywebClient.Dispose();
                    // The version and guid are recorded only after every earlier step succeeded.
                    // Any exception above leaves the old values in place, so the next run makes
                    // its download decisions again against them.
                    SIIniFile.SetLocalSysParam("app_env", "boss_u_ver", newVer.ToString(), initFile);
                    SIIniFile.SetLocalSysParam("app_env", "boss_guid", guid.Trim(), initFile);
                }
                catch (Exception ex)
                {
                    // Every failure, whether network, JSON, database, ini or image, is only logged
                    // here and not rethrown. The caller has already returned and receives no
                    // result.
                    LogWriter.WriteErrLog(ex);
                }
            });
        }
	}
}
