/*
 * Reads promotion plans, special-price sheets, item master data and member purchase history from a
 * SQL Server database, and writes a few promotion counters back. Each method either builds SQL
 * text or names a stored procedure, then hands it to the injected DBHelper through GetData,
 * GetSingle or ExecuteSql. Several methods adapt to the installed schema at call time by probing
 * ColumnExists or DbObjectExists and choosing different SQL. The shared SpContext supplies product
 * settings and an optional second DBHelper for a gift-certificate database, which InitGiftConn
 * creates on first use and GetVipLimitCount and GetGiftCount then reuse. Text values built into
 * SQL pass through SqlStr, while a few methods insert caller-built IN lists as given.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace PubConsole
{
    /// <summary>
    /// Holds no query state of its own between calls; every method builds its SQL fresh from its
    /// arguments, the injected helper and the shared promotion context.
    /// </summary>
    public class SqlDal
    {
        /// <summary>
        /// Main database helper supplied by the caller; every query in this class except the
        /// gift-centre branches runs through it.
        /// </summary>
        private DBHelper _helper;
        /// <summary>
        /// Context obtained once when the instance is built; its SParam settings steer query choice
        /// (is_PopSel, UseEqualForPP, ProductId) and hold the lazily created giftDbHelper that
        /// several instances can share.
        /// </summary>
        private SpContext _spCon = SpContext.GetMcContext();
        /// <summary>
        /// The helper is stored as given, with no null check, so a null helper only fails later at
        /// the first query.
        /// </summary>
        public SqlDal(DBHelper helper)
        {
            _helper = helper;
        }

        #region 门店促销

        /// <summary>
        /// 门店促销数据获取
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="cls_no"></param>
        /// <param name="brand_no"></param>
        /// <param name="sup_no"></param>
        /// <param name="vipType"></param>
        /// <param name="branchNo"></param>
        /// <param name="select_flag">1 vip 0 收银</param>
        /// <returns></returns>
        public DataTable GetPromoteMaster(string item_no, string cls_no, string brand_no, string sup_no, string vipType, string branchNo, string pluFlag, int select_flag)
        {
            // Logs every input before the call so a promotion lookup can be traced afterwards; the
            // format placeholders are numbered, so sup_no is printed last even though it is passed
            // fourth.
            LogWriter.WriteLog(string.Format("入参 item_no:{0},cls_no:{1},brand_no:{2},vip_type:{3},branch_no:{4},plug_flag:{5},select_flag:{6},sup_no:{7}", item_no, cls_no, brand_no,
                vipType, branchNo, pluFlag, select_flag, sup_no));
            // Stored procedure name; it is also the object checked for an @sup_no parameter below,
            // so both places must change together.
            string sql = "pr_pub_get_promote_new";
            SqlParameter[] parameters;
            // Supplier filtering is sent only when a supplier number is present and either the
            // is_PopSel setting is on or the procedure declares @sup_no; otherwise the
            // seven-parameter form is used so installations whose procedure lacks @sup_no still
            // work.
            if (!string.IsNullOrEmpty(sup_no) && (_spCon.SParam.is_PopSel || this._helper.ColumnExists("pr_pub_get_promote_new", "@sup_no")))
            {
                parameters = new SqlParameter[]{
                new SqlParameter("@item_no",item_no),
                new SqlParameter("@cls_no",cls_no),
                new SqlParameter("@brand_no",brand_no),
                new SqlParameter("@vip_type",vipType),
                new SqlParameter("@branch_no",branchNo),
                new SqlParameter("@plug_flag",pluFlag),
                new SqlParameter("@select_flag",select_flag),
                new SqlParameter("@sup_no",sup_no)
            };
            }
            else
            {
                parameters = new SqlParameter[]{
                new SqlParameter("@item_no",item_no),
                new SqlParameter("@cls_no",cls_no),
                new SqlParameter("@brand_no",brand_no),
                new SqlParameter("@vip_type",vipType),
                new SqlParameter("@branch_no",branchNo),
                new SqlParameter("@plug_flag",pluFlag),
                new SqlParameter("@select_flag",select_flag)
            };
            }
            // The true flag is passed together with the procedure name, as every stored-procedure
            // call in this class does, while plain SQL text goes through the shorter overloads.
            return _helper.GetData(sql, parameters, true);
        }

        /// <summary>
        /// Lists approved plans that are active at the database's current time for one branch,
        /// joined to their rule description for the given plu flag; PG and FQ plans are left out
        /// because they are read by GetPlanOfPG, GetPlanOfFQ and GetPromoteFQ.
        /// </summary>
        public DataTable GetPlanMaster(string branchNo, string pluFlag)
        {
            string sql = string.Format(@"select a.*, b.rule_describe
                    from t_pub_plan_master a with(nolock)
                    inner join t_pub_plan_rule b with(nolock) on a.rule_no = b.rule_no and a.range_flag = b.range_flag and b.plu_flag = '{0}'
                    where a.approve_flag = '1'
                    and a.rule_no <> 'PG' and a.rule_no <> 'FQ'
                    and GETDATE() between a.begin_date and a.end_date
                    and a.plan_no in (select plan_no from t_pub_plan_branch with(nolock) where branch_no = '{1}')", SqlStr(pluFlag), SqlStr(branchNo));
            return _helper.GetData(sql);
        }

        /// <summary>
        /// Loads header and detail rows for an explicit set of plan numbers, one row per detail
        /// line, with the rule description pulled from t_pub_plan_rule through a correlated
        /// subquery.
        /// </summary>
        public DataTable GetPromoteMasterByPlanNo(List<string> planNoList)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(@"SELECT  t_pub_plan_master.plan_no ,
                                    t_pub_plan_master.confirm_date ,
                                    t_pub_plan_master.plan_name ,
                                    ISNULL(t_pub_plan_master.multiple_flag, '0') AS multiple_flag ,
                                    t_pub_plan_master.amt ,
                                    t_pub_plan_master.ex_amt ,
                                    t_pub_plan_master.rule_no ,
                                    t_pub_plan_master.range_flag ,
                                    t_pub_plan_master.vip_type ,
                                    t_pub_plan_master.other2 as other2,
                                    ( SELECT    rule_describe
                                      FROM      t_pub_plan_rule temp
                                      WHERE     temp.rule_no = t_pub_plan_master.rule_no
                                                AND temp.range_flag = t_pub_plan_master.range_flag
                                    ) AS rule_describe ,
                                    C.row_id ,
                                    C.rule_para ,
                                    C.rule_val");

            //mutex_plan和no_paywaylist字段m_serv提供
            if (_helper.ColumnExists("t_pub_plan_master", "mutex_plan"))
            {
                // When the optional mutex_plan or no_paywaylist column is missing, a constant
                // empty string with the same alias is selected instead, so callers can always read
                // both columns whichever schema is installed.
                builder.Append(",t_pub_plan_master.mutex_plan as mutex_plan ");
            }
            else
            {
                builder.Append(",'' as mutex_plan ");
            }

            if (_helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
            {
                builder.Append(",t_pub_plan_master.no_paywaylist as no_paywaylist ");
            }
            else
            {
                builder.Append(",'' as no_paywaylist ");
            }


            builder.Append(@"
                            FROM    t_pub_plan_master
                                    INNER JOIN t_pub_plan_detail C ON ( t_pub_plan_master.plan_no = C.plan_no
                                                                     )  WHERE  ( ");
            // first tracks whether any plan condition has been written yet, so that only the
            // second and later plan numbers are prefixed with "or".
            bool first = true;
            //促销方案来拼装来查询条件
            foreach (string sPlanNo in planNoList)
            {
                //只查询生效中的规则
                if (first)
                {
                    builder.Append(" t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                    first = false;
                }
                else
                {
                    builder.Append(" or t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                }
            }

            // With an empty list no condition was written, so "1=0" fills the parentheses; the SQL
            // stays valid and returns no rows instead of every approved plan.
            if (first)
            {
                builder.Append(" 1=0");
            }
            // The plan-number conditions sit inside parentheses so this approval test applies to
            // all of them; without the brackets the "and" would bind only to the last "or" term.
            builder.Append(@") and t_pub_plan_master.approve_flag = '1'");

            return _helper.GetData(builder.ToString());
        }
        #endregion

        /// <summary>
        /// 获取商品满减
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <returns></returns>
        public DataTable GetPlanOfPG(string in_item, string branchNo, string vipType)
        {
            // Returns detail rows of approved whole-order PG plans that run today for this branch
            // and member type; in_item is not read by this query.
            StringBuilder planBuilder = new StringBuilder();
            planBuilder.Append("select t_pub_plan_master.plan_no,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end,t_pub_plan_master.vipnew_flag ");
            planBuilder.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            planBuilder.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no='PG' ");
            // The week column is a seven-character flag string starting with Monday. Under SQL
            // Server's default DATEFIRST of 7, DATEPART(dw) gives Sunday 1 through Saturday 7, so
            // Wednesday (4) reads character 3 and Sunday falls to the second branch and reads
            // character 7.
            planBuilder.Append(" and (( DATEPART(dw, getdate())>1 and substring(t_pub_plan_master.week, DATEPART(dw, getdate())-1, 1) = '1') OR ( DATEPART(dw, getdate())=1 and substring(t_pub_plan_master.week, 7, 1) = '1')) ");
            // Style 121 gives 'yyyy-mm-dd', so the comparison is against today's date only and a
            // plan is active through the whole of its end date.
            planBuilder.Append(" and (convert(char(10),getdate(),121) between begin_date and end_date) ");
            planBuilder.AppendFormat(" and (t_pub_plan_master.plan_no in (select plan_no from t_pub_plan_branch where t_pub_plan_branch.plan_no = t_pub_plan_master.plan_no and branch_no = '{0}')) ", SqlStr(branchNo));
            // With no member type, only plans open to non-members match: empty, null, 'ALL', 'N'
            // or '无'.
            if (string.IsNullOrEmpty(vipType))
            {
                planBuilder.AppendFormat(" and (t_pub_plan_master.vip_type = '' or t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type is null  or t_pub_plan_master.vip_type = 'N' or t_pub_plan_master.vip_type = '无' ) ");
            }
            else
            {
                // vip_type holds a comma-separated list; wrapping both sides in commas makes the
                // match exact per entry, e.g. vipType 'B' matches ',A,B,' but 'B' does not match
                // ',AB,'. 'ALL', 'Y' and '无' plans also match any member.
                planBuilder.AppendFormat(" and (charindex(',{0},',','+t_pub_plan_master.vip_type+',') > 0 or t_pub_plan_master.vip_type ='ALL'  or t_pub_plan_master.vip_type = 'Y' or t_pub_plan_master.vip_type = '无') ", SqlStr(vipType));
            }

            string sql = planBuilder.ToString();
            return _helper.GetData(sql);
        }

        /// <summary>
        /// 获取商品满减--new
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <returns></returns>
        public DataTable GetPlanOfPGNew(string in_item, string branchNo, string vipType)
        {
            // Returns one row per PG detail group for today's active plans in this branch, with
            // the matching item line for the items in in_item or NULL values when no item in the
            // group matches.
            StringBuilder planBuilder = new StringBuilder();
            // Placeholder {1} is inserted as given, so in_item must already be a parenthesised,
            // quoted list such as ('001','002'); only the branch number passes through SqlStr.
            planBuilder.AppendFormat(@"select  
                        a.plan_no,
                        a.is_time,
                        a.time_begin,a.time_end,a.vipnew_flag,
                        b.row_id,b.group_id,
                        c.flow_id,c.row_id as row_id_r,
                        c.group_id as group_id_r,
                        c.range_flag,isnull(c.item_no,'NOITEM') as item_no,
                        c.value,c.extvalue,c.limit_qty,c.num1,c.num2,c.num3,c.other1,c.other2,c.other3
                        from t_pub_plan_master a with(nolock),
                        (
                        select t1.plan_no,t1.row_id,t1.group_id from t_pub_plan_detail_b t1 with(nolock),t_pub_plan_master t2 with(nolock)
                        where t1.plan_no = t2.plan_no and t2.approve_flag = '1' and t2.rule_no = 'PG'
                        and (convert(char(10),getdate(),121) between t2.begin_date and t2.end_date)
                        group by t1.plan_no,t1.row_id,t1.group_id
                        ) b
                        left join t_pub_plan_detail_b c with(nolock) on c.plan_no = b.plan_no and c.row_id = b.row_id and c.group_id = b.group_id
                        and c.item_no in {1}
                        where a.plan_no = b.plan_no
                        and a.approve_flag = '1' and a.rule_no='PG'
                        and (convert(char(10),getdate(),121) between a.begin_date and a.end_date)
                        and (( DATEPART(dw, getdate())>1 and substring(a.week, DATEPART(dw, getdate())-1, 1) = '1') OR ( DATEPART(dw, getdate())=1 and substring(a.week, 7, 1) = '1'))
                        and a.plan_no in (select plan_no from t_pub_plan_branch where t_pub_plan_branch.plan_no = a.plan_no and branch_no = '{0}')", SqlStr(branchNo), in_item);
            // Member-type filtering follows the same rules as GetPlanOfPG: non-member plans when
            // vipType is empty, comma-list membership or the catch-all values otherwise.
            if (string.IsNullOrEmpty(vipType))
            {
                planBuilder.AppendFormat(" and (a.vip_type = '' or a.vip_type ='ALL' or a.vip_type is null  or a.vip_type = 'N' or a.vip_type = '无' ) ");
            }
            else
            {
                planBuilder.AppendFormat(" and (charindex(',{0},',','+a.vip_type+',') > 0 or a.vip_type ='ALL'  or a.vip_type = 'Y' or a.vip_type = '无') ", SqlStr(vipType));
            }
            string sql = planBuilder.ToString();
            return _helper.GetData(sql);

        }

        /// <summary>
        /// 通过促销方案号获取商品满减数据
        /// </summary>
        /// <param name="planNoList"></param>
        /// <returns></returns>
        public DataTable GetPlanOfPGByPlanNo(List<string> planNoList)
        {
            // Reads PG detail rows for given plan numbers with no date, weekday or branch test,
            // only the approval flag and rule number.
            StringBuilder planBuilder = new StringBuilder();
            planBuilder.Append("select t_pub_plan_master.plan_no,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.vipnew_flag");
            planBuilder.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            planBuilder.Append(" where t_pub_plan_master.approve_flag = '1' and  t_pub_plan_master.rule_no='PG'  and ( ");
            bool first = true;
            foreach (string sPlanNo in planNoList)
            {
                //只查询生效中的规则
                if (first)
                {
                    planBuilder.Append(" t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                    first = false;
                }
                else
                {
                    planBuilder.Append(" or t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                }
            }
            // An empty list leaves "( " open, so "1=0" is written to close a valid, always-false
            // condition and return no rows.
            if (first)
                planBuilder.Append(" 1=0");
            planBuilder.Append(" )");

            return _helper.GetData(planBuilder.ToString());
        }

        /// <summary>
        /// 查询已经促销的数量---用于限折
        /// </summary>
        /// <param name="limitType"></param>
        /// <param name="plan_no"></param>
        /// <param name="card_id"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetSoldQty(string limitType, string plan_no, string card_id, string itemNo)
        {
            // Counts what a member has already bought under a limited promotion so the caller can
            // compare it with the limit. The query depends on the schema (spec_sheet_no present or
            // not), on the configured product and on limitType; any exception, including one from
            // a null limitType reaching ToLower, makes the method return 0.
            try
            {
                // The default window runs from today 00:00:00 to tomorrow 00:00:00; the week and
                // month cases move only the start, so every window ends at the next midnight,
                // which BETWEEN includes.
                string dtBegin = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                string dtEnd = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                DateTime now = DateTime.Now;
                string sql = string.Empty;
                // Fetches the context again rather than using _spCon; both come from
                // SpContext.GetMcContext.
                var sParam = SpContext.GetMcContext();
                // In this schema sale lines carry the plan in spec_sheet_no and the member card
                // sits on t_rm_payflow, so the member test is an EXISTS on the payment row of the
                // same flow.
                if (this._helper.ColumnExists("t_rm_saleflow", "spec_sheet_no"))
                {
                    // For the one configured product (matched by name or by id) returns are
                    // recorded as sell_way 'B' and are subtracted; e.g. 3 sold and 1 returned
                    // gives 2. Other products sum sale_qnty as stored.
                    if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                    {
                        sql = "select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id)";
                    }
                    else
                    {
                        // Fallback query used when limitType matches none of the cases below: the
                        // member's total quantity under the plan across all items and all time.
                        sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id)";
                    }
                    //限购类型limitType:1单品 3日 4周 5月 6单日
                    if (limitType == "1")
                    {
                        if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                        {
                            sql = "select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no";
                        }
                        else
                        {
                            sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no";
                        }
                    }
                    //3日
                    if (limitType == "3")
                    {
                        if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                        {
                            sql = @"select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                        else
                        {
                            sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                    }
                    //周
                    if (limitType == "4")
                    {
                        if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                        {
                            sql = @"select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                        else
                        {
                            sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                        // Turns DayOfWeek (Sunday 0) into days since Monday: Wednesday 3 becomes
                        // 2, so the window starts Monday; Sunday 0 becomes 6, reaching back to the
                        // Monday six days earlier.
                        int weekday = (int)now.DayOfWeek;
                        if (weekday == 0)
                        {
                            weekday = 6;
                        }
                        else
                        {
                            weekday = weekday - 1;
                        }
                        dtBegin = now.AddDays(-weekday).ToString("yyyy-MM-dd 00:00:00");
                    }
                    //月
                    if (limitType == "5")
                    {
                        if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                        {
                            sql = @"select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                        else
                        {
                            sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                    and a.oper_date between @dt_begin and @dt_end ";
                        }
                        // AddDays(1 - Day) steps back to the first of the month; on the 17th it
                        // subtracts 16 days.
                        dtBegin = now.AddDays(1 - now.Day).ToString("yyyy-MM-dd 00:00:00");
                    }
                    //单日
                    if (limitType == "6")
                    {
                        // Type 6 counts distinct sale flows (transactions) today rather than
                        // quantity, and is the same query for every product.
                        sql = @"select count(distinct(flow_no)) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) and a.item_no = @item_no
                                and a.oper_date between @dt_begin and @dt_end ";
                    }
                    //单品(活动内)
                    if (limitType == "7")
                    {
                        // Type 7 limits the item across the whole plan for all customers, so the
                        // card filter is dropped.
                        if (sParam.SParam.ProductName == "e店通10门店系统" || sParam.SParam.ProductId == "estore10")
                        {
                            sql = "select isnull(SUM(case when sell_way ='B' then -1*sale_qnty else sale_qnty end),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and a.item_no = @item_no";
                        }
                        else
                        {
                            sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and a.item_no = @item_no";
                        }
                    }
                    // 'vb' is compared case-insensitively and counts the member's transactions
                    // under the plan today, over all items.
                    if (limitType.ToLower() == "vb")
                    {
                        sql = @"select count(distinct(flow_no)) from t_rm_saleflow a where a.spec_sheet_no=@plan_no and exists (select 1 from t_rm_payflow where flow_no = a.flow_no and vip_no = @card_id) 
                                and a.oper_date between @dt_begin and @dt_end ";
                    }
                }
                else
                {
                    // Older schema: the plan number and member card are stored on t_rm_saleflow
                    // itself, so no payflow join is needed and returns are not netted for any
                    // product.
                    sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id";
                    //限购类型limitType:1单品 3日 4周 5月 6单日
                    if (limitType == "1")
                    {
                        sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id and item_no = @item_no";
                    }
                    //3日
                    if (limitType == "3")
                    {
                        sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id and item_no = @item_no
                                and oper_date between @dt_begin and @dt_end ";
                    }
                    //周
                    if (limitType == "4")
                    {
                        sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id and item_no = @item_no
                                and oper_date between @dt_begin and @dt_end ";
                        int weekday = (int)now.DayOfWeek;
                        if (weekday == 0)
                        {
                            weekday = 6;
                        }
                        else
                        {
                            weekday = weekday - 1;
                        }
                        dtBegin = now.AddDays(-weekday).ToString("yyyy-MM-dd 00:00:00");
                    }
                    //月
                    if (limitType == "5")
                    {
                        sql = @"select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id and item_no = @item_no
                                and oper_date between @dt_begin and @dt_end ";
                        dtBegin = now.AddDays(1 - now.Day).ToString("yyyy-MM-dd 00:00:00");

                    }
                    //单日
                    if (limitType == "6")
                    {
                        sql = @"select count(distinct(flow_no)) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id and item_no = @item_no
                                and oper_date between @dt_begin and @dt_end ";
                    }
                    //单品(活动内)
                    if (limitType == "7")
                    {
                        sql = "select isnull(SUM(sale_qnty),0) from t_rm_saleflow where plan_no=@plan_no and item_no = @item_no";
                    }
                    if (limitType.ToLower() == "vb")
                    {
                        sql = @"select count(distinct(flow_no)) from t_rm_saleflow where plan_no=@plan_no and card_id=@card_id 
                                and oper_date between @dt_begin and @dt_end ";
                    }
                }
                // All five parameters are always supplied even when the chosen SQL uses fewer; SQL
                // Server ignores the unreferenced ones. Dates go as 'yyyy-MM-dd 00:00:00' text for
                // the server to convert.
                SqlParameter[] parameters = { new SqlParameter("@plan_no", plan_no),
                                              new SqlParameter("@card_id", card_id),
                                              new SqlParameter("@dt_begin", dtBegin),
                                              new SqlParameter("@dt_end", dtEnd),
                                              new SqlParameter("@item_no", itemNo)};
                object obj = _helper.GetSingle(sql, parameters);
                decimal result = SISString.TryDec(obj);
                return result;
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// 获取赠送商品的编码和数量 1:plan_no 2:rowid
        /// 针对赠品数量类型为条件数类型的赠送商品
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetSendDetail(string plan_no, int rowid)
        {
            // Returns the gift detail lines of one plan row, i.e. parameters starting with BARCODE
            // or R, joined to item master data through rule_val.
            try
            {
                StringBuilder builder = new StringBuilder();
                // para_id strips the prefixes so matching lines pair up: 'BARCODE3' and 'R3' both
                // give '3'. The left join keeps lines whose rule_val is not a known item, with
                // NULL item columns.
                builder.Append(@"select A.plan_no,A.rule_para,A.rule_val,B.item_no,B.item_name,B.item_rem ,B.item_subno ,B.unit_no,B.sale_price,REPLACE(REPLACE(A.rule_para,'BARCODE',''),'R','') as para_id from t_pub_plan_detail A left join t_bd_item_info B on A.rule_val=B.item_no ");
                builder.AppendFormat(" where A.plan_no='{0}' and A.row_id={1} and (A.rule_para like 'BARCODE%' or A.rule_para like 'R%') ", SqlStr(plan_no), rowid);
                DataTable dt = _helper.GetData(builder.ToString());

                return dt;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line, so logs show
                // this method rather than the point inside GetData where it failed.
                throw ex;//返回出错
            }
        }

        /// <summary>
        ///  获取赠送商品1:plan_no 2:isflag
        ///  针对赠品数量类型为买满类型的赠送商品
        /// </summary>
        /// <param name="plan_no">促销方案号</param>
        /// <param name="_FImultipleFlag">是否多倍</param>
        /// <returns></returns>
        public DataTable GetSendDetail(string plan_no, bool _FImultipleFlag)
        {
            // Lists gift items of a plan with their quantities; each BARCODEn row gives the item
            // and its paired Rn row in the same row_id gives the quantity. _FImultipleFlag is not
            // read here.
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(@"select plan1.item_no,plan1.real_qty,plan1.real_qty as base_real_qty,B.item_name,B.unit_no,B.sale_price,B.sale_price,B.item_rem,B.item_subno from ");
                builder.Append("(select A.rule_val as item_no,");
                // SUBSTRING from position 8 skips the seven letters of 'BARCODE', so 'BARCODE12'
                // looks up rule_para 'R12' and returns its rule_val as real_qty; it is NULL when
                // no such row exists.
                builder.Append("(select rule_val from t_pub_plan_detail temp where temp.plan_no=A.plan_no and temp.row_id=A.row_id and temp.rule_para='R'+SUBSTRING(A.rule_para,8,len(A.rule_para)-7)) as real_qty ");
                builder.Append(" from t_pub_plan_detail A ");
                builder.Append(" where A.plan_no=@plan_no and A.rule_para like 'BARCODE%') plan1 left join t_bd_item_info B on plan1.item_no=B.item_no ");
                SqlParameter[] parameters = { new SqlParameter("@plan_no", plan_no) };


                DataTable dt = _helper.GetData(builder.ToString(), parameters);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;//返回出错
            }
        }

        /// <summary>
        /// Searches up to 50 branch-priced items whose code starts with item_no (the caller
        /// supplies any wildcard), optionally restricted by brand-and-class prefix pairs and,
        /// unless rule_no is 'MA', by a maximum price.
        /// </summary>
        public DataTable GetSendDetail(string branch_no, List<string> brand, List<string> cls, string item_no, decimal maxPrice, string rule_no)
        {
            StringBuilder builder = new StringBuilder();
            List<SqlParameter> lstParamatet = new List<SqlParameter>();
            builder.Append(@"select top 50 A.item_no,A.item_name,B.sale_price 
                            from   t_bd_item_info as A,t_pc_branch_price as B 
                            where  B.branch_no = @branch_no and 
                            B.item_no like @item_no and 
                            B.item_no = A.item_no  ");
            // The opening bracket, the brand-by-class loops and the closing code are guarded by
            // the same test, so either all of the bracketed condition is written or none of it.
            if (brand.Count > 0 && cls.Count > 0)
            {
                builder.Append(" and(");
            }
            // Builds the cross product of brands and classes; two brands and three classes give
            // six "(brand like and class like) or" terms.
            foreach (string str in brand)
            {
                foreach (string x in cls)
                {
                    builder.Append("(A.item_brand like '");
                    builder.Append(SqlStr(str));
                    builder.Append("%' and A.item_clsno like '");
                    builder.Append(SqlStr(x));
                    builder.Append("%') or");
                }
            }
            if (brand.Count > 0 && cls.Count > 0)
            {
                // Removes the trailing "or" left by the last loop pass before closing the bracket.
                builder.Remove(builder.Length - 2, 2);
                // For 'MA' no price condition follows, so the bracket is closed without a trailing
                // "and".
                if (rule_no == "MA")
                {
                    builder.Append(") ");
                }
                else
                {
                    builder.Append(") and ");
                }

            }
            if (rule_no != "MA")
            {
                // When no bracketed group was written, the WHERE clause still ends with a join
                // condition, so an "and" is needed before the price test.
                if (brand.Count == 0 || cls.Count == 0)
                {
                    builder.Append(" and");
                }
                builder.Append(" B.sale_price<=@sale_price");
            }

            lstParamatet.Add(new SqlParameter("@branch_no", branch_no));
            lstParamatet.Add(new SqlParameter("@item_no", item_no));
            // @sale_price is always added, even for 'MA' where the SQL does not reference it.
            lstParamatet.Add(new SqlParameter("@sale_price", maxPrice));


            return _helper.GetData(builder.ToString(), lstParamatet.ToArray());
        }

        /// <summary>
        /// Returns the class or brand codes of a plan; both output columns hold the raw code, and
        /// names are looked up elsewhere.
        /// </summary>
        public DataTable GetMClsBrand(string plan_no, string range_flag)
        {
            try
            {
                // 'C' selects class rows (CLS...) and any other flag selects brand rows
                // (BRAND...); the pattern is passed as a parameter, not concatenated.
                string range = range_flag.Equals("C") ? "CLS%" : "BRAND%";
                StringBuilder builder = new StringBuilder();
                builder.Append("select rule_val as clsBrandNo,rule_val as clsBrandName ");
                builder.Append(" from t_pub_plan_detail where plan_no=@plan_no and rule_para like @range ");
                string sql = builder.ToString();
                // A flag of 'M', after trim and upper-casing, replaces the query with one that
                // returns class and brand rows together; the @range parameter is still supplied
                // but unused.
                if (range_flag.Trim().ToUpper() == "M")//处理以前版本的数据
                {
                    sql = @"select rule_val as clsBrandNo,rule_val as clsBrandName 
                            from t_pub_plan_detail where plan_no=@plan_no and (rule_para like 'CLS%' or rule_para like 'BRAND%')";
                }
                SqlParameter[] parameters = { new SqlParameter("@plan_no", plan_no), new SqlParameter("@range", range) };
                DataTable dt = _helper.GetData(sql, parameters);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;//返回出错
            }
        }

        /// <summary>
        /// Returns every detail column of a plan with no filter on rule parameter.
        /// </summary>
        public DataTable GetMClsBrandByPlan_no(string plan_no)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("select * from t_pub_plan_detail where plan_no = @plan_no");
            SqlParameter[] parameters = { new SqlParameter("@plan_no", plan_no) };
            DataTable dt = _helper.GetData(builder.ToString(), parameters);
            return dt;
        }

        /// <summary>
        /// 获取方案赠送礼券详情
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        public DataTable GetPlanDetailGift(string planNo)
        {
            // Gift voucher settings of a plan are the detail rows whose parameter starts with GAM,
            // GID, GQT, GDATE or GSTARDAY; the caller pairs them by name.
            string sql = "SELECT rule_para, rule_val FROM t_pub_plan_detail WHERE plan_no = @plan_no AND (rule_para LIKE 'GAM%' OR rule_para LIKE 'GID%' OR rule_para LIKE 'GQT%' OR rule_para LIKE 'GDATE%' OR rule_para LIKE 'GSTARDAY%')";
            return _helper.GetData(sql, new SqlParameter("@plan_no", planNo));
        }
        //获取vipday促销方案
        public DataTable GetVipDay(string planNo)
        {
            // planNo is inserted as given into IN (...), so the caller must pass quoted,
            // comma-separated plan numbers, e.g. 'P1','P2'.
            string sql = string.Format(@"
                                select a.plan_no, a.is_vip_day,a.vip_day_list ,a.is_spec_day,a.spec_day_type,a.spec_valid_type 
                                  from t_pub_plan_master a
                                 where a.plan_no in({0})
                               ", planNo);
            return _helper.GetData(sql);
        }

        /// <summary>
        /// 获取全场有效的方案
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <returns></returns>
        public DataTable GetPromotionInvolved(string branchNo)
        {
            // Finds approved plans of rule DQ, PQ or PG with range flag 'I' that are active now
            // and assigned to the branch; weekday and member type are returned unfiltered for the
            // caller to test.
            string sql = string.Format(@"SELECT a.plan_no, a.vip_type, a.week, a.rule_no, a.sect_dis, a.over_nodis
                        FROM t_pub_plan_master a
                        WHERE a.approve_flag = '1' AND a.range_flag = 'I'
                        AND a.rule_no IN ('DQ', 'PQ', 'PG')
                        AND GETDATE() BETWEEN a.begin_date AND a.end_date
                        AND EXISTS (SELECT NULL FROM t_pub_plan_branch b WHERE b.plan_no = a.plan_no AND b.branch_no = '{0}')", SqlStr(branchNo));
            return _helper.GetData(sql);
        }

        /// <summary>
        /// 根据促销方案获取促销内容
        /// </summary>
        /// <param name="listPlaNo">方案编号</param>
        /// <returns></returns>
        public DataTable GetPlanDetailsByPlanNo(List<string> listPlaNo)
        {
            // Builds IN ('a','b') by closing the bracket on the last element; an empty list writes
            // "NULL)", and IN (NULL) matches no row.
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT plan_no, row_id, rule_para, rule_val FROM t_pub_plan_detail with(nolock) WHERE plan_no IN (");
            for (int i = 0; i < listPlaNo.Count; i++)
            {
                if (i == listPlaNo.Count - 1)
                {
                    builder.AppendFormat("'{0}')", SqlStr(listPlaNo[i]));
                }
                else
                {
                    builder.AppendFormat("'{0}',", SqlStr(listPlaNo[i]));
                }
            }
            if (listPlaNo.Count == 0)
            {
                builder.Append("NULL)");
            }

            return _helper.GetData(builder.ToString());
        }

        /// <summary>
        /// 根据List<planNo>查出不参与累计的planNo
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetNotAccFlag(List<string> plan_no)
        {
            // Each plan number is trimmed, quoted and followed by a comma, and a final '' closes
            // the list, so ['P1','P2'] gives IN ('P1','P2','') and an empty list gives IN ('').
            // Only plans flagged notacc_flag '1' come back.
            string plan_nos = string.Empty;
            foreach (string str in plan_no)
            {
                plan_nos = plan_nos + "'" + SqlStr(str.Trim()) + "',";
            }
            plan_nos = plan_nos + "''";
            string sql = " SELECT plan_no FROM t_pub_plan_master WHERE plan_no in (" + plan_nos + ") and notacc_flag ='1' ";
            return _helper.GetData(sql);
        }

        public System.Data.DataTable Get_sendfq_pos(string branch_no, string card_type, string cardId, string cur_items)
        {
            // Calls the returned-voucher procedure only when it exists as a stored procedure (type
            // 'P'); otherwise returns null, which callers must handle.
            if (_helper.DbObjectExists("pr_pub_get_sendfq", "P"))
            {
                string sql = "pr_pub_get_sendfq";
                SqlParameter[] parameters = { new SqlParameter("@branch_no", branch_no), 
                                                new SqlParameter("@vip_type",card_type), 
                                                new SqlParameter("@as_cardid",cardId),
                                                new SqlParameter("@cur_items",cur_items) };
                return _helper.GetData(sql, parameters, true);
            }
            else
                return null;
        }

        #region 返券密集处理

        //返券处理
        public DataTable GetPlanOfFQ(string plans)
        {
            // Reads detail rows of approved FQ plans in the given list, with no date or branch
            // check; plans is inserted as a raw quoted list.
            StringBuilder builder = new StringBuilder();
            builder.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.begin_date,t_pub_plan_master.end_date,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val ");
            builder.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            builder.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no='FQ' ");
            builder.AppendFormat(" and  t_pub_plan_master.plan_no in ({0}) ", plans);
            return _helper.GetData(builder.ToString());
        }

        /// <summary>
        /// 更新已返券数量
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="planNo"></param>
        /// <param name="icb_type"></param>
        /// <param name="icb_no"></param>
        /// <param name="dec_qty"></param>
        /// <param name="iTrans"></param>
        /// <returns></returns>
        public int UpdateFQ_dec_qty(string cardId, string planNo, string icb_type, string icb_no, decimal dec_qty, IDbTransaction iTrans)
        {
            // Adds dec_qty to the recorded returned-voucher quantity of one card, plan and
            // voucher; ISNULL makes a null starting value count as 0. It runs inside the caller's
            // transaction and returns the helper's count of affected rows.
            string sql = "update t_rm_vip_fq set dec_qty=ISNULL(dec_qty,0)+@dec_qty where card_id=@card_id and plan_no=@plan_no and icb_type=@icb_type and icb_no=@icb_no ";
            List<SqlParameter> parameters = new List<SqlParameter>()
                {
                   new SqlParameter("@card_id", SqlDbType.VarChar, 15) { Value = cardId },
                   new SqlParameter("@plan_no", SqlDbType.VarChar, 20) { Value = planNo },
                   new SqlParameter("@icb_type", SqlDbType.VarChar, 20) { Value = icb_type },
                   new SqlParameter("@icb_no", SqlDbType.VarChar, 20) { Value = icb_no },
                   new SqlParameter("@dec_qty",SqlDbType.Decimal) { Value=dec_qty}
                };

            return _helper.ExecuteSqlEx(sql, parameters, iTrans);
        }

        /// <summary>
        /// Same update as the overload above but not executed: it returns the SQL and its
        /// parameters in a PosSqlClass so the caller can run it later, for example in a batch with
        /// other statements.
        /// </summary>
        public PosSqlClass UpdateFQ_dec_qty(string cardId, string planNo, string icb_type, string icb_no, decimal dec_qty)
        {
            PosSqlClass posSql = new PosSqlClass();
            string sql = "update t_rm_vip_fq set dec_qty=ISNULL(dec_qty,0)+@dec_qty where card_id=@card_id and plan_no=@plan_no and icb_type=@icb_type and icb_no=@icb_no ";
            posSql.Sql = sql;
            SqlParameter[] parameters = { new SqlParameter("@card_id",cardId), 
                                          new SqlParameter("@plan_no",planNo), 
                                          new SqlParameter("@icb_type",icb_type), 
                                          new SqlParameter("@icb_no", icb_no), 
                                          new SqlParameter("@dec_qty",dec_qty) };
            posSql.paramDetail = new List<SqlParameter>(parameters);
            return posSql;
        }

        #endregion

        #region 礼券促销方案

        /// <summary>
        /// 获取礼券促销方案
        /// </summary>
        /// <param name="branchNo">门店编码</param>
        /// <returns></returns>
        public DataTable GetPromoteFQ(string branchNo)
        {
            // Reads detail rows of approved, non-accumulating FQ plans active today at the branch,
            // adding today's date as curr_date so the caller can compare against the server's date
            // rather than the local clock.
            string sql = @"SELECT a.week, a.is_time, a.time_begin, a.time_end, b.rule_para, b.rule_val, CONVERT(CHAR(10), GETDATE(), 121) AS curr_date
                FROM t_pub_plan_master a
                INNER JOIN t_pub_plan_detail b ON a.plan_no = b.plan_no
                WHERE a.approve_flag = '1' AND a.notacc_flag = '1' AND a.rule_no = 'FQ'
                AND CONVERT(CHAR(10), GETDATE(), 121) BETWEEN a.begin_date AND a.end_date
                AND EXISTS (SELECT NULL FROM t_pub_plan_branch t1 WHERE a.plan_no = t1.plan_no AND t1.branch_no = @branch_no)";
            return _helper.GetData(sql, new SqlParameter("@branch_no", branchNo));
        }

        #endregion

        /// <summary>
        /// Counts how many separate sales this member has already made under the plan since its
        /// confirm date (or today only when byDay is set): sales flows found in t_rm_saleflow plus
        /// vouchers issued for the plan whose sale is not tagged with it. The result is the sum
        /// returned as a boxed int.
        /// </summary>
        public object GetVipLimitCount(string planNo, string range_flag, string buy_item, DateTime planConfirmDate, string cardId, bool byDay = false)
        {
            // When UseEqualForPP is set, brand codes are matched exactly instead of by prefix, so
            // brand 'BB' does not also match 'BBX'.
            bool isEq = _spCon.SParam.UseEqualForPP;//使用= 兼容如“BB条码”双促
            bool isNewGift = false;
            string sql = string.Empty;

            string subSql = string.Empty;
            // The spec_sheet_no schema keeps the member card on t_rm_payflow (first payment line,
            // flow_id 1); the older schema keeps it on the sale line. isNewGift remembers which
            // one applies so the voucher queries can exclude the right column later.
            if (_helper.ColumnExists("t_rm_saleflow", "spec_sheet_no"))
            {
                isNewGift = true;
                subSql = @"SELECT DISTINCT b.flow_no FROM t_rm_saleflow a with(nolock),t_rm_payflow b with(nolock) 
                            WHERE a.oper_date >= @confirm_date and b.oper_date >= @confirm_date 
                            and a.flow_no = b.flow_no and b.flow_id = 1 
						    and (a.spec_sheet_no = @plan_no)
                            AND a.sell_way = 'A'
						    AND b.vip_no = @card_id";
            }
            else
            {
                isNewGift = false;
                subSql = @"SELECT DISTINCT a.flow_no FROM t_rm_saleflow a with(nolock)
                            WHERE a.oper_date >= @confirm_date
						    and (a.plan_no = @plan_no)
                            AND a.sell_way = 'A'
						    AND a.card_id = @card_id";
            }

            if (byDay)
            {
                // Style 121 truncated to ten characters compares calendar dates only, restricting
                // both schemas to sales made today.
                subSql += " AND convert(varchar(10),a.oper_date,121) = convert(varchar(10),getdate(),121)";
            }

            // Range 'A' counts every qualifying flow; other ranges count only flows that also
            // contain an item in the plan's class prefix ('C'), brand ('B') or exact item ('I').
            // Any other flag counts all flows through the outer query without an item filter.
            if (range_flag == "A")
            {
                sql = "SELECT COUNT(1) from (" + subSql + ") t";
            }
            else
            {
                sql = "SELECT COUNT(DISTINCT flow_no) FROM t_rm_saleflow t with(nolock) where t.flow_no in (" + subSql + ") ";
                if (range_flag == "C")
                {
                    sql = sql + " and t.item_no in (select item_no from t_bd_item_info c with(nolock) where c.item_no = t.item_no and c.item_clsno like '" + SqlStr(buy_item) + "%')";
                }
                else if (range_flag == "B")
                {
                    if (isEq)//一次购满20 判断是否指定商品
                    {
                        sql = sql + " and t.item_no in (select item_no from t_bd_item_info c with(nolock) where c.item_no = t.item_no and c.item_brand like '" + SqlStr(buy_item) + "')";
                    }
                    else
                    {
                        sql = sql + " and t.item_no in (select item_no from t_bd_item_info c with(nolock) where c.item_no = t.item_no and c.item_brand like '" + SqlStr(buy_item) + "%')";
                    }
                }
                else if (range_flag == "I")
                {
                    sql = sql + " and t.item_no = '" + SqlStr(buy_item) + "'";
                }
            }

            // The three parameters are shared by both schemas and by the voucher queries below.
            int giftCnt_gift = SISString.TryInt(_helper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                        new SqlParameter("@confirm_date", planConfirmDate),
                                                                        new SqlParameter("@card_id", cardId)));
            // Voucher counting sits in its own try, so a failure there is logged and leaves
            // giftCnt at its last value (0 unless set) while the sales count is still returned.
            int giftCnt = 0;
            //没有礼券数据，如果使用了礼券中台则从礼券中台查找
            try
            {
                //是否启用礼券赠送和核销逻辑回写  --上传回写t_pub_gift_certificate_log表，核销回写t_pub_gift_certificate表
                //app_env_pub---------使用礼券赠送核销逻辑回写  1：是，0：否
                sql = "select count(1) from t_sys_system where sys_var_id = 'use_Pub_GiftInterface' and sys_var_value = '1'";
                // The system flag chooses the gift-centre table t_pub_gift_certificate; otherwise
                // the local t_rm_gift_certificate is used, with whichever column layout the schema
                // has.
                if (System.Convert.ToInt32(_helper.GetSingle(sql)) > 0)
                {
                    // Only plans whose rule is FG, FL, MG or ML issue vouchers, so other plans
                    // skip the voucher count entirely.
                    sql = "select count(1) from t_pub_plan_master where plan_no = '" + SqlStr(planNo) + "' and rule_no in ('FG','FL','MG','ML')";
                    if (System.Convert.ToInt32(_helper.GetSingle(sql)) > 0)
                    {
                        //已经领券和以促销方案参加的活动，他们的销售单号是一致的。
                        sql = @"select COUNT(DISTINCT a.sale_flow_no) from t_pub_gift_certificate a with(nolock) 
                                where a.vmplan_no = @plan_no and a.card_id = @card_id and a.oper_date >=@confirm_date";
                        // Sales already tagged with the plan in t_rm_saleflow were counted by the
                        // first query; excluding them here stops one sale from being counted
                        // twice.
                        sql += string.Format(" and not exists(select 1 from t_rm_saleflow with(nolock) where flow_no = a.sale_flow_no and {0} = @plan_no)", isNewGift ? "spec_sheet_no" : "plan_no");
                        if (byDay)
                        {
                            sql += " AND convert(varchar(10),a.oper_date,121) = convert(varchar(10),getdate(),121)";
                        }
                        //商品 判断赠品关联的销售单的商品
                        if (range_flag == "C")
                        {
                            sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_clsno like '" + SqlStr(buy_item) + "%' )";
                        }
                        else if (range_flag == "B")
                        {
                            if (isEq)//一次购满20 判断是否指定商品
                            {
                                sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "' )";
                            }
                            else
                            {
                                sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "%' )";
                            }
                        }
                        else if (range_flag == "I")
                        {
                            sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = '" + SqlStr(buy_item) + "')";
                        }
                        // The gift-centre query runs on the separate gift database when
                        // InitGiftConn has created it, otherwise on the main database.
                        if (_spCon.SParam.giftDbHelper != null)
                        {
                            giftCnt = SISString.TryInt(_spCon.SParam.giftDbHelper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                        new SqlParameter("@confirm_date", planConfirmDate),
                                                                        new SqlParameter("@card_id", cardId)));
                            LogWriter.WriteLog("礼券中台 giftDbHelper->giftCnt:" + giftCnt);
                        }
                        else
                        {
                            giftCnt = SISString.TryInt(_helper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                        new SqlParameter("@confirm_date", planConfirmDate),
                                                                        new SqlParameter("@card_id", cardId)));
                            LogWriter.WriteLog("礼券中台 _helper->giftCnt:" + giftCnt);
                        }
                    }
                }
                else
                {
                    // Older local voucher table with the sale recorded in qi_sheetno and the
                    // member in card_no; the same exclusion and range filters apply as above.
                    if (_helper.ColumnExists("t_rm_gift_certificate", "vmplan_no") && _helper.ColumnExists("t_rm_gift_certificate", "qi_sheetno"))
                    {
                        sql = "select count(1) from t_pub_plan_master where plan_no = '" + SqlStr(planNo) + "' and rule_no in ('FG','FL','MG','ML')";
                        if (System.Convert.ToInt32(_helper.GetSingle(sql)) > 0)
                        {
                            //已经领券和以促销方案参加的活动，他们的销售单号是一致的。
                            sql = @"select COUNT(DISTINCT a.qi_sheetno) from t_rm_gift_certificate a with(nolock) 
                                where a.vmplan_no = @plan_no and a.card_no = @card_id and a.oper_date >=@confirm_date";
                            sql += string.Format(" and not exists(select 1 from t_rm_saleflow with(nolock) where flow_no = a.qi_sheetno and {0} = @plan_no)", isNewGift ? "spec_sheet_no" : "plan_no");
                            if (byDay)
                            {
                                sql += " AND convert(varchar(10),a.oper_date,121) = convert(varchar(10),getdate(),121)";
                            }
                            //商品 判断赠品关联的销售单的商品
                            if (range_flag == "C")
                            {
                                sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.qi_sheetno and b.item_no = c.item_no and c.item_clsno like '" + SqlStr(buy_item) + "%' )";
                            }
                            else if (range_flag == "B")
                            {
                                if (isEq)//一次购满20 判断是否指定商品
                                {
                                    sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.qi_sheetno and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "' )";
                                }
                                else
                                {
                                    sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.qi_sheetno and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "%' )";
                                }
                            }
                            else if (range_flag == "I")
                            {
                                sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock) where b.flow_no = a.qi_sheetno and b.item_no = '" + SqlStr(buy_item) + "')";
                            }
                            giftCnt = SISString.TryInt(_helper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                        new SqlParameter("@confirm_date", planConfirmDate),
                                                                        new SqlParameter("@card_id", cardId)));
                        }
                    }
                    else
                    {
                        // Alternative local layout storing the sale in sale_flow_no and the member
                        // in card_id; if neither layout's columns exist, giftCnt stays 0.
                        if (_helper.ColumnExists("t_rm_gift_certificate", "vmplan_no") && _helper.ColumnExists("t_rm_gift_certificate", "sale_flow_no") && _helper.ColumnExists("t_rm_gift_certificate", "card_id"))
                        {
                            sql = "select count(1) from t_pub_plan_master where plan_no = '" + SqlStr(planNo) + "' and rule_no in ('FG','FL','MG','ML')";
                            if (System.Convert.ToInt32(_helper.GetSingle(sql)) > 0)
                            {
                                //已经领券和以促销方案参加的活动，他们的销售单号是一致的。
                                sql = @"select COUNT(DISTINCT a.sale_flow_no) from t_rm_gift_certificate a with(nolock) 
                                where a.vmplan_no = @plan_no and a.card_id = @card_id and a.oper_date >=@confirm_date";
                                sql += string.Format(" and not exists(select 1 from t_rm_saleflow with(nolock) where flow_no = a.sale_flow_no and {0} = @plan_no)", isNewGift ? "spec_sheet_no" : "plan_no");
                                if (byDay)
                                {
                                    sql += " AND convert(varchar(10),a.oper_date,121) = convert(varchar(10),getdate(),121)";
                                }
                                //商品 判断赠品关联的销售单的商品
                                if (range_flag == "C")
                                {
                                    sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_clsno like '" + SqlStr(buy_item) + "%' )";
                                }
                                else if (range_flag == "B")
                                {
                                    if (isEq)//一次购满20 判断是否指定商品
                                    {
                                        sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "' )";
                                    }
                                    else
                                    {
                                        sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock),t_bd_item_info c with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = c.item_no and c.item_brand like '" + SqlStr(buy_item) + "%' )";
                                    }
                                }
                                else if (range_flag == "I")
                                {
                                    sql = sql + " AND exists(select 1 from t_rm_saleflow b with(nolock) where b.flow_no = a.sale_flow_no and b.item_no = '" + SqlStr(buy_item) + "')";
                                }
                                giftCnt = SISString.TryInt(_helper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                            new SqlParameter("@confirm_date", planConfirmDate),
                                                                            new SqlParameter("@card_id", cardId)));
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            // Example: 2 tagged sales plus 1 voucher whose sale carries no plan tag gives 3.
            return giftCnt_gift + giftCnt;
        }

        //当第N次 使用到 礼券
        public object GetGiftCount(string branch_no, string planNo, string giftType)
        {
            // Counts vouchers issued today under the plan by the given branch in the gift-centre
            // database; giftType is not used. Returns -1 when no gift connection can be made and 0
            // after a logged error.
            int nCount = 0;

            try
            {
                if (_spCon.SParam.giftDbHelper == null)
                {
                    // InitGiftConn returns true even when the ini has no gift settings and no
                    // helper was made, so the null re-check is what decides the -1 result.
                    if (!InitGiftConn() || _spCon.SParam.giftDbHelper == null)
                        return -1;
                }

                string sql = "";
                sql = @"select COUNT(1) from t_pub_gift_certificate a with(nolock) 
                                where a.vmplan_no = @plan_no and send_branch = @send_branch
                                AND a.oper_date >= CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 121))
                                AND a.oper_date < DATEADD(DAY, 1, CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 121)))";
                nCount = SISString.TryInt(_spCon.SParam.giftDbHelper.GetSingle(sql, new SqlParameter("@plan_no", planNo),
                                                                      new SqlParameter("@send_branch", branch_no)));
                LogWriter.WriteLog("礼券中台 giftDbHelper->GetGiftCount:" + nCount + ",plan_no:" + planNo + ",send_branch:" + branch_no);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
            return nCount;
        }

        //礼券中台数据库连接拼接
        public bool InitGiftConn()
        {
            // Creates the shared gift-centre DBHelper once from pubProm.ini. It returns true only
            // when the helper was missing on entry and the setup ran without an exception; it
            // returns false when a helper already existed, and an exception clears the helper so a
            // later call retries.
            bool result = false;
            try
            {
                if (_spCon.SParam.giftDbHelper == null)
                {
                    LogWriter.WriteLog("礼券中台连接开始2->" + _spCon.SParam.AppDir);
                    string iniPath = string.Empty;
                    // An empty AppDir falls back to the process's current directory for the ini
                    // file.
                    if (_spCon.SParam.AppDir.Length > 0)
                    {
                        iniPath = System.IO.Path.Combine(_spCon.SParam.AppDir, "pubProm.ini");
                    }
                    else
                    {
                        iniPath = System.IO.Path.Combine(Environment.CurrentDirectory, "pubProm.ini");
                    }
                    string giftUrl = SIIniFile.GetLocalSysParam("app_env", "GI_WebApiUrl", "", iniPath);
                    string giftConnStr = SIIniFile.GetLocalSysParam("app_env", "GI_ServerConnStr", "", iniPath);
                    //giftServer|giftDataBase|giftUserName|giftPassword
                    if (!string.IsNullOrEmpty(giftUrl) || !string.IsNullOrEmpty(giftConnStr))
                    {
                        string giftServer = string.Empty;
                        string giftDataBase = string.Empty;
                        string giftUserName = string.Empty;
                        string giftPassword = string.Empty;
                        if (!string.IsNullOrEmpty(giftConnStr))
                        {
                            // The connection string holds server|database|user|password, with the
                            // password stored encrypted and decrypted through GFunc.StrDecrypt.
                            string[] strArr = giftConnStr.Split('|');
                            if (strArr.Length > 0)
                            {
                                giftServer = strArr[0];
                                giftDataBase = strArr[1];
                                giftUserName = strArr[2];
                                giftPassword = GFunc.StrDecrypt(strArr[3]);
                            }
                        }
                        _spCon.SParam.giftDbHelper = new DBHelper();
                        _spCon.SParam.giftDbHelper.webApiHelper.WebApiUrl = giftUrl;
                        // The database port and one further argument are passed empty, and the
                        // application id from the context is included in the connection string.
                        _spCon.SParam.giftDbHelper.ConnectString = _spCon.SParam.giftDbHelper.GetConnectString(giftServer, "", giftDataBase, giftUserName, giftPassword, _spCon.SParam.AppId, "");
                        _spCon.SParam.giftDbHelper.SetSqlConn();
                    }
                    LogWriter.WriteLog("礼券中台连接结束2");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                _spCon.SParam.giftDbHelper = null;
            }
            return result;
        }

        /// <summary>
        /// Reads one named rule parameter of a plan; if several detail rows share the name,
        /// GetSingle takes the first value returned.
        /// </summary>
        public object GetPlanRuleValue(string planNo, string paramName)
        {
            string sql = "SELECT rule_val FROM t_pub_plan_detail WHERE plan_no = @plan_no AND rule_para = @rule_para";
            return _helper.GetSingle(sql, new SqlParameter("@plan_no", planNo), new SqlParameter("@rule_para", paramName));
        }

        public object GetEtGiveQty(string plan_no)
        {
            // top 1 guards against duplicate plan numbers; the value is returned unconverted for
            // the caller to interpret.
            string sql = string.Format("SELECT top 1 et_give_qty FROM t_pub_plan_master WITH(NOLOCK) WHERE plan_no = '{0}'", SqlStr(plan_no));
            return _helper.GetSingle(sql);
        }

        //读取特价规则
        public DataTable GetPromSpecPrice(string promType, string branchNo, string vipType)
        {
            // Reads active special-price rules of one type for the branch and member status.
            // vipType1 turns the member type into 'Y' (member) or 'N' (none) so a rule can target
            // all members, non-members, or one type.
            try
            {
                string vipType1 = "N";
                if (!string.IsNullOrEmpty(vipType))
                {
                    vipType1 = "Y";
                }
                string strSQL = string.Empty;
                SqlParameter[] parameters = null;
                // '@' rules return discount and use the item_no column as the class number; they
                // have a weekday filter but no time-of-day filter.
                if (promType == "@")
                {
                    strSQL = @"
SELECT distinct 
        t_rm_spec_price.sheet_no,
		t_rm_spec_price.item_no AS cls_no,
			t_rm_spec_price.pp_no,
			t_rm_spec_price.num_flag,
			isnull(t_rm_spec_price.reach_val,0) as reach_val,
			t_rm_spec_price.cls_flag,
			t_rm_spec_price.cls_list,
            t_rm_spec_price.discount,
			t_rm_spec_price.vip_type
 FROM t_rm_spec_price
WHERE  
        ( t_rm_spec_price.branch_no = @branch_no) AND  
		( t_rm_spec_price.special_type = '@' ) and
		( Convert(varchar(10),GetDate(),121) between Convert(varchar(10),start_date,121) and Convert(varchar(10),end_date,121) ) 
        and (vip_type ='ALL' or vip_type = '无' or isnull(vip_type,'')=@vip_type or vip_type = @vip_type1) AND 
            ( substring(week, DATEPART(dw, getdate()), 1) = '1') 
Order by reach_val desc
";
                    parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo),
                                                       new SqlParameter("@vip_type", vipType),
                                                       new SqlParameter("@vip_type1", vipType1) };
                }
                // The tests are independent ifs on distinct codes; a promType matching none leaves
                // strSQL empty and parameters null, and both are still passed to GetData.
                if (promType == "9")
                {
                    strSQL = @"
SELECT distinct 
        t_rm_spec_price.sheet_no,
		t_rm_spec_price.cls_no,
		t_rm_spec_price.pp_no,
		isnull(t_rm_spec_price.reach_val,0) as reach_val,
		t_rm_spec_price.vip_type
 FROM t_rm_spec_price
WHERE ( t_rm_spec_price.branch_no = @branch_no) AND  
		( t_rm_spec_price.special_type = '9' ) and
		( Convert(varchar(10),GetDate(),121) between Convert(varchar(10),start_date,121) and Convert(varchar(10),end_date,121) ) and
		( (begin_time='00:00:00' and end_time='00:00:00') or (Convert(varchar(8),getdate(),108) between begin_time and end_time) )
        and (vip_type ='ALL' or vip_type = '无' or isnull(vip_type,'')=@vip_type or vip_type = @vip_type1) 
Order by reach_val desc
";
                    parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo),
                                                       new SqlParameter("@vip_type", vipType),
                                                       new SqlParameter("@vip_type1", vipType1)};
                }
                // 'p' and 'm' are compared case-insensitively here, while the SQL filters
                // special_type on the lower-case letter.
                if (promType.ToLower() == "p")
                {
                    strSQL = @"
SELECT distinct 
        t_rm_spec_price.sheet_no,
		t_rm_spec_price.cls_no,
			t_rm_spec_price.pp_no,
			t_rm_spec_price.num_flag,
			isnull(t_rm_spec_price.reach_val,0) as reach_val,
			t_rm_spec_price.cls_flag,
			t_rm_spec_price.cls_list,
			t_rm_spec_price.vip_type
 FROM t_rm_spec_price
WHERE  
        ( t_rm_spec_price.branch_no = @branch_no) AND  
		( t_rm_spec_price.special_type = 'p' ) and
		( Convert(varchar(10),GetDate(),121) between Convert(varchar(10),start_date,121) and Convert(varchar(10),end_date,121) ) and
		( (begin_time='00:00:00' and end_time='00:00:00') or (Convert(varchar(8),getdate(),108) between begin_time and end_time) )
        and (vip_type ='ALL' or vip_type = '无' or isnull(vip_type,'')=@vip_type or vip_type = @vip_type1) 
Order by reach_val desc
";
                    parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo),
                                                       new SqlParameter("@vip_type",vipType),
                                                       new SqlParameter("@vip_type1",vipType1)};
                }
                if (promType.ToLower() == "m")
                {
                    // 'm' rules also return add_val and send_val, defaulted to 0 when null.
                    strSQL = @"
SELECT distinct 
        t_rm_spec_price.sheet_no,
		t_rm_spec_price.cls_no,
			t_rm_spec_price.pp_no,
			t_rm_spec_price.num_flag,
			isnull(t_rm_spec_price.reach_val,0) as reach_val,
			t_rm_spec_price.cls_flag,
			t_rm_spec_price.cls_list,
			isnull(t_rm_spec_price.add_val,0) as add_val,
			isnull(t_rm_spec_price.send_val,0) as send_val,
			t_rm_spec_price.vip_type
 FROM t_rm_spec_price
WHERE  
        ( t_rm_spec_price.branch_no = @branch_no) AND  
		( t_rm_spec_price.special_type = 'm' ) and
		( Convert(varchar(10),GetDate(),121) between Convert(varchar(10),start_date,121) and Convert(varchar(10),end_date,121) ) and
		( (begin_time='00:00:00' and end_time='00:00:00') or (Convert(varchar(8),getdate(),108) between begin_time and end_time) )
        and (vip_type ='ALL' or vip_type = '无' or isnull(vip_type,'')=@vip_type or vip_type = @vip_type1) 
Order by reach_val desc
";
                    parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo),
                                                       new SqlParameter("@vip_type",vipType),
                                                       new SqlParameter("@vip_type1",vipType1)};
                }
                DataTable dt = _helper.GetData(strSQL, parameters);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //读取特价商品
        public DataTable GetPromSpecPriceItems(string inSheetNos, string branchNo)
        {
            // Lists items, special prices and quantity limits of the given sheets in this branch;
            // inSheetNos is inserted as a raw quoted list and only the branch is parameterised.
            try
            {

                string strSQL = string.Empty;
                SqlParameter[] parameters = null;

                strSQL = string.Format(@"
SELECT   
		t_rm_spec_price.item_no,
		t_rm_spec_price.spe_price,		 
		t_rm_spec_price.sheet_no,
        t_rm_spec_price.sale_qty,
        t_bd_item_info.item_name 
 FROM t_rm_spec_price 
    INNER JOIN t_bd_item_info on t_rm_spec_price.item_no= t_bd_item_info.item_no
WHERE   t_rm_spec_price.branch_no = @branch_no  AND  
		t_rm_spec_price.sheet_no in ({0})
", inSheetNos);

                parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo) };

                DataTable dt = _helper.GetData(strSQL, parameters);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads approved, open (sheet_status '0') VB price sheets with their item lines, valid
        /// today for this branch or for 'ALL' branches and for this member status; vipType1 works
        /// as in GetPromSpecPrice.
        /// </summary>
        public DataTable GetVB(string branchNo, string vipType)
        {
            try
            {
                string vipType1 = "N";
                if (!string.IsNullOrEmpty(vipType))
                {
                    vipType1 = "Y";
                }
                string strSQL = string.Empty;
                SqlParameter[] parameters = null;

                strSQL = string.Format(@"
SELECT  
        t_pc_price_flow_master.sheet_no, 
		isnull(t_pc_price_flow_master.add_val,0) as add_val,
        isnull(t_pc_price_flow_master.reach_val,0) as reach_val,
        t_pc_price_flow_master.other1,
        t_pc_price_flow_master.other2,
        t_pc_price_flow_detail.price_type,
        t_pc_price_flow_detail.item_no 
 FROM t_pc_price_flow_master 
    INNER JOIN t_pc_price_flow_detail on t_pc_price_flow_master.sheet_no= t_pc_price_flow_detail.sheet_no
WHERE  t_pc_price_flow_master.trans_no='VB' AND t_pc_price_flow_master.approve_flag='1'AND sheet_status='0' AND 
    (t_pc_price_flow_master.branch_no ='ALL' OR t_pc_price_flow_master.branch_no = @branch_no ) AND  
		(vip_type ='ALL' or vip_type = '无' or isnull(vip_type,'')=@vip_type or vip_type = @vip_type1) AND 
        ( Convert(varchar(10),GetDate(),121) between Convert(varchar(10),t_pc_price_flow_master.valid_date,121) and Convert(varchar(10),t_pc_price_flow_master.end_date,121) ) AND 
        substring(t_pc_price_flow_master.week, DATEPART(dw, getdate()), 1) = '1' 
");
                parameters = new SqlParameter[] { new SqlParameter("@branch_no", branchNo),
                                                   new SqlParameter("@vip_type",vipType),
                                                   new SqlParameter("@vip_type1",vipType1) };
                DataTable dt = _helper.GetData(strSQL, parameters);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same selection as GetPlanOfPG but for DM plans, adding range flag, section discount,
        /// over-no-discount and time window columns for the caller.
        /// </summary>
        public DataTable GetPlanOfDM(string branchNo, string vipType)
        {
            StringBuilder planBuilder = new StringBuilder();
            planBuilder.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.range_flag,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val,t_pub_plan_master.sect_dis,t_pub_plan_master.over_nodis,t_pub_plan_master.is_time,t_pub_plan_master.time_begin,t_pub_plan_master.time_end ");
            planBuilder.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            planBuilder.Append(" where (t_pub_plan_master.approve_flag = '1') and t_pub_plan_master.rule_no='DM' ");
            planBuilder.Append(" and (( DATEPART(dw, getdate())>1 and substring(t_pub_plan_master.week, DATEPART(dw, getdate())-1, 1) = '1') OR ( DATEPART(dw, getdate())=1 and substring(t_pub_plan_master.week, 7, 1) = '1')) ");
            planBuilder.Append(" and (convert(char(10),getdate(),121) between begin_date and end_date) ");
            planBuilder.AppendFormat(" and (t_pub_plan_master.plan_no in (select plan_no from t_pub_plan_branch where t_pub_plan_branch.plan_no = t_pub_plan_master.plan_no and branch_no = '{0}')) ", SqlStr(branchNo));
            if (string.IsNullOrEmpty(vipType))
            {
                planBuilder.AppendFormat(" and (t_pub_plan_master.vip_type = '' or t_pub_plan_master.vip_type ='ALL' or t_pub_plan_master.vip_type is null  or t_pub_plan_master.vip_type = 'N' or t_pub_plan_master.vip_type = '无' ) ");
            }
            else
            {
                planBuilder.AppendFormat(" and (charindex(',{0},',','+t_pub_plan_master.vip_type+',') > 0 or t_pub_plan_master.vip_type ='ALL'  or t_pub_plan_master.vip_type = 'Y' or t_pub_plan_master.vip_type = '无') ", SqlStr(vipType));
            }

            string sql = planBuilder.ToString();
            return _helper.GetData(sql);
        }

        /// <summary>
        /// 通过促销方案号获取满立减数据
        /// </summary>
        /// <param name="planNoList"></param>
        /// <returns></returns>
        public DataTable GetPlanOfDMByPlanNo(List<string> planNoList)
        {
            // DM counterpart of GetPlanOfPGByPlanNo: approval and rule only, no date or branch
            // test, and an empty list yields "1=0".
            StringBuilder planBuilder = new StringBuilder();
            planBuilder.Append("select t_pub_plan_master.plan_no,t_pub_plan_master.range_flag,t_pub_plan_detail.row_id,t_pub_plan_detail.rule_para,t_pub_plan_detail.rule_val ");
            planBuilder.Append(" from t_pub_plan_master inner join t_pub_plan_detail on t_pub_plan_master.plan_no=t_pub_plan_detail.plan_no ");
            planBuilder.Append(" where t_pub_plan_master.approve_flag = '1' and  t_pub_plan_master.rule_no='DM'  and ( ");
            bool first = true;
            foreach (string sPlanNo in planNoList)
            {
                //只查询生效中的规则
                if (first)
                {
                    planBuilder.Append(" t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                    first = false;
                }
                else
                {
                    planBuilder.Append(" or t_pub_plan_master.plan_no = '" + SqlStr(sPlanNo) + "'");
                }
            }
            if (first)
                planBuilder.Append(" 1=0");
            planBuilder.Append(" )");
            string sql = planBuilder.ToString();
            return _helper.GetData(sql);
        }

        #region 商品有关
        /// <summary>
        /// 查询库存
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetItemStockQty(string stockNo, string itemNo)
        {
            // Sums stock over every branch whose number starts with stockNo, e.g. '01' also covers
            // '0101'; when no row matches, SUM gives NULL, which goes to SISString.TryDec.
            try
            {
                string sql = " select sum(stock_qty) as stock_qty from t_im_branch_stock where branch_no like @branch_no and item_no = @item_no ";
                SqlParameter[] parameters = { new SqlParameter("@branch_no", SqlDbType.VarChar), 
                                                new SqlParameter("@item_no", SqlDbType.VarChar)
                                            };
                parameters[0].Value = stockNo + "%";
                parameters[1].Value = itemNo;
                object obj = _helper.GetSingle(sql, parameters);
                return SISString.TryDec(obj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //检查商品是否存在
        public bool ItemExists(string itemNo)
        {
            // Selects the constant 1, so TryInt gives 1 when the item exists and the test is true;
            // the code is trimmed first.
            string sql = "select 1 from t_bd_item_info where item_no = @itemNo";
            object obj = _helper.GetSingle(sql, new SqlParameter("@itemNo", itemNo.Trim()));
            return SISString.TryInt(obj) > 0;
        }

        /// <summary>
        /// Resolves a barcode to its item number; the trimmed string comes back through
        /// SISString.TryStr, so a caller tests it for emptiness instead of a boolean.
        /// </summary>
        public string ItemBarcodeExist(string itemNo)
        {
            string sql = "select item_no from t_bd_item_barcode where item_barcode = @itemNo ";
            object obj = _helper.GetSingle(sql, new SqlParameter("@itemNo", itemNo.Trim()));
            return SISString.TryStr(obj).Trim();
        }
        //获取商品的类型
        public string GetItemType(string item_no)
        {
            // Returns 'B' for every item without querying.
            return "B";
        }

        /// <summary>
        /// Returns the item name for an exact code, or whatever SISString.TryStr gives when no row
        /// is found.
        /// </summary>
        public string GetItemName(string itemNo)
        {
            string sql = " select item_name from t_bd_item_info where item_no = @item_no  ";
            object objItemName = null;
            try
            {
                objItemName = _helper.GetSingle(sql, new SqlParameter("item_no", itemNo));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return SISString.TryStr(objItemName);
        }

        /// <summary>
        /// 查询商品类系名称
        /// </summary>
        /// <param name="clsNo"></param>
        /// <returns></returns>
        public string GetItemClsName(string clsNo)
        {
            string sql = " SELECT  item_clsname FROM t_bd_item_cls WHERE item_clsno = @item_clsno ";
            object objItemClsName = null;
            try
            {
                objItemClsName = _helper.GetSingle(sql, new SqlParameter("item_clsno", clsNo));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return SISString.TryStr(objItemClsName);
        }

        /// <summary>
        /// 查询商品品牌名称
        /// </summary>
        /// <param name="brandNo"></param>
        /// <returns></returns>
        public string GetItemBrandName(string brandNo)
        {
            // Uses the dedicated brand table when it exists as a user table (type 'U'); otherwise
            // brands live in the base-code table under type 'PP'.
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            if (_helper.DbObjectExists("t_bd_item_brand", "U"))
                sql.Append("select item_brandname FROM t_bd_item_brand where item_brandno = @item_brandno");
            else
                sql.Append("select item_brandname = code_name from t_bd_base_code where type_no='PP' and code_id = @item_brandno");

            object objItemBrandName = null;
            try
            {
                objItemBrandName = _helper.GetSingle(sql.ToString(), new SqlParameter("item_brandno", brandNo));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return SISString.TryStr(objItemBrandName);
        }

        /// <summary>
        /// 查询条码的库存
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="itemBarcode"></param>
        /// <returns></returns>
        public decimal GetItemBarCodeStockQty(string stockNo, string itemNo, string itemBarcode)
        {
            // Barcode-level stock is not read from the database; every call returns 0.
            return 0;
        }

        /// <summary>
        /// 根据商品编码获取商品信息(查询商品表) i
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public List<t_bd_item_info> GetItemInfoByOne(string itemNo)
        {
            // Maps item rows into t_bd_item_info objects; an empty code returns an empty list
            // without a query.
            List<t_bd_item_info> listItemNo = new List<t_bd_item_info>();
            string sql = string.Empty;

            if (itemNo == string.Empty)
            {
                return listItemNo;
            }

            // spec_price is the constant 0.00 and is copied into base_price below, so base_price
            // always starts at 0 for the caller to fill in.
            sql = @" select item_no, item_subno ,item_rem ,item_name , sale_price ,0.00 as spec_price, vip_price ,
                            item_subname ,item_clsno , item_size , main_supcust ,unit_no,measure_flag from t_bd_item_info
                            where item_no = @itemNo";
            DataTable dt = _helper.GetData(sql, new SqlParameter("itemNo", itemNo));
            
            foreach (DataRow r in dt.Rows)
            {
                t_bd_item_info item = new t_bd_item_info();
                item.item_no = SISString.TryStr(r["item_no"]);
                item.item_subno = SISString.TryStr(r["item_subno"]);
                item.item_name = SISString.TryStr(r["item_name"]);
                item.item_rem = SISString.TryStr(r["item_rem"]);
                item.item_subname = SISString.TryStr(r["item_subname"]);
                item.item_clsno = SISString.TryStr(r["item_clsno"]);
                item.item_size = SISString.TryStr(r["item_size"]);
                item.main_supcust = SISString.TryStr(r["main_supcust"]);
                item.unit_no = SISString.TryStr(r["unit_no"]);
                item.sale_price = SISString.TryDec(r["sale_price"]);
                item.vip_price = SISString.TryDec(r["vip_price"]);
                item.base_price = SISString.TryDec(r["spec_price"]);
                item.measure_flag = SISString.TryStr(r["measure_flag"]);

                listItemNo.Add(item);
            }
            return listItemNo;
        }

        public System.Data.DataTable GetItemInfo(string branchNo, string itemNo)
        {
            // The left join on the branch price lets a branch price override the master sale
            // price, which is used when the branch has no row.
            string sql = @"select a.item_no,
                            a.item_name,
                            a.item_clsno,
                            a.item_brand,
                            a.item_size,
                            isnull(b.sale_price,a.sale_price) as sale_price
	                    from t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no = @branch_no
	                    where a.item_no = @item_no";
            SqlParameter[] parameters = { new SqlParameter("@branch_no", branchNo), new SqlParameter("@item_no", itemNo.Trim()) };
            return _helper.GetData(sql, parameters, false);
        }

        public System.Data.DataTable GetItemInfoBySubCode(string branchNo, string itemNoSubCode)
        {
            // Looks up an item by a sub-barcode; branch prices, VIP prices, the sale flag, the
            // class and brand rates and the average cost come from database functions evaluated
            // per row for @branch_no, and stock_num defaults to 0 when the barcode has no stock
            // row.
            string sql = @" select t_bd_item_info.item_no,t_bd_item_info.item_subno,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_clsno,t_bd_item_info.sale_min_price,
                               t_bd_item_info.allow_flag,t_bd_item_info.price,dbo.fn_get_branch_price(t_bd_item_info.item_no,'sale_price',@branch_no) as sale_price,t_bd_item_info.item_rem,
                               t_bd_item_info.en_gift,t_bd_item_info.memo,t_bd_item_info.is_onlycard,t_bd_item_info.limited_num,t_bd_item_info.presell_num,
                               t_bd_item_subcode.item_barcode,
                               t_bd_item_subcode.color_code,
                               (SELECT code_name FROM dbo.t_bd_base_code WHERE code_id=dbo.t_bd_item_subcode.color_code AND type_no='CO') AS color_name,
                               (SELECT code_name FROM dbo.t_bd_base_code WHERE code_id=dbo.t_bd_item_subcode.size_code AND type_no='SI' AND size_group_id='SI') AS size_name,
                               dbo.t_bd_item_subcode.size_code,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price',@branch_no) as vip_price,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price2',@branch_no) as vip_price2,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price3',@branch_no) as vip_price3,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price4',@branch_no) as vip_price4,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price5',@branch_no) as vip_price5,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'sale_flag',@branch_no) as sale_flag,
                               t_bd_item_info.measure_flag,t_bd_item_info.item_brand,t_bd_item_info.combine_sta,t_bd_item_info.status,t_bd_item_info.sale_flag,
                               t_bd_item_info.item_stock,
                               ISNULL((select stock_qty FROM dbo.t_im_barcode_stock WHERE t_im_barcode_stock.item_no= t_bd_item_subcode.item_barcode AND t_im_barcode_stock.branch_no=@branch_no),0) AS stock_num,t_bd_item_info.en_dis,t_bd_item_info.change_price,t_bd_item_info.promote_flag,t_bd_item_info.dpfm_type,t_bd_item_info.return_rate,
                               dbo.fn_get_cls_rate(t_bd_item_info.item_clsno) as clss_rate,dbo.fn_get_brand_rate(t_bd_item_info.item_brand) as Brand_rate,t_bd_item_info.vip_acc_flag,
                               isnull(t_bd_item_info.vip_acc_num,0) vip_acc_num,t_bd_item_info.sup_rate,
                               dbo.fn_get_avg_cost(@branch_no,t_bd_item_subcode.item_no) as cost_price,t_bd_item_info.unit_no,isnull(t_bd_item_info.item_size,'') as item_size,
                                ISNULL(colorcode.code_name,pro_code1) AS pro_code1,ISNULL(sizecode.code_name,pro_code2) AS pro_code2
                               from t_bd_item_info INNER JOIN t_bd_item_subcode
                               ON t_bd_item_info.item_no=t_bd_item_subcode.item_no
                                left outer join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno)
                                    left outer join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand)
                                    left outer join t_bd_base_code colorcode on t_bd_item_info.pro_code1=colorcode.code_id and colorcode.type_no='S1'
                                    left outer join t_bd_base_code sizecode on t_bd_item_info.pro_code2=sizecode.code_id and sizecode.type_no='S2'
                               where t_bd_item_subcode.item_barcode = @itemNoSubCode ";
            return _helper.GetData(sql, new SqlParameter("@branch_no", branchNo), new SqlParameter("@itemNoSubCode", itemNoSubCode.Trim()));
        }


        public System.Data.DataTable GetBranchPrice(string branchNo, string itemNo)
        {
            // Returns the full set of branch price columns for one item; an empty table means the
            // branch has no price row.
            string sql = "select price,sale_price,base_price,vip_price,vip_price2,vip_price3,vip_price4,vip_price5,sale_flag from t_pc_branch_price where branch_no = @branchNo and item_no = @itemNo";
            return _helper.GetData(sql, new SqlParameter("@branchNo", branchNo), new SqlParameter("@itemNo", itemNo));
        }

        #endregion

        #region 礼券类型

        /// <summary>
        /// Calls the gift-type procedure with one id or a comma-joined list such as 'T1,T2'; an
        /// empty array returns null without a call.
        /// </summary>
        public DataTable GetGiftTypes(string[] typeIds)
        {
            StringBuilder sqlBuilder = new StringBuilder("pr_pub_prom_gifttype");
            SqlParameter[] parameters = null;
            if (typeIds.Length <= 0)
                return null;

            if (typeIds.Length == 1)
            {
                parameters = new SqlParameter[] { new SqlParameter("@gift_type", typeIds[0]) };
            }
            else
            {
                parameters = new SqlParameter[] { new SqlParameter("@gift_type", string.Join(",", typeIds.Select(p => p.ToString()))) };
            }
            return _helper.GetData(sqlBuilder.ToString(), parameters, true);

        }

        /// <summary>
        /// 获取礼券类型的范围的名称--新增按照数组的形式的语句形式
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <param name="tableName"></param>
        /// <param name="keyNos"></param>
        /// <returns></returns>
        public DataTable GetTypeRangeName(string key, string name, string tableName, params string[] keyNos)
        {
            // Builds "key='v1' OR key='v2'" over the given values, e.g. item_clsno='01' OR
            // item_clsno='02'; the key, column and table names are used as text, so only values
            // are quoted. No values returns null.
            if (keyNos.Length == 0)
                return null;
            IEnumerable<string> conditions = new List<string>(keyNos).Select(x => string.Format("{0}='{1}'", key, SqlStr(x)));

            return _helper.GetData(string.Format("SELECT {0} FROM {1} WHERE {2} ", name, tableName, string.Join(" OR ", conditions)));
        }
        #endregion
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="sys_var_id"></param>
        /// <param name="defalutVal"></param>
        /// <returns></returns>
        public string GetParamValue(string sys_var_id, string defalutVal)
        {
            // Returns defalutVal when the parameter row is missing, through SISString.TryStr's
            // default argument.
            string sql = " select sys_var_value from t_sys_system where sys_var_id=@sys_var_id ";
            object obj = _helper.GetSingle(sql, new SqlParameter("@sys_var_id", sys_var_id));
            return SISString.TryStr(obj, defalutVal);
        }

        /// <summary>
        /// Returns the single item special price for now at this branch: PT uses each detail row's
        /// time window, PS uses the plan window when is_time is '1', and PM needs a detail row
        /// whose other2..other3 range contains now. Branch stop entries drop a row, and the latest
        /// confirm date wins through top 1.
        /// </summary>
        public System.Data.DataTable GetPSPrice(string branchNo, string itemNo, string time, string vipType = "")
        {
            string sql = @"SELECT top 1  b.plan_no,spec_price = round(a.value,2),spec_flag = '^'+ b.rule_no,a.limit_qty
                               FROM t_pub_plan_detail_b a with(nolock), t_pub_plan_master b with(nolock), t_pub_plan_branch c with(nolock) 
                               WHERE a.item_no = @item_no AND c.branch_no =  @branch_no  
                               AND b.begin_date <=  CONVERT(CHAR(10), Getdate(), 121) 
                               AND b.end_date   >= CONVERT(CHAR(10), Getdate(), 121)
                               and ((DATEPART(dw, getdate())>1 and substring(b.week, DATEPART(dw, getdate())-1, 1)= '1') OR (DATEPART(dw, getdate())=1 and substring(b.week, 7, 1) = '1'))
                               and b.range_flag='I'
                               AND ( (b.rule_no ='PT' and @time BETWEEN a.begin_time AND a.end_time) or 
                                    (b.rule_no ='PS' and (isnull(b.is_time,'0') ='0' or 
                                                         (b.is_time ='1' and @time BETWEEN b.time_begin AND b.time_end)
                                                        )
                                    ) or (b.rule_no = 'PM' and exists(select 1 from t_pub_plan_detail_b where plan_no = a.plan_no and item_no = a.item_no and getdate() between other2 and other3))
                                  )";
            sql += " and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = a.plan_no and s.branch_no = @branch_no and s.detail_id = a.row_id) ";
            if (string.IsNullOrEmpty(vipType))
            {
                // Without a member type only non-member plans qualify; with one, the comma-wrapped
                // list test matches exact entries as in GetPlanOfPG.
                sql += "and (b.vip_type = 'N' or b.vip_type = 'ALL' or b.vip_type = '' or b.vip_type is null or b.vip_type = '无')";
            }
            else
            {
                sql += string.Format("and (charindex(',{0},',','+b.vip_type+',') > 0 or b.vip_type ='ALL'  or b.vip_type = 'Y' or b.vip_type = '无') ", SqlStr(vipType));
            }
            sql += @"AND b.rule_no In ('PS','PT','PM')
					           AND b.plan_no = a.plan_no
					           AND c.plan_no = a.plan_no
					           and b.approve_flag = '1' 
					           order by b.confirm_date desc";
            SqlParameter[] parameters = {	new SqlParameter("@branch_no", SqlDbType.VarChar),
											new SqlParameter("@time", SqlDbType.VarChar),
											new SqlParameter("@item_no",SqlDbType.VarChar)
										};
            parameters[0].Value = branchNo;
            parameters[1].Value = time;
            parameters[2].Value = itemNo;
            return _helper.GetData(sql, parameters);
        }

        public System.Data.DataTable GetPSPrice2(string branchNo, string itemNo, string time, string vipType = "", List<t_rm_saleflow> listSaleFlow = null)
        {
            string sql = @"SELECT b.plan_no,spec_price = round(a.value,2),spec_flag = '^'+ b.rule_no,a.item_no
                               FROM t_pub_plan_detail_b a with(nolock), t_pub_plan_master b with(nolock), t_pub_plan_branch c with(nolock) 
                               WHERE ";
            if (listSaleFlow != null && listSaleFlow.Count > 0)
            {
                string sItem_nos = string.Empty;
                // Each sale line's item number is escaped and quoted, e.g. two lines give
                // '001','002'; duplicate items are listed twice, which IN tolerates.
                sItem_nos = string.Join(",", (listSaleFlow.ConvertAll<string>(delegate(t_rm_saleflow a) { return "'" + SqlStr(a.item_no) + "'"; })).ToArray());
                sql += " a.item_no in (" + sItem_nos + ")";
            }
            else
            {
                sql += " a.item_no = @item_no ";
            }
            sql += @" AND c.branch_no =  @branch_no  
                               AND b.begin_date <=  CONVERT(CHAR(10), Getdate(), 121) 
                               AND b.end_date   >= CONVERT(CHAR(10), Getdate(), 121)
                               and ((DATEPART(dw, getdate())>1 and substring(b.week, DATEPART(dw, getdate())-1, 1)= '1') OR (DATEPART(dw, getdate())=1 and substring(b.week, 7, 1) = '1'))
                               and b.range_flag='I'
                               AND ( (b.rule_no ='PT' and @time BETWEEN a.begin_time AND a.end_time) or 
                                    (b.rule_no ='PS' and (isnull(b.is_time,'0') ='0' or 
                                                         (b.is_time ='1' and @time BETWEEN b.time_begin AND b.time_end)
                                                        )
                                    ) or (b.rule_no = 'PM' and exists(select 1 from t_pub_plan_detail_b where plan_no = a.plan_no and item_no = a.item_no and getdate() between other2 and other3))
                                  )";
            sql += " and not exists (select 1 from t_pub_plan_stop_branch s where s.plan_no = a.plan_no and s.branch_no = @branch_no and s.detail_id = a.row_id) ";
            if (string.IsNullOrEmpty(vipType))
            {
                sql += "and (b.vip_type = 'N' or b.vip_type = 'ALL' or b.vip_type = '' or b.vip_type is null or b.vip_type = '无')";
            }
            else
            {
                sql += string.Format("and (charindex(',{0},',','+b.vip_type+',') > 0 or b.vip_type ='ALL'  or b.vip_type = 'Y' or b.vip_type = '无') ", SqlStr(vipType));
            }
            sql += @"AND b.rule_no In ('PS','PT','PM')
					           AND b.plan_no = a.plan_no
					           AND c.plan_no = a.plan_no
					           and b.approve_flag = '1' 
					           order by b.confirm_date desc";
            SqlParameter[] parameters = {	new SqlParameter("@branch_no", SqlDbType.VarChar),
											new SqlParameter("@time", SqlDbType.VarChar),
											new SqlParameter("@item_no",SqlDbType.VarChar)
										};
            parameters[0].Value = branchNo;
            parameters[1].Value = time;
            parameters[2].Value = itemNo;
            return _helper.GetData(sql, parameters);
        }


        #region  会员等级
        /// <summary>
        /// Looks for any purchase by the card in the last six months, over all items ('A'), the
        /// plan's brand prefixes ('B'), its class prefixes ('C'), or its ITEM rows otherwise; the
        /// first matching card_id is returned, so a result shows the member has bought before.
        /// </summary>
        public object CheckVipisnew(string card_id, string range, string rangeitem)
        {
            string strchecksql = string.Empty;
            if (range == "A")
            {
                strchecksql = "select top 1 card_id from t_rm_saleflow where oper_date > DATEADD(MONTH, -6, GETDATE()) and t_rm_saleflow.card_id = @card_id";
            }
            else if (range == "B")
            {
                strchecksql = "select top 1 card_id from t_rm_saleflow where oper_date > DATEADD(MONTH, -6, GETDATE()) and t_rm_saleflow.card_id = @card_id and exists(select 1 from t_bd_item_info where t_bd_item_info.item_no = t_rm_saleflow.item_no and exists(select 1 from t_pub_plan_detail where plan_no = @rangeitem and rule_para like 'BRAND%' and t_bd_item_info.item_brand like rule_val + '%'))";
            }
            else if (range == "C")
            {
                strchecksql = "select top 1 card_id from t_rm_saleflow where oper_date > DATEADD(MONTH, -6, GETDATE()) and t_rm_saleflow.card_id = @card_id and exists(select 1 from t_bd_item_info where t_bd_item_info.item_no = t_rm_saleflow.item_no and exists(select 1 from t_pub_plan_detail where plan_no = @rangeitem and rule_para like 'CLS%' and t_bd_item_info.item_clsno like rule_val + '%'))";
            }
            else
            {
                strchecksql = "select top 1 card_id from t_rm_saleflow where oper_date > DATEADD(MONTH, -6, GETDATE()) and t_rm_saleflow.card_id = @card_id and t_rm_saleflow.item_no in (select rule_val from t_pub_plan_detail where plan_no = @rangeitem and rule_para like 'ITEM%')";
            }

            SqlParameter[] parameters = { new SqlParameter("@card_id", card_id),
                                            new SqlParameter("@rangeitem",rangeitem) };
            return _helper.GetSingle(strchecksql, parameters);

        }

        /// <summary>
        /// Counts distinct sales in which the member bought this item under the plan, all-time when
        /// range is '0' and today only otherwise.
        /// </summary>
        public object CheckVipusetime(string card_id, string range, string planno, string item)
        {
            string strchecksql = string.Empty;

            // Checks whether the product id occurs in a slash-separated list; this uses substring
            // search, so a partial id matches too, and an empty id matches because IndexOf of an
            // empty string is 0.
            if ("hbposepro/estore10/hbposev9/hbposv10/hbposv11/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
            {
                if (range == "0")
                {
                    // These products keep the card on the first payment row and the plan on
                    // spec_sheet_no, so the card is read through a correlated top 1 subquery.
                    strchecksql = "select count(distinct flow_no) from t_rm_saleflow where (select top 1 vip_no from t_rm_payflow p where p.flow_no = t_rm_saleflow.flow_no) = @card_id and item_no = @item_no and spec_sheet_no = @plan_no and sell_way = 'A'";
                }
                else
                {
                    strchecksql = "select count(distinct flow_no) from t_rm_saleflow where (select top 1 vip_no from t_rm_payflow p where p.flow_no = t_rm_saleflow.flow_no) = @card_id and item_no = @item_no and spec_sheet_no = @plan_no and sell_way = 'A' and convert(char(10),oper_date,120) = convert(char(10),GetDate(),120)";
                }
            }
            else
            {
                if (range == "0")
                {
                    strchecksql = "select count(distinct flow_no) from t_rm_saleflow where card_id = @card_id and item_no = @item_no and plan_no = @plan_no and sell_way = 'A'";
                }
                else
                {
                    strchecksql = "select count(distinct flow_no) from t_rm_saleflow where card_id = @card_id and item_no = @item_no and plan_no = @plan_no and sell_way = 'A' and convert(char(10),oper_date,120) = convert(char(10),GetDate(),120)";
                }
            }
            // Logs the chosen SQL and its inputs so usage-limit decisions can be traced.
            LogWriter.WriteLog("CheckVipusetime:" + strchecksql + "/" + card_id + "/" + item + "/" + planno);

            SqlParameter[] parameters = {
                                            new SqlParameter("@card_id", card_id),
                                            new SqlParameter("@item_no", item),
                                            new SqlParameter("@plan_no",planno)
                                        };
            return _helper.GetSingle(strchecksql, parameters);
        }



        #endregion

        #region 任选代码


        /// <summary>
        /// 任选代码
        /// </summary>
        /// <returns></returns>
        public bool PromUpdateRn(string branch_no, string plan_no, string row_id, string range_flag, string item_no, decimal specAmt)
        {
            //检查其中一条
            string sql = "select count(1) from t_pub_plan_data where plan_no = '" + SqlStr(plan_no) + "' and row_id = '" + SqlStr(row_id) + "' and isnull(item_no,'') = '" + SqlStr(item_no) + "' and branch_no = '" + SqlStr(branch_no) + "'";
            // Keeps a per-branch counter for one plan row and item: an existing row gets qty plus
            // 1 and amt plus specAmt, otherwise a row starts at qty 1 and amt specAmt.
            // isnull(item_no,'') lets an empty item code match a stored NULL.
            if (SISString.TryInt(_helper.GetSingle(sql)) > 0)
            {
                // specAmt is written into the text through decimal-to-string conversion, so the
                // numeric form follows the current culture's formatting.
                sql = "update t_pub_plan_data set qty = isnull(qty,0)+1,amt = isnull(amt,0)+" + specAmt + " where plan_no = '" + SqlStr(plan_no) + "' and row_id = '" + SqlStr(row_id) + "' and isnull(item_no,'') = '" + SqlStr(item_no) + "' and branch_no = '" + SqlStr(branch_no) + "'";
            }
            else
            {
                sql = "insert into t_pub_plan_data(plan_no,row_id,range_flag,item_no,branch_no,qty,amt) values('" + SqlStr(plan_no) + "','" + SqlStr(row_id) + "','" + SqlStr(range_flag) + "','" + SqlStr(item_no) + "','" + SqlStr(branch_no) + "',1," + specAmt + ")";
            }
            // True when the update or insert affected at least one row.
            return _helper.ExecuteSql(sql) > 0;
        }

        /// <summary>
        /// Reads the counter row kept by PromUpdateRn, with nulls shown as 0; specAmt is not part
        /// of the query.
        /// </summary>
        public System.Data.DataTable GetPromRn(string branch_no, string plan_no, string row_id, string item_no, decimal specAmt)
        {
            string sql = "select qty = isnull(qty,0),amt = isnull(amt,0) from t_pub_plan_data where plan_no = '" + SqlStr(plan_no) + "' and row_id = '" + SqlStr(row_id) + "' and isnull(item_no,'') = '" + SqlStr(item_no) + "' and branch_no = '" + SqlStr(branch_no) + "'";
            return _helper.GetData(sql);
        }
        #endregion

        /// <summary>
        /// 礼包是否有明细
        /// 没有明细，就继续中台查询GiftPackage接口
        /// 都没有，只能算1次
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public bool GiftBagNoDetail(string item_no)
        {
            // True only when the item is a gift bag (class 'QB') with no detail rows; false both
            // for normal items and for bags that have details.
            bool result = false;

            string sql = "select COUNT(1) from t_bd_item_info where item_no = '" + SqlStr(item_no) + "' and item_clsno = 'QB'";
            if (SISString.TryInt(_helper.GetSingle(sql)) > 0)
            {
                //有礼包商品
                sql = "SELECT COUNT(1) from t_rm_gift_bag_detail where bag_no = '" + SqlStr(item_no) + "'";
                result = SISString.TryInt(_helper.GetSingle(sql)) == 0;
            }
            return result;

        }

        /// <summary>
        /// 获取会员特价单
        /// </summary>
        /// <param name="whereIn"></param>
        /// <returns></returns>
        public System.Data.DataTable GetVipSpecList(string whereIn)
        {
            // whereIn is inserted as a raw quoted list; only PS plans limited to some member type
            // (not '无' or 'N') are returned.
            string sqlComm = string.Format(@" select plan_no from t_pub_plan_master with (nolock) where plan_no in({0}) and rule_no='PS' and  vip_type<>'无' and vip_type<>'N'", whereIn);
            return _helper.GetData(sqlComm);
        }
        /// <summary>
        /// 获取销售状态
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public string GetItemSaleFlag(string item_no, string branch_no)
        {
            // An item-level sale flag of '2' wins over any branch setting; otherwise the branch's
            // flag is returned, or '0' when the branch has no price row.
            string sql = @"select sale_flag from t_bd_item_info where item_no ='" + SqlStr(item_no) + "'";
            string val = "";
            object obj = null;
            obj = _helper.GetSingle(sql);
            //如果为2 则未价格停售
            if (SISString.TryStr(obj, "0") == "2")
            {
                return "2";
            }
            sql = @"select sale_flag from t_pc_branch_price where item_no ='" + SqlStr(item_no) + "' and branch_no ='" + SqlStr(branch_no) + "'";
            obj = _helper.GetSingle(sql);
            val = SISString.TryStr(obj, "0");
            return val;
        }

        //转义SQL字符串中的单引号
        private static string SqlStr(string value)
        {
            // Doubles each single quote so a value stays one SQL literal, e.g. a'b becomes a''b;
            // null is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
