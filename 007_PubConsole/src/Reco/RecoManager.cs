/*
 * Exposes a string-in, string-out entry point for the product-recommendation features. CallProm
 * percent-decodes the argument and routes it by method name to one handler, and most handlers
 * parse their own parameter type from this namespace and return a JSON result whose ErrorCode is
 * "1" or "0". Init must run first: it builds a GRecoParm, stores it on the shared SpContext, sets
 * up the database helper, prepares database objects through InitDbsql and loads display formats
 * through InitRelaParam. Most other handlers read that shared SRecoParam and answer with an error
 * while it is still null. The form handlers open WinForms windows and return at once, while the
 * record handlers query RecoBll, reshape the DataTable and serialize typed rows.
 */
using Newtonsoft.Json;
using PubConsole.Reco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PubConsole.Reco
{
    /// <summary>
    /// Has no fields of its own; every piece of state these methods read or write goes through
    /// SpContext.GetMcContext(), so the result of Init is what links later calls together.
    /// </summary>
    public class RecoManager
    {
        /// <summary>
        /// 调用类库函数
        /// </summary>
        /// <param name="methodName">函数名称</param>
        /// <param name="utf8">函数参数对象</param>
        /// <returns></returns>
        public string CallProm(string methodName, string utf8)
        {
            // Every case below overwrites this, so the empty initial value is never returned.
            string result = string.Empty;

            // Callers send the argument percent-encoded; UnescapeDataString turns sequences such
            // as "%7B" back into "{" before any handler parses JSON, and a plain string with no
            // escapes passes through unchanged.
            string json = Uri.UnescapeDataString(utf8).ToString();

            // Names are matched exactly and case-sensitively, so "init" falls through to the
            // default branch.
            switch (methodName)
            {
                case "Init":

                    result = this.Init(json);
                    break;
                case "RecoSetting":

                    result = this.RecoSetting(json);
                    break;
                case "NotRecoItem":

                    result = this.NotRecoItem(json);
                    break;
                case "RecoHotItem":
                    result = this.RecoHotItem(json);
                    break;
                case "RecoDaySum":
                    result = this.RecoDaySum(json);
                    break;
                case "RecoItemQuery":
                    result = this.RecoItemQuery(json);
                    break;
                case "GetRelaItemRecord":
                    result = this.GetRelaItemRecord(json);
                    break;
                case "GetVipRelaItemRecord":
                    result = this.GetVipRelaItemRecord(json);
                    break;
                case "GetHotRecoItemRecord":
                    result = this.GetHotRecoItemRecord(json);
                    break;
                case "CloseDbConnet":
                    result = this.CloseDbConnet();
                    break;
                case "SaveQRCodeToDBDemo":
                    // The decoded argument itself is used as the file path and the type is passed
                    // empty, so this route returns a plain message rather than JSON.
                    result = this.SaveQRCodeToDBDemo(json, "");
                    break;
                default:
                    // Unknown names get a hand-written JSON error carrying ErrorCode "0", so
                    // callers can read it in the same way as the other replies.
                    result = "{\"ErrorCode\":\"0\",\"ErrorMessage\":\"无效的函数名称！\"}";
                    break;
            }
            return result;
        }

        #region reco 推荐商品相关接口
        /// <summary>
        /// 初始化RECO参数，获取数据连接等操作
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string Init(string json)
        {
            // Replaced by the deserialized object below; a malformed string throws inside the try
            // and the caller receives ErrorCode "0" with the parser's message.
            InitRecoJson initJson = new InitRecoJson();
            ResultClass info = new ResultClass();
            string passord = string.Empty;
            try
            {
                initJson = JsonConvert.DeserializeObject<InitRecoJson>(json);
                GRecoParm pars = new GRecoParm();
                pars.AppId = GFunc.AppId;
                // Lower-cased here so that InitDbsql and anything else that reads ProductId see a
                // single casing.
                pars.ProductId = SISString.Str2Str(initJson.ProductId).ToLower();
                pars.ProductName = SISString.Str2Str(initJson.ProductName);
                pars.OperId = initJson.OperId;
                pars.zbBranchNo = SISString.Str2Str(initJson.zbBranchNo);
                pars.BranchNo = SISString.Str2Str(initJson.BranchNo);
                pars.StockNo = SISString.Str2Str(initJson.StockNo);
                pars.AppDir = initJson.AppDir;
                pars.DataBase = initJson.Database;
                // The log folder is moved only when the caller supplies a path; otherwise
                // LogWriter keeps its existing appDir.
                if (pars.AppDir.Length > 0) //用收银界面的路径修正日志记录的路径
                {
                    LogWriter.appDir = pars.AppDir;
                }


                pars.PriceRight = "011111"; //全部都有权限
                pars.DataGrantType = "";
                pars.RateFormat = "N2";
                pars.DateFormat = "yyyy-MM-dd";
                pars.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // A non-empty LogPass is decrypted with GFunc.StrDecrypt before it goes into the
                // connection string; an empty or null value is passed through as it is.
                if (!string.IsNullOrEmpty(initJson.LogPass))
                {
                    passord = GFunc.StrDecrypt(initJson.LogPass);
                }
                else
                {
                    passord = initJson.LogPass;
                }
                pars.Oper_GrantBranch = SISString.Str2Str(initJson.Oper_GrantBranch);
                pars.dbHelper = new DBHelper();
                // TryStr with a "" default, so a missing webApiUrl gives the empty string that the
                // branch below tests for.
                pars.dbHelper.webApiHelper.WebApiUrl = SISString.TryStr(initJson.webApiUrl, "");
                SpContext spCont = SpContext.GetMcContext();
                // Published to the shared context before any database work, because InitRelaParam
                // and every later handler read spCont.SRecoParam rather than the local pars.
                spCont.SRecoParam = pars;
                // With no web API address, a SQL connection string is built from server, database,
                // login and the decrypted password; with an address, ConnectString is not set
                // here.
                if (pars.dbHelper.webApiHelper.WebApiUrl == "")
                {
                    pars.ServerConnStr = pars.dbHelper.GetConnectString(initJson.ServerName, "", initJson.Database, initJson.LogId, passord, pars.AppId, ""); //取得数据库连接串
                    pars.dbHelper.ConnectString = pars.ServerConnStr;
                }
                // Called in both modes, after ConnectString has been assigned when it applies.
                pars.dbHelper.SetSqlConn();
                // 初始化系统数据（存储过程，表，参数，等）
                InitDbsql(pars.dbHelper, spCont.SRecoParam.ProductId);

                // Runs after InitDbsql and reads its formats through the same dbHelper, so the
                // helper must be connected by now.
                InitRelaParam(spCont);
                spCont.SRecoParam.SGConn = new GConn();
                // 如果administrator没有授权部门，把所有的符合条件的部门作为授权部门
                string grantBranch = pars.Oper_GrantBranch;
                // The list is widened only when it is non-empty, contains the quoted code '000',
                // and the product name contains the fixed substring; otherwise Oper_GrantBranch
                // keeps the caller's value.
                if (grantBranch.Length > 0 && grantBranch.IndexOf("'000'") != -1 && spCont.SRecoParam.ProductName.IndexOf("秤心管家") != -1)
                {
                    // Each branch number is quoted and followed by a comma, so the text can go
                    // directly in front of the existing entries.
                    string branchNos = string.Empty;
                    RptQueryBll bll = new RptQueryBll(pars.dbHelper);
                    // Uses its own RptQueryBll on the same dbHelper; the "5" argument is passed
                    // through unchanged.
                    DataTable dtBranch = bll.GetBranchInfo("5");
                    for (int i = 0; i < dtBranch.Rows.Count; i++)
                    {
                        branchNos += "'" + dtBranch.Rows[i]["branch_no"].ToString() + "',";
                    }
                    // The new codes go right after the first character; for example "('000')" with
                    // branches 001 and 002 becomes "(" + "'001','002'," + "'000')", that is
                    // "('001','002','000')".
                    grantBranch = grantBranch.Substring(0, 1) + branchNos + grantBranch.Substring(1);
                    spCont.SRecoParam.Oper_GrantBranch = grantBranch;
                }
                // Reached only when every step above has succeeded; any exception skips to the
                // catch instead.
                info.ErrorCode = "1";
                info.ErrorMessage = "";

                LogWriter.WriteLog("apppath:" + Environment.CurrentDirectory, false);
                LogWriter.WriteLog("初始化参数: ProductId:" + pars.ProductId + " ProductName:" + pars.ProductName +
                    " zbBranchNo:" + pars.zbBranchNo + " BranchNo:" + pars.BranchNo + " StockNo:" + pars.StockNo +
                    " AppDir:" + pars.AppDir, false);
                //输出程序版本号
                Assembly asm = Assembly.GetExecutingAssembly();
                // The version logged is the file version resource of the assembly that contains
                // this code.
                FileVersionInfo asmInfo = FileVersionInfo.GetVersionInfo(asm.Location);
                LogWriter.WriteLog("[程序:" + asmInfo.FileVersion + "]", false);
            }
            catch (Exception ex)
            {
                // Any failure during initialization, including one rethrown by InitDbsql, ends up
                // here and is reported in the JSON rather than thrown to the caller.
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }
        /// <summary>
        /// 设置顾客推荐参数设置
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string RecoSetting(string json)
        {
            // Returns an empty string for every input; json is not parsed and initialization is
            // not checked.
            string result = "";
            return result;
        }


        /// <summary>
        /// 管理未推荐商品列表
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string NotRecoItem(string json)
        {
            // Opens the form for items that are not recommended and returns a JSON status straight
            // away.
            ResultClass info = new ResultClass();
            NotRecoItemJson notJson = new NotRecoItemJson();
            try
            {
                notJson = JsonConvert.DeserializeObject<NotRecoItemJson>(json);
                // All three inputs go through SISString.Str2Str before they are used or stored.
                notJson.GrantString = SISString.Str2Str(notJson.GrantString);
                notJson.ItemStatusSQL = SISString.Str2Str(notJson.ItemStatusSQL);
                notJson.yPos = SISString.Str2Str(notJson.yPos);
                SpContext spCont = SpContext.GetMcContext();
                // Without Init there are no shared parameters for the form to use, so only the
                // error JSON is returned.
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // Stored on the shared parameters, overwriting any value left by an earlier
                    // call.
                    spCont.SRecoParam.ItemStatusSQL = SISString.Str2Str(notJson.ItemStatusSQL);


                    //屏显窗体 上坐标 的高度
                    if (notJson.yPos.Length > 0)
                    {
                        // yPos is replaced only when a value is supplied; an empty string keeps
                        // whatever an earlier call stored, and TryInt handles the text-to-number
                        // conversion.
                        spCont.SRecoParam.yPos = SISString.TryInt(notJson.yPos);
                    }

                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    // Show is non-modal, so the JSON result goes back to the caller while the form
                    // stays open; the grant string is handed to the form's constructor.
                    FrmNotRecoItemMan frm = new FrmNotRecoItemMan(notJson.GrantString);
                    frm.Show();

                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// 推荐热销商品
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string RecoHotItem(string json)
        {
            // Follows the same steps as NotRecoItem, with RecoHotItemJson as input and
            // FrmRecoHotItemMan as the form.
            ResultClass info = new ResultClass();
            RecoHotItemJson hotJson = new RecoHotItemJson();
            try
            {
                hotJson = JsonConvert.DeserializeObject<RecoHotItemJson>(json);
                hotJson.GrantString = SISString.Str2Str(hotJson.GrantString);
                hotJson.ItemStatusSQL = SISString.Str2Str(hotJson.ItemStatusSQL);
                hotJson.yPos = SISString.Str2Str(hotJson.yPos);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // Shares the single ItemStatusSQL slot with NotRecoItem, so whichever call
                    // runs last sets the value.
                    spCont.SRecoParam.ItemStatusSQL = SISString.Str2Str(hotJson.ItemStatusSQL);


                    //屏显窗体 上坐标 的高度
                    if (hotJson.yPos.Length > 0)
                    {
                        spCont.SRecoParam.yPos = SISString.TryInt(hotJson.yPos);
                    }

                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    // Each call creates a new form; nothing here looks for an instance that is
                    // already open.
                    FrmRecoHotItemMan frm = new FrmRecoHotItemMan(hotJson.GrantString);
                    frm.Show();

                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// 推荐商品日结
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string RecoDaySum(string json)
        {
            // Unlike the two form handlers above, this one reuses an open window instead of always
            // creating a new one.
            ResultClass info = new ResultClass();
            RecoDaySumJson dayJson = new RecoDaySumJson();
            try
            {
                dayJson = JsonConvert.DeserializeObject<RecoDaySumJson>(json);
                dayJson.GrantString = SISString.Str2Str(dayJson.GrantString);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    // Searches for a top-level window by its exact caption, with no class-name
                    // filter.
                    IntPtr ip = GFunc.FindWindow(null, "推荐商品日结");
                    if (ip != IntPtr.Zero)
                    {
                        // A window is already open, so it is shown and repositioned rather than
                        // opening a second form.
                        GFunc.ShowWindow(ip, 1);
                        GFunc.SetWindowPos(ip, 0, 0, 0, 0, 0, 3);
                    }
                    else
                    {
                        // A new form is created only when no window with that caption was found.
                        FrmRecoDaysum frm = new FrmRecoDaysum(dayJson.GrantString);
                        frm.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// 推荐商品交易明细查询
        /// </summary>
        /// <param name="json">函数参数对象</param>
        /// <returns></returns>
        public string RecoItemQuery(string json)
        {
            ResultClass info = new ResultClass();
            try
            {
                // RptQueryClass is parsed as it stands; unlike GrantString, its yPos does not go
                // through Str2Str before the Length check.
                RptQueryClass rptQuery = JsonConvert.DeserializeObject<RptQueryClass>(json);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    rptQuery.GrantString = SISString.Str2Str(rptQuery.GrantString);
                    // An empty grant string defaults to "111".
                    if (rptQuery.GrantString == "")
                        rptQuery.GrantString = "111";
                    // Short strings are padded on the right with '1', so "0" becomes "011";
                    // strings of three or more characters are kept unchanged.
                    if (rptQuery.GrantString.Length < 3)
                    {
                        rptQuery.GrantString = rptQuery.GrantString.PadRight(3, '1');
                    }

                    if (rptQuery.yPos.Length > 0)
                    {
                        spCont.SRecoParam.yPos = SISString.TryInt(rptQuery.yPos);
                    }
                    // InterfaceFlag.Reco tells the shared report form which interface is opening
                    // it.
                    FrmRpts frm = new FrmRpts(rptQuery, InterfaceFlag.Reco);
                    frm.Show();

                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }

        #endregion
        #region 消费者推荐相关处理

        #region 获取已设置推荐商品记录集
        /// <summary>
        /// 获取已设置推荐商品记录集
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetRelaItemRecord(string json)
        {
            // DataList starts as an empty list, so an empty result or a failure still serializes
            // as an empty array instead of null.
            RelaItemRecordJson info = new RelaItemRecordJson();
            try
            {
                GetRelaItemParamJson paramJson = JsonConvert.DeserializeObject<GetRelaItemParamJson>(json);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    // Set before the query runs; if anything below throws, the catch changes it to
                    // "0".
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    RecoBll bll = new RecoBll(spCont.SRecoParam.dbHelper);
                    DataTable dt = bll.GetRelaItemRecord(paramJson);

                    // A null table or one with no rows leaves ErrorCode "1" and an empty DataList.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        #region 30.排除多次推荐同一商品

                        // Duplicates are removed only when ItemNo lists several purchased items
                        // separated by commas; a single item keeps every row.
                        if (paramJson.ItemNo.IndexOf(',') >= 0)//多个编码，则排除多次推荐同一商品
                        {
                            List<DataRow> delRowList = new List<DataRow>();

                            // Each row is compared with all rows above it, case-insensitively; if
                            // rows hold rela_item_no values "A", "b", "a", the third matches the
                            // first and is dropped, so the first occurrence is always the one
                            // kept.
                            for (int i = dt.Rows.Count - 1; i >= 0; i--)
                            {
                                string relaItem = SISString.TryStr(dt.Rows[i]["rela_item_no"]).ToUpper();//被关联商品
                                #region 是否已存在，存在则删除本行记录
                                bool isExists = false;
                                for (int j = 0; j < i; j++)
                                {
                                    if (SISString.TryStr(dt.Rows[j]["rela_item_no"]).ToUpper() == relaItem)
                                    {
                                        isExists = true;
                                        break;
                                    }
                                }
                                if (isExists)
                                {
                                    // Rows are collected here and removed after the loop, because
                                    // removing them inside it would shift the indexes the inner
                                    // loop compares.
                                    delRowList.Add(dt.Rows[i]);
                                }
                                #endregion
                            }

                            //删除行
                            if (delRowList.Count > 0)
                            {
                                foreach (DataRow drv in delRowList)
                                {
                                    dt.Rows.Remove(drv);
                                }
                            }
                        }

                        #endregion

                        #region 31.优先打折商品
                        // Reordering by discount happens only when SpecItemFirst is exactly "1";
                        // any other value keeps the query's order.
                        if (paramJson.SpecItemFirst == "1")
                        {
                            // The column exists only in this in-memory table and is used just for
                            // sorting; it is not copied to the output.
                            dt.Columns.Add("dec_rate", typeof(decimal));
                            foreach (DataRow drv in dt.Rows)
                            {
                                decimal rate = 0;
                                // A row with no special price keeps rate 0, as does a row whose
                                // sale price is 0, which also avoids dividing by zero.
                                if (drv["spec_price"] != null && drv["spec_price"] != DBNull.Value)
                                {
                                    var sale_price = SISString.TryDec(drv["sale_price"]);
                                    var spec_price = SISString.TryDec(drv["spec_price"]);
                                    if (sale_price != 0)
                                    {
                                        // Relative discount rounded to four places: sale 10 and
                                        // special 8 give (10-8)/10 = 0.2000, while a special price
                                        // of 12 gives -0.2000, which sorts below items with no
                                        // special price.
                                        rate = Math.Round((sale_price - spec_price) / sale_price, 4);
                                    }
                                }

                                drv["dec_rate"] = rate;
                            }
                            // Largest discount first, and row_num decides among equal rates.
                            dt.DefaultView.Sort = "dec_rate desc,row_num asc";
                            // ToTable copies the rows in view order; dt is replaced because
                            // iterating the original Rows would ignore the sort.
                            dt = dt.DefaultView.ToTable();
                        }
                        #endregion

                        // Maps database columns to properties by fixed names; note that
                        // rela_item_size and rela_unit_no fill RealItemSize and RealItemUnitNo.
                        foreach (DataRow drv in dt.Rows)
                        {
                            RelaItemRecordData rowData = new RelaItemRecordData();
                            rowData.ItemNo = SISString.TryStr(drv["item_no"]);
                            rowData.ItemTimes = SISString.TryInt(drv["item_times"]);
                            rowData.RelaItemNo = SISString.TryStr(drv["rela_item_no"]);
                            rowData.RelaItemName = SISString.TryStr(drv["rela_item_name"]);
                            rowData.RealItemSize = SISString.TryStr(drv["rela_item_size"]);
                            rowData.RealItemUnitNo = SISString.TryStr(drv["rela_unit_no"]);
                            rowData.RelaItemTimes = SISString.TryInt(drv["rela_item_times"]);
                            rowData.TogTimes = SISString.TryInt(drv["tog_times"]);
                            rowData.Sim = SISString.TryDec(drv["sim"]);
                            rowData.RowNum = SISString.TryInt(drv["row_num"]);
                            rowData.MaxNum = SISString.TryInt(drv["max_num"]);
                            rowData.SalePrice = SISString.TryDec(drv["sale_price"]);
                            // When the column is DBNull, SpecPrice stays null and Json.NET writes
                            // it as null; the same applies to SpecEnddate below.
                            if (drv["spec_price"] != null && drv["spec_price"] != DBNull.Value)
                            {
                                rowData.SpecPrice = SISString.TryDec(drv["spec_price"]);
                            }
                            if (drv["spec_enddate"] != null && drv["spec_enddate"] != DBNull.Value)
                            {
                                rowData.SpecEnddate = SISString.TryStr(drv["spec_enddate"]);
                            }
                            info.DataList.Add(rowData);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }
        /// <summary>
        /// 获取会员已设置推荐商品记录集
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetVipRelaItemRecord(string json)
        {
            // Same flow as GetRelaItemRecord, keyed by card number, with no duplicate removal and
            // an extra RecFlag field in each row.
            VipRelaItemRecordJson info = new VipRelaItemRecordJson();
            try
            {
                GetVipRelaItemParamJson paramJson = JsonConvert.DeserializeObject<GetVipRelaItemParamJson>(json);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    RecoBll bll = new RecoBll(spCont.SRecoParam.dbHelper);
                    DataTable dt = bll.GetVipRelaItemRecord(paramJson);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        #region 优先打折商品
                        // Uses the same discount-rate ordering as GetRelaItemRecord, including
                        // rate 0 for rows with no special price or a zero sale price.
                        if (paramJson.SpecItemFirst == "1")
                        {
                            dt.Columns.Add("dec_rate", typeof(decimal));
                            foreach (DataRow drv in dt.Rows)
                            {
                                decimal rate = 0;
                                if (drv["spec_price"] != null && drv["spec_price"] != DBNull.Value)
                                {
                                    var sale_price = SISString.TryDec(drv["sale_price"]);
                                    var spec_price = SISString.TryDec(drv["spec_price"]);
                                    if (sale_price != 0)
                                    {
                                        rate = Math.Round((sale_price - spec_price) / sale_price, 4);
                                    }
                                }

                                drv["dec_rate"] = rate;
                            }
                            dt.DefaultView.Sort = "dec_rate desc,row_num asc";
                            dt = dt.DefaultView.ToTable();
                        }
                        #endregion
                        foreach (DataRow drv in dt.Rows)
                        {
                            VipRelaItemRecordData rowData = new VipRelaItemRecordData();
                            rowData.ItemNo = SISString.TryStr(drv["item_no"]);
                            rowData.RelaItemNo = SISString.TryStr(drv["rela_item_no"]);
                            rowData.RelaItemName = SISString.TryStr(drv["rela_item_name"]);
                            rowData.RealItemSize = SISString.TryStr(drv["rela_item_size"]);
                            rowData.RealItemUnitNo = SISString.TryStr(drv["rela_unit_no"]);
                            rowData.RowNum = SISString.TryInt(drv["row_num"]);
                            rowData.MaxNum = SISString.TryInt(drv["max_num"]);
                            rowData.SalePrice = SISString.TryDec(drv["sale_price"]);
                            if (drv["spec_price"] != null && drv["spec_price"] != DBNull.Value)
                            {
                                rowData.SpecPrice = SISString.TryDec(drv["spec_price"]);
                            }
                            if (drv["spec_enddate"] != null && drv["spec_enddate"] != DBNull.Value)
                            {
                                rowData.SpecEnddate = SISString.TryStr(drv["spec_enddate"]);
                            }
                            // rec_flag is read without a DBNull check; TryStr does the conversion.
                            rowData.RecFlag = SISString.TryStr(drv["rec_flag"]);
                            info.DataList.Add(rowData);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }
        #endregion

        #region 获取已设置热销推荐商品记录集
        /// <summary>
        /// 获取已设置热销推荐商品记录集
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetHotRecoItemRecord(string json)
        {
            // Rows are returned in the order the query gives them; no discount ordering and no
            // duplicate removal are applied.
            HotRecoItemRecordJson info = new HotRecoItemRecordJson();
            try
            {
                GetHotRecoItemParamJson paramJson = JsonConvert.DeserializeObject<GetHotRecoItemParamJson>(json);
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                    RecoBll bll = new RecoBll(spCont.SRecoParam.dbHelper);
                    // Batch and QtyPerBat from the parameters are passed through to the query
                    // unchanged.
                    DataTable dt = bll.GetHotRecoItemRecord(paramJson);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow drv in dt.Rows)
                        {
                            HotRecoItemRecordData rowData = new HotRecoItemRecordData();
                            rowData.ItemNo = SISString.TryStr(drv["item_no"]);
                            rowData.ItemName = SISString.TryStr(drv["item_name"]);
                            rowData.ItemSize = SISString.TryStr(drv["item_size"]);
                            rowData.UnitNo = SISString.TryStr(drv["unit_no"]);
                            rowData.RowNum = SISString.TryInt(drv["row_num"]);
                            rowData.MaxNum = SISString.TryInt(drv["max_num"]);
                            rowData.SalePrice = SISString.TryDec(drv["sale_price"]);
                            if (drv["spec_price"] != null && drv["spec_price"] != DBNull.Value)
                            {
                                rowData.SpecPrice = SISString.TryDec(drv["spec_price"]);
                            }
                            if (drv["spec_enddate"] != null && drv["spec_enddate"] != DBNull.Value)
                            {
                                rowData.SpecEnddate = SISString.TryStr(drv["spec_enddate"]);
                            }
                            info.DataList.Add(rowData);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }


        #endregion

        #endregion

        #region 强制释放资源
        /// <summary>
        /// 强制释放资源
        /// </summary>
        /// <returns></returns>
        public string CloseDbConnet()
        {
            // Returns ErrorCode "1" when Init has run and "0" otherwise; the body does no work on
            // any connection.
            ResultClass info = new ResultClass();
            try
            {
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }
        #endregion

        #region 数据初始化-视图,触发器,存储过程,函数等

        /// <summary>
        /// 初始化历史记录表与接口视图
        /// </summary>
        /// <param name="helper"></param>
        private bool InitDbsql(DBHelper helper, string product_id)
        {
            // Returns true or rethrows; it never returns false, so Init learns about a failure
            // only through its catch.
            bool result;
            string sql;
            try
            {
                GCommonBll bll = new GCommonBll(helper);

                // Fills the static CreateTbSql, procDic and upgradeSQL for this product; if all
                // three are empty, the block below is skipped and the method still returns true.
                InitSQL_Reco.InitProcList(product_id.ToLower(), helper);
                if (InitSQL_Reco.CreateTbSql.Length > 0 || InitSQL_Reco.procDic.Count > 0 || InitSQL_Reco.upgradeSQL.Length > 0)
                {
                    string exec_last_date = "";
                    bool is_need_createtb = false;
                    sql = "";
                    string exec_date_now = "";
                    // The assembly file's last-write time serves as a build stamp at minute
                    // precision, which gives a 16-character "yyyy-MM-dd HH:mm" text.
                    DateTime exec_date_now_dt = System.IO.File.GetLastWriteTime(GetType().Assembly.Location);

                    InitSQL_Reco.builDate = exec_date_now_dt.ToString("yyyy-MM-dd HH:mm");
                    exec_date_now = InitSQL_Reco.builDate;

                    // When NeedReExec is false, is_need_createtb stays false, and only a missing
                    // table can trigger creation below.
                    if (InitSQL_Reco.NeedReExec)
                    {
                        exec_last_date = SISString.Str2Str(bll.GetSysParm("pub_Reco_lastExec"));
                        // A stored stamp is compared only when it is non-empty, not "0" and not 19
                        // characters long; any of those three cases forces a rerun.
                        if (exec_last_date.Length > 0 && exec_last_date != "0" && exec_last_date.Length != 19)
                        {
                            // ":00" is appended so that the minute stamp parses as a full date and
                            // time.
                            DateTime now_dt = Convert.ToDateTime(InitSQL_Reco.builDate + ":00");
                            DateTime last_dt;
                            if (DateTime.TryParse(exec_last_date + ":00", out last_dt))
                            {
                                // The scripts run again only when the stored stamp is older than
                                // the current build; an equal or newer stamp skips them.
                                if (last_dt < now_dt)
                                {
                                    is_need_createtb = true;
                                }
                            }
                            else
                            {
                                // A stored value that cannot be parsed is treated as stale and
                                // forces a rerun.
                                is_need_createtb = true;
                            }
                        }
                        else
                        {
                            is_need_createtb = true;
                        }
                    }
                    #region 初始化数据表
                    // The table scripts also run when t_rm_item_sale_times is missing, even if no
                    // rerun is due.
                    if (is_need_createtb || !helper.TabExists("t_rm_item_sale_times"))//看是否需要重新创建表
                    {
                        helper.ExecuteSql(InitSQL_Reco.CreateTbSql);
                        // The stamp is written here only when the missing table caused the run;
                        // when a rerun is due, the blocks below write it after the later steps.
                        if (!is_need_createtb)
                            bll.SetSysParm("pub_Reco_lastExec", exec_date_now);
                    }
                    #endregion

                    #region 执行公共建表部分
                    if (is_need_createtb)
                    {
                        List<string> sql_list = new List<string>();
                        // PubInitSQL.InitDBSql fills the list, and each statement runs as a
                        // separate ExecuteSql call.
                        PubInitSQL.InitDBSql(sql_list);

                        foreach (var s in sql_list)
                        {
                            helper.ExecuteSql(s);
                        }
                    }
                    #endregion

                    #region 初始化处理
                    if (is_need_createtb && InitSQL_Reco.procDic.Count > 0)
                    {
                        // For each entry the stored procedure named by the key is dropped if it
                        // exists, then created from the value's script.
                        foreach (System.Collections.Generic.KeyValuePair<string, string> procEntry in InitSQL_Reco.procDic)
                        {
                            string key = procEntry.Key;
                            string value = procEntry.Value;
                            //删除存储过程
                            sql = "drop proc " + key;
                            if (helper.DbObjectExists(key, "P"))
                            {
                                helper.ExecuteSql(sql);
                            }

                            // Checked again so that creation is skipped if the drop did not remove
                            // the procedure.
                            if (!helper.DbObjectExists(key, "P"))
                            {
                                helper.ExecuteSql(value);
                            }
                        }
                        // With no upgrade script left to run, the procedures are the last step and
                        // the stamp is written now.
                        if (InitSQL_Reco.upgradeSQL.Length == 0)
                            bll.SetSysParm("pub_Reco_lastExec", exec_date_now);
                    }
                    #endregion
                    #region 升级数据 语句
                    if (is_need_createtb && InitSQL_Reco.upgradeSQL.Length > 0)
                    {
                        // The stamp is written only after the upgrade script succeeds, so a
                        // failure here leaves the old stamp and the next Init tries again.
                        helper.ExecuteSql(InitSQL_Reco.upgradeSQL);
                        bll.SetSysParm("pub_Reco_lastExec", exec_date_now);
                    }
                    // Covers a rerun that had only table scripts, so the stamp is still recorded.
                    if (is_need_createtb && InitSQL_Reco.procDic.Count == 0 && InitSQL_Reco.upgradeSQL.Length == 0)
                    {
                        bll.SetSysParm("pub_Reco_lastExec", exec_date_now);
                    }
                    #endregion
                }
                result = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                // Logged and then passed on, so Init's catch turns it into an ErrorCode "0" reply.
                throw ex;
            }
            return result;
        }
        #endregion

        #region 从云端下载、上传二维码图片文件
        /// <summary>
        /// 上传图片、Word、Excel文件到数据库，调用示例
        /// </summary>
        /// <param name="fileName">文件名称(全路径)</param>
        /// <param name="qrCode_type">二维码类型(1Excel  2Word  3图片)</param>
        /// <returns></returns>
        public string SaveQRCodeToDBDemo(string fileName, string qrCode_type)
        {
            // Returns plain text messages, not JSON; the file is checked before initialization is.
            string msg = "";
            if (!File.Exists(fileName))
            {
                msg = "文件" + fileName + "不存在！";
                return msg;
            }
            SpContext spCont = SpContext.GetMcContext();
            if (spCont.SRecoParam == null)
            {
                msg = "请先调用类库函数Init初始化！";
                return msg;
            }

            try
            {
                RecoBll bll = new RecoBll(spCont.SRecoParam.dbHelper);
                // RecoBll reports problems through msg; an empty msg is turned into the success
                // text.
                bll.SaveQRCodeToDBDemo(fileName, qrCode_type, out msg);
                if (String.IsNullOrEmpty(msg))
                {
                    msg = "上传成功！";
                }
            }
            catch (Exception ex)
            {
                // A thrown exception replaces any message RecoBll set, giving the failure text.
                msg = "上传失败：" + ex.Message;
            }
            return msg;
        }

        /// <summary>
        /// 从数据库下载图片、Word、Excel文件，调用示例
        /// </summary>
        /// <param name="fileName">文件名称(全路径)</param>
        /// <param name="qrCode_type">二维码类型(1Excel  2Word  3图片)</param>
        /// <returns></returns>
        public string DownLoadQRCodeToDBDemo(string fileName, string qrCode_type)
        {
            // Unlike the upload, the path is not checked with File.Exists before the call.
            string msg = "";
            SpContext spCont = SpContext.GetMcContext();
            if (spCont.SRecoParam == null)
            {
                msg = "请先调用类库函数Init初始化！";
                return msg;
            }
            try
            {
                RecoBll bll = new RecoBll(spCont.SRecoParam.dbHelper);

                // As with the upload, an empty msg afterwards counts as success.
                bll.DownLoadQRCodeToDBDemo(fileName, qrCode_type, out msg);
                if (String.IsNullOrEmpty(msg))
                {
                    msg = "下载成功！";
                }
            }
            catch (Exception ex)
            {
                msg = "下载失败：" + ex.Message;
            }
            return msg;
        }
        #endregion

        #region 获取配置参数
        /// <summary>
        /// 读取配置参数
        /// </summary>
        protected void InitRelaParam(SpContext spCont)
        {
            // Each value is read for the head branch zbBranchNo, and the third argument is used as
            // the default.
            GCommonBll comBll = new GCommonBll(spCont.SRecoParam.dbHelper);
            //金额格式
            spCont.SRecoParam.AmountFormat = comBll.GetSysParm(spCont.SRecoParam.zbBranchNo, "MoneyMask", "N2");
            //数量格式
            spCont.SRecoParam.NumberFormat = comBll.GetSysParm(spCont.SRecoParam.zbBranchNo, "NumberMask", "N2");
            //单价格式
            spCont.SRecoParam.PriceFormat = comBll.GetSysParm(spCont.SRecoParam.zbBranchNo, "MoneyMask", "N2");
            //启用服务线参数
            spCont.SRecoParam.enabled_wcf = comBll.GetSysParm(spCont.SRecoParam.zbBranchNo, "enabled_wcf", "0");
            //处理回车键向下
            SpContext.EnterToNextCell = comBll.GetSysParm(spCont.SRecoParam.zbBranchNo, "ProcessEnterKey", "1") == "1";

        }
        #endregion

        #region 空方法用于尝试调用加载时间
        /// <summary>
        /// Logs a start line and an end line, and a warning in between when Init has not run; it
        /// changes no state.
        /// </summary>
        public void NullMethod()
        {
            LogWriter.WriteLog("空方法调用开始", false);
            try
            {
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SRecoParam == null)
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
        #endregion
    }
}
