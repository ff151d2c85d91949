/*
 * Wraps a caller's payload in an envelope, encrypts it, and posts it to the cloud membership web
 * API. AuthenticationAES fills CommDataVip from spCont.YunParam and serializes it to indented JSON
 * without nulls. EncodeAES encrypts that JSON into Base64 with AES-CBC, and the result goes into
 * AesInfoDTO with the merchant id. Post sends that JSON to base URL/serverUrl/url. The
 * RecordYunVipLog switch reads pubProm.ini on first use and caches the value. Callers get null
 * when settings are missing or an exception occurs, and "" when the HTTP exchange fails.
 */
using System;

using System.Text;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace PubConsole.YunVip
{
    public class YunVip
    {
        /// <summary>
        /// The context is taken once per instance, but YunParam values are read on each call, so
        /// later setting changes still apply.
        /// </summary>
        SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// An empty value means not read yet; if the file gives an empty value, the next get reads
        /// the file again.
        /// </summary>
        private string _RecordYunVipLog = "";
        /// <summary>
        /// 日志记录
        /// </summary>
        public bool RecordYunVipLog
        {
            get
            {
                if (!string.IsNullOrEmpty(_RecordYunVipLog))
                {
                    // Only "true" after lowercasing and trimming turns logging on: " True "
                    // enables it, "1" or "yes" do not.
                    return _RecordYunVipLog == "true";
                }
               
                string appDir = string.Empty;
                appDir = SISString.TryStr(spCont.YunParam.AppDir, "");
                if (appDir == "")
                {
                    appDir =Application.StartupPath;
                }
                string pathfile = System.IO.Path.Combine(appDir, "pubProm.ini");

                _RecordYunVipLog = SIIniFile.GetLocalSysParam("YunVip", "RecordYunVipLog", "false", pathfile).ToLower().Trim();

                return _RecordYunVipLog == "true";
            }

        }
        /// <summary>
        /// 调用webapi接口
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="serverUrl"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string AuthenticationAES(object obj, string serverUrl, string url)
        {
            // Any exception here is logged and becomes null, the same result as incomplete
            // settings.
            try
            {
                 
                int merchantId = spCont.YunParam.YunMerchantId;
                string merchantKey = spCont.YunParam.YunMerchantKey;
                string secretOffset = spCont.YunParam.YunSecretOffset;
                string uri = spCont.YunParam.YunVipUrl;
                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                string key = merchantKey;
                string iv = secretOffset;
                // All four settings are required; merchant id 0 or an empty key, offset or URL
                // returns null with no network call.
                if (merchantId != 0 
                    && !string.IsNullOrEmpty(key) 
                    && !string.IsNullOrEmpty(iv)
                    && !string.IsNullOrEmpty(uri)
                    )
                {
                    AesInfoDTO aesInfoDTO = new AesInfoDTO();

                    CommDataVip comm = new CommDataVip();
                    comm.branchNo = spCont.YunParam.BranchNo;
                    // Example: BranchNo "0000" or "00" gives flag 1; "0101" gives 2.
                    comm.dataPermissionFlag = spCont.YunParam.BranchNo == "0000" || spCont.YunParam.BranchNo == "00" ? 1 : 2;
                    comm.dataBranchNoArr = spCont.YunParam.BranchNo;
                    comm.appSoftwareNo = spCont.YunParam.ProductId;
                    comm.sourceCode = "200010";
                    comm.userAccount = spCont.YunParam.OperId;
                    // The payload is nested as a JSON object; its null properties are dropped, as
                    // are softDogId and softDogNo, which this method never sets.
                    comm.paramData = obj;
                    if (RecordYunVipLog)
                    {
                        LogWriter.WriteLog(JsonConvert.SerializeObject(comm, Newtonsoft.Json.Formatting.Indented, serializerSettings), false);
                    }
                     
                    // The indented layout is part of the encrypted text that the server decrypts.
                    string data  = EncodeAES(JsonConvert.SerializeObject(comm, Newtonsoft.Json.Formatting.Indented, serializerSettings),key,iv);
                    aesInfoDTO.merchantId = merchantId;
                    aesInfoDTO.data = data;
                    // Serialized without the null-ignoring settings; the int merchant id is
                    // widened to the DTO's long.
                    string strData = JsonConvert.SerializeObject(aesInfoDTO);
                    if (RecordYunVipLog)
                    {
                        LogWriter.WriteLog(strData, false);
                    }
                    if (RecordYunVipLog)
                    {
                        LogWriter.WriteLog("URL:" + uri + "/" + serverUrl+"/"+url, false);
                    }
                    
                    // Example: uri "host", serverUrl "svc", url "op" gives "host/svc/op"; a
                    // trailing slash on uri would produce "//".
                    var str = Post(strData,uri+"/"+ serverUrl + "/" + url);
                    if (RecordYunVipLog)
                    {
                        LogWriter.WriteLog(str, false);
                    }
                    return str;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return null;
            }

        }

        #region AES加解密
        /// <summary>
        /// Key and IV are the UTF-8 bytes of the strings. Assigning Key uses the key's own length
        /// (16, 24 or 32 bytes), and the IV must be 16 bytes for the 128-bit block, or assignment
        /// throws CryptographicException.
        /// </summary>
        public static string EncodeAES(string text, string key,string iv)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Mode = CipherMode.CBC;//加密模式
            rijndaelManaged.Padding = PaddingMode.PKCS7;//采用PKCS7填充
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            rijndaelManaged.Key = keyBytes;
            rijndaelManaged.IV = Encoding.UTF8.GetBytes(iv);
            ICryptoTransform transform = rijndaelManaged.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(text);
            // PKCS7 always adds 1 to 16 bytes: 20 bytes of plaintext become 32 cipher bytes, which
            // is 44 Base64 characters.
            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(cipherBytes);
        }
        #endregion


        #region 接口-传入webApi接口

        /// <summary>
        /// post传输参数
        /// </summary>
        /// <param name="data">传入data</param>
        /// <param name="serviceUrl"></param>
        /// <returns></returns>
        public string Post(string data, string serviceUrl)
        {

            try
            {
                // Errors, including non-success statuses that GetResponse raises as WebException,
                // return "" rather than null.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl);
                //指定提交数据并转换为UTF8编码
                byte[] postdata = Encoding.GetEncoding("UTF-8").GetBytes(data);
                request.Method = "POST";
                // This is the UTF-8 byte count, not the character count: "中" counts as 3. It must
                // be set before GetRequestStream.
                request.ContentLength = postdata.Length;
                request.ContentType = "application/json;charset=UTF-8"; //JSON ContentType
                request.MaximumAutomaticRedirections = 1;
                request.AllowAutoRedirect = true;
                Stream stream = request.GetRequestStream();
                stream.Write(postdata, 0, postdata.Length);
                stream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The body is decoded as UTF-8 whatever charset the response declares.
                var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string text = reader.ReadToEnd();
                reader.Close();
                response.Close();
                return text;
            }
            catch (Exception)
            {
                return "";
            }

        }

        #endregion

    }

    /// <summary>
    /// Outer request body: the merchant id in clear, and data holding the Base64 ciphertext.
    /// </summary>
    public class AesInfoDTO
    {
        public long merchantId { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// Encrypted inner envelope; the property names become the JSON keys exactly as written.
    /// </summary>
    public class CommDataVip
    {
        public string branchNo { get; set; } //柜组机构号
        public string appSoftwareNo { get; set; } //app--Id

        public string softDogId { get; set; }//加密狗动态ID
        public string softDogNo { get; set; }//加密狗长序列号

        public string sourceCode { get; set; } //来源编号
        public int dataPermissionFlag { get; set; }//数据权限(1全部 2机构)
        public string dataBranchNoArr { get; set; }//数据权限机构集
        public object paramData { get; set; }//传入参数

        public string userAccount { get; set; }//操作员账号
    }
}
