/*
 * Sends a templated mini-program message through a cloud supply-chain endpoint and returns a
 * JSON-serialized ResultClass. When SupplyAccountcheck is true it first fetches the supplier's
 * sub-accounts and calls itself with each matching account's phone and openid, passing false so
 * the lookup is not repeated. It then posts the original message and logs the outcome to
 * t_msp_mess_flow when that table exists. It relies on the shared SpContext from GetMcContext,
 * whose SParam must already be set by Init.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PubConsole
{
    public partial class PromManager
    {
        /// <summary>
        /// 发送微信营销消息
        /// </summary>
        public string SendMpMessage(string json ,bool SupplyAccountcheck=true)
        {
            // ErrorCode "1" means the call went through and "0" means it failed; every exception
            // in the outer try ends in the catch below with its message.
            ResultClass result = new ResultClass();
            try
            {
                LogWriter.WriteLog("云链推送消息入参:" + json);
                SpContext AppContext = SpContext.GetMcContext();
                // Without SParam there is no product id or database helper, so the method stops
                // here with ErrorCode "0".
                if (AppContext.SParam == null)
                {
                    result.ErrorCode = "0";
                    result.ErrorMessage = "请先调用类库函数Init初始化！";
                    LogWriter.WriteLog("请先调用类库函数Init初始化！");
                }
                else
                {
                    // This sets a process-wide ServicePointManager value, so it covers both web
                    // calls below and any other code in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // A field missing from the input JSON comes back null and becomes an empty
                    // string through the ?? on each line.
                    dynamic obj = JsonConvert.DeserializeObject<dynamic>(json);
                    string shopId = obj.shopid??string.Empty;  //云链平台供应商门店编码
                    string cust_no = obj.cust_no ?? string.Empty; //客户编码
                    string mobile = obj.mobile ?? string.Empty; //供应商手机号
                    string touser = obj.touser ?? string.Empty; //接收人openid
                    string url = obj.path ?? string.Empty; //小程序路径
                    string first = obj.first ?? string.Empty; //第一个备注
                    string keyword1 = obj.keyword1 ?? string.Empty; //关键字1
                    string keyword2 = obj.keyword2 ?? string.Empty; //关键字2
                    string keyword3 = obj.keyword3 ?? string.Empty; //关键字3
                    string keyword4 = obj.keyword4 ?? string.Empty; //关键字4
                    string remark = obj.remark ?? string.Empty; //备注

                    #region 获取推送人openid
                    // Only the outer call does the lookup; the recursive calls below pass false,
                    // which keeps the recursion to one level.
                    if (SupplyAccountcheck)
                    {
                        try
                        {
                            string getUrl = string.Empty;
                            SpContext appContext = SpContext.GetMcContext();
                            // The ini file is named after the product id and sits in the startup
                            // folder; only the exact text "true" for weixin/member_code_test
                            // selects the test endpoint.
                            string iniFile = Application.StartupPath + "\\" + appContext.SParam.ProductId + ".ini";
                            bool isTest = SIIniFile.GetLocalSysParam("weixin", "member_code_test", "false", iniFile) == "true";//读取ini配置文件，是否为测试环境
                            if (isTest)
                            {
                                getUrl = (System.Configuration.ConfigurationManager.AppSettings["CloudTestUrl"] ?? "https://test.cloud.example") + "/api/SupplyChain/ListSupplyAccounts";
                            }
                            else
                            {
                                getUrl = (System.Configuration.ConfigurationManager.AppSettings["CloudUrl"] ?? "https://cloud.example") + "/api/SupplyChain/ListSupplyAccounts";
                            }
                            WebClient getWebClient = new WebClient();
                            getWebClient.Headers["Content-Type"] = "application/json";
                            getWebClient.Encoding = Encoding.UTF8;
                            // This asks for the first page of at most 200 accounts under this shop
                            // and parent phone; accounts beyond 200 are not fetched.
                            string getSendMess = "{\"ShopId\":\"" + shopId + "\",\"ParentPhone\":\"" + mobile + "\",\"PageIndex\":1,\"PageSize\":200}";
                            LogWriter.WriteLog("云链推送消息获取子账号入参:" + getSendMess);
                            string getResultStr;
                            using (getWebClient)
                            {
                                getResultStr = getWebClient.UploadString(getUrl, "POST", getSendMess);
                            }
                            LogWriter.WriteLog("云链推送消息获取子账号出参:" + getResultStr);
                            dynamic getResultobj = JsonConvert.DeserializeObject<dynamic>(getResultStr);
                            bool isSuccess = getResultobj.isSuccess ?? false;
                            dynamic data = getResultobj.data ?? null;
                            // Sub-accounts are handled only when the service reports success and
                            // returns a non-empty list.
                            if (isSuccess == true && data.Count > 0)
                            {
                                foreach (var item in data)
                                {
                                    string OpenId = item["openId"] ?? string.Empty;
                                    string Validity = item["validity"] ?? string.Empty;
                                    bool isValid = false;
                                    DateTime now;
                                    // An empty validity means no expiry. Otherwise both dates are
                                    // compared as yyyy-MM-dd text, and the account is valid only
                                    // when today sorts before the expiry: an expiry of tomorrow
                                    // gives comp < 0 and is valid, while an expiry of today gives
                                    // 0 and is not.
                                    if (string.IsNullOrEmpty(Validity))
                                    {
                                        isValid = true;
                                    }
                                    else
                                    {
                                        DateTime times = Convert.ToDateTime(Validity);
                                        now = DateTime.Now;
                                        int comp = string.Compare(now.ToString("yyyy-MM-dd"), times.ToString("yyyy-MM-dd"));
                                        if (comp < 0)
                                        {
                                            isValid = true;
                                        }
                                    }
                                    // The account must belong to the same shop and customer number
                                    // after trimming and must have an openid.
                                    bool ifexists = item["shopId"].ToString().Trim() == shopId && item["supcustNo"].ToString().Trim() == cust_no && !string.IsNullOrEmpty(OpenId);
                                    if (ifexists && isValid)
                                    {
                                        // obj is changed in place and re-serialized, so each match
                                        // overwrites the previous match's mobile and touser. The
                                        // outer send still uses the locals read before this loop.
                                        // The recursive call's result is discarded.
                                        obj.mobile = item["accountPhone"].ToString().Trim();
                                        obj.touser = item["openId"].ToString().Trim();
                                        string msgjson = JsonConvert.SerializeObject(obj);
                                        this.SendMpMessage(msgjson, false);
                                    }
                                }
                            }
                        }
                        catch (Exception exc2)
                        {
                            // A failed lookup is only logged, and the message to the original
                            // touser is still sent.
                            LogWriter.WriteErrLog(exc2);
                        }
                    }
                    #endregion

                    // The send always goes to CloudUrl, whatever the ini test flag selected for
                    // the lookup.
                    string sendUrl = (System.Configuration.ConfigurationManager.AppSettings["CloudUrl"] ?? "https://cloud.example") + "/api/SupplyChain/SendMpMessage";
                    Dictionary<string, string> mess = new Dictionary<string, string>
                    {
                        {"first", first},
                        {"keyword1", keyword1},
                        {"keyword2", keyword2},
                        {"keyword3", keyword3},
                        {"keyword4", keyword4},
                        {"remark", remark}
                    };
                    // This is the template payload: the input path becomes PagePath, Url is left
                    // empty, and the keyword values go in as Data.
                    Dictionary<string, object> sendMess = new Dictionary<string, object>
                    {
                        {"Touser", touser},
                        {"ShopId", shopId},
                        {"Template_id", "YOUR_TEMPLATE_ID"},
                        {"Url", ""},
                        {"PagePath", url},
                        {"Data", mess}
                    };
                    string postData = JsonConvert.SerializeObject(sendMess);
                    WebClient webClient = new WebClient();
                    webClient.Headers["Content-Type"] = "application/json";
                    webClient.Encoding = Encoding.UTF8;
                    string resultStr;
                    using (webClient)
                    {
                        resultStr = webClient.UploadString(sendUrl, "POST", postData);
                    }
                    dynamic resultObj = JsonConvert.DeserializeObject<dynamic>(resultStr);
                    // An errcode of "0" is read as success when filling the error column below.
                    string errocode = resultObj.errcode ?? string.Empty;
                    string errmsg = resultObj.errmsg ?? string.Empty;
                    #region 写入营销小程序消息生成表
                    // The message is recorded only if a user table (type "U") named
                    // t_msp_mess_flow exists.
                    if(AppContext.SParam.dbHelper.DbObjectExists("t_msp_mess_flow", "U"))
                    {
                        GCommonBll bll = new GCommonBll(AppContext.SParam.dbHelper);
                        t_msp_mess_flow model = new t_msp_mess_flow();
                        model.cust_no = cust_no;
                        model.mobile = mobile;
                        model.openid = touser;
                        // Operator, region and the empty mess, memo, keyword5 and remark columns
                        // are fixed values; the remark that was sent is not stored here.
                        model.oper_id = "1001";
                        model.mess = "";
                        model.region = "1";
                        model.memo = "";
                        // On success the error column stays empty; otherwise it holds the cloud's
                        // errmsg.
                        model.error = errocode == "0" ? "" : errmsg;
                        model.first = first;
                        model.keyword1 = keyword1;
                        model.keyword2 = keyword2;
                        model.keyword3 = keyword3;
                        model.keyword4 = keyword4;
                        model.keyword5 = "";
                        model.remark = "";
                        bll.SaveMspMess(model);
                    }
                    else
                    {
                        LogWriter.WriteLog("t_msp_mess_flow表不存在,未生成消息记录!");
                    }
                    #endregion
                    // ErrorCode "1" is returned even when the cloud reported a non-zero errcode;
                    // that outcome shows only in the table record and the log.
                    result.ErrorCode = "1";
                    result.ErrorMessage = "";
                    LogWriter.WriteLog("云链推送消息出参：" + resultStr);
                }
            }
            catch (Exception e)
            {
                result.ErrorCode = "0";
                result.ErrorMessage = e.Message;
                LogWriter.WriteErrLog(e);
            }
            // The caller always gets a JSON string, whether the call succeeded, failed the Init
            // check or threw.
            return JsonConvert.SerializeObject(result);
            

        }
    }
}
