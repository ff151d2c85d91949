/*
 * Provides invoicing entry points for a host that calls CallProm with a method name and a
 * percent-escaped JSON argument, and gets back a JSON result whose ErrorCode is "1" on success and
 * "0" on failure. Init must run first. It builds an InvoiceParm, prepares the database helper and
 * invoice tables, loads the per-branch settings and the stored tax-number tokens, and places them
 * in SpContext.SInvoiceParm, which the other entry points read and check for null. InvoiceScanCode
 * issues an invoice through InvoiceType, which picks NNInvoice (an encrypted form post) or
 * NNFPInvoice (an open-platform request signed with a stored token). Both paths first reuse a QR
 * code already recorded in the flow table for the same order, and record new ones after success.
 * GetInvoiceQuery joins local flow rows with a remote status lookup, MerchantAuthorize obtains and
 * stores tokens, and InvoiceSetting and InvoiceQuery open Windows forms or bring back ones already
 * open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PubConsole.BLL;
using PubConsole.WebApi;


namespace PubConsole.Invoice
{
    /// <summary>
    /// Has no instance fields. All state between calls lives in the SInvoiceParm of the context
    /// returned by SpContext.GetMcContext: Init fills it and every other method reads it.
    /// </summary>
    public class InvoiceManager
    {
        #region 主方法

        /// <summary>
        /// The argument arrives percent-escaped and is unescaped once into jsonStr before dispatch,
        /// so a null argument throws here, outside any method-level catch. Each case forwards to a
        /// public method and returns its JSON unchanged. GetItemUnit ignores the argument.
        /// Authorize hands the whole unescaped string to MerchantAuthorize, which treats it
        /// directly as the tax number rather than parsing it as JSON.
        /// </summary>
        public string CallProm(string methodName, string utf8)
        {
            string retUtf8 = string.Empty;
            // Uri.UnescapeDataString decodes %XX sequences as UTF-8, so multi-byte characters in
            // the JSON survive the host's escaping.
            string jsonStr = System.Uri.UnescapeDataString(utf8).ToString();
            switch (methodName)
            {
                case "Init":
                    retUtf8 = Init(jsonStr);
                    break;
                case "InvoiceSetting"://开票设置
                    retUtf8 = InvoiceSetting(jsonStr);
                    break;
                case "InvoiceScanCode"://开具并生成二维码
                    retUtf8 = InvoiceScanCode(jsonStr);
                    break;
                case "InvoiceAnewScanCode"://重新生成二维码
                    retUtf8 = InvoiceAnewScanCode(jsonStr);
                    break;
                case "InvoiceQuery"://发票查询
                    retUtf8 = InvoiceQuery(jsonStr);
                    break;
                case "GetInvoiceQuery"://发票查询获取状态接口
                    retUtf8 = GetInvoiceQuery(jsonStr);
                    break;
                case "GetItemUnit":
                    retUtf8 = GetItemUnit();
                    break;
                case "Authorize"://商户申请离线接口
                    retUtf8 = MerchantAuthorize(jsonStr);
                    break;

                // An unknown method name returns ErrorCode "0" with a fixed message and does not
                // touch the shared context.
                default:
                    retUtf8 = "{\"ErrorCode\":\"0\",\"ErrorMessage\":\"无效的函数名称！\"}";
                    break;
            }
            return retUtf8;
        }

        #endregion

        #region 初始化

        /// <summary>
        /// Sets up everything the other entry points need, in this order: parse the argument, build
        /// the parameters, prepare the connection, create or upgrade the invoice tables, load
        /// settings and tokens, then adjust the granted branch list. Any exception along the way is
        /// logged and reported as ErrorCode "0" with the exception message. On success the result
        /// carries only the four display flags.
        /// </summary>
        public string Init(string json)
        {
            LogWriter.WriteLog("Init 参数：" + json);

            InitResJson initResJson = new InitResJson();
            InitInvoiceJson initJson = new InitInvoiceJson();
            InvoiceResult resJson = new InvoiceResult();
            string passWord = string.Empty;

            try
            {
                // If the JSON deserializes to null, the first member access below throws a
                // NullReferenceException, and the catch turns it into ErrorCode "0".
                initJson = Newtonsoft.Json.JsonConvert.DeserializeObject<InitInvoiceJson>(json);

                InvoiceParm spParm = new InvoiceParm();
                spParm.AppId = GFunc.AppId;
                // ProductId is lower-cased before it is stored, so later comparisons against it
                // must use lower case. ProductName keeps its case and is searched with IndexOf
                // further down.
                spParm.ProductId = SISString.Str2Str(initJson.ProductId).ToLower();
                spParm.ProductName = SISString.Str2Str(initJson.ProductName).ToString();
                spParm.OperId = initJson.OperId;
                spParm.zbBranchNo = SISString.Str2Str(initJson.zbBranchNo);
                spParm.BranchNo = SISString.Str2Str(initJson.BranchNo);
                spParm.StockNo = SISString.Str2Str(initJson.StockNo);
                spParm.AppDir = initJson.AppDir;
                spParm.DataBase = initJson.Database;
                // AppDir is read through Length with no null check, so a missing AppDir ends Init
                // in the catch. A non-empty value is copied to LogWriter.appDir before the rest of
                // Init runs, so the remaining log lines of this call already use it.
                if (spParm.AppDir.Length > 0)
                {
                    LogWriter.appDir = spParm.AppDir;
                }

                // LogPass arrives encrypted and is decrypted with GFunc.StrDecrypt. A null or
                // empty value is passed through unchanged as the database password.
                if (!string.IsNullOrEmpty(initJson.LogPass))
                {
                    passWord = GFunc.StrDecrypt(initJson.LogPass);
                }
                else
                {
                    passWord = initJson.LogPass;
                }
                // Oper_GrantBranch holds the list of branches the operator may see. It may be
                // rewritten below before it reaches the shared context.
                spParm.Oper_GrantBranch = SISString.Str2Str(initJson.Oper_GrantBranch);

                #region 连接数据库

                // A new DBHelper is created on every Init, so calling Init again replaces the
                // previous helper and settings rather than reusing them.
                spParm.dbHelper = new DBHelper();
                spParm.dbHelper.webApiHelper.WebApiUrl = SISString.TryStr(initJson.webApiUrl, "");
                // SInvoiceParm is published to the shared context before the connection and table
                // setup run. If a later step throws, the context still holds this partly filled
                // object, and the other entry points no longer answer with the Init-required
                // message.
                SpContext mc = SpContext.GetMcContext();
                mc.SInvoiceParm = spParm;

                // A non-empty webApiUrl selects web-API mode: no connection string is built and
                // ServerConnStr stays unset. Only an empty URL builds a direct connection string
                // from the server, database, login and decrypted password.
                if (spParm.dbHelper.webApiHelper.WebApiUrl == "")
                {
                    spParm.ServerConnStr = spParm.dbHelper.GetConnectString(initJson.ServerName, "", initJson.Database,
                        initJson.LogId, passWord, spParm.AppId, "");
                    spParm.dbHelper.ConnectString = spParm.ServerConnStr;//保存连接串
                }

                // Only the server and database names are written to the log, not the login or the
                // password.
                LogWriter.WriteLog("ConnectString 参数：Server=" + initJson.ServerName + " Database=" + initJson.Database);

                // SetSqlConn is called in both modes. InitDbsql and InitRelaParam below run their
                // SQL through this helper, so it must be set up first.
                spParm.dbHelper.SetSqlConn();

                #endregion

                #region 开票专属调用 检测数据表 创建数据表及视图 及参数初始化

                // The order matters. InitDbsql creates the invoice tables before InitRelaParam
                // reads settings and tokens from them. An exception from either one stops Init,
                // and the shared context keeps the parameters assigned so far.
                InitDbsql(spParm.dbHelper);
                InitRelaParam(mc);

                #endregion

                #region 创建连接

                //建立连接
                mc.SInvoiceParm.SGConn = new GConn();

                #endregion

                #region 秤心泛商超权限管控



                // The branch list is only rewritten when it contains '000' and ProductName
                // contains the product name tested below. In that case every branch_no returned by
                // GetBranchInfo("5") is quoted, followed by a comma, and inserted right after the
                // first character of the list. For example, a grant of ('000') with branches 01
                // and 02 becomes ('01','02','000').
                string strBranchNos = spParm.Oper_GrantBranch;

                if (strBranchNos.Length > 0 && strBranchNos.IndexOf("'000'") != -1)
                {
                    if (mc.SInvoiceParm.ProductName.IndexOf("秤心管家") != -1)
                    {
                        string strExitsBranchNos = string.Empty;
                        RptQueryBll rptQueryBll = new RptQueryBll(spParm.dbHelper);
                        DataTable dtBranch = rptQueryBll.GetBranchInfo("5");
                        for (int i = 0; i < dtBranch.Rows.Count; i++)
                        {
                            strExitsBranchNos = strExitsBranchNos + "'" + dtBranch.Rows[i]["branch_no"].ToString() + "',";
                        }
                        // Substring(0, 1) and Substring(1) split the list after its first
                        // character, so the list must be at least one character long. The outer
                        // Length check guarantees this.
                        strBranchNos = strBranchNos.Substring(0, 1) + strExitsBranchNos + strBranchNos.Substring(1);
                        mc.SInvoiceParm.Oper_GrantBranch = strBranchNos;
                    }
                }

                #endregion

                // These four flags were set by InitRelaParam from the legacy system rows, and they
                // are the only settings sent back to the host.
                initResJson.Invoice_Detail = mc.SInvoiceParm.Invoice_Detail;
                initResJson.Invoice_Pos_Print = mc.SInvoiceParm.Invoice_Pos_Print;
                initResJson.Invoice_Pos_Msg_Send = mc.SInvoiceParm.Invoice_Pos_Msg_Send;
                initResJson.Invoice_Tip_Msg = mc.SInvoiceParm.Invoice_Tip_Msg;

                // ErrorCode "1" with an empty message is the success form used by every entry
                // point in this class.
                resJson.ErrorCode = "1";
                resJson.ErrorMessage = "";
                resJson.ResData = initResJson;

                LogWriter.WriteLog("apppath:" + System.Environment.CurrentDirectory);

                LogWriter.WriteLog("初始化参数: ProductId:" + spParm.ProductId + " ProductName:" + spParm.ProductName + " zbBranchNo:"
                                   + spParm.zbBranchNo + " BranchNo:" + spParm.BranchNo + " StockNo:" + spParm.StockNo + " AppDir:" + spParm.AppDir);

                //获取Dll文件信息
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                // Reads the file version of the executing assembly from its file on disk, only for
                // the log line that follows.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(currentAssembly.Location);
                LogWriter.WriteLog("[程序:" + fileVersionInfo.FileVersion + "]");
            }
            catch (Exception ex)
            {
                // The exception message goes straight to the host, and the full exception goes to
                // the error log.
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        /// <summary>
        /// 开发票专用调用 取得数据库函数 t_rm_sp_invoice 及 发票相关表 创建视图等操作
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        private bool InitDbsql(DBHelper helper)
        {
            // Does nothing unless InitSql_Invoice.CreateTbSql is non-empty. The rebuild stamp is
            // the last-write time of this assembly's file, to the minute. When NeedReExec is set,
            // it is compared with the stamp saved in the system parameter pub_Invoice_lastExec,
            // and a newer build forces every script to run again. Errors are logged and rethrown
            // so that Init reports them.
            try
            {
                GCommonBll bll = new GCommonBll(helper);
                //发票专用的函数
                if (InitSql_Invoice.CreateTbSql.Length > 0)
                {
                    //1.是否重新执行过
                    string sLastExecDate = "";
                    bool bExecDb = false;
                    string sLatestDate = "";
                    // builDate is kept in a static field of InitSql_Invoice in the form yyyy-MM-dd
                    // HH:mm, 16 characters long. The same string is saved as the new stamp once a
                    // forced run finishes.
                    InitSql_Invoice.builDate = System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location).ToString("yyyy-MM-dd HH:mm");
                    sLatestDate = InitSql_Invoice.builDate;
                    if (InitSql_Invoice.NeedReExec)
                    {
                        sLastExecDate = SISString.Str2Str(bll.GetSysParm("pub_Invoice_lastExec"));
                        // A stored stamp is only compared when it is non-empty, not "0", and not
                        // 19 characters long. Every other stored value forces re-execution, and so
                        // does any value that still fails to parse after ":00" is appended. A
                        // 16-character stamp written by this method parses to a full time with
                        // seconds, and the scripts repeat only when that time is earlier than the
                        // current build time.
                        if (sLastExecDate.Length > 0 && sLastExecDate != "0" && sLastExecDate.Length != 19)
                        {
                            // Appending ":00" gives the build stamp seconds, so both sides of the
                            // comparison have the same precision.
                            DateTime last = Convert.ToDateTime(InitSql_Invoice.builDate + ":00");
                            DateTime cur;
                            if (DateTime.TryParse(sLastExecDate + ":00", out cur)) //错误的时间格式需要重新执行
                            {
                                if (cur < last)
                                {
                                    bExecDb = true;
                                }
                            }
                            else
                            {
                                bExecDb = true;
                            }
                        }
                        else
                        {
                            bExecDb = true;
                        }
                    }

                    //不存在创建表
                    if (bExecDb || !helper.TabExists("t_rm_invoice_flow"))
                    {
                        helper.ExecuteSql(InitSql_Invoice.CreateTbSql);
                    }

                    if (bExecDb || !helper.TabExists("t_rm_invoice_item_unit"))
                    {
                        helper.ExecuteSql(InitSql_Invoice.CreateNewTbSql);
                    }

                    if (bExecDb || !helper.TabExists("t_rm_invoice_setting"))
                    {
                        helper.ExecuteSql(InitSql_Invoice.CreateSettingTbSql);
                    }

                    if (bExecDb || !helper.TabExists("t_rm_invoice_taxnum"))
                    {
                        helper.ExecuteSql(InitSql_Invoice.CreateTaxNumSql);
                    }

                    // AlterDbSql runs when a rerun is forced, or when DbObjectExists reports
                    // t_rm_invoice_setting for the type argument "P".
                    if (bExecDb || helper.DbObjectExists("t_rm_invoice_setting", "P"))
                    {
                        helper.ExecuteSql(InitSql_Invoice.AlterDbSql);
                    }

                    // Only a forced run executes the shared PubInitSQL scripts and then saves the
                    // new stamp. If any script throws, the old stamp stays, and the next Init runs
                    // everything again.
                    if (bExecDb)
                    {
                        List<string> sqlExec = new List<string>();
                        PubInitSQL.InitDBSql(sqlExec);
                        foreach (string sqlItem in sqlExec)
                        {
                            helper.ExecuteSql(sqlItem);
                        }
                        bll.SetSysParm("pub_Invoice_lastExec", sLatestDate);
                    }
                }
                // Returns true whenever no exception occurred, including when CreateTbSql is empty
                // and nothing ran.
                return true;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                // Rethrowing after logging lets Init turn the failure into ErrorCode "0" instead
                // of continuing without tables.
                throw e;
            }
        }

        /// <summary>
        /// 从设置表初始化 开票设置
        /// </summary>
        /// <returns></returns>
        protected void InitRelaParam(SpContext spCont)
        {
            // Fills the active invoice settings in SInvoiceParm from two sources: the legacy
            // key/value rows in t_sys_system and the per-branch rows of the invoice settings
            // table. It also loads the stored tax-number tokens.
            string sql = "";
            //初始化发票设置表发票参考账套信息，未检测到发票设置表，把老版本的设置更新至发票配置表中
            GCommonBll bll = new GCommonBll(spCont.SInvoiceParm.dbHelper);
            PubBll pubbll = new PubBll(spCont.SInvoiceParm.dbHelper);
            InvoiceBll invoiceBll = new InvoiceBll(spCont.SInvoiceParm.dbHelper);
            // When t_sys_system has a branch_no column, only rows for the head-office branch
            // zbBranchNo are read, with any single quote in it doubled. Otherwise all rows for the
            // listed ids are read, and branch_no is returned as an empty string so that both
            // queries yield the same columns.
            if (pubbll.ExistsColumns("t_sys_system", "branch_no"))
            {
                sql = "select distinct sys_var_id,sys_var_name,sys_var_value,branch_no from t_sys_system where branch_no='" + spCont.SInvoiceParm.zbBranchNo.Replace("'", "''") + "' and sys_var_id in('use_Pub_InvoiceIF','invoice_detail','invoice_api_url','invoice_api_identity'," +
                                                            "'invoice_api_appsecret','invoice_api_taxno','invoice_api_phone','invoice_api_address','invoice_api_account'," +
                                                            "'invoice_detail','invoice_pos_msg_send','invoice_pos_print','invoice_type','send_type','invoice_tip_msg'," +
                                                            "'APPKey','APPSecret','NNCooperateType')";
            }
            else
            {
                sql = "select distinct sys_var_id,sys_var_name,sys_var_value,'' as branch_no from t_sys_system where  sys_var_id in('use_Pub_InvoiceIF','invoice_detail','invoice_api_url','invoice_api_identity'," +
                                                            "'invoice_api_appsecret','invoice_api_taxno','invoice_api_phone','invoice_api_address','invoice_api_account'," +
                                                            "'invoice_detail','invoice_pos_msg_send','invoice_pos_print','invoice_type','send_type','invoice_tip_msg'," +
                                                            "'APPKey','APPSecret','NNCooperateType')";
            }

            // dtSysVar is the only source later read by GetParmValue, so every flag set at the end
            // of this method comes from these rows.
            DataTable dtSysVar = pubbll.GetSystemData(sql);

            // Settings are loaded before the migration check below, so an existing head-office row
            // prevents a second insert.
            List<t_rm_invoice_setting> list = invoiceBll.ConvertToSettingList(invoiceBll.GetInvoiceSetting());

            // Migration step. When the legacy rows have a url, an identity and a secret, and the
            // settings table has no row for zbBranchNo, those legacy values are inserted as the
            // head-office row with invoice line "p". The list is reloaded only if the insert
            // reports success.
            if ((GetParmValue(dtSysVar, "invoice_api_url", "") != "") && (GetParmValue(dtSysVar, "invoice_api_identity", "") != "") && (GetParmValue(dtSysVar, "invoice_api_appsecret", "") != ""))
            {
                t_rm_invoice_setting zbSetting = list.Where(a => a.invoice_branch_no == spCont.SInvoiceParm.zbBranchNo).FirstOrDefault();
                if (zbSetting == null)
                {
                    bool b = invoiceBll.InsertInvoiceSetting(spCont.SInvoiceParm.zbBranchNo, GetParmValue(dtSysVar, "invoice_api_url", ""),
                        GetParmValue(dtSysVar, "invoice_api_identity", ""), GetParmValue(dtSysVar, "invoice_api_appsecret", ""), GetParmValue(dtSysVar, "invoice_api_taxno", ""),
                        GetParmValue(dtSysVar, "invoice_api_phone", ""), GetParmValue(dtSysVar, "invoice_api_address", ""), GetParmValue(dtSysVar, "invoice_api_account", ""), "p");
                    if (b) list = invoiceBll.ConvertToSettingList(invoiceBll.GetInvoiceSetting());
                }
            }

            // This list is what NNInvoice, NNFPInvoice and GetInvoiceQuery search when a request
            // names a branch.
            spCont.SInvoiceParm.InvoiceSetingList = list;

            // The token list is loaded only here. MerchantAuthorize writes new tokens to the
            // database, but they reach this in-memory list only when Init runs again.
            spCont.SInvoiceParm.taxnumTokenList = invoiceBll.ConvertTotokenList(invoiceBll.GetInvoiceToken());

            // Branch choice: a row for the current BranchNo wins, then a row for zbBranchNo. If
            // neither exists, the Invoice_Api_* fields keep whatever values this InvoiceParm
            // already had. For example, with rows for 001 and 000, BranchNo 002 and zbBranchNo
            // 000, the 000 row supplies url, identity, secret, tax number, phone, address, account
            // and invoice line.
            if (list != null && list.Count > 0)
            {
                t_rm_invoice_setting setting = null;
                t_rm_invoice_setting SettingBooking = list.Where(a => a.invoice_branch_no == spCont.SInvoiceParm.BranchNo).FirstOrDefault();
                if (SettingBooking != null)
                {
                    setting = SettingBooking;
                }
                else
                {
                    t_rm_invoice_setting SettingZB =
                        list.Where(a => a.invoice_branch_no == spCont.SInvoiceParm.zbBranchNo).FirstOrDefault();
                    if (SettingZB != null)
                    {
                        setting = SettingZB;
                    }
                }

                if (setting != null)
                {
                    spCont.SInvoiceParm.Invoice_Api_Url = setting.invoice_api_url;
                    spCont.SInvoiceParm.Invoice_Api_Identity = setting.invoice_api_identity;
                    spCont.SInvoiceParm.Invoice_Api_Appsecret = setting.invoice_api_appsecret;
                    spCont.SInvoiceParm.Invoice_Api_Taxno = setting.invoice_api_taxno;
                    spCont.SInvoiceParm.Invoice_Api_Phone = setting.invoice_api_phone;
                    spCont.SInvoiceParm.Invoice_Api_Address = setting.invoice_api_address;
                    spCont.SInvoiceParm.Invoice_Api_Account = setting.invoice_api_account;
                    spCont.SInvoiceParm.InvoiceLine = setting.invoiceLine;
                }
            }
            else
            {
                // With no setting rows at all, the legacy values are used directly and the invoice
                // line falls back to "p".
                spCont.SInvoiceParm.Invoice_Api_Url = GetParmValue(dtSysVar, "invoice_api_url", "");
                spCont.SInvoiceParm.Invoice_Api_Identity = GetParmValue(dtSysVar, "invoice_api_identity", "");
                spCont.SInvoiceParm.Invoice_Api_Appsecret = GetParmValue(dtSysVar, "invoice_api_appsecret", "");
                spCont.SInvoiceParm.Invoice_Api_Taxno = GetParmValue(dtSysVar, "invoice_api_taxno", "");
                spCont.SInvoiceParm.Invoice_Api_Phone = GetParmValue(dtSysVar, "invoice_api_phone", "");
                spCont.SInvoiceParm.Invoice_Api_Address = GetParmValue(dtSysVar, "invoice_api_address", "");
                spCont.SInvoiceParm.Invoice_Api_Account = GetParmValue(dtSysVar, "invoice_api_account", "");
                spCont.SInvoiceParm.InvoiceLine = "p";
            }

            // These flags always come from the legacy rows, never from the per-branch table. The
            // defaults given here apply when a row is absent.
            spCont.SInvoiceParm.Invoice_Tip_Msg = GetParmValue(dtSysVar, "invoice_tip_msg", "0");
            spCont.SInvoiceParm.Invoice_Pos_Print = GetParmValue(dtSysVar, "invoice_pos_print", "");
            spCont.SInvoiceParm.Invoice_Detail = GetParmValue(dtSysVar, "invoice_detail", "0"); //是否导明细 0:否
            spCont.SInvoiceParm.Invoice_Pos_Msg_Send = GetParmValue(dtSysVar, "invoice_pos_msg_send", "0"); //开票成功后 是否需要开票窗口消息通知 0:否
            // InvoiceType() matches this value exactly: "NN" selects the form-post path and "NNFP"
            // the token path.
            spCont.SInvoiceParm.InvoiceType = GetParmValue(dtSysVar, "invoice_type", "NN"); //电子发票类型 NN NNFP
            spCont.SInvoiceParm.SendType = GetParmValue(dtSysVar, "send_type", "0");
            spCont.SInvoiceParm.APPKey = GetParmValue(dtSysVar, "APPKey", "YOUR_APP_KEY");
            spCont.SInvoiceParm.APPSecret = GetParmValue(dtSysVar, "APPSecret", "YOUR_APP_SECRET");
            // In MerchantAuthorize, only the exact value "Merchant" selects the merchant token
            // flow. Any other value, including the empty default, selects the authorization-code
            // flow.
            spCont.SInvoiceParm.NNCooperateType = GetParmValue(dtSysVar, "NNCooperateType", "");
        }

        /// <summary>
        /// Finds rows by sys_var_id with DataTable.Select and returns the first match's
        /// sys_var_value, trimmed. A blank id or no match returns the default. The query is
        /// distinct over several columns, so one id can have several rows, and only the first one
        /// counts.
        /// </summary>
        protected string GetParmValue(DataTable _sysData, object objVarId, string defalutVal)
        {
            string sVarId = SISString.TryStr(objVarId).Trim();
            if (SISString.TryStr(sVarId).Trim() == string.Empty)
                return defalutVal;
            DataRow[] dataRows = _sysData.Select(" sys_var_id = '" + SISString.TryStr(sVarId) + "'");
            if (dataRows.Length > 0)
                return SISString.TryStr(dataRows[0]["sys_var_value"]).Trim();

            return defalutVal;
        }

        #endregion

        /// <summary>
        /// 开票设置
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string InvoiceSetting(string json)
        {
            // Opens the settings form at most once. If a window titled with the form's caption
            // already exists, it is shown again through ShowWindow and SetWindowPos instead of
            // creating another FrmInvoiceSetting. ErrorCode is set to "1" before the window work,
            // and the form is opened with Show, so this method returns while the form is still
            // open.
            InvoiceResult resJson = new InvoiceResult();

            try
            {
                InvoiceSetingJson invoiceClass = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceSetingJson>(json);
                SpContext mc = SpContext.GetMcContext();
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    resJson.ErrorCode = "1";
                    resJson.ErrorMessage = "";

                    // A blank GrantString becomes "1" before it is passed to the form constructor.
                    invoiceClass.GrantString = SISString.Str2Str(invoiceClass.GrantString);
                    if (string.IsNullOrWhiteSpace(invoiceClass.GrantString))
                    {
                        invoiceClass.GrantString = "1";
                    }
                    #region 发票指定检索
                    IntPtr existingHwd = GFunc.FindWindow(null, "电子发票设置");
                    if (existingHwd != IntPtr.Zero)// 已经运行
                    {
                        GFunc.ShowWindow(existingHwd, 1);
                        GFunc.SetWindowPos(existingHwd, 0, 0, 0, 0, 0, 3);
                    }
                    else
                    {
                        FrmInvoiceSetting form = new FrmInvoiceSetting(invoiceClass.GrantString);
                        form.Show();
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            // A null JSON argument makes the GrantString access throw, and the catch reports that
            // failure as ErrorCode "0".
            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        /// <summary>
        /// 设置界面 获取二维码 设置界面
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string InvoiceScanCode(string json)
        {
            // Checks run in this order: null argument object, blank orderno, then missing Init.
            // The first two return early. The raw argument is logged in full before any check.
            LogWriter.WriteLog("InvoiceScanCode 参数：" + json);
            InvoiceResult resJson = new InvoiceResult();
            InvoiceModelJosn invoiceClass = new InvoiceModelJosn();
            try
            {
                invoiceClass = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceModelJosn>(json);
                SpContext mc = SpContext.GetMcContext();
                if (invoiceClass == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "参数为空，请检查！";
                    LogWriter.WriteLog(json);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                if (string.IsNullOrWhiteSpace(invoiceClass.orderno))
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "开票订单号为空，请确认！";
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // The issuing path is chosen by SInvoiceParm.InvoiceType, and its result is
                    // returned to the host unchanged.
                    resJson = InvoiceType(invoiceClass, mc.SInvoiceParm);
                    // The message log row is written whether or not issuing succeeded. It is
                    // written only when Invoice_Pos_Msg_Send is "1", SendType is "1" or "2", and
                    // both cardid and openid are present. Its errors are swallowed in
                    // SetWxMessgeFlow and never change resJson.
                    if (mc.SInvoiceParm.Invoice_Pos_Msg_Send == "1")
                    {
                        if (mc.SInvoiceParm.SendType == "1" || mc.SInvoiceParm.SendType == "2")
                        {
                            if (!string.IsNullOrWhiteSpace(invoiceClass.cardid) && !string.IsNullOrWhiteSpace(invoiceClass.openid))
                            {
                                SetWxMessgeFlow(invoiceClass, mc.SInvoiceParm);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            // Exceptions from the issuing path, such as a secret that is too short for the DES
            // key, end up here as ErrorCode "0".
            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        /// <summary>
        /// 诺诺开票
        /// </summary>
        /// <param name="param"></param>
        /// <param name="spParm"></param>
        /// <returns></returns>
        private InvoiceResult NNInvoice(InvoiceModelJosn param, InvoiceParm spParm)
        {
            // Issues through the form-post API. It resolves the credentials, checks the amount or
            // the detail lines, and then either reuses a QR code already stored for the order, or
            // encrypts the order JSON and posts it. The first check rejects only when the default
            // settings are incomplete and no branch is named; a named branch is checked separately
            // below.
            InvoiceResult resJson = new InvoiceResult();
            if (!CheckParm(spParm) && string.IsNullOrWhiteSpace(param.invoice_branch_no))
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "发票设置参数为空，请先配置！";
                return resJson;
            }

            // The defaults come from the settings Init selected. The seller fields are written
            // onto the request object itself, and buyername is always cleared before sending.
            string Invoice_Api_Url = spParm.Invoice_Api_Url;
            string Invoice_Api_Identity = spParm.Invoice_Api_Identity;
            string Invoice_Api_Appsecret = spParm.Invoice_Api_Appsecret;
            param.saletaxnum = spParm.Invoice_Api_Taxno;
            param.saleaddress = spParm.Invoice_Api_Address;
            param.salephone = spParm.Invoice_Api_Phone;
            param.saleaccount = spParm.Invoice_Api_Account;
            param.buyername = "";

            //使用指定门店的发票配置开票
            if (spParm.InvoiceSetingList != null && spParm.InvoiceSetingList.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(param.invoice_branch_no))
                {
                    t_rm_invoice_setting setting = spParm.InvoiceSetingList.Where(a => a.invoice_branch_no == param.invoice_branch_no).FirstOrDefault();
                    if (setting != null)
                    {
                        LogWriter.WriteLog(string.Format("使用了门店 {0}，税号 {1} 的设置开票！", param.invoice_branch_no, setting.invoice_api_taxno));
                        Invoice_Api_Url = setting.invoice_api_url;
                        Invoice_Api_Identity = setting.invoice_api_identity;
                        Invoice_Api_Appsecret = setting.invoice_api_appsecret;
                        param.saletaxnum = setting.invoice_api_taxno;
                        param.saleaddress = setting.invoice_api_address;
                        param.salephone = setting.invoice_api_phone;
                        param.saleaccount = setting.invoice_api_account;
                    }
                    else
                    {
                        if (!CheckParm(spParm))
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "默认发票设置参数为空，请先配置！";
                            return resJson;
                        }
                        else
                        {
                            LogWriter.WriteLog(string.Format("未找到指定门店 {0} 的设置开票，使用初始化的门店开票设置", param.invoice_branch_no));
                        }
                    }
                }
            }
            // When Invoice_Detail is "1", no line items are sent: detail is set to null, and
            // ordertotal must convert to a non-zero amount. Any other value requires at least one
            // detail line.
            if (spParm.Invoice_Detail == "1")
            {
                param.detail = null;
                if (SISString.TryDec(param.ordertotal) == 0)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "电子发票总金额不能为0！";
                    return resJson;
                }
            }
            else
            {
                if (param.detail == null || param.detail.Count <= 0)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "电子发票订单明细为空！";
                    return resJson;
                }
            }

            InvoiceBll invoiceBll = new InvoiceBll(spParm.dbHelper);

            //限制查询条件
            t_rm_invoice_flow flowEntity = invoiceBll.ConvertToInoviceList(invoiceBll.GetInvoiceFlow(param.orderno)).FirstOrDefault();
            if (flowEntity != null)
            {
                if (string.IsNullOrWhiteSpace(flowEntity.qrcode_url))
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "找不到订单号为：" + param.orderno + " 的发票票信息！";
                    return resJson;
                }

                //返回二维码
                System.Drawing.Bitmap bitmap = PubConsole.Invoice.ImageHelper.Create_QrCode(flowEntity.qrcode_url, 2);
                resJson.ResData = PubConsole.Invoice.ImageHelper.BitmBase64(bitmap);
                resJson.StrResData = flowEntity.qrcode_url;
                resJson.ErrorCode = "1";
                resJson.ErrorMessage = "";
            }
            else
            {
                // The caller's order number is kept in orderno, and the request gets the current
                // Unix time in milliseconds instead. The remote side sees that serial, and both
                // numbers are stored together in the flow row after success.
                string orderno = param.orderno;
                param.orderno = SISString.TryStr(DateTimeToLongTimeStamp());

                #region 调用开票接口

                //UTF-8 加密参数
                string Jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(param);
                // The plain request is logged before encryption, and the encrypted form is logged
                // again below.
                LogWriter.WriteLog("InvoiceScanCode 未加密参数：" + Jsonstr);

                // The secret must be at least 16 characters long. Characters 0-7 become the DES
                // key and characters 8-15 the IV, each converted to UTF-8 bytes, which must come
                // to exactly 8 bytes. A shorter secret throws ArgumentOutOfRangeException, which
                // InvoiceScanCode catches.
                string data = DESEncrypt(Jsonstr,
                    Invoice_Api_Appsecret.Substring(0, 8), Invoice_Api_Appsecret.Substring(8, 8));
                // The form carries two fields: identity in clear text, and order as the lowercase
                // hex ciphertext produced by DESEncrypt.
                Dictionary<object, object> dictionary = new Dictionary<object, object>();
                dictionary.Add("identity", Invoice_Api_Identity);
                dictionary.Add("order", data);
                LogWriter.WriteLog("InvoiceScanCode 加密参数：" + data);

                Tuple<bool, string> result = WebApiHelper.PostHttp(Invoice_Api_Url, dictionary, true, "UTF-8");

                // A failure whose message contains "connection was closed", checked after ToLower,
                // is posted once more with the same URL and fields. Other failures are not posted
                // again.
                if (!result.Item1 && !string.IsNullOrWhiteSpace(result.Item2) && result.Item2.ToLower().Contains("connection was closed"))
                {
                    string newUrl = Invoice_Api_Url;
                    result = WebApiHelper.PostHttp(newUrl, dictionary, true, "UTF-8");
                }

                //调用成功
                if (result.Item1)
                {
                    //解析返回 反序列化
                    NNResult nNResult = Newtonsoft.Json.JsonConvert.DeserializeObject<NNResult>(result.Item2);
                    // A successful transport with a body that deserializes to null is reported as
                    // empty data, and nothing is recorded.
                    if (nNResult == null)
                    {
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = "接口返回数据为空！";
                        return resJson;
                    }
                    // Success needs status "0000" and a non-blank qrcodeUrl. The flow row then
                    // stores the timestamp serial, the caller's order number, clerk, kptype, the
                    // QR URL, the initialized BranchNo (not invoice_branch_no) and the order
                    // total. Any other reply returns the remote msg, and nothing is recorded.
                    if (nNResult.status == "0000" && !string.IsNullOrWhiteSpace(nNResult.qrcodeUrl))
                    {
                        //返回二维码
                        System.Drawing.Bitmap bitmap = PubConsole.Invoice.ImageHelper.Create_QrCode(nNResult.qrcodeUrl, 2);
                        resJson.ResData = PubConsole.Invoice.ImageHelper.BitmBase64(bitmap);
                        resJson.StrResData = nNResult.qrcodeUrl;
                        resJson.ErrorCode = "1";
                        resJson.ErrorMessage = "";

                        //返回成功后 记录 云侧流水号 开票订单号 开票员 发票类型 统一类型
                        invoiceBll.InsertInvoiceFlow(param.orderno, orderno, param.clerk, param.kptype, nNResult.qrcodeUrl, spParm.BranchNo, SISString.TryDec(param.ordertotal));

                    }
                    else
                    {
                        LogWriter.WriteLog("InvoiceScanCode NN开票：" + nNResult.msg);
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = nNResult.msg;
                        return resJson;
                    }
                }
                else
                {
                    // On transport failure, the error text from PostHttp becomes the ErrorMessage
                    // as it is.
                    LogWriter.WriteLog("InvoiceScanCode NN开票1：" + result.Item2);
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = result.Item2;
                    return resJson;
                }

                #endregion
            }
            // Only the two QR success branches reach this point with ErrorCode "1". Every failure
            // has returned earlier.
            return resJson;
        }

        /// <summary>
        /// 诺诺乐开票直接开票方法
        /// </summary>
        /// <param name="param"></param>
        /// <param name="spParm"></param>
        /// <returns></returns>
        private InvoiceResult NNFPInvoice(InvoiceModelJosn param, InvoiceParm spParm)
        {
            // Issues through the open-platform request. It needs a stored access token for the
            // seller's tax number, it requires detail lines whatever Invoice_Detail says, and it
            // sends a saveScanTemp request with its own order number. The first check works like
            // the one in NNInvoice: it rejects only when the defaults are incomplete and no branch
            // is named.
            InvoiceResult resJson = new InvoiceResult();
            if (!CheckParm(spParm) && string.IsNullOrWhiteSpace(param.invoice_branch_no))
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "发票设置参数为空，请先配置！";
                return resJson;
            }

            // APPKey and APPSecret always come from the shared settings. A branch override changes
            // only the url, tax number, seller contact fields and invoice line.
            string Invoice_Api_Url = spParm.Invoice_Api_Url;
            string APPKey = spParm.APPKey;
            string APPSecret = spParm.APPSecret;
            string InvoiceLine = spParm.InvoiceLine;//票种
            param.saletaxnum = spParm.Invoice_Api_Taxno;

            //使用指定门店的发票配置开票
            if (spParm.InvoiceSetingList != null && spParm.InvoiceSetingList.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(param.invoice_branch_no))
                {
                    t_rm_invoice_setting setting = spParm.InvoiceSetingList.Where(a => a.invoice_branch_no == param.invoice_branch_no).FirstOrDefault();
                    if (setting != null)
                    {
                        LogWriter.WriteLog(string.Format("使用了门店 {0}，税号 {1} 的设置开票！", param.invoice_branch_no, setting.invoice_api_taxno));
                        Invoice_Api_Url = setting.invoice_api_url;
                        param.saletaxnum = setting.invoice_api_taxno;
                        param.saleaddress = setting.invoice_api_address;
                        param.salephone = setting.invoice_api_phone;
                        param.saleaccount = setting.invoice_api_account;
                        InvoiceLine = setting.invoiceLine;
                    }
                    else
                    {
                        if (!CheckParm(spParm))
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "默认发票设置参数为空，请先配置！";
                            return resJson;
                        }
                        else
                        {
                            LogWriter.WriteLog(string.Format("未找到指定门店 {0} 的设置开票，使用初始化的门店开票设置", param.invoice_branch_no));
                        }
                    }
                }
            }

            // This is the token list Init loaded. A token saved by MerchantAuthorize after Init
            // does not appear here until Init runs again.
            if (spParm.taxnumTokenList.Count <= 0)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "当前税号未授权token为空，请先去授权！";
                return resJson;
            }

            // The token is matched on the tax number resolved above, so a branch with a different
            // tax number needs its own authorized token.
            t_rm_invoice_taxnum taxnum_model = spParm.taxnumTokenList.Where(a => a.taxnum_no == param.saletaxnum).FirstOrDefault();
            if (taxnum_model == null)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "当前税号未授权token为空，请先进行授权！";
                return resJson;
            }

            List<saveScanTempDetail> detail = new List<saveScanTempDetail>();
            if (param.detail != null && param.detail.Count > 0)
            {
                // Each detail line is copied field by field. Blank optional values become "0" or
                // "" as written here, while goodsname, num, price and taxrate pass through as
                // given, and taxIncludedAmount is always "0".
                foreach (InvoiceItemDetailJosn item in param.detail)
                {
                    saveScanTempDetail detailItem = new saveScanTempDetail
                    {
                        zke = string.IsNullOrWhiteSpace(item.zke) ? "0" : item.zke, //商品折扣百分比
                        deduction = string.IsNullOrWhiteSpace(item.kce) ? "0" : item.kce, //折扣金额
                        favouredPolicyFlag = string.IsNullOrWhiteSpace(item.yhzcbs) ? "0" : item.yhzcbs, //是否使用优惠政策1-使用、0-不使用
                        favouredPolicyName = string.IsNullOrWhiteSpace(item.zzstsgl) ? "" : item.zzstsgl, //优惠政策名称
                        goodsCode = string.IsNullOrWhiteSpace(item.spbm) ? "" : item.spbm, //商品编码
                        goodsName = item.goodsname,//商品名称
                        num = item.num,             //数量
                        price = item.price,         //单价
                        specType = string.IsNullOrWhiteSpace(item.spec) ? "" : item.spec,       //规格型号
                        taxRate = item.taxrate,  //税率
                        unit = string.IsNullOrWhiteSpace(item.unit) ? "" : item.unit,           //计量单位
                        zeroRateFlag = string.IsNullOrWhiteSpace(item.lslbs) ? "" : item.lslbs, //零税率标识0 非零税率 1零税率 2不征税 3 免税
                        taxIncludedAmount = "0",     //含税金额
                    };
                    detail.Add(detailItem);
                }
            }
            else
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "电子发票订单明细为空！";
                return resJson;
            }

            saveScanTemp saveTemp = new saveScanTemp();
            // The remote order number is today's date as yyyyMMdd followed by the Unix millisecond
            // timestamp, for example 8 plus 13 digits. The caller's orderno is not sent in this
            // request and is kept only in the local flow row.
            saveTemp.orderNo = DateTime.Now.ToString("yyyyMMdd") + SISString.TryStr(DateTimeToLongTimeStamp());    //订单号
            saveTemp.salerTaxNum = param.saletaxnum;    //销货方纳税识别号
            saveTemp.salerAddress = string.IsNullOrWhiteSpace(param.saleaddress) ? "" : param.saleaddress;         //销售方地址(非必填)
            saveTemp.salerTel = string.IsNullOrWhiteSpace(param.salephone) ? "" : param.salephone;                 //销售方电话(非必填)
            saveTemp.salerAccount = string.IsNullOrWhiteSpace(param.saleaccount) ? "" : param.saleaccount;         //销售方银行账户(非必填)
            saveTemp.clerk = string.IsNullOrWhiteSpace(param.clerk) ? "" : param.clerk;                            //开票员(非必填)
            saveTemp.payee = string.IsNullOrWhiteSpace(param.payee) ? "" : param.payee;                            //收款人(非必填)
            saveTemp.checker = string.IsNullOrWhiteSpace(param.checker) ? "" : param.checker;                      //复核人(非必填)
            // When invoicedate is blank, the local time in yyyy-MM-dd HH:mm:ss is used.
            saveTemp.invoiceDate = string.IsNullOrWhiteSpace(param.invoicedate) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : param.invoicedate;//开票时间(非必填)
            saveTemp.remark = string.IsNullOrWhiteSpace(param.remark) ? "" : param.remark;                         //备注(非必填)
            saveTemp.productOilFlag = string.IsNullOrWhiteSpace(param.cpybz) ? "0" : param.cpybz;                 //成品油标志(非必填)
            saveTemp.orderTotal = string.IsNullOrWhiteSpace(param.ordertotal) ? "0" : param.ordertotal;            //价格和
            saveTemp.buyerTaxNum = string.IsNullOrWhiteSpace(param.taxnum) ? "" : param.taxnum;                    //购货方纳税识别号
            saveTemp.buyerAccount = string.IsNullOrWhiteSpace(param.account) ? "" : param.account;                 //购货方银行账户
            saveTemp.buyerAddress = string.IsNullOrWhiteSpace(param.address) ? "" : param.address;                 //购货方地址
            saveTemp.buyerInfoEditAble = string.IsNullOrWhiteSpace(param.buyerinfoEditable) ? "0" : param.buyerinfoEditable;//税控器具或者发票加盖显示标志
            saveTemp.buyerName = string.IsNullOrWhiteSpace(param.buyername) ? "" : param.buyername;                //购货方名称
            saveTemp.buyerTel = string.IsNullOrWhiteSpace(param.phone) ? "" : param.phone;                         //购货方电话号码
            saveTemp.listFlag = string.IsNullOrWhiteSpace(param.qdbz) ? "0" : param.qdbz;                          //清单标志
            saveTemp.listName = string.IsNullOrWhiteSpace(param.qdxmmc) ? "" : param.qdxmmc;                       //清单项目显示名称
            saveTemp.notifyEmail = string.IsNullOrWhiteSpace(param.email) ? "" : param.email;                      //通知方邮箱
            saveTemp.callBackUrl = "";             //回调地址
            saveTemp.clerkId = "";	                //自有系统开具人的ID
            // A blank invoice line, whether from the defaults or the branch row, falls back to
            // "p".
            saveTemp.invoiceLine = string.IsNullOrWhiteSpace(InvoiceLine) ? "p" : InvoiceLine;                    //票据种类
            saveTemp.departmentId = "";	            //自有系统的部门编码
            saveTemp.notifyPhone = "";	            //通知方手机号
            saveTemp.detail = detail;

            InvoiceBll invoiceBll = new InvoiceBll(spParm.dbHelper);
            // As in NNInvoice, a flow row already stored under the caller's order number returns
            // its QR code again without calling the remote service.
            t_rm_invoice_flow flowEntity = invoiceBll.ConvertToInoviceList(invoiceBll.GetInvoiceFlow(param.orderno)).FirstOrDefault();
            if (flowEntity != null)
            {
                if (string.IsNullOrWhiteSpace(flowEntity.qrcode_url))
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "找不到订单号为：" + param.orderno + " 的发票票信息！";
                    return resJson;
                }

                //返回二维码
                System.Drawing.Bitmap bitmap = PubConsole.Invoice.ImageHelper.Create_QrCode(flowEntity.qrcode_url, 2);
                resJson.ResData = PubConsole.Invoice.ImageHelper.BitmBase64(bitmap);
                resJson.StrResData = flowEntity.qrcode_url;
                resJson.ErrorCode = "1";
                resJson.ErrorMessage = "";
            }
            else
            {
                string orderno = param.orderno;
                //UTF-8 加密参数
                string Jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(saveTemp);
                LogWriter.WriteLog("InvoiceScanCode 未加密参数：" + Jsonstr);

                string method = "nuonuo.ElectronInvoice.saveScanTemp";
                // A Guid without hyphens is exactly 32 hex characters, so Substring keeps all of
                // it. It is created once, so a repeated post below sends the same id.
                string senid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                Tuple<bool, string> result = NNOpenSDK.sendPostSyncRequest(Invoice_Api_Url, senid, APPKey, APPSecret, taxnum_model.token, taxnum_model.taxnum_no, method, Jsonstr);

                // Only a message containing "connection was closed" triggers one more post, with
                // the same URL, id and body.
                if (!result.Item1 && !string.IsNullOrWhiteSpace(result.Item2) && result.Item2.ToLower().Contains("connection was closed"))
                {
                    string newUrl = Invoice_Api_Url;
                    result = NNOpenSDK.sendPostSyncRequest(newUrl, senid, APPKey, APPSecret, taxnum_model.token, taxnum_model.taxnum_no, method, Jsonstr);
                }

                //调用成功
                if (result.Item1)
                {
                    //解析返回 反序列化
                    saveScanTempResult saveScanResult = Newtonsoft.Json.JsonConvert.DeserializeObject<saveScanTempResult>(result.Item2);
                    if (saveScanResult == null)
                    {
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = "接口返回数据为空！";
                        return resJson;
                    }
                    // Success needs code "E0000", a non-null result and a non-blank ewmUrl. The
                    // flow row then stores saveTemp.orderNo as the remote serial, next to the
                    // caller's number, BranchNo and total.
                    if (saveScanResult.code == "E0000" && saveScanResult.result != null && !string.IsNullOrWhiteSpace(saveScanResult.result.ewmUrl))
                    {
                        //返回二维码
                        System.Drawing.Bitmap bitmap = PubConsole.Invoice.ImageHelper.Create_QrCode(saveScanResult.result.ewmUrl, 2);
                        resJson.ResData = PubConsole.Invoice.ImageHelper.BitmBase64(bitmap);
                        resJson.StrResData = saveScanResult.result.ewmUrl;
                        resJson.ErrorCode = "1";
                        resJson.ErrorMessage = "";

                        //返回成功后 记录 云侧流水号 开票订单号 开票员 发票类型 统一类型
                        invoiceBll.InsertInvoiceFlow(saveTemp.orderNo, orderno, param.clerk, param.kptype, saveScanResult.result.ewmUrl, spParm.BranchNo, SISString.TryDec(param.ordertotal));
                    }
                    else
                    {
                        // Any other reply is reported with the remote describe text appended to a
                        // fixed prefix, and nothing is recorded.
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = "返回的数据为空或者数据异常：" + saveScanResult.describe;
                        LogWriter.WriteLog("InvoiceScanCode NNFP开票：" + resJson.ErrorMessage);
                        return resJson;
                    }
                }
                else
                {
                    LogWriter.WriteLog("InvoiceScanCode NNFP开票1：" + result.Item2);
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = result.Item2;
                    return resJson;
                }
            }
            return resJson;
        }

        /// <summary>
        /// 插入微信消息流水 精英用户
        /// </summary>
        /// <param name="param"></param>
        /// <param name="spParm"></param>
        private void SetWxMessgeFlow(InvoiceModelJosn param, InvoiceParm spParm)
        {
            // Writes one log row with cardid, openid and the operator id. Any exception is logged
            // together with those three values and then swallowed, so the caller's result stays as
            // it was.
            InvoiceBll flowBll = new InvoiceBll(spParm.dbHelper);
            try
            {
                flowBll.InsertNewMessageLog(param.cardid, param.openid, spParm.OperId);
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                LogWriter.WriteLog("插入微信信息流水 参数：" + param.cardid + "," + param.openid + "," + spParm.OperId);
            }
        }

        /// <summary>
        /// 开票类型
        /// </summary>
        /// <param name="invoice"></param>
        /// <param name="SInvoiceParm"></param>
        /// <returns></returns>
        private InvoiceResult InvoiceType(InvoiceModelJosn invoice, InvoiceParm SInvoiceParm)
        {
            // The match on InvoiceType is exact and case-sensitive. Any other value, including a
            // lowercase one, is reported as undefined without contacting any service.
            InvoiceResult resJson = new InvoiceResult();
            switch (SInvoiceParm.InvoiceType)
            {
                case "NN":
                    resJson = NNInvoice(invoice, SInvoiceParm);
                    break;
                case "NNFP":
                    resJson = NNFPInvoice(invoice, SInvoiceParm);
                    break;
                default:
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "未定义的发票类型";
                    break;
            }
            return resJson;
        }

        #region 重新生成二维码

        public string InvoiceAnewScanCode(string json)
        {
            // Never issues an invoice. It only renders the QR image again from the URL stored in
            // the flow row for orderno. Unlike the issuing paths, it leaves StrResData empty.
            InvoiceResult resJson = new InvoiceResult();
            InvoiceAnewJson invoiceClass = new InvoiceAnewJson();
            try
            {
                invoiceClass = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceAnewJson>(json);
                SpContext mc = SpContext.GetMcContext();
                if (invoiceClass == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "参数为空，请检查！";
                    LogWriter.WriteLog(json);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                if (string.IsNullOrWhiteSpace(invoiceClass.orderno))
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "开票订单号为空，请确认！";
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    InvoiceBll invoiceBll = new InvoiceBll(mc.SInvoiceParm.dbHelper);
                    //限制查询条件
                    t_rm_invoice_flow flowEntity = invoiceBll.ConvertToInoviceList(invoiceBll.GetInvoiceFlow(invoiceClass.orderno)).FirstOrDefault();
                    // A missing row and a row without a QR URL both give the same not-found
                    // message.
                    if (flowEntity != null && !string.IsNullOrWhiteSpace(flowEntity.qrcode_url))
                    {
                        //返回二维码
                        System.Drawing.Bitmap bitmap = PubConsole.Invoice.ImageHelper.Create_QrCode(flowEntity.qrcode_url, 2);
                        resJson.ResData = PubConsole.Invoice.ImageHelper.BitmBase64(bitmap);
                        resJson.ErrorCode = "1";
                        resJson.ErrorMessage = "";
                    }
                    else
                    {
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = "找不到订单号为：" + invoiceClass.orderno + " 的发票票信息！";
                    }
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        #endregion

        #region 发票查询二维码

        public string InvoiceQuery(string json)
        {
            // Opens the invoice report form, or shows again a window whose title equals RptChName.
            // A blank RptChName skips the window search, so a new form is opened on every call.
            ResultClass resJson = new ResultClass();
            try
            {
                RptQueryClass invoiceClass = Newtonsoft.Json.JsonConvert.DeserializeObject<RptQueryClass>(json);
                SpContext mc = SpContext.GetMcContext();
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    resJson.ErrorCode = "1";
                    resJson.ErrorMessage = "";
                    string chName = invoiceClass.RptChName;
                    IntPtr existingHwd = IntPtr.Zero;
                    if (!string.IsNullOrEmpty(chName))
                    {
                        existingHwd = GFunc.FindWindow(null, invoiceClass.RptChName);// 指定检索查询窗口
                    }

                    if (existingHwd != IntPtr.Zero)// 已经运行
                    {
                        GFunc.ShowWindow(existingHwd, 1);
                        GFunc.SetWindowPos(existingHwd, 0, 0, 0, 0, 0, 3);
                    }
                    else
                    {
                        // GrantString is made at least three characters long. Blank becomes "111",
                        // and shorter values are padded on the right with '1', so "0" becomes
                        // "011" and "10" becomes "101". Longer values are kept as they are.
                        invoiceClass.GrantString = SISString.Str2Str(invoiceClass.GrantString);
                        if (invoiceClass.GrantString == "")
                        {
                            invoiceClass.GrantString = "111";
                        }
                        if (invoiceClass.GrantString.Length < 3)
                        {
                            invoiceClass.GrantString = invoiceClass.GrantString.PadRight(3, '1');
                        }
                        // yPos is read through Length, so a null value ends in the catch. A
                        // non-empty value is converted with SISString.TryInt and stored on the
                        // shared parameters before the form opens.
                        if (invoiceClass.yPos.Length > 0)
                        {
                            mc.SInvoiceParm.yPos = SISString.TryInt(invoiceClass.yPos);
                        }

                        // InterfaceFlag.Invoice tells FrmRpts which interface opened it.
                        FrmRpts form = new FrmRpts(invoiceClass, InterfaceFlag.Invoice);
                        form.Show();
                    }
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        /// <summary>
        /// 发票查询处理并返回参数 状态码 牛牛乐发票
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetInvoiceQuery(string json)
        {
            // Returns local flow rows for the given filters. When there are any, it tries to
            // attach the remote status to each row. Apart from the branch-settings check, remote
            // problems (a missing token, a failed request, a code other than E0000) are not
            // reported, and the local list still comes back with ErrorCode "1".
            InvoiceResult resJson = new InvoiceResult();
            InvoiceQueryJson invoiceClass = new InvoiceQueryJson();
            try
            {
                invoiceClass = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceQueryJson>(json);
                SpContext mc = SpContext.GetMcContext();
                if (invoiceClass == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "参数为空，请检查！";
                    LogWriter.WriteLog(json);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }

                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    //当发票类型为诺诺乐时  按照门店 分发接口，支持多门店操作
                    if (mc.SInvoiceParm.InvoiceType == "NNFP")//当发票类型为诺诺乐时  按照门店 分发接口，支持多门店操作
                    {
                        if (invoiceClass.branchNo == "%")
                        {
                            invoiceClass.branchNo = mc.SInvoiceParm.zbBranchNo;
                        }

                        if (invoiceClass.pageSize > 50) invoiceClass.pageSize = 50;

                        if (invoiceClass.getAllData)
                        {
                            invoiceClass.getAllData = false;
                            invoiceClass.pageSize = 50;
                        }
                    }

                    InvoiceBll invoiceBll = new InvoiceBll(mc.SInvoiceParm.dbHelper);

                    //限制查询条件
                    List<ResInvoiceQueryJson> list = invoiceBll.ConvertToInoviceList2(invoiceBll.GetRtmInvoiceQuery(invoiceClass.beginDate, invoiceClass.endDate, invoiceClass.branchNo, invoiceClass.flowNo, invoiceClass.orderStr, invoiceClass.pageIndex, invoiceClass.pageSize, invoiceClass.getAllData));

                    // The remote lookup below is not limited to NNFP. It runs for every invoice
                    // type whenever the local query returned at least one row.
                    if (list.Count > 0)
                    {
                        #region 诺诺乐发票调用接口返回数据
                        queryInvoiceTempResult queryResult = null;

                        // Every local kpflow_no goes into orderNos, serialNos stays empty, and
                        // isOfferInvoiceDetail "1" asks for line details.
                        queryInvoiceTemp queryTemp = new queryInvoiceTemp
                        {
                            orderNos = new List<string>(),
                            serialNos = new List<string>(),
                            isOfferInvoiceDetail = "1"      //是否需要提供明细
                        };

                        foreach (ResInvoiceQueryJson item in list)
                        {
                            queryTemp.orderNos.Add(item.kpflow_no);
                        }

                        // The defaults come from Init's settings. A branch row found below
                        // replaces only the tax number and the URL, while APPKey and APPSecret
                        // stay global.
                        string Invoice_Api_Url = mc.SInvoiceParm.Invoice_Api_Url;
                        string APPKey = mc.SInvoiceParm.APPKey;
                        string APPSecret = mc.SInvoiceParm.APPSecret;

                        string taxnum_no = mc.SInvoiceParm.Invoice_Api_Taxno;
                        string branchno = invoiceClass.branchNo;

                        if (mc.SInvoiceParm.InvoiceSetingList != null && mc.SInvoiceParm.InvoiceSetingList.Count > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(branchno))
                            {
                                t_rm_invoice_setting setting = mc.SInvoiceParm.InvoiceSetingList.Where(a => a.invoice_branch_no == branchno).FirstOrDefault();
                                if (setting != null)
                                {
                                    LogWriter.WriteLog(string.Format("使用了门店 {0}，税号 {1} 的设置开票！", branchno, setting.invoice_api_taxno));

                                    taxnum_no = setting.invoice_api_taxno;
                                    Invoice_Api_Url = setting.invoice_api_url;
                                }
                                else
                                {
                                    if (!CheckParm(mc.SInvoiceParm))
                                    {
                                        resJson.ErrorCode = "0";
                                        resJson.ErrorMessage = "默认发票设置参数为空，请先配置！";
                                        return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                    }
                                    else
                                    {
                                        LogWriter.WriteLog(string.Format("未找到指定门店 {0} 的设置开票，使用初始化的门店开票设置", branchno));
                                    }
                                }
                            }
                        }

                        // If the resolved tax number has no token in the list Init loaded, the
                        // remote lookup is skipped silently.
                        t_rm_invoice_taxnum taxnum_model = mc.SInvoiceParm.taxnumTokenList.Where(a => a.taxnum_no == taxnum_no).FirstOrDefault();
                        if (taxnum_model != null)
                        {
                            string method = "nuonuo.ElectronInvoice.queryInvoiceResult";
                            string Jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(queryTemp);
                            string senid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                            Tuple<bool, string> result = NNOpenSDK.sendPostSyncRequest(Invoice_Api_Url, senid, APPKey, APPSecret, taxnum_model.token, taxnum_no, method, Jsonstr);
                            if (result.Item1)
                            {
                                queryResult = Newtonsoft.Json.JsonConvert.DeserializeObject<queryInvoiceTempResult>(result.Item2);
                                // Each remote result is attached to the first local row whose
                                // kpflow_no equals its orderNo. Results without a match are
                                // ignored, and local rows without a result keep queryInvoice
                                // unset.
                                if (queryResult != null && queryResult.code == "E0000" && queryResult.result != null && queryResult.result.Count > 0)
                                {
                                    foreach (queryInvoiceResult item in queryResult.result)
                                    {
                                        ResInvoiceQueryJson resInvoiceModel = list.Where(a => a.kpflow_no == item.orderNo).FirstOrDefault();
                                        if (resInvoiceModel != null)
                                        {
                                            resInvoiceModel.queryInvoice = item;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    // ResData holds the local list, with or without remote details.
                    resJson.ResData = list;
                    resJson.ErrorCode = "1";
                    resJson.ErrorMessage = "";
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        public string AuthorizeLogin()
        {
            // Builds the authorization page address from a fixed page and callback, puts the
            // configured APPKey in as the appKey query value, and returns it in StrResData.
            // Nothing is called or stored.
            InvoiceResult resJson = new InvoiceResult();
            SpContext mc = SpContext.GetMcContext();
            if (mc.SInvoiceParm == null)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
            }

            resJson.ErrorCode = "1";
            resJson.ErrorMessage = "";
            //发起授权 生成URL
            resJson.StrResData = "https://open.nuonuo.com/authorization.html?appKey=" + mc.SInvoiceParm.APPKey + "&response_type=code&redirect_uri=http://auth.callback.example:8096/sc/taxCode&state=1234";
            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        public string MerchantAuthorize(string taxno)
        {
            // Obtains an access token for one tax number and saves it with InsertInvoiceToken. A
            // tax number that already has a saved token is refused. The in-memory token list in
            // SInvoiceParm is not updated here.
            InvoiceResult resJson = new InvoiceResult();
            try
            {
                if (string.IsNullOrWhiteSpace(taxno))
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先填写税号在进行授权！";
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                SpContext mc = SpContext.GetMcContext();
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }
                InvoiceBll invoiceBll = new InvoiceBll(mc.SInvoiceParm.dbHelper);

                // Tokens are read from the database rather than from SInvoiceParm, so a token
                // saved by an earlier call is found even before Init runs again.
                List<t_rm_invoice_taxnum> list = invoiceBll.ConvertTotokenList(invoiceBll.GetInvoiceToken());

                t_rm_invoice_taxnum model = list.Where(a => a.taxnum_no == taxno).FirstOrDefault();

                if (model != null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "当前税号已经授权，无需重新授权！";
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                }

                // Merchant flow: the token is requested with APPKey and APPSecret alone, without
                // any authorization code.
                if (mc.SInvoiceParm.NNCooperateType == "Merchant")//商户申请离线
                {
                    LogWriter.WriteLog("MerchantAuthorize Merchant授权");
                       
                    string client_id = mc.SInvoiceParm.APPKey;
                    string client_secret = mc.SInvoiceParm.APPSecret;

                    Tuple<bool, string> gettokenResult = NNOpenSDK.getMerchantToken(client_id, client_secret);

                    if (gettokenResult.Item1)
                    {
                        // The token reply is checked in order: a null body, a non-blank error
                        // (returned as "error：error_description"), then a blank access_token. Only
                        // a non-blank token is saved.
                        resultTokenTemp resultTokenModel = Newtonsoft.Json.JsonConvert.DeserializeObject<resultTokenTemp>(gettokenResult.Item2);
                        if (resultTokenModel == null)
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "授权获取token返回数据为空！";
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }

                        if (!string.IsNullOrWhiteSpace(resultTokenModel.error))
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = resultTokenModel.error + "：" + resultTokenModel.error_description;
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }

                        if (string.IsNullOrWhiteSpace(resultTokenModel.access_token))
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "授权获返回的access_token数据为空！";
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }

                        // ErrorCode "1" is returned only when InsertInvoiceToken reports success.
                        // Otherwise a save-failure message is returned.
                        if (invoiceBll.InsertInvoiceToken(taxno, resultTokenModel.access_token))
                        {
                            resJson.ErrorCode = "1";
                            resJson.ErrorMessage = "授权成功！";
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }
                        else
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "保存数据失败！";
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }
                    }
                    else
                    {
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = gettokenResult.Item2;
                        return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                    }
                }
                else
                {
                    LogWriter.WriteLog("MerchantAuthorize ISV授权");
                    // Code flow: the tax number is sent as Key in a small JSON body. The address
                    // comes from the InvoiceAuthCodeUrl app setting, or from the fixed fallback
                    // when that setting is absent.
                    string p_json = "{\"Key\":\"" + taxno + "\"}";
                    Tuple<bool, string> result = WebApiHelper.PostHttp(System.Configuration.ConfigurationManager.AppSettings["InvoiceAuthCodeUrl"] ?? "http://data.service.example/api/Home/GetRedisData", null, p_json, "application/json;charset=utf-8");
                    if (result.Item1)
                    {
                        resultSX resultMode = Newtonsoft.Json.JsonConvert.DeserializeObject<resultSX>(result.Item2);
                        if (resultMode == null)
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = "接口返回数据为空！";
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }
                        // The authorization code is taken from data only when isSuccess is true.
                        // Otherwise the service's message is returned as the error.
                        if (resultMode.isSuccess && !string.IsNullOrWhiteSpace(resultMode.data))
                        {
                            string client_id = mc.SInvoiceParm.APPKey;
                            string client_secret = mc.SInvoiceParm.APPSecret;
                            string authcode = resultMode.data;//授权码
                            string redirect_url = "http://auth.callback.example:8096/sc/taxCode";
                            // The code is exchanged for a token together with the app key and
                            // secret, the tax number and the same callback address used in
                            // AuthorizeLogin. The reply is then checked the same way as in the
                            // merchant flow.
                            Tuple<bool, string> gettokenResult = NNOpenSDK.getISVToken(client_id, client_secret, authcode, taxno, redirect_url);
                            if (gettokenResult.Item1)
                            {
                                resultTokenTemp resultTokenModel = Newtonsoft.Json.JsonConvert.DeserializeObject<resultTokenTemp>(gettokenResult.Item2);
                                if (resultTokenModel == null)
                                {
                                    resJson.ErrorCode = "0";
                                    resJson.ErrorMessage = "授权获取token返回数据为空！";
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                }

                                if (!string.IsNullOrWhiteSpace(resultTokenModel.error))
                                {
                                    resJson.ErrorCode = "0";
                                    resJson.ErrorMessage = resultTokenModel.error + "：" + resultTokenModel.error_description;
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                }

                                if (string.IsNullOrWhiteSpace(resultTokenModel.access_token))
                                {
                                    resJson.ErrorCode = "0";
                                    resJson.ErrorMessage = "授权获返回的access_token数据为空！";
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                }

                                if (invoiceBll.InsertInvoiceToken(taxno, resultTokenModel.access_token))
                                {
                                    resJson.ErrorCode = "1";
                                    resJson.ErrorMessage = "授权成功！";
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                }
                                else
                                {
                                    resJson.ErrorCode = "0";
                                    resJson.ErrorMessage = "保存数据失败！";
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                                }
                            }
                            else
                            {
                                resJson.ErrorCode = "0";
                                resJson.ErrorMessage = gettokenResult.Item2;
                                return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                            }
                        }
                        else
                        {
                            resJson.ErrorCode = "0";
                            resJson.ErrorMessage = resultMode.message;
                            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                        }
                    }
                    else
                    {
                        resJson.ErrorCode = "0";
                        resJson.ErrorMessage = result.Item2;
                        return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is returned with a prefix and, unlike the other entry points, is
                // not written to the error log.
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = "异常：" + e.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
            }
        }


        #endregion

        public string GetItemUnit()
        {
            // Returns the item units read by GetItem_Unit, converted by ConvertToItemUnitList, in
            // ResData of an InvoiceResult2.
            InvoiceResult2 resJson = new InvoiceResult2();
            try
            {
                SpContext mc = SpContext.GetMcContext();
                if (mc.SInvoiceParm == null)
                {
                    resJson.ErrorCode = "0";
                    resJson.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    InvoiceBll invoiceBll = new InvoiceBll(mc.SInvoiceParm.dbHelper);
                    //限制查询条件
                    List<ResItemUnitJson> list = invoiceBll.ConvertToItemUnitList(invoiceBll.GetItem_Unit());
                    resJson.ResData = list;
                    resJson.ErrorCode = "1";
                    resJson.ErrorMessage = "";
                }
            }
            catch (Exception e)
            {
                resJson.ErrorCode = "0";
                resJson.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(resJson);
        }

        /// <summary>
        /// 校验空参数
        /// </summary>
        /// <param name="pam"></param>
        /// <returns></returns>
        private bool CheckParm(InvoiceParm pam)
        {
            // All seven default fields must be non-blank: url, tax number, phone, identity,
            // secret, address and account. NNInvoice, NNFPInvoice and GetInvoiceQuery use this
            // check to decide whether the defaults may be used when a named branch has no row of
            // its own.
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Url))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Taxno))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Phone))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Identity))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Appsecret))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Address))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(pam.Invoice_Api_Account))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转换成十进制比特数组
        /// </summary>
        /// <param name="msg">
        /// 需要转换成比特数组的字符串
        /// </param>
        protected byte[] HexToDecimal(string msg)
        {
            // Decodes a lowercase hex string, two characters per byte. The array holds Length/2
            // bytes and only even positions start a pair, so "0aff" gives {10, 255}, and an
            // odd-length string such as "abc" drops its last character.
            byte[] hex = new byte[msg.Length / 2];
            char[] arry = msg.ToCharArray();
            for (int i = 0; i < arry.Length - 1; i++)
            {
                if (i % 2 == 0)
                {
                    hex[i / 2] = (byte)((HexToNum(msg[i])) * 16 + HexToNum(msg[i + 1]));
                }
            }

            return hex;
        }

        /// <summary>
        /// 十六进制转为十进制
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected int HexToNum(char c)
        {
            // Maps '0'-'9' and 'a'-'f' to 0-15 by scanning the table. Any other character,
            // including uppercase letters, yields 0, so "AB" decodes as the byte 0.
            int i = 0;
            char[] hex = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            for (int j = 0; j < hex.Length; j++)
            {
                if (c == hex[j])
                {
                    i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// 转换成十六进制
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected string ToHex(byte[] result)
        {
            // Writes each byte as two lowercase hex digits, high nibble first. For example, 200
            // becomes 'c' (200>>4 = 12) followed by '8' (200&15 = 8). The output is twice as long
            // as the input and is the form HexToDecimal reads back.
            char[] hex = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            int length = result.Length;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                byte current = result[i];
                sb.Append(hex[current >> 4]);
                sb.Append(hex[current & 15]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        protected string DESDecrypt(string data, string key, string iv)
        {
            // Reverses DESEncrypt. The hex text is decoded to bytes, decrypted with the same UTF-8
            // key and IV in the provider's default CBC mode with PKCS7 padding, and read as UTF-8.
            // The key and IV must each come to 8 bytes, and the data must be whole 8-byte blocks.
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            DES.Key = System.Text.Encoding.UTF8.GetBytes(key);
            DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] byKey = HexToDecimal(data);
            byte[] decryptbyte = DES.CreateDecryptor().TransformFinalBlock(byKey, 0, byKey.Length);
            return System.Text.Encoding.UTF8.GetString(decryptbyte);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        protected string DESEncrypt(string data, string key, string iv)
        {
            // Encrypts the UTF-8 bytes of data with DES in the provider's default CBC mode with
            // PKCS7 padding. The ciphertext grows to the next multiple of 8 bytes, and by a full
            // extra block when the length is already a multiple: 20 bytes become 24, and 16 also
            // become 24, which is 48 hex characters.
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
            DES.Key = System.Text.Encoding.UTF8.GetBytes(key);
            DES.IV = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] byKey = System.Text.Encoding.UTF8.GetBytes(data);
            byKey = DES.CreateEncryptor().TransformFinalBlock(byKey, 0, byKey.Length);
            return ToHex(byKey);
        }

        /// <summary>
        /// 获取毫秒数
        /// </summary>
        /// <returns></returns>
        public static long DateTimeToLongTimeStamp()
        {
            // Returns milliseconds since the Unix epoch, truncated by the cast. The local time is
            // converted to UTC first, so the value does not depend on the machine's time zone. Two
            // calls within the same millisecond return the same value.
            System.DateTime dtStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            long lTime = (long)((System.DateTime.Now.ToUniversalTime() - dtStart).TotalMilliseconds);
            return lTime;
        }
    }
}
