/*
 * Converts headquarters base promotion sheets, passed in as rows, into general promotion plans and
 * writes one plan per source sheet. It first picks the target rule code from sheet_flag and groups
 * the rows by their other3 value. For ZS it also loads the branch table before any sheet is
 * handled. Each distinct other3 value then runs through one of three paths: PS, PE, PK, PN, PG and
 * PV share one path, ZS has its own, and PU has its own. The chosen path fills a master object,
 * detail, detail_b, branch, send-extension and flow lists. SaveConvertProm then stores them before
 * the next sheet starts, and the first failure sets errMsg and stops the whole run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Net.Sockets;

namespace PubConsole
{
    /// <summary>
    /// 总部基础促销单转通用文件
    /// </summary>
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        /// <summary>
        /// 基础促销单转为通用促销单检测
        /// </summary>
        public void ConvetSpec(DataRow[] drs, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
        {
            
            // rule_no and range_flag hold the target rule and its range chosen from sheet_flag.
            // sSql is reused, first as query text and then, inside each sheet, as the card_limit
            // code. sqlGrp holds a pipe-joined branch string. branch_list holds the value of one
            // system variable rather than a list.
            string rule_no = "", range_flag = "", sSql = "", sDate = "";
            string sOrderNo = "", sqlGrp = "", sPlanNo = "", branch_list = "";
            // ss keeps each distinct other3 value once, in order of first appearance; each entry
            // becomes one converted plan.
            List<string> ss = new List<string>();

            // sheetNums is raised as soon as a sheet enters a conversion path, before its plan
            // number is fetched. A sheet that later fails is therefore still counted.
            sheetNums = 0;
            errMsg = "";
            DataTable dtGroup = new DataTable();
            // For ZS this list is filled once from the branch table and shared by every sheet. The
            // PU path and the shared PS/PE/PK/PN/PG/PV path clear it and rebuild it from each
            // sheet's own rows.
            List<string> branchList = new List<string>();

            #region 获取门店列表
            // Only ZS loads the branch table up front, because its rows can name the branch "ALL",
            // which is later expanded to every branch found here.
            if (sheet_flag.ToUpper() == "ZS")
            {
                // Branches are matched by code length alone. A caller branch_no of four characters
                // selects every branch whose code is also four characters long.
                sSql = "select branch_no from t_bd_branch_info where len(branch_no) = " + branch_no.Length.ToString();
                dtGroup = SpCont.SParam.dbHelper.GetData(sSql);
                if (dtGroup != null && dtGroup.Rows.Count > 0)
                {
                    foreach (DataRow drGroup in dtGroup.Rows)
                    {
                        // sDate is reused here to hold a branch code; it has nothing to do with
                        // dates in this loop.
                        sDate = SISString.TryStr(drGroup["branch_no"]).Trim();
                        branchList.Add(sDate);
                        if (sqlGrp == "")
                        {
                            sqlGrp = sDate;
                        }
                        else
                        {
                            sqlGrp = sqlGrp + "|" + sDate;
                        }
                    }
                    // A trailing pipe closes the list, so branches 0001 and 0002 give
                    // "0001|0002|". ZS flow rows whose branch is ALL use this string.
                    sqlGrp += "|";
                }
            }
            #endregion

            // Maps the source sheet type to the plan rule code: PS and PV both become PS, PE
            // becomes PT, PK becomes PE, PN becomes PQ, PG stays PG, ZS becomes FG and PU becomes
            // DD. Every mapped type except PU uses item range "I".
            if (sheet_flag == "PS" || sheet_flag == "PV")
            {
                rule_no = "PS"; //特价陈列促销
                range_flag = "I";
            }
            else if (sheet_flag == "PE")
            {
                rule_no = "PT"; //特价时段促销
                range_flag = "I";
            }
            else if (sheet_flag == "PK")
            {
                rule_no = "PE"; //捆绑优惠促销
                range_flag = "I";
            }
            else if (sheet_flag == "PN")
            {
                rule_no = "PQ"; //金额折扣促销
                range_flag = "I";
                // PN reads the system variable pos_pn_only_more, with "0" as the fallback. The
                // value is later copied into the master's Multiple_Flag.
                sSql = "select sys_var_value from t_sys_system where sys_var_id='pos_pn_only_more'";
                branch_list = SISString.TryStr(SpCont.SParam.dbHelper.GetSingle(sSql), "0");
            }
            else if (sheet_flag == "PG")
            {
                rule_no = "PG"; //满赠促销
                range_flag = "I";
            }
            else if (sheet_flag == "ZS")
            {
                rule_no = "FG"; //赠送促销
                range_flag = "I";
            }
            else if (sheet_flag == "PU")
            {
                // PU sets no range_flag here. Each row later sets it to "C" or "B" depending on
                // its special_type.
                rule_no = "DD"; //类别或品牌折扣
            }

            #region 获取转换集合
            // Clone copies only the schema, and each row is added by value through ItemArray. This
            // gives a table on which Select can filter by sheet. drs must hold at least one row
            // because drs[0] is read for the schema.
            DataTable dtSource = drs[0].Table.Clone();
            foreach (DataRow drh in drs)
            {
                dtSource.Rows.Add(drh.ItemArray);
            }
            foreach (DataRow drh in drs)
            {
                // other3 carries the source sheet number and is the grouping key for everything
                // below.
                sOrderNo = SISString.TryStr(drh["other3"]).Trim();
                if (!ss.Contains(sOrderNo))
                {
                    ss.Add(sOrderNo);
                }
            }
            #endregion
  
            // Each pass converts one source sheet and saves it before moving on. An error in a
            // later sheet therefore leaves the sheets already saved in place.
            foreach (string s in ss)
            {
                // All target containers are new for every sheet, so nothing from a previous plan
                // can leak into this one.
                t_pub_plan_master ppm = null;
                List<t_pub_plan_detail> listDetail = new List<t_pub_plan_detail>();
                List<t_pub_plan_detail_b> listDetailB = new List<t_pub_plan_detail_b>();
                List<t_pub_plan_branch> listBranch = new List<t_pub_plan_branch>();
                List<t_pub_plan_sendext> listSendExt = new List<t_pub_plan_sendext>();
                List<t_pub_plan_flow> listFlow = new List<t_pub_plan_flow>();
                DataRow[] currDrs = null;
                sSql = "";

                #region 获取用户和审批信息
                // Operator and approval data are looked up by the source sheet number and copied
                // into the master's oper and confirm fields.
                DataTable dtOper = GetSheetOperInfo(s);
                string operMan = "", confirmMan = "";
                DateTime now = DateTime.Now;
                DateTime operDate = now, currDate = now;
                if (dtOper != null && dtOper.Rows.Count > 0)
                {
                    // When several rows come back, each one overwrites the values, so the last row
                    // wins. Unreadable dates fall back to the current time.
                    foreach (DataRow drOper in dtOper.Rows)
                    {
                        operMan = SISString.TryStr(drOper["oper_id"]).Trim();
                        confirmMan = SISString.TryStr(drOper["confirm_man"]).Trim();
                        operDate = SISString.TryDateTime(drOper["oper_date"], now);
                        currDate = SISString.TryDateTime(drOper["work_date"], now);
                    }
                }
                else
                {
                    // With no approval record, both operator and approver default to "1001", and
                    // both dates default to the current time.
                    confirmMan = "1001";
                    operMan = "1001";
                    operDate = now;
                    currDate = now;
                }
                #endregion

                // PS, PE, PK, PN, PG and PV share one path. Their differences are driven by
                // rule_no and, for PV, by sheet_flag.
                if (sheet_flag == "PS" || sheet_flag == "PE" || sheet_flag == "PK" || sheet_flag == "PN" || sheet_flag == "PG" || sheet_flag == "PV")
                {
                    // Picks this sheet's rows out of the copied table.
                    DataRow[] drs2 = dtSource.Select("other3 ='" + s + "'");

                    sSql = "";
                    sPlanNo = "";
                    if (drs2.Length >= 0)
                    {
                        sheetNums = sheetNums + 1;
                        ppm = new t_pub_plan_master();
                        listDetail.Clear();
                        listDetailB.Clear();
                        listBranch.Clear();
                        listSendExt.Clear();
                        listFlow.Clear();
                        // dtDetail starts with the schema only. The loop below fills it with the
                        // first row seen for each item_no.
                        DataTable dtDetail = drs2[0].Table.Clone();
                        // The branch list is rebuilt from this sheet's rows only, replacing
                        // whatever an earlier sheet left in it.
                        branchList.Clear();
                        foreach (DataRow dr in drs2)
                        {
                            string Item_no = SISString.TryStr(dr["item_no"]).Trim();
                            string Branch_no = SISString.TryStr(dr["branch_no"]).Trim();
                            decimal sale_qty = SISString.TryDec(dr["sale_qty"], 0);
                            decimal limited_qty = SISString.TryDec(dr["limited_qty"], 0);
                            string other1 = SISString.TryStr(dr["other1"]).Trim();

                            // A later row for an item already present, for example the same item
                            // at another branch, is left out of dtDetail, but its branch is still
                            // added to the branch list.
                            currDrs = dtDetail.Select("item_no='" + Item_no + "'");
                            if (currDrs == null || currDrs.Length == 0)
                            {
                                dtDetail.Rows.Add(dr.ItemArray);
                            }

                            if (!branchList.Contains(Branch_no))
                            {
                                branchList.Add(Branch_no);
                            }

                            // The card_limit code is decided from the first row only, since every
                            // branch below sets sSql to a non-empty value. For PS, a first row
                            // with sale_qty 5 gives "2"; sale_qty 0 with limited_qty 10 gives "7";
                            // limited_qty 9999 or 0 gives "0".
                            if (sSql == "")
                            {
                                if (rule_no == "PS")
                                {
                                    if (sheet_flag == "PS")
                                    {
                                        if (sale_qty > 0)
                                        {
                                            sSql = "2";
                                        }
                                        else if (limited_qty > 0 && limited_qty < 9999)
                                        {
                                            sSql = "7";
                                        }
                                        else
                                        {
                                            sSql = "0";
                                        }
                                    }
                                    else
                                    {
                                        // PV also maps to rule PS but uses its own codes. A
                                        // positive limited_qty gives "3" when other1 is "1" and
                                        // "7" otherwise; no limit gives "0".
                                        if (limited_qty > 0)
                                        {
                                            if (other1 == "1")
                                            {
                                                sSql = "3";
                                            }
                                            else
                                            {
                                                sSql = "7";
                                            }
                                        }
                                        else
                                        {
                                            sSql = "0";
                                        }
                                    }
                                }
                                else
                                {
                                    // Every rule other than PS gets card_limit "0".
                                    sSql = "0";
                                }
                            }
                        }

                        // For PG, dtDetail is replaced by the table SortByCol returns for column
                        // other1. The numbering loop below follows that returned order.
                        if (rule_no == "PG")
                        {
                            dtDetail = SortByCol(dtDetail, "other1");
                        }

                        // The new plan number is requested with the caller's branch_no. An empty
                        // result counts as failure, and the method leaves without saving this
                        // sheet.
                        sPlanNo = GetPlanNo(branch_no);
                        if (sPlanNo == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        // sqlGrp is rebuilt from this sheet's branches, so two branches A and B
                        // give "A|B|". A listBranch entry is added for each branch.
                        sqlGrp = "";
                        foreach(string branch in branchList)
                        {
                            t_pub_plan_branch desBranch = new t_pub_plan_branch();
                            desBranch.plan_no = sPlanNo;
                            desBranch.branch_no = branch;
                            listBranch.Add(desBranch);
                            if (sqlGrp == "")
                            {
                                sqlGrp = branch;
                            }
                            else
                            {
                                sqlGrp = sqlGrp + "|" + branch;
                            }
                        }
                        sqlGrp += "|";
                        // A single branch becomes the master's oper_branch. Two or more branches
                        // are shown as "多门店".
                        if (branchList.Count == 1)
                        {
                            ppm.oper_branch = branchList[0];
                        }
                        else
                        {
                            ppm.oper_branch = "多门店";
                        }
                        // Only PQ carries the system variable read for PN into Multiple_Flag.
                        if (rule_no == "PQ")
                        {
                            ppm.Multiple_Flag = branch_list;
                        }
                        // i counts the rows, so the master is filled on the first one. j is the
                        // row_id. x is the numeric suffix of the rule_para names.
                        int i = 0, j = 0, x = 0;
                        foreach (DataRow dr in dtDetail.Rows)
                        {
                            string Item_no = SISString.TryStr(dr["item_no"]).Trim();
                            decimal old_price = SISString.TryDec(dr["old_price"], 0);
                            decimal spe_price = SISString.TryDec(dr["spe_price"], 0);
                            decimal discount = SISString.TryDec(dr["discount"], 0);
                            decimal sale_qty = SISString.TryDec(dr["sale_qty"], 0);
                            decimal limited_qty = SISString.TryDec(dr["limited_qty"], 0);
                            // Dates are reduced to the day and widened to a full-day range, start
                            // at 00:00:00 and end at 23:59:59. A missing or unreadable date falls
                            // back to the current day.
                            DateTime Start_date = SISString.TryDateTime(SISString.TryDateTime(dr["start_date"], now).ToString("yyyy-MM-dd") + " 00:00:00", now);
                            DateTime End_date = SISString.TryDateTime(SISString.TryDateTime(dr["end_date"], now).ToString("yyyy-MM-dd") + " 23:59:59", now);
                            string begin_time = SISString.TryStr(dr["begin_time"]).Trim();
                            string end_time = SISString.TryStr(dr["end_time"]).Trim();
                            string week = SISString.TryStr(dr["week"]).Trim();
                            string other3 = SISString.TryStr(dr["other3"]).Trim();
                            string other1 = SISString.TryStr(dr["other1"]).Trim();
                            string gift_qty = SISString.TryStr(dr["gift_qty"]).Trim();
                            i++;
                            j++;
                            // PG puts every item into row_id 1 with rising suffixes, so three
                            // items give ITEM1, ITEM2 and ITEM3, each with matching R, G and T
                            // entries. Every other rule gives each item its own row_id, 1, 2, 3,
                            // always with suffix 1.
                            if (rule_no == "PG")
                            {
                                j = 1;
                                x++;
                            }
                            else
                            {
                                x = 1;
                            }

                            // Master fields come from the first detail row, so dates, week and
                            // times of later items do not reach the master.
                            if (i == 1)
                            {
                                ppm.plan_no = sPlanNo;
                                ppm.rule_no = rule_no;
                                ppm.range_flag = range_flag;
                                ppm.begin_date = Start_date;
                                ppm.end_date = End_date;
                                ppm.vip_type = "无";
                                // For PV, gift_qty becomes the VIP type, with "%" turned into "Y".
                                // A time window is set only when the times differ from the full
                                // day.
                                if (sheet_flag == "PV")
                                {
                                    if (gift_qty == "%")
                                    {
                                        gift_qty = "Y";
                                    }
                                    ppm.vip_type = gift_qty;

                                    if (begin_time != "00:00:00" || end_time != "23:59:59")
                                    {
                                        ppm.time_begin = begin_time;
                                        ppm.time_end = end_time;
                                        ppm.is_time = "1";
                                    }
                                }
                                ppm.week = week;
                                ppm.approve_flag = "1";
                                ppm.confirm_man = confirmMan;
                                ppm.confirm_date = currDate;
                                ppm.plan_memo = "原促销单号：" + other3;
                                ppm.plan_name = sheet_name;
                                ppm.oper_man = operMan;
                                ppm.oper_date = operDate;
                                // card_limit takes the code derived from the first source row in
                                // the loop above.
                                ppm.card_limit = sSql;
                            }

                            // Each item gets an ITEMx entry for the item and an Rx entry for the
                            // special price, both under the same row_id.
                            t_pub_plan_detail planDetail = new t_pub_plan_detail();
                            planDetail.plan_no = sPlanNo;
                            planDetail.row_id = j;
                            planDetail.rule_para = "ITEM" + x.ToString();
                            planDetail.rule_val = Item_no;
                            listDetail.Add(planDetail);

                            t_pub_plan_detail rDetail = new t_pub_plan_detail();
                            rDetail.plan_no = sPlanNo;
                            rDetail.row_id = j;
                            rDetail.rule_para = "R" + x.ToString();
                            // Prices are written with two decimals, so 5 becomes "5.00" and 0.5
                            // becomes "0.50".
                            rDetail.rule_val = spe_price.ToString("#0.00");
                            listDetail.Add(rDetail);

                            // For PS, T1 holds sale_qty when it is positive, otherwise limited_qty
                            // when it lies between 0 and 9999 exclusive, otherwise it stays empty.
                            if (rule_no == "PS")
                            {
                                t_pub_plan_detail osDetail = new t_pub_plan_detail();
                                osDetail.plan_no = sPlanNo;
                                osDetail.row_id = j;
                                osDetail.rule_para = "T1";
                                if (sale_qty > 0)
                                {
                                    osDetail.rule_val = sale_qty.ToString("#0.00");
                                }
                                else if (limited_qty > 0 && limited_qty < 9999)
                                {
                                    osDetail.rule_val = limited_qty.ToString("#0.00");
                                }
                                else
                                {
                                    osDetail.rule_val = "";
                                }
                                listDetail.Add(osDetail);
                            }
                            else if (rule_no == "PT")
                            {
                                // For PT, T1 and T2 carry the time-of-day window and VLIM1 carries
                                // the quantity limit.
                                t_pub_plan_detail fromDetail = new t_pub_plan_detail();
                                fromDetail.plan_no = sPlanNo;
                                fromDetail.row_id = j;
                                fromDetail.rule_para = "T1";
                                fromDetail.rule_val = begin_time;
                                listDetail.Add(fromDetail);

                                t_pub_plan_detail toDetail = new t_pub_plan_detail();
                                toDetail.plan_no = sPlanNo;
                                toDetail.row_id = j;
                                toDetail.rule_para = "T2";
                                toDetail.rule_val = end_time;
                                listDetail.Add(toDetail);

                                t_pub_plan_detail dqDetail = new t_pub_plan_detail();
                                dqDetail.plan_no = sPlanNo;
                                dqDetail.row_id = j;
                                dqDetail.rule_para = "VLIM1";
                                if (sale_qty > 0)
                                {
                                    // For these ProductId values a sale_qty of exactly 100 is
                                    // written as an empty limit, the same as no quantity. Any
                                    // other positive quantity is written with two decimals.
                                    if ((SpCont.SParam.ProductId == "hbposv10" || SpCont.SParam.ProductId == "hbposv11" || SpCont.SParam.ProductId == "okbh11") && sale_qty == 100)
                                    {
                                        dqDetail.rule_val = "";
                                    }
                                    else
                                    {
                                        dqDetail.rule_val = sale_qty.ToString("#0.00");
                                    }
                                }
                                else
                                {
                                    dqDetail.rule_val = "";
                                }
                                listDetail.Add(dqDetail);
                            }
                            else if (rule_no == "PQ")
                            {
                                // For PQ, T1 holds sale_qty when it is positive and stays empty
                                // otherwise.
                                t_pub_plan_detail amt = new t_pub_plan_detail();
                                amt.plan_no = sPlanNo;
                                amt.row_id = j;
                                amt.rule_para = "T1";
                                if (sale_qty > 0)
                                {
                                    amt.rule_val = sale_qty.ToString("#0.00");
                                }
                                else
                                {
                                    amt.rule_val = "";
                                }
                                listDetail.Add(amt);

                            }
                            else if (rule_no == "PG")
                            {
                                // For PG, Gx holds the group code from other1. Tx holds sale_qty,
                                // or "1" when sale_qty is not positive.
                                t_pub_plan_detail curr1 = new t_pub_plan_detail();
                                curr1.plan_no = sPlanNo;
                                curr1.row_id = j;
                                curr1.rule_para = "G" + x.ToString();
                                curr1.rule_val = other1;
                                listDetail.Add(curr1);

                                t_pub_plan_detail curr2 = new t_pub_plan_detail();
                                curr2.plan_no = sPlanNo;
                                curr2.row_id = j;
                                curr2.rule_para = "T" + x.ToString();
                                if (sale_qty > 0)
                                {
                                    curr2.rule_val = sale_qty.ToString("#0.00");
                                }
                                else
                                {
                                    curr2.rule_val = "1";
                                }
                                listDetail.Add(curr2);
                            }

                            // A DRx entry is added only for a positive discount. It uses default
                            // decimal formatting rather than "#0.00".
                            if (discount > 0)
                            {
                                t_pub_plan_detail rate2 = new t_pub_plan_detail();
                                rate2.plan_no = sPlanNo;
                                rate2.row_id = j;
                                rate2.rule_para = "DR" + x.ToString();
                                rate2.rule_val = discount.ToString();
                                listDetail.Add(rate2);
                            }

                            #region t_pub_plan_detail_b
                            // The detail_b row repeats the item, range and special price in
                            // structured form under the same row_id as the rule entries.
                            t_pub_plan_detail_b detailB = new t_pub_plan_detail_b();
                            detailB.plan_no = sPlanNo;
                            detailB.row_id = j;
                            detailB.item_no = Item_no;
                            detailB.range_flag = range_flag;
                            detailB.value = spe_price;
                            // For PS, limit_qty follows the same choice as the T1 entry, with 0
                            // standing in where T1 is empty.
                            if (rule_no == "PS")
                            {
                                if (sale_qty > 0)
                                {
                                    detailB.limit_qty = sale_qty;
                                }
                                else if (limited_qty > 0 && limited_qty < 9999)
                                {
                                    detailB.limit_qty = limited_qty;
                                }
                                else
                                {
                                    detailB.limit_qty = 0;
                                }
                            }
                            else if (rule_no == "PT")
                            {
                                // For PT, limit_qty follows VLIM1, including the ProductId case
                                // where a quantity of 100 becomes 0. The item's time window is
                                // copied too.
                                if (sale_qty > 0)
                                {
                                    if ((SpCont.SParam.ProductId == "hbposv10" || SpCont.SParam.ProductId == "hbposv11" || SpCont.SParam.ProductId == "okbh11") && sale_qty == 100)
                                    {
                                        detailB.limit_qty = 0;
                                    }
                                    else
                                    {
                                        detailB.limit_qty = sale_qty;
                                    }
                                }
                                else
                                {
                                    detailB.limit_qty = 0;
                                }
                                detailB.begin_time = begin_time;
                                detailB.end_time = end_time;
                            }
                            else if (rule_no == "PQ")
                            {
                                // For PQ, a positive sale_qty goes into extvalue, and anything
                                // else gives 0.
                                if (sale_qty > 0)
                                {
                                    detailB.extvalue = sale_qty;
                                }
                                else
                                {
                                    detailB.extvalue = 0;
                                }
                            }
                            else if (rule_no == "PG")
                            {
                                // For PG, the group code goes into group_id and the quantity into
                                // extvalue.
                                detailB.group_id = other1;
                                if (sale_qty > 0)
                                {
                                    detailB.extvalue = sale_qty;
                                }
                                else
                                {
                                    detailB.extvalue = 0;
                                }
                            }
                            // num1 receives the discount for every rule, including a discount of
                            // 0.
                            detailB.num1 = discount;
                            detailB.other1 = "1";
                            listDetailB.Add(detailB);
                            #endregion

                            #region pub_plan_flow
                            // One flow row is written per item. plan_desc reads the master memo,
                            // which was already set when the first row was handled.
                            t_pub_plan_flow planflow = new t_pub_plan_flow();
                            planflow.plan_no = sPlanNo;
                            planflow.plan_name = sheet_name;
                            planflow.plan_desc = ppm.plan_memo;
                            // The flow rule joins the rule and range, for example "PS" and "I"
                            // give "PSI".
                            planflow.rule_no = rule_no + range_flag;
                            planflow.vip_type = "无";
                            planflow.begin_date = Start_date;
                            planflow.end_date = End_date;
                            planflow.begin_time = begin_time;
                            planflow.end_time = end_time;
                            planflow.week = week;
                            planflow.item_no = Item_no;
                            // The flow branch field gets the whole pipe-joined list built above
                            // rather than a single branch.
                            planflow.branch_no = sqlGrp;
                            planflow.price = spe_price;
                            planflow.sale_price = old_price;
                            if (rule_no == "PQ")
                            {
                                // PQ copies the amount from detail_b. PG parses the group code as
                                // an integer, with 0 as the fallback.
                                planflow.amt = detailB.extvalue;
                            }
                            else if (rule_no == "PG")
                            {
                                planflow.group_no = SISString.TryInt(other1, 0);
                            }
                            // limit and limit_vip both take the detail_b limit, which stays 0 for
                            // rules that never set it.
                            planflow.limit = detailB.limit_qty; //limit 数量限购
                            planflow.limit_vip = detailB.limit_qty;
                            listFlow.Add(planflow);
                            #endregion

                        } //一条单子的

                    }
                }
                else if(sheet_flag == "ZS")
                {
                    // ZS path: gift promotions that use the branch list loaded at the start.
                    DataRow[] drs2 = dtSource.Select("other3 ='" + s + "'");

                    sSql = "";
                    sPlanNo = "";
                    if (drs2.Length >= 0)
                    {
                        sheetNums = sheetNums + 1;
                        ppm = new t_pub_plan_master();
                        listDetail.Clear();
                        listDetailB.Clear();
                        listBranch.Clear();
                        listSendExt.Clear();
                        listFlow.Clear();
                        // Unlike the other paths, every row is copied without removing duplicate
                        // items, so each source row gets its own row_id.
                        DataTable dtDetail = drs2[0].Table.Clone();
                        foreach (DataRow dr in drs2)
                        {
                            dtDetail.Rows.Add(dr.ItemArray);
                        }

                        sPlanNo = GetPlanNo(branch_no);
                        if (sPlanNo == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        // This oper_branch value is overwritten by the first row's branch code at
                        // the master step below.
                        if (branchList.Count == 1)
                        {
                            ppm.oper_branch = branchList[0];
                        }
                        else
                        {
                            ppm.oper_branch = "多门店";
                        }
                        if (rule_no == "PQ")
                        {
                            ppm.Multiple_Flag = branch_list;
                        }
                        // x is not reset per row, so gift numbering continues across rows. A first
                        // row with gifts A and B gives BARCODE1 and BARCODE2, and a second row
                        // with gift C gives BARCODE3.
                        int i = 0, j = 0, x = 0;
                        foreach (DataRow dr in dtDetail.Rows)
                        {
                            string Item_no = SISString.TryStr(dr["item_no"]).Trim();
                            string Branch_no = SISString.TryStr(dr["branch_no"]).Trim();
                            decimal sale_qty = SISString.TryDec(dr["sale_qty"], 0);
                            // Gift dates are widened to full days the same way as start and end
                            // dates in the other paths.
                            DateTime gift_startdate = SISString.TryDateTime(SISString.TryDateTime(dr["gift_startdate"], now).ToString("yyyy-MM-dd") + " 00:00:00", now);
                            DateTime gift_enddate = SISString.TryDateTime(SISString.TryDateTime(dr["gift_enddate"], now).ToString("yyyy-MM-dd") + " 23:59:59", now);
                            string week = SISString.TryStr(dr["week"]).Trim();
                            string other3 = SISString.TryStr(dr["other3"]).Trim();
                            string gift_item = SISString.TryStr(dr["gift_item"]).Trim();
                            string gift_qty = SISString.TryStr(dr["gift_qty"]).Trim();
                            i++;
                            j++;
                            //主表
                            if (i == 1)
                            {
                                ppm.plan_no = sPlanNo;
                                ppm.rule_no = rule_no;
                                ppm.range_flag = range_flag;
                                ppm.begin_date = gift_startdate;
                                ppm.end_date = gift_enddate;
                                ppm.vip_type = "无";
                                ppm.week = week;
                                ppm.approve_flag = "1";
                                ppm.confirm_man = confirmMan;
                                ppm.confirm_date = currDate;
                                ppm.plan_memo = "原促销单号：" + other3;
                                ppm.plan_name = sheet_name;
                                ppm.oper_man = operMan;
                                ppm.oper_date = operDate;
                                ppm.card_limit = sSql;
                                // The master's oper_branch becomes the first row's branch code in
                                // upper case, for example "ALL". Multiple_Flag is fixed at "1".
                                ppm.oper_branch = Branch_no.ToUpper();
                                ppm.Multiple_Flag = "1";
                            }
                            //商品门店
                            if (Branch_no.ToUpper() == "ALL")
                            {
                                // A row for branch ALL adds every branch from the initial query.
                                // Each such row adds them again, so a branch can appear once per
                                // ALL row.
                                foreach (string branch in branchList)
                                {
                                    t_pub_plan_branch desBranch = new t_pub_plan_branch();
                                    desBranch.plan_no = sPlanNo;
                                    desBranch.branch_no = branch;
                                    listBranch.Add(desBranch);
                                }
                            }
                            else
                            {
                                // Any other branch code is added as given.
                                t_pub_plan_branch desBranch = new t_pub_plan_branch();
                                desBranch.plan_no = sPlanNo;
                                desBranch.branch_no = Branch_no;
                                listBranch.Add(desBranch);
                            }

                            //规则1 买商品
                            t_pub_plan_detail planDetail = new t_pub_plan_detail();
                            // The bought item is written as ITEM1 and its quantity as T1, while T2
                            // and VLIM1 are written empty.
                            planDetail.plan_no = sPlanNo;
                            planDetail.row_id = j;
                            planDetail.rule_para = "ITEM1";
                            planDetail.rule_val = Item_no;
                            listDetail.Add(planDetail);

                            t_pub_plan_detail rDetail = new t_pub_plan_detail();
                            rDetail.plan_no = sPlanNo;
                            rDetail.row_id = j;
                            rDetail.rule_para = "T1";
                            rDetail.rule_val = sale_qty.ToString("#0.00");
                            listDetail.Add(rDetail);

                            t_pub_plan_detail osDetail = new t_pub_plan_detail();
                            osDetail.plan_no = sPlanNo;
                            osDetail.row_id = j;
                            osDetail.rule_para = "T2";
                            osDetail.rule_val = "";
                            listDetail.Add(osDetail);

                            t_pub_plan_detail fromDetail = new t_pub_plan_detail();
                            fromDetail.plan_no = sPlanNo;
                            fromDetail.row_id = j;
                            fromDetail.rule_para = "VLIM1";
                            fromDetail.rule_val = "";
                            listDetail.Add(fromDetail);

                            // A slash is appended to both lists before splitting. "A/B" and "1/2"
                            // therefore become three parts each, the last one empty, and their
                            // lengths stay comparable.
                            gift_item = gift_item + "/";
                            gift_qty = gift_qty + "/";
                            string[] gift_items = gift_item.Split('/');
                            string[] gift_qtys = gift_qty.Split('/');
                            // When the gift and quantity lists differ in length, the conversion
                            // stops before this sheet is saved. Sheets already saved stay stored.
                            if (gift_items.Length != gift_qtys.Length)
                            {
                                errMsg = "转换失败：促销单 " + other3 + " 赠品列表数量与赠送数量列表数量不一致！";
                                return;
                            }


                            //买赠比例
                            for (int k = 0; k < gift_items.Length; k++)
                            {
                                // Empty parts, such as the trailing one or the gap in "A//B", are
                                // skipped, and the quantity at the same position is skipped with
                                // them.
                                string item = SISString.Str2Str(gift_items[k]).Trim();
                                if (item.Length > 0)
                                {
                                    x++;
                                    t_pub_plan_detail detail_item = new t_pub_plan_detail();
                                    detail_item.plan_no = sPlanNo;
                                    detail_item.row_id = j;
                                    // Each gift becomes a BARCODEx entry, and its quantity text
                                    // becomes Rx with the same suffix.
                                    detail_item.rule_para = "BARCODE" + x;
                                    detail_item.rule_val = item;
                                    listDetail.Add(detail_item);

                                    t_pub_plan_detail detail_qty = new t_pub_plan_detail();
                                    detail_qty.plan_no = sPlanNo;
                                    detail_qty.row_id = j;
                                    detail_qty.rule_para = "R" + x;
                                    detail_qty.rule_val = SISString.Str2Str(gift_qtys[k]).Trim();
                                    listDetail.Add(detail_qty);
                                }
                            }

                            // For gift plans, the detail_b value is the bought quantity rather
                            // than a price.
                            t_pub_plan_detail_b detailB = new t_pub_plan_detail_b();
                            detailB.plan_no = sPlanNo;
                            detailB.row_id = j;
                            detailB.item_no = Item_no;
                            detailB.range_flag = range_flag;
                            detailB.value = sale_qty;
                            listDetailB.Add(detailB);

                            #region pub_plan_flow
                            t_pub_plan_flow planflow = new t_pub_plan_flow();
                            planflow.plan_no = sPlanNo;
                            planflow.plan_name = sheet_name;
                            planflow.plan_desc = ppm.plan_memo;
                            planflow.rule_no = rule_no + range_flag;
                            planflow.vip_type = "无";
                            planflow.begin_date = gift_startdate;
                            planflow.end_date = gift_enddate;
                            planflow.week = week;
                            planflow.item_no = Item_no;

                            // A flow row for ALL gets the pipe-joined list of all loaded branches.
                            // Any other row gets its own branch code.
                            if (Branch_no.ToUpper() == "ALL")
                            {
                                planflow.branch_no = sqlGrp;
                            }
                            else
                            {
                                planflow.branch_no = Branch_no;
                            }
                            // The flow amount is the bought quantity, and sale_price is fixed at
                            // 0.
                            planflow.amt = sale_qty;
                            planflow.sale_price = 0;
                            listFlow.Add(planflow);
                            #endregion

                            // A send-extension row is written for each non-empty gift. The
                            // quantity text is parsed as an integer, with 0 as the fallback.
                            for (int k = 0; k < gift_items.Length; k++)
                            {
                                string item = SISString.Str2Str(gift_items[k]).Trim();
                                if (item.Length > 0)
                                {
                                    t_pub_plan_sendext sendExt = new t_pub_plan_sendext();
                                    sendExt.plan_no = sPlanNo;
                                    sendExt.row_id = j;
                                    sendExt.item_no = item;
                                    sendExt.item_flag = "I";
                                    sendExt.qty = SISString.TryInt(SISString.Str2Str(gift_qtys[k]).Trim(), 0);
                                    listSendExt.Add(sendExt);
                                }
                            }
                        }
                    }
                }
                else if (sheet_flag == "PU")
                {
                    // PU path: category or brand discounts, with one rule entry per distinct code.
                    DataRow[] drs2 = dtSource.Select("other3 ='" + s + "'");

                    sSql = "";
                    sPlanNo = "";
                    if (drs2.Length >= 0)
                    {
                        sheetNums = sheetNums + 1;
                        ppm = new t_pub_plan_master();
                        listDetail.Clear();
                        listDetailB.Clear();
                        listBranch.Clear();
                        listSendExt.Clear();
                        listFlow.Clear();
                        DataTable dtDetail = drs2[0].Table.Clone();
                        branchList.Clear();
                        foreach (DataRow dr in drs2)
                        {
                            string Item_no = SISString.TryStr(dr["item_no"]).Trim();
                            string Branch_no = SISString.TryStr(dr["branch_no"]).Trim();
                            // Duplicate item_no values are dropped and branches are collected,
                            // exactly as in the first path.
                            currDrs = dtDetail.Select("item_no='" + Item_no + "'");
                            if (currDrs == null || currDrs.Length == 0)
                            {
                                dtDetail.Rows.Add(dr.ItemArray);
                            }

                            if (!branchList.Contains(Branch_no))
                            {
                                branchList.Add(Branch_no);
                            }
                        }

                        sPlanNo = GetPlanNo(branch_no);
                        if (sPlanNo == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        sqlGrp = "";
                        foreach (string branch in branchList)
                        {
                            t_pub_plan_branch desBranch = new t_pub_plan_branch();
                            desBranch.plan_no = sPlanNo;
                            desBranch.branch_no = branch;
                            listBranch.Add(desBranch);
                            if (sqlGrp == "")
                            {
                                sqlGrp = branch;
                            }
                            else
                            {
                                sqlGrp = sqlGrp + "|" + branch;
                            }
                        }
                        sqlGrp += "|";
                        if (branchList.Count == 1)
                        {
                            ppm.oper_branch = branchList[0];
                        }
                        else
                        {
                            ppm.oper_branch = "多门店";
                        }
 
                        // PU always uses suffix 1, so only i and j are counted.
                        int i = 0, j = 0;
                        foreach (DataRow dr in dtDetail.Rows)
                        {
                            string Item_no = SISString.TryStr(dr["item_no"]).Trim();
                            decimal discount = SISString.TryDec(dr["discount"], 0);
                            DateTime Start_date = SISString.TryDateTime(SISString.TryDateTime(dr["start_date"], now).ToString("yyyy-MM-dd") + " 00:00:00", now);
                            DateTime End_date = SISString.TryDateTime(SISString.TryDateTime(dr["end_date"], now).ToString("yyyy-MM-dd") + " 23:59:59", now);
                            string begin_time = SISString.TryStr(dr["begin_time"]).Trim();
                            string end_time = SISString.TryStr(dr["end_time"]).Trim();
                            string week = SISString.TryStr(dr["week"]).Trim();
                            string OutProm = SISString.TryStr(dr["other3"]).Trim();
                            string special_type = SISString.TryStr(dr["special_type"]).Trim();
                            string gift_qty = SISString.TryStr(dr["gift_qty"]).Trim();

                            // A sheet number with a caret after its first character is split. With
                            // three or more parts it is shortened to the first part plus the third
                            // part, for example "P01^x^12" becomes "P01(类别12)" for special_type 6.
                            if (OutProm.IndexOf("^") > 0)
                            {
                                string[] LMs = OutProm.Split('^');
                                if (LMs.Length >= 3)
                                {
                                    OutProm = LMs[0];
                                    if (special_type == "6") //类别折扣
                                    {
                                        OutProm += "(类别" + SISString.Str2Str(LMs[2]) + ")";
                                    }
                                    else  // 品牌 
                                    {
                                        OutProm += "(品牌" + SISString.Str2Str(LMs[2]) + ")";
                                    }
                                }
                            }
                            // An empty gift_qty, "ALL" in any case, or "%" all become "无". The
                            // result is used as the VIP type of both the master and the flow.
                            if (gift_qty == "" || gift_qty.ToUpper() == "ALL" || gift_qty == "%")
                            {
                                gift_qty = "无";
                            }

                            i++;
                            j++;

                            // range_flag is set per row: "C" for special_type 6 and "B" otherwise.
                            // The master keeps the first row's value, while each detail_b and flow
                            // row keeps its own.
                            if (special_type == "6") //类别折扣
                            {
                                range_flag = "C";
                            }
                            else
                            {
                                range_flag = "B";
                            }

                            if (i == 1)
                            {
                                ppm.plan_no = sPlanNo;
                                ppm.rule_no = rule_no;
                                ppm.range_flag = range_flag;
                                ppm.begin_date = Start_date;
                                ppm.end_date = End_date;
                                ppm.vip_type = gift_qty;
                                ppm.week = week;
                                ppm.approve_flag = "1";
                                ppm.confirm_man = confirmMan;
                                ppm.confirm_date = currDate;
                                ppm.plan_memo = "原促销单号：" + OutProm;
                                // The plan name is fixed by discount type and ignores sheet_name.
                                // The flow rows still use sheet_name.
                                if (special_type == "6")
                                {
                                    ppm.plan_name = "类别折扣";
                                }
                                else
                                {
                                    ppm.plan_name = "品牌折扣";
                                }
                                // A time window is stored only when the times differ from the full
                                // day, from 00:00:00 to 23:59:59.
                                if (begin_time != "00:00:00" || end_time != "23:59:59")
                                {
                                    ppm.is_time = "1";
                                    ppm.time_begin = begin_time;
                                    ppm.time_end = end_time;
                                }
                                ppm.oper_man = operMan;
                                ppm.oper_date = operDate;
                                // card_limit is always "0" for PU.
                                ppm.card_limit = "0"; 
                            }

                            //规则
                            t_pub_plan_detail planDetail = new t_pub_plan_detail();
                            planDetail.plan_no = sPlanNo;
                            planDetail.row_id = j;
                            // The item_no value becomes the CLS1 or BRAND1 rule value, and the
                            // discount becomes R1 with two decimals.
                            if (special_type == "6") //类别折扣
                            {
                                planDetail.rule_para = "CLS1";
                            }
                            else
                            {
                                planDetail.rule_para = "BRAND1";
                            }
                            planDetail.rule_val  = Item_no;
                            listDetail.Add(planDetail);

                            t_pub_plan_detail rDetail = new t_pub_plan_detail();
                            rDetail.plan_no = sPlanNo;
                            rDetail.row_id = j;
                            rDetail.rule_para = "R1";
                            rDetail.rule_val = discount.ToString("#0.00");
                            listDetail.Add(rDetail);

                            t_pub_plan_detail_b detailB = new t_pub_plan_detail_b();
                            detailB.plan_no = sPlanNo;
                            detailB.row_id = j;
                            detailB.item_no = Item_no;
                            detailB.range_flag = range_flag;
                            // The detail_b value holds the discount here, where the other paths
                            // store a price or quantity.
                            detailB.value = discount;
                            listDetailB.Add(detailB);

                            #region pub_plan_flow
                            t_pub_plan_flow planflow = new t_pub_plan_flow();
                            planflow.plan_no = sPlanNo;
                            planflow.plan_name = sheet_name;
                            planflow.plan_desc = ppm.plan_memo;
                            planflow.rule_no = rule_no + range_flag;
                            planflow.vip_type = gift_qty;
                            planflow.begin_date = Start_date;
                            planflow.end_date = End_date;
                            planflow.begin_time = begin_time;
                            planflow.end_time = end_time;
                            planflow.week = week;
                            planflow.item_no = Item_no;
                            planflow.branch_no = sqlGrp;
                            // The flow row carries the discount as rate and sets no price, amount
                            // or limit fields.
                            planflow.rate = discount;
                            listFlow.Add(planflow);
                            #endregion

                        } //一条单子的

                    }
                }

                //写数据库
                try
                {
                    // Saving happens once per sheet, after its path has finished. If sheet_flag
                    // matched none of the paths, ppm is still null and every list is empty at this
                    // call.
                    SaveConvertProm(ppm, listDetail, listDetailB, listBranch, listSendExt, listFlow);
                }
                catch (Exception exx)
                {
                    // The exception message goes into errMsg, and return skips the remaining
                    // sheets. Sheets saved in earlier passes stay stored.
                    errMsg = "数据转换失败：" + exx.Message;
                    return;
                }
                
            }
        }

    }
    //end class


}
