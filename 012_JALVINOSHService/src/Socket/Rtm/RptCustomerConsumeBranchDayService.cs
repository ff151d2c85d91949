/*
 * Builds a per-store, per-day receipt report. Receipts are first netted per flow, branch and day.
 * They are then grouped by the four-character store prefix and day, giving receipt count, net
 * amount and average per receipt. GetSumSqlString supplies the totals line, and CustomResponse
 * then uses that totals row to fill each row's share of amount and of receipt count.
 */
using System;
using System.Collections.Generic;
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;

namespace JALVINO.SH.Service.Socket.Rtm
{
	/// <summary>
	/// 门店客流统计--分日
	/// </summary>
	[SockService()]
	public class RptCustomerConsumeBranchDayService : BaseRequestService<RptCustomerConsumeBranchDayDTO> ,IRptCustomerConsumeBranchDayService
	{
		protected override string DefaultSortField
		{
			get { return "oper_date"; }
		}

		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			parameters = new List<FakeParameter>();
			// Style 121 cut to char(10) leaves only the date part, so all receipts of one calendar
			// day fall together. Stores are keyed by left(branch_no,4), so branch codes sharing a
			// prefix roll into one row, named by that prefix. Example: 3 receipts totalling 90
			// give count 3 and avg_amt 30.
			string sqlstring = @"SELECT CAST(COUNT(1) AS DECIMAL(13, 4)) AS count, SUM(amt) AS amt, left(a.branch_no,4) as branch_no, b.branch_name
	, oper_date, CAST(SUM(amt) / COUNT(1) AS DECIMAL(13, 4)) AS avg_amt
FROM (
	SELECT flow_no, SUM(CASE sell_way
			WHEN 'A' THEN sale_money
			WHEN 'B' THEN -sale_money
			ELSE 0
		END) AS amt, branch_no
		, convert(char(10), oper_date, 121) AS oper_date
	FROM t_rm_saleflow
		WHERE oper_date BETWEEN @beginDate AND @endDate
		AND branch_no LIKE  @branch_no
        {0}
	GROUP BY flow_no, branch_no, convert(char(10), oper_date, 121)
) a
	LEFT JOIN t_bd_branch_info b ON left(a.branch_no,4) = b.branch_no
	
GROUP BY left(a.branch_no,4), oper_date, b.branch_name";
			parameters.Add(new FakeMsSqlParameter("@branch_no",
				(conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "") + "%")
			{
				SqlDbType = System.Data.SqlDbType.VarChar
			});

			if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
			{
				parameters.Add(new FakeMsSqlParameter("@beginDate",
					conditions["beginDate"].ToObject<DateTime>()) 
					{ Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
				parameters.Add(new FakeMsSqlParameter("@endDate",
					conditions["endDate"].ToObject<DateTime>())
				{ Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
			}
			else
			{
				parameters.Add(new FakeMsSqlParameter("@beginDate", SqlDateTime.MinValue.Value)
				{ Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
				parameters.Add(new FakeMsSqlParameter("@endDate", SqlDateTime.MaxValue.Value)
				{ Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
			}

			var grantsql = string.Empty;
			if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
			{
				// Restricts rows to granted store prefixes; the table parameter is added in the
				// same step so the name @table_grant_branch is always bound when the clause is
				// present.
				grantsql = " AND SUBSTRING(branch_no,1,4) in  ( SELECT id FROM @table_grant_branch ) ";
				parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = CreateGrantBranchParameter(conditions["grant_branch_no"].ToObject<string>()) });
			}

			return string.Format(sqlstring, grantsql);
		}
		protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
		{
			// The totals average is total amount over total receipts, not a mean of row averages:
			// rows of 2 receipts/100 and 3 receipts/60 give 160/5 = 32. A null result becomes 0.
			return string.Format(@"isnull(CAST((SUM(amt) / sum(count)) as DECIMAL(13,4)),0) as avg_amt,isnull(sum(amt),0) as amt,isnull(sum(count),0) as count");
		}
		/// <summary>
		/// Treats the first footer entry as the totals DTO. Example: a row amount of 250 against a
		/// total of 1000 gives amt_per 0.25, rounded to four places; a zero total gives 0 instead
		/// of dividing.
		/// </summary>
		protected override void CustomResponse(GridResponseDTO responseDTO)
		{
			var sumdto = (responseDTO.footer as List<object>)[0] as RptCustomerConsumeBranchDayDTO;
			foreach (var dto in (responseDTO.rows as List<object>))
			{
				(dto as RptCustomerConsumeBranchDayDTO).amt_per
					= sumdto.amt == 0 ? 0 : Math.Round((dto as RptCustomerConsumeBranchDayDTO).amt / sumdto.amt, 4);
				(dto as RptCustomerConsumeBranchDayDTO).count_per
					= sumdto.count == 0 ? 0 : Math.Round((dto as RptCustomerConsumeBranchDayDTO).count / sumdto.count, 4);
			}
		}

		/// <summary>
		/// Splits the granted list on commas, strips spaces and single quotes, skips empty pieces
		/// and returns them as an IdTableType parameter.
		/// </summary>
		private static SqlParameter CreateGrantBranchParameter(string grantBranches)
		{
			DataTable dtid = new DataTable();
			dtid.Columns.Add("id", typeof(String));
			foreach (var v in grantBranches.Split(','))
			{
				var id = v.Trim().Trim('\'').Trim();
				if (id.Length > 0)
				{
					DataRow dr = dtid.NewRow();
					dr[0] = id;
					dtid.Rows.Add(dr);
				}
			}

			SqlParameter tvp = new SqlParameter("@table_grant_branch", dtid);
			tvp.TypeName = "IdTableType";
			tvp.SqlDbType = System.Data.SqlDbType.Structured;
			return tvp;
		}
	}
}
