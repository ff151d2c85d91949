/*
 * Builds the SQL and parameters for a promotional sales summary per branch and promotion type,
 * labelling each sale line's spec_flag with a name taken from plan rules or v_prom_spec.
 * GetSqlString turns request conditions into LIKE parameters and appends grant IN clauses, whose
 * values ToParameterList adds as numbered parameters to the same list. GetSumSqlString totals the
 * resulting measure columns.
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
    /// 促销类型销售汇总
    /// </summary>
    [SockService]
    public class RptOLPromTypeSaleSummaryService : BaseRequestService<RptOLPromTypeSaleSummaryDTO>, IRptOLPromTypeSaleSummaryService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }


        /// <summary>
        /// Grouping is by type name, not by code, so two spec ids that share a name merge into one
        /// row, and lines whose spec_flag matches no id group together under a null name. Signs and
        /// dec_money follow the sell_way rule: a 'b' line at source price 5, quantity 2 and money 9
        /// adds quantity -2, money -9, source_money -10 and dec_money -1.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Rule numbers get a '^' prefix before being compared with spec_flag, so rule X
            // matches only a spec_flag of '^X'. UNION drops identical id and name pairs found in
            // both sources. The WHERE keeps non-blank sheet numbers, dates strictly between the
            // bounds, and only lines with an item record whose class and supplier match.
            StringBuilder sqlString = new StringBuilder(@" SELECT pf.branch_no, bi.branch_name,spec_flag = c.spec_name,
                    sale_qnty = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_qnty WHEN pa.sell_way = 'C' THEN sale_qnty ELSE sale_qnty END) ,
                        sale_money = SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END) ,
                        source_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) ,
                        dec_money = SUM(pa.source_price * CASE WHEN pa.sell_way = 'b' THEN -pa.sale_qnty WHEN pa.sell_way = 'C' THEN pa.sale_qnty ELSE pa.sale_qnty END) - SUM(CASE WHEN pa.sell_way = 'b' THEN -sale_money WHEN pa.sell_way = 'C' THEN sale_money ELSE sale_money END)
                     from t_rm_posflow pf
		                inner join t_rm_possale pa ON pf.pos_no= pa.pos_no 
		                inner join t_rm_pospay ps ON pf.pos_no = ps.pos_no AND ps.flow_id = 1  
		                left join t_bd_item_info b on pa.item_no = b.item_no 
                        left join t_bd_branch_info bi on pf.branch_no = bi.branch_no
		                left join (select '^' + rule_no  as spec_id,rule_describe as spec_name from t_pub_plan_rule 
                        union select spec_id,spec_name from v_prom_spec ) c on pa.spec_flag = c.spec_id
	                WHERE ( len(pa.spec_sheet_no) > 0  )
                        and (pf.branch_no like @branch_no)
                        and (pf.oper_date > @beginDate and pf.oper_date < @endDate )
                        and (b.item_clsno like @item_clsno )
                        AND (b.main_supcust like @main_supcust )
                        and (b.item_brand like @item_brand or b.item_brand is null ) 
                        and pa.spec_flag like @spec_flag {0} {1} {2}
                    group by pf.branch_no,bi.branch_name,c.spec_name ");
           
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
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            // spec_flag is a prefix match; when it is omitted it becomes '%', which still excludes
            // lines whose spec_flag is null.
            parameters.Add(new FakeMsSqlParameter("@spec_flag", (conditions.ContainsKey("spec_flag") ? conditions["spec_flag"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 12 });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            
            // Each grant restriction is added only for a non-empty value, so an empty string or an
            // absent key lifts the restriction rather than producing IN ().
            string grant_branch_no_str = string.Empty;
            string grant_item_clsno_str = string.Empty;
            string grant_supcust_no_str = string.Empty;
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Matches the four-character prefix of the branch number against the granted list.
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
            // The three grant clauses fill {0} {1} {2} in order, after the spec_flag filter and
            // before GROUP BY.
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
        /// Totals the four measures, with isnull giving 0 where a sum is null; the aliases follow
        /// GetSqlString's column names.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format("isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(source_money),0) as source_money,isnull(sum(dec_money),0) as dec_money");
        }
    }
}
