/*
 * Builds the cashier payment check. Rows from t_rm_casher_daysum are grouped by branch, cashier,
 * sale way, payment method and coin, signed by sale way, and joined to the payment and cashier
 * tables for rate and names. GetSqlString appends optional filters and binds parameters, and
 * GetSumSqlString gives totals of the signed and converted amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using System.Data.SqlTypes;

using CSock.Dependency;
using Newtonsoft.Json;

using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using JALVINO.SH.Service.Socket;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data.Flying;
using Newtonsoft.Json.Linq;


namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptCashierCheckService : BaseRequestService<RptCashierCheckDTO>, IRptCashierCheckService
    {
        protected override string DefaultSortField
        {
	        get 
	        { 
                return "branch_no";
	        }
        }


        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();

            // Inside t1, D and B rows count as negative, and a B row paid with CHG is regrouped
            // under A, so A CHG 5 and B CHG 2 become one A row of 3. Rows with other1 '1' are left
            // out, with a NULL other1 counting as '0'. pay_flag is forced to '1' for MOY, LEV and
            // SHC, and cashier_name falls back to the cashier number. amt_exchange is real_amt
            // times rate with NULLs as 0, so 100 at 6.5 gives 650 and a missing rate gives 0. MOY
            // rows append the payment name of their coin_no.
            string sqlStr = @"SELECT t1.*, branch_name =dbo.fn_get_nameJoinId(t1.branch_no,(SELECT branch_name FROM t_bd_branch_info  WHERE branch_no = t1.branch_no)),
ISNULL(t1.real_amt, 0) * ISNULL(t1.rate, 0) as amt_exchange,
pay_name=( SELECT  pay_name
                        FROM    t_bd_payment_info
                        WHERE   pay_way = t1.pay_way AND pay_flag IN('0','1')
                      )
                      + ( 
                      CASE WHEN t1.pay_way='MOY'  THEN (SELECT  ISNULL(pay_name,'')
                        FROM    t_bd_payment_info
                        WHERE   pay_way = t1.coin_no AND pay_flag IN('0','1'))  ELSE '' end )
FROM (   SELECT a.branch_no,   
         a.casher_no,   
         isnull(c.cashier_name,a.casher_no) as cashier_name,   
		(case when a.sale_way = 'B' and b.pay_way = 'CHG' then 'A' else a.sale_way end) as sale_way, 
         a.pay_way,a.coin_no,
         sum(case a.sale_way
					  when 'D' then (0 - a.real_amt)
                 when 'B' then (0 - a.real_amt)  
					  else a.real_amt 
				end) as real_amt,
         (case when a.pay_way='MOY' then '1' when a.pay_way='LEV' then '1'  when a.pay_way='SHC' then '1' else b.pay_flag end) as pay_flag,
         b.rate , c_100 = '',c_50 = '',c_10 = ''
    FROM t_rm_casher_daysum a left join t_bd_payment_info b on ( a.pay_way = b.pay_way ) and  ( b.pay_flag in ('0','1'))
                              left join t_rm_cashier c  on ( a.casher_no = c.cashier_id)
   WHERE ( a.casher_no LIKE @casher_no ) and 
			( a.branch_no like @branch_no) and
			( a.oper_date BETWEEN @beginDate AND @endDate ) and
			( isnull(a.other1,'0') <> '1' )
{0}
GROUP BY a.branch_no,a.casher_no,c.cashier_name,b.pay_flag,(case when a.sale_way = 'B' and b.pay_way = 'CHG' then 'A' else a.sale_way end),a.pay_way,b.rate,a.coin_no

 ) AS t1  where 1=1 ";

            // Only the exact string "0" drops CHG rows; a missing key or any other value keeps
            // them. The clause is appended after where 1=1, which lets it begin with and.
            if (conditions.ContainsKey("IncludeWipeZero") && string.Equals("0", conditions["IncludeWipeZero"].ToObject<string>()))
            {
                sqlStr += " and t1.pay_way <> 'CHG'";
            }

            // Prefix matches: "01" becomes "01%", and a missing key becomes "%".
            parameters.Add(new FakeMsSqlParameter("@casher_no", conditions.ContainsKey("casher_no") ? conditions["casher_no"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });

            // Compared directly with a.oper_date, including its time. Without both keys the range
            // is left open.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { Size = 8, SqlDbType = SqlDbType.DateTime });
            }

            string tableCondition = string.Empty;

            if (conditions.ContainsKey("grant_branch_no")
                && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // The grant list is comma-separated. Each entry is trimmed of spaces and single
                // quotes and bound separately, so "0101,0102" gives @grant_branch_no0 and
                // @grant_branch_no1.
                string[] grantBranches = conditions["grant_branch_no"].ToObject<string>().Split(',');
                List<string> grantNames = new List<string>();
                for (int i = 0; i < grantBranches.Length; i++)
                {
                    grantNames.Add("@grant_branch_no" + i);
                    parameters.Add(new FakeMsSqlParameter("@grant_branch_no" + i, grantBranches[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                }
                // Compares the first four characters of a.branch_no, so granting 0101 admits
                // 010101.
                tableCondition = string.Format(" AND SUBSTRING(a.branch_no,1,4) in  ({0}) ", string.Join(",", grantNames));
            }


            return string.Format(sqlStr, tableCondition);
        }

        /// <summary>
        /// Totals of real_amt and amt_exchange over the outer result, with ISNULL making an empty
        /// result 0.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format(@"isnull(sum(real_amt),0) as real_amt,isnull(sum(amt_exchange),0) as amt_exchange");
        }

    }
}
