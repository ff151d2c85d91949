/*
 * Exposes QR-code login and Yunke database-update operations on PromManager to a POS client; every
 * method depends on SpContext.GetMcContext().SParam already being set. GetQrCodeImage returns a
 * JSON qrCodeInfo naming a QR image on disk. It reuses the image recorded in pubProm.ini while
 * that image is at most 120 seconds old, and otherwise asks QrLoginMain for a new one and records
 * its path, extReq and reqRate. LoopRet is then polled to learn whether the code was scanned and
 * returns the scanner's openId. YunkeUpdateRequest runs YunkeAutoUpdate in the background, which
 * compares local, database and online version numbers, downloads and extracts yunke_db.zip, runs
 * its SQL batches and stores the new version. YunkeDBUpload posts chosen files to the update
 * center through UploadFileForYunke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using System.Drawing.Imaging;

using System.Net;
using JalviNo.QrLogin.Client;
using Newtonsoft.Json;
using System.Threading.Tasks;
using ThoughtWorks.QRCode.Codec;
using System.Web;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Data.SqlClient;


namespace PubConsole
{
    /// <summary>
    /// POS服务端的公共接口类
    /// </summary>
    public partial class PromManager
    {
        /// <summary>
        /// 获取微信二维码
        /// </summary>
        /// <returns>返回状态</returns>
        public string GetQrCodeImage(string onlineGet = "0")
        {
            // Returned on every failure path with ErrorCode "0"; the success paths return a
            // serialized qrCodeInfo instead, so the caller tells them apart by the JSON shape.
            ResultClass resultObj = new ResultClass();
            try
            {
                SpContext pubContext = SpContext.GetMcContext();
                if (pubContext.SParam == null)
                {
                    resultObj.ErrorCode = "0";
                    resultObj.ErrorMessage = "请先调用类库函数Init初始化！";
                    return JsonConvert.SerializeObject(resultObj);
                }

                string fpath = string.Empty;
                // The images and pubProm.ini both live in AppDir, or in the startup folder when
                // AppDir is empty.
                fpath = SISString.TryStr(pubContext.SParam.AppDir, "");
                if (fpath == "")
                {
                    fpath = Application.StartupPath;
                }

                string now = System.DateTime.Now.ToString("yyMMddHHmmss");

                string fName = "";
                // pubProm.ini keeps fileName, extReq and reqRate in section app_env between calls,
                // so a cached image can be returned with the same settings it was issued with.
                string iniFn = System.IO.Path.Combine(fpath, "pubProm.ini");
                //本地有未过期的文件先返回
                if (onlineGet == "0")
                {
                    // Only in the default "0" mode can a cached image be reused. Any exception in
                    // this block is swallowed, so fName keeps whatever value it held when the
                    // exception occurred.
                    try
                    {
                        // The value stored here is the full path written below, so the marker is
                        // searched for rather than expected at the start.
                        fName = SIIniFile.GetLocalSysParam("app_env", "fileName", "", iniFn);

                        if (fName.Length > 0 && fName.IndexOf("LQCodeFile") >= 0)
                        {
                            //该文件将过期
                            string nowT = fName.Substring(fName.IndexOf("LQCodeFile"));
                            nowT = nowT.Replace(".jpg", "");
                            nowT = nowT.Replace("LQCodeFile", "");

                            //6位年月日、2位时、2位分、2位秒
                            //比如：200922184605 表示20年9月22日18:46:05
                            if (nowT.Length >= 12)
                            {
                                DateTime dNow = Convert.ToDateTime("20" + nowT.Substring(0, 2) + "-" + nowT.Substring(2, 2) + "-" + nowT.Substring(4, 2) + " " + nowT.Substring(6, 2) + ":" + nowT.Substring(8, 2) + ":" + nowT.Substring(10, 2));
                                // Example: a file stamped 18:46:05 checked at 18:48:10 is 125
                                // seconds old, which is more than 120, so fName is cleared and a
                                // new image is fetched.
                                TimeSpan ts = System.DateTime.Now - dNow;
                                if (ts.TotalSeconds > 120)
                                {
                                    fName = "";
                                }
                            }
                        }

                        //清理老的jpg
                        string[] LQCodes = System.IO.Directory.GetFiles(fpath, "LQCodeFile*.jpg");
                        // Old images are deleted here only when a reusable file was found, and
                        // that file is spared; the comparison ignores case because the two path
                        // strings come from different sources.
                        if (LQCodes.Length > 0 && fName.Length > 0)
                        {
                            foreach (string file in LQCodes)
                            {
                                if (file.ToLower() != fName.ToLower())
                                {
                                    try
                                    {
                                        if (System.IO.File.Exists(file))
                                        {
                                            System.IO.File.Delete(file);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogWriter.WriteLog("删除过期二维码图片" + file + "出错:" + ex.Message);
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
                    //清理老的jpg
                    string[] LQCodes = System.IO.Directory.GetFiles(fpath, "LQCodeFile*.jpg");
                    // When a fresh code is requested, every earlier LQCodeFile*.jpg is deleted, so
                    // only the new image remains.
                    if (LQCodes.Length > 0)
                    {
                        foreach (string file in LQCodes)
                        {                         
                            try
                            {
                                if (System.IO.File.Exists(file))
                                {
                                    System.IO.File.Delete(file);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogWriter.WriteLog("删除过期二维码图片" + file + "出错:" + ex.Message);
                            }                             
                            
                        }
                    }
                }

                qrCodeInfo qrInfo = null;
                string postStr = "";
                //返回本地的
                if (fName.Length > 0)
                {
                    // The cached reply is rebuilt from the ini; missing keys fall back to "0" and
                    // "3000", the same values a new request produces by default.
                    qrInfo = new qrCodeInfo();
                    qrInfo.fileName = fName;
                    qrInfo.err = "";
                    qrInfo.extReq = SIIniFile.GetLocalSysParam("app_env", "extReq", "0", iniFn);
                    qrInfo.reqRate = SIIniFile.GetLocalSysParam("app_env", "reqRate", "3000", iniFn);

                    postStr = JsonConvert.SerializeObject(qrInfo);
                    LogWriter.WriteLog("本地已找到未过期的二维码图片，直接返回...");
                    return postStr;
                }

                // A fresh timestamp names the new file; it only becomes a full path below, after
                // the server call succeeds.
                now = System.DateTime.Now.ToString("yyMMddHHmmss");
                fName = "LQCodeFile" + now + ".jpg";

                LogWriter.WriteLog("获取二维码图片，开始...");
                LogWriter.WriteLog(fName, true);

                string md5Key, shortName, posCode, ProductId, shopid;
                md5Key = ""; shortName = "";  posCode = ""; ProductId = ""; shopid = "";

                // The short name comes from SParam, or from the database through GetProductInfo
                // when SParam has none; an empty result stops the request.
                shortName = SISString.TryStr(pubContext.SParam.ProductShortName, "");
                GCommonBll gBll = new GCommonBll(pubContext.SParam.dbHelper);
                if (shortName == "")
                {                    
                    gBll.GetProductInfo(out ProductId, out shortName);

                    if (string.IsNullOrEmpty(shortName))
                    {
                        resultObj.ErrorCode = "0";
                        resultObj.ErrorMessage = "产品简称为空，获取二维码失败！";
                        LogWriter.WriteLog(resultObj.ErrorMessage);
                        return JsonConvert.SerializeObject(resultObj);
                    }
                }
                // posCode may be empty, while an empty shopid or md5Key aborts.
                posCode = SISString.TryStr(pubContext.SParam.PosId, "");
                shopid = SISString.TryStr(pubContext.SParam.BranchNo, "");
                if (shopid == "")
                {
                    resultObj.ErrorCode = "0";
                    resultObj.ErrorMessage = "分店编码为空，获取二维码失败！";
                    LogWriter.WriteLog(resultObj.ErrorMessage);
                    return JsonConvert.SerializeObject(resultObj);
                }

                md5Key = SISString.TryStr(pubContext.SParam.DogId, "");
                if (md5Key == "")
                {
                    resultObj.ErrorCode = "0";
                    resultObj.ErrorMessage = "锁号为空，获取二维码失败！";
                    LogWriter.WriteLog(resultObj.ErrorMessage);
                    return JsonConvert.SerializeObject(resultObj);
                }

                // isPos is true only when IsPOS is exactly "1".
                bool isPos = (SISString.TryStr(pubContext.SParam.IsPOS, "0")) == "1";              
               
                // These defaults are passed by ref, so Qr can overwrite both the polling interval
                // and the extReq flag.
                bool extRqs = false; int minReqRate = 3;
                string err = "";
                Image image = QrLoginMain.Instance.Qr(md5Key, shopid, posCode, shortName, ref err, ref minReqRate, ref extRqs, isPos, 200);
                LogWriter.WriteLog("获取二维码图片，结束...");

                // err is checked before image. On either failure, the ini fileName is blanked so a
                // later call does not hand out the previous image.
                if (!string.IsNullOrEmpty(err) && err.Length > 0)
                {
                    resultObj.ErrorCode = "0";
                    resultObj.ErrorMessage = "获取二维码图片失败:" + err;
                    if (image != null)
                    {
                        image.Dispose();
                    }
                    LogWriter.WriteLog(resultObj.ErrorMessage);
                    SIIniFile.SetLocalSysParam("app_env", "fileName", "", iniFn);
                    return JsonConvert.SerializeObject(resultObj);
                }

                if (image == null)
                {
                    resultObj.ErrorCode = "0";
                    resultObj.ErrorMessage = "获取二维码图片失败:返回的图片数据为空！";
                    LogWriter.WriteLog(resultObj.ErrorMessage);
                    SIIniFile.SetLocalSysParam("app_env", "fileName", "", iniFn);
                    return JsonConvert.SerializeObject(resultObj);
                }

                fName = System.IO.Path.Combine(fpath, fName);

                // Two requests in the same second produce the same name, so the existing file is
                // removed first.
                if (System.IO.File.Exists(fName))
                    System.IO.File.Delete(fName);

                try
                {
                    // The finally block disposes the image even if Save throws; the exception then
                    // reaches the outer catch.
                    image.Save(fName, ImageFormat.Jpeg);
                }
                finally
                {
                    image.Dispose();
                }

                qrInfo = new qrCodeInfo();
                qrInfo.err = err;

                // Qr reports the interval in seconds; a non-positive value becomes 3, and the
                // string is in milliseconds, e.g. 3 gives "3000".
                if (minReqRate <= 0)
                {
                    minReqRate = 3;
                }
                qrInfo.reqRate = (minReqRate * 1000).ToString();

                if (extRqs)
                {
                    qrInfo.extReq = "1";
                }
                else
                {
                    qrInfo.extReq = "0";
                }
                qrInfo.fileName = fName;

                // The full path is stored, and the next "0" call reads it back and ages it by the
                // timestamp in its name.
                SIIniFile.SetLocalSysParam("app_env", "fileName", qrInfo.fileName, iniFn);
                SIIniFile.SetLocalSysParam("app_env", "extReq", qrInfo.extReq, iniFn);
                SIIniFile.SetLocalSysParam("app_env", "reqRate", qrInfo.reqRate, iniFn);

                postStr = JsonConvert.SerializeObject(qrInfo);
                return postStr;
            }
            catch (Exception ex)
            {
                // Any unexpected exception is reported with ErrorCode "0" and the exception
                // message.
                resultObj.ErrorCode = "0";
                resultObj.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }

            return JsonConvert.SerializeObject(resultObj);
        }


        /// <summary>
        /// 轮询结果
        /// </summary>
        /// <returns></returns>
        public string LoopRet(string operId, string operName)
        {
            // ErrorCode "0" marks a hard failure; "2" tells the caller to poll again.
            ResultClass oResult = new ResultClass();
            try
            {
                SpContext pubContext = SpContext.GetMcContext();
                if (pubContext.SParam == null)
                {
                    oResult.ErrorCode = "0";
                    oResult.ErrorMessage = "请先调用类库函数Init初始化！";
                    return JsonConvert.SerializeObject(oResult);
                }

                LogWriter.WriteLog("查询扫码结果，开始...");

                string shopid = "";
                GCommonBll gBll = new GCommonBll(pubContext.SParam.dbHelper);
                shopid = SISString.TryStr(pubContext.SParam.BranchNo, "");
                if (shopid == "")
                {
                    oResult.ErrorCode = "0";
                    oResult.ErrorMessage = "分店编码为空，查询扫码结果失败！";
                    LogWriter.WriteLog(oResult.ErrorMessage);
                    return JsonConvert.SerializeObject(oResult);
                }
          

                // An empty reply means nobody has scanned yet, which is reported as "2" rather
                // than as an error.
                string retStr = QrLoginMain.Instance.LoopRet(shopid, operId, operName);
                retStr = SISString.TryStr(retStr, "");
                if (retStr == "")
                {
                    oResult.ErrorCode = "2";
                    oResult.ErrorMessage = "本次未查询到扫码结果，等待下一轮轮询！";
                    LogWriter.WriteLog(oResult.ErrorMessage);
                    return JsonConvert.SerializeObject(oResult);
                }

                Response response = new Response();
                // Response.msg itself holds a JSON string, deserialized again below into
                // WxUserInfo.
                response = JsonConvert.DeserializeObject<Response>(retStr);

                if (response.success && !string.IsNullOrEmpty(response.msg))
                {
                    WxUserInfo wxUserInfo = new WxUserInfo();
                    wxUserInfo = JsonConvert.DeserializeObject<WxUserInfo>(response.msg);

                    // Only openId is passed back to the caller; the other fields of WxUserInfo are
                    // dropped.
                    if (wxUserInfo != null && SISString.TryStr(wxUserInfo.openId, "").Length > 0)
                    {
                        LogWriter.WriteLog("查询扫码结果，结束...");

                        qrUserInfo qrUser = new qrUserInfo();
                        qrUser.openId = SISString.TryStr(wxUserInfo.openId, "");
                        string postStr = JsonConvert.SerializeObject(qrUser);
                        return postStr;
                    }
                }
                else
                {
                    // This branch covers an unsuccessful response and also a successful one with
                    // an empty msg. Both return "2", so polling continues even after a server-side
                    // error; an empty msg yields an empty ErrorMessage.
                    string errInfo = SISString.TryStr(response.msg);
                    oResult.ErrorCode = "2";
                    if (errInfo.Length > 0)
                    {
                        oResult.ErrorMessage = "查询结果返回错误：" + errInfo + "，等待下一轮轮询！";
                    }
                    else
                    {
                        oResult.ErrorMessage = "";
                    }                    

                    LogWriter.WriteLog(oResult.ErrorMessage);

                    return JsonConvert.SerializeObject(oResult);
                }     

               
            }
            catch (Exception ex)
            {
                oResult.ErrorCode = "0";
                oResult.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }

            // Reached after an exception, and also when a successful response carries no openId;
            // in the latter case oResult holds only the values it was constructed with.
            return JsonConvert.SerializeObject(oResult);
        }

        /// <summary>
        /// 云客升级请求
        /// </summary>
        public void YunkeUpdateRequest()
        {
            // Fire-and-forget: the caller returns at once, and YunkeAutoUpdate logs its own
            // exceptions.
            Task.Factory.StartNew(() =>
            {
                LogWriter.WriteLog("云客升级处理开始");
                YunkeAutoUpdate();
                LogWriter.WriteLog("云客升级处理结束");
            });
        }

        /// <summary>
        /// Steps run in order: make sure the mini-program QR image exists, sync boss3_shopid,
        /// compare versions, then download, extract and run the scripts, and finally record the new
        /// version. Any exception inside the try aborts the remaining steps and is only logged.
        /// </summary>
        private void YunkeAutoUpdate()
        {
            SpContext pubContext = SpContext.GetMcContext();
            if (pubContext.SParam == null)
            {
                return;
            }
            string path = string.Empty;                   
            path = SISString.TryStr(pubContext.SParam.AppDir, "");
            if (path.Length == 0)
            {
                path = Application.StartupPath;
            }

            try
            {
                GCommonBll gBll = new GCommonBll(pubContext.SParam.dbHelper);

                // This ini is read from the startup folder, not from AppDir; its
                // weixin/member_code_test value "true" switches on test mode.
                string iniFn = Application.StartupPath + "\\" + pubContext.SParam.ProductId + ".ini";
                bool testMode = SIIniFile.GetLocalSysParam("weixin", "member_code_test", "false", iniFn) == "true";                

                // A guid longer than one character names an image file in the current working
                // directory, fetched from the database as type "3" when it is missing.
                string qrGuid = gBll.GetSysParm("boss3autoreg_guid");
                if (qrGuid.Length > 1)
                {
                    string nRqImgStr = Path.Combine(System.Environment.CurrentDirectory, qrGuid + ".jpg");
                    if (!File.Exists(nRqImgStr))
                    {
                        string rest = DownLoadQRCodeFromDb(nRqImgStr, "3");

                        // DownLoadQRCodeFromDb returns "下载成功！" on success, so any other non-empty
                        // text is a failure message.
                        if (!string.IsNullOrEmpty(rest) && rest != "下载成功！")
                        {
                            LogWriter.WriteLog("从数据库下载云客小程序二维码图片失败:" + rest);
                        }
                    }
                }

                string dogId = gBll.Getdogid();
                string bossHelpShopid = GetBossHelpShopid(dogId, qrGuid, testMode);

                // boss3_shopid is written only when the looked-up value is non-empty and differs
                // from the stored one.
                string nowShopid = gBll.GetSysParm("boss3_shopid");
                if (bossHelpShopid.Length > 0 && bossHelpShopid != nowShopid)
                {
                    gBll.SetSysParm("boss3_shopid", bossHelpShopid);
                }


                string yunkeUpdateFn = path + "\\yunke_auto_update.ini";

                // The local version is kept in yunke_auto_update.ini under section version, key
                // yunke_db.
                string ykVersion = SIIniFile.GetLocalSysParam("version", "yunke_db", "", yunkeUpdateFn);
                LogWriter.WriteLog("本地版本号：" + ykVersion);

                //获取线上版本号

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // version.json must be a JSON object of string values with a "version" key; a
                // missing key throws, and the catch below logs it.
                string url = (System.Configuration.ConfigurationManager.AppSettings["UpdateCenterUrl"] ?? "https://update-center.example") + "/UploadSql/version.json";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                HttpWebResponse res = (HttpWebResponse)request.GetResponse();
                Stream responseStream = res.GetResponseStream();
                StreamReader sr = new StreamReader(responseStream);
                var json = sr.ReadToEnd();
                sr.Close();
                res.Close();

                Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                string onLineVersion = dic["version"].Trim();
                LogWriter.WriteLog("线上版本号：" + onLineVersion);

                // Both versions are compared as integers through TryInt. Example: local "12345678"
                // against online "12345677" means nothing to do.
                if (!string.IsNullOrEmpty(ykVersion) && SISString.TryInt(ykVersion) >= SISString.TryInt(onLineVersion))
                {
                    return;
                }

                string verMainDB = gBll.GetSysParm("yunke_db_version");
                LogWriter.WriteLog("db版本号：" + verMainDB);

                // The database version is trusted only when it is exactly 8 characters after
                // trimming. It is then copied into the local ini, so the next run stops at the
                // local check.
                if (verMainDB.Trim().Length == 8 && SISString.TryInt(verMainDB) >= SISString.TryInt(onLineVersion))
                {
                    SIIniFile.SetLocalSysParam("version", "yunke_db", verMainDB, yunkeUpdateFn);
                    return;
                }

                LogWriter.WriteLog("开始下载yunke_db.zip");

                //下载线上文件
                string downLoadUrl = (System.Configuration.ConfigurationManager.AppSettings["UpdateCenterUrl"] ?? "https://update-center.example") + "/UploadSql/yunke_db.zip";

                HttpWebRequest request1 = (HttpWebRequest)WebRequest.Create(downLoadUrl);
                request1.Method = "GET";
                HttpWebResponse res1 = (HttpWebResponse)request1.GetResponse();
                Stream responseStream1 = res1.GetResponseStream();

                // The response is read one byte at a time into a list; the finally block closes
                // the stream and the response even if reading fails.
                List<byte> bytes = new List<byte>();

                try
                {
                    while (true)
                    {
                        int n = responseStream1.ReadByte();

                        if (n == -1)
                        {
                            break;
                        }

                        byte b = (byte)n;
                        bytes.Add(b);
                    }
                }
                finally
                {
                    responseStream1.Close();
                    res1.Close();
                }

                byte[] array = bytes.ToArray();

                // Any earlier zip in the same place is replaced.
                string unpackFileName = path + "\\yunke_db.zip";
                if (File.Exists(unpackFileName))
                {
                    File.Delete(unpackFileName);
                }
                File.WriteAllBytes(unpackFileName, array);

                LogWriter.WriteLog("下载结束");
                if (File.Exists(unpackFileName))
                {
                    // The extraction folder is created, or emptied of its top-level files;
                    // subfolders are left as they are.
                    string tmpPath = path + "\\yunke_db";
                    if (!Directory.Exists(tmpPath))
                    {
                        Directory.CreateDirectory(tmpPath);
                    }
                    else
                    {
                        string[] files = Directory.GetFiles(tmpPath);
                        foreach (string file in files)
                        {
                            File.Delete(file);
                        }
                    }


                    //解压文件
                    using (Process cmd = new Process())
                    {
                        // PubConRAR.exe must sit in the same folder as the zip. WaitForExit makes
                        // sure extraction has finished before the folder is listed.
                        cmd.StartInfo.FileName = path + "\\PubConRAR.exe";
                        cmd.StartInfo.CreateNoWindow = true;

                        //e 命令将压缩文件解压到当前文件夹(不保留路径)
                        //x 命令将压缩文件解压到当前文件夹(可保留文件路径)                    

                        //-o+ 覆盖已有的文件 -o- 不覆盖已有文件
                        //-y 让所有的询问都按下了 "是"键   -n 让所有的询问都按下了 "否"键  
                        cmd.StartInfo.Arguments = string.Format(" x -o+ \"{0}\" \"{1}\" -y", unpackFileName, tmpPath);

                        cmd.Start();
                        cmd.WaitForExit();

                        LogWriter.WriteLog("成功解压zip文件");

                        //执行DB更新脚本  
                        string[] files = Directory.GetFiles(tmpPath);

                        foreach (string file in files)
                        {
                            LogWriter.WriteLog("开始执行存储过程文件:" + file);

                            Byte[] data = File.ReadAllBytes(file);
                            // Scripts are decoded as GB2312 before being split.
                            string sql = System.Text.Encoding.GetEncoding("gb2312").GetString(data);

                            // Splits on lines containing only "go" in any case, e.g. "create proc
                            // A …\nGO\ncreate proc B …" gives two batches. Each batch goes to
                            // ExecuteSql separately.
                            foreach (string sqlTmp in Regex.Split(sql, "^\\s*go\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            {
                                if (sqlTmp.Trim().Length == 0)
                                {
                                    continue;
                                }
                                string sqlLower = sqlTmp.ToLower();
                                string sqlTmp2 = Regex.Replace(sqlLower, "\\s", "");

                                // Whitespace is removed before matching, so "DROP   PROC x" also
                                // counts. The name is the trimmed text after the first "proc", and
                                // the statement starts at the first "drop"; it runs only when
                                // DbObjectExists reports a procedure ("P") of that name.
                                if (sqlTmp2.IndexOf("dropproc") != -1)
                                {
                                    string sqlTmp3 = sqlTmp.Substring(sqlLower.IndexOf("proc") + 4).Trim();
                                    string sqlTmp4 = sqlTmp.Substring(sqlLower.IndexOf("drop"));

                                    if (pubContext.SParam.dbHelper.DbObjectExists(sqlTmp3, "P"))
                                    {
                                        pubContext.SParam.dbHelper.ExecuteSql(sqlTmp4);
                                    }
                                }
                                else
                                {
                                    pubContext.SParam.dbHelper.ExecuteSql(sqlTmp);
                                }
                            }
                        }

                        // In test mode the extracted scripts and the zip stay on disk.
                        if (!testMode)
                        {
                            files = Directory.GetFiles(tmpPath);
                            foreach (string file in files)
                            {
                                File.Delete(file);
                            }

                            File.Delete(unpackFileName);

                            LogWriter.WriteLog("删除下载文件");
                        }
                    }
                }

                // The version is stored in the ini and in the database only after every batch has
                // run; an exception earlier skips this, so the next run tries again.
                SIIniFile.SetLocalSysParam("version", "yunke_db", onLineVersion, yunkeUpdateFn);
                gBll.SetSysParm("yunke_db_version", onLineVersion);
                LogWriter.WriteLog("更新版本号");

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }

        }

        /// <summary>
        /// Each selected file is posted to the update center's UploadSqlFiles endpoint, one at a
        /// time, and the result is shown in a message box.
        /// </summary>
        public void YunkeDBUpload()
        {
            // TLS 1.2 is set process-wide before the HTTPS call.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            string url = (System.Configuration.ConfigurationManager.AppSettings["UpdateCenterUrl"] ?? "https://update-center.example") + "/api/Version/UploadSqlFiles";
            OpenFileDialog file_dialog = new OpenFileDialog();

            file_dialog.InitialDirectory = Application.StartupPath;
            file_dialog.Title = "请选择要打开的文件";
            file_dialog.Multiselect = true;
            file_dialog.RestoreDirectory = true;

            if (file_dialog.ShowDialog() == DialogResult.OK)
            {
                bool nameRight = true;

                // Every selected path must contain "version.json" or "yunke_db.zip" somewhere in
                // it; a single other file rejects the whole selection before anything is sent.
                foreach (var item in file_dialog.FileNames)
                {
                    if (item.ToString().IndexOf("version.json") == -1 && item.ToString().IndexOf("yunke_db.zip") == -1)
                    {
                        nameRight = false;
                        break;
                    }
                }

                if (!nameRight)
                {
                    MsgBox.Show("请选择有效的文件名，文件名必须是[yunke_auto_update.ini]或者[yunke_db.zip]！");
                    return;
                }


                // Uploads stop at the first failure; files sent before it stay uploaded.
                foreach (var item in file_dialog.FileNames)
                {
                    //以post方式提交.
                    string error = UploadFileForYunke(url, item);
                    if (error.Length > 0)
                    {
                        MsgBox.Show("上传失败：" + error);
                        return;
                    }
                }

                MsgBox.Show("操作完成！");

            }
        }

        /// <summary>
        /// Posts the file to url. Returns the error text, empty once the server has answered.
        /// </summary>
        private string UploadFileForYunke(string url, string filePath)
        {
            string result = "";
            FileInfo fileInfo = new FileInfo(filePath);

            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new System.IO.BinaryReader(fileStream);

            // The boundary is "----------" followed by the current tick count in hex, so it
            // changes with each call.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            //请求尾部  
            byte[] endData = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            // Builds the single form part header: field name "file", the file's own name, and type
            // application/octet-stream, ending with the blank line that precedes the bytes.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("--");
            strBuilder.Append(boundary);
            strBuilder.Append("\r\n");
            strBuilder.Append("Content-Disposition: form-data; name=\"");
            strBuilder.Append("file");   //键(表单字段)  
            strBuilder.Append("\"; filename=\"");
            strBuilder.Append(fileInfo.Name);   //文件名
            strBuilder.Append("\"");
            strBuilder.Append("\r\n");
            strBuilder.Append("Content-Type: ");
            strBuilder.Append("application/octet-stream");  //文件类型
            strBuilder.Append("\r\n");
            strBuilder.Append("\r\n");

            string strBuff = strBuilder.ToString();
            byte[] formData = Encoding.UTF8.GetBytes(strBuff);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new System.Uri(url));
            request.Method = "POST";
            // With write buffering off, ContentLength must be exact before the body is written. It
            // is the header bytes plus the file bytes plus the trailer; e.g. a 25-character
            // boundary gives a 33-byte trailer.
            request.AllowWriteStreamBuffering = false;
            request.Timeout = 300000;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            long fileLength = fileStream.Length;
            long length = fileLength + formData.Length + endData.Length;
            request.ContentLength = length;

            try
            {
                // The file is sent in chunks of 5,242,880 bytes.
                int bufferLength = 5120 * 1024;
                byte[] buffer = new byte[bufferLength];
                long offset = 0;

                // The first chunk is read before the request stream is opened; an empty file sends
                // only the header and trailer.
                int size = reader.Read(buffer, 0, bufferLength);

                Stream postStream = request.GetRequestStream();

                //发送请求头部消息  
                postStream.Write(formData, 0, formData.Length);

                while (size > 0)
                {
                    postStream.Write(buffer, 0, size);
                    offset += size;
                    size = reader.Read(buffer, 0, bufferLength);
                }

                // 添加尾部边界  
                postStream.Write(endData, 0, endData.Length);
                postStream.Close();

                //获取服务器端的响应  
                WebResponse response = request.GetResponse();
                Stream resStream = response.GetResponseStream();
                StreamReader sr = new StreamReader(resStream);
                // Only the first line of the reply is read, and it is discarded, so result stays
                // empty unless an exception occurs.
                sr.ReadLine();

                resStream.Close();
                sr.Close();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            finally
            {
                // The file is closed on every path, after success or after an exception.
                fileStream.Close();
                reader.Close();
            }
            return result;
              
        }


        /// <summary>
        /// 从数据库下载扫码开单的Qrcode图片文件
        /// </summary>
        /// <param name="fileName">输出文件名</param>
        /// <param name="qrCode_type">二维码类型  1  官方网站   2 手机平台 3 小程序  不能为空</param>
        /// <returns>返回为成功</returns>
        public string DownLoadQRCodeFromDb(string fileName, string qrCode_type)
        {
            // An empty message from the business layer means success and becomes "下载成功！"; an
            // exception gives "下载失败：" plus its message.
            string str = "";
            try
            {
                PromSheetMasterBll bll = new PromSheetMasterBll();
                bll.DownLoadQRCodeFromDb(fileName, qrCode_type, out str);

                if (string.IsNullOrEmpty(str))
                {
                    str = "下载成功！";
                }
            }
            catch (Exception ex)
            {
                str = "下载失败：" + ex.Message;
            }
            return str;
        }

    }
}
