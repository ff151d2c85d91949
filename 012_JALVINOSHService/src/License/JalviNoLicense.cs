/*
 * Client for a license service reached over HTTP on port 15150. It checks value-added function
 * codes and face-recognition registration, reads grant information, lists online branch users and
 * forces a user off. Each operation builds a LicenseRequest carrying the product id, branch
 * number, operator "1001", and the database host and name derived from the connection string. It
 * then calls LicenseInit before LicenseV2Request, because the request path needs the URL, AES key,
 * IV and public key that LicenseInit loads. The check and grant-info methods verify an RSA/SHA1
 * signature over the still-encrypted reply before AES-decrypting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.SH.Trans.Contracts.DTO;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using System.IO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System.Net;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using EVMETOR.Core.Data.Flying;
using System.Globalization;
using System.Data.SqlClient;

namespace JALVINO.SH.Service.License
{
    /// <summary>
    /// DbAddr and ProductDB cache values parsed from the engine's connection string. LicenseInit
    /// overwrites the URL, key, IV and public key buffer on every request.
    /// </summary>
    internal class JalviNoLicense
    {
        /// <summary>
        /// 产品编码
        /// </summary>
        private const int PRODUCT_ID = 63;

        /// <summary>
        /// 1表示（网络版）;0表示单机版（非网络版）
        /// </summary>
        private static readonly int WEB;

        /// <summary>
        /// 许可服务端地址
        /// </summary>
        private string _url = string.Empty;

        /// <summary>
        /// 许可平台数据加密key
        /// </summary>
        private string _BS_AESKEY = string.Empty;

        /// <summary>
        /// AES向量
        /// </summary>
        private string _BS_AESVOR = string.Empty;

        private string _DbAddr = "";

        internal string ProductDB
        {
            get 
            {
                // The catalog name is cached only once non-blank; a blank InitialCatalog is parsed
                // again on every read. CheckAddinFunctionCode treats the empty result as an error.
                if (string.IsNullOrWhiteSpace(_productDb))
                {
                    var connStrBuilder = new SqlConnectionStringBuilder(EVMETOREngine.Instance.Config.DbConnectionString);
                    _productDb = connStrBuilder.InitialCatalog;
                }
                return _productDb;
            }
        }

        private string _productDb = "";

        internal string DbAddr
        {
            get 
            {
                if (string.IsNullOrEmpty(_DbAddr))
                {
                    // Checked before parsing, so a service that is not yet initialized fails with
                    // InvalidOperationException instead of a parse error.
                    if(string.IsNullOrWhiteSpace(EVMETOREngine.Instance.Config.DbConnectionString))
                    {
                        throw new InvalidOperationException("服务程序还未初始化！");
                    }
                    var connStrBuilder = new SqlConnectionStringBuilder(EVMETOREngine.Instance.Config.DbConnectionString);
                    _DbAddr = connStrBuilder.DataSource;
                    _DbAddr = _DbAddr.Replace(" ", "");
                    if (_DbAddr.EndsWith(",1433"))
                    {
                        _DbAddr = _DbAddr.Substring(0,_DbAddr.Length-5);
                    }
                    if(_DbAddr.StartsWith(".\\"))
                    {
                        _DbAddr = "127.0.0.1"+_DbAddr.Substring(1);
                    }
                    else if(_DbAddr.StartsWith(".,"))
                    {
                        _DbAddr = "127.0.0.1"+_DbAddr.Substring(1);
                    }
                    else if(_DbAddr==".")
                    {
                        _DbAddr = "127.0.0.1";
                    }
                }
                return _DbAddr; 
            }
        }

        /// <summary>
        /// 许可平台证书串
        /// </summary>
        private StringBuilder _pubKeyPem;


        /// <summary>
        /// Nothing is loaded here. Connection values are parsed on first property read, and server
        /// settings on every LicenseInit call.
        /// </summary>
        public JalviNoLicense()
        {

        }

        /// <summary>
        /// 许可平台接口初始参数
        /// </summary>
        private void LicenseInit()
        {
            //许可服务端地址地址初始化
            string licenseServerAddr = "127.0.0.1";
            _url = "http://" + licenseServerAddr.Trim() + ":15150/check/lsv2";

            //读取许可服务端地址
            string getLicenseSrv = EVMETOREngine.Instance.Container.Get<IDbContext>().SqlQuery<string>(
                "select sys_var_value from t_sys_system where sys_var_id = 'AddrSoftKey'").FirstOrDefault();
            // A missing or empty AddrSoftKey value keeps 127.0.0.1. Any other value is trimmed and
            // used as the host of the lsv3 URL on port 15150.
            if (!string.IsNullOrEmpty(getLicenseSrv))
            {
                licenseServerAddr = getLicenseSrv;
            }
            //use http
            _url = "http://" + licenseServerAddr.Trim() + ":15150/check/lsv3";

            // Used by HttpPostRequest to encrypt requests and by the callers to decrypt replies,
            // both with GB2312 text encoding.
            _BS_AESKEY = "<LICENSE_AES_KEY>";
            _BS_AESVOR = "<LICENSE_AES_IV>";
            // Rebuilt from scratch on each call so repeated requests do not append to an earlier
            // key. The joined string is the public key passed to RSACheckContent.
            _pubKeyPem = new StringBuilder();
            _pubKeyPem.Append("MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDfQAa/oZekBwCjjUMtx8EP/Xrx");
            _pubKeyPem.Append("17EV5hfc4MooWa7v+TFGf12qhAJxA+CAZ9eHXXqpUSHdiveB2o+mBm3LI1sVPVBN");
            _pubKeyPem.Append("R7rXs5eBbtUwORg+c4mpLh6CsQ0c9c33I7kp+5g7PxbzbyrhWbyDn82WY4Uhc+8R");
            _pubKeyPem.Append("vj8ph7DJl7FJQz5MHQIDAQAB");
        }


        #region 增值功能功能验证

        /// <summary>
        /// 授权验证
        /// </summary>
        /// <param name="funcId"></param>
        /// <param name="registCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        internal bool CheckAddinFunctionCode(string funcId, string registCode, ref string errMsg)
        {
            try
            {
                errMsg = string.Empty;
                // Checked first, so a missing catalog name gives a specific message without any
                // server round trip.
                if (string.IsNullOrEmpty(this.ProductDB))
                {
                    errMsg = "没有解析分店DB名称";
                    return false;
                }
                //初始化请求参数
                LicenseRequest dataReq = new LicenseRequest()
                {
                    //授权验证请求
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    ProductId = PRODUCT_ID,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    OperId = "1001",
                    DbHost = this.DbAddr,
                    DbName = this.ProductDB,
                    Flag = WEB,
                    SysGuid = string.Empty,
                    Data = funcId.Trim() + "\t" + registCode.Trim()
                };
                // This must run before LicenseV2Request, which reads _url and the AES key and IV
                // set here. Building dataReq first means a DbAddr initialization error is thrown
                // before any network access and ends in the [9008] message.
                LicenseInit();
                // The code below reads dataRes.Data. If both posts failed, the empty reply makes
                // that access throw, and the catch turns it into the [9008] message.
                Response<DataContent> dataRes = this.LicenseV2Request(dataReq);

                //拼接验签字符，获取签名校验
                if (SignatureTool.RSACheckContent(
                    dataRes.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid, dataRes.Data.Sign,
                    _pubKeyPem.ToString(), "GB2312", "SHA1"))
                {
                    // The content is decrypted only after the signature has verified. The
                    // signature covers the ciphertext joined by "\n" with BranchNo, OperId and
                    // SysGuid, so for branch 0001 the signed text ends in "\n0001\n1001\n".
                    dataRes.Data.Content = SignatureTool.AESDecrypt(dataRes.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    Logger.Debug("CheckAddinFunctionCode:" + dataRes.Data.Content);
                    // A non-zero Code passes the server's Message back as errMsg.
                    Response<string> resContent = JsonConvert.DeserializeObject<Response<string>>(dataRes.Data.Content);
                    //是否验证成功
                    if (resContent.Code != 0)
                    {
                        errMsg = resContent.Message;
                        return false;
                    }
                    // Data holds two tab-separated fields: the server time, then a flag. A missing
                    // field or a time not in yyyy-MM-dd HH:mm:ss form throws and ends in the
                    // catch. A server time 50 minutes off local time fails the window; 30 minutes
                    // off passes.
                    string[] resebx = resContent.Data.Split('\t');
                    //服务端返回的数据时间
                    DateTime serverTime = DateTime.ParseExact(resebx[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    //重点关注时间验证，服务器返回的数据时间与客户端相差不能超过45分钟
                    if (Math.Abs((DateTime.Now - serverTime).TotalMinutes) > 45)
                    {
                        errMsg = "服务返回的增值功能数据超时无效";
                        return false;
                    }
                    // Only the text true, in any letter case, grants the function.
                    if (string.Equals(resebx[1], "true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        errMsg = string.Empty;
                        return true;
                    }
                    else
                    {
                        errMsg = "增值功能验证失败。";
                        return false;
                    }
                }
                else
                {
                    errMsg = "许可服务返回的数据验签失败";
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Every exception is reported as false with the [9008] prefix rather than
                // rethrown.
                errMsg = "[9008]请求许可服务异常：" + ex.Message;
                return false;
            }
        }

        #endregion

        #region 面部识别功能验证

        /// <summary>
        /// 授权验证
        /// </summary>
        /// <param name="registCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        internal bool CheckFaceRecognition(string registCode, ref string errMsg)
        {
            try
            {
                // Same flow as CheckAddinFunctionCode, but Data pairs the configured branch number
                // with the registration code. ProductDB is not checked for emptiness here, and
                // failures carry the [9009] prefix.
                errMsg = "";

                //初始化请求参数
                LicenseRequest dataReq = new LicenseRequest()
                {
                    //授权验证请求
                    RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2,
                    ProductId = PRODUCT_ID,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    OperId = "1001",
                    DbName = this.ProductDB,
                    DbHost = this.DbAddr,
                    Flag = WEB,
                    SysGuid = string.Empty,
                    Data = EVMETOREngine.Instance.Config.BranchNo + "\t" + registCode.Trim()
                };

                LicenseInit();
                Response<DataContent> dataRes = this.LicenseV2Request(dataReq);
                //拼接原文，AES解密放在最后
                if (SignatureTool.RSACheckContent(
                    dataRes.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid, dataRes.Data.Sign,
                    _pubKeyPem.ToString(), "GB2312", "SHA1"))
                {
                    dataRes.Data.Content = SignatureTool.AESDecrypt(dataRes.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    Logger.Debug("CheckFaceRecognition:" + dataRes.Data.Content);
                    Response<string> resContent = JsonConvert.DeserializeObject<Response<string>>(dataRes.Data.Content);
                    //是否验证成功
                    if (resContent.Code != 0)
                    { 
                        errMsg = resContent.Message;
                        return false; 
                    }
                    string[] resebx = resContent.Data.Split('\t');
                    //服务端返回的数据时间
                    DateTime serverTime = DateTime.ParseExact(resebx[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    //重点关注时间验证，服务器返回的数据时间与客户端相差不能超过45分钟
                    if (Math.Abs((DateTime.Now - serverTime).TotalMinutes) > 45)
                    {
                        errMsg = "服务返回的增值功能数据超时无效";
                        return false;
                    }
                    if (string.Equals(resebx[1], "true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        errMsg = string.Empty;
                        return true;
                    }
                    else
                    {
                        errMsg = "人脸识别功能验证失败。";
                        return false;
                    }
                }
                else
                {
                    errMsg = "许可服务返回的数据验签失败";
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                errMsg = "[9009]请求许可服务异常：" + ex.Message;
                return false;
            }
        }



        #endregion

        /// <summary>
        /// 发送请求验证
        /// </summary>
        /// <param name="dataReq">发送请求的对象</param>
        /// <returns>响应验证的对象</returns>
        private Response<DataContent> LicenseV2Request(LicenseRequest dataReq)
        { 
            // The plain request JSON is logged at debug level before encryption, and the raw reply
            // before deserialization.
            string dataReqJson = JsonConvert.SerializeObject(dataReq);
            Logger.Debug("req:"+dataReqJson);
            string dataResJson = this.HttpPostRequest(dataReqJson,false);
            Logger.Debug("res:" + dataResJson);
            // Callers read Data.Content and Data.Sign from the returned object.
            Response<DataContent> dataRes = JsonConvert.DeserializeObject<Response<DataContent>>(dataResJson);
            return dataRes;
        }


        /// <summary>
        /// 以http方式发送请求
        /// </summary>
        /// <param name="dataReqJson">请求数据JSON字符</param>
        /// <param name="signed">是否密文请求</param>
        private string HttpPostRequest(string dataReqJson, bool signed = false)
        {
            string repContent = String.Empty;
            string startMbContent = String.Empty;

            // The only caller passes false, so the JSON is always AES-encrypted with GB2312 before
            // it is wrapped in the versioned envelope.
            if (signed)
            {
                startMbContent = dataReqJson;
            }
            else
            {
                startMbContent = SignatureTool.AESEncrypt(dataReqJson, "GB2312", this._BS_AESKEY, this._BS_AESVOR);
            }

            //再次封装请求参数
            dataReqJson =
                JsonConvert.SerializeObject(new Request<Default>()
                        {
                            Version = "1.0.0",
                            Data = new Default(){Content = startMbContent}
                        }
                );
            // There is one retry: if the first post throws, the same body is posted again. If that
            // also throws, an empty string is returned, and the failure only shows when callers
            // read the reply.
            try
            {
                repContent = HttpPost(_url, dataReqJson);
            }
            catch 
            {
                try
                {
                    repContent = HttpPost(_url, dataReqJson);
                }
                catch
                {
                    repContent = "";
                }
            }
           
            return repContent;
        }

        /// <summary>
        /// Posts content as a UTF-8 JSON body with a 15 second timeout and returns the whole reply
        /// body as text. It is static and uses no instance state.
        /// </summary>
        internal static string HttpPost(string url, string content)
        {
            HttpWebRequest request = null;
            String respContent = String.Empty; 
            try
            {
                request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Set("Pragma", "no-cache");
                request.Timeout = 15000;
                using (StreamWriter dataStream = new StreamWriter(request.GetRequestStream(), Encoding.UTF8))
                { 
                    dataStream.Write(content);
                    // The body is flushed before GetResponse, which sends the request and waits
                    // for the reply.
                    dataStream.Flush();
                    using (Stream sm = request.GetResponse().GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(sm, Encoding.UTF8))
                        {
                            respContent = reader.ReadToEnd();
                        } 
                    }
                }

                return respContent;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("url:{0}", url), ex);
                // On failure the URL is logged, the pending request is aborted, and the exception
                // goes back to HttpPostRequest, which decides whether to retry.
                if (request != null)
                {
                    request.Abort();
                }
                throw ex;
            }
        }

        /// <summary>
        /// 查询授权信息，并验签校验
        /// </summary>
        /// <returns>授权信息</returns>
        internal LicenseGrantInfo QueryLicenseInfo()
        {
            // There is no try block here. A DbAddr failure, a network or parse error, or a bad
            // signature reaches the caller as an exception, while a verified reply with too few
            // lines returns null.
            LicenseGrantInfo licenseInfo = null;
            //初始化请求参数
            LicenseRequest dataReq = new LicenseRequest()
            {
                //查询授权信息请求
                RequId = LicenseRequestId.iRequestGrantInfoV2,
                ProductId = PRODUCT_ID,
                BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                OperId = "1001",
                DbName = this.ProductDB,
                DbHost = this.DbAddr,
                Flag = WEB,
                SysGuid = string.Empty,
                Data = string.Empty
            };
            LicenseInit();
            var dataRes = this.LicenseV2Request(dataReq);
            //拼接原文，获取验签校验
            if (SignatureTool.RSACheckContent(
                dataRes.Data.Content + "\n" + dataReq.BranchNo + "\n" + dataReq.OperId + "\n" + dataReq.SysGuid, dataRes.Data.Sign,
                _pubKeyPem.ToString(), "GB2312", "SHA1"))
            {
                dataRes.Data.Content = SignatureTool.AESDecrypt(dataRes.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                // The decrypted Data string holds one field per line, separated by \r\n.
                string[] line = Regex.Split(JsonConvert.DeserializeObject<Response<string>>(dataRes.Data.Content).Data, "\r\n", RegexOptions.IgnoreCase);
                // With ten or fewer lines the method returns null; lines after the eleventh are
                // ignored.
                if (line.Length >= 11)
                {
                    licenseInfo = new LicenseGrantInfo();
                    // ProductId is filled from the configured branch number, not from the reply.
                    licenseInfo.ProductId = EVMETOREngine.Instance.Config.BranchNo;
                    licenseInfo.KeyId = line[0];
                    licenseInfo.SerialNo = line[1];
                    licenseInfo.GrantName = line[2];
                    licenseInfo.RegNum = line[3];
                    licenseInfo.UserName = line[4];
                    licenseInfo.AreaName = line[5];
                    licenseInfo.RegDate = line[6];
                    licenseInfo.BuyDate = line[7];
                    licenseInfo.AgentsName = line[8];
                    licenseInfo.BranchRegNum = line[9];
                    licenseInfo.KeyFlag = line[10];
                }
            }
            else
            {
                throw new Exception("许可服务返回的信息验签失败！");
            }
            return licenseInfo;
        }

        /// <summary>
        /// 发起报表点查
        /// </summary>
        /// <param name="queryBranchNo">需要查询的分店</param>
        /// <param name="queryOperId">需要查询的操作员</param>
        /// <returns>返回报表</returns>
        internal CodeResponseDTO<List<BranchLicenseUserAccount>> QueryCheckinList(string queryBranchNo = "", string queryOperId = "")
        {
            // rst starts as success with an empty list, and nothing below changes success. A
            // non-zero Code or an exception still returns success, with whatever rows were added
            // before the failure.
            CodeResponseDTO<List<BranchLicenseUserAccount>> rst = new CodeResponseDTO<List<BranchLicenseUserAccount>>()
            {
                success = true,
                data = new List<BranchLicenseUserAccount>()
            };
            try
            {
                BranchLicenseUserAccount line = new BranchLicenseUserAccount();
                line.IsPos = true;
                //初始化请求参数
                LicenseRequest dataReq = new LicenseRequest()
                {
                    //查询授权信息请求
                    RequId = LicenseRequestId.iRequestPrint,
                    ProductId = PRODUCT_ID,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    OperId = "1001",
                    DbName = this.ProductDB,
                    DbHost = this.DbAddr,
                    Flag = 1,
                    SysGuid = string.Empty,
                    Data = queryBranchNo.Trim() + "\t" + queryOperId.Trim()
                }; 
                // Data holds the branch and operator filters, trimmed and tab-joined, and both are
                // empty by default. Flag is fixed at 1 here rather than WEB.
                LicenseInit();
                var dataRes = this.LicenseV2Request(dataReq);
                dataRes.Data.Content = SignatureTool.AESDecrypt(dataRes.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Response<string> resContent = JsonConvert.DeserializeObject<Response<string>>(dataRes.Data.Content);
                if (resContent.Code == 0)
                {
                    // Rows are split on \n with blank entries dropped. Each row is tab-split and
                    // its fields are taken by position; missing trailing fields keep their
                    // defaults. For example "3\t0001\t1001\t1\t0" gives RowNo 3, branch 0001,
                    // operator 1001, web online true and POS online false.
                    string[] respList = resContent.Data.Split(new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach(var x in respList)
                    {
                        var xv = x.Split('\t');
                        var xmsg = new BranchLicenseUserAccount();
                        if(xv.Length>0) xmsg.RowNo = SIString.TryInt(xv.Skip(0).First());
                        if(xv.Length>1) xmsg.BranchNo = SIString.TryStr(xv.Skip(1).First());
                        if(xv.Length>2) xmsg.OperId = SIString.TryStr(xv.Skip(2).First());
                        // Only a parsed value of 1 marks the user as online; any other value gives
                        // false.
                        if(xv.Length>3) xmsg.IsWebOnline = SIString.TryInt(xv.Skip(3).First())==1?true:false;
                        if(xv.Length>4) xmsg.IsPosOnline = SIString.TryInt(xv.Skip(4).First())==1?true:false;
                        if(xv.Length>5) xmsg.WebTime = SIString.TryStr(xv.Skip(5).First());
                        if(xv.Length>6) xmsg.PosTime = SIString.TryStr(xv.Skip(6).First());
                        if(xv.Length>7) xmsg.WebId = SIString.TryStr(xv.Skip(7).First());
                        if(xv.Length>8) xmsg.PosId = SIString.TryStr(xv.Skip(8).First());
                        rst.data.Add(xmsg);
                    }

                    string t = JsonConvert.SerializeObject(rst);
                    Logger.Debug(String.Format("分店在线用户数据：{0}", t));
                }
            }
            catch (Exception ex)
            {
                // Logged with the [9004] prefix and not rethrown.
                Logger.Error("[9004]请求许可服务异常：" + ex.Message, ex);
            }
            return rst;
        }


        /// <summary>
        /// 强制释放指定分店和操作员的License
        /// </summary>
        /// <param name="outOperId">强制退成的用户</param>
        /// <param name="outBranchNo">退出用户所在的分店</param>
        /// <returns></returns>
        internal BaseResponseDTO ForceRejectLicenseUser(string outOperId, string outBranchNo)
        {
            // Requests a forced logout for one operator at one branch. Data is the branch, the
            // operator and the POS flag "1", joined by tabs, for example "0001\t1002\t1".
            BaseResponseDTO result = new BaseResponseDTO();
            try
            {
                String isPos = "1";
                LicenseRequest dataReq = new LicenseRequest()
                {
                    //强制退出请求
                    RequId = LicenseRequestId.iRequestForciblyOut,
                    ProductId = PRODUCT_ID,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    OperId = "1001",
                    DbName = this.ProductDB,
                    DbHost = this.DbAddr,
                    Flag = WEB,
                    SysGuid = string.Empty,
                    Data = outBranchNo.Trim() + "\t" + outOperId.Trim() + "\t" + isPos.ToString()
                };
                
                LicenseInit();
                var dataRes = this.LicenseV2Request(dataReq);
                dataRes.Data.Content = SignatureTool.AESDecrypt(dataRes.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Response<string> resContent = JsonConvert.DeserializeObject<Response<string>>(dataRes.Data.Content);
                // Reaching this line means the post, decryption and JSON parsing all finished
                // without throwing; the parsed reply's fields are not read.
                result.success = true;
                result.message = string.Empty;
            }
            catch (Exception ex)
            {
                // Any failure, including a DbAddr initialization error, returns success false with
                // the [9006] message instead of throwing.
                result.message = "[9006]请求许可服务异常：" + ex.Message;
                result.success = false;
                Logger.Error("[9006]请求许可服务异常：", ex);
            }
            return result;
        }
    }
}
