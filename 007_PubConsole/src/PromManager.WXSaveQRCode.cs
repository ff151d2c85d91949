/*
 * Fetches a shop id from a shop-info service, asks a second service to make a QR code for that
 * shop, downloads the image, stores it in the database and writes it beside the program, and
 * reports the outcome as serialized ResultClass JSON. WXSaveQRCodeRequest needs SpContext to be
 * initialized first. A test flag in the product ini file picks test or production base addresses
 * for both services and the image host. The file also has an MD5 prefix check for files and a
 * wrapper that passes a sync mode on to GetQrCodeImage.
 */
#pragma warning disable 1591
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace PubConsole
{
    public partial class PromManager
    {


        /// <summary>
        /// Returns ResultClass JSON whose ErrorCode is "1" only when the image is downloaded and
        /// SaveQRCodeToDB leaves its out message empty; every other path, exceptions included,
        /// gives "0" with a message.
        /// </summary>
        public string WXSaveQRCodeRequest()
        {
            LogWriter.WriteLog("云二维码下载请求处理开始");
            string ret = "";
            ResultClass res = new ResultClass();
            SpContext sp = SpContext.GetMcContext();
            // Without SParam there is no database helper or product id, so an error is reported
            // and no network work is done.
            if (sp.SParam == null)
            {
                res.ErrorCode = "0";
                res.ErrorMessage = "请先调用类库函数Init初始化！";
                ret = "请先调用类库函数Init初始化！";
            }
            else
            {
                try
                {
                    string iniFile = System.Windows.Forms.Application.StartupPath + "\\" + sp.SParam.ProductId + ".ini";
                    // Test mode is on only when member_code_test reads exactly "true"; a missing
                    // key falls back to "false", which means production.
                    bool testModel = (SIIniFile.GetLocalSysParam("weixin", "member_code_test", "false", iniFile) == "true");
                    // This static setting forces TLS 1.2 for all later connections in the process,
                    // not just these requests.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    GCommonBll commonBll = new GCommonBll(sp.SParam.dbHelper);
                    string post_back=string.Empty;
                    string token = string.Empty;
                    string postUrl = string.Empty;
                    string guid = commonBll.GetSysParm("boss3autoreg_guid");
                    string dogid = commonBll.Getdogid();
                    // The id is built by plain concatenation with no escaping; dog id "A1" and
                    // guid "G9" give dogno "A1_G9".
                    string post = "{\"dogno\":\"" + dogid + "_" + guid + "\"}";

                    if (testModel)
                    {
                        // Each base address comes from appSettings, and a built-in address is used
                        // only when the key is absent.
                        postUrl = (System.Configuration.ConfigurationManager.AppSettings["BossTestUrl"] ?? "http://laoban.retailcloud.example") + "/api/services/app/ShopInfoService/OfflineGetShopInfo";
                    }
                    else
                    {
                        postUrl = (System.Configuration.ConfigurationManager.AppSettings["BossUrl"] ?? "http://boss.retailcloud.example") + "/api/services/app/ShopInfoService/OfflineGetShopInfo";
                    }
                    
                    post_back = MU.HttpReqJson(postUrl, token, post, 10);
                    dynamic result =  JsonConvert.DeserializeObject<dynamic>(post_back);
                    // The inner result object replaces the parsed document, so success and shopid
                    // are read from inside it; if result is missing, dynamic access throws and the
                    // catch reports it.
                    result = result.result;
                    // This early return skips the closing log line.
                    if (!result.success.Value)
                    {
                        ret = "取商户id失败：" + result.message;
                        LogWriter.WriteLog(post_back);
                            
                        res.ErrorCode = "0";
                        res.ErrorMessage = ret;
                        return JsonConvert.SerializeObject(res);
                        
                    }
                    string shopid= result.shopid;

                    LogWriter.WriteLog("PostParm:" + post+"  shopid:"+ shopid);
                    if (testModel)
                    {
                        postUrl = (System.Configuration.ConfigurationManager.AppSettings["AiOnlineTestUrl"] ?? "https://testaionline.retailcloud.example") + "/api/Wechat/SaveQRCode";
                    }
                    else
                    {
                        postUrl = (System.Configuration.ConfigurationManager.AppSettings["AiOnlineUrl"] ?? "https://aionline.retailcloud.example") + "/api/Wechat/SaveQRCode";
                    }
                    // The shop id is sent as both shopid and scene.
                    post = "{ \"shopid\":\""+ shopid + "\", \"scene\":\""+ shopid + "\"}";

                    post_back = MU.HttpReqJson(postUrl, token, post, 10);
                    result = JsonConvert.DeserializeObject<dynamic>(post_back);
                    // This reply carries isSuccess at the top level, not under result, and the
                    // image name under data.qrFileName is fetched from /Images/ on the same host.
                    if (result.isSuccess.Value)
                    {
                        string qrCodeUrl = string.Empty;
                        if (testModel)
                        {
                            qrCodeUrl = (System.Configuration.ConfigurationManager.AppSettings["AiOnlineTestUrl"] ?? "https://testaionline.retailcloud.example") + "/Images/" + result.data.qrFileName.Value;
                        }
                        else
                        {
                            qrCodeUrl = (System.Configuration.ConfigurationManager.AppSettings["AiOnlineUrl"] ?? "https://aionline.retailcloud.example") + "/Images/" + result.data.qrFileName.Value;
                        }
                        byte[] responseByte;
                        using (WebClient client = new WebClient())
                        {
                            responseByte = client.DownloadData(qrCodeUrl);
                        }
                        // The bytes are stored before they are decoded, so a response that is not
                        // an image is still saved, then Image.FromStream throws and the catch
                        // reports failure.
                        commonBll.SaveQRCodeToDB(responseByte,out ret);
                        using (MemoryStream ms = new MemoryStream(responseByte))
                        using (Image image = Image.FromStream(ms))
                        {
                            if (guid == "")
                            {
                                guid = "yunQrCode";
                            }
                            // The file goes to the current directory, not the startup path; any
                            // existing file is deleted first. Image.Save with only a path keeps
                            // the decoded image's own format, whatever the .jpg extension says.
                            string newFilePath = Path.Combine(Environment.CurrentDirectory, guid + ".jpg");
                            if (File.Exists(newFilePath)) { File.Delete(newFilePath); }
                            image.Save(newFilePath);
                        }

                        // Here ret holds SaveQRCodeToDB's out message, and empty means the save
                        // succeeded.
                        if (string.IsNullOrEmpty(ret))
                        {
                            ret = "下载成功！";
                            res.ErrorCode = "1";
                            res.ErrorMessage = ret;
                        }
                        else
                        {
                            res.ErrorCode = "0";
                            res.ErrorMessage = ret;
                        }
                    }
                    else
                    {
                        ret = "请求Url返回值失败!";
                        res.ErrorCode = "0";
                        res.ErrorMessage = ret;
                    }
                   
                }
                catch (Exception err)
                {
                    ret = "下载失败：" + err.Message;
                    LogWriter.WriteErrLog(err);
                    res.ErrorCode = "0";
                    res.ErrorMessage = ret;
                }
            }
            LogWriter.WriteLog("云二维码下载请求处理结束");
            return JsonConvert.SerializeObject(res);
        }

        /// <summary>
        /// Returns true only when the expected hash has at least 16 characters and the file's
        /// upper-case hex MD5 starts with it; any exception gives false.
        /// </summary>
        public bool CheckFileMd5(string filePath, string checkMd5)
        {
            bool ret = false;
            try
            {
                // Upper-casing the expected value makes the match case-insensitive, and values of
                // 15 characters or fewer return false without opening the file.
                string checkMd52 = SISString.TryStr(checkMd5).ToUpper();
                if (checkMd52.Length > 15)
                {
                    FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);  //计算指定Stream 对象的哈希值
                    string Md5Result = BitConverter.ToString(retVal);
                    // BitConverter gives pairs such as "0A-1B"; removing the dashes leaves the
                    // 32-character digest.
                    Md5Result = Md5Result.Replace("-", "").ToUpper();
                    file.Close();

                    // Only a prefix has to match, so a correct 16-character start passes, while
                    // anything longer than 32 characters can never match.
                    if (Md5Result.Length > 15 && Md5Result.StartsWith(checkMd52, StringComparison.Ordinal))
                    {
                        ret = true;
                    }
                }
            }
            catch { }
            return ret;

        }
        /// <param name="onlineGet">1：以在线同步，0:离线同步</param>
        public void SyncGetQrCodeImage(string onlineGet = "0")
        {
            // The mode string is passed on unchanged.
            GetQrCodeImage(onlineGet);
        }
    }
}
