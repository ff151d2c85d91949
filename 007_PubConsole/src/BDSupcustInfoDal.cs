/*
 * Reads supplier and customer records from t_bd_supcust_info, and balance figures from
 * t_fm_recpay_flow, through the DBHelper given at construction. Each method builds one SQL string
 * and binds its values as SqlParameter objects. It then returns either a DataTable from GetData or
 * a single value from GetSingle. The balance methods turn a null or DBNull scalar into 0, so a
 * supplier with no matching flow rows reads as owing nothing. The two detailed list queries take
 * their filter text and parameters from a ListParams object and return null when that filter text
 * is empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PubConsole
{
    public class BDSupcustInfoDal
    {
        /// <summary>
        /// Every query goes through this one helper, which is set once in the constructor and never
        /// replaced; this class holds no other state.
        /// </summary>
        private DBHelper _helper;

        public BDSupcustInfoDal(DBHelper helper)
        {
            _helper = helper;
        }



        /// <summary>
        /// Returns full rows only when both supcust_no and supcust_flag match, so the same number
        /// stored under a different flag gives an empty table.
        /// </summary>
        public DataTable Select(string supcustNo, string flag)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select * ");
            sql.Append(" FROM t_bd_supcust_info ");
            sql.Append(" where supcust_no = @supcustNo and supcust_flag =@flag ");
            SqlParameter[] sqlParams ={
                                    new SqlParameter("@supcustNo", supcustNo),
                                    new SqlParameter("@flag", flag),
                                 };
            return _helper.GetData(sql.ToString(), sqlParams);
        }

        /// <summary>
        /// Returns the records of one flag as just two columns, aliased no and name.
        /// </summary>
        public DataTable Select(string flag)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select supcust_no as no,sup_name as name FROM t_bd_supcust_info where supcust_flag =@flag ");
            SqlParameter[] sqlParams ={
                                    new SqlParameter("@flag", flag),
                                 };
            return _helper.GetData(sql.ToString(), sqlParams);
        }

        public string GetOrderFlag(string supcustNo)
        {
            string sql = @" select order_flag from dbo.t_bd_supcust_info
                               where supcust_no = @supcustNo ";
            // A missing record and a NULL order_flag both come back as string.Empty, so callers
            // cannot tell the two apart.
            object result = _helper.GetSingle(sql.ToString(), new SqlParameter[] { new SqlParameter("supcustNo", supcustNo) });
            if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
            {
                return string.Empty;
            }
            return result.ToString();
        }
       

        public decimal GetRcAmt(string supcustNo)
        {
            // Adds up the open remainder (should_amt minus already_amt) of the supplier's RC rows,
            // skipping settled rows. For example, rows of 100/40 and 50/50 give 60. With no
            // matching rows SUM yields NULL, which the check below turns into 0.
            string sql = @" select sum(should_amt-already_amt) from t_fm_recpay_flow
	                            where trans_no='RC' 
	                            and should_amt<>already_amt
	                            and supcust_no=@supcust_no ";
            SqlParameter[] parms = { new SqlParameter("@supcust_no", supcustNo)};
            object result = _helper.GetSingle(sql.ToString(), parms);
            if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
            {
                return 0;
            }
            return SISString.TryDec(result);
        }

        public decimal GetLastNoPayAmt(string supcustNo, string sheetNo)
        {
            string sql = string.Empty;
            // Both branches take the unpaid remainder (should minus already minus other) of the
            // newest SO or RI row by oper_date. With a null or empty sheetNo, "or 1=1" makes the
            // voucher test always true, so the latest row of any voucher is used. Otherwise only
            // vouchers that compare below sheetNo count.
            if (string.IsNullOrEmpty(sheetNo))
            {
                sql = @" select top 1 (should_amt-already_amt-other_amt) as no_pay_amt from t_fm_recpay_flow
	                                where trans_no in ('SO','RI') and supcust_no=@supcust_no 
                                        and (voucher_no <@sheetNo or 1=1) order by oper_date desc; ";
            }
            else
            {
                sql = @" select top 1 (should_amt-already_amt-other_amt) as no_pay_amt from t_fm_recpay_flow
	                                where trans_no in ('SO','RI') and supcust_no=@supcust_no 
                                        and voucher_no <@sheetNo order by oper_date desc; ";
            }
            // @sheetNo is bound in both branches because both query texts name it. A null sheetNo
            // becomes an empty string because ADO.NET does not send a parameter whose Value is
            // null.
            SqlParameter[] parms = { new SqlParameter("@supcust_no", supcustNo), new SqlParameter("@sheetNo", sheetNo ?? string.Empty) };
            object result = _helper.GetSingle(sql.ToString(), parms);
            if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
            {
                return 0;
            }
            
            return SISString.TryDec(result);
        }
        public decimal GetSumNoPayAmt(string supcustNo)
        {
            // Gives the same remainder as GetLastNoPayAmt, but summed over every SO and RI row of
            // the supplier with no voucher or date limit. For example, rows of 100-30-10 and
            // 20-0-0 give 80.
            string sql = @" select sum(should_amt-already_amt-other_amt)as no_pay_amt from t_fm_recpay_flow
	                            where trans_no in ('SO','RI') and supcust_no=@supcust_no ";
            SqlParameter[] parms = { new SqlParameter("@supcust_no", supcustNo)};
            object result = _helper.GetSingle(sql.ToString(), parms);
            if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
            {
                return 0;
            }
            return SISString.TryDec(result);
        }

        public object GetSupcustInfoByName(string supcustNo, string fieldName)
        {
            // The column name is spliced into the SQL text, so it must first match an identifier
            // pattern: one name or one dotted pair of letters, digits and underscores, with
            // optional surrounding spaces. For example, "sup_name" passes and "sup_name, tel"
            // fails. A rejected or null name returns null without a query, which looks the same as
            // a missing value.
            if (fieldName == null || !Regex.IsMatch(fieldName, @"^\s*[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?\s*$"))
            {
                return null;
            }
            string sql = string.Format("SELECT {0} FROM t_bd_supcust_info WHERE supcust_no = @supcust_no", fieldName);
            return _helper.GetSingle(sql, new SqlParameter("@supcust_no", supcustNo));
        }

        /// <summary>
        /// Returns every row of the table with no filter.
        /// </summary>
        public DataTable Select()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select * ");
            sql.Append(" FROM t_bd_supcust_info ");

            return _helper.GetData(sql.ToString());
        }


        public DataTable Select(ListParams listParms)
        {
            StringBuilder sql = new StringBuilder();
            // Returns number, flag and name for every record whose supcust_flag is 'S'.
            sql.Append(@"select 
                supcust_no,
                supcust_flag,
                sup_name =sup_name from t_bd_supcust_info where supcust_flag='S' ");
            return _helper.GetData(sql.ToString());
        }

        public DataTable SelectData(ListParams listParms)
        {
            StringBuilder sql = new StringBuilder();
            // Selects all columns plus three lookups: the operator name found by oper_id, text
            // labels for the acc_level and check_out_flag codes, and the region name from
            // t_bd_supcust_area. Any code not listed in a CASE gives a NULL label.
            sql.Append("select *,");
            sql.Append("(select top 1 oper_name from t_sys_operator where oper_id = t_bd_supcust_info.oper_id) oper_name,");
            sql.Append("(case acc_level when '0' then '进货价' when '1' then '批发价' when '2' then '零售价' when 'A' then '会员价1' ");
            sql.Append(" when '9' then '配送价' when '3' then '当前成本价' when '4' then '最近进货价' when '5' then '最近售价' ");
            sql.Append(" when '6' then '约定售价' when '8' then '价格为零' when 'B' then '会员价2' when 'C' then '会员价3' ");
            sql.Append(" when 'D' then '会员价4' when 'E' then '会员价5' when 'E' then '无' when 'F' then '批发价1' ");
            sql.Append(" when 'G' then '批发价2' when 'H' then '批发价3' when 'I' then '批发价4' when 'J' then '批发价5' ");
            sql.Append(" when 'K' then '批发价6' when 'L' then '批发价7' when 'M' then '批发价8' ");
            sql.Append(" end ) acc_level_name,");
            sql.Append(" (case check_out_flag when '0' then '临时指定' when '1' then '指定帐期' when '2' then '指定日期' when '3' then '货到付款' end) check_out_flag_name, ");
            sql.Append("(select supcust_clsname from t_bd_supcust_area where supcust_clsno = region_no) region_name");
            sql.Append(" FROM t_bd_supcust_info ");
            SpContext context = SpContext.GetMcContext();
            // With no ListParams the whole table is returned unfiltered; @branch_no is bound, but
            // the query text does not name it.
            if (listParms == null)
            {
                return _helper.GetData(sql.ToString(), new SqlParameter("@branch_no", context.SParam.BranchNo));
            }
            // This text is appended directly after the FROM clause, so it must carry its own
            // leading keyword. An empty sentence returns null instead of an unfiltered table.
            string wheresql = listParms.GetWhereSentence();
            List<SqlParameter> parms = new List<SqlParameter>();
            // The ListParams parameters are copied into a new list, which is then passed to
            // GetData as an array.
            foreach (SqlParameter parm in listParms.SqlParms)
            {
                parms.Add(parm);
            }
            if (wheresql.Length > 0)
            {
                sql.Append(wheresql);
                return _helper.GetData(sql.ToString(), parms.ToArray());
            }
            return null;
        }

        /// <summary>
        /// 所属业务类型：如果采购选供应商，如果销售选客户
        /// </summary>
        public DataTable Select(ListParams listParms, string tradeType)
        {
            // Builds the same column list as SelectData. Here listParms is used without a null
            // check, so a null argument throws on GetWhereSentence.
            StringBuilder sql = new StringBuilder();
            sql.Append("select *, ");
            sql.Append("(select top 1 oper_name from t_sys_operator where oper_id = t_bd_supcust_info.oper_id) oper_name,");
            sql.Append("(case acc_level when '0' then '进货价' when '1' then '批发价' when '2' then '零售价' when 'A' then '会员价1' ");
            sql.Append(" when '9' then '配送价' when '3' then '当前成本价' when '4' then '最近进货价' when '5' then '最近售价' ");
            sql.Append(" when '6' then '约定售价' when '8' then '价格为零' when 'B' then '会员价2' when 'C' then '会员价3' ");
            sql.Append(" when 'D' then '会员价4' when 'E' then '会员价5' when 'E' then '无' when 'F' then '批发价1' ");
            sql.Append(" when 'G' then '批发价2' when 'H' then '批发价3' when 'I' then '批发价4' when 'J' then '批发价5' ");
            sql.Append(" when 'K' then '批发价6' when 'L' then '批发价7' when 'M' then '批发价8' ");
            sql.Append(" end ) acc_level_name,");
            sql.Append(" (case check_out_flag when '0' then '临时指定' when '1' then '指定帐期' when '2' then '指定日期' when '3' then '货到付款' end) check_out_flag_name, ");
            sql.Append("(select supcust_clsname from t_bd_supcust_area where supcust_clsno = region_no) region_name");
            sql.Append(" FROM t_bd_supcust_info ");

            string wheresql = listParms.GetWhereSentence();
            if (wheresql.Length > 0)
            {
                sql.Append(wheresql);

                // For trade type "4", a second SELECT with the same columns is joined by UNION
                // ALL. It pulls records whose region matches @region_no and which are linked in
                // t_bd_supcust_branch to @mbranch_no under @supcust_flag. A record matching both
                // halves appears twice.
                if (tradeType == "4") //配送单的常客关系，需要从t_bd_supcust_branch，查询在配送总部那边维护的客户
                {
                    sql.Append(" union all ");
                    sql.Append("select *, ");
                    sql.Append("(select top 1 oper_name from t_sys_operator where oper_id = t_bd_supcust_info.oper_id) oper_name,");
                    sql.Append("(case acc_level when '0' then '进货价' when '1' then '批发价' when '2' then '零售价' when 'A' then '会员价1' ");
                    sql.Append(" when '9' then '配送价' when '3' then '当前成本价' when '4' then '最近进货价' when '5' then '最近售价' ");
                    sql.Append(" when '6' then '约定售价' when '8' then '价格为零' when 'B' then '会员价2' when 'C' then '会员价3' ");
                    sql.Append(" when 'D' then '会员价4' when 'E' then '会员价5' when 'E' then '无' when 'F' then '批发价1' ");
                    sql.Append(" when 'G' then '批发价2' when 'H' then '批发价3' when 'I' then '批发价4' when 'J' then '批发价5' ");
                    sql.Append(" when 'K' then '批发价6' when 'L' then '批发价7' when 'M' then '批发价8' ");
                    sql.Append(" end ) acc_level_name,");
                    sql.Append(" (case check_out_flag when '0' then '临时指定' when '1' then '指定帐期' when '2' then '指定日期' when '3' then '货到付款' end) check_out_flag_name, ");
                    sql.Append("(select supcust_clsname from t_bd_supcust_area where supcust_clsno = region_no) region_name");
                    sql.Append(" FROM t_bd_supcust_info ");
                    sql.Append(" where region_no like @region_no ");
                    sql.Append(" and supcust_no in(");
                    sql.Append("select supcust_no from t_bd_supcust_branch ");
                    sql.Append(" where supcust_flag=@supcust_flag ");
                    sql.Append(" and branch_no=@mbranch_no)");

                }
                // No parameters are added here, so for trade type "4" the ListParams parameters
                // must also include @region_no, @supcust_flag and @mbranch_no.
                SqlParameter[] parms = listParms.SqlParms;
                return _helper.GetData(sql.ToString(), parms);
            }
            // An empty filter sentence returns null for either trade type.
            return null;
        }
    }
}
