/*
 * Builds the SQL for a sales payment detail report over a date range: distinct payment rows with
 * signed amounts and the branch, cashier, salesperson, counter and payment names looked up.
 * GetSqlString assembles three nested selects. It appends a condition for each filter found in the
 * conditions and fills the matching parameter list. GetSumSqlString supplies a totals select list
 * over the same rows, and DefaultSortField gives the default ordering. The class is marked
 * [SockService] and builds on BaseRequestService<RptPayFlowTradeDTO>.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.Core.Data.Flying;
using System.Data;

namespace JALVINO.SH.Service.Socket.Rtm
{
    /// <summary>
    /// 销售交易明细表定义
    /// </summary>
    [SockService]
    public class RptPayFlowTradeService : BaseRequestService<RptPayFlowTradeDTO>, IRptPayFlowTradeService
    {
        /// <summary>
        /// Returns the query text and fills parameters with every value it binds. The innermost
        /// select takes DISTINCT payment rows, joined through each sale's flow_id 1 row. Its WHERE
        /// on pay_way also drops sales with no payment match, since NOT IN is not true for NULL.
        /// The middle select adds sheet_amount, and the outer one adds display amounts and names.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            // Placeholders are matched to values by name, so the order in which filters add
            // parameters does not matter.
            parameters = new List<FakeParameter>();
            // sheet_amount is sale_amount signed −1 for sell_way B or D, 0 for C and +1 otherwise;
            // it is null for CHG payments and 0 for the listed memo value. sale_amount_dst then
            // zeroes repeats: if a flow's payment rows share a sale_amount, only the flow_id 1 row
            // keeps it, so rows 1 and 2 both at 50 give 50 and 0. pay_amount1 is 0 for C and
            // negated for B, and pay_rmb1 multiplies it by coin_rate, so B paying 30 at rate 1
            // gives −30 in both.
            StringBuilder cmdText = new StringBuilder(@"SELECT sale_amount_dst = (
                CASE WHEN EXISTS (
				                SELECT 1 FROM t_rm_payflow WHERE t_rm_payflow.branch_no = t.branch_no AND t_rm_payflow.flow_no = t.flow_no  GROUP BY  t_rm_payflow.flow_no,t_rm_payflow.branch_no,t_rm_payflow.sale_amount
				                HAVING COUNT(t_rm_payflow.sale_amount) > 1
				                ) AND t.flow_id <>1
		                THEN 0 ELSE sheet_amount
                END)
                ,pay_amount1=(CASE t.sell_way
		                     WHEN 'C' THEN 0 when 'B' then -t.pay_amount else t.pay_amount end)
                ,pay_rmb1=(CASE t.sell_way
		                     WHEN 'C' THEN 0 when 'B' then -t.pay_amount else t.pay_amount end) * t.coin_rate 
                ,branch_name = (SELECT branch_name FROM  dbo.t_bd_branch_info WHERE branch_no = t.branch_no) 
                ,oper_name= isnull((SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id = t.oper_id) ,'缺省收银员')
                ,sale_name= isnull((SELECT sale_name FROM  dbo.t_rm_saleman WHERE sale_id = t.sale_man) ,'缺省营业员')
                ,pay_way_name = (select pay_name from dbo.t_bd_payment_info  WHERE pay_flag IN ('0') AND pay_way = t.pay_way ), * FROM (
                SELECT 
                sheet_amount = (
                CASE WHEN memo <> '外送零钱' THEN 
	                (CASE WHEN sell_way IN ('B','D') THEN -1  WHEN sell_way IN ('C') THEN 0 ELSE 1 END) *
	                (CASE WHEN pay_way = 'CHG' THEN null ELSE sale_amount END )
                ELSE 0
                END) ,*
                FROM ( 
                SELECT DISTINCT t_rm_payflow.flow_id,t_rm_payflow.flow_no, t_rm_payflow.flowno_rand,t_rm_payflow.sale_amount,t_rm_payflow.branch_no, 
                t_rm_payflow.pay_way,t_rm_payflow.sell_way,t_rm_payflow.card_no,t_rm_payflow.vip_no,t_rm_payflow.coin_no,
                t_rm_payflow.coin_rate,t_rm_payflow.pay_amount,t_rm_payflow.pay_amount * t_rm_payflow.coin_rate pay_rmb ,t_rm_payflow.oper_date,t_rm_payflow.oper_id,t_rm_payflow.counter_no, 
                counter_name = (select counter_name FROM t_rm_counter WHERE counter_id = t_rm_payflow.counter_no),t_rm_payflow.sale_man,t_rm_payflow.memo ,t_rm_payflow.voucher_no, 
                (case when t_rm_payflow.uptime is not null then '断网' Else '联网' end)as posid, t_rm_payflow.uptime, 
                (select top 1 isnull(scs_flag,'0') from t_rm_posflow where branch_no = t_rm_saleflow.branch_no and flow_no = t_rm_saleflow.flow_no) scs_flag, 
                (case t_rm_saleflow.voucher_no when 'wxa' then '扫码购' else '' end) data_sources 
                FROM t_rm_saleflow WITH(NOLOCK)
                LEFT JOIN t_rm_payflow WITH(NOLOCK)  ON ( t_rm_saleflow.flow_no = t_rm_payflow.flow_no ) and ( t_rm_payflow.branch_no = t_rm_saleflow.branch_no ) and ( t_rm_saleflow.flow_id=1 )
                LEFT JOIN t_bd_item_info WITH(NOLOCK) ON ( t_rm_saleflow.item_no = t_bd_item_info.item_no )
                WHERE  ( t_rm_payflow.pay_way not in ('LEV','SHC') ) 
                AND t_rm_saleflow.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate) ");
            // data_from must be present, because the dictionary indexer throws
            // KeyNotFoundException for a missing key. 'D' keeps only rows with a non-null uptime,
            // the ones the posid column gives its first label, and 'L' keeps those without. Any
            // other value adds no condition.
            if (conditions["data_from"].ToObject<string>() == "D")
            {
                cmdText.Append(@"AND t_rm_payflow.uptime IS NOT NULL ");
            }

            if (conditions["data_from"].ToObject<string>() == "L")
            {
                cmdText.Append(@"AND t_rm_payflow.uptime IS  NULL ");
            }

            // The optional filters below are each skipped when the key is missing, holds an empty
            // string or holds a JSON null.
            var oper_id = conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(oper_id))
            {
                cmdText.Append(@"AND t_rm_saleflow.oper_id LIKE @oper_id ");
                // Appending '%' makes every such filter a prefix match, so 'A1' matches 'A1' and
                // 'A10'; Size 20 is the declared varchar length.
                parameters.Add(new FakeMsSqlParameter("@oper_id", oper_id + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var counter_no = conditions.ContainsKey("counter_no") ? conditions["counter_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(counter_no))
            {
                cmdText.Append(@"AND t_rm_saleflow.counter_no LIKE @counter_no ");
                parameters.Add(new FakeMsSqlParameter("@counter_no", counter_no + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var sale_man = conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(sale_man))
            {
                cmdText.Append(@"AND t_rm_saleflow.sale_man LIKE @sale_man ");
                parameters.Add(new FakeMsSqlParameter("@sale_man", sale_man + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var main_supcust = conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(main_supcust))
            {
                cmdText.Append(@"AND t_bd_item_info.main_supcust LIKE @main_supcust ");
                parameters.Add(new FakeMsSqlParameter("@main_supcust", main_supcust + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var item_brand = conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(item_brand))
            {
                cmdText.Append(@"AND t_bd_item_info.item_brand LIKE @item_brand ");
                parameters.Add(new FakeMsSqlParameter("@item_brand", item_brand + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var posid = conditions.ContainsKey("posid") ? conditions["posid"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(posid))
            {
                // Compares only the first four characters of flow_no, so posid '0102' matches a
                // flow_no such as '0102000123'.
                cmdText.Append(@"AND LEFT(t_rm_saleflow.flow_no, 4) LIKE @posid ");
                parameters.Add(new FakeMsSqlParameter("@posid", posid + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var card_no = conditions.ContainsKey("card_no") ? conditions["card_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(card_no))
            {
                cmdText.Append(@"AND card_no LIKE @card_no ");
                parameters.Add(new FakeMsSqlParameter("@card_no", card_no + "%") { SqlDbType = SqlDbType.VarChar, Size = 32 });
            }

            var sell_way = conditions.ContainsKey("sell_way") ? conditions["sell_way"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(sell_way))
            {
                cmdText.Append(@"AND t_rm_payflow.sell_way LIKE @sell_way ");
                parameters.Add(new FakeMsSqlParameter("@sell_way", sell_way + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var vip_no = conditions.ContainsKey("vip_no") ? conditions["vip_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(vip_no))
            {
                cmdText.Append(@"AND vip_no LIKE @vip_no ");
                parameters.Add(new FakeMsSqlParameter("@vip_no", vip_no + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var flow_no = conditions.ContainsKey("flow_no") ? conditions["flow_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(flow_no))
            {
                cmdText.Append(@"AND t_rm_saleflow.flow_no LIKE @flow_no ");
                parameters.Add(new FakeMsSqlParameter("@flow_no", flow_no + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            var flowno_rand = conditions.ContainsKey("flowno_rand") ? conditions["flowno_rand"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(flowno_rand))
            {
                cmdText.Append(@"AND ISNULL(t_rm_saleflow.flowno_rand, '')  LIKE @flowno_rand ");
                parameters.Add(new FakeMsSqlParameter("@flowno_rand", flowno_rand + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }
            var branch_no = conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(branch_no))
            {
                // A comma switches from a prefix match to exact membership. '01,02' binds
                // @branch_no0='01' and @branch_no1='02' and appends AND t_rm_saleflow.branch_no in
                // (@branch_no0,@branch_no1,'').
                var branchs = branch_no.Split(',');
                if (branchs.Length > 1)
                {
                    var str = "";
                    var index = 0;
                    foreach (var branch in branchs)
                    {
                        str += string.Format("@branch_no{0},", index);
                        // Parts are bound as split, without trimming, so a space after a comma
                        // stays in the value.
                        parameters.Add(new FakeMsSqlParameter("@branch_no" + index, branch) { SqlDbType = SqlDbType.VarChar });
                        index++;
                    }
                    // The '' closes the list after the comma the loop leaves behind its last
                    // placeholder.
                    str += "''";
                    cmdText.Append(string.Format(@"AND t_rm_saleflow.branch_no in ({0})", str));
                }
                else
                {
                    // A single code, with no comma, stays a prefix match like the other filters.
                    cmdText.Append(@"AND t_rm_saleflow.branch_no LIKE @branch_no ");
                    parameters.Add(new FakeMsSqlParameter("@branch_no", branch_no + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
                }
            }

            var pay_way = conditions.ContainsKey("pay_way") ? conditions["pay_way"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(pay_way))
            {
                cmdText.Append(@"AND t_rm_payflow.pay_way LIKE @pay_way ");
                parameters.Add(new FakeMsSqlParameter("@pay_way", pay_way + "%") { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }

            // Closes the derived tables tt and t. Every filter must be appended before this
            // because all of them belong to the innermost WHERE.
            cmdText.Append(@" ) tt ) t");

            // Both keys are required; with only one, the open range below is used. Values are
            // bound as the tokens' text and converted by convert(datetime, ...) in the SQL, so
            // they must be in a form the server can read.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToString())
                {
                    Size = 20,
                    SqlDbType = SqlDbType.VarChar
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToString())
                {
                    Size = 20,
                    SqlDbType = SqlDbType.VarChar
                });
            }
            else
            {
                // No range given: the datetime bounds, as text that convert(datetime, ...) reads
                // under any language setting, leave the range open.
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00")
                {
                    Size = 20,
                    SqlDbType = SqlDbType.VarChar
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59")
                {
                    Size = 20,
                    SqlDbType = SqlDbType.VarChar
                });
            }

            return cmdText.ToString();
        }


        /// <summary>
        /// Returns a totals select list over det, not a full query. sheet_amount is summed over one
        /// row per flow_no, the one with the lowest flow_id, so a sale paid through two payment
        /// rows counts once: rows 1 and 2 at 50 add 50, not 100. The pay totals sum every row, and
        /// ISNULL turns an empty result into 0.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter text is placed after AND inside the row-numbering subquery, so the
                // deduplicated sheet total covers the same subset; a blank or whitespace filter
                // adds nothing.
                filter = conditions["filter"].ToObject<string>();
            }
            return string.Format(@" ISNULL((select sum(sheet_amount) from (
				select ROW_NUMBER() OVER(partition BY flow_no order by flow_id ) as rn,sheet_amount from det where 1 = 1 {0}  ) table1 where rn  = 1 ),0) sheet_amount ,ISNULL(SUM(pay_amount1),0) pay_amount1 ,ISNULL(SUM(pay_rmb1),0) pay_rmb1", string.IsNullOrWhiteSpace(filter) ? "" : string.Format("AND {0}", filter));
        }

        /// <summary>
        /// Default ordering is by branch, then flow number.
        /// </summary>
        protected override string DefaultSortField
        {
            get
            {
				return "branch_no,flow_no ";
            }
        }
    }
}
