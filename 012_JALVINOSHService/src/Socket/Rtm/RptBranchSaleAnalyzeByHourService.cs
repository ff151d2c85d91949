/*
 * Reports sales per hour of day and per branch for the grid framework of its base class.
 * GetSqlString builds a grouped query over the sales flow joined to item info and fills the date,
 * supplier-prefix and branch-prefix parameters. It splices optional item class, supplier and
 * department restrictions into the {0} slot, each backed by a table-valued parameter.
 * GetSumSqlString adds footer totals and an average over the grouped rows. Rows are ordered by
 * hour unless the client sorts.
 */
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptBranchSaleAnalyzeByHourService : BaseRequestService<RptSaleAnalyzeByHourDTO>, IRptBranchSaleAnalyzeByHourService
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();

            // Grouping by hour and branch makes each result row one branch in one hour: count is
            // distinct flow numbers and sale_amt the sum of sale_money, only for sell_way 'A'. {0}
            // is the only brace pair, so the final string.Format can fill it.
            var sql = new StringBuilder(@"select hour = DATEPART(hour, oper_date),
			        count = count(distinct t_rm_saleflow.flow_no), sale_amt = sum(sale_money),
                    branch_no =  t_rm_saleflow.branch_no,  
 		            branch_name = (select  branch_name from t_bd_branch_info 
                        where t_bd_branch_info.branch_no = t_rm_saleflow.branch_no)
                from t_rm_saleflow, t_bd_item_info
            where (t_rm_saleflow.item_no = t_bd_item_info.item_no)
	            and (sell_way = 'A')
	            and (oper_date between @beginDate and @endDate)               
                and t_bd_item_info.main_supcust like @main_supcust 
                and (t_rm_saleflow.branch_no like @branch_no ) 
               {0} 
            group by DATEPART(hour, oper_date),t_rm_saleflow.branch_no ");

            // Both dates must be present for either to be used; otherwise the range is the full
            // SQL Server datetime range from SqlDateTime.MinValue to MaxValue, so no date
            // restriction applies.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>())
                {
                    SqlDbType = SqlDbType.DateTime
                });

                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>())
                {
                    SqlDbType = SqlDbType.DateTime
                });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value)
                {
                    SqlDbType = SqlDbType.DateTime
                });

                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value)
                {
                    SqlDbType = SqlDbType.DateTime
                });
            }

            // A trailing % makes this a prefix match: supplier "S01" matches codes starting with
            // S01, and a missing key gives "%", which matches any non-null code.
            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%")
            {
                SqlDbType = SqlDbType.VarChar
            });

            // The same prefix rule applies to the branch number, so a missing branch_no includes
            // all branches.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = SqlDbType.VarChar
            });

            // Collects the AND clauses for the three optional lists; it stays empty when none is
            // given, leaving {0} blank.
            string _itemFilter = string.Empty;

            if (conditions.ContainsKey("grant_item_cls"))
            {
                var itemClsArray = conditions["grant_item_cls"].ToObject<string[]>();

                // A null or empty array adds no clause, so an empty list means no restriction
                // rather than no rows.
                if (itemClsArray != null && itemClsArray.Length > 0)
                {
                    // Each value becomes one row of a single string column id, passed as a
                    // structured parameter of the database type IdTableType and read through a
                    // SELECT inside IN.
                    var dt = new DataTable();
                    dt.Columns.Add("id", typeof(string));

                    foreach (var vendorString in itemClsArray)
                    {
                        var newRow = dt.NewRow();
                        newRow[0] = vendorString;
                        dt.Rows.Add(newRow);
                    }

                    var _inItemTable = " SELECT id FROM @table_item_cls ";

                    var sqlParameter = new SqlParameter("@table_item_cls", dt)
                    {
                        TypeName = "IdTableType",
                        SqlDbType = SqlDbType.Structured
                    };

                    _itemFilter += $" AND t_bd_item_info.item_clsno in  ({_inItemTable}) ";

                    // Wrapped as ExplicitParameter so QueryReportSummary passes this SqlParameter
                    // itself instead of rebuilding it from name and value.
                    parameters.Add(new FakeMsSqlParameter
                    {
                        ExplicitParameter =
                            sqlParameter
                    });
                }
            }

            // The supplier list narrows main_supcust on top of the prefix LIKE above, and both
            // conditions must hold.
            if (conditions.ContainsKey("grant_sup"))
            {
                var suppliers = conditions["grant_sup"].ToObject<string[]>();

                if (suppliers != null && suppliers.Length > 0)
                {
                    var dt = new DataTable();
                    dt.Columns.Add("id", typeof(string));

                    foreach (var vendorString in suppliers)
                    {
                        var newRow = dt.NewRow();
                        newRow[0] = vendorString;
                        dt.Rows.Add(newRow);
                    }

                    var _inTable = " SELECT id FROM @table_sup ";

                    var sqlParameter = new SqlParameter("@table_sup", dt)
                    {
                        TypeName = "IdTableType",
                        SqlDbType = SqlDbType.Structured
                    };

                    _itemFilter += $" AND t_bd_item_info.main_supcust in  ({_inTable}) ";

                    parameters.Add(new FakeMsSqlParameter { ExplicitParameter = sqlParameter });
                }
            }

            // The department list filters dept_clsno under its own parameter name, so all three
            // lists can be combined in one statement.
            if (conditions.ContainsKey("grant_item_dept"))
            {
                var deptArray = conditions["grant_item_dept"].ToObject<string[]>();

                if (deptArray != null && deptArray.Length > 0)
                {
                    var dt = new DataTable();
                    dt.Columns.Add("id", typeof(string));

                    foreach (var vendorString in deptArray)
                    {
                        var newRow = dt.NewRow();
                        newRow[0] = vendorString;
                        dt.Rows.Add(newRow);
                    }

                    var _inTable = " SELECT id FROM @table_item_dept ";

                    var sqlParameter = new SqlParameter("@table_item_dept", dt)
                    {
                        TypeName = "IdTableType",
                        SqlDbType = SqlDbType.Structured
                    };

                    _itemFilter += $" AND t_bd_item_info.dept_clsno in  ({_inTable}) ";

                    parameters.Add(new FakeMsSqlParameter { ExplicitParameter = sqlParameter });
                }
            }

            return string.Format(sql.ToString(), _itemFilter);
        }

        protected override string GetSumSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            // Totals across the grouped rows. Example: rows with count 3 and 5 and sale_amt 40 and
            // 80 give count 8, sale_amt 120 and avg_price 15. A zero count yields avg_price 0
            // instead of dividing by zero, and ISNULL turns an empty result into zeros.
            return $@"ISNULL(SUM(count),0) count,ISNULL(SUM(sale_amt),0) sale_amt, CASE WHEN ISNULL(SUM(count),0) <> 0 THEN ISNULL(SUM(sale_amt),0) /  ISNULL(SUM(count),0) ELSE 0 END AS avg_price";
        }

        /// <summary>
        /// Hour is the order used when the client gives no sort field, with no direction appended.
        /// </summary>
        protected override string DefaultSortField
        {
            get { return "hour"; }
        }
    }
}
