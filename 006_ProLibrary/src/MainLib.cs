/*
 * Fetches a login QR code image through QrLoginMain, stores it as a JPEG named LQCodeFile plus a
 * yyMMddHHmmss stamp in the app directory, and then polls for the scan result. GetQrCodeImage
 * first tries to reuse the image path recorded under app_env/fileName in pubProm.ini while its
 * stamp is at most 120 seconds old. Otherwise it requests a new image, saves it, and writes
 * fileName, extReq and reqRate back to the ini so the next call can reuse them. The caller then
 * calls LoopRet repeatedly. ErrorCode "2" means poll again, "0" means failure, and a JSON object
 * carrying openId means the scan succeeded.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Web;
using JalviNo.QrLogin.Client;

namespace ProLibrary
{
    [Guid("6d9ce419-c01d-45c4-b481-9aa13c1cf889")]
    public partial class MainLib
    {
        public string GetQrCodeImage(string appDir, string productShortName, string branchNo, string posId, string dogId, string strIsPos, string onlineGet = "0")
        {
            ResultClass retObj = new ResultClass();
            try
            {
                // A null or empty appDir only skips the log directory here. Path.Combine below
                // then throws on null, and the outer catch turns that into ErrorCode "0".
                if (!String.IsNullOrEmpty(appDir)) { LogWriter.appDir = appDir; }
                LogWriter.WriteLog("类库文件ProLibrary版本号：" + LogWriter.libVer);
                string qrFileName;  //返回二维码图片，优先获取前一次机器人返回，如果有未过期的，优先使用免请求
                string dateSignStr = DateTime.Now.ToString("yyMMddHHmmss");
                string localFileName = "";
                string pubPromFile = Path.Combine(appDir, "pubProm.ini");
                // With onlineGet "0" a recent cached image may be returned. Any other value
                // deletes every cached image and forces a new request.
                if (onlineGet == "0")
                {
                    try
                    {
                        localFileName = SIIniFile.GetLocalSysParam("app_env", "fileName", "", pubPromFile);
                        if (localFileName.Length > 0)
                        {
                            if (localFileName.IndexOf("LQCodeFile") >= 0)
                            {
                                // The stamp is taken from the text after LQCodeFile with the
                                // extension removed. Twelve digits yyMMddHHmmss are rebuilt as
                                // "20yy-MM-dd HH:mm:ss", so the century is always assumed to be
                                // 20.
                                string timeStamp = localFileName.Substring(localFileName.IndexOf("LQCodeFile"));
                                timeStamp = timeStamp.Replace(".jpg", "");
                                timeStamp = timeStamp.Replace("LQCodeFile", "");
                                // When fewer than 12 digits follow the prefix, no age check runs
                                // and the recorded file is reused as is.
                                if (timeStamp.Length >= 12)
                                {
                                    DateTime lastDateTime = Convert.ToDateTime("20" + timeStamp.Substring(0, 2) + "-" + timeStamp.Substring(2, 2) + "-" + timeStamp.Substring(4, 2) + " " + timeStamp.Substring(6, 2) + ":" + timeStamp.Substring(8, 2) + ":" + timeStamp.Substring(10, 2));
                                    TimeSpan ts = DateTime.Now - lastDateTime;
                                    // The cached image expires after 120 seconds. Clearing
                                    // localFileName sends control to a new request further down.
                                    if (ts.TotalSeconds > 120) //如果已超过120秒，不使用之前的返回结果，重新请求
                                    {
                                        localFileName = "";
                                    }
                                }
                            }
                        }

                        // Old images are only cleaned up here when a still-valid file is being
                        // reused. Every other LQCodeFile*.jpg is removed, compared
                        // case-insensitively against the full path stored at the end of the
                        // method.
                        string[] filesList = Directory.GetFiles(appDir, "LQCodeFile*.jpg");
                        if (filesList.Length > 0 && localFileName.Length > 0)
                        {
                            foreach (string fileItem in filesList)
                            {
                                if (fileItem.ToLower() != localFileName.ToLower())
                                {
                                    try
                                    {
                                        if (File.Exists(fileItem))
                                        {
                                            File.Delete(fileItem);
                                        }
                                    }
                                    catch (Exception exDel)
                                    {
                                        // A file that cannot be deleted is only logged, and the
                                        // loop moves on to the remaining files.
                                        LogWriter.WriteLog("删除过期二维码图片" + fileItem + "出错:" + exDel.Message);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // A forced refresh deletes every cached image before requesting a new one.
                    string[] filesList = Directory.GetFiles(appDir, "LQCodeFile*.jpg");
                    if (filesList.Length > 0)
                    {
                        foreach (string fileItem in filesList)
                        {
                            try
                            {
                                if (File.Exists(fileItem))
                                {
                                    File.Delete(fileItem);
                                }
                            }
                            catch (Exception exDel)
                            {
                                LogWriter.WriteLog("删除过期二维码图片" + fileItem + "出错:" + exDel.Message);
                            }
                        }
                    }
                }

                qrCodeInfo qrInfo = null;
                string retQrCode = "";
                // The reuse path returns the extReq and reqRate last saved in the ini. When they
                // are absent, the defaults "0" and "3000" (milliseconds) are used.
                if (localFileName.Length > 0)
                {
                    qrInfo = new qrCodeInfo();
                    qrInfo.fileName = localFileName;
                    qrInfo.err = "";
                    qrInfo.extReq = SIIniFile.GetLocalSysParam("app_env", "extReq", "0", pubPromFile);
                    qrInfo.reqRate = SIIniFile.GetLocalSysParam("app_env", "reqRate", "3000", pubPromFile);
                    retQrCode = JsonConvert.SerializeObject(qrInfo);
                    LogWriter.WriteLog("本地已找到未过期的二维码图片，直接返回...");
                    return retQrCode;
                }
                // The stamp is taken again so that the file name records when the request was
                // made, not when the method was entered.
                dateSignStr = DateTime.Now.ToString("yyMMddHHmmss");
                qrFileName = "LQCodeFile" + dateSignStr + ".jpg";
                LogWriter.WriteLog("获取二维码图片，开始...");
                LogWriter.WriteLog(qrFileName);

                bool isAppLogin = false;
                // Only the exact string "1" turns on app login mode.
                if (strIsPos == "1") { isAppLogin = true; }
                bool extReq = false;
                int reqrate = 3;
                string err = "";
                // err, reqrate (in seconds, 3 by default) and extReq are filled in through ref
                // parameters by the call.
                Image qrImg = JalviNo.QrLogin.Client.QrLoginMain.Instance.Qr(dogId, branchNo, posId, productShortName, ref err, ref reqrate, ref extReq, isAppLogin, 200);
                LogWriter.WriteLog("获取二维码图片，结束...");
                // Any error text counts as failure even if an image came back. Clearing fileName
                // in the ini stops the next call from reusing an older image.
                if (!String.IsNullOrEmpty(err) && err.Length > 0)
                {
                    retObj.ErrorCode = "0";
                    retObj.ErrorMessage = "获取二维码图片失败:" + err;
                    LogWriter.WriteLog(retObj.ErrorMessage);
                    SIIniFile.SetLocalSysParam("app_env", "fileName", "", pubPromFile);
                    return JsonConvert.SerializeObject(retObj);
                }
                if (qrImg == null)
                {
                    retObj.ErrorCode = "0";
                    retObj.ErrorMessage = "获取二维码图片失败:返回的图片数据为空！";
                    LogWriter.WriteLog(retObj.ErrorMessage);
                    SIIniFile.SetLocalSysParam("app_env", "fileName", "", pubPromFile);
                    return JsonConvert.SerializeObject(retObj);
                }
                qrFileName = Path.Combine(appDir, qrFileName);
                // Two requests within the same second produce the same name, so an existing file
                // is removed before saving.
                if (File.Exists(qrFileName))
                {
                    File.Delete(qrFileName);
                }
                try
                {
                    qrImg.Save(qrFileName, ImageFormat.Jpeg);
                }
                finally
                {
                    // The image is disposed even when Save throws, and the exception still reaches
                    // the outer catch.
                    qrImg.Dispose();
                }
                qrInfo = new qrCodeInfo();
                qrInfo.err = err;

                // reqrate is converted from seconds to milliseconds. For example, 5 becomes
                // "5000", while 0 or a negative value falls back to 3 and gives "3000", which
                // matches the ini default above.
                if(reqrate <= 0) { reqrate = 3; }
                qrInfo.reqRate = (reqrate*1000).ToString();
                if (extReq) { qrInfo.extReq = "1"; } else { qrInfo.extReq = "0"; }

                qrInfo.fileName = qrFileName;

                // Saving all three values makes them available to the reuse path for the next 120
                // seconds.
                SIIniFile.SetLocalSysParam("app_env", "fileName", qrInfo.fileName, pubPromFile);
                SIIniFile.SetLocalSysParam("app_env", "extReq", qrInfo.extReq, pubPromFile);
                SIIniFile.SetLocalSysParam("app_env", "reqRate", qrInfo.reqRate, pubPromFile);

                retQrCode = JsonConvert.SerializeObject(qrInfo);
                return retQrCode;


            }
            catch (Exception ex)
            {
                // An unexpected exception is reported with ErrorCode "0", the same code used for
                // failed image requests.
                retObj.ErrorCode = "0";
                retObj.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(retObj);
        }

        public string LoopRet(string branchNo, string operId, string operName)
        {
            ResultClass retObj = new ResultClass();
            try
            {
                LogWriter.WriteLog("查询扫码结果，开始...");
                // Each call is one poll. An empty result means nobody has scanned yet, not that an
                // error occurred.
                string cbody = JalviNo.QrLogin.Client.QrLoginMain.Instance.LoopRet(branchNo, operId, operName);
                cbody = SISString.TryStr(cbody, "");
                if (cbody == "")
                {
                    // Code "2" tells the caller to keep polling rather than give up.
                    retObj.ErrorCode = "2";
                    retObj.ErrorMessage = "本次未查询到扫码结果，等待下一轮轮询！";
                    LogWriter.WriteLog(retObj.ErrorMessage);
                    return JsonConvert.SerializeObject(retObj);
                }
                Response ret = new Response();
                // msg holds a second JSON document, which is the scanned user's WxUserInfo.
                ret = JsonConvert.DeserializeObject<Response>(cbody);
                if (ret.success && !String.IsNullOrEmpty(ret.msg))
                {
                    WxUserInfo rBody = new WxUserInfo();
                    rBody = JsonConvert.DeserializeObject<WxUserInfo>(ret.msg);
                    // Only the openId is passed back to the caller. If msg parses without an
                    // openId, control falls past this block and returns the default retObj at the
                    // end.
                    if (rBody != null && SISString.TryStr(rBody.openId, "").Length > 0)
                    {
                        //扫码成功
                        LogWriter.WriteLog("查询扫码结果，结束...");
                        qrUserInfo retInfo = new qrUserInfo();
                        retInfo.openId = SISString.TryStr(rBody.openId, "");
                        string retBody = JsonConvert.SerializeObject(retInfo);
                        return retBody;
                    }
                }
                else
                {
                    // A response with success set to false, or with an empty msg, also counts as
                    // "poll again". An empty msg leaves ErrorMessage empty.
                    string msg = SISString.TryStr(ret.msg);
                    retObj.ErrorCode = "2";
                    if (msg.Length > 0)
                        retObj.ErrorMessage = "查询结果返回错误：" + msg + "，等待下一轮轮询！";
                    else
                        retObj.ErrorMessage = "";
                    LogWriter.WriteLog(retObj.ErrorMessage);
                    return JsonConvert.SerializeObject(retObj);

                }

            }
            catch (Exception ex)
            {
                // A deserialization failure or a client exception ends polling with ErrorCode "0"
                // instead of "2".
                retObj.ErrorCode = "0";
                retObj.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(retObj);
        }
    }
}
