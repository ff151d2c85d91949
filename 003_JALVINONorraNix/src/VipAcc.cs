/*
 * Computes member loyalty points for one receipt from rules cached in static Models.GAccParam
 * fields. InitAccParam must run first. It reads system settings, per-class rates and today's
 * active time-slot multipliers from the database, serializes each table to JSON for logging, and
 * passes the JSON to SetAccParam, which fills GAccParam; after that InitAccParam sets InitFlag.
 * ComputerAcc deserializes the sale lines, payments and member record, and applies whole-receipt
 * exclusions. It then picks a multiplier from the birthday, monthly, weekly, date-range and
 * member-day rules, and sums points by amount, by visit count or per item. The result goes back as
 * VipAccResult JSON, and several steps write defaults back into the shared settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace JALVINO.NorraNix
{
    /// <summary>
    /// Keeps no per-receipt state in fields. Every rule lives in static Models.GAccParam fields, so
    /// all instances share the settings loaded by whichever instance last ran InitAccParam.
    /// </summary>
    public class VipAcc
    {
        /// <summary>
        /// Log file name for messages written while loading rules. accLogFileName below takes the
        /// per-receipt calculation messages.
        /// </summary>
        private string initLogFileName = "StartDutyLog";
        private string accLogFileName = "AccDutyLog";

        /// <summary>
        /// 积分初始化
        /// </summary>
        public bool InitAccParam(string connStr)
        {
            // All three queries below go through this helper, and each uses fixed SQL text with no
            // caller input.
            DbHelper dbHelper = new DbHelper(connStr);
            // Setting ids to load from t_sys_system. SetAccParam reads each one back by id, so a
            // new setting needs an entry both here and there.
            List<string> systemKeyList = new List<string>();
            systemKeyList.Add("pos_vip_spec_price");
            systemKeyList.Add("pos_vipprice_point");
            systemKeyList.Add("payway_integral");
            systemKeyList.Add("pos_bytiem_limit");
            systemKeyList.Add("pos_bytiem_score");
            systemKeyList.Add("pos_vip_policy");
            systemKeyList.Add("pos_vip_cs_set");
            systemKeyList.Add("pos_consume_score");
            systemKeyList.Add("online_vip");
            systemKeyList.Add("pos_vip_acc_int");
            systemKeyList.Add("acc_round");
            systemKeyList.Add("pos_child_jf");
            systemKeyList.Add("pos_father_jf");
            systemKeyList.Add("pos_use_bank_card");
            systemKeyList.Add("pos_use_sav_noacc");
            systemKeyList.Add("pos_use_shp_noacc");
            systemKeyList.Add("pos_vip_auto_int");
            systemKeyList.Add("pos_vip_auto_int_dec");
            systemKeyList.Add("pos_consume_type");
            systemKeyList.Add("pos_record_vip");
            systemKeyList.Add("pos_vipitem_point");
            systemKeyList.Add("gl_itm_cls_nolen");
            systemKeyList.Add("pos_vip_max_mult");
            systemKeyList.Add("noacc_less_itemrate");
            systemKeyList.Add("pos_vip_birthmonth");
            systemKeyList.Add("pos_vip_birthmonth_v");
            systemKeyList.Add("pos_vip_birth_double");
            systemKeyList.Add("pos_vip_multiple");
            systemKeyList.Add("pos_vip_multi_month");
            systemKeyList.Add("pos_vip_weekn_double");
            systemKeyList.Add("pos_vip_multi_week");
            systemKeyList.Add("pos_vip_date_range");
            systemKeyList.Add("pos_vip_date_range_s");
            systemKeyList.Add("pos_vip_date_range_e");
            systemKeyList.Add("pos_vip_date_range_v");
            systemKeyList.Add("vipday_mode");
            systemKeyList.Add("vipday_value");
            systemKeyList.Add("vipday_acc");
            // Builds the quoted, comma-separated list for the IN clause, such as 'a','b', and then
            // drops the trailing comma.
            StringBuilder strSystemKey = new StringBuilder();
            foreach (string key in systemKeyList)
            {
                strSystemKey.AppendFormat("'{0}',", key);
            }
            // The key list is fixed and non-empty, so the last character is always the comma added
            // by the loop.
            if (strSystemKey[strSystemKey.Length - 1].ToString() == ",")
            {
                strSystemKey = strSystemKey.Remove(strSystemKey.Length - 1, 1);
            }
            StringBuilder sqlParam = new StringBuilder();
            // Ids are lowercased and values trimmed, so lookups by the lowercase ids listed above
            // match however the rows were stored.
            sqlParam.Append("select lower(sys_var_id) as sys_var_id,ltrim(rtrim(sys_var_value)) as sys_var_value  ");
            sqlParam.Append("from t_sys_system  ");
            sqlParam.AppendFormat(" where sys_var_id in ({0})  ", strSystemKey.ToString());
            // Each table is turned into JSON both for the log and because SetAccParam takes JSON
            // strings rather than DataTables.
            DataTable dtParam = dbHelper.QueryDataTable(sqlParam.ToString());
            string strParam = Newtonsoft.Json.JsonConvert.SerializeObject(dtParam);
            Logger.WriteTxtLog(string.Format("系统参数获取完成！获取的参数：{0}", strParam), initLogFileName);


            sqlParam = new StringBuilder();
            // Per-class earning rates. vip_amt is the amount of money per point for the class code
            // in vip_item_cls.
            sqlParam.Append("SELECT vip_amt ,vip_item_cls FROM   t_rm_vip_set");
            DataTable dtVipSet = dbHelper.QueryDataTable(sqlParam.ToString());
            // With no class rate rows the method returns false before SetAccParam, so InitFlag is
            // left unchanged. On a first call, ComputerAcc therefore keeps returning zero results.
            if (dtVipSet == null || dtVipSet.Rows.Count <= 0)
            {
                return false;
            }
            string strVipSet = Newtonsoft.Json.JsonConvert.SerializeObject(dtVipSet);
            Logger.WriteTxtLog(string.Format("t_rm_vip_set获取完成！获取的参数：{0}", strVipSet), initLogFileName);

            sqlParam = new StringBuilder();
            // Loads today's time-slot multipliers (num1) from approved JF sheets. The character of
            // m.week at today's DATEPART(dw) position must be 1; that position follows the
            // server's DATEFIRST setting. Today must lie between valid_date and end_date, and the
            // current time between the detail's begin_time and end_time. Rows come newest
            // work_date first, so List.Find later returns the most recent matching sheet. The list
            // reflects the moment this query ran, so slots that start or end later are only seen
            // after InitAccParam runs again.
            sqlParam.Append(@"SELECT  d.num1,m.branchlist,d.item_no,work_date FROM   t_pc_price_flow_master m, t_pc_price_flow_detail d WHERE  m.trans_no = 'JF'
                                     AND d.sheet_no = m.sheet_no
                                     AND m.valid_flag = '0'
                                     AND m.approve_flag = '1'
                                     AND Substring(m.week, Datepart (dw, Getdate()), 1) = '1'
                                     AND CONVERT(CHAR(10), Getdate(), 121) BETWEEN m.valid_date AND m.end_date
                                     AND RIGHT(CONVERT(CHAR(19), Getdate(), 121), 8) BETWEEN d.begin_time AND d.end_time
                                     --AND Charindex(LEFT(@ls_branchno, 2), m.branchlist) > 0
                              ORDER  BY work_date DESC");
            DataTable dtPriceFlow = dbHelper.QueryDataTable(sqlParam.ToString());
            string strPriceFlow = Newtonsoft.Json.JsonConvert.SerializeObject(dtPriceFlow);
            Logger.WriteTxtLog(string.Format("时段积分获取完成！获取的参数：{0}", strPriceFlow), initLogFileName);
            Logger.WriteTxtLog(string.Format("开始初始化积分规则属性，参数：strParam：{0};strVipSet:{1};strPriceFlow:{2}", strParam,strVipSet,strPriceFlow), initLogFileName);
            // Parses the three JSON strings into GAccParam. InitFlag is only set after this
            // returns.
            SetAccParam(strParam, strVipSet, strPriceFlow);
            Logger.WriteTxtLog(string.Format("初始化结束积分规则属性完成！"), initLogFileName);
            // ComputerAcc refuses to calculate while this flag is false.
            Models.GAccParam.InitFlag = true;
            return true;
        }


        public void StartAcc()
        {

        }

        #region 积分计算

        /// <summary>
        /// 积分计算结果
        /// </summary>
        /// <param name="strSaleflow">销售DCMS数据</param>
        /// <param name="strPayflow">付款DCMS数据</param>
        /// <param name="strVipInfo">会员DCMS数据</param>
        /// <returns></returns>
        public string ComputerAcc(string strSaleflow, string strPayflow, string strVipInfo)
        {
            // A zero result with AccFlag false is serialized up front, so every early return below
            // hands back the same no-points JSON. Callers can tell an excluded receipt from a
            // calculated one by AccFlag.
            Models.VipAccResult result = new Models.VipAccResult();
            result.ln_vip_acc_amount = 0;
            result.ln_vip_amount = 0;
            result.AccFlag = false;
            string resultJson = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            // Rules are read from static GAccParam, so calculating before InitAccParam would read
            // unset values.
            if (!Models.GAccParam.InitFlag)
            {
                Logger.WriteTxtLog(string.Format("积分规则未初始化，不计算积分！"), accLogFileName);
                return resultJson;
            }
            Logger.WriteTxtLog(string.Format("开始计算积分，传入的参数：strSaleflow:{0};strPayflow:{1};strVipInfo:{2}", strSaleflow, strPayflow, strVipInfo), accLogFileName);

            // Each argument is JSON matching the model types: two arrays and one object. Malformed
            // JSON makes DeserializeObject throw rather than return the zero result.
            List<Models.t_rm_saleflow> listSaleflow = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.t_rm_saleflow>>(strSaleflow);
            List<Models.t_rm_payflow> listPayflow = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.t_rm_payflow>>(strPayflow);
            Models.t_rm_vip_info vipInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.t_rm_vip_info>(strVipInfo);

            // A receipt with no sale lines, or a member with no card id, earns nothing.
            if (listSaleflow == null || listSaleflow.Count <= 0)
            {
                return resultJson;
            }
            if (vipInfo == null || string.IsNullOrEmpty(vipInfo.card_id))
            {
                return resultJson;
            }
            // The month and day of the first sale line, such as 0315, is the receipt date used for
            // birthday matching. ll_opendate below takes the full date from the same line for the
            // day, week and range rules.
            string sheetDate = listSaleflow[0].oper_date.ToString("MMdd");
            string ls_branchno = "";
            string ls_cardid = vipInfo.card_id;

            decimal ln_amount = 0;

            string ls_spec_flag = "";
            string ls_spec = "";
            decimal ln_sale_price = 0;
            decimal ln_qty = 0;
            decimal ln_cost_price = 0;

            // ls_jf becomes 1 only when the member record allows points. ls_double marks that a
            // multiplier rule has already matched, which stops the later rules unless ls_max_mult
            // is 1.
            string ls_jf = "0";
            string ls_accflag = "";
            decimal ln_vipacc_num = 0;

            string ls_item_clsno = "";
            int li_vippricepoint = 0;
            string ls_currday = "";
            string ls_birthday_flag = "0";
            string ls_birthmonth_flag = "0";
            string ls_birth = "";
            string ls_double = "";
            decimal ls_birth_v = 0;
            int ln_mult_month = 0;
            int ln_mult_week = 0;
            DateTime ls_date_s, ls_date_e;

            string ls_sell_way = "";
            decimal ln_total_amount = 0;
            decimal ln_pay_amount = 0;
            int ln_multi_birthday = 0;
            // ln_max_mult holds the highest multiplier found so far. ln_huiwan is the share of the
            // bill paid with point-earning methods, and it stays 1 unless the payment-ratio step
            // changes it.
            decimal ln_max_mult = 0;
            string ls_year = "";
            DateTime ll_opendate;
            decimal ln_huilv = 0;
            decimal ln_power_acc = 0;
            decimal ln_huiwan = 1;
            decimal ln_number = 0;
            decimal ln_percent = 0;
            decimal ln_profitrate = 0;
            string ls_item_sup_flag = "";
            decimal ln_sup_ly_rate = 0;
            decimal ldec_new_vipsource = 0;
            int li_cnt = 0;
            bool ls_all_gift = false;
            Models.t_pc_price_flow l_pc_price_flow;
            Models.t_rm_vip_set l_vip_set;

            #region 参数判断是否有特殊要求
            ls_jf = "0";
            ls_double = "0";
            result.ln_vip_amount = 0;
            result.ln_vip_acc_amount = 0;

            //公共条件检查start
            ll_opendate = listSaleflow[0].oper_date;
            #region 检查付款方式
            // Leaves ls_branchno at the branch_no of the last payment whose memo does not contain
            // the 一卡通 text. Later loops may overwrite it.
            foreach (Models.t_rm_payflow lstpayflow in listPayflow)
            {            
                if (!lstpayflow.memo.Contains("一卡通"))
                {
                    ls_branchno = lstpayflow.branch_no;
                }
            }
                       
            #endregion

            #region 整笔单为赠送不积分
            ls_all_gift = true;
            // The flag stays true only if every payment is GIF or has sell_way C, and then the
            // receipt earns nothing. An empty payment list also leaves it true.
            foreach (Models.t_rm_payflow lstpayflow in listPayflow)
            {
                if (lstpayflow.pay_way != "GIF" && lstpayflow.sell_way != 'C')
                {
                    ls_all_gift = false;
                }
            }
            if (ls_all_gift)
            {
                Logger.WriteTxtLog(string.Format("整笔单为赠送不积分！"), accLogFileName);
                return resultJson;
            }
            #endregion

            #region pos_use_bank_card=是否使用建行银商刷卡0为不使用  1为使用,为1时，如果有现金付款，消费积分，如果没有储值卡付款或礼金卡付款，消费积分

            // When pos_use_bank_card is 1, a single LGK or SAV payment cancels all points for the
            // receipt, whatever the other payments are.
            if (Models.GAccParam.pos_use_bank_card == "1")
            {
                foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                {
                    if ((lstpayflow.pay_way == "LGK") || (lstpayflow.pay_way == "SAV"))
                    {
                        Logger.WriteTxtLog(string.Format("示例客户特殊需求，付款方式为LGK或SAV的小票不积分！"), accLogFileName);
                        return resultJson;
                    }
                }
            }

            #endregion

            #region pos_use_sav_noacc = 使用储值卡付款的小票不积分 0 否 1 是

            // A single SAV payment excludes the whole receipt, not just the share it paid.
            if (Models.GAccParam.pos_use_sav_noacc == "1")
            {
                foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                {
                    if (lstpayflow.pay_way == "SAV")
                    {
                        Logger.WriteTxtLog(string.Format("有储值卡付款的小票不参与积分！"), accLogFileName);
                        return resultJson;
                    }
                }
            }

            #endregion

            #region pos_use_shp_noacc = 使用代金券付款的小票不积分 0 否 1 是

            // Same whole-receipt exclusion, applied to SHP payments.
            if (Models.GAccParam.pos_use_shp_noacc == "1")
            {
                foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                {
                    if (lstpayflow.pay_way == "SHP")
                    {
                        Logger.WriteTxtLog(string.Format("使用代金券付款的小票不参与积分！"), accLogFileName);
                        return resultJson;
                    }
                }
            }

            #endregion

            #region 积分入口
            // acc_flag 0 on the member record marks a member who collects points. Any other value,
            // including empty, leaves ls_jf at 0.
            if (vipInfo.acc_flag == "0")
            {
                ls_jf = "1";
            }
            else
            {
                ls_jf = "0";
            }
            // A member who does not collect points returns early with AccFlag false only while
            // recording is on. With recording off the method carries on and later returns zeros
            // with AccFlag true.
            if (Models.GAccParam.ls_pos_record_vip == "1")
            {
                if (ls_jf != "1")
                {
                    if(!string.IsNullOrEmpty(ls_cardid))
                    {
                       Logger.WriteTxtLog(string.Format("当前会员不记录积分！vipInfo.acc_flag:{0}", vipInfo.acc_flag), accLogFileName);
                       resultJson = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                       return resultJson;
                    }                
                }
            }
            #endregion

            #region 判断是不是生日月，满足如下的多个条件中的任何一个，本次消费都属于“生日月”
            ls_birthday_flag = "0";
            ls_birthmonth_flag = "0";
            // bth_flag selects the lunar or solar branch. Both branches compare the stored
            // birthday's MMdd with the receipt's MMdd in the same way.
            ls_year = vipInfo.bth_flag;
            ls_birth = vipInfo.birthday.ToString("MMdd");
            if (ls_year == "农历")
            {
                // The day flag needs the exact birthday. The month flag is set on any day of the
                // birthday month, and only when pos_vip_birthmonth is 1.
                if (sheetDate == ls_birth)
                {
                    ls_birthday_flag = "1";
                }
                if (sheetDate.Substring(0,2) == ls_birth.Substring(0, 2) && Models.GAccParam.pos_vip_birthmonth == "1")
                {
                    ls_birthmonth_flag = "1";
                }
                Logger.WriteTxtLog(string.Format("判断是不是农历生日的那一个月,ls_birthmonth_flag:{0},vipInfo.bth_flag:{1},vipInfo.birthday:{2}", ls_birthmonth_flag, vipInfo.bth_flag, vipInfo.birthday.ToString("yyyy-MM-dd HH:mm:ss")), accLogFileName);
            }
            else //公历
            {
                ls_currday = sheetDate;
                if (ls_currday == ls_birth)
                {
                    ls_birthday_flag = "1";
                }
                if (ls_currday.Substring(0, 2) == ls_birth.Substring(0, 2) && Models.GAccParam.pos_vip_birthmonth == "1")
                {
                    ls_birthmonth_flag = "1";
                }
                Logger.WriteTxtLog(string.Format("判断是不是公历生日的那一个月,ls_birthmonth_flag:{0},vipInfo.bth_flag:{1},vipInfo.birthday:{2}", ls_birthmonth_flag, vipInfo.bth_flag, vipInfo.birthday.ToString("yyyy-MM-dd HH:mm:ss")), accLogFileName);
            }

            if (ls_birthday_flag == "1")
            {
                #region 会员生日多倍积分
                // The setting is a flag character, one separator, then the multiplier. For
                // example, 1/3 gives 3 from the text after position 2, and 1/0 falls back to 2.
                // Non-numeric text after the separator makes Convert.ToInt32 throw.
                if (!string.IsNullOrEmpty(Models.GAccParam.ls_multi_birthday) && Models.GAccParam.ls_multi_birthday.Substring(0, 1) == "1") //生日双倍积分
                {
                    ln_multi_birthday = Convert.ToInt32(Models.GAccParam.ls_multi_birthday.Substring(2, Models.GAccParam.ls_multi_birthday.Length - 2));
                    if (ln_multi_birthday <= 0)
                    {
                        ln_multi_birthday = 2;
                    }
                    ln_max_mult = ln_multi_birthday;
                    ls_double = "1";
                }
                Logger.WriteTxtLog(string.Format("会员生日多倍积分,GAccParam.ls_multi_birthday:{0},ln_multi_birthday:{1},ln_max_mult:{2},ls_double:{3}", Models.GAccParam.ls_multi_birthday,ln_multi_birthday,ln_max_mult,ls_double), accLogFileName);
                #endregion
            }

            #region 如果没有生日N倍积分，则考虑生日月份N倍积分
            // Each following rule runs only if no earlier rule matched, unless ls_max_mult is 1.
            // In that case every rule is checked and ln_max_mult keeps the highest; for example,
            // birthday 3 and weekday 2 give 3.
            if (ls_double != "1" || Models.GAccParam.ls_max_mult == "1")
            {
                if (ls_birthmonth_flag == "1") //生日当月双倍积分
                {
                    // An empty month multiplier is stored back into the shared settings as 2, so
                    // the default persists for later receipts.
                    if (string.IsNullOrEmpty(Models.GAccParam.pos_vip_birthmonth_v))
                    {
                        Models.GAccParam.pos_vip_birthmonth_v = "2";
                    }
                    // Negative values fall back to 2, but zero is kept. Because ln_max_mult only
                    // rises, a zero adds nothing, yet it still sets ls_double and blocks the later
                    // rules.
                    ls_birth_v = Convert.ToDecimal(Models.GAccParam.pos_vip_birthmonth_v);
                    if (ls_birth_v < 0)
                    {
                        ls_birth_v = 2;
                    }
                    if (ln_max_mult < ls_birth_v)
                    {
                        ln_max_mult = ls_birth_v;
                    }
                    ls_double = "1";
                }
                Logger.WriteTxtLog(string.Format("如果没有生日N倍积分，则考虑生日当月N倍积分,GAccParam.ls_max_mult:{0},GAccParam.pos_vip_birthmonth_v:{1},ls_birthmonth_flag:{2},ln_max_mult:{3},ls_double:{4}", Models.GAccParam.ls_max_mult, Models.GAccParam.pos_vip_birthmonth_v, ls_birthmonth_flag, ln_max_mult, ls_double), accLogFileName);

            }
            #endregion

            #region 每个月的哪一天，有n倍积分。
            if (ls_double != "1" || Models.GAccParam.ls_max_mult == "1")
            {
                // Defaults are written into the shared settings: 0/1 turns the monthly rule off,
                // and the month multiplier becomes 2.
                if (string.IsNullOrEmpty(Models.GAccParam.pos_vip_multiple))
                {
                    Models.GAccParam.pos_vip_multiple = "0/1";
                }
                if (string.IsNullOrEmpty(Models.GAccParam.pos_vip_multi_month))
                {
                    Models.GAccParam.pos_vip_multi_month = "2";
                }
                ln_mult_month = Convert.ToInt32(Models.GAccParam.pos_vip_multi_month);
                // The setting is a flag, a separator, then the day of month, compared with the
                // receipt date formatted as dd. For example, 1/15 applies pos_vip_multi_month on
                // the 15th, while 1/5 never matches because dd yields 05.
                if (Models.GAccParam.pos_vip_multiple.Substring(0, 1) == "1")  //每月N倍积分
                {
                    if (Models.GAccParam.pos_vip_multiple.Length > 2)
                    {
                        if (ll_opendate.ToString("dd") == Models.GAccParam.pos_vip_multiple.Substring(2, Models.GAccParam.pos_vip_multiple.Length - 2))
                        {
                            if (ln_max_mult < ln_mult_month)
                            {
                                ln_max_mult = ln_mult_month;
                            }
                            ls_double = "1";
                        }
                    }
                }
                Logger.WriteTxtLog(string.Format("每月第几日N倍积分,GAccParam.ls_max_mult:{0},GAccParam.pos_vip_birthmonth_v:{1},ls_birthmonth_flag:{2},ln_max_mult:{3},ls_double:{4},GAccParam.pos_vip_multiple:{5}", Models.GAccParam.ls_max_mult, Models.GAccParam.pos_vip_birthmonth_v, ls_birthmonth_flag, ln_max_mult, ls_double, Models.GAccParam.pos_vip_multiple), accLogFileName);
            }
            #endregion

            #region 每星期的星期几有N倍积分
            if (ls_double != "1" || Models.GAccParam.ls_max_mult == "1")
            {
                // The default 0/ turns the weekday rule off and gives CheckWeek a character for
                // its Substring(0, 1) call.
                if (string.IsNullOrEmpty(Models.GAccParam.pos_vip_weekn_double))
                {
                    Models.GAccParam.pos_vip_weekn_double = "0/";
                }
                if (string.IsNullOrEmpty(Models.GAccParam.pos_vip_multi_week))
                {
                    Models.GAccParam.pos_vip_multi_week = "2";
                }
                ln_mult_week = Convert.ToInt32(Models.GAccParam.pos_vip_multi_week);
                if (ln_mult_week < 0)
                {
                    ln_mult_week = 2;
                }
                // CheckWeek compares the receipt's weekday name with the text after the separator
                // in pos_vip_weekn_double.
                if (CheckWeek(ll_opendate) == true)
                {
                    if (ln_max_mult < ln_mult_week)
                    {
                        ln_max_mult = ln_mult_week;
                    }
                    ls_double = "1";
                }
                Logger.WriteTxtLog(string.Format("每星期几双倍积分,GAccParam.ls_max_mult:{0},GAccParam.pos_vip_multi_week:{1},ls_birthmonth_flag:{2},ln_max_mult:{3},ls_double:{4},GAccParam.pos_vip_weekn_double:{5}", Models.GAccParam.ls_max_mult, Models.GAccParam.pos_vip_multi_week, ls_birthmonth_flag, ln_max_mult, ls_double, Models.GAccParam.pos_vip_weekn_double), accLogFileName);
            }
            #endregion

            #region 某个时间段内有N倍积分
            if (ls_double != "1" || Models.GAccParam.ls_max_mult == "1")
            {
                // Start and end settings are parsed with Convert.ToDateTime and compared by date
                // only, both ends inclusive. A range ending on the 10th therefore still matches a
                // receipt at 23:00 on that day.
                if (Models.GAccParam.pos_vip_date_range == "1")
                {
                    ls_date_s = Convert.ToDateTime(Models.GAccParam.ls_daterange_s);
                    ls_date_e = Convert.ToDateTime(Models.GAccParam.ls_daterange_e);
                    if (ll_opendate.Date >= ls_date_s.Date && ll_opendate.Date <= ls_date_e.Date)
                    {
                        // A range multiplier of zero or less is stored back into the shared
                        // settings as 2.
                        if (Models.GAccParam.ld_daterange <= 0)
                        {
                            Models.GAccParam.ld_daterange = 2;
                        }
                        if (ln_max_mult < Models.GAccParam.ld_daterange)
                        {
                            ln_max_mult = Models.GAccParam.ld_daterange;
                        }
                        ls_double = "1";
                    }
                }
                Logger.WriteTxtLog(string.Format("期间积分,GAccParam.ls_max_mult:{0},GAccParam.pos_vip_date_range:{1},GAccParam.ls_daterange_s:{2},ln_max_mult:{3},ls_double:{4},GAccParam.ls_daterange_e:{5}", Models.GAccParam.ls_max_mult, Models.GAccParam.pos_vip_date_range, Models.GAccParam.ls_daterange_s, ln_max_mult, ls_double, Models.GAccParam.ls_daterange_e), accLogFileName);
            }
            #endregion
            #endregion

            // If no rule matched, ln_max_mult is still 0 and becomes the base multiplier 1.
            if (ln_max_mult <= 0)
            {
                ln_max_mult = 1;
            }

            //处理会员日积分
            if (Models.GAccParam.vipday_acc <= 1)
            {
                // A member-day multiplier of 1 or less is stored back as 1, so the comparison
                // below can only raise ln_max_mult.
                Models.GAccParam.vipday_acc = 1;
            }
            // TodayIsVipDay reads the current clock, not the receipt's oper_date, unlike the rules
            // above.
            bool isvipday = TodayIsVipDay();
            decimal ln_vipday_acc = Models.GAccParam.vipday_acc;
            // On a day that is not a member day, this receipt's member-day multiplier is 1, which
            // leaves ln_max_mult unchanged; the shared setting is kept for later receipts.
            if (isvipday == false)
            {
                ln_vipday_acc = 1;
            }
            // The member-day multiplier applies regardless of ls_double and ls_max_mult, and the
            // larger of the two values is always kept.
            if (ln_max_mult < ln_vipday_acc)
            {
                ln_max_mult = ln_vipday_acc;
            }
            Logger.WriteTxtLog(string.Format("会员日积分处理完成,GAccParam.vipday_acc:{0},isvipday:{1},ln_max_mult:{2},ls_double:{3}", Models.GAccParam.vipday_acc, isvipday, ln_max_mult, ls_double), accLogFileName);
        
            if (ln_max_mult <= 1)
            {
                ln_max_mult = 1;
            }
            // The power factor is fixed at 1 here and applied after rounding near the end.
            ln_power_acc = 1;
            #endregion

            // Points are calculated only when recording is on, the member collects points and has
            // a card. Otherwise the zero result is returned with AccFlag true.
            if (Models.GAccParam.ls_pos_record_vip == "1" && ls_jf == "1" && !string.IsNullOrEmpty(ls_cardid))
            {                
                #region 按金额计算-----付款方式判断切换币种
                // Payment-ratio step. It runs for the amount and per-item modes when
                // payway_integral is 1, and scales each line's points by the share of the bill
                // paid with is_integral payments.
                if (Models.GAccParam.ls_consume_type != "2" && Models.GAccParam.payway_integral == "1" && listPayflow != null && listPayflow.Count > 0)
                {
                    foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                    {                     
                        if (lstpayflow.pay_way != ("CHG"))
                        {
                            // Bill total and branch come from the first payment that is not CHG.
                            // sale_amount on later rows is not read.
                            ln_total_amount = lstpayflow.sale_amount;
                            ls_branchno = lstpayflow.branch_no;
                            break;
                        }
                       
                    }
                    foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                    {
                        if (lstpayflow.pay_way != ("CHG") && lstpayflow.pay_way != "GIF" && lstpayflow.is_integral == "1")
                        {
                            // D payments, and B payments with memo 外送零钱, count as negative. GIF,
                            // CHG and non-integral payments are left out. For example, cash 60
                            // plus a card 40 with is_integral 0 gives 60.
                            ln_pay_amount += (lstpayflow.sell_way == 'D' || ((lstpayflow.sell_way == 'B') && lstpayflow.memo == "外送零钱")) ? -lstpayflow.pay_amount : lstpayflow.pay_amount;
                        }
                    }
                    // Counts the non-CHG payments, so that a receipt paid with a single method
                    // keeps the full rate.
                    li_cnt = 0;
                    foreach (Models.t_rm_payflow lstpayflow_z in listPayflow)
                    {
                        if (lstpayflow_z.pay_way != ("CHG"))
                        {
                            ++li_cnt;
                        }
                    }
                    // There are three ratio cases. A zero total gives 1 and avoids dividing by
                    // zero. One non-CHG payment with a positive integral amount also gives 1.
                    // Otherwise the ratio is the division; for example, 60 / 100 gives 0.6.
                    if(ln_total_amount==0)
                    {
                        ln_huiwan = 1;
                    }
                    else if(li_cnt==1 && ln_pay_amount>0)
                    {
                        ln_huiwan = 1;
                    }
                    else
                    {
                        ln_huiwan = ln_pay_amount/ln_total_amount;
                    }
                    Logger.WriteTxtLog(string.Format("按付款方式积分完成"), accLogFileName);
                }
                #endregion

                // Visit-count mode applies only when no payment has sell_way B. With consume type
                // 2 and a B payment, the receipt falls through to the per-item branch in the final
                // else.
                if (Models.GAccParam.ls_consume_type == "2" && !listPayflow.Exists(p => p.sell_way == 'B'))
                {
                    #region 按消费次数计算
                    foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                    {
                        if (lstpayflow.pay_way != ("CHG"))
                        {
                            ln_total_amount = lstpayflow.sale_amount;
                            ls_branchno = lstpayflow.branch_no;
                            break;
                        }
                    }
                    // Only the first GIF payment with sell_way C is subtracted from the total
                    // before the threshold check.
                    decimal chargesum = 0;
                    foreach (Models.t_rm_payflow lstpayflow in listPayflow)
                    {
                        if (lstpayflow.pay_way == ("GIF"))
                        {
                            if (lstpayflow.sell_way.ToString() == "C")
                            {
                                chargesum = lstpayflow.pay_amount;
                                break;
                            }
                        }
                    }
                    ln_total_amount = ln_total_amount - chargesum;
                    // One visit earns pos_bytiem_score times the multiplier once the net total is
                    // strictly above pos_bytiem_limit. For example, limit 50, score 10, multiplier
                    // 2 and total 90 give 20 points, while a total of exactly 50 gives none.
                    if (ln_total_amount > Models.GAccParam.ln_bytiem_limit)
                    {
                        ln_number = 1;
                        // Branch lookups use the first four characters of the branch number.
                        // branch_no must therefore have at least four characters, or Substring
                        // throws.
                        l_pc_price_flow = Models.GAccParam.listPriceFlow.Find(l => (l.item_no == "JF000" || l.item_no == "ALL") && l.branchlist.Contains(ls_branchno.Substring(0, 4)));
                        if (l_pc_price_flow != null)
                        {
                            ln_number = l_pc_price_flow.num1;
                        }
                        else
                        {
                            ln_number = 0;
                        }
                        if (ln_number <= 0)
                        {
                            ln_number = 1;
                        }
                        if (ls_sell_way == "B")
                        {
                            result.ln_vip_amount = -ln_total_amount;
                            result.ln_vip_acc_amount = -Models.GAccParam.ln_bytiem_score * ln_max_mult;
                        }
                        else
                        {
                            result.ln_vip_amount = ln_total_amount;
                            result.ln_vip_acc_amount = Models.GAccParam.ln_bytiem_score * ln_max_mult;
                        }
                    }
                    Logger.WriteTxtLog(string.Format("按照消费次数积分完成。ln_total_amount:{0},GAccParam.ln_bytiem_limit:{1}", ln_total_amount, Models.GAccParam.ln_bytiem_limit), accLogFileName);        
                    #endregion
                }
                else if (Models.GAccParam.ls_consume_type == "1")
                {
                    #region 按金额计算---积分算法
                    // Amount mode. Each kept line's amount is divided by its class rate (money per
                    // point), then multiplied by the chosen multiplier and the payment ratio.
                    // Skipped lines add to neither the points nor the eligible amount.
                    foreach (Models.t_rm_saleflow saleflow in listSaleflow)
                    {
                        ls_branchno = saleflow.branch_no;
                        ls_sell_way = saleflow.sell_way.ToString();
                        ls_spec_flag = saleflow.spec_flag;
                        ln_qty = saleflow.sale_qnty;
                        ln_cost_price = saleflow.source_price;
                        ln_sale_price = saleflow.sale_price;
                        #region 不积分商品标记
                        // With pos_vipitem_point set to 1, lines whose vip_acc_flag is 0 or empty
                        // are skipped, and so are lines with sell_way C.
                        if (Models.GAccParam.ls_acc_flag == "1")
                        {
                            ls_accflag = saleflow.vip_acc_flag;
                            if (string.IsNullOrEmpty(ls_accflag) || ls_accflag == "0" || ls_sell_way == ("C"))  //退货不检测不积分
                            {
                                continue;
                            }
                        }
                        #endregion
                        #region 毛利率小于 X 时不积分

                        // Profit-rate exclusion: a line whose margin, in percent, is below the
                        // configured threshold earns nothing.
                        if (Models.GAccParam.ls_lessrate_flag.StartsWith("1"))
                        {
                            ls_item_sup_flag = saleflow.item_sup_flag;
                            ln_sup_ly_rate = saleflow.sup_ly_rate;
                            if (saleflow.item_sale_price == 0)
                            {
                                ln_profitrate = 0;
                            }
                            else
                            {
                                // The margin comes from the item prices, rounded to four places
                                // and then turned into a percent. Sale 10 and cost 7.5 give 0.25,
                                // then 25.00. A zero sale price gives margin 0 instead of
                                // dividing.
                                ln_profitrate = Math.Round((saleflow.item_sale_price - saleflow.item_price) / saleflow.item_sale_price, 4) * 100;
                            }
                            // Lines with item_sup_flag C use the supplier rate instead, so 0.18
                            // becomes 18.
                            if (ls_item_sup_flag == "C")
                            {
                                ln_profitrate = ln_sup_ly_rate * 100;
                            }
                            if (string.IsNullOrEmpty(Models.GAccParam.ls_lessrate_flag))
                            {
                                Models.GAccParam.ls_lessrate_flag = "0";
                                ln_percent = 0;
                            }
                            else
                            {
                                // The threshold is the text after the first two characters, so
                                // 1/20 means no points below a 20 % margin.
                                ln_percent = Convert.ToDecimal(Models.GAccParam.ls_lessrate_flag.Substring(2, Models.GAccParam.ls_lessrate_flag.Length - 2));
                            }
                            if (ln_profitrate < ln_percent)
                            {
                                Logger.WriteTxtLog(string.Format("当商品档案毛利率<X %时不积分。ln_profitrate:{0},ln_percent:{1},item_no:{2}", ln_profitrate, ln_percent, saleflow.item_no), accLogFileName);
                                continue;
                            }
                        }
                        #endregion
                        //如果分类设置了积分规则，按分类规则计算积分
                        ls_item_clsno = saleflow.item_clsno.Trim();
                        // The rate starts as the store-wide pos_consume_score and is replaced by
                        // the first class rate found.
                        ln_huilv = Models.GAccParam.ln_scale;
                        // Walks up the class hierarchy by dropping li_clslen characters at a time.
                        // With length 2, class 010203 tries 010203, then 0102, then 01. The walk
                        // stops when fewer than li_clslen characters remain, or when a rate is
                        // found and the code is cleared to end the loop.
                        while (ls_item_clsno.Length >= Models.GAccParam.li_clslen)
                        {
                            l_vip_set = Models.GAccParam.listVipSet.Find(l => l.vip_item_cls == ls_item_clsno);
                            if (l_vip_set != null)
                            {
                                ln_huilv = l_vip_set.vip_amt;
                                ls_item_clsno = "";
                            }
                            else
                            {
                                ls_item_clsno = ls_item_clsno.Substring(0, ls_item_clsno.Length - Models.GAccParam.li_clslen);
                            }
                        }
                        // Line amount is rounded to cents; for example, 3 × 4.999 = 14.997 becomes
                        // 15.00.
                        ln_amount = Math.Round(ln_qty * ln_sale_price, 2);
                        if (string.IsNullOrEmpty(Models.GAccParam.ls_cs))
                        {
                            Models.GAccParam.ls_cs = "0";
                        }
                        // Promotion flags that count as special price, plus any flag starting with
                        // ^. pv is not in this list and is handled separately below.
                        if (ls_spec_flag == "ps" || ls_spec_flag == "pn" || ls_spec_flag == "pu" || ls_spec_flag == "pe" ||
                            ls_spec_flag == "pc" || ls_spec_flag == "pcb" || ls_spec_flag == "pd" || ls_spec_flag == "pdb" ||
                            ls_spec_flag == "dm" || ls_spec_flag == "py" || ls_spec_flag == "pg" || ls_spec_flag == "pm" ||
                            ls_spec_flag == "lf" || ls_spec_flag == "ph" || ls_spec_flag == "ep" ||
                            ls_spec_flag == "hc" || ls_spec_flag == "cs" || ls_spec_flag == "gp" || ls_spec_flag.StartsWith("^"))
                        {
                            ls_spec = "1";
                        }
                        else
                        {
                            ls_spec = "0";
                        }
                        // pos_vip_policy 0 excludes every special-price line, and pos_vip_cs_set 0
                        // also excludes cs lines.
                        if ((Models.GAccParam.ls_tj == "0" && ls_spec == "1") ||
                           (Models.GAccParam.ls_cs == "0" && ls_spec_flag == "cs"))
                        {
                            Logger.WriteTxtLog(string.Format("特价商品不计积分。GAccParam.ls_tj :{0},ls_spec_flag:{1},item_no:{2}", Models.GAccParam.ls_tj, ls_spec_flag, saleflow.item_no), accLogFileName);
                            continue;
                        }

                        //特卖价不计VIP积分
                        if (ls_spec != "1")
                        {
                            if (ls_spec_flag == ("pv") || ls_spec_flag == ("cs"))
                            {
                                if (string.IsNullOrEmpty(Models.GAccParam.ls_vip_price))
                                {
                                    Models.GAccParam.ls_vip_price = "0";
                                }
                                // With pos_vipprice_point 0, member-price lines sold below
                                // source_price are skipped.
                                if (Models.GAccParam.ls_vip_price == "0" && ln_cost_price > ln_sale_price)
                                {
                                    continue;
                                }
                                // A pv line tied to a spec_sheet_no is marked, so that it is
                                // skipped when pos_vipprice_point is 1 and pos_vip_spec_price is
                                // 0.
                                li_vippricepoint = 0;
                                if (!string.IsNullOrEmpty(saleflow.spec_flag) && saleflow.spec_flag.ToLower() == "pv" && !string.IsNullOrEmpty(saleflow.spec_sheet_no))
                                {
                                    li_vippricepoint = 1;//特价不积分
                                }
                                if (string.IsNullOrEmpty(Models.GAccParam.ls_vip_spce_price))
                                {
                                    Models.GAccParam.ls_vip_spce_price = "0";
                                }
                                if (Models.GAccParam.ls_vip_price == "1" && Models.GAccParam.ls_vip_spce_price == "0" && li_vippricepoint > 0)
                                {
                                    continue;
                                }
                            }
                        }
                        ls_item_clsno = saleflow.item_clsno;
                        // Time-slot multiplier lookup. It takes the first loaded row whose trimmed
                        // item_no is a prefix of the line's class code, or is ALL, and whose
                        // branchlist contains the branch prefix. Rows are newest first, so the
                        // latest sheet wins. With no match the slot multiplier stays 1.
                        l_pc_price_flow = Models.GAccParam.listPriceFlow.Find(l => (ls_item_clsno.StartsWith(l.item_no.Trim()) || l.item_no.Trim() == "ALL") && l.branchlist.Contains(ls_branchno.Substring(0, 4)));
                        ln_number = 1;
                        if (l_pc_price_flow != null)
                        {
                            ln_number = l_pc_price_flow.num1;
                        }
                        // A rate of zero or less skips the line instead of dividing by it.
                        if (ln_huilv > 0)
                        {
                            // B lines reduce both totals; all other lines add to them.
                            if (ls_sell_way == "B")  //退货要计算积分	
                            {
                                // With ls_max_mult 1, the larger of the time-slot and rule
                                // multipliers applies. Amount 50, rate 10, slot 3, rule 2 and
                                // ratio 1 give 50 / 10 × 3 = 15 points.
                                if (Models.GAccParam.ls_max_mult == "1")
                                {
                                    if (ln_number > ln_max_mult)
                                    {
                                        if (ln_huiwan == 1)
                                        {
                                            // Both ratio branches produce the same factor, because
                                            // ln_huiwan is either 1 or ln_pay_amount /
                                            // ln_total_amount.
                                            result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_number * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_number * (ln_pay_amount / ln_total_amount);
                                        }

                                        result.ln_vip_amount -= ln_amount;
                                    }
                                    else
                                    {
                                        if (ln_huiwan == 1)
                                        {
                                            result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_max_mult * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_max_mult * (ln_pay_amount / ln_total_amount);
                                        }

                                        result.ln_vip_amount -= ln_amount;
                                    }

                                }
                                else
                                {
                                    // Otherwise any slot multiplier other than exactly 1 replaces
                                    // the rule multiplier outright, even when it is smaller. Only
                                    // a slot value of 1 lets ln_max_mult apply.
                                    if (ln_number == 1)
                                    {
                                        ln_number = ln_max_mult;
                                    }
                                    if (ln_huiwan == 1)
                                    {
                                        result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_number * ln_huiwan;
                                    }
                                    else
                                    {
                                        result.ln_vip_acc_amount -= ln_amount / ln_huilv * ln_number * (ln_pay_amount / ln_total_amount);
                                    }

                                    result.ln_vip_amount -= ln_amount;
                                }

                            }
                            else
                            {
                                if (Models.GAccParam.ls_max_mult == "1")
                                {
                                    if (ln_number > ln_max_mult)
                                    {
                                        if (ln_huiwan == 1)
                                        {
                                            result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_number * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_number * (ln_pay_amount / ln_total_amount);
                                        }

                                        result.ln_vip_amount += ln_amount;
                                    }
                                    else
                                    {
                                        if (ln_huiwan == 1)
                                        {
                                            result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_max_mult * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_max_mult * (ln_pay_amount / ln_total_amount);
                                        }

                                        result.ln_vip_amount += ln_amount;
                                    }
                                }
                                else
                                {
                                    // Same selection as for B lines. Amount 50, rate 10, slot 1
                                    // and rule multiplier 2 give 10 points.
                                    if (ln_number == 1)
                                    {
                                        ln_number = ln_max_mult;
                                    }
                                    if (ln_huiwan == 1)
                                    {
                                        result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_number * ln_huiwan;
                                    }
                                    else
                                    {
                                        result.ln_vip_acc_amount += ln_amount / ln_huilv * ln_number * (ln_pay_amount / ln_total_amount);
                                    }

                                    result.ln_vip_amount += ln_amount;
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 按件计算---积分算法
                    // Per-item mode. Points are quantity × vip_acc_num × multiplier × payment
                    // ratio, and the eligible amount still uses the rounded line amount.
                    foreach (Models.t_rm_saleflow saleflow in listSaleflow)
                    {
                        ls_branchno = saleflow.branch_no;
                        ln_qty = saleflow.sale_qnty;
                        ln_cost_price = saleflow.source_price;
                        ln_sale_price = saleflow.sale_price;
                        ls_sell_way = saleflow.sell_way.ToString();
                        ls_spec_flag = saleflow.spec_flag;
                        // Per-unit point value, multiplied by the quantity below.
                        ln_vipacc_num = saleflow.vip_acc_num;
                        ls_accflag = saleflow.vip_acc_flag;
                        #region 不积分商品标记
                        if (Models.GAccParam.ls_acc_flag == "1")
                        {
                            // With pos_vipitem_point set to 1, lines flagged 0 or empty, or with
                            // vip_acc_num of zero or less, are skipped. Unlike amount mode, C
                            // lines are dropped by the sell_way check below rather than here.
                            if (ls_accflag == ("0") || string.IsNullOrEmpty(ls_accflag) || ln_vipacc_num == 0 || ln_vipacc_num < 0)
                            {
                                continue;
                            }
                        }
                        #endregion
                        #region 毛利率小于 X 时不积分

                        if (Models.GAccParam.ls_lessrate_flag.StartsWith("1"))
                        {
                            ls_item_sup_flag = saleflow.item_sup_flag;
                            ln_sup_ly_rate = saleflow.sup_ly_rate;
                            if (saleflow.item_sale_price == 0)
                            {
                                ln_profitrate = 0;
                            }
                            else
                            {
                                ln_profitrate = Math.Round((saleflow.item_sale_price - saleflow.item_price) / saleflow.item_sale_price, 4) * 100;
                            }
                            if (ls_item_sup_flag == "C")
                            {
                                ln_profitrate = ln_sup_ly_rate * 100;
                            }
                            if (string.IsNullOrEmpty(Models.GAccParam.ls_lessrate_flag))
                            {
                                Models.GAccParam.ls_lessrate_flag = "0";
                                ln_percent = 0;
                            }
                            else
                            {
                                ln_percent = Convert.ToDecimal(Models.GAccParam.ls_lessrate_flag.Substring(2, Models.GAccParam.ls_lessrate_flag.Length - 2));
                            }
                            if (ln_profitrate < ln_percent)
                            {
                                Logger.WriteTxtLog(string.Format("当商品档案毛利率<X %时不积分。ln_profitrate:{0},ln_percent:{1},item_no:{2}", ln_profitrate, ln_percent, saleflow.item_no), accLogFileName);
                                continue;
                            }
                        }
                        #endregion
                        // Lines with sell_way C neither add to nor reduce either total in this
                        // mode.
                        if (ls_sell_way != ("C"))
                        {
                            //如果分类设置了积分规则，按分类规则计算积分
                            ls_item_clsno = saleflow.item_clsno;
                            while (ls_item_clsno.Length >= Models.GAccParam.li_clslen)
                            {
                                l_vip_set = Models.GAccParam.listVipSet.Find(l => l.vip_item_cls == ls_item_clsno);
                                if (l_vip_set != null)
                                {
                                    Models.GAccParam.ln_scale = l_vip_set.vip_amt;
                                    ls_item_clsno = "";
                                }
                                else
                                {
                                    ls_item_clsno = ls_item_clsno.Substring(0, ls_item_clsno.Length - Models.GAccParam.li_clslen);
                                }
                            }
                            ln_amount = Math.Round(ln_qty * ln_sale_price, 2);
                            if (ls_spec_flag == "ps" || ls_spec_flag == "pn" || ls_spec_flag == "pu" || ls_spec_flag == "pe" ||
                                ls_spec_flag == "pc" || ls_spec_flag == "pcb" || ls_spec_flag == "pd" || ls_spec_flag == "pdb" ||
                                ls_spec_flag == "dm" || ls_spec_flag == "py" || ls_spec_flag == "pg" || ls_spec_flag == "pm" ||
                                ls_spec_flag == "lf" || ls_spec_flag == "ph" || ls_spec_flag == "ep" ||
                                ls_spec_flag == "hc" || ls_spec_flag == "cs" || ls_spec_flag == "gp" || ls_spec_flag.StartsWith("^"))
                            {
                                ls_spec = "1";
                            }
                            else
                            {
                                ls_spec = "0";
                            }
                            // Unlike amount mode, cs lines are excluded only through
                            // pos_vip_policy, because pos_vip_cs_set is not checked here.
                            if (Models.GAccParam.ls_tj == "0" && ls_spec == "1")
                            {
                                Logger.WriteTxtLog(string.Format("特价商品不计积分。GAccParam.ls_tj :{0},ls_spec_flag:{1},item_no:{2}", Models.GAccParam.ls_tj, ls_spec_flag, saleflow.item_no), accLogFileName);
                                continue;
                            }

                            //特卖价不计VIP积分
                            if (ls_spec != "1")
                            {
                                if (ls_spec_flag == ("pv"))
                                {
                                    if (string.IsNullOrEmpty(Models.GAccParam.ls_vip_price))
                                    {
                                        Models.GAccParam.ls_vip_price = "0";
                                    }
                                    if (Models.GAccParam.ls_vip_price == "0" && ln_cost_price > ln_sale_price)
                                    {
                                        continue;
                                    }
                                    li_vippricepoint = 0;
                                    if (!string.IsNullOrEmpty(saleflow.spec_flag) && saleflow.spec_flag.ToLower() == "pv" && !string.IsNullOrEmpty(saleflow.spec_sheet_no))
                                    {
                                        li_vippricepoint = 1;//特价不积分
                                    }
                                    if (string.IsNullOrEmpty(Models.GAccParam.ls_vip_spce_price))
                                    {
                                        Models.GAccParam.ls_vip_spce_price = "0";
                                    }
                                    if (Models.GAccParam.ls_vip_price == "1" && Models.GAccParam.ls_vip_spce_price == "0" && li_vippricepoint > 0)
                                    {
                                        continue;
                                    }
                                }
                            }
                            ls_item_clsno = saleflow.item_clsno;
                            // Same time-slot lookup as in amount mode, except that item_no is not
                            // trimmed before comparing.
                            l_pc_price_flow = Models.GAccParam.listPriceFlow.Find(l => (ls_item_clsno.StartsWith(l.item_no) || l.item_no == "ALL") && l.branchlist.Contains(ls_branchno.Substring(0, 4)));
                            ln_number = 1;
                            if (l_pc_price_flow != null)
                            {
                                ln_number = l_pc_price_flow.num1;
                            }
                            // Lines with vip_acc_num of zero or less earn nothing, and a slot
                            // multiplier of zero or less is treated as 1.
                            if (ln_vipacc_num > 0)
                            {
                                if (ln_number <= 0)
                                {
                                    ln_number = 1;
                                }
                                if (ls_sell_way == "B")
                                {
                                    if (Models.GAccParam.ls_max_mult == "1")
                                    {
                                        if (ln_number > ln_max_mult)
                                        {
                                            if (ln_huiwan == 1)
                                            {
                                                result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_number * ln_huiwan;
                                            }
                                            else
                                            {
                                                result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_number * (ln_pay_amount / ln_total_amount);
                                            }
                                            result.ln_vip_amount -= ln_amount;
                                        }
                                        else
                                        {
                                            if (ln_huiwan == 1)
                                            {
                                                result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_max_mult * ln_huiwan;
                                            }
                                            else
                                            {
                                                result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_max_mult * (ln_pay_amount / ln_total_amount);
                                            }
                                            result.ln_vip_amount -= ln_amount;
                                        }
                                    }
                                    else
                                    {
                                        if (ln_number == 1)
                                        {
                                            ln_number = ln_max_mult;

                                        }
                                        if (ln_huiwan == 1)
                                        {
                                            result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_number * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount -= ln_qty * ln_vipacc_num * ln_number * (ln_pay_amount / ln_total_amount);
                                        }
                                        result.ln_vip_amount -= ln_amount;
                                    }
                                }
                                else
                                {
                                    // Quantity 3, vip_acc_num 2, multiplier 2 and ratio 1 give 12
                                    // points; a ratio of 0.6 gives 7.2 before rounding.
                                    if (Models.GAccParam.ls_max_mult == "1")
                                    {
                                        if (ln_number > ln_max_mult)
                                        {
                                            if (ln_huiwan == 1)
                                            {
                                                result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_number * ln_huiwan;
                                            }
                                            else
                                            {
                                                result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_number * (ln_pay_amount / ln_total_amount);
                                            }
                                            result.ln_vip_amount += ln_amount;
                                        }
                                        else
                                        {
                                            if (ln_huiwan == 1)
                                            {
                                                result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_max_mult * ln_huiwan;
                                            }
                                            else
                                            {
                                                result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_max_mult * (ln_pay_amount / ln_total_amount);
                                            }
                                            result.ln_vip_amount += ln_amount;
                                        }

                                    }
                                    else
                                    {
                                        if (ln_number == 1)
                                        {
                                            ln_number = ln_max_mult;
                                        }
                                        if (ln_huiwan == 1)
                                        {
                                            result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_number * ln_huiwan;
                                        }
                                        else
                                        {
                                            result.ln_vip_acc_amount += ln_qty * ln_vipacc_num * ln_number * (ln_pay_amount / ln_total_amount);
                                        }
                                        result.ln_vip_amount += ln_amount;
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

                // Whole-point rounding chosen by acc_round and applied to the magnitude, so
                // negatives mirror positives. Setting 1 truncates (12.7 → 12, -12.7 → -12).
                // Setting 2 rounds away from zero (12.2 → 13). Any other value uses Math.Round's
                // default to-even rounding (12.5 → 12, 13.5 → 14).
                if (Models.GAccParam.ls_pos_acc_int == "1")
                {
                    // An empty acc_round is stored back into the shared settings as 1, meaning
                    // truncation.
                    if (string.IsNullOrEmpty(Models.GAccParam.ls_temp))
                    {
                        Models.GAccParam.ls_temp = "1";
                    }

                    if (Models.GAccParam.ls_temp == "1")
                    {
                        if (result.ln_vip_acc_amount > 0)
                        {
                            result.ln_vip_acc_amount = Math.Floor(result.ln_vip_acc_amount);
                        }
                        else
                        {
                            result.ln_vip_acc_amount = -Math.Floor(Math.Abs(result.ln_vip_acc_amount));
                        }
                    }
                    else if (Models.GAccParam.ls_temp == "2")
                    {
                        if (result.ln_vip_acc_amount > 0)
                        {
                            result.ln_vip_acc_amount = Math.Ceiling(result.ln_vip_acc_amount);
                        }
                        else
                        {
                            result.ln_vip_acc_amount = -Math.Ceiling(Math.Abs(result.ln_vip_acc_amount));
                        }
                    }
                    else
                    {
                        if (result.ln_vip_acc_amount > 0)
                        {
                            result.ln_vip_acc_amount = Math.Round(result.ln_vip_acc_amount, 0);
                        }
                        else
                        {
                            result.ln_vip_acc_amount = -Math.Round(Math.Abs(result.ln_vip_acc_amount), 0);

                        }
                    }
                    Logger.WriteTxtLog(string.Format("积分取整完成。GAccParam.ls_temp :{0}", Models.GAccParam.ls_temp), accLogFileName);
                }

                //积分乘以 power_acc
                result.ln_vip_acc_amount = result.ln_vip_acc_amount * ln_power_acc;
                // The member's acc_rate scales the already rounded points, so the result can be
                // fractional again; for example, 10 × 1.5 = 15 and 7 × 1.5 = 10.5. A rate of zero
                // or less counts as 1.
                ldec_new_vipsource = vipInfo.acc_rate;
                if (ldec_new_vipsource <= 0)
                {
                    ldec_new_vipsource = 1;
                }
                //积分乘以会员的积分系数
                result.ln_vip_acc_amount = result.ln_vip_acc_amount * ldec_new_vipsource;

                //退货积分计算
                if (ls_sell_way == ("D"))     //退货积分正负号
                {
                    // ls_sell_way holds the sell_way of the last sale line processed. A last line
                    // with D therefore flips the sign of both totals for the whole receipt.
                    result.ln_vip_amount = -result.ln_vip_amount;
                    result.ln_vip_acc_amount = -result.ln_vip_acc_amount;
                }

                //生成小票时积分取整
                if (Models.GAccParam.pos_vip_auto_int == "1")
                {
                    // When pos_vip_auto_int is 1, both totals are rounded to pos_vip_auto_int_dec
                    // decimals with to-even midpoints; for example, 2 places turns 7.125 into
                    // 7.12.
                    result.ln_vip_amount = Math.Round(result.ln_vip_amount, Models.GAccParam.pos_vip_auto_int_dec);
                    result.ln_vip_acc_amount = Math.Round(result.ln_vip_acc_amount, Models.GAccParam.pos_vip_auto_int_dec, MidpointRounding.ToEven);
                }
            }
            // Reaching this point marks the receipt as calculated, even when the calculation block
            // was skipped and both totals are zero.
            result.AccFlag = true;
            resultJson = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            Logger.WriteTxtLog(string.Format("计算积分完成：返回的数据：{0}", resultJson), accLogFileName);
            return resultJson;
        }

        #endregion

        #region 参数赋值

        /// <summary>
        /// Fills every GAccParam setting from the JSON tables built in InitAccParam, so the ids
        /// read here must match the lowercased ids queried there. Numbers go through
        /// SIString.TryDec and TryInt. Class rates and time slots become the lists that ComputerAcc
        /// searches with Find.
        /// </summary>
        private bool SetAccParam(string sysParam, string vipSet, string priceFlow)
        {
            AccBll bll = new AccBll();
            System.Data.DataTable dt = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Data.DataTable>(sysParam);
            Models.GAccParam.ls_vip_spce_price = bll.GetSystemVaule("pos_vip_spec_price", dt);
            Models.GAccParam.ls_vip_price = bll.GetSystemVaule("pos_vipprice_point", dt);
            Models.GAccParam.payway_integral = bll.GetSystemVaule("payway_integral", dt);
            Models.GAccParam.ln_bytiem_limit = SIString.TryDec(bll.GetSystemVaule("pos_bytiem_limit", dt));
            Models.GAccParam.ln_bytiem_score = SIString.TryDec(bll.GetSystemVaule("pos_bytiem_score", dt));
            Models.GAccParam.ls_tj = bll.GetSystemVaule("pos_vip_policy", dt);
            Models.GAccParam.ls_cs = bll.GetSystemVaule("pos_vip_cs_set", dt);
            Models.GAccParam.ln_scale = SIString.TryDec(bll.GetSystemVaule("pos_consume_score", dt));
            Models.GAccParam.ls_value = bll.GetSystemVaule("online_vip", dt);
            Models.GAccParam.ls_pos_acc_int = bll.GetSystemVaule("pos_vip_acc_int", dt);
            // acc_round selects the whole-point rounding used near the end of ComputerAcc.
            Models.GAccParam.ls_temp = bll.GetSystemVaule("acc_round", dt);
            Models.GAccParam.ldec_child_jf = SIString.TryDec(bll.GetSystemVaule("pos_child_jf", dt));
            Models.GAccParam.ldec_father_jf = SIString.TryDec(bll.GetSystemVaule("pos_father_jf", dt));
            Models.GAccParam.pos_use_bank_card = bll.GetSystemVaule("pos_use_bank_card", dt);
            Models.GAccParam.pos_use_sav_noacc = bll.GetSystemVaule("pos_use_sav_noacc", dt);
            Models.GAccParam.pos_use_shp_noacc = bll.GetSystemVaule("pos_use_shp_noacc", dt);
            Models.GAccParam.pos_vip_auto_int = bll.GetSystemVaule("pos_vip_auto_int", dt);
            Models.GAccParam.pos_vip_auto_int_dec = SIString.TryInt(bll.GetSystemVaule("pos_vip_auto_int_dec", dt));
            Models.GAccParam.ls_consume_type = bll.GetSystemVaule("pos_consume_type", dt);
            Models.GAccParam.ls_pos_record_vip = bll.GetSystemVaule("pos_record_vip", dt);
            Models.GAccParam.ls_acc_flag = bll.GetSystemVaule("pos_vipitem_point", dt);
            // Length of one level of the item class code, used to walk class codes upward.
            Models.GAccParam.li_clslen = SIString.TryInt(bll.GetSystemVaule("gl_itm_cls_nolen", dt));
            // A value of 1 makes every multiplier rule compete for the highest value instead of
            // stopping at the first match.
            Models.GAccParam.ls_max_mult = bll.GetSystemVaule("pos_vip_max_mult", dt);
            Models.GAccParam.ls_lessrate_flag = bll.GetSystemVaule("noacc_less_itemrate", dt);
            Models.GAccParam.pos_vip_birthmonth = bll.GetSystemVaule("pos_vip_birthmonth", dt);
            Models.GAccParam.pos_vip_birthmonth_v = bll.GetSystemVaule("pos_vip_birthmonth_v", dt);
            Models.GAccParam.ls_multi_birthday = bll.GetSystemVaule("pos_vip_birth_double", dt);
            Models.GAccParam.pos_vip_multiple = bll.GetSystemVaule("pos_vip_multiple", dt);
            Models.GAccParam.pos_vip_multi_month = bll.GetSystemVaule("pos_vip_multi_month", dt);
            Models.GAccParam.pos_vip_weekn_double = bll.GetSystemVaule("pos_vip_weekn_double", dt);
            Models.GAccParam.pos_vip_multi_week = bll.GetSystemVaule("pos_vip_multi_week", dt);
            Models.GAccParam.pos_vip_date_range = bll.GetSystemVaule("pos_vip_date_range", dt);
            Models.GAccParam.ls_daterange_s = bll.GetSystemVaule("pos_vip_date_range_s", dt);
            Models.GAccParam.ls_daterange_e = bll.GetSystemVaule("pos_vip_date_range_e", dt);
            Models.GAccParam.ld_daterange = SIString.TryDec(bll.GetSystemVaule("pos_vip_date_range_v", dt));
            // vipday_mode as read by TodayIsVipDay: 0 means none, 1 means days of the month, 2
            // means days of the week.
            Models.GAccParam.vipday_mode = bll.GetSystemVaule("vipday_mode", dt);
            Models.GAccParam.vipday_value = bll.GetSystemVaule("vipday_value", dt);
            Models.GAccParam.vipday_acc = SIString.TryDec(bll.GetSystemVaule("vipday_acc", dt));
            Logger.WriteTxtLog(string.Format("初始化系统参数结束！"), initLogFileName);

            System.Data.DataTable dtVipSet = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Data.DataTable>(vipSet);
            Models.GAccParam.listVipSet = bll.GetVipSet(dtVipSet);
            Logger.WriteTxtLog(string.Format("初始化t_rm_vip_set结束！"), initLogFileName);

            System.Data.DataTable dtPriceFlow = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Data.DataTable>(priceFlow);
            Models.GAccParam.listPriceFlow = bll.GetPriceFlow(dtPriceFlow);
            Logger.WriteTxtLog(string.Format("初始化时段积分表结束！"), initLogFileName);
            return true;
        }

        #endregion

        /// <summary>
        /// Decides whether today is a member day from the current clock. vipday_value is read as
        /// consecutive two-digit codes, so 0515 means 05 and 15. Mode 1 matches them against the
        /// day of month, 01 to 31. Mode 2 matches them against the weekday number, 00 for Sunday
        /// through 06 for Saturday. Mode 0 or any other value never matches.
        /// </summary>
        public bool TodayIsVipDay()
        {
            bool isvipday = false;
            List<string> sValueList = new List<string>();
            string currday, currWeekDay;
            int i, j;

            currday = DateTime.Now.Day.ToString("00");
            // DayOfWeek as a two-digit number with Sunday as 0, so Wednesday becomes 03.
            currWeekDay = Convert.ToInt32(DateTime.Now.DayOfWeek).ToString("00");

            switch (Models.GAccParam.vipday_mode)
            {
                case "0":
                    isvipday = false;
                    break;
                case "1":
                    // The count is Length / 2 with integer division, so an odd trailing character
                    // is ignored.
                    for (i = 0; i < Models.GAccParam.vipday_value.Length / 2; i++)
                    {
                        sValueList.Add(Models.GAccParam.vipday_value.Substring(i * 2, 2));
                    }
                    if (sValueList.Contains(currday))
                    {
                        isvipday = true;
                    }
                    break;
                case "2":
                    for (j = 0; j < Models.GAccParam.vipday_value.Length / 2; j++)
                    {
                        sValueList.Add(Models.GAccParam.vipday_value.Substring(j * 2, 2));
                    }
                    if (sValueList.Contains(currWeekDay))
                    {
                        isvipday = true;
                    }
                    break;
                default:
                    break;
            }
            return isvipday;
        }

        /// <summary>
        /// 判断周几日期与字符串是否匹配
        /// </summary>
        /// <param name="oper_date"></param>
        /// <returns></returns>
        public bool CheckWeek(DateTime oper_date)
        {
            // The index is the numeric DayOfWeek with Sunday as 0, so this array must stay in
            // Sunday-first order.
            string[] weekdays = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
            string day = weekdays[Convert.ToInt32(oper_date.DayOfWeek.ToString("d"))].ToString();
            // The setting is a flag, a separator, then a weekday name, so 1/星期三 matches receipts
            // on a Wednesday. Only one weekday can be named, because the whole remaining text must
            // equal the name. ComputerAcc replaces an empty setting with 0/ before calling, so
            // Substring(0, 1) always has a character to read.
            if (Models.GAccParam.pos_vip_weekn_double.Substring(0, 1) == "1")  //每周的星期几双倍积分
            {
                if (Models.GAccParam.pos_vip_weekn_double.Length > 2)
                {
                    if (day == Models.GAccParam.pos_vip_weekn_double.Substring(2, Models.GAccParam.pos_vip_weekn_double.Length - 2))
                        return true;
                }
            }
            return false;
        }
    }
}
