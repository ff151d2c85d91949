/*
 * Builds the item-category summary of promotion sales. POS sale lines carrying a promotion sheet
 * number are grouped by branch and item class. Each group gets a signed quantity, sale money,
 * money at the original price and the discount between the two. GetSqlString adds LIKE parameters
 * for branch, class, brand and supplier, then fills three placeholder slots with optional
 * permission clauses built by BuildInParameters. GetSumSqlString totals the already-aggregated
 * columns.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Prc;
using EVMETOR.SH.Trans.Contracts.Socket.Prc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
namespace JALVINO.SH.Service.Socket.Prc
{
    /// <summary>
    ///类别促销销售统计
    /// </summary>
    [SockService]
    public class RptOLPromClsSaleSummaryService : BaseRequestService<RptOLPromClsSaleSummaryDTO>, IRptOLPromClsSaleSummaryService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        /// <summary>
        /// Rows whose sell_way is 'b' count negatively, and 'C' and every other code count
        /// positively. source_money sums source_price times the signed quantity, and dec_money
        /// subtracts the signed sale money from it, without rounding. Example: a sale of 5 at
        /// source price 2 for 9, plus a return of 1 for 1.8, gives sale_qnty 4, source_money 8,
        /// sale_money 7.2 and dec_money 0.8.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Joining only the pay row with flow_id 1 stops other pay rows of a flow from
            // multiplying the sums. A line with no item record fails the class and supplier LIKE
            // tests and is left out. An item with a null brand always passes the brand test.
            StringBuilder sb = new StringBuilder(@" SELECT pf.branch_no,c.branch_name,b.item_clsno,e.item_clsname,
                            sale_qnty = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_qnty WHEN pa.sell_way = 'C' THEN sale_qnty ELSE sale_qnty END) ,
                        sale_money = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END) ,
                        source_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) ,
                        dec_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) - SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END)
                        from t_rm_posflow pf
	                        inner join t_rm_possale pa ON pf.pos_no= pa.pos_no   
                            inner join t_rm_pospay ps ON pf.pos_no = ps.pos_no AND ps.flow_id = 1  
                            left join t_bd_item_info b on pa.item_no = b.item_no 
                            left join t_bd_branch_info c on pf.branch_no = c.branch_no         
                            left join t_bd_item_cls e on b.item_clsno = e.item_clsno
                        WHERE ( len(pa.spec_sheet_no) > 0  )	    	 
                            and (pf.branch_no like @branch_no)
                            and (pf.oper_date > @beginDate and pf.oper_date < @endDate )
                            and (b.item_clsno like @item_clsno )
                            AND (b.main_supcust like @main_supcust )
                            and (b.item_brand like @item_brand or b.item_brand is null ) {0} {1} {2}
                        group by  pf.branch_no,c.branch_name, b.item_clsno,e.item_clsname ");

            // Both bounds are exclusive; without both keys the range is left open.
            if (conditions.ContainsKey("beginDate")
                && conditions.ContainsKey("endDate"))
            {

                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>())
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>())
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value)
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value)
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
            }

            // A missing filter becomes '%' and matches all rows; a given value is a prefix match.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });

            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 12
            });

            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 6
            });

            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });

            string grant_branch_no = string.Empty;
            string grant_item_clsno = string.Empty;
            string grant_supcust_no = string.Empty;
            // Each list applies only when it is present and non-empty. Its values are compared
            // with the first four characters of pf.branch_no.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                grant_branch_no = string.Format(" AND SUBSTRING(pf.branch_no,1,4) in  ({0}) ", BuildInParameters(conditions["grant_branch_no"].ToObject<string>(), "grant_branch_no", parameters));
            }
            if (conditions.ContainsKey("grant_item_clsno") && !string.IsNullOrEmpty(conditions["grant_item_clsno"].ToObject<string>()))
            {
                grant_item_clsno = string.Format(" AND b.item_clsno in ({0}) ", BuildInParameters(conditions["grant_item_clsno"].ToObject<string>(), "grant_item_clsno", parameters));
            }
            if (conditions.ContainsKey("grant_supcust_no") && !string.IsNullOrEmpty(conditions["grant_supcust_no"].ToObject<string>()))
            {
                grant_supcust_no = string.Format(" AND b.main_supcust in ({0}) ", BuildInParameters(conditions["grant_supcust_no"].ToObject<string>(), "grant_supcust_no", parameters));
            }

            // The arguments fill {0}, {1}, {2} in order just before GROUP BY, so the permission
            // clauses filter rows before they are grouped.
            return string.Format(
                sb.ToString(),
                grant_branch_no,
                grant_item_clsno,
                grant_supcust_no
                );
        }

        private static string BuildInParameters(string list, string prefix, List<FakeParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string part in list.Split(','))
            {
                string value = part.Trim();
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                string name = "@" + prefix + names.Count;
                parameters.Add(new FakeMsSqlParameter(name, value)
                {
                    SqlDbType = System.Data.SqlDbType.VarChar
                });
                names.Add(name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Sums the grouped columns, which already carry their sell_way sign, so nothing is negated
        /// again. isnull yields 0 when no row matches.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format(@"isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(source_money),0) as source_money,isnull(sum(dec_money),0) as dec_money");
        }
    }
}
