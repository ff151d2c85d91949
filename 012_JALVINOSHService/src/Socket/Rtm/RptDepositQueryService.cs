/*
 * Builds the deposit-order report query and its parameters, the totals expression over order_amt
 * and the default sort on flow_no and oper_date. Order sale flow rows are joined to POS flow rows
 * on pos_no, then filtered by branch prefix, operator prefix, date range and an optional list of
 * granted branches. GetSqlString puts the granted-branch clause into the single {0} slot of the
 * query text, and it adds one parameter for each name that clause uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CSock.Dependency;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;


namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptDepositQueryService : BaseRequestService<RptDepositQueryDTO>, IRptDepositQueryService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions ,out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // The query is passed through string.Format at the end, so the text must hold no
            // braces other than {0}. DISTINCT drops the duplicate rows that the pos_no join can
            // produce. Branch and operator names come from correlated subqueries, and style 121
            // cuts the dates to yyyy-mm-dd text.
            var sb = new System.Text.StringBuilder(@"  SELECT distinct  t_rm_order_saleflow.flow_no,
			    t_rm_posflow.flowno_rand,
                 t_rm_order_saleflow.branch_no, 
                branch_name = (SELECT branch_name FROM  dbo.t_bd_branch_info WHERE branch_no = t_rm_order_saleflow.branch_no) , 
                 t_rm_order_saleflow.oper_id,   
                oper_name= (SELECT top 1 cashier_name FROM t_rm_cashier where cashier_id=t_rm_order_saleflow.oper_id) ,
                 convert(char(10), t_rm_order_saleflow.oper_date,121) as oper_date, 
                 t_rm_order_saleflow.cust_no,   
                 t_rm_order_saleflow.cust_name,   
                 t_rm_order_saleflow.cust_addr,   
                 t_rm_order_saleflow.cust_tel,   
                 t_rm_order_saleflow.order_amt,   
                 convert(char(10), t_rm_order_saleflow.out_date,121) as out_date,    
                 t_rm_order_saleflow.memo,   
                 other1 = CASE t_rm_order_saleflow.other1 WHEN '1' THEN '已结' WHEN '0' THEN '未结' ELSE '未结'  END,  
                 t_rm_order_saleflow.other2  
                FROM t_rm_order_saleflow, t_rm_posflow  
              where  t_rm_posflow.pos_no =t_rm_order_saleflow.pos_no and  t_rm_order_saleflow.branch_no like @branch_no {0} and
             (t_rm_order_saleflow.oper_date BETWEEN  @beginDate AND  @endDate ) and
              t_rm_order_saleflow.oper_id like @oper_id ");
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                // The dates are sent as the token's string form, at most 20 characters. SQL Server
                // converts them to datetime when it compares them with oper_date.
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"]+"") { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"]+"") { Size = 20,SqlDbType = SqlDbType.VarChar});
            }
            else
            {
                // Without both keys the range is left open, with the datetime bounds as text that converts under any language setting.
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") { Size = 20, SqlDbType = SqlDbType.VarChar });
            }
            // A missing branch_no becomes the empty string, so the pattern is "%" and every branch
            // matches.
            var branch_no = conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "";
            // Only four characters are kept. For example, "00010203" becomes "0001" and the
            // pattern "0001%", so a sub-branch code matches its whole four-character group.
            if (branch_no.Length > 4)
            {
                branch_no = branch_no.Substring(0, 4);
            }
            parameters.Add(new FakeMsSqlParameter("@branch_no", branch_no + "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@oper_id", (conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });

            string grant_branch_no = string.Empty;
            // A grant list that is present but empty adds no clause, and {0} stays empty.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Each entry is trimmed of spaces and then of single quotes. For example, "'0001',
                // '0002'" binds 0001 and 0002 to @grant_branch_no_0 and @grant_branch_no_1, and
                // these are compared against SUBSTRING(branch_no,1,4).
                var grantBranches = conditions["grant_branch_no"].ToObject<string>().Split(',');
                var grantNames = new List<string>();
                for (var i = 0; i < grantBranches.Length; i++)
                {
                    grantNames.Add("@grant_branch_no_" + i);
                    parameters.Add(new FakeMsSqlParameter("@grant_branch_no_" + i, grantBranches[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                }
                grant_branch_no = string.Format(" AND SUBSTRING(t_rm_order_saleflow.branch_no,1,4) in  ({0}) ", string.Join(",", grantNames));
            }
            return string.Format(sb.ToString(), grant_branch_no);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ISNULL gives 0 instead of NULL when no row matches.
            return string.Format("ISNULL(SUM(order_amt),0) order_amt ");
        }

        protected override string DefaultSortField
        {
            get { return "flow_no, oper_date"; }
        }
    }
}
