/*
 * Starts a background task that looks up a shop id from the dongle id and guid, then asks a QR
 * service to create a code for that shop. It downloads the resulting image, writes it as a jpg in
 * the current directory and stores the raw bytes in the SQL database. The method returns as soon
 * as the task starts, so results and errors reach only the log. The test flag picks either the
 * test or the production host for every request.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using JalviNo.QrLogin.Client;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using ThoughtWorks.QRCode.Codec;
using ProLibraryAES;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Web;

namespace ProLibrary
{
    public partial class MainLib
    {
        /// <summary>
        /// 微信商户码生成并下载保存二维码为jpg，存数据库
        /// </summary>
        public void WXSaveQRCodeRequest(string servername, string database, string logid, string logpass, string strTest, string guid, string dogid)
        {
            #region 默认异步方式执行
            // The task is neither awaited nor returned, so callers cannot learn when the download
            // ends or whether it failed.
            var task = Task.Factory.StartNew(() =>
            {
                LogWriter.WriteLog("类库文件ProLibrary版本号：" + LogWriter.libVer);
                LogWriter.WriteLog("云二维码下载请求处理开始");
                ResultClass myResult = new ResultClass();
                try
                {
                    // Only the exact lowercase string "true" selects the test hosts; "True" or
                    // null selects production.
                    bool isTest = strTest == "true";
                    // This setting is process-wide, so every later HTTPS call in the process is
                    // limited to TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    String strPost = String.Empty;
                    String shopid = String.Empty;
                    String headerJsonStr = String.Empty;
                    String strUrl = string.Empty;

                    //取商户shopid
                    string postvalue = "{\"dogno\":\"" + dogid + "_" + guid + "\"}";
                    if (isTest)
                    {
                        strUrl = ServiceUrl.Of("http://shop-test.example/api/services/app/ShopInfoService/OfflineGetShopInfo");
                    }
                    else
                    {
                        strUrl = ServiceUrl.Of("http://shop.example/api/services/app/ShopInfoService/OfflineGetShopInfo");
                    }
                    // The body is built by string concatenation; for example, dogid D1 and guid G1
                    // post {"dogno":"D1_G1"}.
                    strPost = MU.HttpReqJson(strUrl, headerJsonStr, postvalue, 10);
                    dynamic resultJson = JsonConvert.DeserializeObject(strPost);
                    // If the reply lacks result or success, the dynamic access throws and the
                    // outer catch logs it.
                    if (resultJson.result.success.Value)
                    {
                        shopid = resultJson.result.shopid;
                    }
                    else
                    {
                        strPost = "取商户id失败：" + resultJson.result.message;
                        LogWriter.WriteLog(strPost);
                        // Returning here skips the closing log line, so a failed lookup ends the
                        // log with only this message.
                        return;
                    }
                    LogWriter.WriteLog("PostParm:" + postvalue + "  shopid:" + shopid);
                    if (isTest)
                    {
                        strUrl = ServiceUrl.Of("https://qr-test.example/api/Wechat/SaveQRCode");
                    }
                    else
                    {
                        strUrl = ServiceUrl.Of("https://qr.example/api/Wechat/SaveQRCode");
                    }

                    // The shop id fills both fields, so the QR code's scene is the shop id itself.
                    postvalue = "{ \"shopid\":\"" + shopid + "\", \"scene\":\"" + shopid + "\"}";
                    strPost = MU.HttpReqJson(strUrl, headerJsonStr, postvalue, 10);
                    resultJson = JsonConvert.DeserializeObject(strPost);
                    // A reply with isSuccess false is dropped without any log entry.
                    if (resultJson.isSuccess.Value)
                    {
                        string imgUrl = string.Empty;
                        if (isTest)
                        {
                            // The file name from the reply is appended to the image base URL, so
                            // "abc.jpg" becomes a path under Images/.
                            imgUrl = ServiceUrl.Of("https://qr-test.example/Images/") + resultJson.data.qrFileName.Value;
                        }
                        else
                        {
                            imgUrl = ServiceUrl.Of("https://qr.example/Images/") + resultJson.data.qrFileName.Value;
                        }
                         
                        byte[] bytes;
                        using (WebClient client = new WebClient())
                        {
                            bytes = client.DownloadData(imgUrl);
                        }

                        using (MemoryStream stream = new MemoryStream(bytes))
                        using (Image outputImg = Image.FromStream(stream))
                        {

                        // An empty guid makes the file yunQrCode.jpg, but the lookup above already
                        // posted the empty guid.
                        if (guid == "")
                        {
                            guid = "yunQrCode";
                        }

                        // The location depends on the process working directory, not on where the
                        // library is installed.
                        String fileName = Path.Combine(Environment.CurrentDirectory, guid + ".jpg");
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                        // Save with only a file name keeps the downloaded image's own format,
                        // whatever the .jpg extension says.
                        outputImg.Save(fileName);
                        }

                        dbHelper dbh = new dbHelper();
                        dbh.connectstring = dbh.GetConnectString(servername, database, logid, logpass);
                        // The database gets the downloaded bytes, not the re-saved file.
                        dbh.SaveQRCodeToDB(bytes);
                    }

                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
                LogWriter.WriteLog("云二维码下载请求处理结束");
            });
            #endregion
        }

    }
}
