/*
 * Builds the per-shift payment report. For each branch, day, cashier, shift and payment method, it
 * totals amounts from t_rm_shift_daysum converted by the payment rate, then attaches that shift's
 * CHG and SHC totals as separate columns. GetSqlString binds the prefix filters and the optional
 * granted-branch list. The granted-branch clause is inserted into all three inner queries so they
 * stay restricted alike. GetSumSqlString supplies totals over the outer result, and
 * DefaultSortField gives a multi-column default order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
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
    public class RptCDKDailyShiftService : BaseRequestService<RptCDKDailyShiftDTO>, IRptCDKDailyShiftService
    {
    
        protected override string GetSqlString( Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();

            // t1 holds every payment method except CHG and SHC and leaves out GIF rows whose
            // other1 is 2; t3 totals CHG and t5 totals SHC. The left joins match on branch, day,
            // cashier and shift but not on payment method, so a shift's CHG total appears on each
            // of its payment rows, or 0 when there is none. Shift codes 1 to 4 become text labels,
            // and a suffix is added to pay_name when rate is not 1. payin_amount keeps sale_amount
            // only when the second character of other_flag is 0, and a NULL flag is read as 01.
            var sqlStr = new StringBuilder(@"SELECT branch_no , 
branch_name = (SELECT branch_name FROM dbo.t_bd_branch_info WHERE branch_no = cdkTemp.branch_no) ,casher_no as cashier_id ,
cashier_name = (SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id = cdkTemp.casher_no ) , 
oper_date , shift_no ,pay_name ,pay_way, sale_amount ,sale_amount_o,sale_amount_c,payin_amount, --cdk_amt = payin_amount - sale_amount ,
sale_amount_y = sale_amount + sale_amount_o ,
sale_amount_no = sale_amount   
 FROM (
SELECT t1.branch_no,
       t1.branch_name,
       t1.oper_date,
       t1.casher_no,
       t1.sale_amount,
       t1.pay_name,
	   t1.pay_way,
       Isnull(t3.sale_amount_o, 0) sale_amount_o,
	   Isnull(t5.sale_amount_c, 0) sale_amount_c,
       shift_no = (CASE t1.shift_no WHEN '1' THEN '早班' WHEN '2' THEN '中班' WHEN '3' THEN '晚班' WHEN '4' THEN '预留班' END )  ,
	   CASE WHEN t1.other_flag = '0' THEN Isnull(t1.sale_amount, 0) ELSE 0 END AS payin_amount
FROM   (SELECT t_rm_shift_daysum.shift_no                       AS shift_no,
               t_rm_shift_daysum.branch_no                      AS branch_no,
               t_rm_shift_daysum.branch_no                      AS branch_name,
               CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) AS oper_date,
               t_rm_shift_daysum.casher_no                      AS casher_no,
               Sum(CASE t_rm_shift_daysum.sale_way
                     WHEN 'A' THEN t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                     WHEN 'D' THEN -t_bd_payment_info.rate * t_rm_shift_daysum.real_amt
                     WHEN 'B' THEN -t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                     ELSE 0
                   END)                                         AS sale_amount,
               t_rm_shift_daysum.pay_way                        AS pay_way,
               pay_name + ( CASE
                              WHEN rate <> 1 THEN '（折合人民币）'
                              ELSE ''
                            END )                               pay_name,
               RIGHT(LEFT(Isnull(other_flag, '01'), 2), 1)      other_flag
        FROM   t_rm_shift_daysum,
               t_bd_payment_info
        WHERE  ( t_rm_shift_daysum.pay_way = t_bd_payment_info.pay_way )
               AND ( t_bd_payment_info.pay_flag IN ( '0', '1' ) )
               AND ( t_rm_shift_daysum.pay_way <> 'CHG' )
			   AND ( t_rm_shift_daysum.pay_way <> 'SHC' )
               AND ( CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) BETWEEN @beginDate AND @endDate )
               AND ( t_rm_shift_daysum.casher_no LIKE @casher_no )
               AND ( t_rm_shift_daysum.branch_no LIKE @branch_no ) {0}
               AND ( t_rm_shift_daysum.pay_way LIKE @pay_way )
               AND NOT ( t_rm_shift_daysum.pay_way = 'GIF'
                         AND t_rm_shift_daysum.other1 = '2' ) /*不统计买满直减的金额*/
        /*and  (t_rm_shift_daysum.pay_way <>'GIF')*/
        GROUP  BY t_rm_shift_daysum.branch_no,
                  CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121),
                  t_rm_shift_daysum.casher_no,
                  t_rm_shift_daysum.pay_way,
                  t_rm_shift_daysum.shift_no,
                  pay_name + ( CASE
                                 WHEN rate <> 1 THEN '（折合人民币）'
                                 ELSE ''
                               END ),
                  RIGHT(LEFT(Isnull(other_flag, '01'), 2), 1)) AS t1
       LEFT JOIN (SELECT t_rm_shift_daysum.shift_no                       AS shift_no,
                         t_rm_shift_daysum.branch_no                      AS branch_no,
                         t_rm_shift_daysum.branch_no                      AS branch_name,
                         CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) AS oper_date,
                         t_rm_shift_daysum.casher_no                      AS casher_no,
                         Sum(CASE t_rm_shift_daysum.sale_way
                               WHEN 'A' THEN t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                               WHEN 'D' THEN -t_bd_payment_info.rate * t_rm_shift_daysum.real_amt
                               WHEN 'B' THEN -t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                               ELSE 0
                             END)                                         AS sale_amount_o,
                         t_rm_shift_daysum.pay_way                        AS pay_way
                  FROM   t_rm_shift_daysum,
                         t_bd_payment_info
                  WHERE  ( t_rm_shift_daysum.pay_way = t_bd_payment_info.pay_way )
                         AND ( t_bd_payment_info.pay_flag IN ( '0', '1' ) )
                         AND ( t_rm_shift_daysum.pay_way = 'CHG' )
                         AND ( CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) BETWEEN @beginDate AND @endDate )
                         AND ( t_rm_shift_daysum.casher_no LIKE @casher_no )
                         AND ( t_rm_shift_daysum.branch_no LIKE @branch_no ) {0}
                         AND ( t_rm_shift_daysum.pay_way LIKE @pay_way )
                         AND ( t_rm_shift_daysum.pay_way <> 'GIF' )
                  GROUP  BY t_rm_shift_daysum.branch_no,
                            CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121),
                            t_rm_shift_daysum.casher_no,
                            t_rm_shift_daysum.pay_way,
                            t_rm_shift_daysum.shift_no) AS t3
              ON ( ( t1.branch_no = t3.branch_no )
                   AND ( t1.oper_date = t3.oper_date )
                   AND ( t1.casher_no = t3.casher_no )
                   AND ( t1.shift_no = t3.shift_no ) )
		LEFT JOIN (SELECT t_rm_shift_daysum.shift_no                       AS shift_no,
                         t_rm_shift_daysum.branch_no                      AS branch_no,
                         t_rm_shift_daysum.branch_no                      AS branch_name,
                         CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) AS oper_date,
                         t_rm_shift_daysum.casher_no                      AS casher_no,
                         Sum(CASE t_rm_shift_daysum.sale_way
                               WHEN 'A' THEN t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                               WHEN 'D' THEN -t_bd_payment_info.rate * t_rm_shift_daysum.real_amt
                               WHEN 'B' THEN -t_rm_shift_daysum.real_amt * t_bd_payment_info.rate
                               ELSE 0
                             END)                                         AS sale_amount_c,
                         t_rm_shift_daysum.pay_way                        AS pay_way
                  FROM   t_rm_shift_daysum,
                         t_bd_payment_info
                  WHERE  ( t_rm_shift_daysum.pay_way = t_bd_payment_info.pay_way )
                         AND ( t_bd_payment_info.pay_flag IN ( '0', '1' ) )
                         AND ( t_rm_shift_daysum.pay_way = 'SHC' )
                         AND ( CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121) BETWEEN @beginDate AND @endDate )
                         AND ( t_rm_shift_daysum.casher_no LIKE @casher_no )
                         AND ( t_rm_shift_daysum.branch_no LIKE @branch_no ) {0}
                         AND ( t_rm_shift_daysum.pay_way LIKE @pay_way )
                         AND ( t_rm_shift_daysum.pay_way <> 'GIF' )
                  GROUP  BY t_rm_shift_daysum.branch_no,
                            CONVERT(CHAR(10), t_rm_shift_daysum.other2, 121),
                            t_rm_shift_daysum.casher_no,
                            t_rm_shift_daysum.pay_way,
                            t_rm_shift_daysum.shift_no) AS t5
              ON ( ( t1.branch_no = t5.branch_no )
                   AND ( t1.oper_date = t5.oper_date )
                   AND ( t1.casher_no = t5.casher_no )
                   AND ( t1.shift_no = t5.shift_no ) ) 
 ) cdkTemp ");
            // Each row's day string from other2 is compared against DateTime parameters, so the
            // string is converted to midnight of that day. An endDate at midnight therefore still
            // includes its whole day, while a time of day on beginDate excludes the start day.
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
            // All three filters are prefix matches, and @pay_way also applies to the CHG and SHC
            // queries. Filtering on a code other than CHG or SHC leaves t3 and t5 empty, so
            // sale_amount_o and sale_amount_c show 0. Filtering on CHG itself returns no rows,
            // because t1 excludes CHG.
            parameters.Add(new FakeMsSqlParameter("@casher_no", conditions.ContainsKey("casher_no") ? conditions["casher_no"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@pay_way", conditions.ContainsKey("pay_way") ? conditions["pay_way"].ToObject<string>() + "%" : "%") { SqlDbType = SqlDbType.VarChar });
            parameters.Add(new FakeMsSqlParameter("@branch_no", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>()+"%" : "%") { SqlDbType = SqlDbType.VarChar });

            // Stays empty unless a non-empty grant string arrives.
            string tableCondition = string.Empty;

            // A grant given as an empty string adds no clause, so no branch restriction applies.
            if (conditions.ContainsKey("grant_branch_no")
                && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // The grant is one comma-separated string. Each entry is trimmed of spaces and
                // single quotes and bound as its own parameter, so "'0101', '0102'" yields
                // @grant_branch_no0 = 0101 and @grant_branch_no1 = 0102.
                string[] grantBranches = conditions["grant_branch_no"].ToObject<string>().Split(',');
                List<string> grantNames = new List<string>();
                for (int i = 0; i < grantBranches.Length; i++)
                {
                    grantNames.Add("@grant_branch_no" + i);
                    parameters.Add(new FakeMsSqlParameter("@grant_branch_no" + i, grantBranches[i].Trim().Trim('\'')) { SqlDbType = SqlDbType.VarChar });
                }
                // Grants compare the first four characters of branch_no, so granting 0101 admits
                // 010101 and 010102. Every inner query names t_rm_shift_daysum, so one clause and
                // one parameter set serve all three.
                tableCondition = string.Format(" AND SUBSTRING(t_rm_shift_daysum.branch_no,1,4) in  ({0}) ", string.Join(",", grantNames));
            }

            // All three {0} slots get the same clause. Because string.Format is used, literal
            // braces in the SQL would need doubling.
            return string.Format(sqlStr.ToString(), tableCondition);
        }
        /// <summary>
        /// Totals cover the money columns of the outer select, with ISNULL giving 0 when no rows
        /// match. A shift's CHG and SHC totals stand on each of its payment rows, so they, and the
        /// CHG part of sale_amount_y, are summed once per shift.
        /// </summary>
        protected override string GetSumSqlString( Dictionary<string, JToken> conditions)
        {
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }
            filter = string.IsNullOrWhiteSpace(filter) ? "" : string.Format("AND {0}", filter);
            var oncePerShift = "ISNULL((SELECT SUM({0}) FROM (SELECT DISTINCT branch_no, oper_date, cashier_id, shift_no, {0} FROM det WHERE 1 = 1 {1}) shifts),0)";
            return string.Format("{0} sale_amount_o ,{1} sale_amount_c ,ISNULL(SUM(sale_amount_no),0) + {0} sale_amount_y ,ISNULL(SUM(sale_amount_no),0) sale_amount_no,ISNULL(SUM(payin_amount),0) payin_amount", string.Format(oncePerShift, "sale_amount_o", filter), string.Format(oncePerShift, "sale_amount_c", filter));
        }
        /// <summary>
        /// Returns a comma-separated list of outer-select columns as one string rather than a
        /// single field.
        /// </summary>
        protected override string DefaultSortField
        {
            get
            {
                return " branch_no , branch_name , cashier_id ,oper_date ";
            }
        }
      

    }
}
