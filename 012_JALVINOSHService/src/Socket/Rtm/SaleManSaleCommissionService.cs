/*
 * Builds the parameterised SQL for two salesperson commission reports: one row per store prefix
 * and salesperson, and a detail form with one row per store prefix, salesperson and item. Each
 * GetSqlString fills a fresh parameter list with prefix LIKE filters, a date range and a
 * commission rate. GrantConditionHelper.BuildInList then appends one parameter per allowed store,
 * category or supplier code, and the resulting IN clauses go into the query's format slots.
 * Returns are subtracted from sales, and commission is either quantity times the item's fixed
 * amount or money times a rate. GetSumSqlString names the totals taken over the aliased output
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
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
    /// <summary>
    /// Turns a comma-separated code list into SQL parameter placeholders, so the allowed codes go
    /// into the query only as parameter values, never as text.
    /// </summary>
    internal static class GrantConditionHelper
    {
        public static string BuildInList(string name, string value, List<FakeParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string part in value.Split(','))
            {
                // Strips spaces and surrounding single quotes, so 'a','b' and a,b give the same
                // values; blanks left by doubled or trailing commas are skipped.
                string item = part.Trim().Trim('\'').Trim();
                if (item.Length == 0)
                {
                    continue;
                }
                string parameterName = "@" + name + names.Count;
                parameters.Add(new FakeMsSqlParameter(parameterName, item) { SqlDbType = System.Data.SqlDbType.VarChar });
                names.Add(parameterName);
            }
            // With no usable code the clause becomes IN (NULL), which matches no row, instead of
            // dropping the filter or producing empty parentheses that the server would reject.
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }
    }

    /// <summary>
    /// Salesperson totals per store prefix: net sales money, net quantity and commission over the
    /// filtered sales flow.
    /// </summary>
    [SockService]
    public class SaleManSaleCommissionService : BaseRequestService<RptShopAssSaleCommissionDTO>, ISaleManSaleCommissionService
    {
        protected override string DefaultSortField
        {
            get
            {
                // Sort columns are output aliases, so they must stay in step with the SELECT list.
                return "branch_no,sale_man";
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Sell way A counts positive and B negative; any other value adds zero. Commission for
            // dpfm_type '1' is quantity times the item's return_rate; for '0' it is money times
            // @commission_rate, or times the item's return_rate when that parameter is 0; other
            // types earn nothing. Example: rate 5 becomes 0.05, so an A sale of 200 adds 10 and a
            // B return of 200 subtracts 10. The inner join drops flows with no item row; the left
            // joins keep flows that lack a salesperson or branch row. The text passes through
            // string.Format, so any literal brace added must be doubled.
            StringBuilder sbSql = new StringBuilder(
                @"  SELECT branch_no=left(a.branch_no,dbo.fn_gethqlen()),
                         isnull(bran.branch_name,'') as branch_name,
		                 a.sale_man,   
                         b.sale_name,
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
                    FROM t_rm_saleflow a inner join  t_bd_item_info c on  ( a.item_no = c.item_no )   
                                         left  join  t_rm_saleman b  on ( a.sale_man = b.sale_id )
                                         left  join  t_bd_branch_info bran on (bran.branch_no=left(a.branch_no,dbo.fn_gethqlen()))
                   WHERE ( a.sale_man LIKE @sale_man ) and (c.item_no like @item_no)  and (c.item_subno like @item_subno) and (c.item_clsno like @item_clsno) and (c.item_brand like @item_brand) and
                         ( a.oper_date BETWEEN @beginDate and @endDate ) and
			                ( left(a.branch_no,dbo.fn_gethqlen()) like @branch_no ) {0} {1} {2}
                GROUP BY left(a.branch_no,dbo.fn_gethqlen()),a.sale_man, b.sale_name ,bran.branch_name ");

            // Dates are bound as NVarChar text, taken from the token's string form; without both
            // keys the range is left open.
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
            // Each filter is a prefix match: the given text plus %, or % alone when the key is
            // absent, which matches every non-null value. Wildcards inside the given text keep
            // their LIKE meaning.
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_subno", (conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@sale_man", (conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            // The rate arrives as a percentage and is divided by 100. When it is absent or zero
            // the parameter is 0, which the SQL reads as "use each item's own return_rate".
            parameters.Add(new FakeMsSqlParameter("@commission_rate", (conditions.ContainsKey("commission_rate") ? conditions["commission_rate"].ToObject<decimal>()/100 : 0m)) { SqlDbType = System.Data.SqlDbType.Decimal });
            // Each clause stays empty when its grant key is missing or blank, so the matching
            // format slot adds no condition.
            String grant_branch_no_value = string.Empty;
            String grant_item_clsno_value = string.Empty;
            String grant_supcust_no_value = string.Empty;

            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Allowed stores are compared with the first four characters of a.branch_no. The
                // helper appends to the same parameter list, so this has to run after that list is
                // created.
                grant_branch_no_value = String.Format(" AND SUBSTRING(a.branch_no,1,4) in  ({0}) ", GrantConditionHelper.BuildInList("grant_branch_no", conditions["grant_branch_no"].ToObject<string>(), parameters));
            }
            if (conditions.ContainsKey("grant_item_clsno") && !string.IsNullOrEmpty(conditions["grant_item_clsno"].ToObject<string>()))
            {
                grant_item_clsno_value = String.Format(" AND c.item_clsno in ({0}) ", GrantConditionHelper.BuildInList("grant_item_clsno", conditions["grant_item_clsno"].ToObject<string>(), parameters));
            }
            if (conditions.ContainsKey("grant_supcust_no") && !string.IsNullOrEmpty(conditions["grant_supcust_no"].ToObject<string>()))
            {
                // Suppliers are matched on the item's main_supcust.
                grant_supcust_no_value = String.Format(" AND c.main_supcust in ({0}) ", GrantConditionHelper.BuildInList("grant_supcust_no", conditions["grant_supcust_no"].ToObject<string>(), parameters));
            }


            // Slots 0 to 2 take the store, category and supplier clauses in that order; empty
            // strings leave the WHERE clause unchanged.
            return string.Format(sbSql.ToString(), grant_branch_no_value, grant_item_clsno_value, grant_supcust_no_value);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ISNULL makes each total 0 rather than NULL when no rows match. The summed names must
            // match the aliases in the main query.
            return string.Format("ISNULL(SUM(dpfm_amt),0) dpfm_amt,ISNULL(SUM(sale_num),0) sale_num,ISNULL(SUM(sale_money),0) sale_money");
        }
    }

    /// <summary>
    /// Per-item breakdown of the same commission totals; each row also carries the item's price,
    /// commission type, rate and category name.
    /// </summary>
    [SockService]
    public class SaleManSaleCommissionDetailsService : BaseRequestService<RptShopAssSaleCommissionDetailsDTO>, ISaleManSaleCommissionDetailsService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no,sale_man";
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // The GROUP BY also includes c.dpfm_type and c.return_rate, so each row carries a
            // single rate. rate shows return_rate only for type '0' items, and ret_amt shows the
            // per-unit return_rate only for type '1' items. dpfm_money follows the same rule as
            // the summary report. Example: a type '1' item with return_rate 2, sold 3 times and
            // returned once, gives 3*2 - 1*2 = 4. Slot {0} here holds the optional spec_flag
            // condition, so the grant clauses fill {1} to {3}.
            StringBuilder sbSql = new StringBuilder(
                @" SELECT branch_no=left(a.branch_no,dbo.fn_gethqlen()),
                             isnull(bran.branch_name,'') as branch_name,
		                     a.sale_man,
                             b.sale_name,
		                     a.item_no,
                             c.item_subno,
		                     c.item_name,
                             c.sale_price,
                             c.dpfm_type,
		                     rate = (case c.dpfm_type when '0' then (case 0 when 0 then c.return_rate else 0 end)  else 0 end ),
                             ret_amt = (case c.dpfm_type when '1' then isnull(c.return_rate ,0) else 0 end ),
                             sum( case a.sell_way when 'A' then a.sale_qnty when 'B' then -a.sale_qnty else 0 end ) as sale_qnty,
                             sum( case c.dpfm_type 
                               when '1' then (case a.sell_way 
                                              when 'A' then  a.sale_qnty * isnull(c.return_rate,0)
                                              when 'B' then -a.sale_qnty * isnull(c.return_rate,0) else 0 end) 
                               when '0' then (case a.sell_way 
                                              when 'A' then  a.sale_money * (case @commission_rate when 0 then isnull(c.return_rate,0) else @commission_rate end)
                                              when 'B' then  -a.sale_money * (case @commission_rate when 0 then isnull(c.return_rate,0) else @commission_rate end)
                                              else 0 end)
                               else 0 end) as dpfm_money,
                             sum(case a.sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sale_money,
		                    c.item_clsno,
		                    item_clsname = (select item_clsname from t_bd_item_cls where item_clsno = c.item_clsno)
                        FROM t_rm_saleflow a inner join  t_bd_item_info c on a.item_no = c.item_no   
                                             left join   t_rm_saleman b   on ( a.sale_man = b.sale_id )
                                             left  join  t_bd_branch_info bran on (bran.branch_no=left(a.branch_no,dbo.fn_gethqlen()))
                       WHERE ( a.sale_man LIKE @sale_man ) and (c.item_no like @item_no)  and (c.item_subno like @item_subno) and (c.item_clsno like @item_clsno) and (c.item_brand like @item_brand) and
                             ( a.oper_date BETWEEN @beginDate and @endDate ) and
		                    left(a.branch_no,dbo.fn_gethqlen()) like @branch_no {0} {1} {2} {3}
                    GROUP BY left(a.branch_no,dbo.fn_gethqlen()), a.sale_man,b.sale_name,a.item_no,c.item_subno,c.item_name,c.sale_price,
                    c.dpfm_type,c.return_rate,c.item_clsno,bran.branch_name ");

            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                // Unlike the other reports, the dates are converted to DateTime here and bound as
                // DateTime.
                parameters.Add(new FakeMsSqlParameter("@beginDate",conditions["beginDate"].ToObject<DateTime>()) { SqlDbType = System.Data.SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            // The prefix filters are built the same way as in the summary report: the given text
            // plus %, or % alone when absent.
            parameters.Add(new FakeMsSqlParameter("@item_no", (conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "")+"%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_subno", (conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", (conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@item_brand", (conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@sale_man", (conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : "")+"%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = System.Data.SqlDbType.NVarChar });
            // The percentage is divided by 100; 0 falls back to each item's return_rate.
            parameters.Add(new FakeMsSqlParameter("@commission_rate",(conditions.ContainsKey("commission_rate") ? conditions["commission_rate"].ToObject<decimal>() / 100 : 0m)) { SqlDbType = System.Data.SqlDbType.Decimal });
            String is_filter = string.Empty;

            // When is_filter is "1", only rows whose spec_flag is neither empty nor 'pv' are kept;
            // any other value adds no condition.
            if (conditions.ContainsKey("is_filter") && conditions["is_filter"].ToObject<string>().Equals("1"))
            {
                is_filter = " and (spec_flag<>'' and spec_flag<>'pv') ";
            }
            String grant_branch_no_value = string.Empty;
            String grant_item_clsno_value = string.Empty;
            String grant_supcust_no_value = string.Empty;

            // The grant clauses are built as in the summary report, and their parameters go onto
            // the same list.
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


            // The argument order must follow the slots: the spec_flag condition first, then the
            // store, category and supplier clauses.
            return string.Format(sbSql.ToString(), is_filter, grant_branch_no_value, grant_item_clsno_value, grant_supcust_no_value);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ret_amt is summed as it stands on each row, next to the quantity, money and
            // commission totals; ISNULL gives 0 on an empty result.
            return string.Format("isnull(sum(ret_amt),0) as ret_amt,isnull(sum(sale_qnty),0) as sale_qnty,isnull(sum(sale_money),0) as sale_money,isnull(sum(dpfm_money),0) as dpfm_money");
        }
    }
}
