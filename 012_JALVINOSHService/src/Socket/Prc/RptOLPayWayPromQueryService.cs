/*
 * Builds and runs a grouped, paged report of sales settled with the 'GIF' payment line that carry
 * promotion flags, with subtotals per promotion sheet number. Query passes the request parameters
 * to GetSqlString, which returns the SQL text and its parameter list together. Query may wrap that
 * SQL in a caller filter, then hands both to the injected database helper for grouped pagination.
 * Subtotal rows are relabelled before the grid response is returned, and any exception becomes a
 * failed response carrying the exception text.
 */
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.Socket.Prc;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;

namespace JALVINO.SH.Service.Socket.Prc
{
    /// <summary>
    /// 第三方活动销售情况服务
    /// </summary>
    [CSock.Dependency.SockService]
    public class RptOLPayWayPromQueryService : BaseRequestService<EVMETOR.SH.Trans.Contracts.DTO.Prc.RptOLPayWayPromQueryDTO>, EVMETOR.SH.Trans.Contracts.Socket.Prc.IRptOLPayWayPromQueryService
    {
        /// <summary>
        /// Resolved once in the constructor from the engine container; Query depends on it to
        /// execute the report.
        /// </summary>
        protected EVMETOR.Core.Data.IDatabaseHelper _helper;

        public RptOLPayWayPromQueryService() { _helper = EVMETOREngine.Instance.Container.Get<EVMETOR.Core.Data.IDatabaseHelper>(); }
        /// <summary>
        /// 默认排序字段
        /// </summary>
        protected override string DefaultSortField { get { return "spec_sheet_no"; } }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter> { };
            StringBuilder sb = new StringBuilder();

            // Rows whose sell_way is not 'A' get negated amounts and take their sheet number from
            // the sale behind the flow named by voucher_no. prom_way keeps the memo text before
            // '付款方式': if that marker starts at position 5, SUBSTRING(memo,0,5) returns the first 4
            // characters. The {0} slot receives the branch grant filter, so any literal brace
            // added to this text must be doubled for string.Format.
            sb.Append(@"select t.* from (SELECT pf.flow_no,branch_no=left(pf.branch_no,dbo.fn_gethqlen()),branch_name=(SELECT branch_name FROM t_bd_branch_info WHERE branch_no=left(pf.branch_no,dbo.fn_gethqlen())),
sheet_amt=(CASE WHEN pp.sell_way ='A' THEN sale_amount ELSE -1*sale_amount END),pf.oper_date,
spec_sheet_no =(CASE WHEN pp.sell_way='A' THEN ot_spec_sheet_no ELSE (SELECT ot_spec_sheet_no FROM t_rm_possale WHERE pos_no=(SELECT pos_no FROM t_rm_posflow WHERE flow_no=pf.voucher_no)) end),
spec_pref_amt=(CASE WHEN ps.sell_way ='A' THEN pay_amount ELSE -1*pay_amount end),
spec_type=(CASE WHEN CHARINDEX('随机立减',pp.memo)>0 THEN '随机立减' ELSE '付款方式促销' END),oper_name=(SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id=pf.oper_id),
prom_way=(CASE WHEN CHARINDEX('随机立减',pp.memo)>0 THEN '随机立减' ELSE SUBSTRING(pp.memo,0,CHARINDEX('付款方式', pp.memo)) END) FROM dbo.t_rm_possale ps
INNER JOIN (SELECT * FROM t_rm_pospay WHERE pay_way='GIF') pp ON ps.pos_no=pp.pos_no 
INNER JOIN t_rm_posflow pf ON ps.pos_no=pf.pos_no AND ps.flow_id=1  AND spec_flag IN('^fr','^fw')
WHERE  (pf.oper_date > @beginDate and pf.oper_date <@endDate ) AND (pf.branch_no like @branch_no)  AND 
spec_flag LIKE @spec_flag {0} ) t  LEFT JOIN dbo.t_pub_plan_master m ON spec_sheet_no = m.plan_no
where (spec_sheet_no LIKE @plan_no OR plan_memo LIKE @plan_no OR plan_name LIKE @plan_no )  ");

            // Both bounds must be present; if only one is supplied, the full SqlDateTime range is
            // used instead. The SQL compares both bounds strictly.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>().ToBeginDate()) { SqlDbType = System.Data.SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>().ToEndDate()) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            // plan_no becomes a contains match against sheet number, plan memo or plan name; when
            // it is absent, "%%" matches any non-null value.
            parameters.Add(new FakeMsSqlParameter("@plan_no", "%" + (conditions.ContainsKey("plan_no") ? conditions["plan_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            // branch_no is a prefix match: "01" becomes "01%", and a missing value gives "%".
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@spec_flag", "%" + (conditions.ContainsKey("spec_flag") ? conditions["spec_flag"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            string grantBranchFilter = string.Empty, str2 = string.Empty, str3 = string.Empty;
            //主界面权限为 0102 0103，单击查询是 015102 015103，含业务小类，数据库会报错，所以先截取前4位
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                List<string> grantParams = new List<string>();
                // Each comma-separated entry becomes its own numbered parameter with spaces and
                // single quotes stripped. For example, "'0102','0103'" yields
                // @grant_branch_no0=0102 and @grant_branch_no1=0103, and the filter reads "in
                // (@grant_branch_no0,@grant_branch_no1)".
                foreach (string grantBranch in conditions["grant_branch_no"].ToObject<string>().Split(','))
                {
                    string paramName = "@grant_branch_no" + grantParams.Count;
                    grantParams.Add(paramName);
                    parameters.Add(new FakeMsSqlParameter(paramName, grantBranch.Trim().Trim('\'')) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
                }
                grantBranchFilter = string.Format(" AND SUBSTRING(pf.branch_no,1,4) in  ({0}) ", string.Join(",", grantParams));
            }
            // Without grant_branch_no the slot is empty, so only the branch_no prefix limits
            // branches.
            return string.Format(sb.ToString(), grantBranchFilter, str2, str3);
        }

        public override EVMETOR.SH.Trans.Contracts.DTO.Rtm.GridResponseDTO Query(EVMETOR.SH.Trans.Contracts.DTO.SocketQueryParameter requestPar)
        {
            EVMETOR.SH.Trans.Contracts.DTO.Rtm.GridResponseDTO res = new EVMETOR.SH.Trans.Contracts.DTO.Rtm.GridResponseDTO();
            try
            {
                var options = requestPar.param;
                List<EVMETOR.Core.Data.Flying.FakeParameter> parameters = new List<EVMETOR.Core.Data.Flying.FakeParameter>();
                // The out argument replaces the list created on the line above.
                string selectSql = GetSqlString(options, out parameters);
                string filter = "";
                if (options.ContainsKey("filter"))
                {
                    filter = options["filter"].ToObject<string>();
                    // The filter text goes verbatim after "and" in an outer SELECT, so it can
                    // reference any report column, e.g. "sheet_amt > 0".
                    if (!string.IsNullOrEmpty(filter))
                        selectSql = string.Format("SELECT * FROM ({0}) as t where 1=1 and {1}", selectSql, filter);
                }
                // Defaults are page 1 with 60 rows when the request omits them.
                int pageIndex = options.ContainsKey("page") ? options["page"].ToObject<int>() : 1;
                int pageSize = options.ContainsKey("rows") ? options["rows"].ToObject<int>() : 60;

                // Pagination is enabled only when beginPosition has a value. sheet_amt and
                // spec_pref_amt are summed per spec_sheet_no group, and an empty sort falls back
                // to spec_sheet_no.
                var grouped = new GroupedPaginationQueryModel
                {
                    EnablePagination = requestPar.beginPosition.HasValue,
                    SelectSql = selectSql,
                    Parameters = parameters,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    SumFields = new[] { "sheet_amt", "spec_pref_amt" }.ToList(),
                    GroupFields = new[] { "spec_sheet_no" },
                    Sort = string.IsNullOrWhiteSpace(requestPar.sort) ? "spec_sheet_no" : requestPar.sort,
                    Order = requestPar.asc
                };
                _helper.GroupedPaginationQuery(grouped, 60);
                if (grouped.PageData.Rows.Count > 0)
                {
                    foreach (DataRow row in grouped.PageData.Rows)
                    {
                        // On subtotal rows, group_title is appended to spec_sheet_no so the
                        // subtotal label appears in that column.
                        if (row["IsSubtotalRow"].TryStr() == "1")
                        {
                            row["spec_sheet_no"] = row["spec_sheet_no"].TryStr() + row["group_title"].TryStr();//小计行不需要英文 Subtotal 列显示
                        }
                    }
                }
                return grouped.ToDataGridResponse();
            }
            catch (Exception ex)
            {
                // Errors are returned rather than thrown, so callers must check success and read
                // message.
                res.success = false;
                res.message = ex.ToString();
                return res;
            }
        }
    }
}
