/*
 * Lists t_rm_pos_account rows with cashier names and a computed diff_amt, the handed-in amount
 * minus the sale amount, filtered by cashier and branch prefix, date range and optional granted
 * branch prefixes. GetSqlString builds that statement with the same parameter scheme as the branch
 * cash summary, and GetSumSqlString totals sale_amt, hand_amt and diff_amt. Query passes requests
 * without groupFields to the base class; otherwise it runs a grouped, optionally paged query
 * through the IDatabaseHelper resolved in the constructor, then labels subtotal rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptPOSCheckService : BaseRequestService<RptPOSCheckDTO>, IRptPOSCheckService
    {
        /// <summary>
        /// Database helper resolved once per instance from the engine container; Query uses it only
        /// on the grouped path.
        /// </summary>
        protected IDatabaseHelper _helper;

        public RptPOSCheckService()
        {
            this._helper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
        }

        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            // The inner select is wrapped as t1 so diff_amt can be computed from its columns:
            // hand_amt 500 and sale_amt 480 give diff_amt 20, and a shortfall gives a negative
            // value. cashier_name falls back to cashier_id when no t_rm_cashier row matches. The
            // {0} filter lands inside the inner WHERE and must begin with AND.
            string sqlFormat = @"SELECT t1.*, t1.hand_amt - t1.sale_amt AS diff_amt FROM (SELECT t_rm_pos_account.flow_id, t_rm_pos_account.branch_no, t_rm_pos_account.pos_no, t_rm_pos_account.cashier_id,   
                isnull(t_rm_cashier.cashier_name,t_rm_pos_account.cashier_id) as cashier_name,
                t_rm_pos_account.oper_date, t_rm_pos_account.start_time, t_rm_pos_account.end_time,   
                t_rm_pos_account.sale_amt, t_rm_pos_account.hand_amt, t_rm_pos_account.com_flag  
                FROM t_rm_pos_account left join t_rm_cashier on t_rm_pos_account.cashier_id = t_rm_cashier.cashier_id 
                WHERE t_rm_pos_account.oper_date between @beginDate and @endDate and t_rm_pos_account.cashier_id like @casher_no and t_rm_pos_account.branch_no like @branch_no {0}) AS t1";

            // Parameters are always bound: casher_no (matched against cashier_id) and branch_no
            // become prefix LIKE patterns, "%" when absent, and dates fall back to the full
            // SqlDateTime range unless both beginDate and endDate are present.
            parameters = new List<FakeParameter>();
            parameters.Add(new FakeMsSqlParameter("@casher_no", (conditions.ContainsKey("casher_no") ? conditions["casher_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<System.DateTime>()) { Size = 8, SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<System.DateTime>()) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", System.Data.SqlTypes.SqlDateTime.MinValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", System.Data.SqlTypes.SqlDateTime.MaxValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }
            string filter = string.Empty;
            // Each comma-separated grant value, trimmed of spaces and single quotes, becomes
            // @grant_branch_noN and is compared with the first four characters of branch_no.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                var grantNames = new List<string>();
                var grantBranches = conditions["grant_branch_no"].ToObject<string>().Split(',');
                for (int i = 0; i < grantBranches.Length; i++)
                {
                    string name = "@grant_branch_no" + i;
                    parameters.Add(new FakeMsSqlParameter(name, grantBranches[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                    grantNames.Add(name);
                }
                filter = string.Format(" AND SUBSTRING(t_rm_pos_account.branch_no,1,4) in  ({0}) ", string.Join(",", grantNames));
            }
            string sql = string.Format(sqlFormat, filter);
            return sql;
        }


        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // diff_amt can be totalled by name because the statement exposes it as a column of t1.
            return string.Format("isnull(sum(sale_amt),0) as sale_amt,isnull(sum(hand_amt),0) as hand_amt,isnull(sum(diff_amt),0) as diff_amt");
        }

        /// <summary>
        /// Without groupFields the request goes to base.Query unchanged. Any exception on either
        /// path is caught and returned as a failed response whose message is the full exception
        /// text.
        /// </summary>
        public override GridResponseDTO Query(SocketQueryParameter requestPar)
        {
            GridResponseDTO response = new GridResponseDTO();
            try
            {
                var conditions = requestPar.param;

                var groupFields = conditions.ContainsKey("groupFields") ? conditions["groupFields"].ToObject<string>() : string.Empty;
                if (string.IsNullOrWhiteSpace(groupFields))
                {
                    return base.Query(requestPar);
                }

                List<FakeParameter> parameters = new List<FakeParameter>();
                var selectSql = GetSqlString(conditions, out parameters);

                // A non-empty filter phrase is placed into the SQL as written, with the statement
                // wrapped as t so the phrase can refer to output columns such as diff_amt; it must
                // be a valid SQL condition.
                if (conditions.ContainsKey("filter"))
                {
                    var filterPhrase = conditions["filter"].ToObject<string>();
                    if (!string.IsNullOrEmpty(filterPhrase))
                    {
                        selectSql = string.Format("SELECT * FROM ({0}) as t where 1=1 and {1}", selectSql, filterPhrase);
                    }
                }
                // Page defaults to 1 and rows to 60 when the keys are absent.
                var pageIndex = conditions.ContainsKey("page") ? conditions["page"].ToObject<int>() : 1;
                var pageSize = conditions.ContainsKey("rows") ? conditions["rows"].ToObject<int>() : 60;

                // Pagination is on only when beginPosition has a value. SumFields, GroupFields and
                // Sort start from defaults tied to this report's columns and are replaced below by
                // request values when given.
                EVMETOR.SH.Trans.Contracts.DTO.GroupedPaginationQueryModel queryModel = new EVMETOR.SH.Trans.Contracts.DTO.GroupedPaginationQueryModel()
                {
                    EnablePagination = requestPar.beginPosition.HasValue,
                    SelectSql = selectSql,
                    Parameters = parameters,
                    PageIndex = pageIndex,
                    PageSize = pageSize,

                    SumFields = new string[] { "sale_amt", "hand_amt", "diff_amt" }.ToList(),
                    GroupFields = new string[] { "pos_no" },
                    Sort = string.IsNullOrWhiteSpace(requestPar.sort) ? "pos_no" : requestPar.sort,
                    Order = requestPar.asc
                };

                if (!string.IsNullOrWhiteSpace(groupFields))
                {
                    // Comma-separated groupFields replace the default pos_no grouping, e.g.
                    // "branch_no,pos_no"; pieces are not trimmed, so a space after a comma stays
                    // part of the name.
                    queryModel.GroupFields = groupFields.Split(',');
                }

                if (conditions.ContainsKey("sumFields"))
                {
                    string tempSumFields = conditions["sumFields"].ToObject<string>();
                    if (!string.IsNullOrWhiteSpace(tempSumFields))
                    {
                        queryModel.SumFields = tempSumFields.Split(',').ToList();
                    }
                }
                _helper.GroupedPaginationQuery(queryModel, 60);
                // In rows whose IsSubtotalRow reads "1", pos_no is overwritten with group_title so
                // the subtotal label shows in the pos_no column.
                if (queryModel.PageData.Rows.Count > 0)
                {
                    foreach (DataRow row in queryModel.PageData.Rows)
                    {
                        if (row["IsSubtotalRow"].TryStr() == "1")
                        {
                            row["pos_no"] = row["group_title"].TryStr();
                        }
                    }
                }
                return queryModel.ToDataGridResponse();
            }
            catch (System.Exception e)
            {
                response.success = false;
                response.message = e.ToString();
                return response;
            }
        }
    }
}
