/*
 * Builds the SQL and parameters for a promotional sales summary, with one row per branch and
 * promotion plan, over sale lines tied to a promotion sheet. GetSqlString turns the request's
 * conditions into LIKE patterns and typed parameters. It then splices in grant clauses, whose IN
 * lists ToParameterList expands into one parameter per granted code in the same parameter list.
 * GetSumSqlString gives a totals select-list over the columns that query outputs.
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
    /// 促销方案销售汇总查询
    /// </summary>
    [SockService]
    public class RptOLPromProSaleSummaryService : BaseRequestService<RptOLPromProSaleSummaryDTO>, IRptOLPromProSaleSummaryService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }


        /// <summary>
        /// Lines with sell_way 'b' count negatively and all others count positively, and dec_money
        /// is source_money minus sale_money. For example, source price 10, quantity 3 and money 24
        /// give source_money 30 and dec_money 6, while a 'b' line at 10, 1 and 8 gives -10 and -2.
        /// The text passes through string.Format, so any literal brace added to the SQL must be
        /// doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Unknown range codes, and lines with no plan master row, fall to the item label, and
            // GROUP BY repeats the same CASE because SQL Server needs the grouped expression to
            // match. Dates are exclusive at both ends. Lines with no item record drop out, since a
            // null class or supplier never matches LIKE; only a null brand is let through. The
            // pospay join keeps only flows that have a flow_id 1 payment row.
            StringBuilder sqlString = new StringBuilder(@"SELECT pf.branch_no, c.branch_name, pa.spec_sheet_no AS plan_no, m.plan_name,
                            ( case m.range_flag when 'A' then '全场' when 'I' then '商品' when 'B' then '品牌' when 'C' then '类别' when 'S' then '供应商' else '商品' end) as range_flag, 
                            sale_qnty = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_qnty WHEN pa.sell_way = 'C' THEN sale_qnty ELSE sale_qnty END) ,
                        sale_money = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END) ,
                        source_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) ,
                        dec_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) - SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END)
                        from t_rm_posflow pf
	                        inner join t_rm_possale pa ON pf.pos_no= pa.pos_no 
	                        inner join t_rm_pospay ps ON pf.pos_no = ps.pos_no AND ps.flow_id = 1  
                            left join t_bd_item_info b on pa.item_no = b.item_no 
                            left join t_bd_branch_info c on pf.branch_no = c.branch_no
	                        left join t_pub_plan_master m on pa.spec_sheet_no = m.plan_no 		
                        WHERE ( len(pa.spec_sheet_no) > 0 )
                            and (pf.branch_no like @branch_no)
                            and (pf.oper_date > @beginDate and pf.oper_date < @endDate )
                            and (b.item_clsno like @item_clsno )
                            AND (b.main_supcust like @main_supcust )
                            and (b.item_brand like @item_brand or b.item_brand is null ) 
                            and (pa.spec_sheet_no like @plan_no or m.plan_name like @plan_no or m.plan_memo like @plan_no) {0} {1} {2}
                        group by pf.branch_no, c.branch_name, pa.spec_sheet_no, m.plan_name,
                        ( case m.range_flag when 'A' then '全场' when 'I' then '商品' when 'B' then '品牌' when 'C' then '类别' when 'S' then '供应商' else '商品' end)  ");
            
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
            // A missing key becomes the bare pattern '%', which matches any non-null value; a
            // given value is a prefix match, so '01' becomes '01%'.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            // Wrapped in % on both ends, so the text may appear anywhere in the sheet number, plan
            // name or plan memo.
            parameters.Add(new FakeMsSqlParameter("@plan_no", "%" + (conditions.ContainsKey("plan_no") ? conditions["plan_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 12 });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            
            // A grant clause stays empty unless its key holds a non-empty string, so no grant
            // means no restriction and never an empty IN ().
            string grant_branch_no_str = string.Empty;
            string grant_item_clsno_str = string.Empty;
            string grant_supcust_no_str = string.Empty;
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Only the first four characters of the branch number are compared, so one granted
                // code admits every branch sharing that prefix.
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
        /// The aliases must match the columns GetSqlString selects; isnull turns a null sum, as
        /// over no rows, into 0.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format("isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(source_money),0) as source_money,isnull(sum(dec_money),0) as dec_money");
        }
    }
}
