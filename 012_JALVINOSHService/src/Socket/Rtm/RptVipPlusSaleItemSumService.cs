/*
 * Builds the per-item report of member sales: one row per item with its name, size and unit label,
 * and the net amount and quantity sold. GetSqlString fills the template's {0} slot with AND
 * clauses and adds each clause's parameter in the same branch. The parameters are then bound by
 * name. GetSumSqlString totals the sale_qty and sale_money aliases of the query output, and
 * DefaultSortField ranks items by sale_money.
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
    public class RptVipPlusSaleItemSumService : BaseRequestService<RptVipPlusSaleItemSumDTO>, IRptVipPlusSaleItemSumService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // The unit label comes from the t_bd_base_code row whose type_no is 'UN' and whose
            // code_id equals the item's unit_no. When no such row exists, ISNULL falls back to the
            // raw unit_no. The extra grouping columns are all attributes of the item, so each item
            // still gives one row. RTRIM strips trailing spaces from the item number shown, not
            // from the value grouped on. 'B' lines count negative in both sums. 'C' lines count
            // zero in money but in full in quantity.
            StringBuilder sql = new StringBuilder(@"select RTRIM(ii.item_no) AS item_no,ii.item_name,ii.item_size,ISNULL(bc.code_name,ii.unit_no) AS unit_no,
	                SUM(CASE d.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -d.sale_money ELSE d.sale_money END ) AS sale_money ,
	                SUM(CASE d.sell_way WHEN 'B' THEN -d.sale_qnty ELSE d.sale_qnty END) AS sale_qty 
	                from t_rm_posflow m,t_rm_possale d 
	                join t_bd_item_info ii on ii.item_no = d.item_no
	                LEFT JOIN dbo.t_bd_base_code bc ON ii.unit_no = bc.code_id AND type_no = 'UN'
                where m.pos_no= d.pos_no AND (spec_flag = 'VPS' or spec_flag = '^VPS') AND ISNULL(m.vip_no,'') <> ''
                 AND m.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate)
                    {0} 
                  GROUP BY ii.item_no,ii.item_name,ii.item_size,bc.code_name,ii.unit_no ");

            // The date parameters are varchar of size 20 and are converted to datetime by the
            // server. Without both keys the datetime bounds, as text that converts under any
            // language setting, leave the range open. BETWEEN includes both ends, so an end value
            // with no time part cuts off at midnight.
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
            // Clauses are prefixed with " AND " because they follow the date condition inside the
            // template.
            StringBuilder where = new StringBuilder("");

            // The card number is matched anywhere in vip_no: a trimmed "8801" becomes "%8801%". A
            // blank value adds nothing.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.vip_no LIKE @card_no");
                parameters.Add(new FakeMsSqlParameter("@card_no", "%" + conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
                parameters.Add(new FakeMsSqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Filtering by item_no in this report narrows which item rows appear. The value is a
            // prefix, so "10" keeps items 10, 100 and 1050.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.item_no LIKE @item_no");
                parameters.Add(new FakeMsSqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // Category and brand are matched on the item master columns, as prefixes of item_clsno
            // and item_brand.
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
            // The salesperson is matched on the sale line, so a receipt's other lines by different
            // salespeople are left out of the item totals.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (d.sale_man LIKE @sale_man)");
                parameters.Add(new FakeMsSqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // string.Format inserts the clauses, so any literal brace in the template would need
            // doubling.
            return string.Format(sql.ToString(), where.ToString());
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // These totals cover all item rows. isnull yields 0 when nothing matches.
            return string.Format(@"isnull(sum(sale_qty),0) as sale_qty,isnull(sum(sale_money),0) as sale_money");
        }
        protected override string DefaultSortField
        {
            // Items with the highest net sales come first.
            get { return "sale_money desc"; }
        }
    }

}
