/*
 * Builds the SQL and parameters for a per-item promotional sales summary by branch, over sale
 * lines tied to a promotion sheet, adding the class name, supplier rate and average selling price.
 * GetSqlString fills typed LIKE parameters from the request's conditions and appends grant IN
 * clauses, which ToParameterList expands into the same parameter list. GetSumSqlString totals the
 * measure columns.
 */
using Newtonsoft.Json.Linq;
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Prc;
using EVMETOR.SH.Trans.Contracts.Socket.Prc;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Collections.Generic;

namespace JALVINO.SH.Service.Socket.Prc
{
    /// <summary>
    /// 商品销售汇总查询
    /// </summary>
    [SockService]
    public class RptOLPromItemSaleSummaryService : BaseRequestService<RptOLPromItemSaleSummaryDTO>, IRptOLPromItemSaleSummaryService
    {

        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        /// <summary>
        /// An inner query groups by branch and item fields, and an outer SELECT * adds avg_price
        /// computed from the already summed sale_money and sale_qnty. avg_price is 0 when the net
        /// quantity is 0 or null, which avoids a divide by zero; otherwise money 25 over quantity 4
        /// gives 6.2500 at four decimals.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // A zero sup_ly_rate shows as null, and item_clsname comes from a subquery on the
            // item's class. Lines whose item has no item_info row drop out, because their null
            // item number and class never match LIKE; only a null brand passes. Lines with
            // sell_way 'b' are negated, and the flow_id 1 pospay join limits results to flows that
            // have that payment row.
            StringBuilder sqlString = new StringBuilder(@" SELECT *,(CASE ISNULL(sale_qnty,0) WHEN 0 THEN 0 ELSE CONVERT(DECIMAL(18,4),sale_money/sale_qnty) END ) AS avg_price FROM (
                        SELECT pf.branch_no,c.branch_name,b.item_no,b.item_subno,b.item_name,b.item_clsno,
							item_clsname=(SELECT item_clsname FROM t_bd_item_cls WHERE item_clsno=b.item_clsno),
                            sup_ly_rate = case when b.sup_ly_rate = 0 or b.sup_ly_rate is null then null else b.sup_ly_rate end ,
                            sale_qnty = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_qnty WHEN pa.sell_way = 'C' THEN sale_qnty ELSE sale_qnty END) ,
                            sale_money = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END) ,
                            source_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) ,
                            dec_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) - SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END)
                        from t_rm_posflow pf
	                        inner join t_rm_possale pa ON pf.pos_no= pa.pos_no   
                            inner join t_rm_pospay ps ON pf.pos_no = ps.pos_no AND ps.flow_id = 1  
                            left join t_bd_item_info b on pa.item_no = b.item_no 
                            left join t_bd_branch_info c on pf.branch_no = c.branch_no         
                        WHERE ( len(pa.spec_sheet_no) > 0 )	    	 
                            and (pf.branch_no like @branch_no)
                            and (pf.oper_date > @beginDate and pf.oper_date < @endDate )
                            and (b.item_no like @item_no )
                            and (b.item_clsno like @item_clsno )
                            AND (b.main_supcust like @main_supcust )
                            AND pa.spec_flag LIKE @spec_flag
                            and (b.item_brand like @item_brand or b.item_brand is null ) {0} {1} {2}
                        group by  pf.branch_no,c.branch_name, b.item_no,b.item_subno, b.item_name,b.sup_ly_rate,b.item_clsno ) as t");

            // Without both keys the date range is left open.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<System.DateTime>()) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<System.DateTime>()) { SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { SqlDbType = SqlDbType.DateTime });
            }
            // spec_flag and item_no are prefix filters, and a missing key leaves just '%'.
            parameters.Add(new FakeMsSqlParameter("@spec_flag", (conditions.ContainsKey("spec_flag") ? conditions["spec_flag"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            // item_no is a prefix match on the item record's number, so '1002' also matches
            // '100234'.
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 12 });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            
            // Grant restrictions are built only from non-empty values; otherwise the slot stays
            // empty and nothing is restricted.
            string grant_branch_no_str = string.Empty;
            string grant_item_clsno_str = string.Empty;
            string grant_supcust_no_str = string.Empty;
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Only the first four characters of pf.branch_no are compared with the granted
                // codes.
                grant_branch_no_str = string.Format(" AND SUBSTRING(pf.branch_no,1,4) in  ({0}) ", ToParameterList("grant_branch_no", conditions["grant_branch_no"].ToObject<string>(), parameters));
            }
            if (conditions.ContainsKey("grant_item_clsno") && !string.IsNullOrEmpty(conditions["grant_item_clsno"].ToObject<string>()))
            {
                grant_item_clsno_str = string.Format(" AND b.item_clsno in ({0}) ", ToParameterList("grant_item_clsno", conditions["grant_item_clsno"].ToObject<string>(), parameters));

            }
            if (conditions.ContainsKey("grant_supcust_no") && !string.IsNullOrEmpty(conditions["grant_supcust_no"].ToObject<string>()))
            {
                grant_supcust_no_str = string.Format(" AND b.main_supcust in ({0}) ", ToParameterList("grant_supcust_no", conditions["grant_supcust_no"].ToObject<string>(), parameters));
            }
            // The grant clauses land in {0} {1} {2}, after the brand filter and before GROUP BY.
            // The SQL text must keep its braces limited to these slots, since string.Format reads
            // any other brace as a format item.
            return string.Format(sqlString.ToString(), grant_branch_no_str, grant_item_clsno_str, grant_supcust_no_str);
        }

        private static string ToParameterList(string name, string values, List<FakeParameter> parameters)
        {
            List<string> names = new List<string>();
            string[] items = values.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string parameterName = "@" + name + "_" + i;
                parameters.Add(new FakeMsSqlParameter(parameterName, items[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                names.Add(parameterName);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// avg_price is left out of the totals; each of the four summed measures comes back as 0
        /// rather than null when its sum is null.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format("isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(source_money),0) as source_money,isnull(sum(dec_money),0) as dec_money");
        }
    }
}
