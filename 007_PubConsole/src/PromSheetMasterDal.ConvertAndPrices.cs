/*
 * Saves a complete promotion plan (master row plus detail, branch, flow, detail_b and
 * sales-condition rows) inside one SQL transaction, and generates plan numbers. It also answers
 * lookups used while entering promotion items: current discount or special-price promotions for an
 * item, stock quantities, branch sale and cost prices, an item's sales history, combination items
 * and a stored QR code image. Queries run through SpCont.SParam.dbHelper or _helper. Some build
 * SQL with SqlParameter objects; others concatenate text, passing quoted values through QuoteSql.
 * Several methods switch between prefix matching on branch_no (left(branch_no, len)) and exact
 * matching, depending on whether a product id is found in a fixed list string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PubConsole
{
    /// <summary>
    /// 数据库访问类:t_pub_plan_master、t_pub_plan_detail、t_pub_plan_branch、t_pub_plan_sendext、t_pub_plan_flow
    /// 主表、明细表、范围表、销售条件表、审批流程表
    /// </summary>
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        #region 保存整个活动信息

        /// <summary>
        /// 保存促销方案，在事务中保存
        /// </summary>
        /// <param name="master"></param>
        /// <param name="detailList"></param>
        /// <param name="branchList"></param>
        /// <param name="extList"></param>
        /// <param name="flowList"></param>
        private void SaveConvertProm(t_pub_plan_master master,
                                     List<t_pub_plan_detail> detailList,List<t_pub_plan_detail_b> detailList_b
            , List<t_pub_plan_branch> branchList
            , List<t_pub_plan_sendext> extList
            , List<t_pub_plan_flow> flowList)
        {
            // The transaction is opened before any SQL is built. Every insert below passes tx, so
            // the whole plan is either committed together or rolled back together.
            var tx = SpCont.SParam.dbHelper.BeginSQLTrans();
            try
            {
                #region 保存主表信息
                // The master row uses index 0 and each child list numbers its rows from 1. The
                // same index goes to both GetInsertSql and GetInsertParamete, so a row's statement
                // and its parameters are built as a matching pair.
                string masterSql = GetInsertSql(master, 0);
                string detailSql;
                string branchSql;
                string extSql;
                string flowSql, detailSql_b;
                SqlParameter[] masterPara = GetInsertParamete(master, 0);

                #region 保存明细表信息

                // Each child row's INSERT is appended to one text batch, separated by CRLF, and
                // its parameters go into one list. The batch is executed once the parameter count
                // reaches 1500, which keeps each request under SQL Server's 2100-parameter limit.
                // The check runs only after a whole row is added. For example, with 40 parameters
                // per row, 37 rows give 1480 and the 38th gives 1520, which triggers the flush.
                List<SqlParameter> detailPara = new List<SqlParameter>();
                int detailParaCount = 1, iSql = 0;
                detailSql = "";
                //准备明细表插入SQL语句
                foreach (t_pub_plan_detail detail in detailList)
                {
                    detailSql += GetInsertSql(detail, detailParaCount) + "\r\n";
                    foreach (SqlParameter para in GetInsertParamete(detail, detailParaCount))
                    {
                        detailPara.Add(para);
                        iSql++;
                    }
                    // The row index is not reset when a batch is flushed, so rows in later batches
                    // keep numbering on from earlier ones.
                    detailParaCount++;
                    //执行明细插入操作，考虑控制在1500个参数以内
                    if (iSql >= 1500)
                    {
                        // The master INSERT runs just once, ahead of the first detail batch, and
                        // masterSql is then cleared. This makes sure the check after the loop does
                        // not insert the master a second time.
                        if (!string.IsNullOrEmpty(masterSql))
                        {
                            SpCont.SParam.dbHelper.ExecuteSql(masterSql, masterPara, tx);
                        }
                        SpCont.SParam.dbHelper.ExecuteSqlEx(detailSql, detailPara, tx);
                        masterSql = string.Empty;
                        detailSql = string.Empty;
                        detailPara.Clear();
                        iSql = 0;
                    }
                }

                // This path is reached when no flush happened, because detailList was empty or
                // held fewer than 1500 parameters. The master is still inserted before the
                // remaining detail rows.
                if (!string.IsNullOrEmpty(masterSql))
                {
                    SpCont.SParam.dbHelper.ExecuteSql(masterSql, masterPara, tx);
                }

                // Runs the leftover rows after the last flush; an empty list leaves detailSql
                // empty, so nothing is executed.
                if (!string.IsNullOrEmpty(detailSql))
                {
                    SpCont.SParam.dbHelper.ExecuteSqlEx(detailSql, detailPara, tx);
                }
                #endregion
                #region 保存分店表信息

                List<SqlParameter> branchPara = new List<SqlParameter>();
                int branchParaCount = 1;
                // The shared iSql counter is reset for each list. Branch, flow, detail_b and
                // sales-condition rows all follow the same batching pattern as the details, but
                // there is no master step.
                iSql = 0;
                branchSql = "";
                //准备分店插入SQL语句
                foreach (t_pub_plan_branch branch in branchList)
                {
                    branchSql += GetInsertSql(branch, branchParaCount) + "\r\n";
                    foreach (SqlParameter para in GetInsertParamete(branch, branchParaCount))
                    {
                        branchPara.Add(para);
                        iSql++;
                    }
                    branchParaCount++;
                    //执行明细插入操作，考虑控制在1500个参数以内
                    if (iSql >= 1500)
                    {
                        SpCont.SParam.dbHelper.ExecuteSqlEx(branchSql, branchPara, tx);
                        branchSql = string.Empty;
                        branchPara.Clear();
                        iSql = 0;
                    }
                }

                if (!string.IsNullOrEmpty(branchSql))
                {
                    SpCont.SParam.dbHelper.ExecuteSqlEx(branchSql, branchPara, tx);
                }
                #endregion
                #region 保存流程信息

                List<SqlParameter> flowPara = new List<SqlParameter>();
                int flowParaCount = 1;
                iSql = 0;
                flowSql = "";
                //准备流程插入SQL语句
                foreach (t_pub_plan_flow flow in flowList)
                {
                    flowSql += GetInsertSql(flow, flowParaCount) + "\r\n";
                    foreach (SqlParameter para in GetInsertParamete(flow, flowParaCount))
                    {
                        flowPara.Add(para);
                        iSql++;
                    }
                    flowParaCount++;
                    //执行明细插入操作，考虑控制在1500个参数以内
                    if (iSql >= 1500)
                    {
                        SpCont.SParam.dbHelper.ExecuteSqlEx(flowSql, flowPara, tx);
                        flowSql = string.Empty;
                        flowPara.Clear();
                        iSql = 0;
                    }
                }

                if (!string.IsNullOrEmpty(flowSql))
                {
                    SpCont.SParam.dbHelper.ExecuteSqlEx(flowSql, flowPara, tx);
                }
                #endregion

                #region 保存明细表_b信息

                // Detail_b rows are inserted after the flow rows. The full order is master,
                // detail, branch, flow, detail_b, then sales conditions.
                List<SqlParameter> detailPara_b = new List<SqlParameter>();
                int detailParaCount_b = 1;
                iSql = 0;
                detailSql_b = "";
                //准备明细表插入SQL语句
                foreach (t_pub_plan_detail_b detail in detailList_b)
                {
                    detailSql_b += GetInsertSql(detail, detailParaCount_b) + "\r\n";
                    foreach (SqlParameter para in GetInsertParamete(detail, detailParaCount_b))
                    {
                        detailPara_b.Add(para);
                        iSql++;
                    }
                    detailParaCount_b++;
                    //执行明细插入操作，考虑控制在1500个参数以内
                    if (iSql >= 1500)
                    {
                        SpCont.SParam.dbHelper.ExecuteSqlEx(detailSql_b, detailPara_b, tx);
                        detailSql_b = string.Empty;
                        detailPara_b.Clear();
                        iSql = 0;
                    }
                }
                if (!string.IsNullOrEmpty(detailSql_b))
                {
                    SpCont.SParam.dbHelper.ExecuteSqlEx(detailSql_b, detailPara_b, tx);
                }
                #endregion
                #region  保存交叉销售条件
                List<SqlParameter> extPara = new List<SqlParameter>();
                int extParaCount = 1;
                iSql = 0;
                extSql = "";
                //准备销售条件插入SQL语句
                foreach (t_pub_plan_sendext ext in extList)
                {
                    extSql += GetInsertSql(ext, extParaCount) + "\r\n";
                    foreach (SqlParameter para in GetInsertParamete(ext, extParaCount))
                    {
                        extPara.Add(para);
                        iSql++;
                    }
                    extParaCount++;
                    //执行明细插入操作，考虑控制在1500个参数以内
                    if (iSql >= 1500)
                    {
                        SpCont.SParam.dbHelper.ExecuteSqlEx(extSql, extPara, tx);
                        extSql = string.Empty;
                        extPara.Clear();
                        iSql = 0;
                    }
                }
                if (!string.IsNullOrEmpty(extSql))
                {
                    SpCont.SParam.dbHelper.ExecuteSqlEx(extSql, extPara, tx);
                }
                #endregion

                // Commit happens only after all six groups have been written.
                tx.Commit();
                #endregion
            }
            catch (Exception ex)
            {
                // A failure in any batch rolls back everything written so far, including the
                // master row and any earlier batches. The exception is then rethrown to the
                // caller.
                tx.Rollback();
                throw ex;
            }
        }
        #endregion
        #region PromSheet服务相关

        #region 获取促销计划编号
        /// <summary>
        /// Builds a plan number as "PS" + branch_no + server date as yyMMdd + a four-digit
        /// sequence. It continues from the highest existing number that GetMaxPlanNo returns for
        /// that branch and date.
        /// </summary>
        private string GetPlanNo(string branch_no)
        {
            string planNo = "";

            string categoryCode;
            GCommonBll myBll = new GCommonBll(SpCont.SParam.dbHelper); //新建新公用的Bll
            // The date part comes from the database server's clock through GCommonBll, not from
            // the local machine's clock.
            categoryCode = myBll.GetServerTime().ToString("yyMMdd");

            planNo = SISString.Str2Str(GetMaxPlanNo(branch_no, categoryCode));

            // No existing plan for this branch and day, so the sequence starts at 0001.
            if (planNo == "")
            {
                planNo = "PS" + branch_no + categoryCode + "0001";
            }
            else
            {
                // Keeps everything except the last four characters and increments them. For
                // example, "PS01" + date + "0007" becomes "PS01" + date + "0008". After 9999 the
                // formatted suffix becomes "10000", which is five digits.
                planNo = planNo.Substring(0, planNo.Length - 4) + (Convert.ToInt16((SISString.Right(planNo, 4))) + 1).ToString("0000");
            }

            return planNo;
        }
        #endregion


        /// <summary>
        /// 排序指定的表
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        private DataTable SortByCol(DataTable dt, string colName)
        {
            // This sets the sort on the caller's table's DefaultView, so that table's view stays
            // sorted afterwards. ToTable then returns a new DataTable holding the rows in
            // ascending colName order.
            dt.DefaultView.Sort = colName + " asc ";
            return dt.DefaultView.ToTable();
        }

        #endregion
        #region 门店权限

        /// <summary>
        /// Calls the stored procedure pr_pub_get_item_spec_inprice, if it exists, to get a
        /// purchase-price promotion for an item across the given branches and date range. Its two
        /// output parameters come back through return_info and result, and the first row's
        /// spe_price comes back through spec_price.
        /// </summary>
        public void GetPromInPriceRemind(string branch_list, string item_no, DateTime begin_date, DateTime end_date, ref string return_info, ref int result, ref decimal spec_price)
        {
            DataTable dt = new DataTable();
            // -1 in spec_price means no special price was found. It stays -1 when the procedure is
            // missing or returns no rows.
            spec_price = -1;
            // Type "P" checks for a stored procedure. When it is missing, result is 0 and
            // return_info is empty, so callers see a neutral answer.
            if (SpCont.SParam.dbHelper.DbObjectExists("pr_pub_get_item_spec_inprice", "P"))
            {
                SqlParameter SpeBoard = new SqlParameter("@return_info", SqlDbType.VarChar, 300);
                SpeBoard.Direction = ParameterDirection.Output;

                SqlParameter SpeFind = new SqlParameter("@result", SqlDbType.Int);
                SpeFind.Direction = ParameterDirection.Output;

                string sql = "pr_pub_get_item_spec_inprice";
                SqlParameter[] Myparam = new[]
                {
                    new SqlParameter("@branch_list", branch_list),
                    new SqlParameter("@item_no", item_no), 
                    new SqlParameter("@begin_date", begin_date),
                    new SqlParameter("@end_date", end_date),SpeBoard,SpeFind
                };
                spec_price = -1;
                dt = SpCont.SParam.dbHelper.GetData(sql, Myparam, true);
                // Only the first returned row is used for spec_price.
                if (dt != null && dt.Rows.Count > 0)
                {
                    spec_price = SISString.TryDec(dt.Rows[0]["spe_price"]);
                }
                // Output parameter values are read only after GetData has run the procedure.
                return_info = SISString.TryStr(SpeBoard.Value);
                result = SISString.TryInt(SpeFind.Value);
            }
            else
            {
                result = 0;
                return_info = string.Empty;
            }
        }

        /// <summary>
        /// 判断当前是否存在折扣类促销，如果是，返回折扣信息
        /// </summary>
        /// <param name="branch_list"></param>
        /// <param name="item_no"></param>
        /// <param name="specInfo"></param>
        public void GetCurDDPrice(string branch_list, string item_no, DateTime begin_date, out string specInfo)
        {
            specInfo = "";
            DataTable dt = new DataTable();
            // Finds approved plans with range_flag 'I' and rule DD, DA or DQ whose date span
            // includes begin_date and that list this item. A branch matches when its branch_no
            // occurs anywhere inside the branch_list text (charindex > 0). DISTINCT removes
            // duplicate rows that come from the three-table join.
            string sSql = @"SELECT distinct  b.plan_no,b.rule_no,vip_type=isnull(b.vip_type,''),b.begin_date,b.end_date,a.value,a.extvalue 
                               FROM t_pub_plan_detail_b a with(nolock), t_pub_plan_master b with(nolock), t_pub_plan_branch c with(nolock) 
                               WHERE a.item_no = @item_no AND charindex(c.branch_no , @branch_list) > 0 
                               AND b.begin_date <=  @begin_date 
                               AND b.end_date   >= @begin_date 
                               and b.range_flag='I'
                               AND b.rule_no In ('DD','DA','DQ')
					           AND b.plan_no = a.plan_no
					           AND c.plan_no = a.plan_no
					           and b.approve_flag = '1'";
            SqlParameter[] pra = new[]
                                     {new SqlParameter("@branch_list", SqlDbType.VarChar), new SqlParameter("@begin_date", SqlDbType.VarChar), new SqlParameter("@item_no", SqlDbType.VarChar)
                                     };
            pra[0].Value = branch_list;
            pra[1].Value = begin_date;
            pra[2].Value = item_no;
            dt = SpCont.SParam.dbHelper.GetData(sSql, pra);
            // When no promotion matches, specInfo stays empty, and that is the value the caller
            // receives.
            if (dt != null && dt.Rows.Count > 0)
            {
                specInfo = "商品[" + item_no + "]，正在促销中，促销信息如下：";
                foreach (DataRow dr in dt.Rows)
                {
                    string ruleNo = SISString.TryStr(dr["rule_no"]).Trim();
                    decimal dec1 = SISString.TryDec(dr["value"]);
                    decimal dec2 = SISString.TryDec(dr["extvalue"]);
                    string sParam = string.Empty;
                    // How value and extvalue are read depends on the rule. DQ: value is the
                    // quantity threshold and extvalue the discount. DD: value is the discount.
                    // Otherwise: value is the amount threshold and extvalue the discount.
                    if (ruleNo == "DQ")
                    {
                        ruleNo = "件数折扣";
                        sParam = "买满数量：" + dec1.ToString("0.00") + "，";
                        sParam = sParam + "折扣：" + dec2.ToString("0.00") + "，";
                    }
                    else if (ruleNo == "DD")
                    {
                        ruleNo = "直接折扣";
                        sParam = sParam + "折扣：" + dec1.ToString("0.00") + "，";
                    }
                    else
                    {
                        // The query only returns DD, DA or DQ rows, so this branch handles DA.
                        ruleNo = "满金额折扣";
                        sParam = "买满金额：" + dec1.ToString("0.00") + "元，";
                        sParam = sParam + "折扣：" + dec2.ToString("0.00") + "，";
                    }
                    string plan_no = SISString.TryStr(dr["plan_no"]).Trim();
                    ruleNo = ruleNo + "[" + plan_no + "]，" + sParam;
                    DateTime? begDate = SISString.TryDateTime(dr["begin_date"]);
                    DateTime? endDate = SISString.TryDateTime(dr["end_date"]);
                    string dateInfo = "";
                    // The date range line is added only when both dates convert. Otherwise the
                    // entry is listed without dates.
                    if (begDate.HasValue && endDate.HasValue)
                    {
                        var dt1 = Convert.ToDateTime(begDate);
                        var dt2 = Convert.ToDateTime(endDate);
                        dateInfo = "\r\n起止日期：" + dt1.ToString("yyyy-MM-dd") + " ~ " + dt2.ToString("yyyy-MM-dd");
                    }

                    // Each promotion is appended on its own line after the header, and the text
                    // ends with a question asking whether to keep entering the item.
                    specInfo = specInfo + "\r\n" + ruleNo + dateInfo;
                }
                specInfo = specInfo + "\r\n\r\n是否继续录入此商品？";
            }

        }
        /// <summary>
        /// 判断当前是否存在非门店关联促销类促销，如果是，返回促销信息
        /// </summary>
        /// <param name="branch_list"></param>
        /// <param name="item_no"></param>
        /// <param name="specInfo"></param>
        public void GetCurSpecPrice(string branch_list, string item_no, DateTime begin_date, out string specInfo)
        {
            specInfo = "";
            try
            {
                DataTable dt = new DataTable();
                // Returns PS, PT and PQ plans. A PM plan is included only when, for this item, the
                // current server time falls between other2 and other3 of its detail_b row. For PM,
                // the reported begin and end dates come from other2 and other3 instead of the
                // master dates.
                string sSql = @"SELECT distinct  b.plan_no,b.rule_no,vip_type=isnull(b.vip_type,''),a.value,a.extvalue,
                               begin_date = (case when b.rule_no = 'PM' then convert(datetime,a.other2) else b.begin_date end),
                               end_date =  (case when b.rule_no = 'PM' then convert(datetime,a.other3) else b.end_date end)
                               FROM t_pub_plan_detail_b a with(nolock), t_pub_plan_master b with(nolock), t_pub_plan_branch c with(nolock) 
                               WHERE a.item_no = @item_no AND charindex(c.branch_no , @branch_list) > 0 
                               AND b.begin_date <=  @begin_date 
                               AND b.end_date   >= @begin_date 
                               and b.range_flag='I'
                               AND (b.rule_no In ('PS','PT','PQ') or (b.rule_no = 'PM' and exists(select 1 from t_pub_plan_detail_b where plan_no = a.plan_no and item_no = a.item_no and getdate() between other2 and other3)))
					           AND b.plan_no = a.plan_no
					           AND c.plan_no = a.plan_no
					           and b.approve_flag = '1'";
                SqlParameter[] pra = new[]
                                     {new SqlParameter("@branch_list", SqlDbType.VarChar), new SqlParameter("@begin_date", SqlDbType.VarChar), new SqlParameter("@item_no", SqlDbType.VarChar)
                                     };
                pra[0].Value = branch_list;
                pra[1].Value = begin_date;
                pra[2].Value = item_no;
                dt = SpCont.SParam.dbHelper.GetData(sSql, pra);
                if (dt != null && dt.Rows.Count > 0)
                {
                    specInfo = "商品[" + item_no + "]，正在促销中，促销信息如下：";
                    foreach (DataRow dr in dt.Rows)
                    {
                        string ruleNo = SISString.TryStr(dr["rule_no"]).Trim();
                        decimal dec1 = SISString.TryDec(dr["value"]);
                        decimal dec2 = SISString.TryDec(dr["extvalue"]);
                        string sParam = string.Empty;
                        // Every rule reports value as the special price. Only PQ also shows
                        // extvalue, as the quantity that must be bought.
                        if (ruleNo == "PS")
                        {
                            ruleNo = "直接特价";
                        }
                        else if (ruleNo == "PM")
                        {
                            ruleNo = "DM促销";
                        }
                        else if (ruleNo == "PT")
                        {
                            ruleNo = "时段特价";
                        }
                        else
                        {
                            // The query allows only PS, PM, PT and PQ, so this branch handles PQ.
                            ruleNo = "件数特价";
                            sParam = "买满数量：" + dec2.ToString("0.00") + "，";
                        }
                        string plan_no = SISString.TryStr(dr["plan_no"]).Trim();
                        ruleNo = ruleNo + "[" + plan_no + "]，" + sParam + "特价：" + dec1.ToString("0.00") + "元，";
                        DateTime? begDate = SISString.TryDateTime(dr["begin_date"]);
                        DateTime? endDate = SISString.TryDateTime(dr["end_date"]);
                        string dateInfo = "";
                        if (begDate.HasValue && endDate.HasValue)
                        {
                            var dt1 = Convert.ToDateTime(begDate);
                            var dt2 = Convert.ToDateTime(endDate);
                            dateInfo = "\r\n起止日期：" + dt1.ToString("yyyy-MM-dd") + " ~ " + dt2.ToString("yyyy-MM-dd");
                        }

                        specInfo = specInfo + "\r\n" + ruleNo + dateInfo;
                    }
                    specInfo = specInfo + "\r\n\r\n是否继续录入此商品？";
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. The caller gets whatever specInfo had been
                // built before the failure, possibly an empty string.
                LogWriter.WriteErrLog(ex);
            }
        }

        /// <summary>
        /// 获取指定门店的库存量
        /// </summary>
        /// <param name="branch_list"></param>
        /// <returns></returns>
        public DataTable GetStockQty(string branch_list, string item_list, int branch_len,string productid)
        {
            // item_list is placed directly after "in", so it must already be a parenthesised SQL
            // list, such as ('A','B'). The same holds for branch_list below.
            string strSql = @"select item_no,sum(isnull(stock_qty,0)) as stock_qty from t_im_branch_stock where item_no in " + item_list;
            // An empty branch_list adds no branch filter, so stock is summed across all branches.
            if (branch_list.Length > 0)
            {
                // IndexOf is a substring test on the slash-separated list. Any productid found
                // inside it, including an empty string (IndexOf returns 0), selects prefix
                // matching.
                if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                {
                    // Matches branches by their first branch_len characters. For example, with
                    // branch_len 2 and list ('01'), branches 0101 and 0102 are both counted.
                    strSql = strSql + " and left(branch_no," + branch_len + ") in " + branch_list;
                }
                else
                {
                    strSql = strSql + " and branch_no in " + branch_list;
                }
            }
            strSql += " group by item_no ";
            return _helper.GetData(strSql);
        }

        /// <summary>
        /// 获取门店售价成本价
        /// </summary>
        /// <param name="branch_list"></param>
        /// <returns></returns>
        public DataTable GetItemPrice(string branchNo, string item_list)
        {
            // A branch-specific price in t_pc_branch_price overrides the item's base sale_price
            // and price. Items with no branch row fall back to t_bd_item_info.
            string strSql = @"select item_no = a.item_no,sale_price = isnull(b.sale_price,a.sale_price),in_price = isnull(b.price,a.price) ";
            strSql = strSql + " from t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no ='" + QuoteSql(branchNo) + "' where a.item_no in " + item_list + " ";
            return _helper.GetData(strSql);
        }
        /// <summary>
        /// 获取成本价
        /// </summary>
        /// <param name="branchList"></param>
        /// <returns></returns>
        public object GetCostPrice(string itemNo, string branchNo, int branchLen, string productId)
        {
            string sql = "";
            // For listed product ids, or for branch "000", the cost is taken from the first stock
            // row whose branch_no starts with branchNo (branchLen characters). Otherwise it must
            // match branch_no exactly. With TOP 1 and no ORDER BY, any one matching row may be
            // returned.
            if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productId) >= 0)
            {
                sql = string.Format("select top 1 avg_cost from t_im_branch_stock where item_no ='{0}' and left(branch_no,{2}) = '{1}' ", QuoteSql(itemNo), QuoteSql(branchNo), branchLen);
            }
            else if (branchNo == "000")
            {
                sql = string.Format("select top 1 avg_cost from t_im_branch_stock where item_no ='{0}' and left(branch_no,{2}) = '{1}' ", QuoteSql(itemNo), QuoteSql(branchNo), branchLen);
            }
            else
            {
                // The branchLen argument is passed here, but this format string never uses it.
                sql = string.Format("select top 1 avg_cost from t_im_branch_stock where item_no ='{0}' and branch_no = '{1}' ", QuoteSql(itemNo), QuoteSql(branchNo), branchLen);
            }
            return _helper.GetSingle(sql);
        }
        public DataTable GetStockNo(string branch_no)
        {
            // Returns branches whose number starts with branch_no and whose trade_type is '5'.
            string strSql = "select branch_no from t_bd_branch_info where branch_no like '" + QuoteSql(branch_no) + "%' and trade_type='5'";
            return _helper.GetData(strSql);
        }


        #endregion
        #region 假期商品
        public DataTable GetItemRelaSaleData(ItemRelaSaleQueryCond queryCond)
        {
            var saleBranch = "";
            if (!string.IsNullOrEmpty(queryCond.SaleBranch))
            {
                // This check uses only two product ids and compares against ProductId in lower
                // case. The list's IndexOf test works like the one in GetStockQty.
                if ("hbposev9/hbposepro".IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                {
                    saleBranch = " and left(branch_no," + queryCond.BranchLen + ") in " + queryCond.SaleBranch;
                }
                else
                {
                    saleBranch = " and branch_no in " + queryCond.SaleBranch;
                }
            }
            // Returns one row for the item with five sales totals, each the sum of so_qty +
            // pos_qty from t_da_jxc_daysum over one date window. A window with no rows yields 0
            // through isnull. The four-week total is divided by 28. BranchList is echoed back as a
            // literal branchList column, and saleBranch adds the same branch filter to every
            // subquery.
            var strsql = string.Format(@"
              SELECT  t_bd_item_info.item_no,   
         t_bd_item_info.item_name,     
         t_bd_item_info.main_supcust,    
         t_bd_item_info.purchase_spec,
         branchList = '{12}',
         dec4AgvQty=isnull((
				select sum(so_qty+pos_qty)/28
				  from t_da_jxc_daysum 
				  where item_no='{0}' {1}
				  	and oper_date between '{2}' and '{3}'
         	),0),
         decLastWeekQty=isnull((
				select sum(so_qty+pos_qty)
				  from t_da_jxc_daysum 
				  where item_no='{0}' {1}
				  	and oper_date between '{4}' and '{5}'
         	),0),
         decThisWeekQty=isnull((
				select sum(so_qty+pos_qty)
				  from t_da_jxc_daysum 
				  where item_no='{0}' {1}
				  	and oper_date between '{6}' and '{7}'
         	),0),
		 decLastMonthQty=isnull((
				select sum(so_qty+pos_qty)
				  from t_da_jxc_daysum 
				  where item_no='{0}' {1}
				  	and oper_date between '{8}' and '{9}'
         	),0),
         decThisMonthQty=isnull((
				select sum(so_qty+pos_qty)
				  from t_da_jxc_daysum 
				  where item_no='{0}' {1}
				  	and oper_date between '{10}' and '{11}'
         	),0)
FROM 	t_bd_item_info
WHERE ( t_bd_item_info.item_no =  '{0}') ",
                                        QuoteSql(queryCond.ItemNo),
                                        saleBranch,
                                        queryCond.Dt4WeekStart.ToString("yyyy-MM-dd"),
                                        queryCond.dt4WeekEnd.ToString("yyyy-MM-dd"),
                                        queryCond.DtLastWeekStart.ToString("yyyy-MM-dd"),
                                        queryCond.dtLastWeekEnd.ToString("yyyy-MM-dd"),
                                        queryCond.DtThisWeekStart.ToString("yyyy-MM-dd"),
                                        queryCond.dtThisWeekEnd.ToString("yyyy-MM-dd"),
                                        queryCond.DtLastMonthStart.ToString("yyyy-MM-dd"),
                                        queryCond.dtLastMonthEnd.ToString("yyyy-MM-dd"),
                                        queryCond.DtThisMonthStart.ToString("yyyy-MM-dd"),
                                        queryCond.dtThisMonthEnd.ToString("yyyy-MM-dd"),
                                        QuoteSql(queryCond.BranchList)
                    );
            return _helper.GetData(strsql);
        }
        public bool ExistsTable(string tableName)
        {
            // Type "u" limits the check to user tables.
            return _helper.DbObjectExists(tableName, "u");

        }

        #endregion

        #region 顺延

        //顺延
        public bool PromDelay(string enddate, string plan_no)
        {
            try
            {
                // The flow table is updated before the master. The two updates are separate
                // statements with no transaction, so the flow update stays even if the master
                // update then fails. The return value reflects only whether a master row changed,
                // and any exception is logged and reported as false.
                string sql = "update t_pub_plan_master set end_date='" + QuoteSql(enddate) + "' where plan_no='" + QuoteSql(plan_no) + "'";
                string sql2 = "update t_pub_plan_flow set end_date='" + QuoteSql(enddate) + "' where plan_no='" + QuoteSql(plan_no) + "'";
                SpCont.SParam.dbHelper.ExecuteSql(sql2);


                return SpCont.SParam.dbHelper.ExecuteSql(sql) > 0;

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);

                return false;
            }

        }
        #endregion

        #region 活动调价顯示商品和組合商品
        /// <summary>
        /// 活动调价顯示商品和組合商品
        /// </summary>
        /// <param name="itemno"> </param>
        /// <returns></returns>
        public string AdjustPriceShow(string itemno)
        {
            // Returns the first combination item (combine_sta '1') that lists itemno as a
            // component, or "" when there is none.
            string sql = string.Format(@"select top 1 comb_item_no
	                        from t_bd_item_combsplit a,t_bd_item_info b
	                        where a.comb_item_no = b.item_no
	                        and b.combine_sta = '1' and a.item_no = '{0}'
	                        group by comb_item_no", QuoteSql(itemno));
            return SISString.TryStr(SpCont.SParam.dbHelper.GetSingle(sql), "");
        }
        #endregion

        #region 二维码

        /// <summary>
        /// 从数据库下载最新打印的二维码文件，存储指定路径
        /// </summary>
        /// <param name="fileName"></param>
        public void DownLoadQRCodeFromDb(string fileName, string qrCode_type, out string ret)
        {
            ret = "";

            try
            {
                // An existing file is deleted first. This means that after a failed download, no
                // stale image is left at fileName.
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                // Selects the image flagged as printed for the given QR code type, where a NULL
                // type counts as 0. Column 0 (pic_data) is the one written to fileName.
                string sql = "select pic_data from t_wxd_qrcode_image where is_qrcode_print ='1' and isnull(qrCode_type,0)='" + QuoteSql(qrCode_type) + "'";
                _helper.DownLoadFile(fileName, sql, 0);
            }
            catch (Exception ex)
            {
                // Failures are reported through ret as the exception message instead of being
                // thrown; ret stays "" on success.
                ret = ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string QuoteSql(string value)
        {
            // Doubles single quotes so a value can sit inside a '...' SQL literal, and turns null
            // into "".
            return value == null ? "" : value.Replace("'", "''");
        }

    }
}
