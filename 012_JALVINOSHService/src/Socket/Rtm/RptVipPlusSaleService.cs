/*
 * Builds the per-card sales report for loyalty members. It returns one row per card with net sales
 * amount, net quantity, the number of distinct receipts, and the days since that card's latest
 * purchase in the range. GetSqlString fills the {0} slot of a fixed query template with AND
 * clauses and fills the parameter list at the same time, so each clause and its parameter must be
 * added together. GetSumSqlString and DefaultSortField name the aliases the query outputs, so
 * renaming sale_money, sale_qty or sale_count in the select list means changing them as well.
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
    public class RptVipPlusSaleService : BaseRequestService<RptVipPlusSaleQueryDTO>, IRptVipPlusSaleService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Lines with sell_way 'B' subtract, lines with 'C' add zero to both money and
            // quantity, and any other line adds. For example, lines of 10, 'B' 4 and 'C' 6 give
            // sale_money 6. day_notconsume counts days from the latest oper_date inside the filter
            // to the current date, so a card last seen yesterday shows 1. Only headers with
            // spec_flag 'VPS' or '^VPS' and a non-empty vip_no are counted. Header and line rows
            // are paired on pos_no, and lines whose item has no row in t_bd_item_info drop out.
            StringBuilder sql = new StringBuilder(@"select m.vip_no as card_no,datediff(day,max(m.oper_date),getdate()) AS day_notconsume ,
	                    SUM(( CASE d.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -d.sale_money ELSE d.sale_money END )) AS sale_money ,
	                    SUM(( CASE d.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -d.sale_qnty ELSE d.sale_qnty END )) AS sale_qty ,
                        count(distinct m.flow_no) AS sale_count 
	                    from t_rm_posflow m,t_rm_possale d 
                        join t_bd_item_info ii on ii.item_no = d.item_no
                    where m.pos_no= d.pos_no AND (spec_flag = 'VPS' or spec_flag = '^VPS') and isnull(m.vip_no,'') <> ''
                    AND m.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate)
                    {0} 
                    GROUP BY vip_no  ");

            // Each date bound travels as text of up to 20 characters and is converted to datetime
            // by the server. Without both keys the datetime bounds, as text that converts under
            // any language setting, leave the range open. BETWEEN includes both ends, so an end
            // value with no time part stops at midnight and excludes later sales on that day.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToString()) { Size=20,SqlDbType=SqlDbType.VarChar});
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToString()) {Size=20,SqlDbType=SqlDbType.VarChar});
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { Size=20,SqlDbType=SqlDbType.VarChar});
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") {Size=20,SqlDbType=SqlDbType.VarChar});
            }
            // Every clause begins with " AND " because it follows the date predicate in the
            // template. With no filters the slot is left empty.
            StringBuilder where = new StringBuilder("");

            // The card filter is a contains match. A value of " 8801 " is trimmed and sent as
            // "%8801%", which matches any card number holding 8801 anywhere. A blank or
            // whitespace-only value adds no clause.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.vip_no LIKE @card_no");
                parameters.Add(new FakeMsSqlParameter("@card_no", "%" + conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
                // The branch filter and all the filters after it are prefix matches. A branch of
                // "01" is sent as "01%", which also matches "010" and "0123".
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

            // string.Format treats braces as placeholders, so any literal brace added to the
            // template would have to be doubled.
            return string.Format(sql.ToString(), where.ToString());
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // isnull turns the NULL sums of an empty result into zeros. sale_count totals the
            // per-card receipt counts.
            return string.Format(@"isnull(sum(sale_money),0) as sale_money,isnull(sum(sale_qty),0) as sale_qty,isnull(sum(sale_count),0) as sale_count");
        }
        protected override string DefaultSortField
        {
            // Orders by the sale_money alias, highest net sales first.
            get { return "sale_money desc"; }
        }
    }

}
