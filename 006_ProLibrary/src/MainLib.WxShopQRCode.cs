/*
 * Starts a background task that asks the shop back end for up to three QR image links for one shop
 * id, and stores each image in the database when it is missing or its link has changed. The work
 * runs inside Task.Factory.StartNew, so the method returns at once and the caller gets no result
 * or exception; outcomes reach only the log. A dbHelper built from the connection arguments
 * supplies each previously saved link, reports whether an image row of each kind exists, and
 * receives the downloaded bytes and the new link. The endpoint depends on the test flag, the
 * high-concurrency flag and the first two characters of the shop id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using ProLibraryAES;
using System.Data.SqlClient;
using ThoughtWorks.QRCode.Codec.Util;
using ThoughtWorks.QRCode.Codec;

namespace ProLibrary
{
    /// <summary>
    /// 后台加密库
    /// </summary>
    public partial class MainLib
    {
        #region
        #region
        /// <summary>
        /// 微小店二维码下载
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="database"></param>
        /// <param name="logid"></param>
        /// <param name="logpass"></param>
        /// <param name="shopid">店铺id</param>
        /// <param name="strTest">是否测试</param>
        /// <param name="strhd">是否高并</param>
        public void WxShopQRCodeRequest(string servername, string database, string logid, string logpass, string shopid, string strTest, string strhd = "false")
        {
            // Everything in this lambda runs on a pool thread after the method has returned, so
            // errors are only visible through LogWriter.
            Task.Factory.StartNew(new Action(() => {
                LogWriter.WriteLog("类库文件ProLibrary版本号：" + LogWriter.libVer);
                LogWriter.WriteLog("微小店（或微商店）二维码下载处理开始");
                try
                {
                    #region
                    // Only the exact lowercase string "true" turns either flag on; "True", "1" or
                    // null leave it false.
                    bool isTest = strTest == "true";//是否测试
                    bool isHd = strhd == "true";//是否高并
                    // SecurityProtocol is a process-wide ServicePointManager setting, so this also
                    // changes every later HTTP request made in the same process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string strResponseJson = string.Empty;
                    string strText = string.Empty;
                    string urlPath = string.Empty;
                    dbHelper db = new dbHelper();
                    db.connectstring = db.GetConnectString(servername, database, logid, logpass);
                    //取出参数中的
                    string wx_vipImageUrl = SISString.Str2Str(db.GetSysMemo("wx_vipImageUrl"));
                    // These saved links from the previous successful download are compared below
                    // with the links the back end returns now.
                    string wx_rechargeImageUrl = SISString.Str2Str(db.GetSysMemo("wx_rechargeImageUrl"));
                    string wx_qrCodeUrl = SISString.Str2Str(db.GetSysMemo("wx_qrCodeUrl"));
                    //向店铺后台请求图片链接，参数为店铺编号shopid
                    var postParam = "{\"shopId\":\"" + shopid + "\"}";
                    if (isTest)
                    {
                        // Substring(0, 2) throws for a shop id shorter than two characters; the
                        // catch block then logs the error and nothing is downloaded.
                        if (shopid.Substring(0, 2) == "88")
                        {
                            urlPath = ServiceUrl.Of("https://testwxd.vendor.example/mall/api/services/app/VipInfo/GetQRCoderByOffline");//测试地址
                        }
                        else
                        {
                            urlPath = ServiceUrl.Of("http://teststoreadminv3.vendor.example/o2o/ecard/api/services/app/VipInfo/GetQRCoderByOffline");//测试地址
                        }
                    }
                    else
                    {
                        if (shopid.Substring(0, 2) == "88")
                        {
                            urlPath = ServiceUrl.Of("https://wxdshop.vendor.example/mall/api/services/app/VipInfo/GetQRCoderByOffline");//正式地址
                        }
                        else
                        {
                            urlPath = ServiceUrl.Of("https://shopadmin.vendor.example/o2o/ecard/api/services/app/VipInfo/GetQRCoderByOffline");//正式地址
                        }

                    }
                    //高并
                    if (isHd)
                    {
                        // This check runs after the test/production choice and overwrites it, so
                        // high concurrency wins even in test mode: strTest "true", strhd "true"
                        // and shop id "88…" end with the high-concurrency mall address.
                        if (shopid.Substring(0, 2) == "88")
                        {
                            urlPath = ServiceUrl.Of("https://wxdshop-hd.vendor.example/mall/api/services/app/VipInfo/GetQRCoderByOffline");//正式地址
                        }
                        else
                        {
                            urlPath = ServiceUrl.Of("https://shopadmin-hd.vendor.example/o2o/ecard/api/services/app/VipInfo/GetQRCoderByOffline");//正式地址
                        }
                    }
                    // The JSON body holds only the shopId field. The reply is read as a dynamic
                    // object whose top-level result carries code, message and the three image
                    // links.
                    strResponseJson = ProLibraryAES.MU.HttpReqJson(urlPath, strText, postParam, 10);//超时时间10秒
                    var result = JsonConvert.DeserializeObject<dynamic>(strResponseJson);
                    result = result.result;//取出json格式的第一层result
                    // Only code 1000000 counts as success; any other code logs the raw reply and
                    // ends the task without the closing log line.
                    if (result.code == 1000000)
                    {
                        //取图片链接
                        string vipImageUrl = SISString.TryStr(result.vipImageUrl, "");
                        string rechargeImageUrl = SISString.TryStr(result.rechargeImageUrl, "");
                        string qrCodeUrl = SISString.TryStr(result.qrCodeUrl, "");
                        #region
                        //比较源图片地址和返回的图片地址
                        bool imageExists = false;
                        // Type '0' is the shop QR code. GetSingle yields 1 when a row of that type
                        // exists; a null or unparsable value becomes 0 through TryInt, meaning no
                        // image.
                        imageExists = SISString.TryInt(db.GetSingle("select 1 from t_wxd_qrcode_image where qrcode_type='0'"), 0) == 1;

                        //比较源图片地址和返回的图片地址
                        if (qrCodeUrl.Length > 0 && (!imageExists || wx_qrCodeUrl.Length == 0 || wx_qrCodeUrl.Equals("0") || wx_qrCodeUrl.ToLower() != qrCodeUrl.ToLower()))
                        {
                            //wx_qrCodeUrl信息更新
                            LogWriter.WriteLog("开始下载店铺二维码");
                            //b.保存图片到数据库
                            urlPath = qrCodeUrl;//链接地址
                            WebClient wc1 = new WebClient();
                            // The image is fetched and stored before the saved link is updated, so
                            // if the download or save throws, the old link stays and the next run
                            // tries again.
                            Byte[] picture1 = wc1.DownloadData(urlPath);
                            db.SaveQRCodeToDB(picture1, "0");//店铺二维码
                            //更新源图片地址
                            db.SaveSysParam("wx_qrCodeUrl", "", qrCodeUrl);//titleOld为空表示无条件更新wx_qrCodeUrl参数，否则为判断titleOld与数据库中保存的相同时才更新
                            LogWriter.WriteLog("下载店铺二维码结束");
                        }
                        //比较源图片地址和返回的图片地址
                        imageExists = false;
                        imageExists = SISString.TryInt(db.GetSingle("select 1 from t_wxd_qrcode_image where qrcode_type='1'"), 0) == 1;
                        if (vipImageUrl.Length > 0 && (!imageExists || wx_vipImageUrl.Length == 0 || wx_vipImageUrl.Equals("0") || wx_vipImageUrl.ToLower() != vipImageUrl.ToLower()))
                        {
                            //wx_vipImageUrl更新
                            LogWriter.WriteLog("开始下载会员绑定二维码");
                            //b.保存图片到数据库
                            urlPath = vipImageUrl;//链接地址
                            WebClient wc2 = new WebClient();
                            Byte[] picture2 = wc2.DownloadData(urlPath);
                            db.SaveQRCodeToDB(picture2, "1");//会员绑定二维码
                            //更新源图片地址
                            db.SaveSysParam("wx_vipImageUrl", "", vipImageUrl);//titleOld为空表示无条件更新wx_vipImageUrl参数，否则为判断titleOld与数据库中保存的相同时才更新
                            LogWriter.WriteLog("下载会员绑定二维码结束");
                        }
                        //比较源图片地址和返回的图片地址
                        imageExists = false;
                        // Type '2' follows the identical test; the three types are checked
                        // independently, so one may download while the others are skipped.
                        imageExists = SISString.TryInt(db.GetSingle("select 1 from t_wxd_qrcode_image where qrcode_type='2'"), 0) == 1;
                        if (rechargeImageUrl.Length > 0 && (!imageExists || wx_rechargeImageUrl.Length == 0 || wx_rechargeImageUrl.Equals("0") || wx_rechargeImageUrl.ToLower() != rechargeImageUrl.ToLower()))
                        {
                            //wx_rechargeImageUrl更新
                            LogWriter.WriteLog("开始下载会员充值定二维码");
                            //b.保存图片到数据库
                            urlPath = rechargeImageUrl;//链接地址
                            WebClient wc3 = new WebClient();
                            Byte[] picture3 = wc3.DownloadData(urlPath);
                            // A failure here leaves types '0' and '1' already saved, because each
                            // kind is stored as soon as it is downloaded.
                            db.SaveQRCodeToDB(picture3, "2");//会员充值定二维码
                            //更新源图片地址
                            db.SaveSysParam("wx_rechargeImageUrl", "", rechargeImageUrl);//titleOld为空表示无条件更新wx_rechargeImageUrl参数，否则为判断titleOld与数据库中保存的相同时才更新
                            LogWriter.WriteLog("下载会员充值定二维码结束");
                        }
                        #endregion
                    }
                    else
                    {
                        strText = "获取商户图片url失败：" + result.message + "(" + result.code.ToString() + ")";
                        // The whole response text is logged so the failing code and message can be
                        // read from the log.
                        LogWriter.WriteLog(strResponseJson);
                        return;
                    }
                }
                catch (Exception e1)
                {
                    string strMsg = "下载失败：" + e1.Message;
                    // WriteErrLog receives the exception object itself; any failure, whether from
                    // the request, JSON access, download or database, ends the task here.
                    LogWriter.WriteErrLog(e1);
                    return;
                }
                #endregion
                // Reached only after the success branch finishes without an exception.
                LogWriter.WriteLog("微小店（或微商店）二维码下载处理结束");
            }));
        }
        #endregion
        #endregion
   }
}
