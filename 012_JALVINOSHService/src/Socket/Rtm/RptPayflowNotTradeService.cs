/*
 * Builds the report of non-sale cash movements from t_rm_payflow. A row is kept when its pay_way
 * is flagged '1' in t_bd_payment_info or is one of MOY, LEV or SHC, and when it falls within the
 * date range and branch prefix. An optional granted-branch list fills the {0} slot. The report
 * totals pay_amount and sorts by sell_way and then oper_date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

using CSock.Dependency;

using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System.Data;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptPayFlowNotTradeService : BaseRequestService<RptPayFlowNotTradeDTO>, IRptPayFlowNotTradeService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Any sell_way other than 'A' or 'B' shows as NULL. oper_name falls back to the raw
            // oper_id when no cashier matches. sale_type gives fixed labels for the three listed
            // codes and takes pay_name from t_bd_payment_info for the rest. WITH(NOLOCK) reads
            // without taking shared locks.
            var sb = new StringBuilder(@"  SELECT t_rm_payflow.flow_no,
			    t_rm_payflow.flowno_rand,   
                 t_rm_payflow.sale_amount,   
                 t_rm_payflow.branch_no,  branch_name = (SELECT branch_name FROM  dbo.t_bd_branch_info WHERE branch_no = t_rm_payflow.branch_no) ,
                 t_rm_payflow.pay_way,   
                  sell_way = CASE t_rm_payflow.sell_way WHEN 'A' THEN '销售' WHEN 'B' THEN '退货' END , 
                 t_rm_payflow.pay_amount,   
                 t_rm_payflow.oper_date,   
                 t_rm_payflow.oper_id,oper_name=  isnull((SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id = t_rm_payflow.oper_id) ,t_rm_payflow.oper_id) ,
		        sale_type = (case  pay_way when 'MOY' then '现金收支' when 'LEV' then '零钱包存款' when 'SHC' then '不找零' else (select pay_name from t_bd_payment_info where pay_flag = '1' and pay_way = t_rm_payflow.pay_way ) end ),
                 t_rm_payflow.memo
               FROM t_rm_payflow WITH(NOLOCK)  
               WHERE (( t_rm_payflow.pay_way in ( select pay_way from t_bd_payment_info where pay_flag = '1' )) OR  
             ( t_rm_payflow.pay_way in ('MOY','LEV','SHC') )) and
			( t_rm_payflow.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate) )   and 
			t_rm_payflow.branch_no like @branch_no {0} ");
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                // The dates are passed as text of up to 20 characters and converted explicitly by
                // convert(datetime, ...) in the query. BETWEEN makes both ends inclusive.
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"] + "") { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"] + "") { Size = 20, SqlDbType = SqlDbType.VarChar });
            }
            else
            {
                // No range given: the datetime bounds, as text that convert(datetime, ...) reads
                // under any language setting, leave the range open.
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { Size = 20, SqlDbType = SqlDbType.VarChar });
                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") { Size = 20, SqlDbType = SqlDbType.VarChar });
            }
            // A missing branch_no gives "%" and matches all branches.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });

            string grant_branch_no = string.Empty;
            // Each granted entry is trimmed of spaces and quotes and bound to its own numbered
            // parameter. It is then compared against the first four characters of branch_no, so a
            // grant for 0001 covers every branch starting with 0001.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                var grantBranches = conditions["grant_branch_no"].ToObject<string>().Split(',');
                var grantNames = new List<string>();
                for (var i = 0; i < grantBranches.Length; i++)
                {
                    grantNames.Add("@grant_branch_no_" + i);
                    parameters.Add(new FakeMsSqlParameter("@grant_branch_no_" + i, grantBranches[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                }
                grant_branch_no = string.Format(" AND SUBSTRING(t_rm_payflow.branch_no,1,4) in  ({0}) ", string.Join(",", grantNames));
            }
            return string.Format(sb.ToString(), grant_branch_no);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ISNULL returns 0 instead of NULL when no movement matches.
            return string.Format("ISNULL(SUM(pay_amount),0) pay_amount");
        }

        protected override string DefaultSortField
        {
            get { return "sell_way , oper_date "; }
        }
    }
}
