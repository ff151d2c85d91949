/*
 * Builds the SQL for a sales report that groups receipts (flow_no) by item class prefix and
 * returns, per class, the receipt count, net amount and average amount per receipt. A separate set
 * of totals expressions is also produced. GetSqlString fills the parameter list and returns the
 * row query. GetSumSqlString returns the totals expressions, which name the same @ parameters and
 * table parameters, so both methods must test the conditions the same way. Otherwise the totals
 * would refer to parameters that were never added. Each optional grant list (branches, classes,
 * suppliers, departments) becomes an IdTableType table parameter plus an extra AND clause spliced
 * into the {0} slot of the query.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;

namespace JALVINO.SH.Service.Socket.Rtm
{
	[SockService()]
	public class RptCustomerConsumeClassService : BaseRequestService<RptCustomerConsumeClassDTO>, IRptCustomerConsumeClassService
	{
		protected override string DefaultSortField
		{
			get { return "cls_no"; }
		}

		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			parameters = new List<FakeParameter>();
			// Net amount counts sell_way 'A' lines as positive sale_money, 'B' lines as negative
			// and any other way as zero. The inner query groups by class prefix and flow_no, so a
			// receipt with items in two classes counts once in each class row. A prefix with no
			// matching t_bd_item_cls row gets a null cls_name from the lookup.
			var sqlstring = @"SELECT sale.cls_no,
							(SELECT item_clsname FROM t_bd_item_cls t1 WHERE t1.item_clsno = sale.cls_no ) AS cls_name,
							Count(sale.flow_no)  AS [count],
							Sum(sale.amt) AS amt,
							Sum(sale.amt) / Count(sale.flow_no) AS avg_amt
						FROM   (SELECT LEFT(ii.item_clsno, @ClsLen) AS cls_no,
									sf.flow_no,
									Sum(CASE sell_way
											WHEN 'A' THEN sale_money
											WHEN 'B' THEN -sale_money
											ELSE 0
										END)                amt
							FROM   t_rm_saleflow sf
								JOIN t_bd_item_info ii ON sf.item_no = ii.item_no
								LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
							WHERE  sf.oper_date BETWEEN @beginDate AND @endDate
									AND sf.branch_no like @branch_no 
									AND (LEFT(ic.cls_parent,@ClsLen - 2) = @item_clsno OR ic.item_clsno = @item_clsno OR @item_clsno = '')
									AND ( ic.item_clsno LIKE @item_clsno + '%' ) {0}
							GROUP  BY  LEFT(ii.item_clsno, @ClsLen) ,sf.flow_no
						) AS sale
					GROUP  BY sale.cls_no";
			// A missing branch_no becomes "%", matching every branch; "0001" becomes "0001%",
			// matching that code and any longer code starting with it.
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

			// An absent item_clsno is sent as an empty string, which the SQL treats as no class
			// filter through the @item_clsno = '' test and LIKE '%'.
			parameters.Add(new FakeMsSqlParameter("@item_clsno",
				conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : "")
			{
				SqlDbType = System.Data.SqlDbType.VarChar, Size = 12
			});

			// @ClsLen is how many leading characters of item_clsno form one group. Example:
			// item_clsno "01" gives 2 + 2 = 4, so rows group by four-character subclasses under
			// 01; with no item_clsno key it stays 2.
			int clsLen = 2, clsCount = 6;
			if (conditions.ContainsKey("item_clsno"))
			{
				clsLen = (conditions["item_clsno"].ToObject<string>()).Length + 2;
				// Only when item_clsno is empty does item_clsnoLevel choose the depth: level 2, 4
				// or 6 gives a length of 2, 4 or 6, while any other level leaves clsCount at 6 and
				// so gives 12.
				if (clsLen == 2 && conditions.ContainsKey("item_clsnoLevel"))
				{
					int clslevel = conditions["item_clsnoLevel"].ToObject<int>();
					switch (clslevel)
					{
						case 2:
							clsCount = 1;
							break;
						case 4:
							clsCount = 2;
							break;
						case 6:
							clsCount = 3;
							break;
					}
					clsLen = clsCount * 2;
				}
			}

			parameters.Add(new FakeMsSqlParameter("@ClsLen", clsLen)
			{
				SqlDbType = System.Data.SqlDbType.Int
			});

			// Each grant filter below adds both an AND clause and its table parameter; the clause
			// texts must stay identical to those built in GetSumSqlString.
			var grantsql = string.Empty;
			if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
			{
				// Only the first four characters of the receipt's branch code are compared with
				// the granted ids.
				grantsql += " AND SUBSTRING(sf.branch_no,1,4) in  ( SELECT id FROM @table_grant_branch ) ";
				parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = CreateGrantBranchParameter(conditions["grant_branch_no"].ToObject<string>()) });
			}

			// A null or empty array adds nothing, so no class restriction applies; otherwise each
			// value becomes one row of a single-column id table.
			if (conditions.ContainsKey("grant_item_cls"))
			{
				var item_cls = conditions["grant_item_cls"].ToObject<string[]>();
				if (item_cls != null && item_cls.Length > 0)
				{
					DataTable dtid = new DataTable();
					dtid.Columns.Add("id", typeof(String));
					foreach (var v in item_cls)
					{
						DataRow dr = dtid.NewRow();
						dr[0] = v;
						dtid.Rows.Add(dr);
					}

					string table_item_cls = " SELECT id FROM @table_item_cls ";
					SqlParameter tvp = new SqlParameter("@table_item_cls", dtid);
					// The type name must match a server table type with one id column; the same
					// IdTableType serves every list in this report.
					tvp.TypeName = "IdTableType";
					tvp.SqlDbType = System.Data.SqlDbType.Structured;

					grantsql += string.Format(" AND ii.item_clsno in  ({0}) ", table_item_cls);
					parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = tvp });
				}
			}

			if (conditions.ContainsKey("grant_sup"))
			{
				var sup = conditions["grant_sup"].ToObject<string[]>();
				if (sup != null && sup.Length > 0)
				{
					DataTable dtid = new DataTable();
					dtid.Columns.Add("id", typeof(String));
					foreach (var v in sup)
					{
						DataRow dr = dtid.NewRow();
						dr[0] = v;
						dtid.Rows.Add(dr);
					}

					string table_sup = " SELECT id FROM @table_sup ";
					SqlParameter tvp = new SqlParameter("@table_sup", dtid);
					tvp.TypeName = "IdTableType";
					tvp.SqlDbType = System.Data.SqlDbType.Structured;

					grantsql += string.Format(" AND ii.main_supcust in  ({0}) ", table_sup);
					parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = tvp });
				}
			}

			if (conditions.ContainsKey("grant_item_dept"))
			{
				var item_dept = conditions["grant_item_dept"].ToObject<string[]>();
				if (item_dept != null && item_dept.Length > 0)
				{
					DataTable dtid = new DataTable();
					dtid.Columns.Add("id", typeof(String));
					foreach (var v in item_dept)
					{
						DataRow dr = dtid.NewRow();
						dr[0] = v;
						dtid.Rows.Add(dr);
					}

					string table_item_dept = " SELECT id FROM @table_item_dept ";
					SqlParameter tvp = new SqlParameter("@table_item_dept", dtid);
					tvp.TypeName = "IdTableType";
					tvp.SqlDbType = System.Data.SqlDbType.Structured;

					grantsql += string.Format(" AND ii.dept_clsno in  ({0}) ", table_item_dept);
					parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = tvp });
				}
			}

			return string.Format(sqlstring, grantsql);
		}

		/// <summary>
		/// Returns column expressions for the totals line rather than a whole query. amt sums the
		/// amt column with null turned into 0. count is recomputed in subqueries as distinct
		/// receipts, so a receipt that appears in several class rows is counted only once here.
		/// avg_amt divides amount by that count, gives 0 when the count is 0, and is cast to
		/// DECIMAL(13,4).
		/// </summary>
		protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
		{
			var grantsql = string.Empty;
			if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
			{
				grantsql = " AND SUBSTRING(sf.branch_no,1,4) in  ( SELECT id FROM @table_grant_branch ) ";
			}

			if (conditions.ContainsKey("grant_item_cls"))
			{
				var item_cls = conditions["grant_item_cls"].ToObject<string[]>();
				if (item_cls != null && item_cls.Length > 0)
				{
					string table_item_cls = " SELECT id FROM @table_item_cls ";

					grantsql += string.Format(" AND ii.item_clsno in  ({0}) ", table_item_cls);
				}
			}

			if (conditions.ContainsKey("grant_sup"))
			{
				var sup = conditions["grant_sup"].ToObject<string[]>();
				if (sup != null && sup.Length > 0)
				{
					string table_sup = " SELECT id FROM @table_sup ";

					grantsql += string.Format(" AND ii.main_supcust in  ({0}) ", table_sup);
				}
			}

			if (conditions.ContainsKey("grant_item_dept"))
			{
				var item_dept = conditions["grant_item_dept"].ToObject<string[]>();
				if (item_dept != null && item_dept.Length > 0)
				{
					string table_item_dept = " SELECT id FROM @table_item_dept ";

					grantsql += string.Format(" AND ii.dept_clsno in  ({0}) ", table_item_dept);
				}
			}

			// The receipt subquery appears three times with the same filters and {0} clause; any
			// change to the row query's WHERE must be copied into each copy to keep the totals
			// consistent.
			return string.Format(@"isnull(sum(amt),0) as amt,
			(SELECT COUNT(1) FROM 
				(SELECT sf.flow_no
				FROM   t_rm_saleflow sf
				JOIN t_bd_item_info ii ON sf.item_no = ii.item_no
				LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
				WHERE  sf.oper_date BETWEEN @beginDate AND @endDate
					AND sf.branch_no like @branch_no 
					AND (LEFT(ic.cls_parent,@ClsLen - 2) = @item_clsno OR ic.item_clsno = @item_clsno OR @item_clsno = '')
					AND ( ic.item_clsno LIKE @item_clsno + '%' ) {0}
					GROUP BY sf.flow_no) AS T1) as count,
				CASE WHEN (SELECT COUNT(1) FROM 
				(SELECT sf.flow_no
				FROM   t_rm_saleflow sf
				JOIN t_bd_item_info ii ON sf.item_no = ii.item_no
				LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
				WHERE  sf.oper_date BETWEEN @beginDate AND @endDate
					AND sf.branch_no like @branch_no 
					AND (LEFT(ic.cls_parent,@ClsLen - 2) = @item_clsno OR ic.item_clsno = @item_clsno OR @item_clsno = '')
					AND ( ic.item_clsno LIKE @item_clsno + '%' ) {0}
					GROUP BY sf.flow_no) AS T1) = 0 THEN 0 ELSE 
				isnull(CAST((SUM(amt) / (SELECT COUNT(1) FROM 
				(SELECT sf.flow_no
				FROM   t_rm_saleflow sf
				JOIN t_bd_item_info ii ON sf.item_no = ii.item_no
				LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno
				WHERE  sf.oper_date BETWEEN @beginDate AND @endDate
					AND sf.branch_no like @branch_no 
					AND (LEFT(ic.cls_parent,@ClsLen - 2) = @item_clsno OR ic.item_clsno = @item_clsno OR @item_clsno = '')
					AND ( ic.item_clsno LIKE @item_clsno + '%' ) {0}
					GROUP BY sf.flow_no) AS T1)) as DECIMAL(13,4)),0) END as avg_amt", grantsql);
		}

		/// <summary>
		/// Turns a comma-separated list into a one-column table parameter. Example: " '0001',
		/// '0002',," gives rows 0001 and 0002. Spaces and single quotes are stripped and empty
		/// pieces are skipped, so a list of only commas yields an empty table that matches no
		/// branch.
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
