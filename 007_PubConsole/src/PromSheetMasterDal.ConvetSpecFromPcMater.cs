/*
 * Converts approved promotion sheet headers of type PH, PM, PW or PZ into the general
 * promotion-plan form and hands each converted sheet to SaveConvertProm. ConvetSpecFromPcMater
 * walks the header rows in order. For each row it reads the sheet's detail rows through
 * GetSpecSheetDetail, takes a new plan number from GetPlanNo, and fills one master record plus
 * lists of detail parameters, detail_b parameters, branches, gift items and flow records. The six
 * containers are declared once and cleared when each sheet with detail rows starts, so between
 * that point and the save they hold only that sheet's records. For PH, PM and PW a sheet whose
 * store is "ALL" expands to a pipe-joined list of every store code whose length matches the
 * branch_no argument; that list is read once, before the loop. A failure to get a plan number, or
 * an exception while saving, stops the whole run with errMsg set and sheetNums at the number of
 * sheets counted so far.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace PubConsole
{
    /// <summary>
    /// 审批促销单相关方法扩展
    /// </summary>
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        #region PC类型的促销单转换
        /// <summary>
        /// 将pc促销单转换成通用促销单
        /// <param name="dt">内存记录集（单据表头）</param>
        /// <param name="sheet_flag">单据类型</param>        
        /// <param name="sheet_name">单据名称</param>
        /// <param name="branch_no">门店编号</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        /// </summary>      
        public void ConvetSpecFromPcMater(DataTable dt, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
        {
            // begin_rule_no and begin_range_flag live outside the loop, but every converting
            // branch assigns both in its rule section before using them. They are concatenated
            // into flow.rule_no, so for example "FI" and "A" give "FIA".
            string begin_rule_no = "";
            string begin_range_flag = "";
            // plan_no is reset to empty before each sheet's detail lookup and then filled by
            // GetPlanNo. An empty result ends the whole method with errMsg set.
            string plan_no = "";
            string sql = "";
            // branch_nos collects every matching store code joined by "|" with a trailing "|"; for
            // example, codes 0001 and 0002 give "0001|0002|". It stays empty when no store matches
            // or the type is not PH, PM or PW, and it is read only when a sheet's store is "ALL".
            string branch_nos = "";
            // Both out values start at zero and empty. A run with no header rows, or one where no
            // sheet has detail rows, therefore returns a count of 0 and no message.
            sheetNums = 0;
            errMsg = "";
            // tmpData only holds the store query result; each sheet's detail rows are held in a
            // separate table inside the loop.
            DataTable tmpData = new DataTable();
            List<string> aFilter = new List<string>();
            #region 获取单据门店列表
            // PZ sheets always use the store on their own header row, so the store list is read
            // only for these three types. Only "PH" is matched here regardless of letter case; the
            // conversion branches below compare sheet_flag exactly, so only an upper-case flag
            // leads to a conversion.
            if (sheet_flag.ToUpper() == "PH" || sheet_flag == "PM" || sheet_flag == "PW")
            {
                // Only the length of the branch_no argument enters the query text. A branch_no of
                // "0001" selects every store whose code has four characters, whatever those
                // characters are.
                sql = "select branch_no from t_bd_branch_info where len(branch_no) = " + branch_no.Length.ToString();
                tmpData = _helper.GetData(sql);
                // A null or empty result leaves branch_nos empty, so a later "ALL" sheet of type
                // PH, PM or PW then produces no branch records.
                if (tmpData != null && tmpData.Rows.Count > 0)
                {
                    foreach (DataRow tmpRow in tmpData.Rows)
                    {
                        // Codes are trimmed before joining so padding from the column does not end
                        // up inside the pipe-separated list.
                        string branch_no1 = SISString.TryStr(tmpRow["branch_no"]).Trim();
                        aFilter.Add(branch_no1);
                        // The first code is written without a separator; each later code is
                        // prefixed with "|", so the list never starts with a separator.
                        if (branch_nos == "")
                        {
                            branch_nos = branch_no1;
                        }
                        else
                        {
                            branch_nos = branch_nos + "|" + branch_no1;
                        }
                    }
                    // The trailing "|" gives this list the same shape as the explicit store lists
                    // built per sheet. When it is split later, the empty last entry is skipped by
                    // the branch loop.
                    branch_nos = branch_nos + "|";
                }

            }
            #endregion

            #region  定义调用webservice数据
            // master stays null until the first sheet with detail rows. Each converted sheet then
            // gets a new object, which is filled on that sheet's first detail row.
            t_pub_plan_master master = null;//促销单表头
            // These lists are shared by all header rows. They are cleared only when a sheet has
            // detail rows; a sheet without details leaves the previous sheet's records in place,
            // but isSuccess stays false, so they are not saved a second time.
            List<t_pub_plan_detail> details = new List<t_pub_plan_detail>();//促销单据明细
            List<t_pub_plan_detail_b> detailbs = new List<t_pub_plan_detail_b>();//促销单据参数
            List<t_pub_plan_branch> branchs = new List<t_pub_plan_branch>();//促销单据门店
            List<t_pub_plan_sendext> sendexts = new List<t_pub_plan_sendext>();//促销单据赠品
            // Flow records copy the plan's rule, dates, week, store string and amounts, one per
            // applicable code or one per plan, depending on the type.
            List<t_pub_plan_flow> flows = new List<t_pub_plan_flow>();//流程信息
            #endregion

            // old_sheet_no is the key for GetSpecSheetDetail; the later sheet_no locals read the
            // same column again for the plan memo.
            string old_sheet_no = "";
            // isSuccess is reset for every header row and set only when detail rows are found.
            // Header rows with no details, or with a sheet_flag other than the four handled, are
            // neither counted nor saved, and the loop simply moves to the next row.
            bool isSuccess = false;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];

                // Trimmed so the lookup key carries no padding.
                old_sheet_no = SISString.TryStr(row["sheet_no"]).Trim();
                isSuccess = false;

                #region 特价   根据类型转换
                // PH branch: one plan per sheet. Every detail row contributes a barcode, a
                // quantity and a gift record, while the rule, range, detail_b and flow records
                // depend on supcust_no and cls_brand_list.
                if (sheet_flag == "PH")//超额促销
                {
                    #region PH 数据转换
                    // dt_now is taken once per sheet and passed to every date conversion of this
                    // row, so all of them get the same second value.
                    DateTime dt_now = DateTime.Now;
                    string branch_no1 = SISString.TryStr(row["branch_no"]).Trim();//单据门店
                    string supcust_no = SISString.TryStr(row["supcust_no"]).Trim();//供应商编号
                    DateTime begin_date = SISString.TryDateTime(row["valid_date"], dt_now);
                    // begin_date2 keeps only the calendar day of valid_date and sets the time to
                    // 00:00:00. end_date2 below sets end_date's day to 23:59:59, so the plan spans
                    // both whole days.
                    DateTime begin_date2 = SISString.TryDateTime(begin_date.ToString("yyyy-MM-dd") + " 00:00:00", dt_now);
                    DateTime end_date = SISString.TryDateTime(row["end_date"], dt_now);
                    DateTime end_date2 = SISString.TryDateTime(end_date.ToString("yyyy-MM-dd") + " 23:59:59", dt_now);
                    // cls_list holds the comma-separated class or brand codes. Whether it contains
                    // a comma decides between the multi-code MI rule and the single-code FI rule.
                    string cls_list = SISString.TryStr(row["cls_brand_list"]).Trim();
                    // ex_amt comes from other2 and amt from other1. Both feed the master, the
                    // detail parameters, the detail_b records and the flows, in an order that
                    // differs by range as traced below.
                    decimal ex_amt = SISString.TryDec(row["other2"], 0);//折扣
                    decimal amt = SISString.TryDec(row["other1"], 0);//金额
                    string week = SISString.TryStr(row["week"]).Trim();
                    string sheet_no = SISString.TryStr(row["sheet_no"]).Trim();
                    string oper_id = SISString.TryStr(row["oper_id"]).Trim();
                    string confirm_man = SISString.TryStr(row["confirm_man"]).Trim();
                    DateTime work_date = SISString.TryDateTime(row["work_date"], dt_now);
                    DateTime oper_date = SISString.TryDateTime(row["oper_date"], dt_now);
                    // branch_list ends up as a "|"-separated string with a trailing "|". It is
                    // split into branch records and also stored unchanged on every flow record.
                    string branch_list = "";

                    // Store rule: "ALL" in any letter case uses branch_nos. A code exactly as long
                    // as branch_no is taken as a single store. Anything else, including an empty
                    // store, falls back to the comma-separated branchlist column.
                    if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                    {
                        branch_list = branch_nos;
                    }
                    else
                    {
                        // Length equality is the only test for a single store code; the characters
                        // themselves are not checked against the store table.
                        if (branch_no1.Length == branch_no.Length)
                        {
                            branch_list = branch_no1;
                        }
                        else
                        {
                            branch_list = SISString.TryStr(row["branchlist"]).Trim();
                        }
                        // Commas become "|" so both sources end in the same format; for example,
                        // branchlist "0001,0002" becomes "0001|0002|".
                        branch_list = branch_list.Replace(",", "|");
                        branch_list = branch_list + "|";
                    }

                    // PH passes an empty second argument. PM passes its class level, PZ passes
                    // clsflag, and PW also passes empty.
                    DataTable tmpData2 = GetSpecSheetDetail(old_sheet_no, "");
                    plan_no = "";
                    // Only a sheet with at least one detail row is counted and converted;
                    // otherwise nothing below runs for this header row.
                    if (tmpData2 != null && tmpData2.Rows.Count > 0)
                    {
                        isSuccess = true;
                        // The count is raised before GetPlanNo. When the plan number cannot be
                        // obtained, the returned count already includes that sheet.
                        sheetNums = sheetNums + 1;
                        master = new t_pub_plan_master();
                        details.Clear();
                        detailbs.Clear();
                        branchs.Clear();
                        sendexts.Clear();
                        flows.Clear();
                        // The plan number is requested with the caller's branch_no, not the store
                        // on the sheet.
                        plan_no = GetPlanNo(branch_no);
                        // Returning here stops all later header rows. Sheets saved by earlier
                        // iterations stay saved.
                        if (plan_no == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        #region 处理门店
                        // "0001|0002|" splits into {"0001","0002",""}, and blank entries are
                        // skipped, so the trailing separator adds no record. Each non-blank entry
                        // adds its own record, so a code listed twice is added twice.
                        string[] brancharry = branch_list.Split('|');
                        if (brancharry.Length > 0)
                        {
                            foreach (string branchno in brancharry)
                            {
                                if (SISString.Str2Str(branchno).Trim().Length > 0)
                                {
                                    t_pub_plan_branch plan_branch = new t_pub_plan_branch();
                                    plan_branch.plan_no = plan_no;
                                    plan_branch.branch_no = branchno;
                                    branchs.Add(plan_branch);
                                }
                            }
                        }
                        // Exactly one branch record sets oper_branch to that store's code. Zero or
                        // several records give "ALL" when the header's store was ALL, and "多门店"
                        // otherwise.
                        if (branchs.Count == 1)
                        {
                            master.oper_branch = branchs[0].branch_no;
                        }
                        else
                        {
                            if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                            {
                                master.oper_branch = "ALL";
                            }
                            else
                            {
                                master.oper_branch = "多门店";
                            }
                        }
                        #endregion
                        #region 促销规则解析
                        // An empty supcust_no gives FI with range A. Otherwise a comma in cls_list
                        // gives MI with range M; this test runs before the comma is appended
                        // below. A single code gives FI with range C when supcust_no is "1" and
                        // range B for any other value. For example, supcust_no "1" with cls_list
                        // "01,02" gives flow rule "MIM".
                        if (supcust_no == "")
                        {
                            begin_rule_no = "FI";
                            begin_range_flag = "A";
                        }
                        else if (cls_list.IndexOf(",") >= 0)
                        {
                            begin_rule_no = "MI";
                            begin_range_flag = "M";
                        }
                        else
                        {
                            begin_rule_no = "FI";
                            if (supcust_no == "1")
                            {
                                begin_range_flag = "C";
                            }  else
                            {
                                begin_range_flag = "B";
                            }
                        }
                        #endregion
                        
                        // rowid counts detail rows and numbers the BARCODE and R parameters.
                        // rowid1 is raised only on the first row, so every record of a PH sheet
                        // carries row_id 1.
                        int rowid = 0;
                        int rowid1 = 0;
                        int ilevel = 0;
                        
                        // The added comma makes Split always yield a trailing empty entry, which
                        // every loop over clslevelarry skips. For "01,02" the array is
                        // {"01","02",""}. The single-code branch below stores the first entry
                        // as the CLS1/BRAND1 value.
                        cls_list = cls_list + ",";
                        // clslevelarry is read by three separate loops: detail parameters,
                        // detail_b records and flows. All of them skip the blank entries.
                        string[] clslevelarry = cls_list.Split(',');

                        // The master, the range parameters, the detail_b records and the flow
                        // records are built only when rowid is 1. The barcode pair and the gift
                        // record are added for every row.
                        foreach (DataRow tmpRow2 in tmpData2.Rows)
                        {
                            //促销单明细绑定
                            string barcode = SISString.TryStr(tmpRow2["item_no"]).Trim();
                            // buy_qty is used twice: as the Rn parameter and as the gift quantity.
                            decimal qty = SISString.TryDec(tmpRow2["buy_qty"], 0);
                            // vip_type is fixed to "无" for PH and is copied to both the master and
                            // the flows.
                            string vip_type = "无";
                            rowid++;
                            ilevel++;
                            // The first detail row doubles as the point where the header-level
                            // data is written; later rows only append per-item records.
                            if (rowid == 1)
                            {
                                #region 主表绑定
                                // rowid1 becomes 1 here and is not raised again for PH.
                                rowid1++;
                                master.plan_no = plan_no;
                                master.rule_no = begin_rule_no;//单据规则
                                master.range_flag = begin_range_flag;//单据范围
                                master.begin_date = begin_date2;
                                master.end_date = end_date2;
                                master.vip_type = vip_type;
                                master.week = week;
                                master.approve_flag = "1";//已审批状态
                                master.confirm_man = confirm_man;
                                master.confirm_date = work_date;
                                // The memo keeps the original sheet number and is reused as
                                // plan_desc on each flow record.
                                master.plan_memo = "原促销单号：" + sheet_no;
                                // The plan name follows the same supcust_no cases as the rule:
                                // empty means store-wide, "1" means class, and anything else means
                                // brand.
                                if (supcust_no == "")
                                {
                                    master.plan_name = "全场超额奖励";
                                }
                                else if (supcust_no == "1")
                                {
                                    master.plan_name = "类别超额奖励";
                                }
                                else
                                {
                                    master.plan_name = "品牌超额奖励";
                                }
                                master.oper_man = oper_id;
                                master.oper_date = oper_date;
                                master.card_limit = "0";
                                // Only the multi-code M range puts amt and ex_amt on the master.
                                // For ranges A, B and C the amounts appear only in the T1/T2
                                // parameters, the detail_b records and the flows.
                                if (begin_range_flag == "M")
                                {
                                    master.amt=amt;
                                    master.ex_amt=ex_amt;
                                }
                                // et_give_qty is fixed at 1 for every PH plan.
                                master.et_give_qty = 1;
                                
                                #endregion

                                #region 参数处理
                                // For range M, one CLSn or BRANDn parameter is added per non-blank
                                // code, numbered from 1 by x, followed by R holding ex_amt and T
                                // holding amt. For example, supcust_no "2" with cls_list "A,B"
                                // gives BRAND1=A, BRAND2=B, then R and T.
                                if (begin_range_flag == "M")
                                {
                                    if (clslevelarry.Length > 0)
                                    {
                                        int x = 0;
                                        foreach (string s in clslevelarry)
                                        {
                                            if (SISString.Str2Str(s).Trim().Length > 0)
                                            {
                                                // x counts only non-blank codes, so the parameter
                                                // numbers stay consecutive even though the last
                                                // array entry is empty.
                                                x++;
                                                t_pub_plan_detail item = new t_pub_plan_detail();
                                                item.plan_no = plan_no;
                                                item.row_id = rowid1;
                                                if (supcust_no == "1")
                                                {
                                                    item.rule_para = "CLS" + x.ToString();
                                                }
                                                else
                                                {
                                                    item.rule_para = "BRAND" + x.ToString();
                                                }
                                                // Codes are trimmed again here, so spaces after
                                                // commas in cls_brand_list do not reach rule_val.
                                                item.rule_val = SISString.Str2Str(s).Trim();
                                                details.Add(item);
                                            }
                                        }
                                    }

                                    t_pub_plan_detail item1 = new t_pub_plan_detail();
                                    item1.plan_no = plan_no;
                                    item1.row_id = rowid1;
                                    item1.rule_para = "R";
                                    // "#0.00" writes exactly two decimals, so 12.5 becomes "12.50"
                                    // and 0 becomes "0.00".
                                    item1.rule_val = ex_amt.ToString("#0.00");
                                    details.Add(item1);

                                    t_pub_plan_detail item2 = new t_pub_plan_detail();
                                    item2.plan_no = plan_no;
                                    item2.row_id = rowid1;
                                    item2.rule_para = "T";
                                    item2.rule_val = amt.ToString("#0.00");
                                    details.Add(item2);
                                }
                                else
                                {
                                    // For ranges A, B and C, T1 holds ex_amt and T2 holds amt,
                                    // followed by one CLS1 or BRAND1 parameter.
                                    t_pub_plan_detail item1 = new t_pub_plan_detail();
                                    item1.plan_no = plan_no;
                                    item1.row_id = rowid1;
                                    item1.rule_para = "T1";
                                    item1.rule_val = ex_amt.ToString("#0.00");
                                    details.Add(item1);

                                    t_pub_plan_detail item2 = new t_pub_plan_detail();
                                    item2.plan_no = plan_no;
                                    item2.row_id = rowid1;
                                    item2.rule_para = "T2";
                                    item2.rule_val = amt.ToString("#0.00");
                                    details.Add(item2);

                                    t_pub_plan_detail item3 = new t_pub_plan_detail();
                                    item3.plan_no = plan_no;
                                    item3.row_id = rowid1;
                                    // supcust_no "1" selects CLS1. Any other value, including the
                                    // empty store-wide case, writes BRAND1.
                                    if (supcust_no == "1")
                                    {
                                        item3.rule_para = "CLS1";
                                    }
                                    else
                                    {
                                        item3.rule_para = "BRAND1";
                                    }
                                    // When cls_list is empty, appending the comma yields {"",""},
                                    // so this value is an empty string. The entry is also not
                                    // trimmed, unlike the codes written in the loops.
                                    item3.rule_val = clslevelarry[0];
                                    details.Add(item3);                                       
                                    
                                }                                    
                                #endregion
                            }
                           

                            #region 条码参数（R是对应条码参数）
                            // Each detail row adds BARCODEn and Rn with n equal to rowid. Two rows
                            // give BARCODE1, R1, BARCODE2, R2, all under row_id 1; R1 is a
                            // different parameter name from the bare R used by range M.
                            t_pub_plan_detail item11 = new t_pub_plan_detail();
                            item11.plan_no = plan_no;
                            item11.row_id = rowid1;
                            item11.rule_para = "BARCODE" + rowid.ToString();
                            item11.rule_val = barcode;
                            details.Add(item11);

                            t_pub_plan_detail item12 = new t_pub_plan_detail();
                            item12.plan_no = plan_no;
                            item12.row_id = rowid1;
                            item12.rule_para = "R" + rowid.ToString();
                            // The quantity uses the same two-decimal format, so a buy_qty of 3 is
                            // stored as "3.00".
                            item12.rule_val = qty.ToString("#0.00");
                            details.Add(item12);
                            #endregion

                            #region 促销单据参数处理
                            //促销单据参数处理              
                            if (rowid == 1)
                            {
                                // With no supcust_no, one store-wide record with an empty item_no
                                // is added. Otherwise each non-blank code gets its own record.
                                if (supcust_no == "")
                                {
                                    t_pub_plan_detail_b detailb1 = new t_pub_plan_detail_b();
                                    detailb1.plan_no = plan_no;
                                    detailb1.row_id = rowid1;
                                    detailb1.item_no = "";
                                    detailb1.range_flag = begin_range_flag;
                                    detailb1.value = amt;
                                    detailb1.extvalue = ex_amt;
                                    detailbs.Add(detailb1);
                                }
                                else
                                {
                                    if (clslevelarry.Length > 0)
                                    {
                                        foreach (string s in clslevelarry)
                                        {
                                            if (SISString.Str2Str(s).Trim().Length > 0)
                                            {
                                                t_pub_plan_detail_b detailb1 = new t_pub_plan_detail_b();
                                                detailb1.plan_no = plan_no;
                                                detailb1.row_id = rowid1;
                                                detailb1.item_no = SISString.Str2Str(s).Trim();
                                                // For range M, each code's record takes range C or B
                                                // from supcust_no instead of M. value and extvalue
                                                // receive ex_amt and amt, the opposite order to the
                                                // single-code ranges, where value is amt.
                                                if (begin_range_flag == "M")
                                                {
                                                    //单品金额和折扣反过来
                                                    if (supcust_no == "1")
                                                    {
                                                        detailb1.range_flag = "C";
                                                    }
                                                    else
                                                    {
                                                        detailb1.range_flag = "B";
                                                    }
                                                    detailb1.value = ex_amt;
                                                    detailb1.extvalue = amt;
                                                }
                                                else
                                                {
                                                    detailb1.range_flag = begin_range_flag;
                                                    detailb1.value = amt;
                                                    detailb1.extvalue = ex_amt;
                                                }

                                                detailbs.Add(detailb1);
                                            }
                                        }
                                    }
                                }

                                //促销单据专场信息保存

                                if (supcust_no == "")
                                {
                                    // Flow records follow the same split. With an empty supcust_no
                                    // there is one store-wide flow without an item code. Otherwise
                                    // there is one flow per non-blank code, carrying the code in
                                    // item_clsno for "1" or in item_brandno for any other value.
                                    t_pub_plan_flow flow = new t_pub_plan_flow();
                                    flow.plan_no = plan_no;
                                    flow.plan_name = sheet_name;
                                    flow.plan_desc = master.plan_memo;
                                    // rule_no joins the rule and range, giving "FIA", "FIB", "FIC"
                                    // or "MIM" for PH.
                                    flow.rule_no = begin_rule_no + begin_range_flag;
                                    flow.vip_type = vip_type;
                                    flow.begin_date = begin_date2;
                                    flow.end_date = end_date2;
                                    flow.week = week;
                                    // The flow keeps the whole pipe-joined store string with its
                                    // trailing "|", not the split branch records.
                                    flow.branch_no = branch_list;
                                    flow.amt = amt;
                                    flow.ex_amt = ex_amt;
                                    flows.Add(flow);
                                }
                                else
                                {
                                    if (clslevelarry.Length > 0)
                                    {
                                        foreach (string s in clslevelarry)
                                        {
                                            if (SISString.Str2Str(s).Trim().Length > 0)
                                            {
                                                t_pub_plan_flow flow = new t_pub_plan_flow();
                                                flow.plan_no = plan_no;
                                                flow.plan_name = sheet_name;
                                                flow.plan_desc = master.plan_memo;
                                                flow.rule_no = begin_rule_no + begin_range_flag;
                                                flow.vip_type = vip_type;
                                                flow.begin_date = begin_date2;
                                                flow.end_date = end_date2;
                                                flow.week = week;
                                                if (supcust_no == "1")
                                                {
                                                    flow.item_clsno = SISString.Str2Str(s).Trim();
                                                }
                                                else
                                                {
                                                    flow.item_brandno = SISString.Str2Str(s).Trim();
                                                }
                                                
                                                flow.branch_no = branch_list;
                                                flow.amt = amt;
                                                flow.ex_amt = ex_amt;
                                                flows.Add(flow);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region 赠品处理
                            t_pub_plan_sendext ext1 = new t_pub_plan_sendext();
                            ext1.plan_no = plan_no;
                            ext1.row_id = rowid1;
                            ext1.item_no = barcode;
                            ext1.item_flag = "I";//赠品类型I是商品
                            ext1.qty = qty;
                            sendexts.Add(ext1);
                            #endregion
                        }
                    }
                    #endregion
                }
                else if (sheet_flag == "PM")//变价促销
                {
                    #region PM 数据转换
                    // PM branch: one plan per sheet with one row_id per detail row. Each row
                    // carries a class or brand code with two prices; no gift records are produced,
                    // so sendexts stays empty for these sheets.
                    DateTime dt_now = DateTime.Now;
                    string branch_no1 = SISString.TryStr(row["branch_no"]).Trim();//单据门店
                    // clsflag is read from other3 and clslevel from the clsflag column. clsflag
                    // chooses the rule; clslevel chooses the range, the CLS1/BRAND1 name and which
                    // flow field receives the code.
                    string clsflag = SISString.TryStr(row["other3"]).Trim();//1商品类别
                    string clslevel = SISString.TryStr(row["clsflag"]).Trim();//类别级别
                    DateTime begin_date = SISString.TryDateTime(row["valid_date"], dt_now);
                    DateTime begin_date2 = SISString.TryDateTime(begin_date.ToString("yyyy-MM-dd") + " 00:00:00", dt_now);
                    DateTime end_date = SISString.TryDateTime(row["end_date"], dt_now);
                    DateTime end_date2 = SISString.TryDateTime(end_date.ToString("yyyy-MM-dd") + " 23:59:59", dt_now);
                    string week = SISString.TryStr(row["week"]).Trim();
                    string sheet_no = SISString.TryStr(row["sheet_no"]).Trim();
                    string oper_id = SISString.TryStr(row["oper_id"]).Trim();
                    string confirm_man = SISString.TryStr(row["confirm_man"]).Trim();
                    DateTime work_date = SISString.TryDateTime(row["work_date"], dt_now);
                    DateTime oper_date = SISString.TryDateTime(row["oper_date"], dt_now);
                    string branch_list = "";

                    // Same store rule as PH: "ALL" uses branch_nos, a code as long as branch_no is
                    // a single store, and anything else reads branchlist.
                    if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                    {
                        branch_list = branch_nos;
                    }
                    else
                    {
                        if (branch_no1.Length == branch_no.Length)
                        {
                            branch_list = branch_no1;
                        }
                        else
                        {
                            branch_list = SISString.TryStr(row["branchlist"]).Trim();
                        }
                        branch_list = branch_list.Replace(",", "|");
                        branch_list = branch_list + "|";
                    }

                    // clslevel is passed as the second argument, unlike PH and PW, which pass
                    // empty.
                    DataTable tmpData2 = GetSpecSheetDetail(old_sheet_no, clslevel);
                    plan_no = "";
                    if (tmpData2 != null && tmpData2.Rows.Count > 0)
                    {
                        isSuccess = true;
                        sheetNums = sheetNums + 1;
                        master = new t_pub_plan_master();
                        details.Clear();
                        detailbs.Clear();
                        branchs.Clear();
                        sendexts.Clear();
                        flows.Clear();
                        plan_no = GetPlanNo(branch_no);
                        if (plan_no == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        #region 处理门店
                        string[] brancharry = branch_list.Split('|');
                        if (brancharry.Length > 0)
                        {
                            foreach (string branchno in brancharry)
                            {
                                if (SISString.Str2Str(branchno).Trim().Length > 0)
                                {
                                    t_pub_plan_branch plan_branch = new t_pub_plan_branch();
                                    plan_branch.plan_no = plan_no;
                                    plan_branch.branch_no = branchno;
                                    branchs.Add(plan_branch);
                                }
                            }
                        }
                        if (branchs.Count == 1)
                        {
                            master.oper_branch = branchs[0].branch_no;
                        }
                        else
                        {
                            if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                            {
                                master.oper_branch = "ALL";
                            }
                            else
                            {
                                master.oper_branch = "多门店";
                            }
                        }
                        #endregion
                        #region 促销规则解析
                        // clsflag "1" gives rule DA and anything else DQ. clslevel "1" gives range
                        // C and anything else B, so clsflag "1" with clslevel "2" yields flow rule
                        // "DAB".
                        if (clsflag == "1")
                        {
                            begin_rule_no = "DA";
                        }
                        else
                        {
                            begin_rule_no = "DQ";
                        }
                        if (clslevel == "1")//商品类别类型
                        {
                            begin_range_flag = "C";
                        }
                        else
                        {
                            begin_range_flag = "B";
                        }
                        #endregion                            

                        // Unlike PH, rowid1 rises on every detail row, so each code gets its own
                        // row_id, starting at 1.
                        int rowid = 0;
                        int rowid1 = 0;
                        int ilevel = 0;

                        //促销单明细绑定
                        foreach (DataRow tmpRow2 in tmpData2.Rows)
                        {
                            //促销单明细绑定
                            string cls_code = SISString.TryStr(tmpRow2["item_no"]).Trim();
                            // old_price1 and old_price2 become T1 and R1, the detail_b value and
                            // extvalue, and the flow's amt and rate for this row.
                            decimal price1 = SISString.TryDec(tmpRow2["old_price1"], 0);
                            decimal price2 = SISString.TryDec(tmpRow2["old_price2"], 0);
                            string vip_type = "无";
                            rowid++;
                            ilevel++;
                            rowid1++;
                            // The master is filled once, from the first row, because every header
                            // field is the same for the whole sheet.
                            if (rowid == 1)
                            {
                                #region 主表绑定                            
                                master.plan_no = plan_no;
                                master.rule_no = begin_rule_no;//单据规则
                                master.range_flag = begin_range_flag;//单据范围
                                master.begin_date = begin_date2;
                                master.end_date = end_date2;
                                master.vip_type = vip_type;
                                master.week = week;
                                master.approve_flag = "1";//已审批状态
                                master.confirm_man = confirm_man;
                                master.confirm_date = work_date;
                                master.plan_memo = "原促销单号：" + sheet_no;
                                // PM uses the sheet_name argument as the plan name rather than a
                                // fixed label.
                                master.plan_name = sheet_name;
                                master.oper_man = oper_id;
                                master.oper_date = oper_date;
                                master.card_limit = "0";                                    
                                #endregion
                            }
                            #region  明细参数
                            // Each row adds three parameters under its own row_id: T1, R1, and
                            // CLS1 or BRAND1 with the code. The names restart at 1 on every row
                            // because the row_id keeps them apart.
                            t_pub_plan_detail item11 = new t_pub_plan_detail();
                            item11.plan_no = plan_no;
                            item11.row_id = rowid1;
                            item11.rule_para = "T1";
                            item11.rule_val = price1.ToString("#0.00");
                            details.Add(item11);

                            t_pub_plan_detail item12 = new t_pub_plan_detail();
                            item12.plan_no = plan_no;
                            item12.row_id = rowid1;
                            item12.rule_para = "R1";
                            item12.rule_val = price2.ToString("#0.00");
                            details.Add(item12);
                            
                            t_pub_plan_detail item13 = new t_pub_plan_detail();
                            item13.plan_no = plan_no;
                            item13.row_id = rowid1;                              
                            if (clslevel == "1")
                            {
                                item13.rule_para = "CLS1";
                            }
                            else
                            {
                                item13.rule_para = "BRAND1";
                            }                                
                            item13.rule_val = cls_code;
                            details.Add(item13);
                            #endregion

                            #region 促销单据参数
                            // One detail_b record per row, with the code as item_no and the
                            // sheet-wide range.
                            t_pub_plan_detail_b detailb1 = new t_pub_plan_detail_b();
                            detailb1.plan_no = plan_no;
                            detailb1.row_id = rowid1;
                            detailb1.item_no = cls_code;
                            detailb1.range_flag = begin_range_flag;
                            detailb1.value = price1;
                            detailb1.extvalue = price2;
                            detailbs.Add(detailb1);

                            #endregion

                            #region 促销单据专场信息保存
                            // One flow per row: amt holds price1 and rate holds price2, and ex_amt
                            // is left unset.
                            t_pub_plan_flow flow = new t_pub_plan_flow();
                            flow.plan_no = plan_no;
                            flow.plan_name = sheet_name;
                            flow.plan_desc = master.plan_memo;
                            flow.rule_no = begin_rule_no + begin_range_flag;
                            flow.vip_type = vip_type;
                            flow.begin_date = begin_date2;
                            flow.end_date = end_date2;
                            flow.week = week;
                            flow.branch_no = branch_list;
                            flow.amt = price1;
                            flow.rate = price2;
                            // clslevel "1" puts the code in item_clsno; any other level puts it in
                            // item_brandno.
                            if (clslevel == "1")
                            {
                                flow.item_clsno = cls_code;
                            }
                            else
                            {
                                flow.item_brandno = cls_code;
                            }
                            flows.Add(flow);
                            #endregion
                        }
                    }
                    #endregion
                }
                else if (sheet_flag == "PW")//次品处理
                {
                    #region PW 数据转换
                    // PW branch: one plan per sheet under row_id 1. It holds a single rate
                    // parameter, and each detail row other than "NONE" adds an exchange item.
                    DateTime dt_now = DateTime.Now;
                    string branch_no1 = SISString.TryStr(row["branch_no"]).Trim();//单据门店                        
                    DateTime begin_date = SISString.TryDateTime(row["valid_date"], dt_now);
                    DateTime begin_date2 = SISString.TryDateTime(begin_date.ToString("yyyy-MM-dd") + " 00:00:00", dt_now);
                    DateTime end_date = SISString.TryDateTime(row["end_date"], dt_now);
                    DateTime end_date2 = SISString.TryDateTime(end_date.ToString("yyyy-MM-dd") + " 23:59:59", dt_now);
                    string week = SISString.TryStr(row["week"]).Trim();
                    string sheet_no = SISString.TryStr(row["sheet_no"]).Trim();
                    string other1 = SISString.TryStr(row["other1"]).Trim();//1 为新券，0为旧券；
                    // other2 is written as the R1 parameter, the detail_b value and the flow rate.
                    decimal other2 = SISString.TryDec(row["other2"], 0); //折扣 
                    string oper_id = SISString.TryStr(row["oper_id"]).Trim();
                    string confirm_man = SISString.TryStr(row["confirm_man"]).Trim();
                    DateTime work_date = SISString.TryDateTime(row["work_date"], dt_now);
                    DateTime oper_date = SISString.TryDateTime(row["oper_date"], dt_now);
                    // other1 "1" maps to vip_type "Y" and any other value to "无". The mapped value
                    // is used on both the master and the flow.
                    if (other1 == "1")
                    {
                        other1 = "Y";
                    }
                    else
                    {
                        other1 = "无";
                    }
                    string branch_list = "";

                    // Same store rule as PH and PM.
                    if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                    {
                        branch_list = branch_nos;
                    }
                    else
                    {
                        if (branch_no1.Length == branch_no.Length)
                        {
                            branch_list = branch_no1;
                        }
                        else
                        {
                            branch_list = SISString.TryStr(row["branchlist"]).Trim();
                        }
                        branch_list = branch_list.Replace(",", "|");
                        branch_list = branch_list + "|";
                    }

                    // PW passes an empty second argument, like PH.
                    DataTable tmpData2 = GetSpecSheetDetail(old_sheet_no, "");
                    plan_no = "";
                    if (tmpData2 != null && tmpData2.Rows.Count > 0)
                    {
                        isSuccess = true;
                        sheetNums = sheetNums + 1;
                        master = new t_pub_plan_master();
                        details.Clear();
                        detailbs.Clear();
                        branchs.Clear();
                        sendexts.Clear();
                        flows.Clear();
                        plan_no = GetPlanNo(branch_no);
                        if (plan_no == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        #region 处理门店
                        string[] brancharry = branch_list.Split('|');
                        if (brancharry.Length > 0)
                        {
                            foreach (string branchno in brancharry)
                            {
                                if (SISString.Str2Str(branchno).Trim().Length > 0)
                                {
                                    t_pub_plan_branch plan_branch = new t_pub_plan_branch();
                                    plan_branch.plan_no = plan_no;
                                    plan_branch.branch_no = branchno;
                                    branchs.Add(plan_branch);
                                }
                            }
                        }
                        if (branchs.Count == 1)
                        {
                            master.oper_branch = branchs[0].branch_no;
                        }
                        else
                        {
                            if (branch_no1.Length > 0 && branch_no1.ToUpper() == "ALL")
                            {
                                master.oper_branch = "ALL";
                            }
                            else
                            {
                                master.oper_branch = "多门店";
                            }
                        }
                        #endregion
                        #region 促销规则解析
                        // PW always uses rule DD over range A, so flow.rule_no is "DDA".
                        begin_rule_no = "DD";
                        begin_range_flag = "A";
                        #endregion

                        // rowid1 is raised only on the first row, so all PW records share row_id
                        // 1. ilevel numbers only the rows that are not "NONE".
                        int rowid = 0;
                        int rowid1 = 0;
                        int ilevel = 0;

                        //促销单明细绑定
                        foreach (DataRow tmpRow2 in tmpData2.Rows)
                        {
                            //促销单明细绑定
                            string barcode = SISString.TryStr(tmpRow2["item_no"]).Trim();                                
                            rowid++;
                            if (rowid == 1)
                            {
                                // rowid1 becomes 1 here and stays 1 for the rest of the sheet.
                                rowid1++;
                                #region 主表绑定
                                master.plan_no = plan_no;
                                master.rule_no = begin_rule_no;//单据规则
                                master.range_flag = begin_range_flag;//单据范围
                                master.begin_date = begin_date2;
                                master.end_date = end_date2;
                                // vip_type comes from the mapped other1 rather than a fixed "无".
                                master.vip_type = other1;
                                master.week = week;
                                master.approve_flag = "1";//已审批状态
                                master.confirm_man = confirm_man;
                                master.confirm_date = work_date;
                                master.plan_memo = "原促销单号：" + sheet_no;
                                master.plan_name = sheet_name;
                                master.oper_man = oper_id;
                                master.oper_date = oper_date;
                                master.card_limit = "0";
                                #endregion
                            }
                            #region 促销单明细
                            // R1 is added once per sheet, not once per row.
                            if (rowid == 1)
                            {
                                t_pub_plan_detail item12 = new t_pub_plan_detail();
                                item12.plan_no = plan_no;
                                item12.row_id = rowid1;
                                item12.rule_para = "R1";
                                item12.rule_val = other2.ToString("#0.00");
                                details.Add(item12);
                            }
                            // A row whose item_no is "NONE" in any letter case adds no EXT
                            // parameter and no gift. ilevel counts only the other rows, so rows
                            // "NONE", "X1", "X2" give EXT1=X1 and EXT2=X2.
                            if (barcode.ToUpper() != "NONE")
                            {
                                ilevel++;
                                t_pub_plan_detail item13 = new t_pub_plan_detail();
                                item13.plan_no = plan_no;
                                item13.row_id = rowid1;
                                item13.rule_para = "EXT"+ilevel.ToString();
                                item13.rule_val = barcode;
                                details.Add(item13);
                            }
                            #endregion                                                                                              

                            #region 促销单据参数
                            // A single store-wide detail_b record with an empty item_no; only
                            // value is set, and extvalue is left unset.
                            if (rowid == 1)
                            {
                                t_pub_plan_detail_b detailb1 = new t_pub_plan_detail_b();
                                detailb1.plan_no = plan_no;
                                detailb1.row_id = rowid1;
                                detailb1.item_no = "";
                                detailb1.range_flag = begin_range_flag;
                                detailb1.value = other2;
                                detailbs.Add(detailb1);
                            }
                            #endregion

                            #region 促销单据专场信息保存
                            // A single flow per sheet carrying other2 as rate; amt and ex_amt are
                            // not set.
                            if (rowid == 1)
                            {
                                t_pub_plan_flow flow = new t_pub_plan_flow();
                                flow.plan_no = plan_no;
                                flow.plan_name = sheet_name;
                                flow.plan_desc = master.plan_memo;
                                flow.rule_no = begin_rule_no + begin_range_flag;
                                flow.vip_type = other1;
                                flow.begin_date = begin_date2;
                                flow.end_date = end_date2;
                                flow.week = week;
                                flow.branch_no = branch_list;
                                flow.rate = other2 ;
                                flows.Add(flow);
                            }
                            #endregion

                            #region 赠品处理
                            // The same "NONE" test as for the EXT parameters, so each EXTn has a
                            // matching gift record of type E. qty is left unset.
                            if (barcode.ToUpper() != "NONE")
                            {
                                t_pub_plan_sendext ext1 = new t_pub_plan_sendext();
                                ext1.plan_no = plan_no;
                                ext1.row_id = rowid1;
                                ext1.item_no = barcode;
                                ext1.item_flag = "E";//兑换赠品类型
                                sendexts.Add(ext1);
                            }
                            #endregion
                        }
                    }
                    #endregion
                }
                else if (sheet_flag == "PZ")//买赠买折(多条在一起)
                {
                    #region PZ 数据转换
                    // PZ branch: one plan for the header's single store. Each detail row becomes
                    // its own row_id with a sale amount, a discount amount and an optional class,
                    // brand or item code.
                    DateTime dt_now = DateTime.Now;
                    string branch_no1 = SISString.TryStr(row["branch_no"]).Trim();//单据门店                        
                    DateTime begin_date = SISString.TryDateTime(row["start_date"], dt_now);
                    // PZ reads its start day from start_date instead of valid_date. Both days are
                    // widened to 00:00:00 and 23:59:59 as in the other types.
                    DateTime begin_date2 = SISString.TryDateTime(begin_date.ToString("yyyy-MM-dd") + " 00:00:00", dt_now);
                    DateTime end_date = SISString.TryDateTime(row["end_date"], dt_now);
                    DateTime end_date2 = SISString.TryDateTime(end_date.ToString("yyyy-MM-dd") + " 23:59:59", dt_now);
                    string week = SISString.TryStr(row["week"]).Trim();
                    string sheet_no = SISString.TryStr(row["sheet_no"]).Trim();
                    string other_rule = SISString.TryStr(row["end_time"]).Trim();//会员规则
                    string multiple_flag = SISString.TryStr(row["begin_time"]).Trim();//赠品倍数促销
                    // gift_item, gift_qty, gift_enddate and gift_startdate go to the master's
                    // oper_man, confirm_man, confirm_date and oper_date. They take the place of
                    // the oper_id, confirm_man, work_date and oper_date columns used by the other
                    // types.
                    string gift_item = SISString.TryStr(row["gift_item"]).Trim();//赠品促销经办人
                    string gift_qty = SISString.TryStr(row["gift_qty"]).Trim();//赠品促销审批人
                    DateTime gift_enddate = SISString.TryDateTime(row["gift_enddate"], dt_now);//赠品促销修改日期
                    DateTime gift_startdate = SISString.TryDateTime(row["gift_startdate"], dt_now);
                    // clsflag is used both as the detail lookup argument and to choose the range
                    // below.
                    string clsflag = SISString.TryStr(row["clsflag"], "");

                    // The "%" value read from end_time becomes vip_type "无". Any other value is
                    // copied to the master and the flows as it stands.
                    if (other_rule == "%")
                    {
                        other_rule = "无";
                    }
                    // PZ never uses branch_nos or branchlist. The sheet's own store plus "|"
                    // becomes the flow store string, and an "ALL" store stays as that literal
                    // code.
                    string branch_list = branch_no1 + "|";

                    DataTable tmpData2 = GetSpecSheetDetail(old_sheet_no, clsflag);
                    plan_no = "";
                    if (tmpData2 != null && tmpData2.Rows.Count > 0)
                    {
                        isSuccess = true;
                        sheetNums = sheetNums + 1;
                        master = new t_pub_plan_master();
                        details.Clear();
                        detailbs.Clear();
                        branchs.Clear();
                        sendexts.Clear();
                        flows.Clear();
                        plan_no = GetPlanNo(branch_no);
                        if (plan_no == "")
                        {
                            errMsg = "转换" + sheet_name + " 出错：获取新通用促销方案单号失败！";
                            return;
                        }
                        #region 处理门店
                        // Exactly one branch record is added, so oper_branch is simply the
                        // header's store code.
                        t_pub_plan_branch plan_branch = new t_pub_plan_branch();
                        plan_branch.plan_no = plan_no;
                        plan_branch.branch_no = branch_no1;
                        branchs.Add(plan_branch);

                        master.oper_branch = branch_no1;
                        #endregion
                        #region 促销规则解析
                        // The rule is always FR. clsflag "ALL" gives range A, "E" gives C, "F"
                        // gives B, and anything else, including empty, gives I. The checks are
                        // case-sensitive, so clsflag "E" yields flow rule "FRC".
                        begin_rule_no = "FR"; 
                        if (clsflag == "ALL")
                        {
                            begin_range_flag = "A";
                        }
                        else if (clsflag == "E")
                        {
                            begin_range_flag = "C";
                        }
                        else if (clsflag == "F")
                        {
                            begin_range_flag = "B";
                        }
                        else
                        {
                            begin_range_flag = "I";
                        }
                            
                        #endregion

                        // As in PM, every detail row gets its own row_id through rowid1, while
                        // rowid only marks the first row for the master.
                        int rowid = 0;//针对表头单独处理
                        int rowid1 = 0;

                        //促销单明细绑定
                        foreach (DataRow tmpRow2 in tmpData2.Rows)
                        {
                            //促销单明细绑定
                            string cls = SISString.TryStr(tmpRow2["item_cls"]).Trim();
                            // sale_money becomes T1, the detail_b value and the flow amt;
                            // dis_money becomes R1, the detail_b extvalue and the flow ex_amt.
                            decimal dismoney=SISString.TryDec(tmpRow2["dis_money"], 0);;
                            decimal salemoney=SISString.TryDec(tmpRow2["sale_money"],0);
                            rowid++;
                            rowid1++;
                            if (rowid == 1)
                            {
                                #region 主表绑定                                    
                                master.plan_no = plan_no;
                                master.rule_no = begin_rule_no;//单据规则
                                master.range_flag = begin_range_flag;//单据范围
                                master.begin_date = begin_date2;
                                master.end_date = end_date2;
                                master.vip_type = other_rule;
                                master.week = week;
                                master.approve_flag = "1";//已审批状态
                                master.confirm_man = gift_qty;
                                master.confirm_date = gift_enddate;
                                master.plan_memo = "原促销单号：" + sheet_no;
                                master.plan_name = sheet_name;
                                master.oper_man = gift_item;
                                master.oper_date = gift_startdate;
                                master.card_limit = "0";
                                // Multiple_Flag is set only by PZ and comes from the begin_time
                                // column.
                                master.Multiple_Flag = multiple_flag;
                                #endregion
                            }
                            #region  参数
                            t_pub_plan_detail item11 = new t_pub_plan_detail();
                            item11.plan_no = plan_no;
                            item11.row_id = rowid1;
                            item11.rule_para = "T1";
                            item11.rule_val = salemoney.ToString("#0.00");
                            details.Add(item11);

                            t_pub_plan_detail item12 = new t_pub_plan_detail();
                            item12.plan_no = plan_no;
                            item12.row_id = rowid1;
                            item12.rule_para = "R1";
                            item12.rule_val = dismoney.ToString("#0.00");
                            details.Add(item12);
                            
                            if (cls.ToUpper() != "ALL")
                            {
                                t_pub_plan_detail item13 = new t_pub_plan_detail();
                                item13.plan_no = plan_no;
                                item13.row_id = rowid1;                                    
                                if (begin_range_flag == "C")
                                {
                                    item13.rule_para = "CLS1";
                                }
                                else if (begin_range_flag == "B")
                                {
                                    item13.rule_para = "BRAND1";
                                }
                                else
                                {
                                    item13.rule_para = "ITEM1";
                                }
                                item13.rule_val = cls;
                                details.Add(item13);
                            }
                            #endregion

                            #region 促销单据参数
                            t_pub_plan_detail_b detailb1 = new t_pub_plan_detail_b();
                            detailb1.plan_no = plan_no;
                            detailb1.row_id = rowid1;
                            // The same "ALL" test gives an empty item_no, so a store-wide row's
                            // detail_b record names no item.
                            if (cls.ToUpper() == "ALL")
                            {
                                detailb1.item_no = "";
                            }
                            else
                            {
                                detailb1.item_no = cls;
                            }
                            detailb1.range_flag = begin_range_flag;
                            detailb1.value = salemoney;
                            detailb1.extvalue = dismoney;
                            detailbs.Add(detailb1);
                            #endregion

                            #region 促销单据专场信息保存
                            t_pub_plan_flow flow = new t_pub_plan_flow();
                            flow.plan_no = plan_no;
                            flow.plan_name = sheet_name;
                            flow.plan_desc = master.plan_memo;
                            flow.rule_no = begin_rule_no + begin_range_flag;
                            flow.vip_type = other_rule;
                            flow.begin_date = begin_date2;
                            flow.end_date = end_date2;
                            flow.week = week;
                            flow.branch_no = branch_list;
                            flow.amt = salemoney;
                            flow.ex_amt =dismoney ;
                            if (begin_range_flag == "C")
                            {
                                 flow.item_clsno = cls;
                            }
                            else if (begin_range_flag == "B")
                            {
                                 flow.item_brandno = cls;
                            }
                            else
                            {
                                 flow.item_no = cls;
                            }
                            flows.Add(flow);
                            #endregion
                        }
                    }
                    #endregion
                }
                #endregion

                #region 保存到促销服务
                // Saving happens once per header row, inside the loop, so each sheet is handed
                // over as soon as it is built. Only exceptions thrown by SaveConvertProm are
                // caught here.
                try
                {
                    // Header rows with no detail rows, or with an unhandled sheet_flag, reach this
                    // point with isSuccess false and are skipped.
                    if (isSuccess)
                    {
                        SaveConvertProm(master, details, detailbs, branchs, sendexts, flows);
                    }
                }
                catch (Exception err)
                {
                    // The exception message goes to errMsg and the run stops. Sheets saved earlier
                    // stay saved, and sheetNums still includes the sheet that failed.
                    errMsg = "数据转换失败：" + err.Message;
                    return;
                }
                #endregion
            }
        }
        #endregion
    }
}
