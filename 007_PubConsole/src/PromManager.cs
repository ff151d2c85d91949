/*
 * Routes JSON calls from a host application to handlers that prepare shared state and open
 * windows. Each handler returns a serialized ResultClass, where ErrorCode "1" means success and
 * "0" comes with a message. Init must run first: it fills a GParm, builds the server, download and
 * local SQLite helpers, upgrades the server schema through InitDbsql when connected, and stores
 * everything in the singleton SpContext. The other handlers read SpContext.SParam and refuse to
 * act when it is null or offline. Otherwise they copy the call's flags into it, then either bring
 * an open window forward by its title or create a new form.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Security;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using PubConsole.WebApi;
using PubConsole.DAL;

namespace PubConsole
{
    [System.Runtime.InteropServices.Guid("43B0CA4E-0F73-4F61-BE2C-5052737D0E9E")]
    public partial class PromManager
    {
        /// <summary>
        /// The argument is percent-decoded with Uri.UnescapeDataString before dispatch, so callers
        /// pass URL-escaped JSON. The method name is matched exactly and case-sensitively.
        /// </summary>
        public string CallProm(string methodName, string utf8)
        {
            string result = string.Empty;
            // For example "%7B%22a%22%3A1%7D" becomes {"a":1}; each handler then deserializes its
            // own parameter class from this text.
            string json = Uri.UnescapeDataString(utf8).ToString();
            switch (methodName)
            {
                case "Init":
                    result = this.Init(json);
                    break;
                case "PromManage":
                    result = this.PromManage(json);
                    break;
                case "PromSetting":
                    result = this.PromSetting(json);
                    break;
                case "PromQuery":
                    result = this.PromQuery(json);
                    break;
                case "PromTrans":
                    result = this.PromTrans(json);
                    break;
                case "SpecConvertToNew":
                    result = this.SpecConvertToNew(json);
                    break;
                case "CloseDbConnet":
                    result = this.CloseDbConnet();
                    break;
                case "PromPlatform":
                    result = this.PromPlatform(json);
                    break;
                default:
                    // An unrecognised name returns a fixed error result at once, without logging
                    // and without touching the shared context.
                    return "{\"ErrorCode\":\"0\",\"ErrorMessage\":\"无效的函数名称！\"}";
            }
            // Every handler already returns serialized JSON, so the string is passed back
            // unchanged.
            return result;
        }

        #region 共用模块
        /// <summary>
        /// 锁客平台1.5
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string Init(string json)
        {
            // The log line masks the LogPass value with a case-insensitive regex that keeps the
            // key and its quotes, so "LogPass": "abc" is written as "LogPass": "***". A null
            // payload is logged as it is.
            LogWriter.WriteLog("PromManage.Init:" + (json == null ? json : Regex.Replace(json, "(\"LogPass\"\\s*:\\s*\")[^\"]*(\")", "$1***$2", RegexOptions.IgnoreCase)));
            InitParamClass object_Init = new InitParamClass();
            ResultClass object_Result = new ResultClass();
            // 保存解密密码
            string strPassword = string.Empty;
            try
            {
                ////计算中
                if (SpContext.PromCaculateState)
                {
                    // While a promotion calculation is flagged as running in the shared context,
                    // initialisation is refused and nothing in the context is replaced.
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "当前正在执行促销计算，请稍后再试！";
                    LogWriter.WriteLog("Init:" + object_Result.ErrorMessage);
                    return JsonConvert.SerializeObject(object_Result);
                }

                // json字符串转化为实体
                object_Init = JsonConvert.DeserializeObject<InitParamClass>(json);
                // 加载参数
                GParm object_Parm = new GParm();
                #region 1基础参数
                // GParm collects every setting here. It is published to SpContext only later,
                // after the connection helpers are built.
                object_Parm.AppId = GFunc.AppId;              //appId
                // The product ID is lower-cased because the product lists below are compared
                // against it as plain text.
                object_Parm.ProductId = SISString.Str2Str(object_Init.ProductId).ToLower(); //商品项目名称
                object_Parm.ProductName = SISString.Str2Str(object_Init.ProductName);       //商品项目名称
                object_Parm.OperId = object_Init.OperId;      //操作员          
                object_Parm.zbBranchNo = SISString.Str2Str(object_Init.zbBranchNo);  //总部门店号（秤心管家中台用）
                object_Parm.BranchNo = SISString.Str2Str(object_Init.BranchNo);      //门店号
                object_Parm.StockNo = SISString.Str2Str(object_Init.StockNo);        //门店号
                object_Parm.IsNetCall = SISString.Str2Str(object_Init.IsNetCall);    //是否中台
                object_Parm.AppDir = object_Init.AppDir;//路径传递
                // AppDir must not be null: its Length is read here and again for the database, ini
                // and debug file paths, and a null value ends in the outer catch. When non-empty,
                // it also redirects the log directory.
                if (object_Parm.AppDir.Length > 0)
                    LogWriter.appDir = object_Parm.AppDir;
                // Product checks are substring searches in a slash-separated list, so an ID
                // matches whenever its text appears anywhere in the list string.
                if ("/hbposv10/hbposv11/hbposepro/okbh11/".IndexOf(object_Parm.ProductId) >= 0)
                    object_Parm.IsSupportAI = true;//是否支持自动积分
                if ("/hbposev9/hbposv10/hbposv11/okbh11".IndexOf(object_Parm.ProductId) >= 0)
                    object_Parm.IsSupportEP = true;

                // UseEqualForPP can also be switched on later from a server parameter in the
                // connected branch.
                if ("/hbposev9/hbposepro/sxposflag10/hbposv10/hbposv11/okbh11/estore10/hbfsv10/issbakev10".IndexOf(object_Parm.ProductId) >= 0)
                    object_Parm.UseEqualForPP = true;
                #region   权限存储
                LogWriter.WriteLog("init1");
                string big_price = SISString.Str2Str(object_Init.PriceGrant);
                // PriceRight always has at least six characters. An empty grant becomes "011111",
                // and a shorter one is padded with '1', so "00" becomes "001111". A longer grant
                // is kept whole.
                if (big_price == "")
                    object_Parm.PriceRight = "011111";
                else
                    object_Parm.PriceRight = big_price.PadRight(6, '1');
                object_Parm.DataGrantType = ""; //DataGrant:空|商家|门店|柜组|收银机         
                #endregion 权限存储

                object_Parm.RateFormat = "N2";
                object_Parm.DateFormat = "yyyy-MM-dd";
                object_Parm.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // Only the exact string "1" selects the connected path; any other value, including
                // null, runs offline.
                object_Parm.IsConnectServer = object_Init.IsConnectServer == "1";//是否联网 1，联网 0，不联网
                if (object_Parm.AppDir.Length > 0)
                {
                    // The local cache database sits in AppDir when one is given. Otherwise it goes
                    // in the process working directory, which need not be the executable's folder.
                    object_Parm.LocalDbFile = Path.Combine(object_Parm.AppDir, "PubIData.db") ;//本地缓存数据库名称
                } 
                else
                {
                    object_Parm.LocalDbFile = Path.Combine(Environment.CurrentDirectory, "PubIData.db");//本地缓存数据库名称
                }

                // The SQLite connection string is built from that file path. The local helper
                // created below receives both the string and the path.
                object_Parm.LocalConnStr = string.Format("Data Source={0};Emulator=True;Encoding=UTF8;", object_Parm.LocalDbFile);//本地缓存连接字符串
                //解密服务器登录密码 
                if (!string.IsNullOrEmpty(object_Init.LogPass))
                {
                    // LogPass arrives encrypted and is decrypted with GFunc.StrDecrypt. A null or
                    // empty value is passed on unchanged, and only the resulting value reaches
                    // GetConnectString.
                    strPassword = GFunc.StrDecrypt(object_Init.LogPass);
                }
                else
                {
                    strPassword = object_Init.LogPass;
                }

                object_Parm.Oper_GrantBranch = SISString.Str2Str(object_Init.Oper_GrantBranch);

                // The granted-branch list is wrapped in parentheses when needed, so "'001','002'"
                // becomes "('001','002')". The later all-branch expansion relies on the opening
                // parenthesis being the first character.
                if (object_Parm.Oper_GrantBranch.Length > 0)
                {
                    // 处理前去末尾是否有特殊字符
                    if (object_Parm.Oper_GrantBranch.Substring(0, 1) != "(")
                        object_Parm.Oper_GrantBranch = "(" + object_Parm.Oper_GrantBranch;
                    if (SISString.Right(object_Parm.Oper_GrantBranch, 1) != ")")
                        object_Parm.Oper_GrantBranch = object_Parm.Oper_GrantBranch + ")";
                }

                // TryStr supplies the shown default when a field is missing: "0" for IsPOS, eight
                // zeros for DogId, and empty text for the product and POS identifiers.
                object_Parm.IsPOS = SISString.TryStr(object_Init.IsPOS, "0");//是否pos端
                object_Parm.DogId = SISString.TryStr(object_Init.DogId, "00000000");//狗主机ID
                object_Parm.ProductNumId = SISString.TryStr(object_Init.ProductNumId, "");//产品ID
                object_Parm.ProductShortName = SISString.TryStr(object_Init.ProductShortName, "");//产品简称
                object_Parm.PosId = SISString.TryStr(object_Init.PosId, "");//POS机号

                // The list is lower-cased so it compares with the lower-cased product ID. For
                // these products, a non-empty webApiUrl sets the key and IV used by
                // WebApi.SIEntrypt; without a URL both are left as they were.
                if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(object_Parm.ProductId) >= 0)
                {
                    if (!string.IsNullOrEmpty(object_Init.webApiUrl))
                    {
                        WebApi.SIEntrypt.SecretKey = "YOUR_SECRET_KEY_24_CHARS";
                        WebApi.SIEntrypt.SecretIV = "YOUR_IV_16_CHARS";
                    }
                }


                #endregion 1基础参数

                #region 2基础参数，Local目录下的配置文件
                string strLocalPath = string.Empty;
                if (object_Parm.AppDir.Length > 0)
                { 
                    // The ini file follows the same folder rule as the local database.
                    strLocalPath = Path.Combine(object_Parm.AppDir, "pubProm.ini");
                } 
                else
                {
                    strLocalPath = Path.Combine(Environment.CurrentDirectory, "pubProm.ini");

                }
                if (!File.Exists(strLocalPath))
                    File.Create(strLocalPath).Close();
                string DbPkSize = SIIniFile.GetLocalSysParam("app_env", "DbPkSize", "", strLocalPath);
                #endregion

                #region 数据库连接
                object_Parm.dbHelper = new DBHelper();
                object_Parm.dbHelper.webApiHelper.WebApiUrl = object_Init.webApiUrl;
                // The server connection string combines the request's server, database and login
                // with the decrypted password, the app ID and the DbPkSize value from the ini
                // file. Each helper also points its webApiHelper at the request's webApiUrl.
                object_Parm.ServerConnStr = object_Parm.dbHelper.GetConnectString(object_Init.ServerName, "", object_Init.Database, object_Init.LogId, strPassword, object_Parm.AppId, DbPkSize);
                // 本地库操作对象
                SqliteHelper _sqlliteHelper = new SqliteHelper();
                _sqlliteHelper.ConnectString = object_Parm.LocalConnStr;
                _sqlliteHelper.LocalDbPath = object_Parm.LocalDbFile;

                object_Parm.dbHelper.ConnectString = object_Parm.ServerConnStr;

                // downDbHelper is a separate DBHelper instance configured with the same URL and
                // connection string as the primary helper.
                object_Parm.downDbHelper = new DBHelper();
                object_Parm.downDbHelper.webApiHelper.WebApiUrl = object_Init.webApiUrl;
                object_Parm.downDbHelper.ConnectString = object_Parm.ServerConnStr;

                //创建SpContext
                SpContext object_Sp = SpContext.GetMcContext();
                // The SQLite helper is attached to the shared context on both the connected and
                // the offline path.
                object_Sp.sqlliteHelper = _sqlliteHelper;

                #endregion
                // 传递参数包
                if (object_Parm.IsConnectServer)
                {
                    // On the connected path, the connection is set up and SParam is published
                    // before InitDbsql runs, because InitDbsql reads ProductId and IsSupportAI
                    // from SpContext.SParam.
                    object_Parm.dbHelper.SetSqlConn();
                    object_Sp.SParam = object_Parm;
                    object_Sp.SParam.SGConn = new GConn();

                    // The schema upgrade runs before any GetSysParm call below. An exception from
                    // it aborts Init with ErrorCode "0".
                    InitDbsql(object_Parm.dbHelper);

                    GCommonBll bll_Common = new GCommonBll(object_Sp.SParam.dbHelper);


                    #region 2基础参数
                    LogWriter.WriteLog("init2");

                    // 确定服务端是否是2022的版本  没有2022的版本使用单独的折扣算法
                    {
                        // For the listed products, brand_one_level_6bit set to "1" on the server
                        // also turns UseEqualForPP on.
                        if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(object_Parm.ProductId) >= 0 && bll_Common.GetSysParm("brand_one_level_6bit") == "1")
                        {
                            object_Parm.UseEqualForPP = true;
                        }
                        // The server flag is written as "1" only when it currently reads exactly
                        // "0". Any other stored value, including an empty one, is left alone.
                        if (object_Parm.UseEqualForPP && (bll_Common.GetSysParm("Prom_UseEqualForPP") == "0"))
                        {
                            bll_Common.SetSysParm("Prom_UseEqualForPP", "1");
                        }


                        // DecRateFlag comes from the server here; PromManage can override it for a
                        // single call.
                        object_Sp.SParam.DecRateFlag = bll_Common.GetSysParm("DecRateFlag"); //折扣前级分类录入模式开关

                        // IsNoSupportAI is true only when pub_No_SupportAI is exactly "1".
                        object_Parm.IsNoSupportAI = SISString.Str2Str(bll_Common.GetSysParm("pub_No_SupportAI")) == "1" ? true : false;
                    }
                    LogWriter.WriteLog("init3");
                    //通过门店号获取基础参数
                    InitCalculateParam(object_Sp); //初始化参数并返回
                    LogWriter.WriteLog("init4");
                    InitRelaParam(object_Sp);      //初始化参数并返回
                    LogWriter.WriteLog("init5");
                    #endregion

                    #region 秤心管家中台授权 如果是授权门店号为'000'表示授权全部门店 所有门店查询不出数据，则取所有门店拼为一个字符串加到授权中
                    // The expansion applies only when the granted list contains '000' and the
                    // product name contains a fixed marker. Every branch returned by
                    // GetBranchInfo("5") is then inserted right after the opening parenthesis.
                    string Oper_GrantBranch = object_Sp.SParam.Oper_GrantBranch;      //操作员权限门店
                    if (Oper_GrantBranch.Length > 0
                        && Oper_GrantBranch.IndexOf("'000'") != -1
                        && object_Sp.SParam.ProductName.IndexOf("秤心管家") != -1)
                    {
                        string strBranch = string.Empty;
                        RptQueryBll Bll_Rpt = new RptQueryBll(object_Parm.dbHelper);
                        DataTable dt = Bll_Rpt.GetBranchInfo("5");//查询所有参加联盟的门店
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            strBranch = strBranch + "'" + dt.Rows[i]["branch_no"].ToString() + "',";
                        }
                        // For example "('000')" with branches 001 and 002 becomes
                        // "('001','002','000')". The comma after each inserted item keeps the list
                        // valid, and with no rows the value is unchanged.
                        Oper_GrantBranch = Oper_GrantBranch.Substring(0, 1) + strBranch + Oper_GrantBranch.Substring(1);
                        object_Sp.SParam.Oper_GrantBranch = Oper_GrantBranch;
                    }
                    #endregion

                    #region 完好率功能

                    // NewFuncDt holds the new-function list for this product with type "D".
                    object_Parm.NewFuncDt = bll_Common.GetNewFuncList(object_Parm.ProductId, "D");//是否支持新商品

                    // Each of these flags is true only when its server parameter is exactly "1"; a
                    // missing parameter leaves the flag false.
                    object_Parm.vip_privacy_visible = (SISString.Str2Str(bll_Common.GetSysParm("vip_privacy_visible")) == "1"); //隐私数据可见
                    object_Parm.IsDefaultHeadquarters = (SISString.Str2Str(bll_Common.GetSysParm("default_headquarters")) == "1"); //是否默认总部

                    object_Parm.PromSheetFullRowSelect = SISString.Str2Str(bll_Common.GetSysParm("fullrow_select")) == "1";//促销单整行选中
                    object_Parm.UseSpecPriceDis = (SISString.Str2Str(bll_Common.GetSysParm("pub_UseSpecPriceDis")) == "1"); //搜索商品时是否牵出 有特价禁止折扣商品         
                    object_Parm.PromptApprove = (SISString.Str2Str(bll_Common.GetSysParm("Prompt_approve")) == "1"); //促销单修改时是否提示:修改后需重新审核后才生效

                    // The gift-interface connection is made only for products in this list whose
                    // server has use_Pub_GiftInterface set to "1". It is made only once, because
                    // an existing giftDbHelper is kept.
                    if ("hbposepro/sxposflag10".ToLower().IndexOf(object_Parm.ProductId) >= 0 && SISString.Str2Str(bll_Common.GetSysParm("use_Pub_GiftInterface")) == "1")
                    {
                        try
                        {
                            if (object_Sp.SParam.giftDbHelper == null)
                            {
                                LogWriter.WriteLog("礼券中台连接开始");
                                // Both settings come from the pubProm.ini resolved above. If both
                                // are empty, no gift helper is created.
                                string GI_WebApiUrl = SIIniFile.GetLocalSysParam("app_env", "GI_WebApiUrl", "", strLocalPath);
                                string GI_ServerConnStr = SIIniFile.GetLocalSysParam("app_env", "GI_ServerConnStr", "", strLocalPath);
                                if (!string.IsNullOrEmpty(GI_WebApiUrl) || !string.IsNullOrEmpty(GI_ServerConnStr))
                                {
                                    string ServerName = string.Empty;
                                    string Database = string.Empty;
                                    string LogId = string.Empty;
                                    string LogPass = string.Empty;
                                    if (!string.IsNullOrEmpty(GI_ServerConnStr))
                                    {
                                        // GI_ServerConnStr is read as
                                        // server|database|login|encrypted password, and the fourth
                                        // part is decrypted before use.
                                        string[] strList = GI_ServerConnStr.Split(new char[] { '|' });
                                        if (strList.Length > 0)
                                        {
                                            ServerName = strList[0];
                                            Database = strList[1];
                                            LogId = strList[2];
                                            LogPass = GFunc.StrDecrypt(strList[3]);
                                        }
                                    }
                                    // When only the URL is configured, the helper is built with
                                    // empty server, database and login values.
                                    object_Sp.SParam.giftDbHelper = new DBHelper();
                                    object_Sp.SParam.giftDbHelper.webApiHelper.WebApiUrl = GI_WebApiUrl;
                                    object_Sp.SParam.giftDbHelper.ConnectString = object_Sp.SParam.giftDbHelper.GetConnectString(ServerName, "", Database, LogId, LogPass, object_Sp.SParam.AppId, "");
                                    object_Sp.SParam.giftDbHelper.SetSqlConn();
                                }
                                LogWriter.WriteLog("礼券中台连接结束");
                            }
                        }
                        catch (Exception Err)
                        {
                            LogWriter.WriteErrLog(Err);
                            // Any failure is logged and the helper is reset to null. Init still
                            // succeeds, and a later Init call tries to connect again.
                            object_Sp.SParam.giftDbHelper = null;
                        }
                    }

                }
                else
                {
                    // On the offline path there is no connection, no schema work and no server
                    // parameters. SParam carries only the request values and the defaults set
                    // above.
                    object_Sp.SParam = object_Parm;
                    object_Sp.SParam.SGConn = new GConn();
                }

                string pubFileDebug = string.Empty;
                if (object_Parm.AppDir.Length > 0)
                { 
                    pubFileDebug = Path.Combine(object_Parm.AppDir, "PubDebug.txt");
                } 
                else
                {
                    pubFileDebug = Path.Combine(Environment.CurrentDirectory, "PubDebug.txt");
                }

                // Recording of POS input and output parameters is turned on by the context flag,
                // or simply by a PubDebug.txt file in the same folder as the database.
                LogWriter._isRecordPosIoParam = object_Sp.SParam.IsRecordPosIoParam || File.Exists(pubFileDebug);
                #endregion

                //如果POS参数pos_log_days>0，则清除pos_log_days天前的日志
                if (object_Sp.SParam.IPosLogDays > 0)
                {
                    // Logs older than IPosLogDays days are removed; zero or a negative value keeps
                    // them all.
                    LogWriter.DelLogFile(object_Sp.SParam.IPosLogDays);
                }

                //记录版本,获取程序的位置，然后获取其目录
                //获取文件的版本信息
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                // The assembly file version is written to the log on every Init that gets this
                // far.
                System.Diagnostics.FileVersionInfo FVIAssembly = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
                LogWriter.WriteLog("[程序:" + FVIAssembly.FileVersion + "]");

                // The local SQLite schema is created and then altered for the product only when
                // NeedLocalDb is "1". The DAL also receives the server helper.
                if (object_Init.NeedLocalDb == "1")
                {
                    SqliteDal _dal = new SqliteDal(object_Sp.sqlliteHelper, object_Sp.SParam.dbHelper);
                    _dal.CreatePubDb();
                    _dal.AlterPubDb(object_Parm.ProductId);
                }
                              

                // Success is reported only after every step above has finished. Any exception
                // jumps to the catch, which returns "0" with the exception message.
                object_Result.ErrorCode = "1";
                object_Result.ErrorMessage = "";
            }
            catch (Exception ex)
            {
                object_Result.ErrorCode = "0";
                object_Result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(object_Result);
        }

        /// <summary>
        /// 数据库初始化
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        private bool InitDbsql(DBHelper helper)
        {
            // Decides whether the server promotion schema must be rebuilt, then runs the scripts
            // in a fixed order: base tables, alter list, main procedure, upgrade scripts,
            // product-specific procedures and a function. A single flag, isNeedExec, is set from
            // the stored run time or from missing objects, and it drives every later stage.
            // pub_lastExecTime is written once every stage has run.
            SpContext object_Sp = SpContext.GetMcContext();
            GCommonBll bll_Common = new GCommonBll(helper);

            try
            {
                // The whole upgrade is skipped when all three main scripts are empty; the one-time
                // rate fix at the end still runs.
                if (InitSQL.CreateDbSql.Length > 0 || InitSQL.CreatePromProcSql.Length > 0 || InitSQL.upgradeSQL.Length > 0)
                {
                    string sqlLastExecTime = "";
                    bool isNeedExec = false;
                    string existprom = "";
                    string execTime = "";
                    DateTime FileDate;
                    DateTime sqlDate;


                    // builDate is taken from the assembly file's last write time, at minute
                    // precision.
                    InitSQL.builDate = File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyy-MM-dd HH:mm");//文件最后修改时间
                    execTime = InitSQL.execTime;
                    // With re-execution enabled, a stored pub_lastExecTime older than execTime
                    // forces a rerun. An empty, "0", unparsable or 19-character value also forces
                    // one, so only a parsable shorter value that is not older avoids it.
                    if (InitSQL.NeedReExec)
                    {
                        sqlLastExecTime = SISString.Str2Str(bll_Common.GetSysParm("pub_lastExecTime"));
                        if (sqlLastExecTime.Length > 0 && sqlLastExecTime != "0" && sqlLastExecTime.Length != 19)
                        {
                            // Both times get ":00" seconds appended before the comparison.
                            // Convert.ToDateTime throws if execTime is not a valid
                            // minute-precision time.
                            sqlDate = Convert.ToDateTime(InitSQL.execTime + ":00");
                            if (DateTime.TryParse(sqlLastExecTime + ":00", out FileDate))
                            {
                                if (FileDate < sqlDate) isNeedExec = true;
                            }
                            else
                            {
                                isNeedExec = true;
                            }
                        }
                        else
                        {
                            isNeedExec = true;
                        }
                        // Even when the stored time is current, a missing @sup_no parameter on the
                        // procedure or a missing memo column forces the rerun.
                        if (!isNeedExec && !helper.ColumnExists("pr_pub_get_promote_new", "@sup_no"))
                        {
                            isNeedExec = true;
                        }

                        if (!isNeedExec && !helper.ColumnExists("t_pub_plan_detail_b", "memo"))
                        {
                            isNeedExec = true;
                        }

                    }

                    // Regardless of the stored time, a missing rule, stop-branch or stop-log
                    // table, or a missing master or stop-branch column, runs the base script.
                    // It also switches on every later stage.
                    if (isNeedExec || !(helper.TabExists("t_pub_plan_rule")) || !(helper.ColumnExists("t_pub_plan_master", "vipnew_flag")) || !(helper.ColumnExists("t_pub_plan_master", "mutex_plan")) || !(helper.ColumnExists("t_pub_plan_master", "no_paywaylist")) || !(helper.TabExists("t_pub_plan_stop_branch")) || !(helper.TabExists("t_pub_plan_stop_log")) || !(helper.ColumnExists("t_pub_plan_stop_branch", "detail_id")))
                    {
                        helper.ExecuteSql(InitSQL.CreateDbSql);
                        isNeedExec = true;
                    }

                    if (isNeedExec)
                    {
                        List<string> alterSqls = new List<string>();
                        // PubInitSQL.InitDBSql appends the alter statements, which run one at a
                        // time in list order. The first statement that throws ends the upgrade.
                        PubInitSQL.InitDBSql(alterSqls);
                        foreach (string sql in alterSqls)
                        {
                            helper.ExecuteSql(sql);
                        }
                    }

                    // On a rerun the procedure is dropped first, because the create step below
                    // runs only when the procedure is absent.
                    if (isNeedExec && helper.DbObjectExists("pr_pub_get_promote_new", "P"))
                    {
                        existprom = " drop proc pr_pub_get_promote_new ";
                        helper.ExecuteSql(existprom);
                    }

                    if (isNeedExec || !(helper.DbObjectExists("pr_pub_get_promote_new", "P")))

                    {
                        if (!(helper.DbObjectExists("pr_pub_get_promote_new", "P")))
                        {
                            helper.ExecuteSql(InitSQL.CreatePromProcSql);
                        }
                    }


                    // Upgrade scripts run only on a rerun. The product lists are matched by
                    // substring against the lower-cased product ID, so one product can trigger
                    // several extra scripts.
                    if (isNeedExec && (InitSQL.upgradeSQL.Length > 0))
                    {
                        helper.ExecuteSql(InitSQL.upgradeSQL);

                        if ("hbposv10/hbposv11/eshop5/eweight5/ebeauty5/eybaby6/eshopxn6/eshopfs5/hbposev9/hbposepro/okbh11/sxposflag10".IndexOf(object_Sp.SParam.ProductId.ToLower()) >= 0)
                        {
                            helper.ExecuteSql(InitSQL.upgradeSpecSQL);
                        }
                        if ("hbposv10/okbh11/sxposflag10/hbposepro/hbposev9".IndexOf(object_Sp.SParam.ProductId.ToLower()) >= 0)
                        {
                            helper.ExecuteSql(InitSQL.upgradeSpecSQL_FW);
                        }
                        // This test passes only when the product ID is a substring of the single
                        // name given.
                        if ("isszmv10".IndexOf(object_Sp.SParam.ProductId.ToLower()) >= 0)
                        {
                            helper.ExecuteSql(InitSQL.upgradeSpecSQL_FP);
                        }
                    }

                    // For products with auto-point support, the record procedure is dropped and
                    // recreated on a rerun; hbposv11 uses its own procedure name and scripts.
                    if (isNeedExec && object_Sp.SParam.IsSupportAI)
                    {
                        if (object_Sp.SParam.ProductId == "hbposv11")
                        {
                            if (helper.DbObjectExists("pr_get_promote_rec_11", "P"))
                            {
                                existprom = " drop proc pr_get_promote_rec_11 ";
                                helper.ExecuteSql(existprom);
                            }
                            // A @@version string containing "- 8.00." identifies SQL Server 2000,
                            // which gets its own script; every other server gets the standard
                            // script.
                            string serverVersion = SISString.TryStr(helper.GetSingle("select @@version"));
                            if (serverVersion.IndexOf("- 8.00.") != -1)
                                helper.ExecuteSql(InitSQL.CreatePromRecProcSql_11_2000);
                            else
                                helper.ExecuteSql(InitSQL.CreatePromRecProcSql_11);
                        }
                        else
                        {
                            if (helper.DbObjectExists("pr_get_promote_rec", "P"))
                            {
                                existprom = " drop proc pr_get_promote_rec ";
                                helper.ExecuteSql(existprom);
                            }
                            string serverVersion = SISString.TryStr(helper.GetSingle("select @@version"));
                            if (serverVersion.IndexOf("- 8.00.") != -1)
                                helper.ExecuteSql(InitSQL.CreatePromRecProcSql2000);
                            else
                                helper.ExecuteSql(InitSQL.CreatePromRecProcSql);
                        }
                    }

                    //升级完了不管是不是成功都要执行
                    if (isNeedExec || helper.DbObjectExists("t_pub_plan_master", "P"))
                    {
                        // The AlterDbSql step applies only to sxposflag10, and only when the
                        // condition above holds.
                        if (object_Sp.SParam.ProductId == "sxposflag10")  //增加是否在自动赠送中判断
                        {
                            helper.ExecuteSql(InitSQL.AlterDbSql);
                        }
                    }

                    //显示10、11专用版本
                    if (isNeedExec || helper.DbObjectExists("t_pub_plan_sendext", "P"))
                    {
                        // AlterDbSqlSpec runs for every product whenever the condition above
                        // holds.
                        helper.ExecuteSql(InitSQL.AlterDbSqlSpec);
                    }

                    if (isNeedExec || !(helper.DbObjectExists("fn_getplanbranch", "FN")))
                    {
                        // The function is created only when it is absent; an existing one is kept,
                        // even on a rerun.
                        if (!(helper.DbObjectExists("fn_getplanbranch", "FN")))
                        {
                            helper.ExecuteSql(InitSQL.CreateFnplanbranch);
                        }
                    }
                    //更新(秤心管家新商品)信息
                    if (isNeedExec || !(helper.DbObjectExists("pr_pub_update_sys_vardescription", "P")))
                    {
                        // Failures with this procedure are logged and swallowed so they cannot
                        // abort Init. When it already exists it is dropped and recreated each time
                        // this block runs.
                        try
                        {
                            if (!(helper.DbObjectExists("pr_pub_update_sys_vardescription", "P")))
                            {
                                helper.ExecuteSql(InitSQL.CreateProcUpdateVardescription);
                            }
                            else
                            {
                                existprom = " drop proc pr_pub_update_sys_vardescription ";
                                helper.ExecuteSql(existprom);
                                helper.ExecuteSql(InitSQL.CreateProcUpdateVardescription);
                            }
                        }
                        catch (Exception Err)
                        {
                            LogWriter.WriteErrLog(Err);
                        }
                    }

                    // 如果成功则执行记录执行时间
                    if (isNeedExec)
                        bll_Common.SetSysParm("pub_lastExecTime", execTime);
                }
                //这一步一定要放在判断脚本之后
                if (helper.TabExists("t_pub_plan_detail_b") && SISString.Str2Str(bll_Common.GetSysParm("pub_prom_decrate_u")) != "1")
                {
                    // The rate fix runs once per database: it needs t_pub_plan_detail_b and is
                    // skipped once pub_prom_decrate_u reads "1". It must follow the scripts so
                    // that the table exists on a fresh database.
                    helper.ExecuteSql(InitSQL.ModDecRate);
                    bll_Common.SetSysParm("pub_prom_decrate_u", "1");
                }
                // Returns true on every completed path; failures are never reported as false but
                // thrown.
                return true;
            }
            catch (Exception err)
            {
                LogWriter.WriteErrLog(err);
                // Errors are logged here and rethrown, so Init's catch reports them as ErrorCode
                // "0".
                throw err;
            }
        }
        #endregion 共用模块

        #region 【调用界面：PromManage】促销资料列表
        /// <summary>
        /// 促销资料列表——只用于从POS进入方式
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PromManage(string json)
        {
            // Opens the promotion list, or a single promotion when PlanNo is given, after copying
            // the call's flags into SpContext.SParam. If a window with the list title already
            // exists, it is brought forward and only the shared flags are refreshed. No new form
            // is created and no server script runs in that case.
            ResultClass object_Result = new ResultClass();
            // FindWindow matches the exact title of a top-level window, so any open window with
            // this title is reused.
            IntPtr hWnd = GFunc.FindWindow(null, "促销列表");
            LogWriter.WriteLog("促销列表:" + json);
            if (hWnd != IntPtr.Zero)
            {
                GFunc.ShowWindow(hWnd, GFunc.SW_SHOWNORMAL); //置前：用于被遮挡时从最小化状态恢复窗口
                // SetWindowPos with a zero insert-after handle and the NOSIZE and NOMOVE flags
                // raises the window to the top without changing its bounds.
                GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, GFunc.SWP_NOSIZE | GFunc.SWP_NOMOVE);
                // A payload that deserializes to null is reported as an expired page, and the
                // shared flags stay as they were.
                PromManClass PromManageInfo = null;
                try
                {
                    PromManageInfo = JsonConvert.DeserializeObject<PromManClass>(json);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
                if (PromManageInfo != null)
                {
                    SpContext object_Sp = SpContext.GetMcContext();
                    // SParam stays null until Init reaches its connection step, so calling before
                    // Init only returns this message.
                    if (object_Sp.SParam == null)
                    {
                        object_Result.ErrorCode = "0";
                        object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                    }
                    else if (!object_Sp.SParam.IsConnectServer)
                    {
                        object_Result.ErrorCode = "0";
                        object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                    }
                    else
                    {
                        object_Sp.SParam.AccFlag = PromManageInfo.AccFlag;
                        object_Sp.SParam.giftFlag = PromManageInfo.GiftFlag;
                        object_Sp.SParam.SaveFlag = PromManageInfo.SaveFlag;
                        object_Sp.SParam.VipNewFlag = PromManageInfo.VipNewFlag;
                        // yPos is applied only when non-empty, converted with TryInt.
                        if (SISString.Str2Str(PromManageInfo.yPos).Length > 0)
                        {
                            object_Sp.SParam.yPos = SISString.TryInt(PromManageInfo.yPos);
                        }
                        object_Sp.SParam.ItemStatusSQL = SISString.Str2Str(PromManageInfo.ItemStatusSQL);
                        // NotUseFQ and DecRateFlag replace the shared values only when present, so
                        // leaving them out keeps the values set by Init.
                        if (PromManageInfo.NotUseFQ != null)
                        {
                            object_Sp.SParam.NotUseFQ = PromManageInfo.NotUseFQ;
                        }
                        if (PromManageInfo.DecRateFlag != null)
                        {
                            object_Sp.SParam.DecRateFlag = PromManageInfo.DecRateFlag;
                        }

                        PromManageInfo.GrantString = SISString.Str2Str(PromManageInfo.GrantString);
                        // For a grant string longer than seven characters, its last character
                        // replaces the first PriceRight character and the other five are kept. For
                        // example "11111111" with "011111" gives "111111".
                        if (PromManageInfo.GrantString.Length > 7)
                        {
                            object_Sp.SParam.PriceRight = SISString.Right(PromManageInfo.GrantString, 1) + SISString.Right(object_Sp.SParam.PriceRight, 5);
                        }

                        object_Result.ErrorCode = "1";
                        object_Result.ErrorMessage = "";
                    }
                }
                else
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "促销页面失效，请关掉重进！";
                }
            }
            else
            {
                // No list window is open yet, so the payload is normalised here before the shared
                // state is updated and a form is created.
                PromManClass Info = new PromManClass();
                try
                {
                    Info = JsonConvert.DeserializeObject<PromManClass>(json);
                    Info.GrantString = SISString.Str2Str(Info.GrantString);
                    // A blank ItemStatusSQL is stored as an empty string so later use never sees
                    // null.
                    if (string.IsNullOrEmpty(SISString.Str2Str(Info.ItemStatusSQL)))
                    {
                        Info.ItemStatusSQL = "";
                    }
                    else
                    {
                        Info.ItemStatusSQL = SISString.Str2Str(Info.ItemStatusSQL);
                    }
                    Info.yPos = SISString.Str2Str(Info.yPos);
                    if (Info.NotUseFQ != null)
                    {
                        Info.NotUseFQ = SISString.Str2Str(Info.NotUseFQ);
                    }
                    Info.SaveFlag = SISString.Str2Str(Info.SaveFlag);
                    Info.VipNewFlag = SISString.Str2Str(Info.VipNewFlag);//添加新会员促销标志

                    SpContext object_Sp = SpContext.GetMcContext();
                    if (object_Sp.SParam == null)
                    {
                        object_Result.ErrorCode = "0";
                        object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                    }
                    else if (!object_Sp.SParam.IsConnectServer)
                    {
                        object_Result.ErrorCode = "0";
                        object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                    }
                    else
                    {
                        GCommonBll Bll_Common = new GCommonBll(object_Sp.SParam.dbHelper);

                        if (Info.DecRateFlag != null)
                        {
                            Info.DecRateFlag = SISString.Str2Str(Info.DecRateFlag);
                            // A DecRateFlag that differs from the server value is written back to
                            // the server before promInitSql runs.
                            if (Info.DecRateFlag != Bll_Common.GetSysParm("DecRateFlag"))
                            {
                                Bll_Common.SetSysParm("DecRateFlag", Info.DecRateFlag);
                            }
                        }
                        // 读取系统参数
                        object_Sp.SParam.dbHelper.ExecuteSql(InitSql.promInitSql);

                        object_Sp.SParam.AccFlag = Info.AccFlag;
                        object_Sp.SParam.giftFlag = Info.GiftFlag;
                        object_Sp.SParam.ItemStatusSQL = SISString.Str2Str(Info.ItemStatusSQL);

                        if (Info.NotUseFQ != null)
                        {
                            object_Sp.SParam.NotUseFQ = Info.NotUseFQ;
                        }
                        if (Info.DecRateFlag != null)
                        {
                            object_Sp.SParam.DecRateFlag = Info.DecRateFlag;
                        }

                        object_Sp.SParam.SaveFlag = Info.SaveFlag;
                        if (Info.yPos.Length > 0)
                        {
                            object_Sp.SParam.yPos = SISString.TryInt(Info.yPos);
                        }
                        object_Sp.SParam.VipNewFlag = Info.VipNewFlag;
                        object_Result.ErrorCode = "1";
                        object_Result.ErrorMessage = "";

                        // A non-blank PlanNo opens that single promotion sheet in "Q" mode;
                        // otherwise the list opens with the caller's grant string.
                        if ((Info.PlanNo.Trim().Length > 0))
                        {
                            FrmSheetProm frmSheet = new FrmSheetProm(Info.PlanNo.Trim(), "Q",null);
                            // Show is non-modal, so the method returns straight after the form
                            // appears, reporting the success set above.
                            frmSheet.Show();
                        }
                        else
                        {
                            FrmSheetListProm wfSheetList = new FrmSheetListProm(Info.GrantString);
                            wfSheetList.Show();
                        }
                    }
                }
                catch (Exception ex)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = ex.Message;
                    LogWriter.WriteErrLog(ex);
                }
            }

            return JsonConvert.SerializeObject(object_Result);
        }
        #endregion

        #region 【调用界面：PromSetting】促销参数设置
        public string PromSetting(string json)
        {
            // Opens the promotion settings window. An empty payload, or a blank grantString, falls
            // back to the grant "1".
            PromSetClass INI_PromSetInfo = new PromSetClass();
            ResultClass object_Result = new ResultClass();
            try
            {
                // A null payload throws on Length and is reported through the catch with ErrorCode
                // "0".
                if (json.Length > 0)
                {
                    INI_PromSetInfo = JsonConvert.DeserializeObject<PromSetClass>(json);
                }
                else
                {
                    INI_PromSetInfo.grantString = "1";
                }

                if (SISString.Str2Str(INI_PromSetInfo.grantString) == "")
                {
                    INI_PromSetInfo.grantString = "1";
                }


                SpContext object_Sp = SpContext.GetMcContext();
                if (object_Sp.SParam == null)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (!object_Sp.SParam.IsConnectServer)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                }
                else
                {
                    // Success is set before the window step, so bringing an existing window
                    // forward also returns "1".
                    object_Result.ErrorCode = "1";
                    object_Result.ErrorMessage = "";
                    IntPtr hWnd = GFunc.FindWindow(null, "促销参数设置");
                    if (hWnd != IntPtr.Zero)
                    {
                        GFunc.ShowWindow(hWnd, GFunc.SW_SHOWNORMAL); //置前：用于被遮挡时从最小化状态恢复窗口
                        GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, GFunc.SWP_NOSIZE | GFunc.SWP_NOMOVE);
                    }
                    else
                    {
                        // The grant string is passed to the form; the window title checked above
                        // is what prevents a second instance.
                        FrmPromSetting frmPromSetting = new FrmPromSetting(INI_PromSetInfo.grantString);
                        frmPromSetting.Show();
                    }


                }
            }
            catch (Exception ex)
            {
                object_Result.ErrorCode = "0";
                object_Result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(object_Result);
        }
        #endregion
        #region 【调用界面：PromAISetting】会员拉新锁客设置
        /// <summary>
        /// 会员拉新锁客
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PromAISetting(string json)
        {
            // Same flow as PromSetting, for the window titled for member acquisition settings.
            PromSetClass INI_PromSetInfo = new PromSetClass();
            ResultClass object_Result = new ResultClass();
            try
            {
                if (json.Length > 0)
                {
                    INI_PromSetInfo = JsonConvert.DeserializeObject<PromSetClass>(json);
                }
                else
                {
                    INI_PromSetInfo.grantString = "1";
                }

                if (SISString.Str2Str(INI_PromSetInfo.grantString) == "")
                {
                    INI_PromSetInfo.grantString = "1";
                }


                SpContext object_Sp = SpContext.GetMcContext();
                if (object_Sp.SParam == null)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (!object_Sp.SParam.IsConnectServer)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                }
                else
                {
                    object_Result.ErrorCode = "1";
                    object_Result.ErrorMessage = "";
                    IntPtr hWnd = GFunc.FindWindow(null, "会员拉新锁客设置");
                    if (hWnd != IntPtr.Zero)
                    {
                        GFunc.ShowWindow(hWnd, GFunc.SW_SHOWNORMAL); //置前：用于被遮挡时从最小化状态恢复窗口
                        GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, GFunc.SWP_NOSIZE | GFunc.SWP_NOMOVE);
                    }
                    else
                    {
                        GCommonBll Bll_Common = new GCommonBll(object_Sp.SParam.dbHelper);
                        // A usage hit with code "PVSE" is recorded for the product, but only when
                        // a new window is about to be created.
                        Bll_Common.UpdateCustHitCount(object_Sp.SParam.ProductId, "PVSE", "会员拉新锁客设置");
                        // The manager instance itself is passed to the form together with the
                        // grant string.
                        FrmAISetting frmAISetting = new FrmAISetting(this, INI_PromSetInfo.grantString);
                        frmAISetting.Show();

                    }


                }
            }
            catch (Exception ex)
            {
                object_Result.ErrorCode = "0";
                object_Result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(object_Result);
        }
        #endregion
        #region 【调用界面：促销统计】查询
        /// <summary>
        /// 调用界面：促销统计[PromQuery]
        /// </summary>
        /// <param name="json">接口参数</param>
        /// <returns>JSON格式的执行结果</returns>
        public string PromQuery(string json)
        {
            // The whole payload is logged without masking.
            LogWriter.WriteLog("促销查询：" + json);
            ResultClass object_Result = new ResultClass();

            try
            {
                RptQueryClass promQueryInfo = JsonConvert.DeserializeObject<RptQueryClass>(json);
                SpContext object_Sp = SpContext.GetMcContext();
                if (object_Sp.SParam == null)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (!object_Sp.SParam.IsConnectServer)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                }
                else
                {
                    object_Result.ErrorCode = "1";
                    object_Result.ErrorMessage = "";
                    string _RptChName = promQueryInfo.RptChName;
                    IntPtr hWnd = IntPtr.Zero;
                    // The open-window lookup runs only when RptChName is given; with a blank name
                    // a new report form always opens.
                    if (!string.IsNullOrEmpty(_RptChName))
                    {
                        hWnd = GFunc.FindWindow(null, promQueryInfo.RptChName);
                    }
                    if (hWnd != IntPtr.Zero)
                    {
                        promQueryInfo.GrantString = SISString.Str2Str(promQueryInfo.GrantString);
                        // The fifth grant character replaces the first PriceRight character and
                        // the other five are kept. For example "11110" with "111111" gives
                        // "011111".
                        if (promQueryInfo.GrantString.Length > 4)
                        {
                            object_Sp.SParam.PriceRight = promQueryInfo.GrantString.Substring(4, 1) + SISString.Right(object_Sp.SParam.PriceRight, 5);
                        }
                        GFunc.ShowWindow(hWnd, GFunc.SW_SHOWNORMAL); //置前：用于被遮挡时从最小化状态恢复窗口
                        GFunc.SetWindowPos(hWnd, 0, 0, 0, 0, 0, GFunc.SWP_NOSIZE | GFunc.SWP_NOMOVE);
                    }
                    else
                    {
                        promQueryInfo.GrantString = SISString.Str2Str(promQueryInfo.GrantString);
                        // A blank grant becomes "111". A one- or two-character grant is padded
                        // with '1' to three characters, so "0" becomes "011".
                        if (promQueryInfo.GrantString == "") promQueryInfo.GrantString = "111";
                        if (promQueryInfo.GrantString.Length < 3) promQueryInfo.GrantString = promQueryInfo.GrantString.PadRight(3, '1');//补足权限
                        if (promQueryInfo.GrantString.Length > 4)
                        {
                            object_Sp.SParam.PriceRight = promQueryInfo.GrantString.Substring(4, 1) + SISString.Right(object_Sp.SParam.PriceRight, 5);
                        }

                        if (promQueryInfo.yPos.Length > 0)
                        {
                            object_Sp.SParam.yPos = SISString.TryInt(promQueryInfo.yPos);
                        }

                        object_Sp.SParam.VipNewFlag = SISString.Str2Str(promQueryInfo.VipNewFlag);
                        // AccFlag defaults to "1" when missing. GiftFlag replaces the shared value
                        // only when it is non-empty.
                        object_Sp.SParam.AccFlag = SISString.TryStr(promQueryInfo.AccFlag, "1");
                        if (!string.IsNullOrEmpty(promQueryInfo.GiftFlag))
                        {
                            object_Sp.SParam.giftFlag = promQueryInfo.GiftFlag;
                        }
                        // Related parameters are reloaded into the context before the report form
                        // opens, so the form reads current values.
                        InitRelaParam(object_Sp);//初始化参数并返回   
                        // InterfaceFlag.Prom is passed to FrmRpts together with the query
                        // parameters.
                        FrmRpts frmRpts = new FrmRpts(promQueryInfo, InterfaceFlag.Prom);
                        frmRpts.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                object_Result.ErrorCode = "0";
                object_Result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(object_Result);
        }
        #endregion

        #region 【PromTrans】促销单状态写入
        /// <summary>
        ///  接口只能写入促销单状态
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PromTrans(string json)
        {
            // Decrypts the transfer password and hands the request, together with the branch
            // number set by Init, to PromSheetMasterBll.PromTrans.
            ResultClass object_Result = new ResultClass();
            try
            {
                PromTransClass PromTransInfo = JsonConvert.DeserializeObject<PromTransClass>(json);
                SpContext object_Sp = SpContext.GetMcContext();
                if (object_Sp.SParam == null)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else if (!object_Sp.SParam.IsConnectServer)
                {
                    object_Result.ErrorCode = "0";
                    object_Result.ErrorMessage = "必须在联网状态下才可使用该功能！";
                }
                else
                {
                    // Success is set before the transfer, but an exception from PromTrans is
                    // caught and replaces it with ErrorCode "0" and the exception message.
                    object_Result.ErrorCode = "1";
                    object_Result.ErrorMessage = "";
                    // ServerName is normalised with Str2Str before it is passed on.
                    PromTransInfo.ServerName = SISString.Str2Str(PromTransInfo.ServerName);
                    if (!string.IsNullOrEmpty(PromTransInfo.LogPass))
                    {
                        // The password arrives encrypted just as in Init; an empty or null one is
                        // sent on as an empty string.
                        PromTransInfo.LogPass = GFunc.StrDecrypt(PromTransInfo.LogPass);
                    }
                    else
                    {
                        PromTransInfo.LogPass = "";
                    }

                    PromSheetMasterBll bllPromsheet = new PromSheetMasterBll();
                    // The branch number comes from the shared parameters, not from the request.
                    bllPromsheet.PromTrans(PromTransInfo, object_Sp.SParam.BranchNo);
                }
            }
            catch (Exception ex)
            {
                object_Result.ErrorCode = "0";
                object_Result.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(object_Result);
        }
        #endregion
    }
}
