/*
 * Reads promotion plans and their related rows from the database for the sheet screens and returns
 * them as DataTables. The list queries build SQL text from a query object and pick one of two
 * SELECT shapes, depending on whether the scalar function fn_getplanbranch exists. When it does
 * not exist, the branch description column is filled row by row after the query. The per-plan
 * detail and gift queries first read which range or item flags a plan uses, then run one lookup
 * query per flag and merge the results into a single table. Single string values quoted inside the
 * SQL text pass through EscapeSql, while list arguments are spliced in as given and must arrive as
 * ready-made parenthesized lists.
 */
using System;
using System.Data.SqlClient;
using System.Text;

namespace PubConsole
{
    /// <summary>
    /// 促销活动主表数据处理
    /// </summary>
    public partial class PromSheetMasterDal : BaseSheetDal
    {

        /// <summary>
        /// 转义 SQL 字符串常量中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubling each quote lets the value sit inside a '...' literal, so O'Neil becomes
            // O''Neil. A null input returns null, and both AppendFormat and string concatenation
            // render that as nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取列表，供列表视图加载 
        /// </summary>
        /// <param name="objWhere">查看模式</param>
        /// <returns></returns>
        public override System.Data.DataTable GetData(SheetQueryParamsEntity objWhere)
        {
            StringBuilder strSql = new StringBuilder();
            // DbObjectExists is asked for a scalar function ("FN"). When the function is absent,
            // the query returns an empty branch_no_str placeholder that is filled in after the
            // query. Otherwise SQL computes the value itself.
            if (!SpCont.SParam.dbHelper.DbObjectExists("fn_getplanbranch", "FN"))
            {
                // vip_type2 collapses any comma-separated vip_type list to 'M', so "A,B" yields M,
                // while a single type such as "Y" passes through unchanged.
                strSql.Append(@" select plan_no as sheet_no,plan_name,plan_memo,begin_date,end_date,oper_date,oper_man,
                             approve_flag,confirm_date,confirm_man as confirm_man,vip_type,(case when charindex(',',vip_type)>0 then 'M' else vip_type end) as vip_type2,notacc_flag,
                             stop_man,stop_date,");
                // The placeholder column must exist in the result so the fill loop below has a
                // column to assign.
                strSql.Append("  '' as branch_no_str,");
                strSql.Append(@" oper_branch,(case when other4 = '1' then '已发送' else '未发送' end) as other4
                             from t_pub_plan_master where 1 = 1 ");
            }
            else
            {
                strSql.Append(@" select plan_no as sheet_no,plan_name,plan_memo,begin_date,end_date,oper_date,oper_man,
                             approve_flag,confirm_date,confirm_man as confirm_man,t_pub_plan_master.vip_type as vip_type,(case when charindex(',',t_pub_plan_master.vip_type)>0 then 'M' else t_pub_plan_master.vip_type end) as vip_type2,notacc_flag,
                             stop_man,stop_date,");
                // ALL maps to the all-branches text and 多门店 maps to the function's output for the
                // plan. Any other value maps to the joined branch name. The left join keeps plans
                // whose oper_branch has no t_bd_branch_info row, and those rows get a null name.
                strSql.Append("  (case oper_branch when 'ALL' then '全部分店' when '多门店' then dbo.fn_getplanbranch(plan_no) else t_bd_branch_info.branch_name end) as branch_no_str,");
                // other4 = '1' reads as 已发送. Any other value, including null, reads as 未发送.
                strSql.Append(@" oper_branch,(case when other4 = '1' then '已发送' else '未发送' end) as other4
                             from t_pub_plan_master left join t_bd_branch_info on (t_bd_branch_info.branch_no = t_pub_plan_master.oper_branch) where 1 = 1 ");
            }
            // The WHERE 1 = 1 seed lets every later condition, including those from
            // GetSqlWhereConditions, start with AND.
            strSql.Append(GetSqlWhereConditions("t_pub_plan_master", objWhere));
            // Oper_GrantBranch must not be null. Its text follows "in" directly, so it must be a
            // complete parenthesized list such as ('001','002'). The filter keeps plans that have
            // at least one of those branches in t_pub_plan_branch.
            if(objWhere.Oper_GrantBranch.Length  > 0)
            {
                strSql.AppendFormat(@" AND t_pub_plan_master.plan_no in (select plan_no from t_pub_plan_branch where branch_no in {0}) ", objWhere.Oper_GrantBranch);
            }
            if (objWhere.IsBranch)
            {
                // This is a prefix match on branch numbers. DataGrantBranch "0102" gives
                // left(branch_no,4) = '0102', so plans for branches 010201 and 010205 both
                // qualify. An empty value falls back to a prefix length of 3 compared with an
                // empty literal.
                int inLen = objWhere.DataGrantBranch.Length;
                if (inLen == 0)
                {
                    inLen = 3;
                }
                strSql.AppendFormat(@" AND t_pub_plan_master.plan_no in(select plan_no from t_pub_plan_branch where left(branch_no," + inLen.ToString() + ") = '{0}') ",
                    EscapeSql(objWhere.DataGrantBranch));
            }
            // The value is compared with the number 1 in SQL. A value of 1 makes the first test
            // true and turns the filter off. Other numeric values keep only plans whose end_date
            // has not passed and whose stop_date is null.
            if (!String.IsNullOrWhiteSpace(objWhere.Expire))
            {
                // 不失效，是指还没有到失效日期，而且还没有停用
                strSql.AppendFormat(@"  and ('{0}' = 1 or (t_pub_plan_master.end_date >= GETDATE() and t_pub_plan_master.stop_date is null))", EscapeSql(objWhere.Expire));
            }
            // The newest plans by operation date come first.
            strSql.Append(" order by oper_date desc");
            // The assembled text runs with the parameters that SetSheetWhereParams builds from the
            // same query object, so both must come from the same objWhere.
            System.Data.DataTable dt = SpCont.SParam.dbHelper.GetData(strSql.ToString(), SetSheetWhereParams(objWhere));
            // The function check is repeated so the fill loop runs in the same case in which the
            // empty placeholder column was selected.
            if (!SpCont.SParam.dbHelper.DbObjectExists("fn_getplanbranch", "FN"))
            {
                // Any exception in the fill loop is logged and the table is still returned. Rows
                // from the failing one onward keep the empty placeholder.
                try
                {
                    // Each 多门店 or single-branch row costs one extra query, so the cost grows with
                    // the number of plans listed.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string plan_no = SISString.TryStr(dt.Rows[i]["sheet_no"]);
                        string oper_branch = SISString.TryStr(dt.Rows[i]["oper_branch"]);
                        if (oper_branch == "ALL")
                        {
                            dt.Rows[i]["branch_no_str"] = "全部分店";
                        }
                        else if (oper_branch == "多门店")
                        {
                            string branch_str = string.Empty;
                            // Names of all branches attached to the plan are joined with a
                            // trailing "|", so branches East and West give "East|West|". A plan
                            // with no branch rows gets an empty string.
                            string str = "select a.branch_name from t_bd_branch_info a,t_pub_plan_branch b where a.branch_no = b.branch_no and b.plan_no = '" + EscapeSql(plan_no) + "'";
                            System.Data.DataTable row = _helper.GetData(str);
                            for (int j = 0; j < row.Rows.Count; j++)
                            {
                                branch_str = branch_str + SISString.TryStr(row.Rows[j]["branch_name"]) + "|";
                            }
                            dt.Rows[i]["branch_no_str"] = branch_str;
                        }
                        else
                        {
                            // A plan for a single branch shows that branch's name, read with one
                            // scalar query on oper_branch.
                            dt.Rows[i]["branch_no_str"] = SISString.TryStr(_helper.GetSingle("select branch_name from t_bd_branch_info where branch_no = '" + EscapeSql(oper_branch) + "'"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
            }
            return dt;
        }

        /// <summary>
        /// Works like GetData with an extra optional rule_no filter. The two SELECT shapes, the
        /// grant-branch filters, the expiry toggle and the post-query branch fill are the same text
        /// as in GetData and must be changed together.
        /// </summary>
        public System.Data.DataTable GetDataForSheetProm(SheetQueryParamsEntity objWhere)
        {
            StringBuilder strSql = new StringBuilder();
            if (!SpCont.SParam.dbHelper.DbObjectExists("fn_getplanbranch", "FN"))
            {
                strSql.Append(@" select plan_no as sheet_no,plan_name,plan_memo,begin_date,end_date,oper_date,oper_man,
                             approve_flag,confirm_date,confirm_man as confirm_man,vip_type,(case when charindex(',',vip_type)>0 then 'M' else vip_type end) as vip_type2,notacc_flag,
                             stop_man,stop_date,");
                strSql.Append("  '' as branch_no_str,");
                strSql.Append(@" oper_branch,(case when other4 = '1' then '已发送' else '未发送' end) as other4
                             from t_pub_plan_master where 1 = 1 ");
            }
            else
            {
                strSql.Append(@" select plan_no as sheet_no,plan_name,plan_memo,begin_date,end_date,oper_date,oper_man,
                             approve_flag,confirm_date,confirm_man as confirm_man,t_pub_plan_master.vip_type as vip_type,(case when charindex(',',t_pub_plan_master.vip_type)>0 then 'M' else t_pub_plan_master.vip_type end) as vip_type2,notacc_flag,
                             stop_man,stop_date,");
                // This uses the same CASE as the list query. Plans marked 多门店 get their text from
                // dbo.fn_getplanbranch.
                strSql.Append("  (case oper_branch when 'ALL' then '全部分店' when '多门店' then dbo.fn_getplanbranch(plan_no) else t_bd_branch_info.branch_name end) as branch_no_str,");
                strSql.Append(@" oper_branch,(case when other4 = '1' then '已发送' else '未发送' end) as other4
                             from t_pub_plan_master left join t_bd_branch_info on (t_bd_branch_info.branch_no = t_pub_plan_master.oper_branch) where 1 = 1 ");
            }
            strSql.Append(GetSqlWhereConditions("t_pub_plan_master", objWhere));
            if (objWhere.Oper_GrantBranch.Length > 0)
            {
                // The same list rule applies: Oper_GrantBranch must already be a parenthesized
                // list.
                strSql.AppendFormat(@" AND t_pub_plan_master.plan_no in (select plan_no from t_pub_plan_branch where branch_no in {0}) ", objWhere.Oper_GrantBranch);
            }
            if (objWhere.IsBranch)
            {
                int inLen = objWhere.DataGrantBranch.Length;
                if (inLen == 0)
                {
                    inLen = 3;
                }
                // The same prefix rule applies, with length 3 when DataGrantBranch is empty.
                strSql.AppendFormat(@" AND t_pub_plan_master.plan_no in(select plan_no from t_pub_plan_branch where left(branch_no," + inLen.ToString() + ") = '{0}') ",
                    EscapeSql(objWhere.DataGrantBranch));
            }
            if (!String.IsNullOrWhiteSpace(objWhere.Expire))
            {
                // 不失效，是指还没有到失效日期，而且还没有停用
                strSql.AppendFormat(@"  and ('{0}' = 1 or (t_pub_plan_master.end_date >= GETDATE() and t_pub_plan_master.stop_date is null))", EscapeSql(objWhere.Expire));
            }
            // When Rule_no is not blank, only plans of that rule number are kept. The filter is
            // added before ORDER BY so the clause stays last.
            if (!String.IsNullOrWhiteSpace(objWhere.Rule_no))
            {
                strSql.AppendFormat(@" AND t_pub_plan_master.rule_no='{0}'  ", EscapeSql(objWhere.Rule_no));
            }
            strSql.Append(" order by oper_date desc");
            // Parameters again come from SetSheetWhereParams over the same query object.
            System.Data.DataTable dt = SpCont.SParam.dbHelper.GetData(strSql.ToString(), SetSheetWhereParams(objWhere));
            if (!SpCont.SParam.dbHelper.DbObjectExists("fn_getplanbranch", "FN"))
            {
                try
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string plan_no = SISString.TryStr(dt.Rows[i]["sheet_no"]);
                        string oper_branch = SISString.TryStr(dt.Rows[i]["oper_branch"]);
                        if (oper_branch == "ALL")
                        {
                            dt.Rows[i]["branch_no_str"] = "全部分店";
                        }
                        else if (oper_branch == "多门店")
                        {
                            string branch_str = string.Empty;
                            // Branch names are joined with a trailing "|", as in GetData.
                            string str = "select a.branch_name from t_bd_branch_info a,t_pub_plan_branch b where a.branch_no = b.branch_no and b.plan_no = '" + EscapeSql(plan_no) + "'";
                            System.Data.DataTable row = _helper.GetData(str);
                            for (int j = 0; j < row.Rows.Count; j++)
                            {
                                branch_str = branch_str + SISString.TryStr(row.Rows[j]["branch_name"]) + "|";
                            }
                            dt.Rows[i]["branch_no_str"] = branch_str;
                        }
                        else
                        {
                            dt.Rows[i]["branch_no_str"] = SISString.TryStr(_helper.GetSingle("select branch_name from t_bd_branch_info where branch_no = '" + EscapeSql(oper_branch) + "'"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrLog(ex);
                }
            }
            return dt;
        }

        /// <summary>
        /// 获取指定单据的详细信息
        /// </summary>
        /// <param name="strSheetNo">单据号码</param>
        /// <returns></returns>
        public override System.Data.DataTable GetDetailsBySheetNo(String strSheetNo)
        {
            // For this sheet type, sheet details are the plan's rows in t_pub_plan_detail.
            return GetDetaiByPlanNo(strSheetNo);
        }
        //获取大概建规则
        public string  GetRuleNmae(string rule_no,string range_flag)
        {
            // Looks up one rule description by rule number and range flag together. The scalar
            // result is passed through TryStr before it is returned.
            string sql = "select  rule_describe from t_pub_plan_rule where rule_no='" + EscapeSql(rule_no) + "' and range_flag='" + EscapeSql(range_flag) + "'";
            return SISString.TryStr(SpCont.SParam.dbHelper.GetSingle(sql));

        }
        /// <summary>
        /// 按促销编码得到促销主表信息
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetMasterByPlanNo(string plan_no)
        {
            StringBuilder strSql = new StringBuilder();
            // The fixed column list is read first. Two optional columns are appended after it
            // depending on the table's actual schema.
            strSql.Append(@"SELECT plan_no,   plan_name,   plan_memo,   begin_date,   end_date,   week,   vip_type,   oper_date,   oper_man, ");
            strSql.Append(@"confirm_date,   confirm_man,   stop_date,   stop_man,   approve_flag,   rule_no,   range_flag,   oper_branch,  ");
            strSql.Append(@"multiple_flag, amt,   ex_amt,   is_time,   time_begin,   time_end,     card_limit,   cross_flag,   sale_price,   ex_amt1,  ");
            strSql.Append(@"notacc_flag,gift_type,sect_dis,over_nodis,et_give_qty,orgi_cond,orgi_compute,pub_flag,vipnew_flag,vipnew_inqty,other1,other2,other3 ");
            // 互斥活动
            if (_helper.ColumnExists("t_pub_plan_master", "mutex_plan"))
            {
                // When mutex_plan is absent, an empty string is returned under the same alias, so
                // callers always find the column.
                strSql.Append(@", mutex_plan as mutex_plan ");
            }
            else
            {
                strSql.Append(@", '' as mutex_plan ");
            }
            // 不参与支付方式的折扣
            if (_helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
            {
                // no_paywaylist uses the same fallback: the real column when present, otherwise an
                // empty string under the same name.
                strSql.Append(@", no_paywaylist as no_paywaylist ");
            }
            else
            {
                strSql.Append(@", '' as no_paywaylist ");
            }
            // Plan number is the only filter, so the result holds the matching master row, if
            // there is one.
            strSql.AppendFormat(@" FROM t_pub_plan_master  WHERE plan_no = '{0}' ", EscapeSql(plan_no));
            return SpCont.SParam.dbHelper.GetData(strSql.ToString());
        }
        /// <summary>
        /// 按促销编码得到促销附表b信息全部
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetDetail_bByPlanNo(string plan_no)
        {
            StringBuilder strSql = new StringBuilder();
            // Returns the raw detail_b rows for the plan without lookup names. The two-argument
            // overload adds names and prices.
            strSql.Append(@"select plan_no,item_no,value,extvalue,limit_qty,group_id,begin_time,end_time,num1,num2,num3,");
            strSql.AppendFormat(@"other1,other2,other3 from t_pub_plan_detail_b  WHERE plan_no = '{0}' ", EscapeSql(plan_no));
            return SpCont.SParam.dbHelper.GetData(strSql.ToString());

        }

        /// <summary>
        /// Builds a fixed lookup table of limit modes in memory, with no database call. limit_id
        /// values are strings "0" to "7", so bindings must compare them as text.
        /// </summary>
        public System.Data.DataTable GetLimit()
        {

            System.Data.DataTable dt = new System.Data.DataTable()
            {
                Columns = 
                { 
                    {"limit_id",typeof(string)},{"limit_name",typeof(string)}},
                Rows = 
                {  
                    {"0","无"},   
                    {"1","每个会员限量"},
                    {"2","每单限量"},
                    {"3","会员每日限量"},
                    {"4","会员每周限量"},
                    {"5","会员每月限量"},
                    {"6","会员每日限次"},
                    {"7","全场限量"},
                 }
            };
            return dt;

        }

        /// <summary>
        /// Builds the vip type choices. Four fixed entries (ALL, 无, Y and N) come first, followed
        /// by every row of t_rm_vip_type in query order. A database type_id equal to one of the
        /// fixed ids appears twice.
        /// </summary>
        public System.Data.DataTable GetPromVipType()
        {
            String sVipType = String.Empty;
            System.Data.DataTable dtPromVipType = new System.Data.DataTable();
            dtPromVipType.Columns.Add("type_id");
            dtPromVipType.Columns.Add("type_name");
            sVipType = @"select type_id ,type_name from t_rm_vip_type";
            System.Data.DataTable dt2Level = SpCont.SParam.dbHelper.GetData(sVipType);
            // The fixed rows are added before the database rows, so they always head the list.
            dtPromVipType.Rows.Add(new object[] { "ALL", "不限" });
            dtPromVipType.Rows.Add(new object[] { "无", "无" });
            dtPromVipType.Rows.Add(new object[] { "Y", "所有会员" });
            dtPromVipType.Rows.Add(new object[] { "N", "非会员" });
            foreach (System.Data.DataRow row in dt2Level.Rows)
            {
                // Both the id and the name pass through Str2Str before the row is added.
                dtPromVipType.Rows.Add(new object[] { SISString.Str2Str(row[0].ToString()), SISString.Str2Str(row[1].ToString()) });

            }
            return dtPromVipType;
        }
        /// <summary>
        ///  促销指定门店名称
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetPlanBranchName(string plan_no)
        {
           // Because this is an inner join, branch rows of the plan with no matching
           // t_bd_branch_info entry are left out.
           string sql = " SELECT branch_no = a.branch_no,branch_name=b.branch_name  FROM t_pub_plan_branch a,t_bd_branch_info b  where a.plan_no='" + EscapeSql(plan_no) + "' and a.branch_no=b.branch_no ";

            return SpCont.SParam.dbHelper.GetData(sql);




        }
          
      
        /// <summary>
        ///   得到促销指定门店编码
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetPromBranch(string plan_no)
        {
            // Returns branch numbers only. GetPlanBranchName returns the names.
            string sql = "SELECT plan_no,branch_no  FROM t_pub_plan_branch  where    plan_no='"+EscapeSql(plan_no)+"'";              

            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// 按门店列表获得门店名称
        /// </summary>
        /// <param name="branchList">门店编码列表</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetPromBranchList(string branchList)
        {
            // branchList is appended after "in" as given, so it must be a complete parenthesized,
            // quoted list such as ('001','002').
            string sql = "SELECT branch_no,branch_name FROM t_bd_branch_info where branch_no in " + branchList;
            return SpCont.SParam.dbHelper.GetData(sql);
        }
        /// <summary>
        /// 按促销编码列表获得促销名称
        /// </summary>
        /// <param name="planList">促销编码列表</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetPromPlanList(string planList)
        {
            // planList follows the same list rule as GetPromBranchList.
            string sql = "SELECT plan_no,plan_name FROM t_pub_plan_master where plan_no in " + planList;
            return SpCont.SParam.dbHelper.GetData(sql);
        }
        /// <summary>
        /// 按支付方式编码列表获得支付方式名称
        /// </summary>
        /// <param name="planList">支付方式编码列表</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetPromPaywayList(string planList)
        {
            // Columns are aliased to plan_no and plan_name so the result has the same shape as
            // GetPromPlanList. Only payment rows with pay_flag '0' are returned.
            string sql = "SELECT pay_way as plan_no,pay_name as plan_name FROM t_bd_payment_info where pay_flag = '0' and pay_way in " + planList;
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        ///   得到促销子表
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetDetaiByPlanNo(string plan_no)
        {
            // Reads the rule parameter and value rows stored for the plan in t_pub_plan_detail.
            string sql = "SELECT plan_no,row_id,rule_para,rule_val  FROM t_pub_plan_detail  where    plan_no='"+EscapeSql(plan_no)+"'";
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// 得到保存历史促销
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetDetailFlowByPlanNo(string plan_no)
        {
            string sql = @"SELECT   plan_no , plan_name, plan_desc ,rule_no ,vip_type ,begin_date ,end_date ,week,
                            begin_time,end_time,group_no,item_clsno,item_brandno ,item_no,branch_no,
                            amt,ex_amt,rate ,sale_price,price ,limit,limit_vip ,ex_amt1 ,gift_type  
                            from t_pub_plan_flow ";

            // The plan number is the only filter on the flow rows.
            sql = sql + "where plan_no='" + EscapeSql(plan_no) + "'";
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        ///   得到促销附表b
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetDetail_bByPlanNo(string plan_no, string branch_no)
        {
            string sql = string.Empty;
            // dt stays null until a flag query returns rows. A plan with no detail_b rows, or with
            // only unrecognised flags, therefore yields null rather than an empty table.
            System.Data.DataTable dt = null;
            // The first pass finds which range flags the plan uses. Each flag then gets its own
            // query, joined to the table that names that kind of target.
            sql = "select distinct range_flag from t_pub_plan_detail_b where plan_no = @plan_no";
            System.Data.SqlClient.SqlParameter[] sParams = new System.Data.SqlClient.SqlParameter[1]
            {
                new System.Data.SqlClient.SqlParameter("@plan_no",System.Data.SqlDbType.VarChar, 20)
            };
            sParams[0].Value = plan_no;
            System.Data.DataTable rangeflagdt = SpCont.SParam.dbHelper.GetData(sql, sParams);
            if (rangeflagdt != null && rangeflagdt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in rangeflagdt.Rows)
                {
                    // The flag is upper-cased before matching. Values other than I, C, B, S and A
                    // are skipped.
                    string range_flag = SISString.TryStr(row["range_flag"].ToString()).ToUpper();
                    if (range_flag == "I")
                    {
                        System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[2]
                        {
                            new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20),
                            new System.Data.SqlClient.SqlParameter("@branch_no", System.Data.SqlDbType.VarChar, 20)
                        };
                        sParams2[0].Value = plan_no;
                        sParams2[1].Value = branch_no;
                        // num2 of 0 or null falls back to the branch sale_price for @branch_no,
                        // then to the item's own sale_price. Example: num2 0 with branch price
                        // 12.5 gives 12.5; no branch row and item price 13 gives 13; num2 9.9
                        // gives 9.9. in_price applies the same rule using num3 and price.
                        sql=@"select a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,b.item_subno,
                                b.item_name,b.unit_no,b.item_size,sale_price = (case when a.num2 =0 or a.num2 is null then isnull(c.sale_price,b.sale_price) else a.num2 end),in_price = (case when a.num3 =0 or a.num3 is null then isnull(c.price,b.price) else a.num3 end) ";
                        // sup_ly_rate is null when DecRateColName is empty. For product id hbfsv10
                        // it is the item's sup_ly_rate. When the setting is sup_ly_rate it is the
                        // branch value, then the item value. Otherwise it is the item column named
                        // by the setting, exposed as sup_ly_rate.
                        if (!String.IsNullOrEmpty(SpCont.SParam.DecRateColName))
                        {
                            if (SpCont.SParam.ProductId.ToLower() == "hbfsv10")
                            {
                                sql = sql + ",sup_ly_rate = b.sup_ly_rate ";
                            }
                            else if (SpCont.SParam.DecRateColName == "sup_ly_rate")
                            {
                                sql = sql + ",sup_ly_rate = isnull(c.sup_ly_rate,b.sup_ly_rate) ";
                            }
                            else
                            {
                                sql = sql + ",sup_ly_rate = b." + SpCont.SParam.DecRateColName;
                            }
                        }
                        else
                        {
                            sql = sql + ",sup_ly_rate = null ";
                        }
                        // Branch prices come from a left join on @branch_no, so items without a
                        // branch price row still appear. Only this flag's rows are ordered, by
                        // flow_id.
                        sql = sql + @" from t_pub_plan_detail_b a,t_bd_item_info b
                                left join t_pc_branch_price c on b.item_no=c.item_no and c.branch_no=@branch_no 
                                where a.plan_no = @plan_no and
                                a.range_flag='I' and
                                a.item_no = b.item_no
                                order by a.flow_id ";
                        System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (dt == null)
                            {
                                dt = dt1;
                            }
                            else
                            {
                                foreach (System.Data.DataRow dr1 in dt1.Rows)
                                {
                                    dt.ImportRow(dr1);
                                }
                            }
                        }
                    }
                    else if (range_flag == "C")
                    {
                        System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[1]
                        {
                            new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20)
                        };
                        sParams2[0].Value = plan_no;
                        // Category rows take their name from t_bd_item_cls. Item-specific fields
                        // are blank and prices are 0, so the columns line up with the item query.
                        sql = @"select a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,item_subno = '',
                                item_name = b.item_clsname,unit_no = '',item_size ='',sale_price = 0,in_price = 0
                                from t_pub_plan_detail_b a,t_bd_item_cls b
                                where a.plan_no = @plan_no and
                                a.range_flag='C' and
                                a.item_no = b.item_clsno ";
                        System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (dt == null)
                            {
                                dt = dt1;
                            }
                            else
                            {
                                foreach (System.Data.DataRow dr1 in dt1.Rows)
                                {
                                    dt.ImportRow(dr1);
                                }
                            }
                        }
                    }
                    else if (range_flag == "B")
                    {
                        System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[1]
                        {
                            new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20)
                        };
                        sParams2[0].Value = plan_no;
                        // Brand names come from t_bd_item_brand when that user table ("U") exists.
                        // Otherwise they come from t_bd_base_code entries of type PP.
                        if (SpCont.SParam.dbHelper.DbObjectExists("t_bd_item_brand","U"))
                        {
                            sql = @"select a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,item_subno='',
                                item_name = b.item_brandname,unit_no = '',item_size ='',sale_price = 0,in_price = 0
                                from t_pub_plan_detail_b a,t_bd_item_brand b
                                where a.plan_no = @plan_no and
                                a.range_flag='B' and
                                a.item_no = b.item_brandno ";
                        }
                        else
                        {
                            sql = @"select a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,item_subno='',
                                item_name = b.code_name,unit_no = '',item_size ='',sale_price = 0,in_price = 0
                                from t_pub_plan_detail_b a,t_bd_base_code b
                                where a.plan_no = @plan_no and
                                a.range_flag='B' and
                                a.item_no = b.code_id and
                                b.type_no='PP' ";
                        }
                        System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (dt == null)
                            {
                                dt = dt1;
                            }
                            else
                            {
                                foreach (System.Data.DataRow dr1 in dt1.Rows)
                                {
                                    dt.ImportRow(dr1);
                                }
                            }
                        }
                    }
                    else if (range_flag == "S")
                    {
                        System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[1]
                        {
                            new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20)
                        };
                        sParams2[0].Value = plan_no;
                        // Supplier rows match only t_bd_supcust_info entries whose supcust_flag is
                        // S.
                        sql = @"select a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,item_subno = '',
                                item_name = b.sup_name,unit_no = '',item_size ='',sale_price = 0,in_price = 0
                                from t_pub_plan_detail_b a,t_bd_supcust_info b
                                where a.plan_no = @plan_no and
                                a.range_flag='S' and
                                a.item_no = b.supcust_no and
                                b.supcust_flag = 'S' ";
                        System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (dt == null)
                            {
                                dt = dt1;
                            }
                            else
                            {
                                foreach (System.Data.DataRow dr1 in dt1.Rows)
                                {
                                    dt.ImportRow(dr1);
                                }
                            }
                        }
                    }
                    else if (range_flag == "A")
                    {
                        System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[1]
                        {
                            new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20)
                        };
                        sParams2[0].Value = plan_no;
                        // Rows with flag A need no lookup table, so all descriptive columns are
                        // blank and prices are 0.
                        sql = @"select  a.plan_no,a.row_id,a.range_flag,a.item_no,a.value,a.extvalue,a.limit_qty,a.group_id,
                                a.begin_time,a.end_time,a.num1,a.num2,a.num3,a.other1,a.other2,a.other3,a.memo,item_subno='',
                                item_name = '',unit_no = '',item_size ='',sale_price = 0,in_price = 0
                                from t_pub_plan_detail_b a
                                where a.plan_no = @plan_no and
                                a.range_flag='A' ";
                        System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (dt == null)
                            {
                                dt = dt1;
                            }
                            else
                            {
                                foreach (System.Data.DataRow dr1 in dt1.Rows)
                                {
                                    dt.ImportRow(dr1);
                                }
                            }
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        ///  赠品得到附件表
        /// </summary>
        /// <param name="plan_no">促销编码</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetSendExtByPlanNo(string plan_no, string branch_no)
        {
            string sql = string.Empty;
            System.Data.DataTable dt = null;
            // These two flags record which gift queries to run. Each query runs at most once,
            // however many item flags it covers.
            bool bHasG_R = false;
            bool bHasI_E_F = false;
            sql = "select distinct item_flag from t_pub_plan_sendext where plan_no = @plan_no";
            System.Data.SqlClient.SqlParameter[] sParams = new System.Data.SqlClient.SqlParameter[1]
            {
                new System.Data.SqlClient.SqlParameter("@plan_no",System.Data.SqlDbType.VarChar, 20)
            };
            sParams[0].Value = plan_no;
            System.Data.DataTable flagdt = SpCont.SParam.dbHelper.GetData(sql, sParams);
            if (flagdt != null && flagdt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in flagdt.Rows)
                {
                    // The flag is upper-cased. Values outside G, R, I, E and F set neither flag
                    // and are never returned.
                    string item_flag = SISString.Str2Str(row[0].ToString()).ToUpper();
                    if (item_flag == "G" || item_flag == "R")
                    {
                        bHasG_R = true;
                    }
                    else if (item_flag == "I" || item_flag == "E" || item_flag == "F")
                    {
                        bHasI_E_F = true;
                    }
                }
            }
            // Item-based flags I, E and F are joined to t_bd_item_info. sale_price is the branch
            // price for @branch_no when a t_pc_branch_price row exists, otherwise the item's own
            // price.
            if (bHasI_E_F)
            {
                System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[2]
                {
                    new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20),
                    new System.Data.SqlClient.SqlParameter("@branch_no", System.Data.SqlDbType.VarChar, 20)
                };
                sParams2[0].Value = plan_no;
                sParams2[1].Value = branch_no;
                sql = @"select a.plan_no,a.row_id,a.item_flag,a.item_no,a.qty,a.amt,a.valid_day_mode,a.valid_day,a.valid_begin_date,
                        a.valid_end_date,b.item_subno,b.item_name,b.unit_no,b.item_size,sale_price = isnull(c.sale_price,b.sale_price),a.start_day";
                // Four more columns are added when the lowercased product id occurs anywhere in
                // that slash-delimited string. Because IndexOf is a substring test, an empty id
                // also matches.
                if(("/issabmyv7/62/isszmv10/48/").IndexOf(SpCont.SParam.ProductId.ToLower())>= 0)
                {
                    sql = sql + ",a.is_Specsav,a.send_Specsav,a.check_cls,a.pay_rate";
                }
                sql = sql + @" from t_pub_plan_sendext a,t_bd_item_info b left join t_pc_branch_price c
                        on b.item_no = c.item_no and c.branch_no=@branch_no  
                        where a.plan_no=@plan_no and
                        a.item_no = b.item_no and a.item_flag in('I','E','F') ";
                // The I/E/F query runs before the G/R query. When both return rows, the merged
                // table keeps the I/E/F columns.
                System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    if (dt == null)
                    {
                        dt = dt1;
                    }
                    else
                    {
                        foreach (System.Data.DataRow dr1 in dt1.Rows)
                        {
                            dt.ImportRow(dr1);
                        }
                    }
                }
            }
            // G and R rows have no item join, so the name fields are blank and sale_price is 0.
            // The product-dependent columns match the I/E/F query, so ImportRow can carry them
            // over.
            if (bHasG_R)
            {
                System.Data.SqlClient.SqlParameter[] sParams2 = new System.Data.SqlClient.SqlParameter[1]
                {
                    new System.Data.SqlClient.SqlParameter("@plan_no", System.Data.SqlDbType.VarChar, 20)
                };
                sParams2[0].Value = plan_no;
                sql = @"select a.plan_no,a.row_id,a.item_flag,a.item_no,a.qty,a.amt,a.valid_day_mode,a.valid_day,a.valid_begin_date,
                        a.valid_end_date,item_subno='',item_name = '',unit_no='',item_size='',sale_price = 0,a.start_day";
                if (("/issabmyv7/62/isszmv10/48/").IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                {
                    sql = sql + ",a.is_Specsav,a.send_Specsav,a.check_cls,a.pay_rate";
                }
                sql = sql + @" from t_pub_plan_sendext a
                        where a.plan_no=@plan_no and a.item_flag in('G','R') ";
                System.Data.DataTable dt1 = SpCont.SParam.dbHelper.GetData(sql, sParams2);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    if (dt == null)
                    {
                        dt = dt1;
                    }
                    else
                    {
                        foreach (System.Data.DataRow dr1 in dt1.Rows)
                        {
                            dt.ImportRow(dr1);
                        }
                    }
                }
            }
            // Returns null when neither query returns rows.
            return dt;
        }

        /// <summary>
        /// Returns an empty string for every index.
        /// </summary>
        public override String GetInsertSql(int index)
        {
            return "";
        }
    }
}
