/*
 * Works out which scale types a site has set up and how many of each, reads their driver files
 * from disk, and reports them to a web API. GetPubFuncData stores its arguments in the shared
 * GParam state, sets dirPath, and calls GetScalesUsed to count types from an INI file. It then
 * looks up each type in the Scales table and builds one request row per driver file, with version
 * data, size and MD5 where the file exists. For each result the server flags, if the server
 * timestamp is newer than the one saved locally, it zips that type's files, mails the archive
 * through SendMail and saves the timestamp. WriteLogData and GetScalesUsed build paths from
 * dirPath, so until GetPubFuncData has set it, log files go relative to the current directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using PubElecApi.Model;

namespace PubElecApi
{
    /// <summary>
    /// 发送秤相关的信息，秤相关设置文件，秤驱动文件信息给公司服务器
    /// </summary>
    public class PubElecP
    {
        #region ========发生信息给给API

        /// <summary>
        /// 加密发送数据
        /// </summary>
        /// <param name="Url">链接</param>
        /// <param name="Json">数据</param>
        /// <returns>返回服务器响应内容</returns>
        static string PubBlock(string Url, string Json)
        {
            //定义返回结果         
            string responseText;
            // Any failure in encrypting, connecting, writing the body or reading the reply is
            // rethrown to the caller, with no retry and no logging here.
            try//有可能字符串中出现非法字符，需要捕获这种异常
            {
                //字节编码
                Encoding encode = Encoding.UTF8;
                //创建web请求
                HttpWebRequest request = WebRequest.Create(Url) as HttpWebRequest;
                // The body is sent as JSON, but it holds a single JSON string (the quoted cipher
                // text built below), not an object.
                request.Method = "POST";
                request.Accept = "text/html, application/xhtml+xml, */*";
                request.ContentType = "application/json";

                // The whole JSON payload becomes one cipher string; its format and key are set by
                // AESHelper.
                string EncryText = AESHelper.Encrypt(Json);

                // Wrapping in quotes makes a JSON string literal: cipher text abc= becomes the
                // 6-byte body "abc=" with the quotes included.
                byte[] postBytes = encode.GetBytes("\""+ EncryText + "\"");
                // This is the UTF-8 byte count, not the character count, and it has to be set
                // before the request stream is opened.
                request.ContentLength = postBytes.Length;
                //发送数据请求服务器
                Stream stream = request.GetRequestStream();
                stream.Write(postBytes, 0, postBytes.Length);
                // Closing the stream ends the body; GetResponse then completes the exchange and
                // waits for the reply.
                stream.Close();
                //获取服务器返回的数据
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // The reply is decoded as UTF-8 whatever charset the server declares.
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseText = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The raw response text is returned as is; nothing here decrypts or parses it.
            return responseText;
        }

        #endregion

        #region ========业务流程主方法
        private static string PublicKey = "";
        /// <summary>
        /// Current directory with a trailing separator, set at the start of GetPubFuncData;
        /// GetScalesUsed appends INI file names to it directly, so the separator must be there.
        /// </summary>
        private static string dirPath = string.Empty;

        /// <summary>
        /// 称驱动列表
        /// </summary>
        internal static List<ScaleDll> Scales = new List<ScaleDll> {
            new ScaleDll(){ScaleType="1",ScaleDesc ="顶尖LS2X系列",ScaleName="顶尖LS2X系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "pbusdrv.dll" },MD5=""},
            new ScaleDll(){ScaleType="1N",ScaleDesc ="顶尖LS2X系列(新)",ScaleName="顶尖LS2X系列新",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "AclasSDK.dll" },MD5=""},
           new ScaleDll(){ScaleType="3N",ScaleDesc ="顶尖LS3X系列",ScaleName="顶尖LS3X系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "AclasSDK.dll" },MD5=""},
            new ScaleDll(){ScaleType="6N",ScaleDesc ="顶尖LS6X系列",ScaleName="顶尖LS6X系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "AclasSDK.dll" },MD5=""},
            new ScaleDll(){ScaleType="6R",ScaleDesc ="顶尖LS6R系列",ScaleName="顶尖LS6X系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "AclasSDK.dll" },MD5=""},
            new ScaleDll(){ScaleType="DJ",ScaleDesc ="顶尖LS M3系列及TS系列",ScaleName="顶尖LS M3系列及TS系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "AclasSDK.dll" },MD5=""},
            new ScaleDll(){ScaleType="E",ScaleDesc ="顶尖LS2M3EC（M3机型）",ScaleName="顶尖LS2M3EC",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "" },MD5=""},
            new ScaleDll(){ScaleType="T",ScaleDesc ="寺岗SM-80/SM-81",ScaleName="寺岗",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "" },MD5=""},
            new ScaleDll(){ScaleType="B",ScaleDesc ="石田 BC-3000",ScaleName="石田",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "" },MD5=""},
            new ScaleDll(){ScaleType="4",ScaleDesc ="托利多 RL100",ScaleName="托利多",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "TransferEth.dll","Transfereth_new.dll" },MD5=""},
            new ScaleDll(){ScaleType="3",ScaleDesc ="托利多(支持RL-3600、Bplus、Bcom)",ScaleName="托利多",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "TransferEth.dll","Transfereth_new.dll" },MD5=""},
            new ScaleDll(){ScaleType="UU",ScaleDesc ="托利多ACS-JJ(bcom)",ScaleName="托利多",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "TransferEth.dll","Transfereth_new.dll" },MD5=""},
            new ScaleDll(){ScaleType="SG",ScaleDesc ="寺岗-2",ScaleName="寺岗2",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "" },MD5=""},
            new ScaleDll(){ScaleType="SN",ScaleDesc ="寺岗-execl文件接口",ScaleName="寺岗execl",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "" },MD5=""},
            new ScaleDll(){ScaleType="7",ScaleDesc ="太航",ScaleName="太航",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "Pethnet.dll" },MD5=""},
            new ScaleDll(){ScaleType="8",ScaleDesc ="寺冈SM-80XP系列/SM110(TOP2000)",ScaleName="寺冈SM-80XP",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "SMScaleAPI.dll" },MD5=""},
            new ScaleDll(){ScaleType="S",ScaleDesc ="新寺冈SM-80",ScaleName="新寺冈SM-80",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "NewSMScaleAPI.dll" },MD5=""},
            new ScaleDll(){ScaleType="9",ScaleDesc ="大华TM系列",ScaleName="大华TM系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "dhbzdnplu.exe" },MD5=""},
            new ScaleDll(){ScaleType="O",ScaleDesc ="大华TM-A/SY-A",ScaleName="大华",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "DhPluDownload.exe" },MD5=""},
            new ScaleDll(){ScaleType="F",ScaleDesc ="大华TM15A",ScaleName="大华TM15A",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "dhbzdnplu.exe" },MD5=""},
            new ScaleDll(){ScaleType="D",ScaleDesc ="大华TM-15H",ScaleName="大华TM-15H",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "dhbzdnplu.exe" },MD5=""},
            new ScaleDll(){ScaleType="DH",ScaleDesc ="大华(新驱动)",ScaleName="大华",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "DhPluDownload.exe" },MD5=""},
            new ScaleDll(){ScaleType="O1",ScaleDesc ="大华TM-15Ab",ScaleName="大华TM-15Ab",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "dhbzdnplu.exe" },MD5=""},
            new ScaleDll(){ScaleType="A",ScaleDesc ="石田 Astra XT",ScaleName="石田AstraXT",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "scsdll.dll" },MD5=""},
            new ScaleDll(){ScaleType="B",ScaleDesc ="石田 BC-4000",ScaleName="石田BC-4000",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "scsdll.dll" },MD5=""},
            new ScaleDll(){ScaleType="G",ScaleDesc ="石田 BC-8000L1",ScaleName="石田BC-8000L1",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "scsdll_8000L1.dll" },MD5=""},
            new ScaleDll(){ScaleType="K",ScaleDesc ="迪宝清风系列",ScaleName="迪宝清风系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "Dibalscop.dll" },MD5=""},
            new ScaleDll(){ScaleType="I",ScaleDesc ="托利多(新)(支持 RL00 & BCOM)",ScaleName="托利多",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "TransferEth.dll","Transfereth_new.dll" },MD5=""},
            new ScaleDll(){ScaleType="N",ScaleDesc ="碧彩BIZERBR BC(新)",ScaleName="碧彩",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "SXCOMDLL.dll" },MD5=""},
            new ScaleDll(){ScaleType="C",ScaleDesc ="迪宝 K系列",ScaleName="迪宝K系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "c:\\program files\\dibalcom\\dibalcom.exe" },MD5=""},
            new ScaleDll(){ScaleType="L",ScaleDesc ="迪宝 L系列",ScaleName="迪宝L系列",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "c:\\program files\\dibalcom\\dibalcom.exe"},MD5=""},
            new ScaleDll(){ScaleType="G",ScaleDesc ="耐克斯MDS/ADS系列条码标签秤",ScaleName="耐克斯",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "SDLSyncT.exe"},MD5=""},
            new ScaleDll(){ScaleType="R",ScaleDesc ="太航FBA",ScaleName="太航FBA",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "FBa.dll"},MD5=""},
            new ScaleDll(){ScaleType="W",ScaleDesc ="太航ACS-FB",ScaleName="太航",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "FBa.dll"},MD5=""},
            new ScaleDll(){ScaleType="M",ScaleDesc ="碧彩 SCII型号",ScaleName="碧彩",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "SXCOMDLL.dll"},MD5=""},
            new ScaleDll(){ScaleType="X1",ScaleDesc ="凯士CL3000P",ScaleName="凯士CL3000P",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "FileTrans.dll"},MD5=""},
            new ScaleDll(){ScaleType="X2",ScaleDesc ="凯士 CL5000\\CL5200\\CL5500\\CL7200",ScaleName="凯士CL5000",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "FileTrans.dll"},MD5=""},
            new ScaleDll(){ScaleType="V",ScaleDesc ="凯士 CL3000D系列",ScaleName="凯士",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "SDLSyncT.exe"},MD5=""},
            new ScaleDll(){ScaleType="J",ScaleDesc ="吉景 ACS-30-TM",ScaleName="吉景",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "FBx2.dll"},MD5=""},
            new ScaleDll(){ScaleType="Y",ScaleDesc ="数衡BCS-100PE",ScaleName="数衡",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "DB3API.DLL"},MD5="07E8F0D5C7A7943B93097185C3B7DCD1"},
            new ScaleDll(){ScaleType="H",ScaleDesc ="容大RLS1XXX系列",ScaleName="容大",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "rtscaledrv.dll"},MD5=""},
            new ScaleDll(){ScaleType="H2",ScaleDesc ="容大RLS1XXX系列(新)",ScaleName="容大",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "rtscaledrv_new.dll"},MD5=""},
            new ScaleDll(){ScaleType="J",ScaleDesc ="精函TM-XA系列",ScaleName="精函",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "JHScale_Win.exe"},MD5=""},
            new ScaleDll(){ScaleType="T",ScaleDesc ="精函TM-15A",ScaleName="精函",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ ""},MD5=""},
            new ScaleDll(){ScaleType="MT",ScaleDesc ="托利多FreshWay-Plus",ScaleName="托利多",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ ""},MD5=""},
            new ScaleDll(){ScaleType="HR",ScaleDesc ="辉宏HR00系列条码秤",ScaleName="辉宏HR00",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "TransferScale.dll"},MD5=""},
            new ScaleDll(){ScaleType="BL",ScaleDesc ="佰伦斯TLF1500TC",ScaleName="佰伦斯TLF1500TC",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "MBLSDRV.dll"},MD5=""},
            new ScaleDll(){ScaleType="BA",ScaleDesc ="佰伦斯LNA",ScaleName="佰伦斯LNA",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "Mdll.dll"},MD5=""},
            new ScaleDll(){ScaleType="SM",ScaleDesc ="寺冈SM-120",ScaleName="寺冈SM-120",Version="2022.10.15.01",DllVersion="",Files=new List<string>{ "digicon.exe"},MD5=""},
            new ScaleDll(){ScaleType="YH",ScaleDesc ="易衡ELS-30",ScaleName="易衡",Version="2022.10.15.01",DllVersion="1.0.0.0",Files=new List<string>{ "eldevicesdk.dll"},MD5=""}
        };


        #region API对接请求方法
        /// <summary>
        /// 上传秤相关的信息
        /// </summary>
        /// <param name="url">Api请求地址</param>
        /// <param name="dogid">加密狗ID：如1234567</param>
        /// <param name="productid">产品ID：如LIND</param>
        /// <param name="productname">产品名称：如衡派</param>
        /// <param name="productver">产品版本号：如12.37</param>
        /// <param name="scalever">秤设置版本号：如12.37</param>
        /// <param name="wintype">软件类型：1=C++ 2=C# </param>
        /// <param name="errMsg">返回的错误信息</param>
        /// <returns>返回状态：-1=api上传数据失败；1=完成</returns>
        public int GetPubFuncData(string url, string dogid, string productid, string productname, string productver, string scalever, string wintype, ref string errMsg)
        {
            // Stays 1 when there is nothing to report (no scales set up, or no type found in
            // Scales). It becomes -1 only when the API call or the zip-and-mail phase fails.
            int blRes = 1;
            //保存参数
            GParam.KeyID = dogid;
            // Upper-cased so that GetScalesUsed can compare it with the upper-case enum name
            // ProductVer.SXPOSFLAG10 whatever case the caller used.
            GParam.ProductID = productid.ToUpper();
            GParam.ProductVerNo = productver;
            GParam.ScaleVerno = scalever;
            GParam.ProductName = productname;
            // GetScalesUsed reads this: "1" selects scalelist.ini, and any other value selects
            // scalelist_new.ini.
            GParam.ScaleWinType = wintype;//软件类型

            // Must run before the first WriteLogData call and before GetScalesUsed, since both
            // build file paths from dirPath.
            dirPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
            WriteLogData(">========================================================================", false);
            WriteLogData("输入各参数值：", false);
            WriteLogData("-->     dogid：" + dogid, false);
            WriteLogData("-->     productid：" + productid, false);
            WriteLogData("-->     productname：" + productname, false);
            WriteLogData("-->     productver：" + productver, false);
            WriteLogData("-->     ScaleVerno：" + scalever, false);
            WriteLogData("-->     ScaleWinType：" + wintype, false);
            WriteLogData("-->     dirPath：" + dirPath, false);

            //生成发送文件信息列表
            List<ElectronicBalanceRequest> files = new List<ElectronicBalanceRequest>();
            //获取当前软件的使用的电子称列表，包含版本号
            Dictionary<string, int> scaleIds = GetScalesUsed();
            // No configured scales counts as success, and no request is sent.
            if (scaleIds == null || scaleIds.Count == 0)
                return blRes;

            // Records the bitness of the operating system, not of the running process.
            int osBit = Environment.Is64BitOperatingSystem ? 64 : 32;
            // Filled from WMI first, then the registry, then Environment.OSVersion, stopping at
            // the first source that gives a non-empty name.
            string versionString = "";//获取操作系统版本

            try
            {
                // Only the Caption of the first Win32_OperatingSystem instance is used; the break
                // stops after it.
                using (ManagementObjectSearcher os = new ManagementObjectSearcher(@"select * from Win32_OperatingSystem"))
                    foreach (ManagementObject info in os.Get())
                    {
                        versionString = info["Caption"].ToString();
                        break;
                    }
            }
            catch (Exception)
            {
                // Used only when the WMI query throws. Registry.GetValue returns the "" default
                // when the value is missing and null when the key is missing; both fall through to
                // the check below.
                versionString = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
            }

            // Last fallback: the framework's version string, e.g. a platform name followed by a
            // version number.
            if (string.IsNullOrEmpty(versionString))
                versionString = System.Environment.OSVersion.VersionString;


            //生成秤使用的文件信息列表
            foreach (var scaleId in scaleIds)
            {
                //通过秤驱动配置获取

                ScaleDll scaleInfo = Scales.Where(x => x.ScaleType == scaleId.Key).ToList().FirstOrDefault();
                // Types set up locally but absent from Scales are not reported. Where a type code
                // appears more than once in Scales, this lookup takes the first entry.
                if (scaleInfo == null)
                    continue;

                foreach (var scaledll in scaleInfo.Files)
                {
                    // A name containing ':' is used as a full path; any other name is resolved in
                    // dirPath. For example, AclasSDK.dll becomes dirPath + AclasSDK.dll. An empty
                    // entry resolves to dirPath itself, which File.Exists reports as absent, so it
                    // is sent as missing with an empty OriginalFilename.
                    string fileName = scaledll; //获取称驱动的文件名并且检测是否在站点根目录中存在
                    string filePath = fileName;
                    if (!fileName.Contains(":"))
                        filePath = Path.Combine(dirPath, fileName);

                    // One row per driver file, not per scale. Two scales of type 4 give two rows
                    // (TransferEth.dll and Transfereth_new.dll), and each carries UseQty 2.
                    // GetLocalIP runs again for every row, and a name-resolution exception from it
                    // is not caught in this method.
                    ElectronicBalanceRequest file = new ElectronicBalanceRequest()
                    {
                        DogNo = GParam.KeyID,
                        CollectIp = GetLocalIP(),
                        OperatingSys = versionString,
                        SysBits = osBit,
                        BalanceCode = scaleId.Key,
                        BalanceName = scaleInfo.ScaleDesc,
                        UseQty = scaleId.Value,
                        OriginalFilename = Path.GetFileName(filePath),
                        MainVersion = GParam.ScaleVerno,
                        ProductID = GParam.ProductID,
                        ProductVersion = GParam.ProductVerNo,
                        ProductName = GParam.ProductName,
                    };

                    if (File.Exists(filePath))
                    {
                        var fver = FileVersionInfo.GetVersionInfo(filePath);
                        file.CompanyName = fver.CompanyName;
                        file.InternalName = fver.InternalName;
                        // FileVersion is null for files without a version resource; it is turned
                        // into "" here, while the other version fields are copied as they come.
                        file.Version = fver.FileVersion ?? "";
                        file.LegalCopyright = fver.LegalCopyright;
                        file.FileDescription = fver.FileDescription;
                        file.FullPath = filePath;
                        FileInfo otfFileInfo = new FileInfo(filePath);
                        // Size is in kilobytes, rounded up: 0 bytes gives 0, 1 byte gives 1, 1024
                        // gives 1 and 1025 gives 2.
                        if (otfFileInfo != null && otfFileInfo.Exists)
                            file.Size = (int)Math.Ceiling(otfFileInfo.Length / 1024d);
                        // GetMd5Hash returns "" when the file cannot be read, so a locked file
                        // still gets a row, with an empty Md5.
                        file.Md5 = GetMd5Hash(filePath);
                    }
                    else
                    {
                        file.CompanyName = "";
                        // For a missing file the configured name goes in InternalName, so the
                        // server still learns which file was expected; FullPath carries a fixed
                        // marker text.
                        file.InternalName = fileName;
                        file.Version = "";
                        file.LegalCopyright = "";
                        file.FileDescription = "";
                        file.FullPath = "无文件";
                        file.Size = 0;
                        file.Md5 = "";
                    }
                    files.Add(file);
                }
            }

            // Reached only when every configured type was missing from Scales.
            if (files.Count == 0)
                return blRes;

            //发送数据请求
            var ret = new ApiResult();
            try
            {
                // The whole list goes in one request and the reply is deserialized into ApiResult.
                // A null reply returns -1 without writing a log line.
                ret = WebApiHelper.PostData2<ApiResult>(url, files, 20000);

                if (ret == null)
                    return -1;

                if (!ret.IsSuccess)
                {
                    // A failure reported by the server goes to the error log before returning -1.
                    WriteLogData("error Message:" + ret.Message, true);
                    return -1;
                }
                var zipHelper = new ZipHelper();

                //创建压缩文件的根目录
                string ZipTempDir = Path.Combine(dirPath, "scaledllbak");
                // scaledllbak under dirPath holds one work folder per scale type plus the zip
                // files built from those folders.
                if (!Directory.Exists(ZipTempDir)) Directory.CreateDirectory(ZipTempDir);

                foreach (var data in ret.Data)
                {
                    // Only items the server flags for checking can trigger an upload; all other
                    // items are ignored.
                    if (!data.isNeedCheck)
                        continue;
                    // Normalized the same way as the GetScalesUsed keys (trimmed, upper-case) so
                    // it matches the upper-case ScaleType codes in Scales.
                    string scaleId = data.balanceCode.Trim().ToUpper();
                    string lastTime = data.lastTime;
                    // The last send time for this type comes from the application INI, with the
                    // scale type as section name; it is "" if the type has never been sent.
                    string localTime = SIIniFile.GetLocalSysParam(scaleId, "lastTime", "", SIIniFile.AppIniFile);
                    WriteLogData("lastTime:" + lastTime + " localTime: " + localTime, false);

                    // The times are compared as strings, so the order is right only when both
                    // sides use the same fixed-width format. An empty local value sorts before any
                    // non-empty server value, so a type that has never been sent is sent the first
                    // time it is flagged.
                    if (localTime.CompareTo(lastTime) < 0)//更新时间不同
                    {
                        WriteLogData("需要发送秤文件", false);
                        // Same first-match lookup as above.
                        ScaleDll scaleInfo = Scales.Where(x => x.ScaleType == scaleId).ToList().FirstOrDefault();
                        if (scaleInfo == null)
                            continue;
                        // Table entries whose only file is "" pass this check but copy nothing
                        // below, so blIsCopy stays false and no mail is sent for them.
                        if (scaleInfo.Files.Count == 0)
                            continue;

                        //创建压缩文件所在的目录（秤所在的目录）
                        string ScaleTempDir = Path.Combine(ZipTempDir, string.Format("{0}_{1}", scaleId, GParam.KeyID));
                        // One folder per type and key; with type 4 and key 1234567 the folder is
                        // scaledllbak/4_1234567.
                        if (!Directory.Exists(ScaleTempDir)) Directory.CreateDirectory(ScaleTempDir);

                        //清除该目录下已存在的文件
                        string[] oldFiles = Directory.GetFiles(ScaleTempDir);
                        // The folder is emptied so the zip holds only this run's files. Delete
                        // errors are ignored, so a file that cannot be removed ends up in the zip
                        // too.
                        if (oldFiles != null && oldFiles.Length > 0)
                        {
                            foreach (var subfile in oldFiles)
                            {
                                try { File.Delete(subfile); } catch (Exception cex) { }
                            }
                        }
                        //组合压缩包文件名字
                        bool blIsCopy = false;
                        string packageName = "";
                        packageName = "";
                        foreach (var scaledll in scaleInfo.Files)
                        {
                            string fileName = scaledll; //获取称驱动的文件名并且检测是否在站点根目录中存在
                            string filePath = fileName;
                            if (!fileName.Contains(":"))
                                filePath = Path.Combine(dirPath, fileName);
                            // Missing files are skipped without any log line.
                            if (!File.Exists(filePath))
                                continue;

                            if (string.IsNullOrEmpty(packageName))
                            {
                                var fver = FileVersionInfo.GetVersionInfo(filePath);
                                if (fver != null && fver.FileVersion != null)
                                {
                                    packageName = fver.FileVersion.Replace(".", "");
                                }
                            }
                            // Copied under the file's own name, overwriting any copy with the same
                            // name.
                            File.Copy(filePath, Path.Combine(ScaleTempDir, Path.GetFileName(filePath)), true);
                            blIsCopy = true;
                        }
                        if (blIsCopy)
                        {
                            //压缩文件名zip                              
                            string zipFilename = Path.Combine(ZipTempDir, string.Format("{0}_{1}_{2}.zip", scaleId, packageName, GParam.KeyID));
                            // With type 4, version 1234 and key 1234567 the zip is
                            // 4_1234_1234567.zip; with no version it is 4__1234567.zip.
                            WriteLogData("发送压缩包名" + zipFilename, false);
                            // An older zip with the same name is removed first so it is rebuilt
                            // from the current folder.
                            if (File.Exists(zipFilename)) File.Delete(zipFilename);
                            // Mail and timestamp follow only when compression reports success.
                            // Otherwise the stored time stays as it was and the type is tried
                            // again on a later run.
                            if (zipHelper.CompressDirectory(ScaleTempDir, zipFilename, ""))
                            {//压缩操作成功执行发送操作，修改本地电子称的发送时间并发送邮件信息
                                // SendMail logs and rethrows, so a mail failure jumps to the catch
                                // below. The timestamp is then not saved, the remaining items are
                                // skipped, and the method returns -1.
                                SendMail(scaleId, scaleInfo.ScaleDesc, zipFilename);
                                // The server time is saved only after the mail went out, so it
                                // reflects a finished send.
                                SIIniFile.SetLocalSysParam(scaleId, "lasttime", lastTime, SIIniFile.AppIniFile);
                                WriteLogData("发送秤文件完成", false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This goes to the normal log, not to ErrLog.
                WriteLogData("上传称文件信息出错:" + ex.Message, false);
                blRes = -1;
            }
            // Written on both the success path and the failure path.
            WriteLogData("上传称文件信息完成", false);

            return blRes;
        }
        #endregion
        /// <summary>
        /// 发送秤文件
        /// </summary>
        /// <param name="scaleid">秤ID</param>
        /// <param name="scalename">秤描述</param>
        /// <param name="zipfile">秤压缩后的文件名</param>
        static void SendMail(string scaleid, string scalename, string zipfile)
        {
            // Any failure while building or sending the mail is written to the error log and then
            // rethrown to GetPubFuncData.
            try
            {
                string Body = string.Empty;
                // Disposing the MailMessage also disposes its attachments, which releases the zip
                // file handle.
                using (MailMessage mailMessage = new MailMessage())
                {
                //收件人
                mailMessage.To.Add("scale-files@support.example");
                mailMessage.From = new MailAddress("support@vendor.example");
                // The subject packs scale type, description, scale settings version, lower-case
                // product ID and key, separated by commas.
                mailMessage.Subject = "电子称dll-" + scaleid + ":" + scalename + "," + GParam.ScaleVerno + "," + GParam.ProductID.ToLower() + "," + GParam.KeyID;
                // The body is HTML, so the line break is written as a br tag.
                Body += "<br />\r\n";
                Body += "IP:" + GetLocalIP() + ",  秤:" + scaleid + "," + scalename;
                mailMessage.Body = Body;
                mailMessage.IsBodyHtml = true;
                mailMessage.BodyEncoding = Encoding.UTF8;
                mailMessage.Priority = MailPriority.Normal;

                string password = "<SMTP_PASSWORD>";

                string file = zipfile;
                // The zip is attached as generic binary. Its creation, modification and access
                // times are copied from the file into the content disposition.
                Attachment attachment = new System.Net.Mail.Attachment(file, MediaTypeNames.Application.Octet);
                ContentDisposition disposition = attachment.ContentDisposition;
                disposition.CreationDate = System.IO.File.GetCreationTime(file);
                disposition.ModificationDate = System.IO.File.GetLastWriteTime(file);
                disposition.ReadDate = System.IO.File.GetLastAccessTime(file);
                mailMessage.Attachments.Add(attachment);
                //构造smtpClient
                if (mailMessage != null)
                {
                    // The host is GParam.SmtpHost when set; otherwise it is "mail." plus the
                    // sender's domain. The port comes from GParam.SmtpPort, and the sender address
                    // doubles as the login name.
                    using (SmtpClient smtpClient = new SmtpClient()
                    {
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        Host = string.IsNullOrEmpty(GParam.SmtpHost) ? "mail." + mailMessage.From.Host : GParam.SmtpHost,
                        Port = GParam.SmtpPort,
                        Credentials = new NetworkCredential(mailMessage.From.Address, password)
                    })
                    {
                    // Blocks until the server accepts the message, or throws.
                    smtpClient.Send(mailMessage);
                    }
                }
                }
            }
            catch (Exception ex)
            {
                WriteLogData("发送邮件出错:" + ex.Message, true);
                throw;
            }
        }

        #region ========网络访问，并保存文件==========================

        /// <summary>
        /// 添加system32等系统文件加入到环境变量
        /// </summary>
        /// <param name="paths"></param>
        internal static void AddEnvironmentPaths(IEnumerable<string> paths)
        {
            // A missing PATH is treated as empty.
            var path = new[] { Environment.GetEnvironmentVariable("PATH") ?? string.Empty };

            // The new entries go after the existing ones, so existing directories are still
            // searched first. For example, C:\A plus D gives C:\A;D on Windows. An empty PATH
            // makes the result start with a separator.
            var newPath = string.Join(Path.PathSeparator.ToString(), path.Concat(paths));

            // Changes PATH for this process only, so it affects DLL lookups made after this call.
            Environment.SetEnvironmentVariable("PATH", newPath);
            // The full new PATH is written to the normal log.
            WriteLogData("PATH" + newPath.ToString(), false);
        }
        //获取文件的MD5值
        internal static string GetMd5Hash(string filePath)
        {
            // Stays empty when the file cannot be opened or read, since the catch below swallows
            // the error.
            string strResult = string.Empty;
            byte[] retVal = null;
            try
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {
                    // FileShare.Read lets other processes keep reading the file while it is
                    // hashed.
                    using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        retVal = md5.ComputeHash(file);
                        // BitConverter gives dash-separated upper-case hex pairs such as 0A-1B-2C.
                        strResult = BitConverter.ToString(retVal);
                        file.Close();
                    }
                }
                // Removing the dashes leaves 32 upper-case hex characters, e.g. 0A1B2C and so on.
                strResult = strResult.Replace("-", "");
            }
            catch
            {

            }
            return strResult;
        }

        internal static string GetLocalIP()
        {
            string ipStr = string.Empty;
            // 获取本地计算机的网络名 
            var addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // Every IPv4 address overwrites the previous one, so the last in the list wins. IPv6
            // addresses are skipped, and the result is "" if there is no IPv4 address.
            foreach (IPAddress ipa in addressList)
            {
                // InterNetwork is the AddressFamily name for IPv4.
                if (ipa.AddressFamily.ToString() == "InterNetwork")
                {
                    ipStr = ipa.ToString();
                }
            }            
            return ipStr;
        }
        #endregion

        #region ========获取秤列表Id======
        /// <summary>
        /// 获取秤列表Id
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string, int> GetScalesUsed()
        {
            // Maps upper-case scale type to the number of configured scales of that type; it is
            // returned empty when the count cannot be parsed.
            Dictionary<string, int> dicRet = new Dictionary<string, int>();
            // The product ID decides the source: the SXPOSFLAG10 product reads rows from
            // master.ini, and every other product reads numbered sections from a scale list file.
            if (GParam.ProductID != ProductVer.SXPOSFLAG10.ToString())
            {
                int intScaleCount;
                string scaleListFile;
                if (GParam.ScaleWinType.ToString() == "1")
                {
                    scaleListFile = dirPath + "scalelist.ini";
                }
                else
                {
                    scaleListFile = dirPath + "scalelist_new.ini";
                }
                // CONFIG/THREADNUM holds the number of scale sections, named 1 to n; THREADNUM=3
                // reads sections 1, 2 and 3.
                var threadNum = SIIniFile.GetLocalSysParam("CONFIG", "THREADNUM", "0", scaleListFile);
                PubElecP.WriteLogData("SIIniFile：" + scaleListFile, false);
                PubElecP.WriteLogData("THREADNUM：" + threadNum, false);
                // A value that is not a number returns an empty map; zero or a negative number
                // skips the loop and gives the same result.
                if (!int.TryParse(threadNum, out intScaleCount)) { return dicRet; }
                int sectionNo = 0;
                for (int i = 0; i < intScaleCount; i++)
                {
                    sectionNo += 1;
                    string scaleId = SIIniFile.GetLocalSysParam(sectionNo.ToString(), "type_id", "", scaleListFile).Trim().ToUpper();
                    PubElecP.WriteLogData("scaleid：" + scaleId, false);
                    // Sections with a blank type_id are not counted.
                    if (!string.IsNullOrEmpty(scaleId))
                    {
                        // Types 4, 4 and DH give {4: 2, DH: 1}.
                        if (!dicRet.ContainsKey(scaleId))
                        {
                            dicRet.Add(scaleId, 1);
                        }
                        else
                        {
                            dicRet[scaleId] += 1;
                        }
                    }
                }
            }
            else
            {//松下
                // Uses the application base directory, not dirPath, so it can differ from the
                // working directory used elsewhere.
                string masterIni = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "master.ini";
                // rowcount says how many rows to read; rowcount 2 reads row1_barscale and
                // row2_barscale from the config section.
                string sRowCount = SIIniFile.GetLocalSysParam("config", "rowcount", "0", masterIni);
                int iRowCount;
                if (!int.TryParse(sRowCount, out iRowCount)) { return dicRet; }
                for (int j = 0; j < iRowCount; j++)
                {
                    string sRowNo = (j + 1).ToString();

                    string scaleId = SIIniFile.GetLocalSysParam("config", "row" + sRowNo + "_barscale", "", masterIni).Trim().ToUpper();
                    if (!string.IsNullOrEmpty(scaleId))
                    {
                        if (!dicRet.ContainsKey(scaleId))
                        {
                            dicRet.Add(scaleId, 1);
                        }
                        else
                        {
                            dicRet[scaleId] += 1;
                        }
                    }
                }
            }

            return dicRet;
        }
        #endregion

        #region ========日志记录================
        /// <summary>
        /// 写日志文件到客户地方
        /// </summary>
        /// <param name="strMsg">要输入的内容</param>
        /// <param name="bErr">是否错误日志</param>
        public static void WriteLogData(string strMsg, bool bErr = false)
        {
            // Empty or whitespace-only messages are dropped before any file is touched.
            if (string.IsNullOrEmpty(strMsg) || string.IsNullOrEmpty(strMsg.Trim()))
                return;

            FileStream fs = null;
            try
            {
                string path = string.Empty;

                // Normal lines go to ApiPubLog and error lines to ApiPubLog/ErrLog, one file per
                // day named yyyyMMdd.txt.
                path = Path.Combine(dirPath, "ApiPubLog");
                if (bErr)
                    path = Path.Combine(dirPath, "ApiPubLog", "ErrLog");

                string fileName = Path.Combine(path, DateTime.Now.ToString("yyyyMMdd") + ".txt");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (!File.Exists(fileName))
                {
                    fs = File.Create(fileName);
                }
                else
                {
                    // File attributes such as read-only are reset before the file is opened for
                    // appending.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    fs = File.Open(fileName, FileMode.Append);
                }
                if (fs != null)
                {
                    var pInfo = new StringBuilder();
                    // Each line is the time to the millisecond, a colon, the trimmed message, then
                    // CRLF.
                    pInfo.Append("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + ":" + strMsg.Trim() + "\r\n");
                    // Encoded as UTF-8 without a byte-order mark.
                    byte[] pData = Encoding.UTF8.GetBytes(pInfo.ToString());
                    fs.Write(pData, 0, pData.Length);
                    fs.Flush();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Logging never throws to its caller: write errors are swallowed above and close
                // errors here.
                try
                {
                    if (fs != null)
                    {
                        // The handle is released on every path, so the next call can open the
                        // day's file again.
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion


        #endregion
    }
}
