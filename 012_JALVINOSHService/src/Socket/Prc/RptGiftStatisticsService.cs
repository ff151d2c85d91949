/*
 * Builds the gift-voucher payment report query. It selects pay-flow rows whose pay_way is 'SHP'
 * inside a date range and a branch-number prefix. Each row is labelled as a sale or a return and
 * given a quantity of 1 or -1. GetSqlString fills the parameter list first, then puts an optional
 * store-permission clause into the {0} slot of the template. BuildInParameters turns that clause's
 * comma list into one parameter per value.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Prc;
using EVMETOR.SH.Trans.Contracts.Socket.Prc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
namespace JALVINO.SH.Service.Socket.Prc
{
    [SockService]
    public class RptGiftStatisticsService : BaseRequestService<RptGiftUseStatisticsDTO>, IRptGiftStatisticsService
    {
        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        /// <summary>
        /// The template is passed through string.Format, so any literal brace added to the SQL must
        /// be doubled. Only sell_way 'A' gets the sale label and every other code gets the return
        /// label, while lq_qty is -1 only for 'B'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            StringBuilder sb = new StringBuilder(@"SELECT branch_no, branch_name=(select branch_name from t_bd_branch_info where branch_no=t_rm_payflow.branch_no),
                                          sell_way=( case when sell_way='A' then '销售' else '退货' end) ,pay_way,pay_amount,oper_date, card_no ,
                                    lq_qty=(case when sell_way='B' then -1 else 1 end)
									FROM t_rm_payflow where (branch_no like @branch_no  {0})
									and (oper_date between @beginDate and @endDate)
									and pay_way='SHP'");

            // Without both keys the date range is left open. BETWEEN includes both ends of the
            // range.
            if (conditions.ContainsKey("beginDate")
                && conditions.ContainsKey("endDate"))
            {

                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>())
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>())
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value)
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value)
                {
                    SqlDbType = System.Data.SqlDbType.DateTime
                });
            }



            // A missing branch_no becomes '%', which matches every branch; '01' becomes '01%', a
            // prefix match.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%")
            {
                SqlDbType = System.Data.SqlDbType.VarChar
            });


            string grant_branch_no = string.Empty;
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                // Compares the first four characters of branch_no with each permitted value.
                grant_branch_no = string.Format(" AND SUBSTRING(branch_no,1,4) in  ({0}) ", BuildInParameters(conditions["grant_branch_no"].ToObject<string>(), "grant_branch_no", parameters));
            }

            return string.Format(
                sb.ToString(), 
                grant_branch_no
                );
        }

        private static string BuildInParameters(string list, string prefix, List<FakeParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string part in list.Split(','))
            {
                string value = part.Trim();
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                string name = "@" + prefix + names.Count;
                parameters.Add(new FakeMsSqlParameter(name, value)
                {
                    SqlDbType = System.Data.SqlDbType.VarChar
                });
                names.Add(name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Always yields the empty string, so this report gives no totals expression.
        /// </summary>
        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return string.Format("");
        }
    }
}
