/*
 * Builds the SQL and parameters for a buy-more promotion listing: sales under the '^PM' promotion
 * flag, one row per branch, plan, item and source price. Each row carries item, class, brand and
 * unit details plus the plan's expected quantity and amount. GetSqlString maps request conditions
 * to LIKE parameters and splices in grant IN clauses, whose values ToParameterList adds to the
 * same parameter list. GetSumSqlString gives totals for the expected and actual measures.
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
    /// 多买促销查询
    /// </summary>
    [SockService]
    public class RptOLDMPromQueryService : BaseRequestService<RptOLDMPromQueryDTO>, IRptOLDMPromQueryService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        /// <summary>
        /// Promotion lines are chosen by the spec_flag test alone, with no payment join and no
        /// sheet-number check. isnull turns a null flag into '', which fails, and with no wildcard
        /// the LIKE matches only '^PM' itself. Dates are exclusive at both ends. A line with a null
        /// sheet number and no plan master fails even the empty plan pattern '%%'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Lines with sell_way 'B' are negated, and each line's price times quantity is rounded
            // to four decimals before summing. For a 'B' line, dec_money is -round(price × qty) +
            // money: price 10, quantity 1 and money 8 give source_money -10 and dec_money -2,
            // while a sale at 10, 3 and 24 gives 30 and 6. exp_sale_qty is the plan detail's
            // extvalue and exp_sale_money is extvalue times value; both are 0 when the sheet and
            // item have no detail row, and then plan_no is null. Because source_price is grouped,
            // a price change splits an item into separate rows. unit_no shows the 'UN' code name,
            // or the raw unit code when there is none.
            StringBuilder sqlString = new StringBuilder(@" SELECT    
                                    pf.branch_no,   
                                    c.branch_name,
                                    t_pub_plan_detail_b.plan_no,
                                    pa.item_no,  
                                    b.item_name, 
                                    b.item_subno,
                                    b.item_size,
                                    ISNULL(un.code_name,b.unit_no) AS unit_no,
                                    b.item_clsno,
                                    b.item_brand,
                                    e.item_clsname,
                                    f.code_name AS brand_name,
                                    pa.source_price,
									exp_sale_qty = isnull(t_pub_plan_detail_b.extvalue,0), 
                                    exp_sale_money = isnull(t_pub_plan_detail_b.extvalue,0) * isnull(t_pub_plan_detail_b.value,0),                                      
                                    sale_qnty = sum(CASE WHEN pa.sell_way='B' THEN pa.sale_qnty*(-1) ELSE pa.sale_qnty END),   
                                    sale_money = sum(CASE WHEN pa.sell_way='B' THEN pa.sale_money*(-1) ELSE pa.sale_money END ),                                     
                                    source_money = sum( CASE WHEN pa.sell_way='B' THEN round(pa.source_price * pa.sale_qnty,4)*(-1) ELSE round(pa.source_price * pa.sale_qnty,4) END  ),  
                                    dec_money =   sum(  CASE WHEN pa.sell_way='B' THEN round(pa.source_price * pa.sale_qnty,4)*(-1) + pa.sale_money ELSE round(pa.source_price * pa.sale_qnty,4) - pa.sale_money END  ),                 
                                    b.main_supcust as supcust_no
                                    from t_rm_posflow pf
	                                     inner join t_rm_possale pa ON pf.pos_no= pa.pos_no 
	                                      left join t_bd_item_info b on pa.item_no = b.item_no 
											left join t_bd_branch_info c on pf.branch_no = c.branch_no         
											left join t_bd_item_cls e on b.item_clsno = e.item_clsno 
											left join t_bd_base_code f on b.item_brand = f.code_id and f.type_no = 'PP'
											left join t_bd_base_code un on b.unit_no = un.code_id and un.type_no = 'UN'  
	                                     left join t_pub_plan_detail_b on pa.spec_sheet_no = t_pub_plan_detail_b.plan_no and pa.item_no = t_pub_plan_detail_b.item_no
	                                     LEFT JOIN  t_pub_plan_master m ON pa.spec_sheet_no=m.plan_no
                                    left join (select '^' + rule_no  as spec_id,rule_describe as spec_name from t_pub_plan_rule where rule_no not in('DL','DM','DA')
                                               union select '^DL','任选折'
                                               union select '^DM','买满多少金额打折'
                                               union select spec_id,spec_name from v_prom_spec ) spc on pa.spec_flag = spc.spec_id
                                    where (pf.branch_no like @branch_no)
                                    and (pa.spec_sheet_no like @plan_no or m.plan_name like @plan_no or m.plan_memo like @plan_no)
                                    and (pf.oper_date > @beginDate and pf.oper_date <@endDate )
                                    and (pa.item_no like @item_no )
                                    and (b.item_clsno like @item_clsno )
                                    and (b.item_brand like @item_brand or b.item_brand is null )
                                    and (b.main_supcust like @main_supcust) 
                                    and (isnull(pa.spec_flag,'') like '^PM') {0} {1} {2}
                                    group by
                                    pf.branch_no,   
                                    c.branch_name,
                                    t_pub_plan_detail_b.plan_no,
                                    pa.item_no,  
                                    b.item_name, 
                                    b.item_subno,
                                    b.item_size,
                                    un.code_name,
                                    b.unit_no,
                                    b.item_clsno,
                                    b.item_brand,
                                    e.item_clsname,
                                    f.code_name,
                                    pa.source_price,
                                    t_pub_plan_detail_b.extvalue,
                                    t_pub_plan_detail_b.value,   
                                    b.main_supcust
                                       ");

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
            // The plan text is matched anywhere because it is wrapped in % on both sides; the
            // other filters are prefix matches and become '%' when absent.
            parameters.Add(new FakeMsSqlParameter("@plan_no", "%" + (conditions.ContainsKey("plan_no") ? conditions["plan_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 12 });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            parameters.Add(new FakeMsSqlParameter("@main_supcust", (conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            // Each grant clause is built only from a non-empty value; an absent or empty grant
            // leaves its slot blank.
            string grant_branch_no_str = string.Empty;
            string grant_item_clsno_str = string.Empty;
            string grant_supcust_no_str = string.Empty;
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // A granted code is compared with the first four characters of the branch number,
                // so it admits every branch with that prefix.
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
            // The grant clauses go in {0} {1} {2}, after the '^PM' test and before GROUP BY; any
            // other brace in the SQL would need doubling for string.Format.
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
        /// Totals the expected quantity and amount alongside the four actual measures, each 0 when
        /// its sum is null; the exp_ aliases are the two extra columns this report selects.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format("isnull(sum(exp_sale_qty),0) as exp_sale_qty,isnull(sum(exp_sale_money),0) as exp_sale_money," +
                "isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(source_money),0) as source_money,isnull(sum(dec_money),0) as dec_money");
        }
    }
}
