/*
 * Lists delivery records joined to their POS flows, with branch name, cashier name and a payment
 * label looked up for each row. Rows are filtered by date range, branch prefix, operator prefix
 * and flow number prefix, and optionally by a granted branch list. GetSqlString builds the query
 * and its parameters. GetSumSqlString gives only the sale_amt total for the footer. The default
 * sort is flow_no, then oper_date.
 */
using System;
using System.Collections.Generic;
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using Newtonsoft.Json.Linq;
using System.Text;

namespace JALVINO.SH.Service.Socket.Rtm
{
	/// <summary>
	/// 送货收银统计
	/// </summary>
	[SockService()]
	 
	public class RptDeliveryQueryService : BaseRequestService<RptDeliveryQueryDTO>, IRptDeliveryQueryService
	{
		protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
		{
			parameters = new List<FakeParameter>();
			// DISTINCT drops identical lines that arise when one delivery flow matches several
			// t_rm_posflow rows. The payment label maps '1' to one text and every other value,
			// null included, to the other. A missing cashier row yields a fixed default name. The
			// {0} grant clause sits before the oper_id test and must begin with AND.
			StringBuilder sqlstring = new StringBuilder(@"SELECT distinct t_rm_salecust_send.flow_no,
			        t_rm_posflow.flowno_rand,
                     t_rm_salecust_send.branch_no, 
                     branch_name = (SELECT branch_name FROM  dbo.t_bd_branch_info WHERE branch_no = t_rm_salecust_send.branch_no)  ,  
                     t_rm_salecust_send.cust_name,   
                     t_rm_salecust_send.cust_man,   
                     t_rm_salecust_send.cust_addr,   
                     t_rm_salecust_send.cust_tel,   
                     t_rm_salecust_send.cust_other1,   
                     t_rm_salecust_send.cust_other2,   
                     t_rm_salecust_send.cust_other3,   
                     t_rm_salecust_send.take_change,   
                     t_rm_salecust_send.send_oper,   
                     t_rm_salecust_send.sale_amt,   
                     pay_flag = CASE t_rm_salecust_send.pay_flag  WHEN '1' THEN '已结' WHEN '0' THEN '未结' ELSE '未结'  END ,   
                     t_rm_salecust_send.oper_id, oper_name= isnull((SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id = t_rm_salecust_send.oper_id) ,'缺省收银员') ,   
                     t_rm_salecust_send.oper_date  
                FROM t_rm_salecust_send, 
                       t_rm_posflow
               WHERE t_rm_posflow.flow_no =t_rm_salecust_send.flow_no and   ( t_rm_salecust_send.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate) ) AND  
			            ( t_rm_salecust_send.branch_no like @branch_no ) {0} AND
                     ( t_rm_salecust_send.oper_id like @oper_id ) 
                       -- AND  ( t_rm_salecust_send.send_oper like @send_oper ) 
                      AND  ( t_rm_salecust_send.flow_no like @flow_no  )   ");

			// Dates are sent as text of up to 20 characters taken from the JSON tokens and
			// converted with convert(datetime) in SQL, so the token text must be a form the server
			// can parse. Without both keys the range is left open, with the datetime bounds as text that converts under any language setting.
			if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
			{
				parameters.Add(new FakeMsSqlParameter("@beginDate",
					(conditions["beginDate"]).ToString())
				{ Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
				parameters.Add(new FakeMsSqlParameter("@endDate",
					(conditions["endDate"]).ToString())
				{ Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
			}
			else
			{
				parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00")
				{ Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
				parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59")
				{ Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
			}

			// The branch filter uses at most the first four characters: "000102" becomes "0001%",
			// covering every branch under that prefix, and an absent branch gives "%".
			string _branch = conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : "";
			if (_branch.Length > 4)
			{
				_branch = _branch.Substring(0, 4);
			}

			parameters.Add(new FakeMsSqlParameter("@branch_no",
				_branch + "%")
			{
				SqlDbType = System.Data.SqlDbType.VarChar
			});

			// An absent or empty oper_id or flow_no also becomes "%", which matches every non-null
			// value.
			parameters.Add(new FakeMsSqlParameter("@oper_id",
				(conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : "") + "%")
			{
				SqlDbType = System.Data.SqlDbType.VarChar
			});

			parameters.Add(new FakeMsSqlParameter("@flow_no",
				(conditions.ContainsKey("flow_no") ? conditions["flow_no"].ToObject<string>() : "") + "%")
			{
				SqlDbType = System.Data.SqlDbType.VarChar
			});
			// The grant clause tests the first four characters of the delivery's branch code
			// against the ids in the table parameter added alongside it.
			var grantsql = string.Empty;
			if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
			{
				grantsql = " AND SUBSTRING(t_rm_salecust_send.branch_no,1,4) in  ( SELECT id FROM @table_grant_branch ) ";
				parameters.Add(new FakeMsSqlParameter() { ExplicitParameter = CreateGrantBranchParameter(conditions["grant_branch_no"].ToObject<string>()) });
			}
			return string.Format(sqlstring.ToString(), grantsql);
		}

		/// <summary>
		/// The footer carries only the summed sale_amt, with null turned into 0.
		/// </summary>
		protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
		{
			return string.Format(@"ISNULL(SUM(sale_amt),0) sale_amt");
		}

		protected override string DefaultSortField
		{
			get { return "flow_no , oper_date "; }
		}

		/// <summary>
		/// Builds the granted-branch table parameter: comma-split entries are trimmed of spaces and
		/// single quotes, and empty entries are skipped.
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
