/*
 * Builds and runs a per-salesperson sales report from t_rm_saleflow, grouped by salesperson and
 * sell_way, with each row's share of total quantity and net amount. Query chooses the path.
 * Without groupFields it defers to the base query and computes shares from the footer totals. With
 * groupFields it runs a grouped, paginated query through the IDatabaseHelper resolved in the
 * constructor and computes shares from the subtotals. CustomResponse fills the same shares, plus a
 * default name for salesperson 9999, on responses passed to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.Socket;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Extensions;
using System.Data;

namespace JALVINO.SH.Service.Socket.Rtm
{
	/// <summary>
	/// 收银员销售统计 服务实现
	/// </summary>
	[SockService]
	public class RptOperatorCheckService : BaseRequestService<RptOperatorCheckDTO>, IRptOperatorCheckService
	{
		protected IDatabaseHelper _helper;
		public RptOperatorCheckService()
		{
			_helper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
		}

		/// <summary>
		/// 默认排序字段
		/// </summary>
		protected override string DefaultSortField
		{
			get
			{
				return "sale_man";
			}
		}
		/// <summary>
		/// 组装获取数据的SQL语句
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			parameters = new List<FakeParameter>();
			// sale_money and sale_qnty are negated for sell_way B; the CASE sits outside SUM yet
			// is constant per group because sell_way is grouped on. realsale_money weights B by
			// -1, C by 0 and others by 1, so a C group with 20 of sales shows sale_money 20 and
			// realsale_money 0. The two percent columns are zero placeholders filled in C#.
			string SqlString = @"SELECT  dbo.fn_get_nameJoinId(a.sale_man,b.sale_name) as sale_man, 
                b.sale_name, isnull(a.sell_way,'其他') as sell_way,  
                (case when a.sell_way='B' THEN sum(-a.sale_money) 
			        else sum(a.sale_money) END) as sale_money,
               (case when a.sell_way='B' THEN sum(-a.sale_qnty) 
			        else sum(a.sale_qnty) END)  as sale_qnty, 
				sum(a.sale_money * (case when isnull(a.sell_way,'其他')='C' THEN 0
				    when a.sell_way='B' THEN -1 ELSE 1 END) ) as realsale_money,0.00 as qty_percent,0.00 as money_percent
                FROM t_rm_saleflow a left join  t_rm_saleman b  on ( a.sale_man = b.sale_id )  
                WHERE ( a.sale_man LIKE @casher_no) AND	( a.branch_no like @branch_no) 
                {1}
                {0}
                GROUP BY a.sale_man,b.sale_name,a.sell_way";
			// A missing value yields "%" (null concatenates as empty), matching every salesperson;
			// the pattern is compared with sale_man.
			parameters.Add(new FakeMsSqlParameter("@casher_no", (conditions.ContainsKey("casher_no") ? conditions["casher_no"].ToObject<String>() : null) + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
			parameters.Add(new FakeMsSqlParameter("@branch_no", (conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<String>() : null) + "%") { SqlDbType = System.Data.SqlDbType.VarChar });
			string dateWhere = String.Empty;
			if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
			{
				// With either bound missing, dateWhere stays empty and the query has no date
				// restriction.
				dateWhere = " and  ( a.oper_date BETWEEN @beginDate and @endDate ) ";
				parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
				parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { Size = 8, SqlDbType = System.Data.SqlDbType.DateTime });
			}
			string grantBranchFilter = String.Empty;
			if (conditions.ContainsKey("grant_branch_no") && !String.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<String>()))
			{
				grantBranchFilter = String.Format(" AND SUBSTRING(a.branch_no,1,4) in  ({0}) ", BuildGrantBranchParameters(conditions["grant_branch_no"].ToObject<String>(), parameters));
			}
			// grantBranchFilter fills {0} and dateWhere fills {1}.
			return String.Format(SqlString, grantBranchFilter, dateWhere);
		}

		private static string BuildGrantBranchParameters(string grantBranchNo, List<FakeParameter> parameters)
		{
			var names = new List<string>();
			foreach (string part in grantBranchNo.Split(','))
			{
				string value = part.Trim().Trim('\'').Trim();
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
			return String.Format("isnull(sum(sale_money),0) as sale_money,isnull(sum(realsale_money),0) as realsale_money,isnull(sum(sale_qnty),0) as sale_qnty");
		}

		public override GridResponseDTO Query(SocketQueryParameter requestPar)
		{
			GridResponseDTO responseDTO = new GridResponseDTO();
			try
			{
				var conditions = requestPar.param;
				//查询参数
				string groupFields = conditions.ContainsKey("groupFields") ? conditions["groupFields"].ToObject<String>() : String.Empty;
				if (string.IsNullOrWhiteSpace(groupFields))
				{
					responseDTO = base.Query(requestPar);
					// The first footer element holds the GetSumSqlString totals; each share is the
					// row value over that total, or 0 when the total is 0, e.g. sale_qnty 50 of
					// 200 gives 0.25.
					var footerData = (responseDTO.footer as List<object>)[0] as RptOperatorCheckDTO;
					foreach (RptOperatorCheckDTO item in (responseDTO.rows as List<object>))
					{
						item.qty_percent = footerData.sale_qnty == 0 ? 0 : item.sale_qnty / footerData.sale_qnty;
						item.money_percent = footerData.realsale_money == 0 ? 0 : item.realsale_money / footerData.realsale_money;
					}
					return responseDTO;
				}

				List<FakeParameter> parameters = new List<FakeParameter>();
				string baseSql = GetSqlString(conditions, out parameters);
				String filter = string.Empty;
				if (conditions.ContainsKey("filter"))
				{
					filter = conditions["filter"].ToObject<String>();
					if (!string.IsNullOrEmpty(filter))
					{
						// Wrapping the detail query as a derived table lets the filter refer to
						// its output columns, such as realsale_money.
						baseSql = String.Format("SELECT * FROM ({0}) as t where 1=1 and {1}", baseSql, filter);
					}
				}

				//能获取到这三个参数，说明是分页查询
				int page = conditions.ContainsKey("page") ? conditions["page"].ToObject<int>() : 1;
				// Defaults are page 1 and 60 rows when the request omits them.
				int rows = conditions.ContainsKey("rows") ? conditions["rows"].ToObject<int>() : 60;

				//返回
				var payquery = new GroupedPaginationQueryModel()
				{
					//是否分页，由客户端传入参数决定
					EnablePagination = requestPar.beginPosition != null,
					//查询字符串
					SelectSql = baseSql,
					//参数
					Parameters = parameters,
					//页数
					PageIndex = page,
					//每页记录数
					PageSize = rows,
					//合计数
					SumFields = new string[] { "sale_qnty", "realsale_money", "sale_money" }.ToList(),
					//分组依据
					GroupFields = new string[] { "sale_man" },
					//排序
					Sort = string.IsNullOrWhiteSpace(requestPar.sort) ? "sale_man" : requestPar.sort,
					Order = requestPar.asc
				};
				if (!string.IsNullOrWhiteSpace(groupFields))
				{
					// groupFields is non-blank on this path, so the caller's comma list replaces
					// the default sale_man grouping.
					payquery.GroupFields = groupFields.Split(',');
				}
				if (conditions.ContainsKey("sumFields"))
				{
					string sumFields = conditions["sumFields"].ToObject<String>();
					if (!string.IsNullOrWhiteSpace(sumFields))
					{
						payquery.SumFields = sumFields.Split(',').ToList();
					}
				}
				// Fills payquery.PageData and payquery.Subtotal, which the steps below read.
				_helper.GroupedPaginationQuery(payquery, 60);

				//将查询结果包装一下返回给客户端
				DataTable data = payquery.PageData;
				DataTable subTotal = payquery.Subtotal;
				//计算实际实收(分摊后的)金额总值
				var realSale_money_subtotal = payquery.SumFields.IndexOf("realsale_money") > -1 ? subTotal.Compute("sum(realsale_money)", null).TryDec() : 0; //销售金额总计
				var sale_qnty_subtotal = payquery.SumFields.IndexOf("sale_qnty") > -1 ? subTotal.Compute("sum(sale_qnty)", null).TryDec() : 0; //销售数量总计
				//计算结果列，占比
				foreach (DataRow row in data.Rows)
				{
					var isSubtotalRow = row["IsSubtotalRow"].TryInt();
					//数据行与小计行
					if (isSubtotalRow == 0 || payquery.SumFields.IndexOf("qty_percent") > -1)
					{
						row["qty_percent"] = sale_qnty_subtotal == 0 ? 0 : row["sale_qnty"].TryDec() / sale_qnty_subtotal;
					}
					//数据行与小计行
					if (isSubtotalRow == 0 || payquery.SumFields.IndexOf("money_percent") > -1)
					{
						row["money_percent"] = realSale_money_subtotal == 0 ? 0 : row["realsale_money"].TryDec() / realSale_money_subtotal;
					}

				}
				if (payquery.PageData.Rows.Count > 0)
				{
					foreach (DataRow row in payquery.PageData.Rows)
					{
						// Subtotal rows show their group_title in the sale_man column.
						if (row["IsSubtotalRow"].TryStr() == "1")
						{
							row["sale_man"] = row["group_title"].TryStr();
						}
					}
				}
				GridResponseDTO result = payquery.ToDataGridResponse();
				if (result != null && result.footer != null)  //转换footer数据
				{
					string newKey = Guid.NewGuid().ToString();
					// The footer is turned into a DataTable so its share columns can be cleared by
					// name before converting back.
					DataTable footerTable = (result.footer as List<object>).ToDataTable();
					if (footerTable != null && footerTable.Rows.Count > 0)
					{
						DataRow row = footerTable.Rows[0];
						if (row.Table.Columns.Contains("qty_percent"))
						{
							row["qty_percent"] = DBNull.Value; //小计行以下暂不计算占比,将小计行以下的占比置空
						}
						if (row.Table.Columns.Contains("money_percent"))
						{
							row["money_percent"] = DBNull.Value; //小计行以下暂不计算占比,将小计行以下的占比置空
						}
					}
					result.footer = footerTable.ToObjectList(newKey);
				}
				return result;
			}
			catch (Exception exx)
			{
				// Failures are returned, not thrown, with the full exception text as the message.
				responseDTO.success = false;
				responseDTO.message = exx.ToString();
				return responseDTO;
			}
		}

		protected override void CustomResponse(GridResponseDTO responseDTO)
		{
			// A null or empty footer, a footer of another type, or a null row is skipped and
			// leaves that part untouched.
			if (responseDTO != null && responseDTO.footer != null && (responseDTO.footer as List<object>).Count > 0)
			{
				var footerData = (responseDTO.footer as List<object>)[0] as RptOperatorCheckDTO;
				if (footerData != null)
				{
					foreach (RptOperatorCheckDTO item in (responseDTO.rows as List<object>))
					{
						if (item != null)
						{
							item.qty_percent = footerData.sale_qnty == 0 ? 0 : item.sale_qnty / footerData.sale_qnty;
							if (!String.IsNullOrEmpty(item.sale_man))
							{
								// A sale_man of 9999 after trimming gets a fixed default name in
								// sale_name; other rows keep theirs.
								item.sale_name = item.sale_man.Trim() == "9999" ? "缺省营业员" : item.sale_name;
							}
							item.money_percent = footerData.realsale_money == 0 ? 0 : item.realsale_money / footerData.realsale_money;
						}
					}
				}
			}
		}
	}
}
