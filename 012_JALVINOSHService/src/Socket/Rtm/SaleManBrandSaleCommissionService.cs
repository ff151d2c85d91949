/*
 * Builds the parameterised SQL for salesperson commission totals grouped per store prefix,
 * salesperson and item brand. Filters, the date range and the commission rate are bound as in the
 * other salesperson reports. GrantConditionHelper.BuildInList turns the allowed store, category
 * and supplier lists into parameter lists that are placed in the query. Salesperson and brand
 * names come from correlated lookups, the brand name from base codes of type 'PP', and
 * GetSumSqlString gives grand totals over the output columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CSock.Dependency;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class SaleManBrandSaleCommissionService : BaseRequestService<RptShopAssBrandSaleCommissionDTO>, ISaleManBrandSaleCommissionService
    {
        protected override string DefaultSortField
        {
            get
            {
                // Sort columns are output aliases and must match the SELECT list.
                return "branch_no,sale_man";
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // The tables are joined in the WHERE clause, so a sale whose store prefix has no
            // branch row, or whose item has no item row, is left out. Sell way A adds and B
            // subtracts. Commission is quantity times return_rate for dpfm_type '1'; for '0' it is
            // money times @commission_rate, or times the item's return_rate when that rate is 0.
            // Example: rate 3 becomes 0.03, so a type '0' sale of 500 adds 15. Literal braces in
            // this text must be doubled because it passes through string.Format.
            StringBuilder sbSql = new StringBuilder(
                @" SELECT branch_no=left(a.branch_no,dbo.fn_gethqlen()),
                             isnull(bran.branch_name,'') as branch_name,
			                a.sale_man,   
                            sale_name = (select sale_name from t_rm_saleman where sale_id = a.sale_man),
			                c.item_brand,
			                brand_name = (select code_name from t_bd_base_code where type_no = 'PP' and code_id = c.item_brand ),
                            sum( case dpfm_type 
                            when '1' then (case a.sell_way 
                                            when 'A' then  a.sale_qnty * isnull(c.return_rate,0)
                                            when 'B' then -a.sale_qnty * isnull(c.return_rate,0) else 0 end) 
                            when '0' then (case a.sell_way 
                                            when 'A' then  a.sale_money * (case @commission_rate when 0 then isnull(c.return_rate,0) else @commission_rate end)
                                            when 'B' then  -a.sale_money * (case @commission_rate when 0 then isnull(c.return_rate,0) else @commission_rate end)
                                            else 0 end)
                            else 0 end) as dpfm_amt,
                            sum(case a.sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sale_money,
                            sum(case a.sell_way when 'A' then sale_qnty when 'B' then -sale_qnty else 0 end) as sale_num
                    FROM t_rm_saleflow a,   
                         t_bd_item_info c,
                         t_bd_branch_info bran
                   WHERE (bran.branch_no=left(a.branch_no,dbo.fn_gethqlen())) and ( a.sale_man LIKE @sale_man ) and (c.item_no like @item_no)  and (c.item_subno like @item_subno) and (c.item_clsno like @item_clsno) and (c.item_brand like @item_brand) and
                         ( a.oper_date BETWEEN @beginDate and @endDate ) and
			                a.item_no = c.item_no and
			                left(a.branch_no,dbo.fn_gethqlen()) like @branch_no {0} {1} {2}
                GROUP BY left(a.branch_no,dbo.fn_gethqlen()),a.sale_man,c.item_brand,bran.branch_name ");

            // Dates are bound as NVarChar text of size 18, from the token's string form.
            // Without both keys the datetime bounds, as text that converts under any language
            // setting, leave the range open.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToString()) { SqlDbType = System.Data.SqlDbType.NVarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToString()) { SqlDbType = System.Data.SqlDbType.NVarChar });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { SqlDbType = System.Data.SqlDbType.NVarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") { SqlDbType = System.Data.SqlDbType.NVarChar });
            }
            // Prefix filters use the given text plus %, or % alone when the key is absent.
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_subno", (conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@sale_man", (conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            // The percentage is divided by 100; 0 means each item's own return_rate applies.
            parameters.Add(new FakeMsSqlParameter("@commission_rate", (conditions.ContainsKey("commission_rate") ? conditions["commission_rate"].ToObject<decimal>() / 100 : 0m)) { SqlDbType = System.Data.SqlDbType.Decimal });
            String grant_branch_no_value = string.Empty;
            String grant_item_clsno_value = string.Empty;
            String grant_supcust_no_value = string.Empty;

            // Each grant clause stays empty unless a non-blank list is given. The helper appends
            // one parameter per code and yields IN (NULL) when no code survives trimming.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                grant_branch_no_value = String.Format(" AND SUBSTRING(a.branch_no,1,4) in  ({0}) ", GrantConditionHelper.BuildInList("grant_branch_no", conditions["grant_branch_no"].ToObject<string>(), parameters));
            }
            if (conditions.ContainsKey("grant_item_clsno") && !string.IsNullOrEmpty(conditions["grant_item_clsno"].ToObject<string>()))
            {
                grant_item_clsno_value = String.Format(" AND c.item_clsno in ({0}) ", GrantConditionHelper.BuildInList("grant_item_clsno", conditions["grant_item_clsno"].ToObject<string>(), parameters));
            }
            if (conditions.ContainsKey("grant_supcust_no") && !string.IsNullOrEmpty(conditions["grant_supcust_no"].ToObject<string>()))
            {
                grant_supcust_no_value = String.Format(" AND c.main_supcust in ({0}) ", GrantConditionHelper.BuildInList("grant_supcust_no", conditions["grant_supcust_no"].ToObject<string>(), parameters));
            }


            // The three clauses fill slots 0 to 2 in store, category and supplier order.
            return string.Format(sbSql.ToString(), grant_branch_no_value, grant_item_clsno_value, grant_supcust_no_value);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // Totals default to 0 on an empty result and reuse the aliases of the main query.
            return string.Format("ISNULL(SUM(dpfm_amt),0) dpfm_amt,ISNULL(SUM(sale_num),0) sale_num,ISNULL(SUM(sale_money),0) sale_money");
        }
    }
}
