/*
 * Builds the per-receipt report of member sales: one row per card, receipt number and operation
 * time, with that receipt's net amount and quantity. GetSqlString fills the template's {0} slot
 * with AND clauses while adding the matching parameters, so a clause and its parameter must always
 * be added in the same branch. The totals and the default sort refer to the sale_qty and
 * sale_money aliases produced by the query.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptVipPlusSaleDetailService : BaseRequestService<RptVipPlusSaleDetailDTO>, IRptVipPlusSaleDetailService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Money is netted with 'B' lines negative and 'C' lines zero. Quantity negates only
            // 'B' lines and counts 'C' lines in full. For example, a receipt holding a single 'C'
            // line of 3 units shows sale_money 0 and sale_qty 3. Only headers with spec_flag 'VPS'
            // or '^VPS' and a non-empty vip_no qualify. Headers are paired with lines on pos_no,
            // and the inner join drops lines whose item is not in t_bd_item_info.
            StringBuilder sql = new StringBuilder(@" select vip_no as card_no,m.flow_no,oper_date,
	                SUM(CASE d.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -d.sale_money ELSE d.sale_money END ) AS sale_money ,
	                SUM(CASE d.sell_way WHEN 'B' THEN -d.sale_qnty ELSE d.sale_qnty END) AS sale_qty 
	                from t_rm_posflow m,t_rm_possale d 
	                join t_bd_item_info ii on ii.item_no = d.item_no
                where m.pos_no= d.pos_no AND (spec_flag = 'VPS' or spec_flag = '^VPS') AND ISNULL(m.vip_no,'') <> ''
                 AND m.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate)
                    {0} 
                  GROUP BY vip_no,m.flow_no, m.oper_date ");

            // The bounds are sent as varchar of size 20 and converted to datetime by the server.
            // Without both keys the datetime bounds, as text that converts under any language
            // setting, leave the range open. BETWEEN is inclusive, so an end value without a time
            // part excludes sales after midnight of that day.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToString()) { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToString()) { Size = 20, SqlDbType = SqlDbType.VarChar });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") { Size = 20, SqlDbType = SqlDbType.VarChar });
            }
            // Each appended clause starts with " AND " so that it chains after the date predicate.
            // No filters leaves the slot empty.
            StringBuilder where = new StringBuilder("");

            // The card filter wraps the trimmed value in % on both sides, so "8801" matches any
            // card containing 8801. Whitespace-only input is skipped.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.vip_no LIKE @card_no");
                parameters.Add(new FakeMsSqlParameter("@card_no", "%" + conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
                // From here on the filters append % only at the end. An item_no of "10" therefore
                // selects every item code starting with 10.
                parameters.Add(new FakeMsSqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.item_no LIKE @item_no");
                parameters.Add(new FakeMsSqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND ii.item_clsno LIKE @item_clsno");
                parameters.Add(new FakeMsSqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND ii.item_brand LIKE @item_brand");
                parameters.Add(new FakeMsSqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.oper_id LIKE @oper_id");
                parameters.Add(new FakeMsSqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (d.sale_man LIKE @sale_man)");
                parameters.Add(new FakeMsSqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // The where text is spliced in with string.Format, so any literal brace placed in the
            // template would need doubling.
            return string.Format(sql.ToString(), where.ToString());
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // isnull makes the totals 0 rather than NULL when no receipt matches the filters.
            return string.Format(@"isnull(sum(sale_qty),0) as sale_qty,isnull(sum(sale_money),0) as sale_money");
        }
        protected override string DefaultSortField
        {
            // Orders receipts by net sales amount, largest first.
            get { return "sale_money desc"; }
        }
    }

}
