/*
 * Builds the line-level detail report of member sales. Each row shows a store, receipt, time and
 * item, with the brand, category, cashier and salesperson names, the original and selling prices,
 * and the net amount and quantity. Unlike the other reports, the header, line and lookup tables
 * are joined with explicit JOINs, and the lookups are LEFT JOINs. GetSqlString fills the {0} slot
 * and the parameter list together, the totals read the sale_qty and sale_money aliases, and the
 * default order is by sale_money.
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
    public class RptVipPlusSaleItemDetailService : BaseRequestService<RptVipPlusSaleItemDetailDTO>, IRptVipPlusSaleItemDetailService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Lines grouped on the same receipt, item, both prices, cashier and salesperson name
            // collapse into one row with summed figures. For example, two scans of one item at
            // equal prices give one row with sale_qty 2. The LEFT JOINs keep a line whose store,
            // category, cashier or salesperson record is missing and show NULL for that name. The
            // brand name is the t_bd_base_code row with type_no 'PP', with no fallback. The
            // sale_man column shows the salesperson's name, while the sale_man filter below
            // matches the id stored on the line.
            StringBuilder sql = new StringBuilder(@"select RTRIM(m.branch_no) AS branch_no ,bi.branch_name,m.flow_no ,m.oper_date, 
	                RTRIM(d.item_no) AS item_no,ii.item_name,bc.code_name AS item_brandname,ic.item_clsname,
	                d.source_price,d.sale_price,m.oper_id,o.oper_name,s.sale_name AS sale_man,
	                SUM(CASE d.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -d.sale_money ELSE d.sale_money END ) AS sale_money ,
	                SUM(CASE d.sell_way WHEN 'B' THEN -d.sale_qnty ELSE d.sale_qnty END) AS sale_qty 
	                from t_rm_posflow m
	                JOIN t_rm_possale d ON m.pos_no= d.pos_no
	                join t_bd_item_info ii on ii.item_no = d.item_no
	                LEFT JOIN dbo.t_bd_base_code bc ON ii.item_brand = bc.code_id AND type_no = 'PP'
	                LEFT JOIN t_bd_branch_info bi on bi.branch_no = m.branch_no
	                LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
	                LEFT JOIN t_sys_operator o ON o.oper_id = m.oper_id
	                LEFT JOIN t_rm_saleman s on s.sale_id=d.sale_man	
                where (spec_flag = 'VPS' or spec_flag = '^VPS') AND ISNULL(m.vip_no,'') <> ''
                   AND m.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate)
                    {0} 
                GROUP BY m.flow_no ,m.oper_date,m.branch_no,bi.branch_name,d.item_no,ii.item_name,bc.code_name,ic.item_clsname,
                 d.source_price,d.sale_price,m.oper_id, o.oper_name,s.sale_name");

            // Date bounds are varchar of size 20, converted by the server and compared
            // inclusively. An end value with no time part excludes sales after midnight. Without
            // both keys the datetime bounds, as text that converts under any language setting,
            // leave the range open.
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
            // Every clause opens with " AND " so that it follows the date condition.
            StringBuilder where = new StringBuilder("");

            // The card filter is a contains match: "8801" is sent as "%8801%". A whitespace-only
            // value adds no clause.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.vip_no LIKE @card_no");
                parameters.Add(new FakeMsSqlParameter("@card_no", "%" + conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            // The store filter and the ones after it use prefix matches: "01" also covers stores
            // "010" and "0123".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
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
            // The salesperson filter matches line ids by prefix. "S0" keeps lines whose d.sale_man
            // starts with S0, even though the output column shows names.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (d.sale_man LIKE @sale_man)");
                parameters.Add(new FakeMsSqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // Braces in the template are read by string.Format, so any literal brace must be
            // doubled.
            return string.Format(sql.ToString(), where.ToString());
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // The totals add up every detail row, and isnull returns 0 when none match.
            return string.Format(@"isnull(sum(sale_qty),0) as sale_qty,isnull(sum(sale_money),0) as sale_money");
        }
        protected override string DefaultSortField
        {
            // Lines with the largest net sales amount are listed first.
            get { return "sale_money desc"; }
        }
    }

}
