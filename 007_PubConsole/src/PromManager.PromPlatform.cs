/*
 * Holds the cloud-link and promotion entry points of PromManager, each reading the shared context
 * from SpContext.GetMcContext() and reporting failure through error logs or a JSON-serialized
 * ResultClass whose ErrorCode is "1" for success and "0" for failure. GetBossHelpShopid asks a
 * remote service for a shop id keyed by the dog id and a GUID, and SetBossHelpShopid runs it on a
 * background task and stores any new id as the "boss3_shopid" system parameter. PromPlatform and
 * ElecPoster copy caller settings into SParam and then either reuse a window already open under a
 * fixed title or create the form. DESEncrypt makes DES output URL-safe.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PubConsole.Common;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
  
namespace PubConsole
{
    /// <summary>
    /// 云链接
    /// </summary>
    public partial class PromManager
    {
        /// <summary>
        /// 取云链shopid
        /// </summary>
        /// <param name="dogid"></param>
        /// <param name="guid"></param>
        /// <param name="bTest"></param>
        /// <returns></returns>
        public string GetBossHelpShopid(string dogid, string guid, bool bTest)
        {
            // Stays empty unless the service reports success, so callers treat an empty string as
            // "no shop id"; every failure path, including exceptions, returns it.
            string _ret = string.Empty;
            try
            {
                string HelpApi = string.Empty;
                string _sign = string.Empty;
                string responseJson = string.Empty;
                // Builds the body by hand as {"dogno":"<dogid>_<guid>"}, e.g. dogid "D01" and guid
                // "abc" give {"dogno":"D01_abc"}.
                string AnchorPointDataJson = "{" + "\"dogno\":\"" + dogid + "_" + guid + "\"" + "}";
                // The test flag only picks the base address; both environments use the same
                // OfflineGetShopInfo path, and each falls back to a built-in host when its
                // AppSettings key is missing.
                if (bTest)
                {
                    HelpApi = (System.Configuration.ConfigurationManager.AppSettings["BossHelpTestUrl"] ?? "http://laoban.example") + "/api/services/app/ShopInfoService/OfflineGetShopInfo";
                }
                else
                {
                    HelpApi = (System.Configuration.ConfigurationManager.AppSettings["BossHelpUrl"] ?? "http://boss.example") + "/api/services/app/ShopInfoService/OfflineGetShopInfo";
                }
                // The sign argument is passed empty; the last argument is 10.
                responseJson = MU.HttpReqJson(HelpApi, _sign, AnchorPointDataJson, 10);
                var reply = JsonConvert.DeserializeObject<dynamic>(responseJson);
                // The reply is read dynamically, so a response without result.success throws and
                // is handled by the catch below rather than returning a partial value.
                if (reply.result.success.Value)
                {
                    _ret = reply.result.shopid;
                }
                else
                {
                    string _strMsg = "取商户id失败：" + reply.result.message;
                    LogWriter.WriteLog(_strMsg);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            return _ret;
        }
        /// <summary>
        /// 设置商户id
        /// </summary>
        public void SetBossHelpShopid()
        {
            // Fire-and-forget: the caller returns at once and the lookup, which may wait on the
            // HTTP call, runs on a thread-pool task; errors never reach the caller and are only
            // logged.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                LogWriter.WriteLog("云链-设置商户id-开始");
                try
                {
                SpContext _spc = SpContext.GetMcContext();
                // Returning here leaves the lambda before the closing "结束" log line is written.
                if (_spc.SParam == null) return;
                GCommonBll _gCommBll = new GCommonBll(_spc.SParam.dbHelper);
                // The test switch comes from an ini file named after the product id in the
                // application folder, section "weixin", key "member_code_test"; only the exact
                // value "true" selects the test service, and the default is "false".
                string _szSoftName = System.Windows.Forms.Application.StartupPath + "\\" + _spc.SParam.ProductId + ".ini";
                bool bTest = SIIniFile.GetLocalSysParam("weixin", "member_code_test", "false", _szSoftName) == "true";
                string guid = _gCommBll.GetSysParm("boss3autoreg_guid");
                string dogid = _gCommBll.Getdogid();
                string _shopid = GetBossHelpShopid(dogid, guid, bTest);
                string _CodeShopid = _gCommBll.GetSysParm("boss3_shopid");
                // Writes only when a non-empty id differs from the stored one, so a failed lookup
                // (empty result) never clears an existing boss3_shopid and an unchanged id causes
                // no write.
                if (_shopid.Length > 0 && _shopid != _CodeShopid)
                {
                    _gCommBll.SetSysParm("boss3_shopid", _shopid);
                }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
                LogWriter.WriteLog("云链-设置商户id-结束");
            });

        }
        /// <summary>
        /// 促销中心
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PromPlatform(string json)
        {
            ResultClass result = new ResultClass();
            // The window title decides the path: if a "促销中心" window is already open, its settings
            // are refreshed and it is shown again; otherwise the payload is normalized, the
            // database is prepared and a new form is opened.
            IntPtr hWnd = GFunc.FindWindow(null, "促销中心");
            LogWriter.WriteLog("促销中心:" + json);
            if (hWnd != IntPtr.Zero)
            {
                GFunc.ShowWindow(hWnd, 1);
                GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, 3);
                // This branch has no try/catch, unlike the new-window branch below.
                PromManClass promMandData = JsonConvert.DeserializeObject<PromManClass>(json);
                if (promMandData != null)
                {
                    //处理许可
                    SpContext _spc = SpContext.GetMcContext();
                    if (_spc.SParam == null)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请先调用类库函数Init初始化！";
                    }
                    else if (!_spc.SParam.IsConnectServer)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                    }
                    else
                    {
                        // Only settings are refreshed here; unlike the new-window branch,
                        // DecRateFlag is not written to the system parameters and promInitSql is
                        // not run.
                        _spc.SParam.AccFlag = promMandData.AccFlag;
                        _spc.SParam.giftFlag = promMandData.GiftFlag;
                        _spc.SParam.SaveFlag = promMandData.SaveFlag;
                        _spc.SParam.VipNewFlag = promMandData.VipNewFlag;
                        if (!string.IsNullOrEmpty(promMandData.yPos))
                        {
                            _spc.SParam.yPos = SISString.TryInt(promMandData.yPos);
                        }
                        _spc.SParam.ItemStatusSQL = SISString.Str2Str(promMandData.ItemStatusSQL);
                        // Null means the field was absent from the JSON, so the previous SParam
                        // value is kept; the same holds for DecRateFlag.
                        if (promMandData.NotUseFQ != null)
                        {
                            _spc.SParam.NotUseFQ = promMandData.NotUseFQ;
                        }

                        if (promMandData.DecRateFlag != null)
                        {
                            _spc.SParam.DecRateFlag = promMandData.DecRateFlag;
                        }
                        //21.2.22处理价格权限字段
                        promMandData.GrantString = SISString.Str2Str(promMandData.GrantString);
                        // Only a GrantString longer than seven characters changes PriceRight,
                        // which becomes one character from the end of GrantString followed by five
                        // from the end of the current PriceRight; for example, if Right takes
                        // trailing characters, "ABCDEFGH" with PriceRight "123456" gives "H23456".
                        // Shorter strings leave PriceRight as it was.
                        if (promMandData.GrantString.Length > 7)
                        {
                            _spc.SParam.PriceRight = SISString.Right(promMandData.GrantString, 1) + SISString.Right(_spc.SParam.PriceRight, 5);
                        }
                        result.ErrorCode = "1";
                        result.ErrorMessage = "";
                    }
                }
                else
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "促销中心页面失效，请关掉重进！";
                }
            }
            else
            {
                // The object created here is replaced by the deserialized one; a JSON payload of
                // null makes the next line throw, which the catch turns into an ErrorCode "0"
                // result carrying the exception message.
                PromManClass promMandata = new PromManClass();
                try
                {
                    promMandata = JsonConvert.DeserializeObject<PromManClass>(json);
                    promMandata.GrantString = SISString.Str2Str(promMandata.GrantString);
                    // Both branches end up storing the Str2Str result; the test only decides
                    // whether an empty-string literal is assigned instead.
                    if (string.IsNullOrEmpty(SISString.Str2Str(promMandata.ItemStatusSQL)))
                    {
                        promMandata.ItemStatusSQL = "";
                    }
                    else
                    {
                        promMandata.ItemStatusSQL = SISString.Str2Str(promMandata.ItemStatusSQL);
                    }
                    promMandata.yPos = SISString.Str2Str(promMandata.yPos);
                    if (promMandata.NotUseFQ != null)
                    {
                        promMandata.NotUseFQ = SISString.Str2Str(promMandata.NotUseFQ);
                    }
                    promMandata.SaveFlag = SISString.Str2Str(promMandata.SaveFlag);
                    promMandata.VipNewFlag = SISString.Str2Str(promMandata.VipNewFlag);
                    SpContext _spc = SpContext.GetMcContext();
                    if (_spc.SParam == null)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请先调用类库函数Init初始化！";
                    }
                    else if (!_spc.SParam.IsConnectServer)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                    }
                    else
                    {
                        GCommonBll _gCommByLL = new GCommonBll(_spc.SParam.dbHelper);
                        if (promMandata.DecRateFlag != null)
                        {
                            promMandata.DecRateFlag = SISString.Str2Str(promMandata.DecRateFlag);
                            // The system parameter is written only when the normalized value
                            // differs from the stored one, avoiding a database write on every
                            // open.
                            if (promMandata.DecRateFlag != _gCommByLL.GetSysParm("DecRateFlag"))
                            {
                                _gCommByLL.SetSysParm("DecRateFlag", promMandata.DecRateFlag);
                            }
                        }
                        // Runs the promotion setup SQL before any settings are applied or a form
                        // is opened.
                        _spc.SParam.dbHelper.ExecuteSql(InitSql.promInitSql);
                        _spc.SParam.AccFlag = promMandata.AccFlag;
                        _spc.SParam.giftFlag = promMandata.GiftFlag;
                        _spc.SParam.ItemStatusSQL = SISString.Str2Str(promMandata.ItemStatusSQL);
                        if (promMandata.NotUseFQ != null)
                        {
                            _spc.SParam.NotUseFQ = promMandata.NotUseFQ;
                        }
                        if (promMandata.DecRateFlag != null)
                        {
                            _spc.SParam.DecRateFlag = promMandata.DecRateFlag;
                        }
                        _spc.SParam.SaveFlag = promMandata.SaveFlag;
                        _spc.SParam.VipNewFlag = promMandata.VipNewFlag;
                        // yPos was passed through Str2Str above; an empty value leaves the
                        // previous SParam.yPos in place.
                        if (promMandata.yPos.Length > 0)
                        {
                            _spc.SParam.yPos = SISString.TryInt(promMandata.yPos);
                        }

                        // Success is set before the form is created, so an exception during form
                        // construction or Show replaces it with ErrorCode "0" in the catch.
                        result.ErrorCode = "1";
                        result.ErrorMessage = "";
                        // A non-empty trimmed PlanNo opens FrmSheetProm for that plan with mode
                        // "Q"; otherwise FrmSheetPromPlatform opens with the normalized
                        // GrantString.
                        if (promMandata.PlanNo.Trim().Length > 0)
                        {
                            //指定计划时调用旧促销
                            FrmSheetProm _promfrm = new FrmSheetProm(promMandata.PlanNo.Trim(), "Q");
                            _promfrm.Show();
                        }
                        else
                        {
                            FrmSheetPromPlatform _promfrmplatform = new FrmSheetPromPlatform(promMandata.GrantString);
                            _promfrmplatform.Show();
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = ex.Message;
                    LogWriter.WriteErrLog(ex);
                }
            }
            return JsonConvert.SerializeObject(result);
        }
        /// <summary>
        /// DES将对象进行加密
        /// </summary>
        /// <param name="encryptStr">待加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string DESEncrypt(string encryptStr)
        {
            // The DES output is percent-escaped with Uri.EscapeDataString so it can be embedded in
            // a URL query or path segment.
            return System.Uri.EscapeDataString(DES.Encrypt(encryptStr));
        }
      
        /// <summary>
        /// 电子海报接口
        /// </summary>
        /// <param name="json">y坐标</param>
        /// <returns></returns>
        public string ElecPoster(string json)
        {
            ResultClass result = new ResultClass();
            try
            {
                LogWriter.WriteLog("电子海报接口");
                SpContext _spc = SpContext.GetMcContext();
                // Initialization and the product's IsSupportEP flag are both checked before the
                // JSON is read, so an unsupported product returns ErrorCode "0" without touching
                // yPos.
                if (_spc.SParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                    LogWriter.WriteLog("请先调用类库函数Init初始化！");
                }
                else if (!_spc.SParam.IsSupportEP)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "当前产品不支持电子海报！";
                    LogWriter.WriteLog(result.ErrorMessage);
                }
                else
                {
                    // The JSON is optional: null or empty input skips straight to opening the
                    // poster window with the current yPos.
                    if (!string.IsNullOrEmpty(json))
                    {
                        dynamic _dynamic = JsonConvert.DeserializeObject<dynamic>(json);
                        // A missing yPos property reads as null on the dynamic object and becomes
                        // an empty string, which leaves SParam.yPos unchanged.
                        string _strYpos = _dynamic.yPos ?? string.Empty;
                        if (_strYpos.Length > 0)
                        {
                            _spc.SParam.yPos = SISString.TryInt(_strYpos);
                        }
                    }
                    // Success is recorded before the window is looked up, so reusing an open
                    // window and creating a new one both report ErrorCode "1" unless an exception
                    // follows.
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";
                    // The "电子海报" window, when open, is shown again instead of a second
                    // FrmElecPoster being created; a new form receives the whole SpContext rather
                    // than individual settings.
                    IntPtr hWnd = GFunc.FindWindow(null, "电子海报");
                    if (hWnd != IntPtr.Zero)
                    {
                        GFunc.ShowWindow(hWnd, 1);
                        GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, 3);
                    }
                    else
                    {
                        FrmElecPoster _elecPosterfrm = new FrmElecPoster(_spc);
                        _elecPosterfrm.Show();
                    }
                }
            }
            catch (Exception ex)
            {

                // Exceptions from parsing the JSON or creating the form end here, so the caller
                // always gets a serialized ResultClass instead of an exception.
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
           
            return JsonConvert.SerializeObject(result);

        }

    }
}
