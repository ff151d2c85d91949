/*
 * Builds the SQL for an item-level detail report of point-of-sale transactions whose payment rows
 * include one with pay_way SAV, keyed by the card number on the flow_id 1 payment row. Each row is
 * a sold line with its item, brand, class and cashier names. GetSqlString returns the query and
 * binds every parameter, GetSumSqlString gives quantity and money totals, and DefaultSortField
 * gives the default order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using CSock.Dependency;
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Text;

namespace JALVINO.SH.Service.Socket.Rtm
{
    /// <summary>
    /// Shares its query shape with RptVipSaleItemflowService. It selects transactions by the
    /// presence of a SAV payment and reads card_no from t_rm_pospay rather than from the flow row.
    /// </summary>
    [SockService]
    public class RptVipCardPayflow2Service : BaseRequestService<RptVipCardPayflow2DTO>,IRptVipCardPayflow2Service
    {
        /// <summary>
        /// All seven LIKE parameters are bound every time, as the condition value plus '%', so an
        /// absent or empty condition becomes '%'. NULL never satisfies LIKE, so rows whose item has
        /// no t_bd_item_info match, or has a NULL main_supcust, item_clsno or item_brand, are left
        /// out even when no filter is given.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Pairs each flow_id 1 payment row with every sale line and flow row sharing its
            // pos_no. source_money is source_price × sale_qnty, so 12.5 × 2 gives 25.
            StringBuilder cmdText = new StringBuilder(@"
			SELECT t1.card_no,
				t3.flow_no,
				t3.oper_date,
				t2.item_no,
				t4.item_name,
				t2.source_price,
				t2.sale_price,
				t2.sale_qnty,
				t2.sale_money,
				t2.source_price * t2.sale_qnty AS source_money,
				t3.oper_id,
				ISNULL((
						SELECT cashier_name
						FROM t_rm_cashier
						WHERE cashier_id = t3.oper_id
						), '') AS cashier_name,
				t4.main_supcust,
            (SELECT isnull(code_name,'') FROM t_bd_base_code WHERE type_no='PP' and code_id=t4.item_brand) AS item_brand,
            (SELECT item_clsname FROM   t_bd_item_cls WHERE  item_clsno = t4.item_clsno ) AS item_cls_name,
            t4.item_clsno as item_cls
			FROM t_rm_pospay AS t1
			INNER JOIN t_rm_possale AS t2 ON t2.pos_no = t1.pos_no
			INNER JOIN t_rm_posflow AS t3 ON t3.pos_no = t2.pos_no
			LEFT JOIN t_bd_item_info AS t4 ON t4.item_no = t2.item_no
			WHERE t1.flow_id = 1
				AND t3.branch_no LIKE @branch_no
				AND t3.oper_date >= @beginDate
				AND t3.oper_date <= @endDate
				AND t3.oper_id LIKE @oper_id
				AND t1.card_no LIKE @card_no
                AND ((t4.item_no LIKE @item_no) or (t4.item_subno LIKE @item_no))
                AND (t4.main_supcust LIKE @main_supcust)
                AND (t4.item_clsno LIKE @item_clsno)
                 AND (t4.item_brand LIKE @item_brand)
                AND EXISTS (SELECT * FROM t_rm_pospay WHERE pos_no=t1.pos_no AND pay_way='SAV')

			");
            // Both bounds are bound as DATETIME. The end is moved 999 ms later so that an end of
            // 23:59:59 also admits rows stamped within that last second.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>())
                {
                    Size = 8,
                    SqlDbType = SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>().AddMilliseconds(999))
                {
                    Size = 8,
                    SqlDbType = SqlDbType.DateTime
                });
            }
            else
            {
                // Without both keys, the DATETIME type's own limits are used, leaving the range
                // open.
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value)
                {
                    Size = 8,
                    SqlDbType = SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value)
                {
                    Size = 8,
                    SqlDbType = SqlDbType.DateTime
                });
            }
         

            parameters.Add(new FakeMsSqlParameter("@oper_id", ((conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            // The card filter is read from the card_id key, not card_no.
            parameters.Add(new FakeMsSqlParameter("@card_no", ((conditions.ContainsKey("card_id") ? conditions["card_id"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@branch_no", ((conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@main_supcust", ((conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@item_clsno", ((conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@item_no", ((conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@item_brand", ((conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : "") + "%"))
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });
            
         

            return cmdText.ToString();
        }


        /// <summary>
        /// Totals over the report rows; ISNULL gives 0 when nothing matches.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return "ISNULL(SUM(sale_qnty),0) sale_qnty ,ISNULL(SUM(sale_money),0) sale_money ,ISNULL(SUM(source_money),0) source_money";
        }

        /// <summary>
        /// item_cls is the alias the query gives t4.item_clsno.
        /// </summary>
        protected override string DefaultSortField
        {
            get
            {
                return "oper_date,item_cls";
            }
        }

    }
}
