/*
 * Builds the parameterised SQL for salesperson commission totals grouped per store prefix,
 * salesperson and item category. The prefix filters, date range and commission rate follow the
 * same binding as the other salesperson reports. GrantConditionHelper.BuildInList turns the
 * allowed store, category and supplier lists into parameter placeholders that are placed in the
 * query's format slots. Salesperson and category names come from correlated lookups, and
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
    public class SaleManClsSaleCommissionService : BaseRequestService<RptShopAssClsSaleCommissionDTO>, ISaleManClsSaleCommissionService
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
            // The WHERE clause joins the tables, so a sale whose item or store prefix has no
            // matching row is left out. Sell way A adds and B subtracts. Commission for dpfm_type
            // '1' is quantity times return_rate; for '0' it is money times @commission_rate, or
            // times the item's return_rate when that rate is 0. Example: a type '1' item with
            // return_rate 1.5, sold 4 times, adds 6. Any literal brace added here must be doubled
            // because of string.Format.
            StringBuilder sbSql = new StringBuilder(
                @" SELECT branch_no=left(a.branch_no,dbo.fn_gethqlen()),
                        isnull(bran.branch_name,'') as branch_name,
			            a.sale_man,   
                        sale_name = (select sale_name from t_rm_saleman where sale_id = a.sale_man),
			            c.item_clsno,
			            item_clsname = (select item_clsname from t_bd_item_cls where item_clsno = c.item_clsno),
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
            GROUP BY left(a.branch_no,dbo.fn_gethqlen()),a.sale_man,c.item_clsno,bran.branch_name ");

            // Dates are bound as NVarChar text, taken from the token's string form.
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
            // Each filter matches by prefix: the given text plus %, or % alone when absent.
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_subno", (conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@sale_man", (conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            // The percentage is divided by 100; 0 makes each item use its own return_rate.
            parameters.Add(new FakeMsSqlParameter("@commission_rate", (conditions.ContainsKey("commission_rate") ? conditions["commission_rate"].ToObject<decimal>() / 100 : 0m)) { SqlDbType = System.Data.SqlDbType.Decimal });
            String grant_branch_no_value = string.Empty;
            String grant_item_clsno_value = string.Empty;
            String grant_supcust_no_value = string.Empty;

            // Grant clauses are added only for non-blank lists; each code becomes its own
            // parameter on the shared list, and an all-blank list yields IN (NULL).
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


            // Slots 0 to 2 take the store, category and supplier clauses in that order.
            return string.Format(sbSql.ToString(), grant_branch_no_value, grant_item_clsno_value, grant_supcust_no_value);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ISNULL gives 0 totals when nothing matches; the names follow the main query's
            // aliases.
            return string.Format("ISNULL(SUM(dpfm_amt),0) dpfm_amt,ISNULL(SUM(sale_num),0) sale_num,ISNULL(SUM(sale_money),0) sale_money");
        }
    }
}
