/*
 * Builds the query for an hourly sales breakdown by top-level item category. It counts only
 * sell_way 'A' lines from t_rm_saleflow joined to t_bd_item_info. GetSqlString fills the parameter
 * list and collects the granted category, supplier and department filters into one AND clause.
 * That clause is spliced into both the main query and its transaction-count subquery.
 * GetSumSqlString supplies the total columns over that result, and DefaultSortField orders rows by
 * hour.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using CSock.Dependency;
using Newtonsoft.Json;

using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO;
using JALVINO.SH.Service.Socket;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.Core.Data.Flying;
using Newtonsoft.Json.Linq;


namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptBranchSaleAnalyzeByHourClsService : BaseRequestService<RptSaleAnalyzeByHourClsDTO>, IRptBranchSaleAnalyzeByHourClsService
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();

            // Rows are grouped by hour of day (0 to 23) and by the first two characters of
            // item_clsno, so items coded 0101 and 0102 both fall under 01 and show the name of
            // category 01. flowno1 counts distinct transactions within the hour and category. The
            // flowno2 subquery is not tied to the group, so if the whole filtered range holds 40
            // distinct transactions, every row shows flowno2 = 40. promotion_sale_amt adds
            // sale_money only for lines sold below source_price, e.g. 10 marked down to 8.
            StringBuilder sqlStr = new StringBuilder(@"select hour = DATEPART(hour, oper_date),
                   item_clsno = left(t_bd_item_info.item_clsno, 2),
                   item_clsname=(select item_clsname from t_bd_item_cls where item_clsno = left(t_bd_item_info.item_clsno, 2)),
	                count = count(*), 
	                flowno1 = count(distinct t_rm_saleflow.flow_no),
	                flowno2 = (select count(distinct flow_no) from t_rm_saleflow, t_bd_item_info 
			                                where (t_rm_saleflow.item_no = t_bd_item_info.item_no)
			                                and (t_bd_item_info.item_clsno LIKE @item_clsno )
			                                and (sell_way = 'A')
				                                   and (oper_date between @beginDate and @endDate)
        			                                   and (t_rm_saleflow.branch_no like @branch_no ) {0} ),

	                qnty = sum(sale_qnty), 
	                source_amt = sum(source_price * sale_qnty),
	                sale_amt = sum(sale_money) ,
	                promotion_sale_amt = sum(case when source_price>t_rm_saleflow.sale_price then sale_money else 0 end) 
                from t_rm_saleflow, t_bd_item_info
                where (t_rm_saleflow.item_no = t_bd_item_info.item_no)
	                and (t_bd_item_info.item_clsno LIKE @item_clsno )
	                and (sell_way = 'A')
	                and (oper_date between @beginDate and @endDate)
                   and (t_rm_saleflow.branch_no like @branch_no )
                   {0} 
                group by DATEPART(hour, oper_date), left(t_bd_item_info.item_clsno, 2) ");

            // When both keys arrive the values are used as sent, so BETWEEN includes endDate itself
            // up to its exact time; without both keys the range is left open.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { SqlDbType = SqlDbType.DateTime });
            }
            // Branch and category filters are prefix matches: branch_no "01" becomes "01%" and
            // matches 0101 and 0102. A missing key becomes "%", which matches any non-null value.
            parameters.Add(new FakeMsSqlParameter("@branch_no", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });

            // Collects one AND clause per non-empty grant list; if it stays empty, the {0} slots
            // receive nothing and no grant restriction applies.
            string tableCondition = string.Empty;

            if (conditions.ContainsKey("grant_item_cls"))
            {
                string[] item_cls = conditions["grant_item_cls"].ToObject<string[]>();
                // A null or zero-length array adds no clause, so an empty grant list means no
                // restriction rather than no rows.
                if (item_cls != null && item_cls.Length > 0)
                {
                    // One string column with one row per granted code, read back by the SELECT id
                    // subquery.
                    DataTable tableDataCls = new DataTable();
                    tableDataCls.Columns.Add("id", typeof(string));
                    foreach (string cls in item_cls)
                    {
                        DataRow dataRowCls = tableDataCls.NewRow();
                        dataRowCls[0] = cls;
                        tableDataCls.Rows.Add(dataRowCls);
                    }

                    string classSql = @" SELECT id FROM @table_item_cls ";
                    // A structured parameter needs the server table type name. Each grant list
                    // uses its own parameter name so that all three can be bound to one command.
                    SqlParameter scls = new SqlParameter("@table_item_cls", tableDataCls)
                    {
                        TypeName = "IdTableType",
                        SqlDbType = SqlDbType.Structured
                    };

                    // Unlike the prefix filters, this is an exact match on the full item_clsno, so
                    // granting 01 does not admit items coded 0101.
                    tableCondition += string.Format(" AND t_bd_item_info.item_clsno in  ({0}) ", classSql);
                    parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = scls });
                }
            }

            // Same pattern as the category grant, limiting items to the listed main suppliers by
            // exact code.
            if (conditions.ContainsKey("grant_sup"))
            {
                string[] item_sup = conditions["grant_sup"].ToObject<string[]>();
                if (item_sup != null && item_sup.Length > 0)
                {
                    DataTable tableDataSup = new DataTable();
                    tableDataSup.Columns.Add("id", typeof(string));
                    foreach (string sup in item_sup)
                    {
                        DataRow dataRowSup = tableDataSup.NewRow();
                        dataRowSup[0] = sup;
                        tableDataSup.Rows.Add(dataRowSup);
                    }

                    {
                        string supplierSql = @" SELECT id FROM @table_sup ";
                        {
                            SqlParameter ssup = new SqlParameter("@table_sup", tableDataSup)
                            {
                                TypeName = "IdTableType",
                                SqlDbType = SqlDbType.Structured
                            };

                            tableCondition += string.Format(" AND t_bd_item_info.main_supcust in  ({0}) ", supplierSql);
                            parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = ssup });
                        }
                    }

                }
            }

            // Same pattern again for department codes, matched exactly against dept_clsno.
            if (conditions.ContainsKey("grant_item_dept"))
            {
                string[] deptClasses = conditions["grant_item_dept"].ToObject<string[]>();
                if (deptClasses != null && deptClasses.Length > 0)
                {
                    DataTable tableDataDept = new DataTable();
                    tableDataDept.Columns.Add("id", typeof(string));
                    foreach (string dept in deptClasses)
                    {
                        DataRow dataRowDept = tableDataDept.NewRow();
                        dataRowDept[0] = dept;
                        tableDataDept.Rows.Add(dataRowDept);
                    }

                    {
                        string classSql = @" SELECT id FROM @table_item_dept ";
                        {
                            SqlParameter scls = new SqlParameter("@table_item_dept", tableDataDept)
                            {
                                TypeName = "IdTableType",
                                SqlDbType = SqlDbType.Structured
                            };

                            tableCondition += string.Format(" AND t_bd_item_info.dept_clsno in  ({0}) ", classSql);
                            parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = scls });
                        }
                    }
                }
            }


            // Fills both {0} slots with the same clause. Because string.Format is used, any
            // literal brace added to the SQL must be written doubled.
            return string.Format(sqlStr.ToString(), tableCondition);
        }


        /// <summary>
        /// Totals cover flowno1, qnty, sale_amt and promotion_sale_amt, with ISNULL turning an
        /// empty result into 0 instead of NULL; count, flowno2 and source_amt get no total.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format(@"ISNULL(SUM(flowno1),0) flowno1,ISNULL(SUM(qnty),0) qnty,
                    ISNULL(SUM(sale_amt),0) sale_amt,ISNULL(SUM(promotion_sale_amt),0) promotion_sale_amt");
        }

        protected override string DefaultSortField
        {
            get
            {
                return "hour";
            }
        }

    }


}
