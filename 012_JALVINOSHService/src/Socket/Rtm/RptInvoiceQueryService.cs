/*
 * Builds the issued-invoice report query over t_rm_invoice_flow, with cashier and branch names
 * taken from correlated subqueries, and sums invoice_amt for the totals. Rows are filtered by
 * invoice day, branch prefix and a substring of the sale flow number. The {0} slot is always
 * filled with an empty string, so the query keeps only these fixed filters.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptInvoiceQueryService : BaseRequestService<RptInvoiceQueryDTO>, IRptInvoiceQueryService
    {
        protected override string DefaultSortField
        {
            get { return "kpflow_no"; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Style 120 cuts invoice_date to its yyyy-mm-dd day before the comparison. When
            // endDate is midnight of a day, invoices from anywhere in that day are still kept.
            var sb = new StringBuilder(@" select   t_rm_invoice_flow.kpflow_no,
                                            t_rm_invoice_flow.flow_no,
                                            t_rm_invoice_flow.invoice_date,
                                            t_rm_invoice_flow.oper_no,
                                            (select cashier_name from t_rm_cashier where t_rm_cashier.cashier_id = t_rm_invoice_flow.oper_no) as oper_name,
                                            t_rm_invoice_flow.qrcode_url,
                                            t_rm_invoice_flow.invoice_amt,
                                            t_rm_invoice_flow.branch_no,
                                            (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_rm_invoice_flow.branch_no) as branch_name
                                   from t_rm_invoice_flow 
                                   where  ( CONVERT(varchar(10),t_rm_invoice_flow.invoice_date,120) between @beginDate and @endDate ) 
                                     and (t_rm_invoice_flow.branch_no like @branch_no)
                                     and  t_rm_invoice_flow.flow_no like @flow_no {0}");
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                // Both dates are parsed from the tokens as DateTime values rather than passed as
                // text.
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
            }
            else
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { SqlDbType = SqlDbType.DateTime });
            }
            // A missing branch_no gives the pattern "%", which matches all branches; a given value
            // is matched as a prefix.
            parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            // flow_no is a contains match: "123" becomes "%123%". When the key is absent, the
            // pattern is "%" alone and matches everything.
            parameters.Add(new FakeMsSqlParameter("@flow_no", (conditions.ContainsKey("flow_no") ? "%" + conditions["flow_no"].ToObject<string>() : "") + "%") { SqlDbType = SqlDbType.VarChar });
            return string.Format(sb.ToString(), string.Empty);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // ISNULL makes the total 0 rather than NULL when no invoice matches.
            return string.Format("isnull(sum(invoice_amt),0) as invoice_amt");
        }
    }
}
