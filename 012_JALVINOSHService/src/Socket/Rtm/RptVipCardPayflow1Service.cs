/*
 * Lists stored-value card payments, meaning payflow rows with pay_way 'SAV', within a date range
 * and filtered by branch, operator and card prefixes. pay_amount is signed by sell_way and is also
 * summed for the report total. Rows sort by oper_date by default.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json.Linq;

using CSock.Dependency;

using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System.Data;
using System.Data.SqlTypes;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptVipCardPayflow1Service : BaseRequestService<RptVipCardPayflow1DTO>, IRptVipCardPayflow1Service
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // The LEFT JOIN keeps payments whose operator has no cashier row; cashier_name is then
            // NULL. branch_no is reported as its first four characters, with NULL shown as empty.
            // sell_way 'B' negates the amount, and every other value keeps it positive.
            var sb = new StringBuilder(@"   
            SELECT LEFT(ISNULL(t1.branch_no, ''), 4) AS branch_no
	            ,t1.card_no
	            ,t1.flow_no
	            ,pay_amount = t1.pay_amount * (
		            CASE 
			            WHEN t1.sell_way = 'A'
				            THEN 1
                        WHEN t1.sell_way = 'B'
				            THEN  -1
			            ELSE 1
			            END
		            )
	            ,t1.oper_date
	            ,t1.oper_id
	            ,t2.cashier_name
            FROM t_rm_payflow AS t1
            LEFT JOIN t_rm_cashier AS t2 ON t1.oper_id = t2.cashier_id
            WHERE t1.pay_way = 'SAV' AND
	            t1.branch_no LIKE @branch_no
	            AND t1.oper_date >= @beginDate
	            AND t1.oper_date <= @endDate
	            AND t1.oper_id LIKE @oper_id
	            AND t1.card_no LIKE @card_no
                ");
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = SqlDbType.DateTime });
                // The end is pushed 999 ms later, so rows stamped within the final second of
                // endDate still pass the <= test.
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>().AddMilliseconds(999)) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }
            parameters.Add(new FakeMsSqlParameter("@oper_id", (conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            // The request key is card_id, but it is bound to @card_no. A missing key gives "%",
            // which matches every card.
            parameters.Add(new FakeMsSqlParameter("@card_no", (conditions.ContainsKey("card_id") ? conditions["card_id"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });

            // The text has no {0} slot, so it is returned without string.Format.
            return sb.ToString();
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // The total sums the signed pay_amount, so 'B' rows reduce it. It is 0 when nothing
            // matches.
            return "ISNULL(SUM(pay_amount),0) pay_amount";
        }

        protected override string DefaultSortField
        {
            get { return "oper_date"; }
        }
    }
}
