/*
 * Builds the parameterised SQL Server query for a daily settlement report with one row per branch
 * and cashier, and hands it to the base request service through overrides. GetSqlString aggregates
 * t_rm_casher_daysum into a column per payment code. It binds cashier and branch prefixes and a
 * date range. When a list of granted branch prefixes is given, it splices that list into the WHERE
 * clause through BuildGrantBranchParameters, which appends one parameter per entry to the same
 * list. GetSumSqlString supplies the matching totals column list, and DefaultSortField names
 * branch_no as the sort column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.Socket;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.Core.Extensions;

namespace JALVINO.SH.Service.Socket.Rtm
{
	/// <summary>
	/// 收银员日结表方式统计 服务实现
	/// </summary>
	[SockService]
	public class RptCashierDailyReportService : BaseRequestService<RptCashierDailyReportDTO>, IRptCashierDailyReportService
	{
		public RptCashierDailyReportService()
		{
		}

		/// <summary>
		/// 默认排序字段
		/// </summary>
		protected override string DefaultSortField
		{
			get
			{
				// Sort column given to the base request service; it is an output column of the
				// detail query.
				return "branch_no";
			}
		}

		/// <summary>
		/// 组装获取数据的SQL语句
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			// This one list collects every parameter the statement names, including the
			// @grant_branch_no entries appended later by BuildGrantBranchParameters, and goes back
			// to the caller through the out argument.
			parameters = new List<FakeParameter>();
			// sale_way A adds real_amt and B or D subtracts it, except VIP and GIF, which subtract
			// only for B; ret_qty and ret_amt sum unsigned num3 and real_amt of non-CHG B rows, so
			// RMB rows A 100 and B 30 give sale_cash_RMB 70 and ret_amt 30. MOY counts only A
			// rows, split by coin_no. Codes outside the NOT IN list, CHG and LEP included, also
			// feed other_payway. c.rate comes from a left join, so a rate-scaled row without a
			// matching payment-info row gives NULL, which SUM skips.
			string SqlString = @"SELECT a.branch_no, dbo.fn_get_nameJoinId(rtrim(a.branch_no),ISNULL(d.branch_name,'')) as branch_name, a.casher_no,   
                 isnull(b.cashier_name,'') as cashier_name,
			        ret_qty = sum( case
				        when a.sale_way = 'B' and a.pay_way not in ('CHG') then num3 else 0 end ),
			        ret_amt = sum( case
				        when a.sale_way = 'B' and a.pay_way not in ('CHG') then real_amt else 0 end),
                 sale_cash_RMB  = sum(case 
                     when a.pay_way='RMB' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='RMB' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
                 sale_cash_HKD  = sum(case 
                     when a.pay_way='HKD' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='HKD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_cash_USD  = sum(case 
                     when a.pay_way='USD' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='USD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_bill_RMB  = sum(case 
                     when a.pay_way='CHQ' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='CHQ' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_card_BANK  = sum(case 
                     when a.pay_way='CRD' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='CRD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_card_SAV  = sum(case 
                     when a.pay_way='SAV' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SAV' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_card_SHP  = sum(case 
                     when a.pay_way='SHP' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SHP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0 end ),
                 sale_card_VIP  = sum(case 
                     when a.pay_way='VIP' and sale_way='A' then isnull(real_amt,0) 
				         when a.pay_way='VIP' and sale_way='B' then isnull( - real_amt,0) 
                     else 0 end ),
                 give_cash_RMB  = sum(case 
                     when a.pay_way='GIF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='GIF' and sale_way='B' then isnull( - real_amt,0)
                     else 0 end ),
                 trade_cash_RMB  = sum(case 
                     when a.pay_way='MOY' and a.coin_no='RMB' and sale_way='A' then isnull(real_amt,0)
                     else 0 end ),
                 trade_cash_other  = sum(case 
                     when a.pay_way='MOY' and a.coin_no<>'RMB' and sale_way='A' then isnull(real_amt,0)
                     else 0 end ),
			        sale_cash_WXZ  = sum(case 
                     when a.pay_way='WXZ' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='WXZ' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			        sale_cash_WXF  = sum(case 
                     when a.pay_way='WXF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='WXF' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			        sale_cash_ZFB  = sum(case 
                     when a.pay_way='ZFB' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='ZFB' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
                 sale_cash_JFP  = sum(case 
                     when a.pay_way='JFP' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='JFP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			        sale_cash_SWX = sum(case 
                     when a.pay_way='SWX' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SWX' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			        sale_cash_SZF = sum(case 
                     when a.pay_way='SZF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SZF' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
                     sale_cash_SUP = sum(case 
                    when a.pay_way='SUP' and sale_way='A' then isnull(real_amt,0)
                    when a.pay_way='SUP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                    else 0  end ),
                 other_payway  = sum(case 
                     when a.pay_way not in('SUP','SZF','SWX','JFP','ZFB','WXZ','WXF','RMB', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','LEV') and sale_way='A' then ( case when a.pay_way = 'LEV' then 0 else 1 end ) * isnull(real_amt,0) * c.rate
                     when a.pay_way not in('SUP','SZF','SWX','JFP','ZFB','WXZ','WXF','RMB', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','LEV') and (sale_way='B' or sale_way='D') then isnull(-real_amt,0) * c.rate
                     else 0 end )	,
                chg_amt = sum(case 
                     when a.pay_way='CHG' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='CHG' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			    lep_amt = sum(case 
                     when a.pay_way='LEP' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='LEP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ),
			        all_payway = sum((case 
                     when a.pay_way='RMB' and sale_way='A' then isnull(real_amt,0) * c.rate
                     when a.pay_way='RMB' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0) * c.rate
                     else 0  end ) +
	     		        (case 
                     when a.pay_way='HKD' and sale_way='A' then isnull(real_amt,0)* c.rate
                     when a.pay_way='HKD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end   ) +
				        (case 
                     when a.pay_way='USD' and sale_way='A' then isnull(real_amt,0)* c.rate
                     when a.pay_way='USD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end ) +
				        (case 
                     when a.pay_way='CHQ' and sale_way='A' then isnull(real_amt,0)* c.rate
                     when a.pay_way='CHQ' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end ) +
				        (case 
                     when a.pay_way='CRD' and sale_way='A' then isnull(real_amt,0)* c.rate
                     when a.pay_way='CRD' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end ) +
				        (case 
                     when a.pay_way='SAV' and sale_way='A' then isnull(real_amt,0)* c.rate
                     when a.pay_way='SAV' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end ) +
				        (case 
                     when a.pay_way='SHP' and sale_way='A' then isnull(real_amt,0) * c.rate
                     when a.pay_way='SHP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)* c.rate
                     else 0 end ) +
				        (case 
                     when a.pay_way='GIF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='GIF' and sale_way='B' then isnull( - real_amt,0)
                     else 0 end ) + 
				        (case 
                     when a.pay_way='WXZ' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='WXZ' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
				        (case 
                     when a.pay_way='WXF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='WXF' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
				        (case 
                     when a.pay_way='ZFB' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='ZFB' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
                    (case 
                     when a.pay_way='JFP' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='JFP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
				        (case 
                     when a.pay_way='SWX' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SWX' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
                    (case 
                     when a.pay_way='SZF' and sale_way='A' then isnull(real_amt,0)
                     when a.pay_way='SZF' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                     else 0  end ) +
                    (case 
                    when a.pay_way='SUP' and sale_way='A' then isnull(real_amt,0)
                    when a.pay_way='SUP' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0)
                    else 0  end ) +
				        (case 
                     when a.pay_way not in('SUP','SZF','SWX','JFP','ZFB','WXZ','WXF','RMB', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','LEV') and sale_way='A' then ( case when a.pay_way = 'LEV' then 0 else 1 end ) * isnull( real_amt,0) * c.rate 
                     when a.pay_way not in('SUP','SZF','SWX','JFP','ZFB','WXZ','WXF','RMB', 'HKD', 'USD', 'CHQ', 'CRD', 'VIP', 'SAV', 'SHP', 'MOY', 'GIF','LEV') and (sale_way='B' or sale_way='D') then isnull(-real_amt,0) * c.rate
                     else 0 end ) )  ,
	              sale_LEV  = sum(case when a.pay_way='LEV' and sale_way='A' then isnull(real_amt,0) when a.pay_way='LEV' and (sale_way='B' or sale_way='D') then isnull(-real_amt,0) else 0  end )
                FROM t_rm_casher_daysum a left join t_rm_cashier  b on  ( a.casher_no = b.cashier_id )  left join t_bd_payment_info c on ( a.pay_way = c.pay_way )  and ( c.pay_flag in ('0','1') )
                LEFT JOIN t_bd_branch_info d ON d.branch_no = a.branch_no
                WHERE ( a.branch_no like @branch_no)
                and ( a.oper_date BETWEEN @beginDate AND @endDate ) and ( a.casher_no like @casher_no ) {0}
                group by a.branch_no, a.casher_no, isnull(b.cashier_name,''),d.branch_name";
			// A missing casher_no concatenates null with "%", which C# treats as an empty string,
			// so the pattern is "%" and matches every cashier; a value such as 01 becomes 01% and
			// matches by prefix.
			parameters.Add(new FakeMsSqlParameter("@casher_no", (conditions.ContainsKey("casher_no") ? conditions["casher_no"].ToObject<String>() : null) + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
			// Same prefix rule for branch_no: absent means every branch.
			parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<String>() : null) + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
			// Both keys must be present to bind the caller's dates; if either is missing, both
			// bounds fall back together, because the statement always contains the BETWEEN clause
			// and needs values for it.
			if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
			{
				// BETWEEN is inclusive at both ends, so a row whose oper_date equals endDate is
				// counted.
				parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
				parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
			}
			else
			{
				// SqlDateTime limits are used rather than DateTime's, because they are the bounds
				// of the SQL Server datetime type, so the bound values stay inside its range and
				// the fallback spans every storable date.
				parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
				parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
			}
			// Stays empty unless a non-empty grant_branch_no arrives; in that case it becomes an
			// extra AND clause in place of {0}, otherwise {0} is replaced by nothing.
			string grantBranchFilter = String.Empty;
			// A JSON null or an empty string both count as no grant filter.
			if (conditions.ContainsKey("grant_branch_no") && !String.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<String>()))
			{
				// The first four characters of a.branch_no are compared with the parameter names
				// the helper adds, so the entries travel as values and only generated names enter
				// the SQL text.
				grantBranchFilter = String.Format(" AND SUBSTRING(a.branch_no,1,4) in  ({0}) ", BuildGrantBranchParameters(conditions["grant_branch_no"].ToObject<String>(), parameters));
			}
			// The statement contains no other braces, so {0} is the only placeholder String.Format
			// fills.
			return String.Format(SqlString, grantBranchFilter);
		}

		private static string BuildGrantBranchParameters(string grantBranchNo, List<FakeParameter> parameters)
		{
			var names = new List<string>();
			foreach (string part in grantBranchNo.Split(','))
			{
				// Whitespace, then single quotes, then whitespace again are stripped, so quoted
				// and bare entries give the same value; an empty entry, such as one after a
				// trailing comma, still adds a parameter holding an empty string.
				string value = part.Trim().Trim('\'').Trim();
				// Names are numbered by how many have been added in this call, starting at 0, so
				// they are distinct within the statement.
				string name = "@grant_branch_no" + names.Count;
				parameters.Add(new FakeMsSqlParameter(name, value) { SqlDbType = System.Data.SqlDbType.VarChar });
				names.Add(name);
			}
			return String.Join(",", names);
		}

		/// <summary>
		/// 获取合计部分的数据的组装SQL语句
		/// </summary>
		protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
		{
			// Each aggregate is wrapped in isnull because SUM over no rows yields NULL, so an
			// empty result gives totals of 0; the aliases repeat the detail query's column names.
			// The format call has no placeholders and returns the text unchanged.
			return String.Format(@"isnull(sum(ret_qty),0) as ret_qty,isnull(sum(ret_amt),0) as ret_amt,isnull(sum(sale_cash_RMB),0) as sale_cash_RMB
            ,isnull(sum(sale_cash_HKD),0) as sale_cash_HKD,isnull(sum(sale_cash_USD),0) as sale_cash_USD
            ,isnull(sum(sale_bill_RMB),0) as sale_bill_RMB,isnull(sum(sale_card_BANK),0) as sale_card_BANK,isnull(sum(sale_card_SAV),0) as sale_card_SAV,isnull(sum(sale_card_SHP),0) as sale_card_SHP
            ,isnull(sum(sale_card_VIP),0) as sale_card_VIP,isnull(sum(give_cash_RMB),0) as give_cash_RMB,isnull(sum(trade_cash_RMB),0) as trade_cash_RMB,isnull(sum(trade_cash_other),0) as trade_cash_other,isnull(sum(sale_cash_WXZ),0) as sale_cash_WXZ,isnull(sum(sale_cash_WXF),0) as sale_cash_WXF
            ,isnull(sum(sale_cash_ZFB),0) as sale_cash_ZFB,isnull(sum(sale_cash_JFP),0) as sale_cash_JFP,isnull(sum(sale_cash_SWX),0) as sale_cash_SWX,isnull(sum(sale_cash_SZF),0) as sale_cash_SZF,isnull(sum(sale_cash_SUP),0) as sale_cash_SUP
            ,isnull(sum(other_payway),0) as other_payway,isnull(sum(all_payway),0) as all_payway,isnull(sum(sale_LEV),0) as sale_LEV
            ,isnull(sum(lep_amt),0) as lep_amt,isnull(sum(chg_amt),0) as chg_amt", new Object[0]);
		}
	}
}
