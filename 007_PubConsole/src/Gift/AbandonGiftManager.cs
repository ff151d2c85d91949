/*
 * Exposes gift-certificate features to a host program as string-in, JSON-out entry points. Most of
 * them return an object whose ErrorCode is "1" on success and "0" on failure. Init must run first.
 * It builds a GGiftParam from the host's JSON, connects the database helper, brings the schema up
 * to date and loads branch parameters. It then publishes the result as the shared
 * SpContext.SGiftParam, which most other methods check for before doing any work. The management
 * methods open WinForms windows, while the payment methods call GiftBll and the online-coupon
 * calls on FrmScanCode; in list mode GiftPay chains GiftCertUse, WriteoffOnlineGiftData and
 * UpdateGiftCertState. Exceptions are caught in each method, logged, and returned as ErrorCode "0"
 * with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Drawing;
using System.Linq;

namespace PubConsole.Gift
{
    /// <summary>
    /// 礼券
    /// </summary>
    public class AbandonGiftManager
    {
        /// <summary>
        /// Dispatcher for the host. The payload arrives percent-encoded and is unescaped once
        /// before being handed to the chosen method as JSON. Only the four window and
        /// initialization methods can be reached this way. Any other name returns ErrorCode "0" and
        /// leaves shared state alone. The unescape runs outside any try, so utf8 must not be null.
        /// Example: "Init" with "%7B%7D" passes "{}" to Init.
        /// </summary>
        public string CallProm(string methodName, string utf8)
        {
            string result = string.Empty;
            string jsonInput = System.Uri.UnescapeDataString(utf8).ToString();
            switch (methodName)
            {
                case "Init":
                    result = this.Init(jsonInput);
                    break;
                case "GiftSetting":
                    result = this.GiftSetting(jsonInput);
                    break;
                case "GiftTypeMan":
                    result = this.GiftTypeMan(jsonInput);
                    break;
                case "GiftCertMan":
                    result = this.GiftCertMan(jsonInput);
                    break;
                default:
                    result = "{\"ErrorCode\":\"0\",\"ErrorMessage\":\"无效的函数名称！\"}";
                    break;
            }
            return result;
        }

        #region 定义接口

        /// <summary>
        /// 初始函数(必须调用)
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal string Init(string json)
        {
            // The raw init JSON carries login data, so it is written to the log only in encrypted
            // form. The empty catch keeps a logging or encryption failure from stopping
            // initialization.
            try { LogWriter.WriteLog("GiftManager.Init:" + AES.Encrypt(json, "YOUR-AES-KEY-16B"), false); } catch (Exception) { }
            InitGiftJson initJson = new InitGiftJson();
            ResultClass result = new ResultClass();
            string sPasswd = string.Empty;
            try
            {
                // From here on, any exception lands in the closing catch and is returned as
                // ErrorCode "0" with the exception message. That includes JSON that fails to
                // deserialize.
                initJson = JsonConvert.DeserializeObject<InitGiftJson>(json);
                GGiftParm ggp = new GGiftParm();
                ggp.AppId = GFunc.AppId;
                // The product id is stored lower-case. InitCalculateParam compares it against a
                // lower-case literal, and the product checks in later methods lower-case it again
                // before use.
                ggp.ProductId = SISString.Str2Str(initJson.ProductId).ToLower();
                // This default theme color is kept when ThemeColor is blank or when
                // ColorTranslator.FromHtml rejects the value. The inner catch swallows the parse
                // error, so an unparsable color never fails Init. A value FromHtml accepts, such
                // as "#FF0000", replaces the default.
                Color maint = Color.FromArgb(0, 160, 233);
                try
                {
                    if (!string.IsNullOrWhiteSpace(initJson.ThemeColor))
                    {
                        maint = System.Drawing.ColorTranslator.FromHtml(initJson.ThemeColor);
                    }
                }
                catch (Exception)
                {
                }
                ggp.ThemeColor = maint;
                ggp.IsWdForWinXp = initJson.IsWdForWinXp;
                ggp.ProductName = SISString.Str2Str(initJson.ProductName);
                ggp.OperId = initJson.OperId;
                ggp.zbBranchNo = SISString.Str2Str(initJson.zbBranchNo);
                ggp.BranchNo = SISString.Str2Str(initJson.BranchNo);
                ggp.StockNo = SISString.Str2Str(initJson.StockNo);
                ggp.AppDir = initJson.AppDir;
                // A non-empty AppDir is also handed to LogWriter.appDir, and the same directory
                // later receives pubProm.ini.
                if (ggp.AppDir.Length > 0)
                {
                    LogWriter.appDir = ggp.AppDir;
                }
                // These settings are fixed here rather than taken from the request: price rights,
                // empty data-grant type, rate format and the two date formats.
                ggp.PriceRight = "011111";
                ggp.DataGrantType = "";
                ggp.RateFormat = "N2";
                ggp.DateFormat = "yyyy-MM-dd";
                ggp.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                ggp.is_SelfPos = initJson.is_SelfPos;
                // LogPass arrives in the form GFunc.StrDecrypt expects and is decrypted only to
                // build the connection string. A null or empty value is passed through unchanged.
                if (!string.IsNullOrEmpty(initJson.LogPass))
                {
                    sPasswd = GFunc.StrDecrypt(initJson.LogPass);
                }
                else { sPasswd = initJson.LogPass; }
                ggp.Oper_GrantBranch = SISString.Str2Str(initJson.Oper_GrantBranch);
                // The helper is set up in a fixed order: Web API URL, then connection string, then
                // SetSqlConn. Parameters are published to mCtx.SGiftParam before
                // InitCalculateParam and InitRelaParam run, because both read the helper through
                // that property.
                ggp.dbHelper = new DBHelper();
                ggp.dbHelper.webApiHelper.WebApiUrl = initJson.webApiUrl;
                ggp.ServerConnStr = ggp.dbHelper.GetConnectString(initJson.ServerName, "", initJson.Database, initJson.LogId, sPasswd, ggp.AppId, "");
                ggp.dbHelper.ConnectString = ggp.ServerConnStr;
                SpContext mCtx = SpContext.GetMcContext();
                ggp.dbHelper.SetSqlConn();
                // The other entry points test for this assignment with their SGiftParam == null
                // checks.
                mCtx.SGiftParam = ggp;
                //初始化SQL
                InitDbsql(ggp.dbHelper);
                // InitDbsql has already created or upgraded the tables and procedures by this
                // point, so the parameter reads that follow can query them. InitDbsql rethrows on
                // failure, which aborts Init with ErrorCode "0".
                this.InitCalculateParam(mCtx);
                this.InitRelaParam(mCtx);
                mCtx.SGiftParam.SGConn = new GConn();
                // This applies only when the granted-branch list contains the quoted code '000'
                // and the product name contains a specific marker. The branches returned by
                // GetBranchInfo are then inserted right after the list's first character. Each
                // inserted branch carries a trailing comma, so the fragment joins onto the
                // original contents. Example: "('000')" with branches 01 and 02 becomes "(" +
                // "'01','02'," + "'000')" = "('01','02','000')".
                if (ggp.Oper_GrantBranch.Length > 0 && ggp.Oper_GrantBranch.IndexOf("'000'") != -1)
                {
                    if (mCtx.SGiftParam.ProductName.IndexOf("秤心管家") != -1)
                    {
                        string sSql = string.Empty;

                        RptQueryBll rpt = new RptQueryBll(ggp.dbHelper);

                        DataTable dtBranchInfo = rpt.GetBranchInfo("5");
                        for (int i = 0; i < dtBranchInfo.Rows.Count; i++)
                        {
                            sSql += "'" + dtBranchInfo.Rows[i]["branch_no"].ToString() + "',";
                        }

                        ggp.Oper_GrantBranch = ggp.Oper_GrantBranch.Substring(0, 1) + sSql + ggp.Oper_GrantBranch.Substring(1);
                        mCtx.SGiftParam.Oper_GrantBranch = ggp.Oper_GrantBranch;
                    }
                }
                // Success is recorded before the ini file is written and the version is logged. An
                // exception in those later steps still overwrites it with ErrorCode "0".
                result.ErrorCode = "1";
                result.ErrorMessage = "";
                string iniPath = string.Empty;
                if (ggp.AppDir.Length > 0)
                {
                    iniPath = System.IO.Path.Combine(ggp.AppDir, "pubProm.ini");
                }
                else
                {
                    iniPath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "pubProm.ini");
                }
                // File.Create returns an open stream. Disposing it at once leaves an empty file
                // that SetLocalSysParam can then write to.
                if (!System.IO.File.Exists(iniPath))
                {
                    System.IO.File.Create(iniPath).Dispose();
                }
                // The stored connection entry is the four values joined by '|'. The password part
                // is LogPass exactly as received, not the decrypted sPasswd. A null webApiUrl is
                // stored as an empty string.
                var reUri = initJson.ServerName+ "|"+ initJson.Database + "|" + initJson.LogId + "|" + initJson.LogPass;
                SIIniFile.SetLocalSysParam("app_env", "GI_ServerConnStr", reUri, iniPath);
                SIIniFile.SetLocalSysParam("app_env", "GI_WebApiUrl", initJson.webApiUrl??string.Empty, iniPath);

                LogWriter.WriteLog("apppath:" + System.Environment.CurrentDirectory, false);
                LogWriter.WriteLog("初始化参数: ProductId:" + ggp.ProductId + " ProductName:" + ggp.ProductName + " zbBranchNo:" + ggp.zbBranchNo + " BranchNo:" + ggp.BranchNo + " StockNo:" + ggp.StockNo + " AppDir:" + ggp.AppDir , false);
                // Logs the file version of the executing assembly so that log entries can be
                // matched to the deployed build.
                System.Reflection.Assembly currentProcess = System.Reflection.Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(currentProcess.Location);
                LogWriter.WriteLog("[程序:" + info.FileVersion + "]", false);
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券设置
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal string GiftSetting(string json)
        {
            GiftSetJson giftJson = new GiftSetJson();
            ResultClass result = new ResultClass();
            try
            {
                // An empty payload skips deserialization. Either an empty payload or a blank
                // GrantString makes the grant string "1", which is passed unchanged to
                // FrmGiftSetting.
                if (json.Length > 0)
                {
                    giftJson = JsonConvert.DeserializeObject<GiftSetJson>(json);
                }
                else
                {
                    giftJson.GrantString = "1";
                }
                if (SISString.Str2Str(giftJson.GrantString) == "")
                {
                    giftJson.GrantString = "1";
                }
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // The window is shown modelessly, so ErrorCode "1" is returned as soon as it
                    // opens, not when it closes. The window title is the product name given at
                    // Init.
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";
                    FrmGiftSetting giftManger = new FrmGiftSetting(giftJson.GrantString);
                    giftManger.Text = mCtx.SGiftParam.ProductName;
                    giftManger.Show();
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券类型维护
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal string GiftTypeMan(string json)
        {
            ResultClass result = new ResultClass();
            GiftTypeJson giftJson = new GiftTypeJson();
            try
            {
                // Unlike GiftSetting, this method requires a payload. An empty string deserializes
                // to null, the member access on the next line then throws, and the catch reports
                // the error.
                giftJson = JsonConvert.DeserializeObject<GiftTypeJson>(json);
                giftJson.GrantString = SISString.Str2Str(giftJson.GrantString);
                if (string.IsNullOrEmpty(SISString.Str2Str(giftJson.ItemStatusSQL)))//定制礼卷类型维护窗口，在初始化GiftTypeMan方法中传入sql参数
                { giftJson.ItemStatusSQL = ""; }
                else
                { giftJson.ItemStatusSQL = SISString.Str2Str(giftJson.ItemStatusSQL); }
                giftJson.yPos = SISString.Str2Str(giftJson.yPos);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                    return JsonConvert.SerializeObject(result);
                }
                // The item-status SQL is stored on the shared parameters, not passed to the form.
                // It stays in effect for later windows until another GiftTypeMan call replaces it.
                // An absent value stores an empty string.
                mCtx.SGiftParam.ItemStatusSQL = SISString.Str2Str(giftJson.ItemStatusSQL);
                // yPos is applied only when supplied, after conversion by SISString.TryInt.
                // Otherwise the value from an earlier call stays in the shared parameters.
                if (giftJson.yPos.Length > 0)
                {
                    mCtx.SGiftParam.yPos = SISString.TryInt(giftJson.yPos);
                }
                result.ErrorCode = "1";
                result.ErrorMessage = "";
                FrmGiftTypeMan giftManger = new FrmGiftTypeMan(giftJson.GrantString);
                giftManger.Show();
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券管理
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal string GiftCertMan(string json)
        {
            ResultClass result = new ResultClass();
            GiftCertJson giftJson = new GiftCertJson();
            try
            {
                // Same flow as GiftTypeMan without the SQL setting: require Init, optionally
                // update yPos, then open FrmGiftCertMan modelessly with the normalized grant
                // string.
                giftJson = JsonConvert.DeserializeObject<GiftCertJson>(json);
                giftJson.GrantString = SISString.Str2Str(giftJson.GrantString);
                giftJson.yPos = SISString.Str2Str(giftJson.yPos);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                    return JsonConvert.SerializeObject(result);
                }
                if (giftJson.yPos.Length > 0)
                {
                    mCtx.SGiftParam.yPos = SISString.TryInt(giftJson.yPos);
                }
                result.ErrorCode = "1";
                result.ErrorMessage = "";
                FrmGiftCertMan giftManger = new FrmGiftCertMan(giftJson.GrantString);
                giftManger.Show();
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券使用
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftCertUse(string json)
        {
            // The whole G_giftuse request is echoed back with its result filled in. Callers
            // therefore see both the status and any fields StartUseCert changed on the object.
            G_giftuse giftInfo = new G_giftuse();
            try
            {
                giftInfo = JsonConvert.DeserializeObject<G_giftuse>(json);
                LogWriter.WriteLog("礼券核销开始", false);
                LogWriter.WriteLog(json, true);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // With certificate checking turned off, a normal till accepts the certificate
                    // without any database check and gets "1". In self-service mode the call
                    // returns "0" with a message asking for the check option to be enabled. Both
                    // cases return early, before the end-of-write-off log line.
                    if (!mCtx.SGiftParam.IsCertUse)
                    {
                        if (mCtx.SGiftParam.is_SelfPos)
                        {
                            giftInfo.result.ErrorCode = "0";
                            giftInfo.result.ErrorMessage = "自助收银模式需开启检测礼券有效性选项！";
                        }
                        else
                        {
                            giftInfo.result.ErrorCode = "1";
                            giftInfo.result.ErrorMessage = "";
                            LogWriter.WriteLog("礼券核销--不校验礼券状态，直接返回成功！", false);
                        }
                        return JsonConvert.SerializeObject(giftInfo);
                    }
                    // StartUseCert receives the request object and the context. When it fails it
                    // may already have put a message into giftInfo.result; the generic failure
                    // text below is used only when that message is empty.
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    string errinfo = string.Empty;
                    if (bll.StartUseCert(giftInfo, mCtx))
                    {
                        giftInfo.result.ErrorCode = "1";
                        giftInfo.result.ErrorMessage = "";
                    }
                    else
                    {
                        giftInfo.result.ErrorCode = "0";
                        if (string.IsNullOrEmpty(giftInfo.result.ErrorMessage))
                        {
                            giftInfo.result.ErrorMessage = "核销失败！";
                        }
                    }
                    LogWriter.WriteLog("礼券核销结束", false);
                }
            }
            catch (Exception ex)
            {
                giftInfo.result.ErrorCode = "0";
                giftInfo.result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(giftInfo);
        }

        /// <summary>
        /// 礼券查询
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftQuery(string json)
        {
            ResultClass result = new ResultClass();
            try
            {
                RptQueryClass rptClass = JsonConvert.DeserializeObject<RptQueryClass>(json);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";
                    // Grant string normalization: an empty value becomes "111". Values shorter
                    // than three characters are padded as noted below, and longer values pass
                    // through unchanged.
                    rptClass.GrantString = SISString.Str2Str(rptClass.GrantString);
                    if (rptClass.GrantString == "")
                    {
                        rptClass.GrantString = "111";
                    }
                    if (rptClass.GrantString.Length < 3)
                    {
                        // Short values are padded with '1' to three characters, so "0" becomes "011".
                        rptClass.GrantString = rptClass.GrantString.PadRight(3, '1');
                    }
                    // As in the other window methods, yPos reaches the shared parameters only when
                    // it is non-empty.
                    if (rptClass.yPos.Length > 0)
                    {
                        mCtx.SGiftParam.yPos = SISString.TryInt(rptClass.yPos);
                    }
                    // Formats are re-read from the database on every query, so parameter changes
                    // made after Init show up in the report window.
                    InitRelaParam(mCtx);
                    FrmRpts frmRpts = new FrmRpts(rptClass, InterfaceFlag.GIft);//调用礼券查询窗体时，添加了一个参数，用于调用接口时，区分是调用礼券还是免费品（之前码单查询）
                    frmRpts.Show();
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 初始化建库脚本
        /// </summary>
        /// <param name="helper"></param>
        private bool InitDbsql(DBHelper helper)
        {
            try
            {
                GCommonBll commonBll = new GCommonBll(helper);
                // Brings the database up to the scripts held by InitSQL_Gift. If the table script,
                // procedure dictionary and upgrade script are all empty, nothing is executed and
                // the method still returns true.
                InitSQL_Gift.InitProcList();
                if (InitSQL_Gift.CreateTbSql.Length > 0 || InitSQL_Gift.procDic.Count > 0 || InitSQL_Gift.upgradeSQL.Length > 0)
                {
                    string dicTime = "";
                    bool execFlag = false;
                    string sSql = "";
                    string newTime = "";
                    //从上次更新时间获得数据
                    InitSQL_Gift.builDate = System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyy-MM-dd HH:mm");
                    // The stamp is the assembly file's last write time at minute precision.
                    // Deploying a build with a newer file time over an older one therefore
                    // triggers a full re-run.
                    newTime = InitSQL_Gift.builDate;
                    // The stored stamp matters only when NeedReExec is set. An empty value, "0" or
                    // a 19-character value forces a run. Any other value gets ":00" appended and
                    // is parsed; a run is forced when it cannot be parsed or is earlier than the
                    // build stamp. Example: a stored stamp one minute older than the build stamp
                    // runs everything, while an equal stamp skips it.
                    if (InitSQL_Gift.NeedReExec)
                    {
                        dicTime = SISString.Str2Str(commonBll.GetSysParm("pub_Gfit_lastExec"));
                        if (dicTime.Length > 0 && dicTime != "0" && dicTime.Length != 19)
                        {

                            // builDate has the "yyyy-MM-dd HH:mm" shape. Appending ":00" supplies
                            // the seconds field that Convert.ToDateTime parses.
                            DateTime dt2 = Convert.ToDateTime(InitSQL_Gift.builDate + ":00");
                            if (DateTime.TryParse(dicTime + ":00", out DateTime dt1))
                            {
                                if (dt1 < dt2)
                                {
                                    execFlag = true;
                                }
                            }
                            else
                            {
                                execFlag = true;
                            }
                        }
                        else
                        {
                            execFlag = true;
                        }
                    }

                    // The table script also runs when execFlag is off but t_pub_gift_class is
                    // missing, as on an empty database. On that path the stamp is written right
                    // here, because the later stamp write happens only when execFlag is set.
                    if (execFlag || !helper.TabExists("t_pub_gift_class"))
                    {
                        helper.ExecuteSql(InitSQL_Gift.CreateTbSql);
                        if (!execFlag)
                            commonBll.SetSysParm("pub_Gfit_lastExec", newTime);
                    }

                    // Shared scripts from PubInitSQL are collected into a list and executed one by
                    // one, only on a full run.
                    if (execFlag)
                    {
                        List<string> initPublist = new List<string>();
                        PubInitSQL.InitDBSql(initPublist);
                        foreach (string CreateSql in initPublist)
                        {
                            helper.ExecuteSql(CreateSql);
                        }
                    }

                    if (execFlag)
                    {
                        if (InitSQL_Gift.procDic.Count > 0)
                        {
                            string proc = "";
                            string procValue;
                            // Each procedure is dropped if it exists. It is then created only when
                            // the second existence check finds it absent, so creation is skipped
                            // if the object is still present after the drop step.
                            foreach (KeyValuePair<string, string> kv in InitSQL_Gift.procDic)
                            {
                                proc = kv.Key;
                                procValue = kv.Value;
                                sSql = "drop proc " + proc;
                                if (helper.DbObjectExists(proc, "P"))
                                {
                                    helper.ExecuteSql(sSql);
                                }

                                if (!helper.DbObjectExists(proc, "P"))
                                {
                                    helper.ExecuteSql(procValue);
                                }
                            }
                        }
                    }

                    if (execFlag)
                    {
                        if (InitSQL_Gift.upgradeSQL.Length > 0)
                        {
                            helper.ExecuteSql(InitSQL_Gift.upgradeSQL);
                        }
                        // The stamp is written only after every stage ran, so a stage that throws
                        // runs them all again on the next start.
                        commonBll.SetSysParm("pub_Gfit_lastExec", newTime);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so Init sees it and reports ErrorCode
                // "0".
                LogWriter.WriteErrLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 初始化计算相关参数
        /// </summary>
        /// <param name="spCont"></param>
        protected void InitCalculateParam(SpContext spCont)
        {
            //是否启用礼券核销
            spCont.SGiftParam.IsCertUse = GetCalculteParam(spCont, "pos_check_gwj", "0") == "1";
            // Each flag comes from GetCalculteParam and is true only for the exact value "1". One
            // specific product id always has certificate checking on, whatever the parameter
            // holds.
            if (spCont.SGiftParam.ProductId.Equals("sxpospro11"))
            {
                spCont.SGiftParam.IsCertUse = true;
            }
            //启用单品提交礼券限制
            spCont.SGiftParam.PosUseOneTypeGiftPerSale = GetCalculteParam(spCont, "pos_one_type_gift", "0") == "1";
            //启用礼券列表收款
            spCont.SGiftParam.ShowPosPayGiftList = GetCalculteParam(spCont, "gift_certificate_select", string.Empty) == "1";
            //启用手工选择礼券
            spCont.SGiftParam.CanHandlerGift = GetCalculteParam(spCont, "gift_manual_select", string.Empty) == "1";
            // Only this flag gets its own log line. The full set is logged together at the end of
            // the method.
            if (spCont.SGiftParam.CanHandlerGift)
            {
                LogWriter.WriteLog("已开启gift_manual_select参数。", false);
            }
            //使用单张礼券
            spCont.SGiftParam.Sale_Use_OneCoupons = GetCalculteParam(spCont, "sale_use_onecoupons", "0") == "1";
            //会员优惠券列表不可见
            spCont.SGiftParam.PosVipGiftInvisible = GetCalculteParam(spCont, "pos_notvis_couponslist", string.Empty) == "1";
            //礼券自动核销
            spCont.SGiftParam.PubGiftAutoUse = GetCalculteParam(spCont, "pub_gift_autoUse", "0") == "1";

            //微服务秘钥
            spCont.SGiftParam.wx_secretkey = GetCalculteParam(spCont, "wxsf_privateSecretKey", "");

            //微服务偏移值
            spCont.SGiftParam.wx_iv = GetCalculteParam(spCont, "wxsf_privateSecretOffset", "");

            //不显示正确的金额
            spCont.SGiftParam.PosVipGiftNormalPrice = GetCalculteParam(spCont, "pub_gift_normalprice", string.Empty) == "1";

            // use_proxy must split into exactly three '|'-separated parts after trimming: flag,
            // host, port. Any other count leaves GPubClass's proxy settings as they were. Example:
            // "1|host|8080" gives UseProxy true, ProxyIP "host" and ProxyPort "8080".
            string useProxyPrms = GetCalculteParam(spCont, "use_proxy", string.Empty);
            if (!string.IsNullOrEmpty(useProxyPrms))
            {
                string[] psInfo = useProxyPrms.Trim().Split('|');
                if (psInfo.Length == 3)
                {
                    GPubClass.UseProxy = psInfo[0].Trim() == "1";
                    GPubClass.ProxyIP = psInfo[1].Trim();
                    GPubClass.ProxyPort = psInfo[2].Trim();
                }
            }
            try
            {
                // The secret key and offset appear as "***" when set, so their values never reach
                // the log. The snapshot is built inside try so that a logging failure cannot fail
                // Init.
                var calcParams = new
                {
                    spCont.SGiftParam.IsCertUse,
                    spCont.SGiftParam.PosUseOneTypeGiftPerSale,
                    spCont.SGiftParam.ShowPosPayGiftList,
                    spCont.SGiftParam.CanHandlerGift,
                    spCont.SGiftParam.Sale_Use_OneCoupons,
                    spCont.SGiftParam.PosVipGiftInvisible,
                    spCont.SGiftParam.PubGiftAutoUse,
                    wx_secretkey = string.IsNullOrEmpty(spCont.SGiftParam.wx_secretkey) ? "" : "***",
                    wx_iv = string.IsNullOrEmpty(spCont.SGiftParam.wx_iv) ? "" : "***",
                    spCont.SGiftParam.PosVipGiftNormalPrice,
                    useProxyPrms
                };
                LogWriter.WriteLog("记录计算礼券参数：" + JsonConvert.SerializeObject(calcParams), false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取计算礼券参数
        /// </summary>
        /// <param name="spCont"></param>
        /// <param name="sys_var_id"></param>
        /// <param name="defalutVal"></param>
        /// <returns></returns>
        protected string GetCalculteParam(SpContext spCont, string sys_var_id, string defalutVal)
        {
            // The parameter is looked up for BranchNo first. When that returns the default, and
            // BranchNo differs from zbBranchNo, it is looked up again for zbBranchNo. Because the
            // fallback compares values, a branch that explicitly stores the default value is also
            // overridden. Example: pos_check_gwj with default "0", the branch returns "0" and
            // zbBranchNo returns "1", so the result is "1".
            GCommonBll gCommonBll = new GCommonBll(spCont.SGiftParam.dbHelper);
            string sPrtNo = string.Empty;
            sPrtNo = gCommonBll.GetSysParm(spCont.SGiftParam.BranchNo, sys_var_id, defalutVal);
            if (sPrtNo == defalutVal && spCont.SGiftParam.BranchNo != spCont.SGiftParam.zbBranchNo)
            {
                sPrtNo = gCommonBll.GetSysParm(spCont.SGiftParam.zbBranchNo, sys_var_id, defalutVal);
            }
            return sPrtNo;
        }

        /// <summary>
        /// 初始化相关业务参数
        /// </summary>
        /// <param name="spCont"></param>
        protected void InitRelaParam(SpContext spCont)
        {
            // All values come from zbBranchNo only, with no BranchNo lookup. PriceFormat reads the
            // same MoneyMask key as AmountFormat. EnterToNextCell is static on SpContext, so it
            // applies to the whole process.
            GCommonBll gCom = new GCommonBll(spCont.SGiftParam.dbHelper);
            spCont.SGiftParam.AmountFormat = gCom.GetSysParm(spCont.SGiftParam.zbBranchNo, "MoneyMask", "N2");
            spCont.SGiftParam.NumberFormat = gCom.GetSysParm(spCont.SGiftParam.zbBranchNo, "NumberMask", "N2");
            spCont.SGiftParam.PriceFormat = gCom.GetSysParm(spCont.SGiftParam.zbBranchNo, "MoneyMask", "N2");
            spCont.SGiftParam.enabled_wcf = gCom.GetSysParm(spCont.SGiftParam.zbBranchNo, "enabled_wcf", "0");
            SpContext.EnterToNextCell = gCom.GetSysParm(spCont.SGiftParam.zbBranchNo, "ProcessEnterKey", "1") == "1";
        }

        internal void NullMethod()
        {
            // Does no work beyond logging. A missing Init is reported only in the log, never to
            // the caller.
            LogWriter.WriteLog("空方法调用开始", false);
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    LogWriter.WriteLog("请先调用类库函数Init初始化！", false);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            LogWriter.WriteLog("空方法调用结束", false);
        }

        public string AutoUseGiftCert(string json)
        {
            G_giftuse giftInfo = new G_giftuse();
            try
            {
                giftInfo = JsonConvert.DeserializeObject<G_giftuse>(json);
                LogWriter.WriteLog("礼券自动核销开始", false);
                LogWriter.WriteLog(json, true);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (mCtx.SGiftParam.PubGiftAutoUse)
                {
                    // Auto write-off walks the member's valid certificates from
                    // GetVipValidGiftData in table order. Each row whose gift_type_flag is "0" is
                    // tried through InputGift, and payAmt tracks the amount still to pay.
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    DataTable dtGifts = bll.GetVipValidGiftData(giftInfo.card_id, mCtx.SGiftParam.BranchNo);
                    decimal payAmt = giftInfo.needPayAmt;
                    foreach (DataRow dr in dtGifts.Rows)
                    {
                        if (SISString.TryStr(dr["gift_type_flag"]) != "0")
                        {
                            continue;
                        }
                        // A fresh request object is built for each certificate, seeded with the
                        // caller's state and the current payAmt. Its results are copied back onto
                        // giftInfo after every attempt, successful or not.
                        G_giftuse gUseInfo = new G_giftuse();
                        gUseInfo.giftcert_no = SISString.TryStr(dr["giftcert_no"]);
                        gUseInfo.card_id = giftInfo.card_id;
                        gUseInfo.VipSaleState = giftInfo.VipSaleState;
                        gUseInfo.UsedGiftList = giftInfo.UsedGiftList;
                        gUseInfo.use_amt = giftInfo.use_amt;
                        gUseInfo.needPayAmt = payAmt;
                        gUseInfo.listPay = giftInfo.listPay;
                        gUseInfo.listSaleFlow = giftInfo.listSaleFlow;
                        if (bll.InputGift(mCtx, gUseInfo))
                        {
                            // On success the used amount is subtracted and a payment line with
                            // pay_way "SHP" and the certificate number is added. Example:
                            // needPayAmt 100 and use_amt 30 leave payAmt at 70.
                            payAmt = payAmt - gUseInfo.use_amt;
                            G_payflow g_Payflow = new G_payflow();
                            g_Payflow.card_no = gUseInfo.giftcert_no;
                            g_Payflow.pay_way = "SHP";
                            giftInfo.listPay.Add(g_Payflow);
                            if (giftInfo.listGift == null)
                            {
                                giftInfo.listGift = new List<G_giftInfo>();
                            }

                            if (giftInfo.bsFlag != "1")  //当前是销售业务时，直接插入券列表
                            {
                                // With bsFlag "1" the payment line above is still added, but the
                                // certificate list is not extended.
                                G_giftInfo gInfo = new G_giftInfo();
                                gInfo.giftcert_no = gUseInfo.giftcert_no;
                                gInfo.giftcert_amt = gUseInfo.use_amt;
                                giftInfo.listGift.Add(gInfo);
                            }
                        }
                        giftInfo.listSaleFlow = gUseInfo.listSaleFlow;
                        giftInfo.giftcert_no = gUseInfo.giftcert_no;
                        giftInfo.use_amt = gUseInfo.use_amt;
                        giftInfo.update_flag = gUseInfo.update_flag;
                        giftInfo.needPayAmt = gUseInfo.needPayAmt;
                        giftInfo.VipSaleState = gUseInfo.VipSaleState;
                        giftInfo.UsedGiftList = gUseInfo.UsedGiftList;
                        // Stopping rules: single-coupon mode stops after the first tried
                        // certificate, and payAmt at or below zero stops the loop. The loop also
                        // stops when the needPayAmt copied back from InputGift differs from
                        // payAmt. Example: starting at 100, a 30 success leaves payAmt at 70, so
                        // the loop goes on only if InputGift also set needPayAmt to 70. A failed
                        // attempt changes neither value unless InputGift altered needPayAmt.
                        if (giftInfo.needPayAmt != payAmt || mCtx.SGiftParam.Sale_Use_OneCoupons || payAmt <= 0)
                        {
                            break;
                        }
                    }
                    // "1" is returned even when no certificate was applied, for example when the
                    // member has none with gift_type_flag "0". Callers must inspect the returned
                    // lists and amounts to see what changed.
                    giftInfo.result.ErrorCode = "1";
                    giftInfo.result.ErrorMessage = "";
                }
                else
                {
                    // With the auto write-off parameter off, nothing is queried and the request
                    // comes back with "0".
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "未勾选“前台礼券自动核销”选择项!";
                }
                LogWriter.WriteLog("礼券自动核销结束", false);
            }
            catch (Exception ex)
            {
                giftInfo.result.ErrorCode = "0";
                giftInfo.result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(giftInfo);
        }

        /// <summary>
        /// 更新券状态
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string UpdateGiftCertState(string json)
        {
            ResultClass result = new ResultClass();
            GiftUseJson giftuseInfo = new GiftUseJson();
            try
            {
                giftuseInfo = JsonConvert.DeserializeObject<GiftUseJson>(json);
                LogWriter.WriteLog("开始更新礼券状态", false);
                LogWriter.WriteLog("更新礼券状态:" + json, false);
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                    return JsonConvert.SerializeObject(result);
                }
                GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);

                string errMsg = string.Empty;
                bool isSuccess = true;
                // GiftCertNo is a '|'-separated list, and empty entries are dropped. Every
                // remaining entry therefore has at least one character for the Substring(0, 1)
                // checks below. Example: "A|=B||C" yields A, =B and C.
                string[] gps = giftuseInfo.GiftCertNo.Split('|');
                List<string> certNoList = gps.Where(t => t.Length > 0).ToList();

                foreach (string certNo in certNoList)
                {
                    // With certificate checking off, the first number that is not an "=" entry
                    // under OptType "2" ends the call with "1" and no database change. This
                    // happens even if earlier "=" entries in the list were already returned by the
                    // online call.
                    if (!mCtx.SGiftParam.IsCertUse)
                    {
                        if(!(giftuseInfo.OptType == "2" && certNo.Substring(0, 1) == "="))
                        {
                            result.ErrorCode = "1";
                            result.ErrorMessage = "";
                            LogWriter.WriteLog("更新礼券状态--不校验礼券状态，直接返回成功！", false);
                            return JsonConvert.SerializeObject(result);
                        }
                    }
                    // A leading "=" marks an online coupon. With CoupleType 0 and OptType "2" it
                    // is returned through FrmScanCode.ReturnVoucher using the text after the "=":
                    // "=AB12" sends "AB12". The first failure ends the call with the message from
                    // that call.
                    if (giftuseInfo.CoupleType == 0 && giftuseInfo.OptType == "2" && certNo.Substring(0, 1) == "=")
                    {
                        LogWriter.WriteLog("线上优惠券取消开始 单号：" + giftuseInfo.FlowNo + " 优惠券标识：" + certNo, false);
                        string strMsgError = string.Empty;
                        FrmScanCode frm = new FrmScanCode("");
                        if (!FrmScanCode.ReturnVoucher(giftuseInfo.FlowNo, giftuseInfo.CardNo, certNo.Substring(1, certNo.Length - 1), giftuseInfo.Memo, ref strMsgError))
                        {
                            LogWriter.WriteLog("更新线上券出错，错误信息：" + strMsgError, false);
                            result.ErrorCode = "0";
                            result.ErrorMessage = strMsgError;
                            return JsonConvert.SerializeObject(result);
                        }

                        result.ErrorCode = "1";//状态更新时,如果线上券状态更新成功
                        result.ErrorMessage = "";
                        LogWriter.WriteLog("线上礼券状态更新，券号[" + certNo + "],成功!", false);

                        // Clearing isSuccess means the local update pass below is skipped for the
                        // whole call once any online coupon has been returned. This includes local
                        // numbers in the same list.
                        isSuccess = false;
                        continue;
                    }
                    t_rm_gift_certificate giftModel = null;
                    // OptType "2" looks the number up whatever its status. Other types fetch only
                    // a certificate in status "1", so an unavailable certificate reads as not
                    // found.
                    if (giftuseInfo.OptType == "2")
                    {
                        giftModel = bll.GetGiftCertNoModel(certNo);
                    }
                    else
                    {
                        giftModel = bll.GetGiftCertNoByStatusModel(certNo, "1");
                    }
                    if (giftModel == null)
                    {
                        isSuccess = false;
                        result.ErrorCode = "0";
                        result.ErrorMessage = string.Format("支付列表中的礼券[{0}]不存在！", certNo);
                        break;
                    }
                    else
                    {
                        // Validation stops at the first bad number. A number fails when its face
                        // value is missing, when its status is not "1" for OptType other than "2",
                        // or when its status is not "2" for OptType "2".
                        if (giftModel.gift_money == null)
                        {
                            isSuccess = false;
                            result.ErrorCode = "0";
                            result.ErrorMessage = string.Format("礼券[{0}]的面值为空!", giftModel.giftcert_no);
                            break;
                        }
                        if (giftModel.status != "1" && giftuseInfo.OptType != "2")
                        {
                            isSuccess = false;
                            result.ErrorCode = "0";
                            result.ErrorMessage = string.Format("礼券[{0}]状态不是可用的!", giftModel.giftcert_no);
                            break;
                        }
                        if (giftModel.status != "2" && giftuseInfo.OptType == "2")
                        {
                            isSuccess = false;
                            result.ErrorCode = "0";
                            result.ErrorMessage = string.Format("礼券[{0}]状态异常不能更新为可用!", giftModel.giftcert_no);
                            break;
                        }
                        LogWriter.WriteLog("礼券状态更新，券号[" + giftModel.giftcert_no + "]，更新前状态：[" + giftModel.status + "]!", false);
                    }
                }

                // CoupleType 1 with OptType "2" refunds each CoupleData entry by Coupon_Id through
                // RefundCoupon. The first failure returns at once, and any success also disables
                // the local update pass.
                if (giftuseInfo.CoupleType == 1 && giftuseInfo.OptType == "2" && giftuseInfo.CoupleData != null && giftuseInfo.CoupleData.Count > 0)
                {
                    foreach (var coupon in giftuseInfo.CoupleData)
                    {
                        LogWriter.WriteLog("线上新优惠券取消开始 单号：" + giftuseInfo.FlowNo + " 优惠券标识：" + coupon, false);
                        string strMsgError = string.Empty;
                        var frm = new FrmScanCode("");
                        var couponno = coupon.Coupon_Id;
                        if (!frm.RefundCoupon(couponno, ref strMsgError))
                        {
                            LogWriter.WriteLog("更新线上券出错，错误信息1：" + strMsgError, false);
                            result.ErrorCode = "0";
                            result.ErrorMessage = strMsgError;
                            return JsonConvert.SerializeObject(result);
                        }

                        result.ErrorCode = "1";
                        result.ErrorMessage = "";
                        LogWriter.WriteLog("线上礼券状态更新1，券号[" + coupon + "],成功!", false);
                        isSuccess = false;
                        continue;
                    }
                }

                if (isSuccess)
                {
                    // CalcGiftPayAmt splits needPayAmt over listGift. Each number takes the PayAmt
                    // of the entry with the same number, and a number with no match keeps
                    // GiftUseJson's default PayAmt.
                    List<GiftUseJson> listGiftCert = GPubClass.CalcGiftPayAmt(giftuseInfo.needPayAmt, giftuseInfo.listGift);
                    foreach (string certNo in certNoList)
                    {
                        GiftUseJson gUJson = new GiftUseJson();
                        gUJson.OptType = giftuseInfo.OptType;
                        gUJson.GiftCertNo = certNo;
                        gUJson.FlowNo = giftuseInfo.FlowNo;
                        gUJson.PayOper = giftuseInfo.PayOper;
                        gUJson.PayBranch = giftuseInfo.PayBranch;
                        gUJson.Memo = giftuseInfo.Memo;
                        var m = listGiftCert.Find((GiftUseJson t) => { return t.GiftCertNo == certNo; });
                        if (m != null)
                        {
                            gUJson.PayAmt = m.PayAmt;
                        }
                        // Certificates are updated one at a time, and the first failure stops the
                        // loop with its message. This method does not undo certificates already
                        // updated in earlier iterations. An empty number list leaves the result as
                        // constructed.
                        if (bll.GiftCertUse(gUJson, out errMsg))
                        {
                            result.ErrorCode = "1";
                            result.ErrorMessage = "";
                        }
                        else
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = errMsg;
                            break;
                        }
                    }
                }
                LogWriter.WriteLog("更新结束", false);
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 查询会员优惠券
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftCerfList(string json)
        {
            ResultClass result = new ResultClass();
            try
            {
                // The card data is deserialized before the Init check, so malformed JSON is
                // reported through the catch even when Init has not run.
                SpContext mCtx = SpContext.GetMcContext();
                G_CerfList CardInfo = JsonConvert.DeserializeObject<G_CerfList>(json);
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // Checks run in this order: list hidden by parameter, till offline
                    // (IsConnectServer not "1"), empty card id, then no valid certificates. Each
                    // returns "0" with its own message.
                    if (mCtx.SGiftParam.PosVipGiftInvisible)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "前台不显示会员礼券列表!";
                        return JsonConvert.SerializeObject(result);
                    }
                    if (CardInfo.IsConnectServer != "1")
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "断网不支持!";
                        return JsonConvert.SerializeObject(result);
                    }
                    if (string.IsNullOrEmpty(CardInfo.card_id))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "会员ID不能为空!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    using (DataTable dtGifts = bll.GetVipValidGiftData(CardInfo.card_id, mCtx.SGiftParam.BranchNo))
                    {
                        if (dtGifts == null || dtGifts.Rows.Count == 0)
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = "无当前会员可用礼券!";
                            return JsonConvert.SerializeObject(result);
                        }
                        // The list window is modal and is disposed when it closes. No selection
                        // made in it is copied into the result.
                        using (FrmGiftCerfList frm = new FrmGiftCerfList(dtGifts, 1))
                        {
                            frm.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券增加
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftCertAdd(string json)
        {
            LogWriter.WriteLog("GiftCertAdd:" + json, false);
            // Data holds the certificates created, read back from the database. It is filled only
            // on the ChooseRunURLModel path.
            ResultListData<List<t_rm_gift_certificate_pl_temp>> result = new ResultListData<List<t_rm_gift_certificate_pl_temp>>();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                List<G_CertAdd> gCert = JsonConvert.DeserializeObject<List<G_CertAdd>>(json);
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {

                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    string errMsg = string.Empty;
                    bool isCanInsert = true;
                    // Every entry is validated before anything is inserted. A certificate number
                    // that already exists, or a gift type that does not, stops the whole batch
                    // with "0".
                    foreach (G_CertAdd gert in gCert)
                    {
                        if (bll.ExistsGiftCertNo(gert.giftcert_no))
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = string.Format("礼券号码[{0}]已经存在，添加失败！", gert.giftcert_no);
                            isCanInsert = false;
                            break;
                        }
                        if (!bll.ExistsGiftTypeId(gert.gift_type))
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = string.Format("礼券类型[{0}]不存在，添加失败！", gert.gift_type);
                            isCanInsert = false;
                            break;
                        }
                    }
                    if (isCanInsert)
                    {
                        bool bl = false;
                        //使用网络请求
                        if (GPubClass.ChooseRunURLModel(mCtx.SGiftParam.ProductId.ToLower()))
                        {
                            foreach (G_CertAdd gert in gCert)
                            {
                                bl = bll.GiftCertAdd(gert);
                                if (!bl)
                                {
                                    errMsg = "新增券[" + gert.giftcert_no + "]时，出现异常！";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bl = bll.GiftCertAdd(gCert, out errMsg);
                        }

                        if (GPubClass.ChooseRunURLModel(mCtx.SGiftParam.ProductId.ToLower()))
                        {
                            if (bl)
                            {
                                List<t_rm_gift_certificate_pl_temp> listTemp = new List<t_rm_gift_certificate_pl_temp>();
                                // The read-back uses the first entry's sale_flow_no, so only
                                // certificates of that sale are returned. An empty read-back
                                // leaves Data unset but still reports success.
                                DataTable dtBack = bll.GetFlowNoGiftsByFlowNo(gCert[0].sale_flow_no);
                                if (dtBack != null && dtBack.Rows.Count > 0)
                                {
                                    foreach (DataRow row in dtBack.Rows)
                                    {
                                        t_rm_gift_certificate_pl_temp temp = new t_rm_gift_certificate_pl_temp();
                                        temp.begin_date = SISString.TryStr(row["begin_date"]);
                                        temp.end_date = SISString.TryStr(row["end_date"]);
                                        temp.Value = SISString.TryDec(row["gift_money"]);
                                        temp.TypeName = SISString.TryStr(row["memo"]);
                                        temp.Giftcert_no = SISString.TryStr(row["giftcert_no"]);
                                        listTemp.Add(temp);
                                    }
                                    result.Data = listTemp;
                                }
                            }
                        }
                        if (bl)
                        {
                            result.ErrorCode = "1";
                            result.ErrorMessage = "";
                        }
                        else
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = errMsg;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券收款
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftPay(string json)
        {
            // The request is copied field by field into a G_giftuse, which the windows and
            // GiftCertUse work on. The final state is copied back onto the G_giftPay shape for the
            // reply.
            G_giftPay paramJson = new G_giftPay();
            G_giftuse giftInfo = new G_giftuse();
            try
            {
                LogWriter.WriteLog("PAY_JSON：" + json, false);
                paramJson = JsonConvert.DeserializeObject<G_giftPay>(json);
                giftInfo.bsFlag = paramJson.bsFlag;
                giftInfo.card_id = paramJson.card_id;
                giftInfo.IsConnectServer = paramJson.IsConnectServer;
                giftInfo.giftcert_no = paramJson.giftcert_no;
                giftInfo.VipSaleState = paramJson.VipSaleState;
                giftInfo.UsedGiftList = paramJson.UsedGiftList;
                giftInfo.needPayAmt = paramJson.needPayAmt;
                giftInfo.ClearGift = paramJson.ClearGift;
                giftInfo.use_amt = paramJson.use_amt;
                giftInfo.update_flag = paramJson.update_flag;
                giftInfo.listPay = paramJson.listPay;
                giftInfo.listSaleFlow = paramJson.listSaleFlow;
                giftInfo.result = paramJson.result;
                giftInfo.listGift = paramJson.listGift;
                giftInfo.point = paramJson.point;
                giftInfo.oper_id = paramJson.oper_id;
                LogWriter.WriteLog("礼券付款开始", false);
                LogWriter.WriteLog(json, true);
                SpContext mCtx = SpContext.GetMcContext();
                // The offline check comes before the Init check, so an offline till gets the
                // offline message even when Init has not run.
                if (paramJson.IsConnectServer != "1")
                {
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "断网下无法使用礼券支付！";
                }
                else if (mCtx.SGiftParam == null)
                {
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // List mode applies when the gift list is enabled, no certificate number was
                    // given, a card id is present and checking is on. The payment is then settled
                    // without a payment window. GiftCertUse checks certificates using the original
                    // JSON, WriteoffOnlineGiftData writes off online coupons, and
                    // UpdateGiftCertState marks the remaining local numbers as used.
                    if (mCtx.SGiftParam.ShowPosPayGiftList && string.IsNullOrEmpty(giftInfo.giftcert_no) && !string.IsNullOrEmpty(giftInfo.card_id) && mCtx.SGiftParam.IsCertUse)
                    {
                        string json2 = this.GiftCertUse(json);
                        G_giftuse paramJson2 = JsonConvert.DeserializeObject<G_giftuse>(json2);
                        if (paramJson2.result.ErrorCode == "1")
                        {
                            // opFirst.GiftCertNo comes back empty when every used certificate went
                            // to the online write-off, in which case no local state update runs.
                            GiftUseJson opFirst = this.WriteoffOnlineGiftData(paramJson, paramJson2, mCtx);
                            ResultClass stateResult = new ResultClass();
                            if (!string.IsNullOrEmpty(opFirst.GiftCertNo))
                            {
                                opFirst.needPayAmt = giftInfo.needPayAmt;
                                //指定选中的礼券信息(屏蔽不能用礼券的记录)
                                if (paramJson2.lstTmpCertificate == null || paramJson2.lstTmpCertificate.Count == 0)
                                {
                                    opFirst.listGift = paramJson2.listGift;
                                }
                                else
                                {
                                    // When GiftCertUse returned a certificate list in
                                    // lstTmpCertificate, its entries replace listGift for the
                                    // amount split. With bsFlag "0" an entry's amount is its
                                    // gift_money. Otherwise the amount is needPayAmt × (1 −
                                    // gift_money). Example: needPayAmt 200 and gift_money 0.9 give
                                    // 200 × 0.1 = 20.
                                    List<G_giftInfo> lstInfo = new List<G_giftInfo>();
                                    foreach (var c in paramJson2.lstTmpCertificate)
                                    {
                                        var temp = new G_giftInfo();
                                        if (paramJson2.bsFlag == "0")
                                        {
                                            temp.giftcert_amt = c.gift_money.Value;
                                        }
                                        else
                                        {
                                            temp.giftcert_amt = giftInfo.needPayAmt* (1-c.gift_money.Value);
                                        }
                                        temp.giftcert_no = c.giftcert_no;
                                        temp.itemselected = c.itemselected;
                                        temp.itembrandnos = c.itembrandnos;
                                        temp.itemsingletypes = c.itemsingletypes;
                                        temp.itemtypes = c.itemtypes;
                                        lstInfo.Add(temp);
                                    }
                                    opFirst.listGift = lstInfo;
                                }
                                string json3 = JsonConvert.SerializeObject(opFirst);
                                string json4 = this.UpdateGiftCertState(json3);
                                stateResult = JsonConvert.DeserializeObject<ResultClass>(json4);
                                // A failed state update turns the whole payment into a failure.
                                // Online write-offs already done above are not reversed by this
                                // method.
                                if (stateResult.ErrorCode != "1")
                                {
                                    paramJson2.result.ErrorCode = "0";
                                    paramJson2.result.ErrorMessage = "礼券付款取消或失败！";
                                    LogWriter.WriteLog(string.Format("券号[{0}]，更新状态失败！失败原因：" + stateResult.ErrorMessage, paramJson2.giftcert_no), false);
                                }
                            }
                        }
                        // The list-mode result is copied onto the request shape and returned
                        // directly. This skips the payment-window paths and the closing log lines.
                        paramJson.bsFlag = paramJson2.bsFlag;
                        paramJson.card_id = paramJson2.card_id;
                        paramJson.IsConnectServer = paramJson2.IsConnectServer;
                        paramJson.giftcert_no = paramJson2.giftcert_no;
                        paramJson.VipSaleState = paramJson2.VipSaleState;
                        paramJson.UsedGiftList = paramJson2.UsedGiftList;
                        paramJson.needPayAmt = paramJson2.needPayAmt;
                        paramJson.ClearGift = paramJson2.ClearGift;
                        paramJson.use_amt = paramJson2.use_amt;
                        paramJson.update_flag = paramJson2.update_flag;
                        paramJson.listPay = paramJson2.listPay;
                        paramJson.listSaleFlow = paramJson2.listSaleFlow;
                        paramJson.listGift = paramJson2.listGift;
                        paramJson.result = paramJson2.result;
                        if(paramJson.listGift != null  && paramJson.listGift.Count>0)
                        {
                            foreach(G_giftInfo tempg in paramJson.listGift)
                            {
                                // Entries with platform 3 get "=" plus their giftcert_uid as their
                                // number, and paramJson.giftcert_no ends up holding the last such
                                // entry. Example: uid "X9" becomes "=X9", the same prefix
                                // UpdateGiftCertState treats as an online coupon.
                                if(tempg.platform == 3)
                                {
                                    tempg.giftcert_no = "=" + tempg.giftcert_uid;
                                    paramJson.giftcert_no = tempg.giftcert_no;
                                }
                            }
                        }
                        LogWriter.WriteLog(JsonConvert.SerializeObject(paramJson), false);
                        return JsonConvert.SerializeObject(paramJson);
                    }
                    // Otherwise a modal payment window collects the certificates, and
                    // ChooseRunLogic picks FrmGiftPayEx or FrmGiftPay for the product. Any result
                    // other than OK returns "0".
                    if (GPubClass.ChooseRunLogic(mCtx.SGiftParam.ProductId.ToLower()))
                    {
                        FrmGiftPayEx frm = new FrmGiftPayEx(giftInfo);
                        frm.Project25 = paramJson.Project25;
                        frm.IsMobilePayAvailable = paramJson.IsMobilePayAvailable;
                        frm.flowNo = paramJson.flowNo;
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            // When the extended window switched to the list form, the certificates
                            // stay on giftInfo and frm.gift is not read. Only the online write-off
                            // runs, and the local numbers WriteoffOnlineGiftData returns are not
                            // passed on to UpdateGiftCertState on this path.
                            if (giftInfo.IsChangeToPayListForm)
                            {
                                giftInfo.result.ErrorCode = "1";
                                giftInfo.result.ErrorMessage = "";
                                WriteoffOnlineGiftData(paramJson, giftInfo, mCtx);
                            }
                            else
                            {
                                giftInfo = frm.gift;
                                giftInfo.result.ErrorCode = "1";
                                giftInfo.result.ErrorMessage = "";
                            }
                        }
                        else
                        {
                            giftInfo.result.ErrorCode = "0";
                            giftInfo.result.ErrorMessage = "礼券付款取消或失败";
                        }
                    }
                    else
                    {
                        FrmGiftPay frm = new FrmGiftPay(giftInfo);
                        frm.Project25 = paramJson.Project25;
                        frm.IsMobilePayAvailable = paramJson.IsMobilePayAvailable;
                        frm.flowNo = paramJson.flowNo;
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            giftInfo = frm.gift;
                            giftInfo.result.ErrorCode = "1";
                            giftInfo.result.ErrorMessage = "";
                        }
                        else
                        {
                            giftInfo.result.ErrorCode = "0";
                            giftInfo.result.ErrorMessage = "礼券付款失败或取消";
                        }
                    }
                }
                LogWriter.WriteLog("礼券付款结束", false);
                LogWriter.WriteLog(JsonConvert.SerializeObject(giftInfo), false);
                // The final state is copied back onto the caller's G_giftPay shape, now including
                // giftmemo.
                paramJson.bsFlag = giftInfo.bsFlag;
                paramJson.card_id = giftInfo.card_id;
                paramJson.IsConnectServer = giftInfo.IsConnectServer;
                paramJson.giftcert_no = giftInfo.giftcert_no;
                paramJson.VipSaleState = giftInfo.VipSaleState;
                paramJson.UsedGiftList = giftInfo.UsedGiftList;
                paramJson.needPayAmt = giftInfo.needPayAmt;
                paramJson.ClearGift = giftInfo.ClearGift;
                paramJson.use_amt = giftInfo.use_amt;
                paramJson.update_flag = giftInfo.update_flag;
                paramJson.listPay = giftInfo.listPay;
                paramJson.listSaleFlow = giftInfo.listSaleFlow;
                paramJson.result = giftInfo.result;
                paramJson.listGift = giftInfo.listGift;
                paramJson.giftmemo = giftInfo.giftmemo;
                LogWriter.WriteLog(JsonConvert.SerializeObject(paramJson), false);
            }
            catch (Exception ex)
            {
                paramJson.result.ErrorCode = "0";
                paramJson.result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(paramJson);
        }

        /// <summary>
        /// 处理线下券信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string GetRealGiftNo(string input)
        {
            // 查找'='的位置
            int equalsIndex = input.IndexOf('=');

            // 如果找到'='，则截取后面的部分
            if (equalsIndex >= 0)
            {
                // Example: "=AB12" gives "AB12". With several "=" signs only the text after the
                // first is kept, so "=A=B" gives "A=B".
                string result = input.Substring(equalsIndex + 1);
                return result;
            }
            else
            {
                // 如果没有找到'='，返回原始字符串
                return input;
            }
        }


        /// <summary>
        /// 统计券使用数据
        /// </summary>
        /// <param name="retGift"></param>
        /// <returns></returns>
        private GiftUseJson WriteoffOnlineGiftData(G_giftPay giftUse, G_giftuse retGift, SpContext _spCon)
        {
            // Builds the state-update request for the local certificates of a list-mode payment,
            // and writes off online coupons along the way. UsedGiftList is used as the number list
            // unless some listGift entry starts with "=", in which case the list is rebuilt from
            // the groups below.
            GiftUseJson opFirst = new GiftUseJson();
            opFirst.OptType = "0";
            opFirst.GiftCertNo = retGift.UsedGiftList;
            opFirst.FlowNo = giftUse.flowNo;
            // When the request has no oper_id, the operator given at Init is used.
            opFirst.PayOper = retGift.oper_id ?? _spCon.SGiftParam.OperId;
            opFirst.PayBranch = _spCon.SGiftParam.BranchNo;
            opFirst.CardNo = giftUse.card_id;
            if (_spCon.SGiftParam.CanHandlerGift)
            {
                opFirst.Memo = "列表核销券更新券状态" + giftUse.card_id ?? "";
            }
            else
            {
                opFirst.Memo = "列表核销券更新券状态";
            }
            // Entries are grouped by giftcert_id, and each group is judged by its first entry. If
            // that entry's memo contains the online-coupon marker text at an index above zero, the
            // group goes to the online write-off. Otherwise the first entry's number is added to
            // the local list.
            if (retGift.listGift.FindAll(a => a.giftcert_no.Substring(0, 1) == "=").Count > 0)
            {
                string strMsgError = string.Empty;
                opFirst.GiftCertNo = "";
                var listQuery = (from c in retGift.listGift group c by c.giftcert_id into d select new GiftPayGroup() { giftcert_id = d.Key, listGift = d.ToList() }).ToList();
                foreach (var group in listQuery)
                {
                    var gift = group.listGift[0];
                    if (!string.IsNullOrEmpty(gift.memo) && gift.memo.IndexOf("线上券") > 0)
                    {
                        string msg = string.Empty;
                        bool keepTrying = true;
                        LogWriter.WriteLog("列表模式开始修改线上券状态！", false);
                        // The write-off repeats until it succeeds or the operator answers No to
                        // the retry prompt. Answering No marks retGift as failed but does not stop
                        // the remaining groups.
                        while (keepTrying)
                        {
                            List<Results2> results2 = new List<Results2>();
                            bool boRefoundCoupon = false;
                            var frm = new FrmScanCode("");
                            // With ChooseRunLogic true, all coupons of the group go in one
                            // UseCoupon call, each with its platform, amount and code stripped of
                            // the "=" prefix. Otherwise only the first entry's code goes to
                            // UseDiscountVoucherInfoCardId, together with the card and flow
                            // numbers.
                            if (GPubClass.ChooseRunLogic(_spCon.SGiftParam.ProductId.ToLower()))
                            {
                                var frmUse = new FrmScanCode("");
                                LogWriter.WriteLog("1线上优惠券状态修改开始 单号：" + giftUse.flowNo, false);
                                usecoupondata allwriteData = new usecoupondata();
                                usecoupon allUseData = new usecoupon();
                                allUseData.branchno = _spCon.SGiftParam.BranchNo;
                                allUseData.useorderno = giftUse.flowNo;
                                allUseData.coupon = new List<coupon>();
                                foreach (G_giftInfo top in group.listGift)
                                {
                                    allUseData.coupon.Add(new coupon()
                                    {
                                        platform = top.platform,
                                        amount = top.giftcert_amt,
                                        coupon_code = GetRealGiftNo(top.giftcert_no)
                                    });
                                }
                                allUseData.cardid = giftUse.card_id;
                                allwriteData.data = allUseData;
                                douyin douyin = null;
                                boRefoundCoupon = frmUse.UseCoupon(allwriteData, ref msg, ref results2, ref douyin);
                            }
                            else
                            {
                                boRefoundCoupon = frm.UseDiscountVoucherInfoCardId(opFirst.CardNo, opFirst.FlowNo, gift.giftcert_no.Substring(1, gift.giftcert_no.Length - 1), _spCon.SGiftParam.BranchNo, ref msg);
                            }
                            if (!boRefoundCoupon)
                            {
                                LogWriter.WriteLog(msg, false);
                                if (MsgBox.ShowYesNo(msg + "是否重试？") == DialogResult.No)
                                {
                                    keepTrying = false;
                                    MsgBox.Show(msg);
                                    retGift.result.ErrorCode = "0";
                                    retGift.result.ErrorMessage = "礼券付款取消或失败。";
                                }
                            }
                            else
                            {
                                if (GPubClass.ChooseRunLogic(_spCon.SGiftParam.ProductId.ToLower()))
                                {
                                    // Coupon ids returned by UseCoupon are stored on the group's
                                    // entries by position: the i-th result goes to the i-th coupon
                                    // sent.
                                    for (int i = 0; i < results2.Count; i++)
                                    {
                                        group.listGift[i].coupon_id = results2[i].id.ToString();
                                    }
                                }
                                keepTrying = false;
                                LogWriter.WriteLog("线上优惠券状态修改完成", false);
                            }
                        }
                        LogWriter.WriteLog("列表模式结束修改线上券状态!", false);
                    }
                    else
                    {
                        // Local numbers are joined with "|" and the trailing separator is trimmed
                        // below. Example: groups led by A and B give "A|B|", which becomes "A|B".
                        opFirst.GiftCertNo = opFirst.GiftCertNo + gift.giftcert_no + "|";
                    }
                }

                if (!string.IsNullOrEmpty(opFirst.GiftCertNo))
                {
                    opFirst.GiftCertNo = opFirst.GiftCertNo.TrimEnd(new char[] { '|' });
                }
            }
            return opFirst;
        }

        /// <summary>
        /// 查询会员优惠券2(定制)
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string VipGiftCertQuery(string json)
        {
            // Returns the member's valid certificates as data instead of a window. On "1" the list
            // is serialized into ErrorMessage, so callers must parse ErrorMessage a second time.
            ResultClass result = new ResultClass();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                G_CerfList CardInfo = JsonConvert.DeserializeObject<G_CerfList>(json);
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    if (CardInfo.IsConnectServer != "1")
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "断网不支持!";
                        return JsonConvert.SerializeObject(result);
                    }
                    if (string.IsNullOrEmpty(CardInfo.card_id))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "会员ID不能为空!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    using (DataTable dtGifts = bll.GetVipValidGiftData(CardInfo.card_id, mCtx.SGiftParam.BranchNo))
                    {
                        if (dtGifts == null || dtGifts.Rows.Count == 0)
                        {
                            result.ErrorCode = "0";
                            result.ErrorMessage = "无当前会员可用礼券!";
                            return JsonConvert.SerializeObject(result);
                        }
                        G_VipGiftList certList = new G_VipGiftList();
                        foreach (DataRow dr in dtGifts.Rows)
                        {
                            G_CertVipGift giftInfo = new G_CertVipGift();
                            string sGift_CerTno = SISString.TryStr(dr["giftcert_no"]);
                            //获取礼券类型信息
                            t_rm_gift_type t_gift_type = bll.GetGiftType(SISString.TryStr(dr["gift_type"]));
                            // Each row costs one extra GetGiftType query for the type. The number,
                            // face value and dates come from the row itself.
                            giftInfo.giftcert_no = sGift_CerTno;
                            giftInfo.gift_type = t_gift_type.gift_type; ;//礼卷类型(赠送,代金,企,微,支,单品,手工)
                            giftInfo.gift_money = SISString.TryDec(dr["gift_money"]);
                            giftInfo.begin_date = SISString.TryDateTime(dr["begin_date"]);
                            giftInfo.end_date = SISString.TryDateTime(dr["end_date"]);
                            certList.data.Add(giftInfo);
                        }
                        result.ErrorCode = "1";
                        result.ErrorMessage = JsonConvert.SerializeObject(certList);
                        return JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// 礼券转换
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GiftCertConvertToNew(string json)
        {
            GiftCertConvetClass giftJson = new GiftCertConvetClass();
            ResultClass result = new ResultClass();
            try
            {
                // Same grant-string fallback to "1" as GiftSetting, for an empty payload or a
                // blank value.
                if (json.Length > 0)
                {
                    giftJson = JsonConvert.DeserializeObject<GiftCertConvetClass>(json);
                }
                else
                {
                    giftJson.grantString = "1";
                }
                if (SISString.Str2Str(giftJson.grantString) == "")
                {
                    giftJson.grantString = "1";
                }
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";

                    // If a window with this title is already open, it is shown and raised instead
                    // of a second copy being created. In that case the grant string from this call
                    // is not applied.
                    System.IntPtr hwnd = GFunc.FindWindow(null, "礼券转换");

                    if (hwnd != System.IntPtr.Zero)
                    {
                        GFunc.ShowWindow(hwnd, 1);
                        GFunc.SetWindowPos(hwnd, 0, 0, 0, 0, 0, 0 | 0x0002 | 0x0001);
                    }
                    else
                    {
                        FrmGiftCertConvet giftManger = new FrmGiftCertConvet(giftJson.grantString);
                        giftManger.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// These four lookups share one pattern. The caller supplies the ResultClass, which is
        /// written only on failure. A null return means Init had not run or the query threw.
        /// </summary>
        internal DataTable GetGiftTypeBranch(ResultClass result, params string[] typeIds)
        {
            DataTable dt = null;
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    dt = bll.GetGiftTypeBranch(typeIds);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return dt;
        }

        /// <summary>
        /// Same pattern as GetGiftTypeBranch, calling the extended-item query.
        /// </summary>
        internal DataTable GetGiftTypeExtItem(ResultClass result, params string[] typeIds)
        {
            DataTable dt = null;
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    dt = bll.GetGiftTypeExtItem(typeIds);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return dt;
        }

        /// <summary>
        /// Same pattern as GetGiftTypeBranch, looking up a single certificate number.
        /// </summary>
        internal DataTable GetGiftinfo(ResultClass result, string giftNo)
        {
            DataTable dt = null;
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    dt = bll.GetGiftinfo(giftNo);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return dt;
        }

        /// <summary>
        /// Same pattern, returning one gift type object, or null on failure.
        /// </summary>
        internal t_rm_gift_type GetGiftType(ResultClass result,string typeId)
        {
            t_rm_gift_type giftType = null;
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    giftType = bll.GetGiftType(typeId);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return giftType;
        }

        /// <summary>
        /// The argument is the receipt flow number itself, not JSON. The certificate text found
        /// comes back in ErrorMessage with "1".
        /// </summary>
        public string GetFlowNoGiftQuery(string json)
        {
            //赠送券小票的赠送券,内部使用，暂时不需添加加折扣券
            ResultClass result = new ResultClass();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    if (string.IsNullOrEmpty(json))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的小票号!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    string giftno = bll.GetFlowNoGift(json);
                    if (string.IsNullOrEmpty(giftno))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "当前小票无赠送券!";
                        return JsonConvert.SerializeObject(result);
                    }
                    else
                    {
                        result.ErrorCode = "1";
                        result.ErrorMessage = giftno;
                        return JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }


        /// <summary>
        /// Works like GetFlowNoGiftQuery but returns each certificate in Data, with only number and
        /// status filled.
        /// </summary>
        public string GetFlowNoGiftQueryDetails(string json)
        {
            //赠送券小票的赠送券,内部使用，暂时不需添加加折扣券
            ResultListData<List<t_rm_gift_certificate>> result = new ResultListData<List<t_rm_gift_certificate>>();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    if (string.IsNullOrEmpty(json))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的小票号!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    DataTable dt = bll.GetFlowNoGiftQueryDetails(json);
                    List<t_rm_gift_certificate> giftList = new List<t_rm_gift_certificate>();

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            t_rm_gift_certificate model = new t_rm_gift_certificate();
                            model.giftcert_no = SISString.TryStr(dr["giftcert_no"]);
                            model.status = SISString.TryStr(dr["status"]);
                            giftList.Add(model);
                        }
                        result.Data = giftList;
                    }

                    if (giftList.Count == 0)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "当前小票无赠送券#!";
                        return JsonConvert.SerializeObject(result);
                    }
                    else
                    {
                        result.ErrorCode = "1";
                        result.ErrorMessage = "找到有赠送券";
                        return JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Flow and branch numbers come as plain arguments. Blank values are rejected before any
        /// query, and the found list is returned in data.
        /// </summary>
        public string GetPubGiftCertificateInfoQuery(string flowNo, string branchNo)
        {
            //赠送券小票的赠送券,内部使用，暂时不需添加加折扣券
            ResultList<List<t_rm_gift_certificate>> result = new ResultList<List<t_rm_gift_certificate>>();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(flowNo))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的小票号!";
                        return JsonConvert.SerializeObject(result);
                    }
                    if (string.IsNullOrWhiteSpace(branchNo))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的门店编号!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    List<t_rm_gift_certificate> listGiftCert = bll.GetPubGiftCertificateInfo(flowNo, branchNo);
                    if (listGiftCert == null || listGiftCert.Count == 0)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "当前小票无赠送券!";
                        return JsonConvert.SerializeObject(result);
                    }
                    result.ErrorCode = "1";
                    result.data = listGiftCert;
                    result.ErrorMessage = "有赠送券";
                    return JsonConvert.SerializeObject(result);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same checks as GetPubGiftCertificateInfoQuery, calling the detail query instead. Its
        /// messages end with "#".
        /// </summary>
        public string GetPubGiftCertificateInfoQueryDetail(string flowNo, string branchNo)
        {
            //赠送券小票的赠送券,内部使用，暂时不需添加加折扣券
            ResultList<List<t_rm_gift_certificate>> result = new ResultList<List<t_rm_gift_certificate>>();
            try
            {
                SpContext mCtx = SpContext.GetMcContext();
                if (mCtx.SGiftParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(flowNo))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的小票号#!";
                        return JsonConvert.SerializeObject(result);
                    }
                    if (string.IsNullOrWhiteSpace(branchNo))
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "请给正确的门店编号#!";
                        return JsonConvert.SerializeObject(result);
                    }
                    GiftBll bll = new GiftBll(mCtx.SGiftParam.dbHelper);
                    List<t_rm_gift_certificate> listGiftCert = bll.GetPubGiftCertificateInfoDetail(flowNo, branchNo);
                    if (listGiftCert == null || listGiftCert.Count == 0)
                    {
                        result.ErrorCode = "0";
                        result.ErrorMessage = "当前小票无赠送券#!";
                        return JsonConvert.SerializeObject(result);
                    }
                    result.ErrorCode = "1";
                    result.data = listGiftCert;
                    result.ErrorMessage = "有赠送券#";
                    return JsonConvert.SerializeObject(result);
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// The LIKE filter with "%" matches every gift type. There is no Init check here, so
        /// SGiftParam must already be set.
        /// </summary>
        internal DataTable GetGiftType()
        {
            SpContext mCtx = SpContext.GetMcContext();
            GCommonBll commonBll = new GCommonBll(mCtx.SGiftParam.dbHelper);
            ListParams lp = new ListParams();
            lp.Add("gift_type", ComparOperators.Like, ParamDataType.String, "%");
            return commonBll.GetGiftType(lp);
        }

        public string CheckCertForSelf(string json)
        {
            // The self-service check is exactly GiftCertUse.
            return this.GiftCertUse(json);
        }

        /// <summary>
        /// Self-service write-off runs GiftCertUse first. When that succeeds and a flow number is
        /// present, it calls UpdateGiftCertState with OptType "0" for giftcert_no. On success the
        /// original GiftCertUse response string is returned unchanged. A failed state update
        /// returns "0" with the certificate number and reason.
        /// </summary>
        public string UserCertForSelf(string json)
        {
            G_giftuse giftInfo = new G_giftuse();
            try
            {
                LogWriter.WriteLog("自助-礼券核销开始", false);
                string result = this.GiftCertUse(json);
                giftInfo = JsonConvert.DeserializeObject<G_giftuse>(result);
                if (giftInfo.result.ErrorCode != "1")
                {
                    return result;
                }
                if (string.IsNullOrEmpty(giftInfo.flowNo))
                {
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = "小票流水号不能为空!";
                    return JsonConvert.SerializeObject(giftInfo);
                }
                SpContext mCtx = SpContext.GetMcContext();
                GiftUseJson gUJson = new GiftUseJson();
                gUJson.OptType = "0";
                gUJson.GiftCertNo = giftInfo.giftcert_no;
                gUJson.FlowNo = giftInfo.flowNo;
                // When the response has no oper_id, the operator given at Init is used.
                gUJson.PayOper = giftInfo.oper_id ?? mCtx.SGiftParam.OperId;
                gUJson.PayBranch = mCtx.SGiftParam.BranchNo;
                gUJson.CardNo = giftInfo.card_id;
                gUJson.Memo = "核销券更新券状态";
                ResultClass gResult = new ResultClass();
                string gJson = JsonConvert.SerializeObject(gUJson);
                string gstrReult = this.UpdateGiftCertState(gJson);
                gResult = JsonConvert.DeserializeObject<ResultClass>(gstrReult);
                if (gResult.ErrorCode != "1")
                {
                    string sMsg = string.Format("券号[{0}]，更新状态失败！失败原因：" + gResult.ErrorMessage, giftInfo.giftcert_no);
                    giftInfo.result.ErrorCode = "0";
                    giftInfo.result.ErrorMessage = sMsg;
                    LogWriter.WriteLog(sMsg, false);
                }
                else
                {
                    return result;
                }
                LogWriter.WriteLog("自助-礼券核销结束" + giftInfo.flowNo, false);
            }
            catch (Exception ex)
            {
                giftInfo.result.ErrorCode = "0";
                giftInfo.result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(giftInfo);
        }

        /// <summary>
        /// 礼券核销提示信息查询
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal string GetSysParm(string branchNo, string id)
        {
            // Reads a parameter for the given branch with an empty default. Unlike
            // GetCalculteParam, it does not fall back to zbBranchNo.
            SpContext mCtx = SpContext.GetMcContext();
            GCommonBll gCommonBll = new GCommonBll(mCtx.SGiftParam.dbHelper);
            string sPrtNo = gCommonBll.GetSysParm(branchNo, id, "");
            return sPrtNo;
        }

        #endregion

    }
}
