/*
 * Builds the line-level query for the promotion sales flow report. It takes every POS sale line
 * that carries a promotion sheet number and joins it with its flow header, item, branch, class,
 * brand, unit, operator, promotion plan and rule description. GetSqlString turns each filter into
 * a LIKE parameter, then fills three placeholder slots with optional store, item-class and
 * supplier permission clauses built by BuildInParameters. GetSumSqlString gives total expressions
 * over the output columns, keyed on the sell_way labels that the main query produces.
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
    /// 促销单销售流水表
    /// </summary>
    [SockService]
    public class RptOLPromSaleFlowQueryService : BaseRequestService<RptOLPromSaleFlowQueryDTO>, IRptOLPromSaleFlowQueryService
    {
        /// <summary>
        /// oper_date is one of the selected columns, so this orders lines by operation time.
        /// </summary>
        protected override string DefaultSortField
        {
            get
            {
                return "oper_date";
            }
        }

        /// <summary>
        /// sup_ly_rate prefers a positive num1 from the plan's item-level detail row, then the
        /// item's own rate, and a rate of 0 comes out as null. source_money is source_price ×
        /// sale_qnty rounded to 4 places, and dec_money is that minus sale_money: price 2.5, qty 4
        /// and money 8 give 10 and 2. Sell code 'A' maps to the sale label, 'B' to the return label
        /// and anything else to the gift label. Unknown range_flag codes fall back to the item
        /// label.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Rule numbers get a '^' prefix so that one join can match them together with the spec
            // ids from v_prom_spec. Joining only the pay row with flow_id 1 stops other pay rows
            // of the same flow from repeating each sale line. b is left-joined, so a line with no
            // item record fails the class and supplier LIKE tests (LIKE against NULL is not true).
            // Both date bounds are exclusive.
            StringBuilder sb = new StringBuilder(@" SELECT  pf.flow_no,
                                    pf.branch_no,c.branch_name,pa.item_no,b.item_subno,b.item_name,
                                    sup_ly_rate = case when pud.num1>0 then pud.num1 when b.sup_ly_rate = 0 or b.sup_ly_rate is null then null else b.sup_ly_rate end ,
		                            unit_no = ISNULL(un.code_name,b.unit_no),
                                    b.item_size, pa.sale_qnty,pa.sale_price, pa.sale_money,pa.source_price,
		                            source_money = round(pa.source_price * pa.sale_qnty,4),
                                    dec_money = (round(pa.source_price * pa.sale_qnty,4) - pa.sale_money),
		                            sell_way = (case pa.sell_way when 'A' then '销售' when 'B' then '退货' else '赠送' end),
                                    pf.oper_id, g.oper_name, pf.oper_date,
		                            range_flag = ( case m.range_flag when 'A' then '全场' when 'I' then '商品' when 'B' then '品牌' when 'C' then '类别' when 'S' then '供应商' else '商品' end), 
		                            ru.spec_name AS spec_flag,
                                    confirm_man=isnull(m.confirm_man,'') ,
                                    confirm_name=(SELECT oper_name FROM t_sys_operator WHERE oper_id=m.confirm_man),
		                            b.item_clsno, e.item_clsname, b.item_brand,f.code_name as  brand_name, plan_no = pa.spec_sheet_no,m.plan_name
		                            from t_rm_posflow pf
		                            inner join t_rm_possale pa ON pf.pos_no= pa.pos_no   
		                            inner join t_rm_pospay ps ON pf.pos_no = ps.pos_no AND ps.flow_id = 1  
                                    left join t_bd_item_info b on pa.item_no = b.item_no 
                                    left join t_bd_branch_info c on pf.branch_no = c.branch_no         
                                    left join t_bd_item_cls e on b.item_clsno = e.item_clsno 
                                    left join t_bd_base_code f on b.item_brand = f.code_id and f.type_no = 'PP'
		                            left join t_bd_base_code un on b.unit_no = un.code_id and un.type_no = 'UN'
                                    left join t_sys_operator g on pf.oper_id = g.oper_id 
		                            left join t_pub_plan_master m on pa.spec_sheet_no = m.plan_no 
		                            left join (select '^' + rule_no  as spec_id,rule_describe as spec_name from t_pub_plan_rule 
                                                union select spec_id,spec_name from v_prom_spec ) ru on pa.spec_flag = ru.spec_id
                                    left join t_pub_plan_detail_b pud on pud.plan_no=pa.spec_sheet_no  and pud.range_flag = 'I' and pud.item_no = pa.item_no
                            where ( len(pa.spec_sheet_no) > 0  )                               
                                AND (pf.branch_no like @branch_no)
                                AND (pf.flow_no like @flow_no)
                                AND (pa.spec_sheet_no like @plan_no or m.plan_name like @plan_no or m.plan_memo like @plan_no)
                                AND (pf.oper_date > @beginDate and pf.oper_date < @endDate )
                                AND (pa.item_no like @item_no )
                                AND (b.item_clsno like @item_clsno )
                                AND (b.main_supcust like @main_supcust )
                                AND (b.item_brand like @item_brand or b.item_brand is null ) {0} {1} {2}");

            // Both date parameters are taken from the request only when both keys exist; otherwise
            // the range is left open.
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

            // An unset filter becomes '%' and matches everything, and a set one is a prefix match:
            // item_no '69' matches any item number starting with 69.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 6
            });
            parameters.Add(new FakeMsSqlParameter("@flow_no", (conditions.ContainsKey("flow_no") ? conditions["flow_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 20
            });
            // The plan filter is wrapped in % on both sides, so it is a contains match against the
            // sheet number, the plan name and the plan memo.
            parameters.Add(new FakeMsSqlParameter("@plan_no", "%" + (conditions.ContainsKey("plan_no") ? conditions["plan_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 20
            });
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 20
            });


            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar,
                Size = 12
            });

            // An item with no brand passes whatever brand is given, because the template ORs this
            // LIKE with item_brand IS NULL.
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
            // Each permission list is applied only when it is present and non-empty. The distinct
            // prefixes keep the generated parameter names of the three lists apart.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Compares the first four characters of pf.branch_no with each permitted value.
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

            // The arguments must stay in this order to fill the {0}, {1}, {2} slots at the end of
            // the WHERE clause.
            return string.Format(
                sb.ToString(),
                grant_branch_no,
                grant_item_clsno,
                grant_supcust_no
                );
        }

        /// <summary>
        /// Splits on commas, trims each value and strips one pair of enclosing single quotes,
        /// turning a doubled quote into a single one. Names are numbered from 0 on each call, so
        /// calling it twice with the same prefix in one query would give duplicate names.
        /// </summary>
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
        /// Compares sell_way with the labels the main query outputs, not the raw codes, so the two
        /// sets of labels must stay in step. Return rows are negated and sale and gift rows are
        /// added as they are: sales of 3 and a return of 1 total 2. isnull turns an empty result
        /// into 0.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format(@"isnull(sum(case when sell_way = '退货' then -sale_qnty when sell_way = '赠送' then sale_qnty else sale_qnty end),0) as sale_qnty,
                                    isnull(sum(case when sell_way = '退货' then -sale_money when sell_way = '赠送' then sale_money else sale_money end),0) as sale_money,
                                    isnull(sum(case when sell_way = '退货' then -source_money when sell_way = '赠送' then source_money else source_money end),0) as source_money,
                                    isnull(sum(case when sell_way = '退货' then -dec_money when sell_way = '赠送' then dec_money else dec_money end),0) as dec_money");
        }

    }
}
