/*
 * Builds a per-store receipt report over the whole date range. Each receipt is netted per flow and
 * branch, then grouped by the four-character store prefix to give receipt count, net amount and
 * average per receipt. The totals from GetSumSqlString feed CustomResponse, which sets each
 * store's share of the total amount and receipt count.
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
	/// 门店客流统计
	/// </summary>
	[SockService()]
	public class RptCustomerConsumeBranchService : BaseRequestService<RptCustomerConsumeBranchDTO> ,IRptCustomerConsumeBranchService
	{
		protected override string DefaultSortField
		{
			get { return "branch_no"; }
		}

		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			parameters = new List<FakeParameter>();
			// Unlike the per-day report there is no date grouping, so a receipt counts once per
			// branch code for the whole range. Sell_way 'A' adds sale_money, 'B' subtracts it, and
			// other ways add nothing.
			string sqlstring = @"SELECT CAST(COUNT(1) AS DECIMAL(13, 4)) AS count, SUM(amt) AS amt, left(a.branch_no,4) as branch_no, b.branch_name
	, CAST(SUM(amt) / COUNT(1) AS DECIMAL(13, 4)) AS avg_amt
FROM (
	SELECT flow_no, SUM(CASE sell_way
			WHEN 'A' THEN sale_money
			WHEN 'B' THEN -sale_money
			ELSE 0
		END) AS amt, branch_no
	FROM t_rm_saleflow
		WHERE oper_date BETWEEN @beginDate AND @endDate
		AND branch_no LIKE  @branch_no
        {0}
	GROUP BY flow_no, branch_no
) a
	LEFT JOIN t_bd_branch_info b ON left(a.branch_no,4) = b.branch_no
	
GROUP BY left(a.branch_no,4), b.branch_name";
			// An absent branch_no gives "%", so all stores are included; a given code matches
			// itself and any longer code starting with it.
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
				// Compares the first four characters of each receipt's branch with the granted
				// ids, which are bound through the table parameter added here.
				grantsql = " AND SUBSTRING(branch_no,1,4) in  ( SELECT id FROM @table_grant_branch ) ";
				parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = CreateGrantBranchParameter(conditions["grant_branch_no"].ToObject<string>()) });
			}

			return string.Format(sqlstring, grantsql);
		}
		protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
		{
			// The totals average is computed as summed amount divided by summed count, so stores
			// with more receipts weigh more; a null result becomes 0.
			return string.Format(@"isnull(CAST((SUM(amt) / sum(count)) as DECIMAL(13,4)),0) as avg_amt,isnull(sum(amt),0) as amt,isnull(sum(count),0) as count");
		}
		/// <summary>
		/// Shares are rounded to four places. Example: 30 receipts out of 120 gives count_per 0.25;
		/// a zero total leaves the share at 0.
		/// </summary>
		protected override void CustomResponse(GridResponseDTO responseDTO)
		{
			var sumdto = (responseDTO.footer as List<object>)[0] as RptCustomerConsumeBranchDTO;
			foreach (var dto in (responseDTO.rows as List<object>))
			{
				(dto as RptCustomerConsumeBranchDTO).amt_per
					= sumdto.amt == 0 ? 0 : Math.Round((dto as RptCustomerConsumeBranchDTO).amt / sumdto.amt, 4);
				(dto as RptCustomerConsumeBranchDTO).count_per
					= sumdto.count == 0 ? 0 : Math.Round((dto as RptCustomerConsumeBranchDTO).count / sumdto.count, 4);
			}
		}

		/// <summary>
		/// Same comma-list parsing as the other reports, yielding one id row per non-empty,
		/// unquoted entry.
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
