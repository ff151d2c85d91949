/*
 * Groups the shared data-access calls of a retail system: search-form lookup queries, system and
 * member parameter reads and writes, sheet-number and item-code generation, price lookups,
 * gift-class upkeep, and the recording and pushing of promotion messages. All database access goes
 * through the one DBHelper handed to the constructor. Many search methods share one pattern: a
 * fixed SELECT, then the text from ListParams.GetWhereSentence, run with ListParams.SqlParms.
 * Where the fixed query already has its own WHERE, the clause's leading WHERE is rewritten to AND,
 * or fixed AND conditions follow it, so the clause must either be empty or start with WHERE.
 * GetSheetNo hands out numbers from a per-flag, per-branch counter table under an instance lock.
 * AutoItemNo keeps its own counter per prefix and can finish by appending a check digit through
 * GetPLU.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Linq;
using System.IO;
using System.Net;
using PubConsole.WebApi;
using Newtonsoft.Json;

namespace PubConsole
{
    /// <summary>
    /// Holds no connection or cache of its own. The only state is the helper and the lock objects,
    /// so one instance can be shared by callers that need GetSheetNo to hand out numbers in
    /// sequence.
    /// </summary>
    public class GCommonDal
    {
        /// <summary>
        /// Assigned once by the constructor and used by every query method. It is never checked for
        /// null, so a null helper fails at the first query rather than at construction.
        /// </summary>
        DBHelper _dbHelper = null;
        private object LOCKTEMPSHEETNO = new Object();
        /// <summary>
        /// Guards GetSheetNo. The field is an instance member, so two GCommonDal objects built over
        /// the same database each have their own lock and do not wait for each other.
        /// </summary>
        private object LOCKSHEETNO = new Object();
        private object LOCKSALESHEETNO = new Object();

        /// <summary>
        /// Stores the helper as given. No query runs here, so a helper that cannot connect is only
        /// noticed at the first call.
        /// </summary>
        public GCommonDal(DBHelper helper)
        {
            this._dbHelper = helper;
        }

        /// <summary>
        /// Turns a null value into an empty string, so parameters built here are sent as '' and
        /// never as SQL NULL. For example, a null branch number matches rows whose branch_no is
        /// empty, not rows where it is NULL.
        /// </summary>
        private static SqlParameter NewParm(string name, string value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        private static SqlParameter[] SheetNoParms(string sheetFlag, string branchNo)
        {
            return new SqlParameter[] { NewParm("@sheet_id", sheetFlag), NewParm("@branch_no", branchNo) };
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal. For example,
        /// O'Neil becomes O''Neil, and null becomes an empty string. GetBlobReader and
        /// TmpVipTypeModify build their SQL text with it.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Builds the table in memory without touching the database. It has three rows whose
        /// Sex_Value is 1, 2 or 3 next to the display text in Sex_Text.
        /// </summary>
        public DataTable GetSex()
        {
            return new DataTable()
                    {
                        Columns =
                        { 
                            { "Sex_Text", typeof(String) },
                            { "Sex_Value", typeof(Int32) }
                        },
                        Rows = 
                        {
                            new object[] { "男", 1},
                            new object[] { "女", 2},
                            new object[] { "未知", 3}
                        }
                    };
        }

        public DataTable GetBrand()
        {
            // Reads the whole brand table with no filter. Unlike GetBrandNoSearchFormData, it does
            // not first check that t_bd_item_brand exists.
            DataTable dt = _dbHelper.GetData("select * from t_bd_item_brand ");
            return dt;
        }

        /// <summary>
        /// 获取门店Hash
        /// </summary>
        /// <returns></returns>
        public DataTable GetStockHashTable(ListParams listParms)
        {
            // Returns null instead of an unfiltered list when ListParams produces no clause, so
            // callers must test for null. Many of the search methods below handle an empty clause
            // the same way.
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_bd_branch_info ");
            // The clause goes straight after the table name, so it has to begin with WHERE. Its
            // placeholders are bound from SqlParms, which must hold a parameter for each one.
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }

        public DataTable GetOperManHashTable(ListParams listParms)
        {
            // Same shape as GetStockHashTable, over the operator table: the ListParams clause is
            // appended as-is, and there is no query when the clause is empty.
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_sys_operator ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }

        public DataTable GetSaleManHashTable(string branch_no)
        {

            // Lists active sales staff who belong either to the given branch or to the shared
            // 'ALL' pseudo-branch. It never returns null for want of a filter, because the branch
            // is the only condition.
            string sql = @"SELECT * FROM t_rm_saleman
WHERE sale_status = '正常'
AND (branch_no = @branch_no OR branch_no = 'ALL')";
            return _dbHelper.GetData(sql, new SqlParameter("@branch_no", branch_no));
        }


        public DataTable GetHashTable(string tableName, ListParams listParms)
        {
            // The table name is formatted straight into the SQL text, so it must be a plain table
            // name. Only the filter values travel as parameters.
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.AppendFormat(" FROM {0} ", tableName);
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }

        public DataTable GetHashTable(string tableName, string keyColumn, string valueColumn, ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Both column names go into the SQL text as given. The result has only those two
            // columns, which fits callers that build key/value lookups from it.
            sb.AppendFormat("select {0},{1} ", keyColumn, valueColumn);
            sb.AppendFormat(" FROM {0} ", tableName);
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }

        #region 获取门店供应商数据集
        /// <summary>
        /// 获取门店供应商数据集
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public DataTable GetSupplySearchFormData(ListParams listParms,string branch_no)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select 
                supcust_no,
                sup_name ");
            sb.Append(" FROM t_bd_supcust_info ");
            String whereSql = listParms.GetWhereSentence();
            // Copies the ListParams parameters into a fresh list and passes that list. No
            // parameter is added for branch_no, so the clause can only use the names already in
            // SqlParms.
            List<SqlParameter> list = new List<SqlParameter>();

            foreach (SqlParameter p in listParms.SqlParms)
            {
                list.Add(p);
            }
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), list.ToArray());
            }
            else
            {
                return null;
            }

        }

        public DataTable GetClsSearchFormData(ListParams listParms)
        {
            // Returns class number, class name and parent class, enough for a caller to arrange
            // the classes as a tree.
            StringBuilder sb = new StringBuilder();
            sb.Append("select item_clsno,item_clsname,cls_parent ");
            sb.Append(" FROM t_bd_item_cls ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }

        #endregion

        #region 获取门店商品数据集
        /// <summary>
        /// 获取门店商品数据集
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public DataTable GetItemSearchFormData(ListParams listParms, string branch_no)
        {
            // @branch_no is added after the ListParams parameters, so the clause text from
            // ListParams can refer to @branch_no without declaring it itself.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT  item_no, item_subno,item_name,item_rem,item_clsno,unit_no,item_size ,main_supcust FROM  t_bd_item_info ");
            String whereSql = listParms.GetWhereSentence();
            List<SqlParameter> list = new List<SqlParameter>();
            foreach (SqlParameter p in listParms.SqlParms)
            {
                list.Add(p);
            }
            list.Add(new SqlParameter("@branch_no", branch_no));
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), list.ToArray());
            }
            else
            {
                return null;
            }
           
        }

        public DataTable GetItemSearchFormData(ListParams listParms, string branch_no,string strTop100)
        {
            StringBuilder sb = new StringBuilder();
            // A strTop100 of exactly "1" caps the result at 100 rows; any other value, including
            // null, returns every match. The query has no ORDER BY, so SQL Server chooses which
            // 100 rows come back.
            if (strTop100 == "1")
            {
                sb.Append(@"SELECT top 100 item_no, item_subno,item_name,item_rem,item_clsno,unit_no,item_size ,main_supcust FROM  t_bd_item_info ");
            }
            else
            {
                sb.Append(@"SELECT  item_no, item_subno,item_name,item_rem,item_clsno,unit_no,item_size ,main_supcust FROM  t_bd_item_info ");
            }
            String whereSql = listParms.GetWhereSentence();
            List<SqlParameter> list = new List<SqlParameter>();
            foreach (SqlParameter p in listParms.SqlParms)
            {
                list.Add(p);
            }
            list.Add(new SqlParameter("@branch_no", branch_no));
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), list.ToArray());
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 营利业务员
        public DataTable GetSaleManSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // sale_dutyName comes from base codes of type 'ZW' through a correlated subquery; a
            // duty code with no matching base code gives NULL for that column.
            sb.Append("select (select code_name from t_bd_base_code where type_no='ZW' and code_id=t_rm_saleman.sale_duty)as sale_dutyName,* ");
            sb.Append(" FROM t_rm_saleman ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region 付款方式
        public DataTable GetPosPayWaySearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_bd_payment_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                // The fixed conditions start with "and", which only works because they follow a
                // clause beginning with WHERE. When there is no clause the method returns null, so
                // this SQL is never run without it. Only pay_flag '0' rows are kept, minus the
                // listed pay_way codes.
                sb.Append(" and pay_flag='0' and pay_way not in('RTN','CHG','LEV','MOY','SHC','WXF','LEP','SAS','SAC')");
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// PC收款台,不区分类型,没有次卡
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetPosNoSavPayWaySearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_bd_payment_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                // Same filter as GetPosPayWaySearchFormData except that only the 'SAV' pay way is
                // excluded, so the codes the other method drops stay in this list.
                sb.Append(" and pay_flag='0' and pay_way <> 'SAV'");
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// 礼券获取礼券付款方式
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetPayWaySearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_bd_payment_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                // Keeps only payment methods whose pay_flag is '2', appended after the caller's
                // clause.
                sb.Append(" and pay_flag='2'");
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }
        #endregion
        #region 商品码数据集
        /// <summary>
        /// 商品码数据集
        /// </summary>
        /// <returns></returns>
        public DataTable GetItemSubnoSearchFormData(ListParams listParms)
        {           
            // Returns every item column for the filtered items. With no clause it returns null
            // instead of the full item table.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_item_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 货位
        public DataTable GetPlaceNoSearchFormData(ListParams listParms)
        {
            // Same pattern over the place table: select all columns, append the clause, or return
            // null when there is none.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_place_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }
        #endregion

        //运营调整业务类型转换
        public DataTable GetTransNoSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_sys_sheet_no ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                // Limits the sheet types to the fourteen ids listed, in addition to whatever the
                // caller's clause selects.
                sb.Append(" and sheet_id in ('DI','DO','PI','SO','RI','CS','GI','JO','MI','MO','OO','PD','PT','RO')");
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }

        #region 会员Hash表

        /// <summary>
        /// 读取会员类型的Hashtable
        /// </summary>
        /// <returns>会员类型的Hashtable</returns>
        public Hashtable GetVipTypeHash()
        {
            // Keys are the trimmed type_id and values the trimmed type_name. Hashtable.Add throws
            // on a repeated key, so two ids that differ only by surrounding spaces, such as "01"
            // and "01 ", make the whole call fail.
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_rm_vip_type ");
            DataTable dtTemp = _dbHelper.GetData(sb.ToString());

            Hashtable hsVipType = new Hashtable();
            foreach (DataRow dr in dtTemp.Rows)
            {
                hsVipType.Add(dr["type_id"].ToString().Trim(),dr["type_name"].ToString().Trim());
            }
            return hsVipType;
        }
        #endregion

        #region 客户信息
        /// <summary>
        /// 客户信息
        /// </summary>
        /// <param name="listParms">branch_no门店号 、ptype类型，I进货客户,S供应商,D店间客户，A全部 ，C加盟商客户</param>
        /// <returns></returns>
        public DataTable GetCustomerSearchFormData(ListParams listParms)
        {

            // The doc comment lists the ptype values, but this method adds no condition for them;
            // any such filter has to come from the ListParams clause.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_supcust_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
           
        }

        /// <summary>
        /// 取加盟进销存客户
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetFranCustomerSearchFormData(ListParams listParms)
        {

            // The second half of the UNION ALL needs @supcust_flag and @mbranch_no in
            // ListParams.SqlParms, because no parameters are added here. UNION ALL keeps
            // duplicates, so a supplier that matches both halves appears twice.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_supcust_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);

                // This text is only reached when the first half has a clause, so both halves of
                // the union are built together or not at all.
                sb.Append(" union all ");
                sb.Append("select * FROM t_bd_supcust_info ");
                sb.Append(" where supcust_no in(");
                sb.Append("select supcust_no from t_bd_supcust_branch ");
                sb.Append(" where supcust_flag=@supcust_flag");
                sb.Append(" and branch_no=@mbranch_no)");

                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }

        #endregion

        #region 省市
        public DataTable GetCustomerAreaSearchFormData(ListParams listParms)
        {

            // Same pattern over the supplier area table: append the clause, or return null when
            // there is none.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_supcust_area ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region 品牌查询
        /// <summary>
        /// 品牌查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetBrandNoSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Checks for a user table named t_bd_item_brand. When it is missing, brands come from
            // base codes of type 'PP', aliased to the same three column names so callers see one
            // shape either way.
            bool isCreateBrandFile = _dbHelper.DbObjectExists("t_bd_item_brand", "U");
            if (isCreateBrandFile)
            {
                sb.Append(@"select item_brandno,item_brandname,brand_parent ");
                sb.Append(" FROM t_bd_item_brand ");
            }
            else
            {
                sb.Append(@"select  item_brandno = code_id,item_brandname = code_name,brand_parent = null from t_bd_base_code where type_no='PP' ");
            }
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                if (isCreateBrandFile)
                {
                    sb.Append(whereSql);
                }
                else
                {
                    // The fallback query already has a WHERE, so the clause's WHERE becomes "AND("
                    // and a closing parenthesis is added. ToUpper changes the whole clause: "where
                    // item_brandname like @name" becomes " AND(  ITEM_BRANDNAME LIKE @NAME )".
                    // Every occurrence of WHERE is replaced, not just the first.
                    whereSql = whereSql.ToUpper().Replace("WHERE", " AND( ") + " )";
                    sb.Append(whereSql);
                }
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }

            // Also reached when the clause is empty, whichever brand source was chosen.
            return null;
        }

        public DataTable GetClsPPSearchFormData(ListParams listParms)
        {
            // Builds one list of classes and brands under shared column names, with c_type marking
            // which source each row came from. The caller's clause is written against code_id and
            // code_name and is renamed for each half.
            StringBuilder sb = new StringBuilder();
            string wherestr = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;

            //类别
            sb.Append(@"select code_id = item_clsno,code_name=item_clsname,cls_parent,c_type='类别' ");
            sb.Append(" FROM t_bd_item_cls ");
            wherestr = listParms.GetWhereSentence();
            if (wherestr.Length > 0)
            {
                // Only the exact texts "code_id like" and "code_name like" are renamed. A clause
                // that uses "=" or different spacing keeps the generic names, which the item class
                // table does not have.
                wherestr = wherestr.Replace("code_id like", "item_clsno like");
                wherestr = wherestr.Replace("code_name like", "item_clsname like"); 
                sb.Append(wherestr);
            }

            //判断品牌表是否存在
            bool isCreateBrandFile = _dbHelper.DbObjectExists("t_bd_item_brand", "U");
            //品牌
            if (isCreateBrandFile)
            {
                // UNION, not UNION ALL, so a class row and a brand row that are identical in all
                // four columns collapse into one. Because c_type differs between the halves, that
                // cannot happen across them.
                sb.Append(" union select code_id = item_brandno,code_name=item_brandname,cls_parent = brand_parent,c_type='品牌' ");
                sb.Append(" FROM t_bd_item_brand ");
            }
            else
            {
                // The base-code fallback already has code_id and code_name columns, so no renaming
                // is needed for it; its existing WHERE is extended in the branch below.
                sb.Append(" union select  code_id,code_name,cls_parent = null,c_type='品牌' from t_bd_base_code where type_no='PP' ");
            }
            wherestr = listParms.GetWhereSentence();
            if (wherestr.Length > 0)
            {
                if (isCreateBrandFile)
                {
                    wherestr = wherestr.Replace("code_id like", "item_brandno like");
                    wherestr = wherestr.Replace("code_name like", "item_brandname like");
                    sb.Append(wherestr);
                }
                else
                {
                    // Same WHERE-to-"AND(" rewrite as in GetBrandNoSearchFormData, because the
                    // fallback query carries its own WHERE.
                    wherestr = wherestr.ToUpper().Replace("WHERE", " AND( ") + " )";
                    sb.Append(wherestr);
                }

                // The same SqlParms bind both halves, so each placeholder used in the clause is
                // filled once for the whole statement.
                DataTable resultDt = _dbHelper.GetData(sb.ToString(), sqlparms);
                // Sorting the DefaultView and copying it with ToTable fixes the order in the
                // returned rows. c_type is compared as text, so the two label values decide which
                // group comes first.
                resultDt.DefaultView.Sort = "c_type ASC";
                resultDt = resultDt.DefaultView.ToTable();
                return resultDt;
            }
            // Only reached with an empty clause. The class half built above is then dropped and
            // nothing is queried.
            return null;
         
        }
        #endregion
        #region 门店查询
        /// <summary>
        /// 门店查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetBranchSearchFormData(ListParams listParms)
        {
            // Same pattern over the branch table: append the clause, or return null when there is
            // none.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            sb.Append(" FROM t_bd_branch_info ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 盘点查询
        public DataTable GetCheckNoSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select sheet_no, branch_no,oper_range, check_cls,oper_date,approve_flag,");
            // Turns oper_range into a label: 0 the whole store, 1 a single item, 2 a class,
            // anything else a brand. check_cls_name is just check_cls again, with no lookup.
            sb.Append(@"(case oper_range when '0' then '全场' when '1' then '单品' when '2' then '类别' else '品牌' end ) as oper_range_name,");
            sb.Append(@"check_cls as check_cls_name");
            sb.Append(" from t_im_check_init ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            // Unlike most search methods, an empty clause still runs the query, so all stock-check
            // sheets come back unfiltered.
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return  _dbHelper.GetData(sb.ToString(), sqlparms);
            }
        }

        public DataTable GetCheckNoAppSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select sheet_no, branch_no,oper_range, check_cls,oper_date,approve_flag,");
            sb.Append(@"(case oper_range when '0' then '全场' when '1' then '单品' when '2' then '类别' else '品牌' end ) as oper_range_name,");
            sb.Append(@"check_cls as check_cls_name");
            sb.Append(" from t_im_check_init ");
            // Only unapproved sheets are kept. The caller's clause is joined to this condition
            // below.
            sb.Append(" where  approve_flag ='0'");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                // Replace is case-sensitive, so only an upper-case WHERE becomes AND. The clause
                // then extends the fixed approve_flag condition instead of opening a second WHERE.
                whereSql = whereSql.Replace("WHERE","AND");
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
        }

        public DataTable GetVipListSearchFormData(string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT  t_rm_vip_info.card_id ,t_rm_vip_info.vip_name,t_rm_vip_info.vip_tel,t_rm_vip_info.mobile,t_rm_vip_info.vip_start_date ,t_rm_vip_info.vip_end_date , t_rm_vip_info.consum_amt ,t_rm_vip_info.consum_count ,t_rm_vip_info.residual_amt,t_rm_vip_info.card_no ");
            sb.Append(" FROM t_rm_vip_info,t_rm_vip_type ");
            sb.Append(" WHERE (t_rm_vip_info.card_type = t_rm_vip_type.type_id) and (t_rm_vip_type.saving_flag = '1') and t_rm_vip_info.card_status = '0' ");
            sb.Append(@" and (card_id like @value or card_no like @value) ");
            // Prefix match on card id or card number: "123" becomes "123%". A null value becomes
            // "%", because null + "%" in C# is "%", so it matches every active card whose type has
            // saving_flag '1'.
            return _dbHelper.GetData(sb.ToString(), new SqlParameter("@value", value + "%"));
        }

        public DataTable GetVipStoredListSearchFormData(string value)
        {
            StringBuilder sb = new StringBuilder();
            // Combines active stored-value cards that have no t_rm_vip_stored record with all
            // t_rm_vip_stored records, then GROUP BY removes identical rows. tel_no takes the
            // mobile number and falls back to vip_tel when the mobile is empty or NULL.
            sb.Append(@"SELECT * FROM ( 
                SELECT  t.cust_no,t.ID , t.cust_name,t.tel_no --,branch_no
                FROM ( SELECT t_rm_vip_info.card_id AS ID ,
                        t_rm_vip_info.card_no AS cust_no,
                        t_rm_vip_info.vip_name AS cust_name ,
                        CASE ISNULL(t_rm_vip_info.mobile,'') WHEN ''
                        THEN  ISNULL(t_rm_vip_info.vip_tel,'')
                        ELSE ISNULL(t_rm_vip_info.mobile,'') END AS tel_no 
                        --,branch_no
                    FROM t_rm_vip_info,t_rm_vip_type
                    WHERE ( t_rm_vip_info.card_type = t_rm_vip_type.type_id )
                            AND t_rm_vip_info.card_status = '0'
                            AND t_rm_vip_type.saving_flag = '1'
                            AND t_rm_vip_info.card_id NOT IN (SELECT cust_no FROM t_rm_vip_stored)
                    UNION 
                    SELECT vip_id AS ID,cust_no ,cust_name,tel_no --, branch_no
                    FROM dbo.t_rm_vip_stored) t GROUP BY  t.ID,t.cust_no,t.cust_name, t.tel_no--,t.branch_no
                            ) T$A$$B");
            // One prefix parameter is matched against number, name and phone, and results are
            // ordered by tel_no descending as text.
            sb.Append(@" WHERE cust_no like @value ");
            sb.Append(@" OR cust_name like @value or tel_no like @value ");
            sb.Append(@" order by tel_no desc");
            return _dbHelper.GetData(sb.ToString(), new SqlParameter("@value", value + "%"));
        }

        //添加不带储值标志的查询会员列表
        public DataTable GetAllVipListSearchFormData(string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT  t_rm_vip_info.card_id ,t_rm_vip_info.vip_name ,t_rm_vip_info.vip_start_date ,t_rm_vip_info.vip_end_date , t_rm_vip_info.consum_amt ,t_rm_vip_info.consum_count ,t_rm_vip_info.residual_amt,t_rm_vip_info.card_no ");
            sb.Append(" FROM t_rm_vip_info,t_rm_vip_type ");
            // Drops the saving-flag and card-status conditions of GetVipListSearchFormData. The
            // join still needs a matching t_rm_vip_type row, so cards with an unknown type are
            // left out.
            sb.Append(" WHERE (t_rm_vip_info.card_type = t_rm_vip_type.type_id) ");
            sb.Append(@" and (card_id like @value or card_no like @value) ");
            return _dbHelper.GetData(sb.ToString(), new SqlParameter("@value", value + "%"));
        }

        /// <summary>
        /// 商品订单查询,未进货完毕的订单带回入库单
        /// </summary>
        /// <returns></returns>
        public DataTable GetPOListForPISearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Keeps approved PO/YX orders that are not fully received (status not 2 or 3, or NULL)
            // and whose valid_date is today or later. Style 112 compares yyyymmdd text, so the
            // time of day is ignored.
            sb.Append(@"SELECT order_status=(CASE order_status  WHEN '2' then '全部进货'    WHEN '1' then '部分进货'   ELSE '未进货'   END ),  
	                               sheet_no,
	                               supcust_no,  
	                               sup_name=(select sup_name from t_bd_supcust_info where supcust_no=t_pm_sheet_master.supcust_no ),
	                               oper_date, 
	                               oper_id, 
	                               valid_date,
	                               memo   
                            FROM t_pm_sheet_master  
                            WHERE (approve_flag = '1') 
	                               and (trans_no = 'PO' or trans_no = 'YX') 
                                   and	((order_status<>'2' and order_status<>'3') or order_status is null) 
                                   and  ( convert(char(10),valid_date,112) >= convert(char(10),getdate(),112))
	                            --   and (branch_no in (select branch_no from t_bd_branch_info where trade_type = '5')) 
	                               ");

            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                // The fixed query has its own WHERE, so the clause's upper-case WHERE is changed
                // to AND.
                whereSql = whereSql.Replace("WHERE", "AND");
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            // With no clause the query runs without parameters, listing every open, valid order.
            return _dbHelper.GetData(sb.ToString());
        }
        /// <summary>
        /// 商品销售订单查询，(营利店)
        /// </summary>
        /// <returns></returns>
        public DataTable GetSSListForSOSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Same shape for approved sales orders of type 'SS' in t_wm_sheet_master. oper_name
            // takes the first matching operator through TOP 1.
            sb.Append(@"SELECT order_status=(CASE order_status  WHEN '2' then '全部销售'  WHEN '1' then '部分销售'   ELSE '未销售'   END ),  
	                               sheet_no, 
	                               supcust_no,sup_name=(select sup_name from t_bd_supcust_info where supcust_no=t_wm_sheet_master.supcust_no ),
	                               order_man, 
	                               oper_name=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.order_man),
	                               oper_date, 
	                               oper_id, 
	                               valid_date   
                            FROM   t_wm_sheet_master  
                            WHERE (approve_flag = '1') 
	                              and (trans_no = 'SS') 
                                  and ((order_status<>'2' and order_status<>'3') or order_status is null) 
	                              --and branch_no in(select branch_no from t_bd_branch_info where trade_type='5') 
	                               ");

            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                whereSql = whereSql.Replace("WHERE", "AND");
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            return _dbHelper.GetData(sb.ToString());
        }
        /// <summary>
        /// 商品销售订单查询，(商场方)
        /// </summary>
        /// <returns></returns>
        public DataTable GetCHSelectCH(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Same query as GetSSListForSOSearchFormData, but over t_shd_sheet_master with
            // trans_no 'CH'.
            sb.Append(@"SELECT order_status=(CASE order_status  WHEN '2' then '全部销售'  WHEN '1' then '部分销售'   ELSE '未销售'   END ),  
	                               sheet_no, 
	                               supcust_no,sup_name=(select sup_name from t_bd_supcust_info where supcust_no=t_shd_sheet_master.supcust_no ),
	                               order_man, 
	                               oper_name=(select top 1 oper_name from t_sys_operator where oper_id=t_shd_sheet_master.order_man),
	                               oper_date, 
	                               oper_id, 
	                               valid_date   
                            FROM   t_shd_sheet_master  
                            WHERE (approve_flag = '1') 
	                              and (trans_no = 'CH') 
                                  and ((order_status<>'2' and order_status<>'3') or order_status is null) 
	                               
	                               ");

            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                whereSql = whereSql.Replace("WHERE", "AND");
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            return _dbHelper.GetData(sb.ToString());
        }

        /// <summary>
        /// 商品销售订单查询
        /// </summary>
        /// <returns></returns>
        public DataTable GetSOListForSSSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Keeps only approved 'SO' sheets whose order_status is exactly '0'. A NULL status is
            // not included, unlike the PO and SS queries. The operator name comes from
            // dbo.fn_get_oper_name.
            sb.Append(@"SELECT sheet_no, 
	                               supcust_no,sup_name=(select sup_name from t_bd_supcust_info where supcust_no=t_wm_sheet_master.supcust_no ),
	                               order_man, 
	                               oper_name=dbo.fn_get_oper_name(t_wm_sheet_master.order_man),
	                               oper_date, 
	                               oper_id, 
	                               valid_date   
                            FROM   t_wm_sheet_master  
                            WHERE (approve_flag = '1') 
	                              and (trans_no = 'SO') 
	                              and  order_status='0' 
	                               ");

            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                whereSql = whereSql.Replace("WHERE", "AND");
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            return _dbHelper.GetData(sb.ToString());
        }
        #endregion

        #region 操作员查询
        public DataTable GetOpertorSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append(" FROM t_sys_operator ");
            // The clause is lower-cased before the rewrites below, so the search strings can be
            // lower case. Lower-casing an empty string leaves it empty, so the length test still
            // sees no clause.
            String whereSql = listParms.GetWhereSentence().ToLower();
            // Adds one opening parenthesis before the oper_id condition and one closing
            // parenthesis after the oper_name condition, so the count stays balanced and those two
            // conditions are grouped together. If the text does not match exactly, neither
            // replacement happens.
            whereSql = whereSql.Replace("where ( oper_id", "where (( oper_id");
            whereSql = whereSql.Replace("oper_name like @oper_name", "oper_name like @oper_name) ");
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                return _dbHelper.GetData(sb.ToString(), sqlparms);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 取2级区块
        public DataTable GetBranchAreaSearchFormData(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select * ");
            // Fixes the area level to codes two characters long. Unlike most search methods this
            // one never returns null: with no clause it lists every two-character area.
            sb.Append(" FROM t_bd_branch_area where LEN(branch_clsno) = 2 ");
            String whereSql = listParms.GetWhereSentence();
            SqlParameter[] sqlparms = listParms.SqlParms;
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
            }
            return _dbHelper.GetData(sb.ToString(), sqlparms);
        }
        #endregion

        #region 门店查询
        public DataTable GetBranchList(string branch_clsno)
        {
            StringBuilder sb = new StringBuilder();
            // branch_clsno is matched as a prefix, so "01" becomes "01%". Branch numbers exactly
            // three characters long are excluded.
            sb.Append("select branch_no,branch_name from t_bd_branch_info where branch_clsno like @branch_clsno and len(branch_no)!=3 and ");
            // Also drops any branch whose first three characters are the number of a branch with
            // trade_type '2'.
            sb.Append("not exists (select 1 from t_bd_branch_info a where a.branch_no = left(t_bd_branch_info.branch_no,3) and a.trade_type = '2')");
            return _dbHelper.GetData(sb.ToString(), new SqlParameter("@branch_clsno", branch_clsno + "%"));
        }

        /// <summary>
        /// 调出查询数据
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetBranchListToAO(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Starts from branches whose trade_type is not 5 and whose zbtg_flag is '0'. The
            // clause below is appended with its WHERE turned into AND.
            sb.Append("select *  FROM t_bd_branch_info where trade_type <> 5 and zbtg_flag='0' ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE","AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }

        public DataTable GetBranchListToDY(ListParams listParms)
        {
            return null;
        }

        public DataTable GetBranchListToDO(ListParams listParms)
        {
            return null;
        }

        public DataTable GetBranchListToDI(ListParams listParms)
        {
            return null;
        }
        #endregion

        #region 店间调入查询

        public DataTable GetDISelectDOSheetNO(ListParams listParms, string AreaNo)
        {
            return null;
        }
        #endregion

        #region 加盟商配货出库查询
        public DataTable GetDOSelectAPSheetNO(ListParams listParms)
        {
            return null;
        }
        #endregion

        #region 查询进货单出库单位信息
        public DataTable GetDOSelectPISheetNO(ListParams listParms)
        {
            // Reads the quit_oneoff setting of branch '000', defaulting to "0". Only the value "1"
            // turns on the exclusion below.
            Boolean quit_oneoff = GetSysParm("000", "quit_oneoff", "0") == "1" ? true : false;
            StringBuilder sb = new StringBuilder();
            sb.Append("select t_pm_sheet_master.*,");
            // The branch name and the three operator names are looked up row by row; a missing
            // match gives NULL in that column.
            sb.Append("(select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_pm_sheet_master.branch_no) as branch_name,");
            sb.Append("(select oper_name from t_sys_operator where t_sys_operator.oper_id = t_pm_sheet_master.oper_id) as oper_name,");
            sb.Append("(select oper_name from t_sys_operator where t_sys_operator.oper_id = t_pm_sheet_master.order_man) as order_name,");
            sb.Append("(select oper_name from t_sys_operator where t_sys_operator.oper_id = t_pm_sheet_master.confirm_man) as confirm_name ");
            sb.Append(" from t_pm_sheet_master where approve_flag='1' and trans_no = 'PI' ");
            if (quit_oneoff)
            {
                // Drops PI sheets that already appear as the voucher_no of an 'RO' sheet; empty or
                // NULL voucher numbers are ignored in that check.
                sb.Append(" and sheet_no not in (select voucher_no from t_pm_sheet_master where trans_no='RO' and isnull(voucher_no,'')!='') ");
            }
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);
        }
        #endregion

        #region 店进店退查询
        public DataTable GetDOSelectDYSheetNO(ListParams listParms)
        {
            return null;
        }
        #endregion

        #region 退仓查询
        public DataTable GetROSelectDISheetNO(ListParams listParms)
        {
            return null;
        }
        #endregion

        #region 盘盈亏查询
        public DataTable GetDOSelectMDSheetNO(ListParams listParms)
        {
            return null;
        }

        #endregion

        #region 获取基本代码
        public DataTable GetBaseCode(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // "where 1=1" lets the clause always be appended with its WHERE turned into AND,
            // whether or not it is empty.
            sb.Append(" select * from t_bd_base_code where 1=1 ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE","AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region 产地
        public DataTable GetSaleWay(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Same "1=1" pattern over t_bd_supcust_saleway.
            sb.Append(" select * from t_bd_supcust_saleway where 1=1 ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region 获取系统参数表默认数据
        public DataTable GetSysDefaultParam(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Counts parameter rows for each branch, skipping branch '000' and keeping branch
            // numbers six characters long after the left trim. The branch name comes from
            // dbo.fn_get_branch_name on the grouped branch_no.
            sb.Append(@" select count(1) as num ,dbo.fn_get_branch_name(branch_no) as branch_name,branch_no
                             from t_sys_system where branch_no <>'000' and len(ltrim(t_sys_system.branch_no)) = 6  ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            // GROUP BY comes after the caller's conditions, so the clause must only filter rows
            // and must not add ordering or grouping of its own.
            sb.Append(" group by branch_no ");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region POS参数表
        public DataTable GetSysDefaultPOSParam(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Same count as GetSysDefaultParam, but for branch numbers four characters long,
            // joined to t_sys_pos_status by posid. The display name is that row's hostname, and
            // NULL when there is no status row.
            sb.Append(@"  select count(1) as num ,t_sys_pos_status.hostname as branch_name,t_sys_system.branch_no
                               from t_sys_system left join t_sys_pos_status on(t_sys_pos_status.posid = t_sys_system.branch_no) 
                               where t_sys_system.branch_no <>'000'  and len(ltrim(t_sys_system.branch_no)) = 4 ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            sb.Append(" group by t_sys_pos_status.hostname,t_sys_system.branch_no ");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);
        }
        #endregion

        #region 会员卡系统

        public DataTable GetVipSch(string columName, string value)
        {
            // columName is placed into the SQL text several times. The column is returned twice
            // (the second copy as tempother) for active cards, with empty values dropped and the
            // card type limited to types whose item_flag is '1'.
            string strSql = string.Format("select {0},{0} as tempother from t_rm_vip_info where isnull({0},'')!='' and card_type in (select type_id from t_rm_vip_type where item_flag='1') and card_status='0' ",columName);
            if (_dbHelper.ColumnExists("t_rm_vip_type", "item_flag") == false)
            {
                // With no item_flag column, the condition becomes item_flag='1' rewritten to
                // 1='1', which SQL Server evaluates as true, so every card type qualifies.
                strSql = strSql.Replace("item_flag","1");
            }
            if (!string.IsNullOrEmpty(value))
            {
                // Any column whose name contains "date" is compared by day: style 121 to
                // varchar(10) keeps yyyy-mm-dd, and converting back drops the time. @value must
                // therefore be convertible to a datetime.
                if (columName.Contains("date"))
                {
                    strSql += string.Format(" and convert(datetime, convert(varchar(10),{0},121))=@value ", columName);
                }
                else
	            {
                    // The LIKE uses the value as given. No wildcard is added, so callers who want
                    // a partial match must include % themselves.
                    strSql += string.Format(" and {0} like @value ", columName);
	            }
            }
            strSql += string.Format(" order by {0} ",columName);
            // @value is bound even when the filter was skipped. A null value goes through NewParm
            // and is sent as ''.
            return _dbHelper.GetData(strSql, NewParm("@value", value));
        }

        #endregion

        #region 会员卡

        public DataTable GetVipType(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Adds three pseudo-types to the real ones: '无', 'Y' for all members and 'N' for
            // non-members. Wrapping the union as "a" lets the caller's WHERE filter all of them by
            // type_id or type_name.
            sb.Append("select type_id,type_name from (select type_id,type_name from t_rm_vip_type union select '无', '无' union select 'Y','所有会员' union select 'N','非会员') a  ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        

        #endregion

        #region 促销单号数据集
        public DataTable GetPromPlan(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select plan_no,plan_name,plan_memo from t_pub_plan_master ");
            // Keeps plans whose approve_flag is '1' or '2'. It is joined with "and" after a caller
            // clause, or becomes the WHERE itself when there is none.
            String sqlwhere = " approve_flag in ( '1', '2')";
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                sb.Append(" and " + sqlwhere);
            }
            else
            {
                sb.Append(" where " + sqlwhere);
            }
            // plan_no is ordered as text, so the newest numbers come first only while all plan
            // numbers share one format and length.
            sb.Append(" order by plan_no desc");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }

        /// <summary>
        /// 已审核且未过期的促销方案
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetPromFPlan(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select plan_no,plan_name,plan_memo from t_pub_plan_master ");
            // Keeps approved plans whose end_date is still in the future by the server clock and
            // whose rule_no starts with M or F.
            String sqlwhere = " approve_flag = '1' and getdate() < end_date and (rule_no like 'M%' or rule_no like 'F%') ";
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                sb.Append(" and " + sqlwhere);
            }
            else
            {
                sb.Append(" where " + sqlwhere);
            } 
            sb.Append(" order by plan_no desc");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }

        #endregion

        #region 促销供应商数据集
        public DataTable GetPromSupply(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select supcust_no,sup_name from t_bd_supcust_info ");
            String whereSql = listParms.GetWhereSentence();
            // Like GetPromPlan, the fixed supplier conditions either follow the caller's clause
            // after "and" or become the WHERE themselves.
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
                sb.Append(@" and ");
            }
            else
            {
                sb.Append(@" where ");
            }
            // Keeps suppliers (flag 'S') whose pay_flag and order_flag are both '0', ordered by
            // supplier number.
            sb.Append(" supcust_flag='S' ");
            sb.Append(" and pay_flag = '0' and order_flag = '0' ");
            sb.Append(" order by supcust_no");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region 促销规格数据集
        public DataTable GetPromSpec(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();

            // Rule numbers get a '^' prefix. DL, DM and DA are dropped from the rule table; DL and
            // DM come back with fixed descriptions and DA does not. v_prom_spec rows are added
            // unchanged. UNION removes exact duplicates.
            sb.Append(@"select spec_id,spec_name from (select '^' + rule_no  as spec_id,rule_describe as spec_name from t_pub_plan_rule where rule_no not in('DL','DM','DA') 
                            union select '^DL','任选折'
                            union select '^DM','买满多少金额打折' 
                            union select spec_id,spec_name from v_prom_spec ) a");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql);
            }
            sb.Append(" order by spec_id desc");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region 活动的门店范围
        public DataTable GetPromBranchList(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // When the stored procedure exists, it decides the branch range. GetProcSentence
            // supplies its argument text after the procedure name.
            if (_dbHelper.DbObjectExists("pr_pub_prom_branch", "P"))
            {
                sb.Append(@" exec pr_pub_prom_branch  ");
                String whereSql = listParms.GetProcSentence();
                if (whereSql.Length > 0)
                {
                    sb.Append(whereSql);
                }
                SqlParameter[] sqlparms = listParms.SqlParms;
                return _dbHelper.GetData(sb.ToString(), sqlparms, false);
            }

            // The fallback reads the first ListParams entry as the branch number. An empty
            // ListParms throws here.
            string strBranchNo = listParms.ListParms[0].Value.ToString().Trim();
            // "00" and "000" mean every branch, listed with no condition.
            if ( strBranchNo == "00" ||strBranchNo=="000")
            {
                sb.Append(@"select branch_no,branch_name,cls_flag='0' from t_bd_branch_info");
            }
            else
            {
                // The prefix length is the length of the given number: "0103" compares
                // left(branch_no,4) with '0103'. An empty number falls back to length 2 and is
                // compared with an empty string.
                int iLeftLen = Convert.ToInt16(strBranchNo.Length);
                if (iLeftLen <= 0)
                {
                    iLeftLen = 2;
                }
                sb.Append(@"select branch_no,branch_name,cls_flag='0' from t_bd_branch_info where left(branch_no,"+iLeftLen.ToString()+")=@branch_no");
            }
            return _dbHelper.GetData(sb.ToString(), NewParm("@branch_no", strBranchNo));

        }
        #endregion

        #region 当前门店名称
        public string GetBranchName(string branch_no)
        {
            string strSql = "select branch_name from t_bd_branch_info where branch_no=@branch_no";
            // Returns the branch name from a single-value query, passed through the SISString
            // helpers; an unknown branch gives whatever those helpers make of a missing value.
            return SISString.Str2Str(SISString.TryStr(_dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@branch_no", branch_no) })));
        }
        #endregion

        #region 经营类别查询
        public DataTable GetGiftType(ListParams listParms)
        {
            // The one-argument GetSysParm returns "0" when the setting is missing, so only a
            // stored "1" selects the gift-type table path.
            if (GetSysParm("use_Pub_GiftInterface") == "1")
            {
                if (_dbHelper.DbObjectExists("t_pub_gift_type", "U"))
                {
                    System.Text.StringBuilder strSql = new System.Text.StringBuilder();
                    // The type_flag labels are: 0 general voucher, 1 class voucher, 2 brand
                    // voucher, 3 single-item voucher, 4 counted service item, and any other code
                    // shown as is. gift_type '0' is a cash voucher and anything else a discount
                    // voucher.
                    strSql.Append(@" SELECT gift_type = gift_type_id,   
                                 gift_type_name = gift_type_name+'['+gift_type_id+']',   
                                 type_flag = (case type_flag 
                                               when '0' then '通用券'
                                               when '1' then '品类券' 
                                               when '2' then '品牌券'
                                               when '3' then '单品券'
                                               when '4' then '计次项目'
                                               else type_flag end),   
		                         gift_type2 = (case when gift_type='0' then '代金券' else '折扣券' end) 
                                 FROM t_pub_gift_type
                                 where (@gift_type ='' or (@gift_type <>'' and (charindex(gift_type_id,@gift_type)>0 or gift_type_id like @gift_type or gift_type_name like @gift_type)))
                                 order by gift_type_id asc   ");
                    string whereSql = listParms.GetWhereSentence();
                    SqlParameter[] sqlParms = listParms.SqlParms;
                    // The SQL uses @gift_type directly and does not append the ListParams clause,
                    // so SqlParms must contain @gift_type. An empty @gift_type returns all types;
                    // otherwise a type matches if its id appears inside @gift_type or its id or
                    // name matches it with LIKE.
                    return _dbHelper.GetData(strSql.ToString(), sqlParms, false);
                }
                else
                {
                    // With the toggle on but no t_pub_gift_type table, it returns one row of empty
                    // strings instead of null.
                    return new DataTable()
                    {
                        Columns =
                        { 
                            { "gift_type_id", typeof(String) },
                            { "gift_type_name", typeof(String) },
                            { "type_flag", typeof(String) }
                        },
                        Rows = 
                        {
                            new object[] { "", "", ""}
                          }
                    };
                }
            }
            else
            {

                System.Text.StringBuilder strSql = new System.Text.StringBuilder();
                // With the toggle off, types come from the stored procedure when it exists, called
                // with the argument text from GetProcSentence.
                if (_dbHelper.DbObjectExists("pr_pub_prom_gifttype", "P"))
                {
                    strSql.Append(@" exec pr_pub_prom_gifttype  ");
                    String whereSql = listParms.GetProcSentence();
                    if (whereSql.Length > 0)
                    {
                        strSql.Append(whereSql);
                    }
                    SqlParameter[] sqlparms = listParms.SqlParms;
                    return _dbHelper.GetData(strSql.ToString(), sqlparms, false);
                }
                else
                {
                    // Same one-row placeholder as above, used when the procedure is missing.
                    return new DataTable()
                    {
                        Columns =
                        { 
                            { "gift_type_id", typeof(String) },
                            { "gift_type_name", typeof(String) },
                            { "type_flag", typeof(String) }
                        },
                        Rows = 
                        {
                            new object[] { "", "", ""}
                          }
                    };
                }
            }
        }
        #endregion

        #region 礼品
        /// <summary>
        /// 礼品
        /// </summary>
        /// <returns></returns>
        public DataTable GetGiftClass(ListParams listParms)
        {
            StringBuilder sb = new StringBuilder();
            // Same "1=1" pattern over gift classes, returning only id and name.
            sb.Append(" select gift_class_id,gift_class_name from t_pub_gift_class where 1=1 ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        #endregion

        #region 公共礼品
        /// <summary>
        /// 公共礼品
        /// </summary>
        /// <returns></returns>
        public DataTable GetPubGiftType(ListParams listParms)
        {
            StringBuilder strSql = new StringBuilder();
            // Same labels as the table path of GetGiftType, but with no toggle or existence check,
            // and filtered by the caller's clause with its WHERE turned into AND.
            strSql.Append(@"  SELECT gift_type = gift_type_id,   
                              gift_type_name = gift_type_name+'['+gift_type_id+']',   
                              type_flag = (case type_flag 
                               when '0' then '通用券'
                               when '1' then '品类券' 
                               when '2' then '品牌券'
                               when '3' then '单品券'
                               when '4' then '计次项目'
                               else type_flag end),   
		                      gift_type2 = (case when gift_type='0' then '代金券' else '折扣券' end) 
                             FROM t_pub_gift_type
                             WHERE 1=1 ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                strSql.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                strSql.Append(whereSql);
            }
            SqlParameter[] sqlParms = listParms.SqlParms;
            return _dbHelper.GetData(strSql.ToString(), sqlParms);

        }
        #endregion 


        #region 单据对应的门店代要货单单号
        public string GetSheetMDNo(string sheetNo)
        {
            string sheetMDNo = string.Empty;
            // Follows the DI sheet's voucher_no to every MD sheet with the same voucher_no. DI
            // sheets with an empty or NULL voucher number give no result.
            string sql = "select sheet_no from t_im_sheet_master where trans_no='MD' and voucher_no in (select voucher_no from t_im_sheet_master where trans_no='DI' and ISNULL(voucher_no,'')<>''  and sheet_no=@sheet_no) ";
            DataTable tblTemp = _dbHelper.GetData(sql, NewParm("@sheet_no", sheetNo));
            if (tblTemp != null)
            {
                foreach (DataRow dr in tblTemp.Rows)
                {
                    // Each number is followed by a comma, so two matches give "MD-a,MD-b," with a
                    // trailing comma, and no match gives an empty string.
                    sheetMDNo += string.Format("{0},", dr[0].ToString());
                }
            }

            return sheetMDNo;
        }
        #endregion


        #region QHT
        public DataTable GetSysOper()
        {

            // Lists operators whose status is '正常' (normal), by id, without any ListParams filter.
            string strSQL = "SELECT oper_id, oper_name FROM t_sys_operator WHERE oper_status = '正常' ORDER BY oper_id";
            return _dbHelper.GetData(strSQL);
        }

        public DataTable GetVipInfo(ListParams listParms)
        {
            StringBuilder strSQL = new StringBuilder();

            // TOP 100 with no ORDER BY, so for a broad filter SQL Server chooses which hundred
            // members come back.
            strSQL.Append("SELECT top 100 card_id, vip_name, vip_tel, mobile, vip_rem FROM t_rm_vip_info ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                strSQL.Append(whereSql);
            }
            return _dbHelper.GetData(strSQL.ToString(), listParms.SqlParms);

        }

        public DataTable GetSaleTaskVipInfo(string sheetNo, string saleId, string filter)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(@"SELECT a.card_id, b.vip_name, b.vip_tel, b.mobile, b.vip_rem
FROM t_rm_task_detail a
INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
WHERE a.sale_id = @sale_id
AND a.sheet_no = @sheet_no
AND b.card_status = '0'
AND (a.card_id LIKE @filter
OR b.vip_name LIKE @filter
OR b.vip_tel LIKE @filter
OR b.mobile LIKE @filter
OR b.vip_rem LIKE @filter)");

            // @filter gets % on both sides, so a match anywhere in the card id, name, phone,
            // mobile or remark counts. A null filter becomes "%%", which matches any non-NULL
            // value.
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@sheet_no",sheetNo),
                new SqlParameter("@sale_id",saleId),
                new SqlParameter("@filter","%"+filter+"%")
            };

            return _dbHelper.GetData(strSQL.ToString(), paras);

        }

        public DataTable GetTaskInfo(ListParams listParms)
        {
            StringBuilder strSQL = new StringBuilder();

            // Returns all task columns, filtered by the caller's clause; with no clause every task
            // row comes back.
            strSQL.Append("SELECT * FROM t_rm_task_master ");
            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                strSQL.Append(whereSql);
            }
            return _dbHelper.GetData(strSQL.ToString(), listParms.SqlParms);

        }
        #endregion

        #region 服务器时间
        public DateTime GetServerTime()
        {
            // Starts from the local clock, which is only kept when the query returns DBNull.
            // Convert.ToDateTime turns a null object into DateTime.MinValue.
            DateTime dt = DateTime.Now;
            string sqlstring = "SELECT GETDATE()";
            object o = _dbHelper.GetSingle(sqlstring);
            if (o != DBNull.Value)
                dt = Convert.ToDateTime(o);

            return dt;
        }

        #endregion

        #region 取系统参数

        public Hashtable GetSysParm(string branchNo, Hashtable hashTableWithDefaultValue)
        {
            System.Text.StringBuilder parm = new System.Text.StringBuilder();
            List<SqlParameter> sqlParms = new List<SqlParameter>();

            // Builds one placeholder per key, @sys_var_id_0, @sys_var_id_1 and so on.
            // sqlParms.Count is read before the Add, so the number in the text and in the
            // parameter name agree.
            foreach (string key in hashTableWithDefaultValue.Keys)
            {
                parm.AppendFormat("@sys_var_id_{0},", sqlParms.Count);
                sqlParms.Add(NewParm("@sys_var_id_" + sqlParms.Count.ToString(), key));
            }
            // An empty Hashtable leaves parm empty, so this index is -1 and throws before any
            // query runs.
            if (parm[parm.Length - 1].ToString() == ",")
            {
                parm = parm.Remove(parm.Length - 1, 1);
            }

            StringBuilder sb = new StringBuilder();
            // Ids are lower-cased in SQL and values trimmed. vch_file is also read for the two key
            // entries handled below.
            sb.Append("select lower(sys_var_id) as sys_var_id,ltrim(rtrim(sys_var_value)) as sys_var_value,vch_file ");
            sb.Append("from t_sys_system  ");
            sb.AppendFormat(" where branch_no =@branch_no and sys_var_id in ({0})  ", parm.ToString());
            sqlParms.Add(NewParm("@branch_no", branchNo));

            DataTable sqlobj = _dbHelper.GetData(sb.ToString(), sqlParms.ToArray());
            string smkey = string.Empty;
            try
            {
                // For each row, finds the key that matches it case-insensitively and overwrites
                // that key's value. Keys with no row keep the default the caller put in.
                foreach (DataRow row in sqlobj.Rows)
                {
                    smkey = SISString.TryStr(row["sys_var_id"]).Trim().ToLower();

                    foreach (string key in hashTableWithDefaultValue.Keys)
                    {
                        if (SISString.TryStr(key).ToLower() == smkey)
                        {
                            // For these two ids the value comes from vch_file instead of
                            // sys_var_value.
                            if (smkey == "alipay_key" || smkey == "alipay_public_key")
                            {
                                hashTableWithDefaultValue[key] = SISString.TryStr(row["vch_file"]);
                                // The break is needed as well as being a shortcut: assigning
                                // through the indexer changes the Hashtable's version, so moving
                                // on through Keys would throw.
                                break;
                            }
                            hashTableWithDefaultValue[key] = SISString.TryStr(row["sys_var_value"]);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // The caller's own Hashtable is changed in place and returned, not a copy.
            return hashTableWithDefaultValue;
        }

        /// <summary>
        /// 获取多个参数值。
        /// 若数组中只有一个参数，则相当于调用另外一个重载呢
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="varId"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public Dictionary<String, String> GetSysParm(string branchNo, string[] varId, string[] defaultValue)
        {
            SpContext context = SpContext.GetMcContext();

            Dictionary<String, String> Arg_result = new Dictionary<string, string>();

            StringBuilder sb = new StringBuilder();
            sb.Append("select sys_var_id,ltrim(rtrim(sys_var_value)) as sys_var_value ");
            sb.Append("  from t_sys_system ");
            sb.Append(" where sys_var_id in ({0}) ");

            // An empty id array is rejected before any query. So is an array whose length differs
            // from the defaults array, because defaults are matched to ids by position.
            if (varId.Length <= 0)
            {
                throw new Exception("系统参数未配置！");
            }
            if (varId.Length != defaultValue.Length)
            {
                throw new Exception("系统参数和默认值数量不一致，请配置！");
            }
            string filter = string.Empty;
            // Builds "@sys_var_id_0,@sys_var_id_1,…" and then drops the final comma; it is put
            // into the {0} of the SQL text by string.Format below.
            for (int i = 0; i < varId.Length; i++)
            {
                filter += "@sys_var_id_" + i.ToString() + ",";
            }
            filter = filter.Substring(0, filter.Length - 1);
            bool brandFlag = false; 
            // The branch filter is used only when t_sys_system has a branch_no column and the
            // current product id is not found in the slash-separated list. IndexOf searches a
            // lower-case string, so an upper-case id is not found, and an empty id is found at
            // position 0.
            if (_dbHelper.ColumnExists("t_sys_system", "branch_no"))
            {
                if (context.SParam != null && "/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(context.SParam.ProductId) >= 0)
                {
                    brandFlag = false;
                }
                else
                {
                    brandFlag = true;
                }
            }
            SqlParameter[] param = null;
            if (brandFlag == true)
            {
                // One extra slot is kept for @branch_no when the branch filter applies.
                param = new SqlParameter[varId.Length + 1];
            }
            else
            {
                param = new SqlParameter[varId.Length];
            }

            for (int i = 0; i < varId.Length; i++)
            {
                // Each id is trimmed and sent as varchar(30); the parameter Size truncates longer
                // ids.
                param[i] = new SqlParameter("@sys_var_id_" + i.ToString(), SqlDbType.VarChar, 30);
                param[i].Value = SISString.TryStr(varId[i]).Trim();
            }
            if (brandFlag == true)
            {
                sb.Append(" and branch_no = @branch_no ");
                param[varId.Length] = new SqlParameter("@branch_no", SqlDbType.VarChar, 6);
                param[varId.Length].Value = SISString.TryStr(branchNo).Trim();
            }

            // The SQL contains no braces other than {0}, so string.Format only inserts the
            // placeholder list.
            DataTable dt = _dbHelper.GetData(string.Format(sb.ToString(), filter), param);

            foreach (DataRow row in dt.Rows)
            {
                // Dictionary.Add throws on a repeated id. Without the branch filter, two branches
                // storing the same id would make the call fail.
                Arg_result.Add(SISString.TryStr(row["sys_var_id"]).ToLower().Trim(), SISString.TryStr(row["sys_var_value"]).Trim());
            }

            // Ids with no row get their default at the same position. Keys are lower-cased and
            // trimmed, so callers must look values up in lower case.
            for (int i = 0; i < varId.Length; i++)
            {
                if (!Arg_result.ContainsKey(SISString.TryStr(varId[i]).ToLower().Trim()))
                {
                    Arg_result.Add(SISString.TryStr(varId[i]).ToLower().Trim(), SISString.TryStr(defaultValue[i]).Trim());
                }
            }
            return Arg_result;
        }

        private string GetSysParm(string branchNo, string varId)
        {
            StringBuilder sb = new StringBuilder();
            object sqlobj = null;
            // Uses the branch filter only when the column exists; older layouts without it fall
            // back to matching on the id alone.
            if (_dbHelper.ColumnExists("t_sys_system", "branch_no"))
            {
                sb.Append("select ltrim(rtrim(sys_var_value))  ");
                sb.Append("  from t_sys_system ");
                sb.Append(" where branch_no = @branch_no and sys_var_id=@sys_var_id ");
                SqlParameter[] param = new SqlParameter[]
                {
                    new SqlParameter("@sys_var_id",SqlDbType.VarChar,30),
                    new SqlParameter("@branch_no",SqlDbType.VarChar,6)
                };
                param[0].Value = varId;
                param[1].Value = branchNo;

                sqlobj = _dbHelper.GetSingle(sb.ToString(), param);

            }
            else
            {
                sb.Append("select ltrim(rtrim(sys_var_value))  ");
                sb.Append("  from t_sys_system ");
                sb.Append(" where sys_var_id=@sys_var_id ");
                SqlParameter[] param = new SqlParameter[]
                {
                    new SqlParameter("@sys_var_id",SqlDbType.VarChar,30)
                };
                param[0].Value = varId;

                sqlobj = _dbHelper.GetSingle(sb.ToString(), param);
            }

            // No row gives an empty string. A NULL value reaches this point as DBNull, whose
            // ToString is also empty.
            if (sqlobj != null)
                return sqlobj.ToString();
            else
                return string.Empty;
        }

        public string GetSysParm(string varId)
        {
            StringBuilder sb = new StringBuilder();
            // TOP 1 across all branches with no ORDER BY, so when several branches store the id,
            // SQL Server decides whose value is read.
            sb.Append("select top 1 ltrim(rtrim(sys_var_value)) from t_sys_system where sys_var_id=@sys_var_id ");
            object sqlobj = _dbHelper.GetSingle(sb.ToString(), new SqlParameter[] { NewParm("@sys_var_id", varId) });
            // A missing setting reads as "0", unlike the private overload, which returns an empty
            // string.
            if (sqlobj != null)
                return sqlobj.ToString();
            else
                return "0";
        }

        public string GetSysParm(string branchNo, string varId, string defaultValue)
        {
            // An empty string also gets the default, so a setting stored as '' cannot be told
            // apart from a missing one.
            string retValue = GetSysParm(branchNo, varId);
            if (String.IsNullOrEmpty(retValue))
                return defaultValue;

            return retValue;
        }

        public string GetSysParmForAlipay2(string varId)
        {
            StringBuilder sb = new StringBuilder();
            // Same lookup as GetSysParm(varId), but returns the trimmed vch_file column, and "0"
            // when there is no row.
            sb.Append("select ltrim(rtrim(vch_file)) from t_sys_system where sys_var_id=@sys_var_id ");
            object sqlobj = _dbHelper.GetSingle(sb.ToString(), new SqlParameter[] { NewParm("@sys_var_id", varId) });
            if (sqlobj != null)
                return sqlobj.ToString();
            else
                return "0";
        }
        public string GetSysParmForMemo(string varId)
        {

            StringBuilder sb = new StringBuilder();
            // Returns the trimmed memo column for the id, and an empty string when there is no
            // row.
            sb.Append("select ltrim(rtrim(memo)) from t_sys_system where sys_var_id=@sys_var_id ");
            object sqlobj = _dbHelper.GetSingle(sb.ToString(), new SqlParameter[] { NewParm("@sys_var_id", varId) });
            if (sqlobj != null)
                return sqlobj.ToString();
            else
                return "";
        }

        public bool SetSysParm(string branchNo, string varId, string varValue)
        {
            try
            {
                // The Size limits (40 for the id, 80 for the value, 6 for the branch) make
                // SqlParameter cut longer values instead of failing.
                SqlParameter[] param = new SqlParameter[]
                {
                    new SqlParameter("@sys_var_id",SqlDbType.VarChar,40),
                    new SqlParameter("@sys_var_value",SqlDbType.VarChar,80),
                    new SqlParameter("@sys_var_name",SqlDbType.VarChar,40),
                    new SqlParameter("@branch_no",SqlDbType.VarChar,6)
                };
                param[0].Value = varId;
                param[1].Value = varValue;
                param[2].Value = varId;
                param[3].Value = branchNo;

                // Inserts the row for this branch if missing, otherwise updates its value. The
                // insert uses the id as the row's display name.
                string strSql = @" if not exists(SELECT sys_var_id FROM t_sys_system where branch_no = @branch_no and sys_var_id =@sys_var_id) 
                                        Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name,branch_no) values (@sys_var_id, @sys_var_value,@sys_var_id,@branch_no) 
                                   else
                                        Update t_sys_system set sys_var_value = @sys_var_value where branch_no = @branch_no and sys_var_id = @sys_var_id ";

                // True when the batch reports at least one affected row, as either branch of the
                // IF does when it runs.
                return _dbHelper.ExecuteSql(strSql, param) > 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetSysParm(string varId, string varValue)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[]
                {
                    new SqlParameter("@sys_var_id",SqlDbType.VarChar,40),
                    new SqlParameter("@sys_var_value",SqlDbType.VarChar,80),
                    new SqlParameter("@sys_var_name",SqlDbType.VarChar,40)
                };
                param[0].Value = varId;
                param[1].Value = varValue;
                param[2].Value = varId;
                // Without a branch, the update changes the value for every branch that has this
                // id. A new row is inserted without a branch_no.
                string strSql = @" if  exists(SELECT sys_var_id FROM t_sys_system where  sys_var_id =@sys_var_id) 
                                       Update t_sys_system set sys_var_value = @sys_var_value where sys_var_id = @sys_var_id  
                                   else
                                       Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name) values (@sys_var_id, @sys_var_value,@sys_var_name)  ";

                return _dbHelper.ExecuteSql(strSql, param) > 0;
            }
            catch (Exception e)
            {
                // Records the id and value that failed before passing the exception on.
                LogWriter.WriteLog("varid:" + varId + ";varValue:" + varValue, false);
                throw e;
            }
        }
        #endregion

        #region 会员参数
        /// <summary>
        /// 根据会员卡类型取会员参数
        /// </summary>
        /// <param name="vipType"></param>
        /// <param name="branchNo"></param>
        /// <param name="vipParams"></param>
        /// <returns></returns>
        public DataTable GetVipParm(string vipType, string branchNo, params string[] vipParams)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> sqlParms = new List<SqlParameter>();
            // Parameters are fixed for branch and member type. Each requested id adds
            // @sys_var_id_N, with a trailing comma removed before the closing parenthesis.
            sqlParms.Add(new SqlParameter("@branch_no", branchNo));
            sqlParms.Add(new SqlParameter("@vip_type", vipType));
            strSql.Append("SELECT sys_var_id, sys_var_value FROM t_rm_vip_reference WHERE branch_no = @branch_no AND vip_type = @vip_type ");
            // With no ids requested, every parameter for that branch and type comes back.
            if (vipParams.Length > 0)
            {
                strSql.Append("AND sys_var_id IN (");
                for (int i = 0; i < vipParams.Length; i++)
                {
                    strSql.AppendFormat("@sys_var_id_{0},", i);
                    sqlParms.Add(NewParm("@sys_var_id_" + i.ToString(), vipParams[i]));
                }
                strSql.Remove(strSql.Length - 1, 1);
                strSql.Append(")");
            }

            return _dbHelper.GetData(strSql.ToString(), sqlParms.ToArray());
        }
        #endregion

        #region 获取零售价

        #region 获取零售收银价

        /// <summary>
        /// 获取零售收银价
        /// </summary>
        /// <param name="itemNo">商品号</param>
        /// <param name="supcustNo">供应商</param>
        /// <param name="branch_no">门店号</param>
        /// <returns></returns>
        public decimal GetValidPrice(string itemNo, string supcustNo, string branch_no)
        {
            decimal price = 0;
            // The price comes from dbo.fn_get_valid_price. The function returning NULL gives 0,
            // and so does an empty result, because Convert.ToDecimal(null) is 0.
            string sql = "SELECT dbo.fn_get_valid_price(@item_no,@supcust_no,@branch_no) ";
            SqlParameter[] param = new SqlParameter[] { NewParm("@item_no", itemNo), NewParm("@supcust_no", supcustNo), NewParm("@branch_no", branch_no) };

            object o = _dbHelper.GetSingle(sql, param);
            if (o != DBNull.Value)
                price = Convert.ToDecimal(o);

            return price;
        }

        #endregion

        #region 获取门店基本价

        /// <summary>
        /// 获取门店基本价
        /// </summary>
        /// <param name="itemNo">商品号</param>
        /// <param name="branchNo">门店号</param>
        /// <returns></returns>
        public decimal GetBasePrice(string itemNo, string supcustNo, string branchNo)
        {
            decimal price = 0;
            // Same shape as GetValidPrice, using dbo.fn_get_base_price with item, supplier and
            // branch.
            string sql = "SELECT dbo.fn_get_base_price(@item_no,@supcust_no,@branch_no) ";
            SqlParameter[] param = new SqlParameter[] { NewParm("@item_no", itemNo), NewParm("@supcust_no", supcustNo), NewParm("@branch_no", branchNo) };

            object o = _dbHelper.GetSingle(sql, param);
            if (o != DBNull.Value)
                price = Convert.ToDecimal(o);

            return price;
        }

        #endregion

        #region 获取调拨价

        /// <summary>
        /// 获取调拨价
        /// </summary>
        /// <param name="itemNo">商品号</param>
        /// <param name="toBranchNo">调入地</param>
        /// <param name="fromBranchNo">调出地</param>
        /// <param name="loginBranchNo">登录门店</param>
        /// <returns></returns>
        public decimal GetSchemePrice(string itemNo, string toBranchNo, string fromBranchNo, string loginBranchNo)
        {
            decimal price = 0;
            // Same shape, using dbo.fn_get_scheme_price with the item, the receiving and sending
            // branches, and the login branch. A NULL result gives 0.
            string sql = "SELECT dbo.fn_get_scheme_price(@item_no,@to_branch_no,@from_branch_no,@login_branch_no) ";
            SqlParameter[] param = new SqlParameter[] { NewParm("@item_no", itemNo), NewParm("@to_branch_no", toBranchNo), NewParm("@from_branch_no", fromBranchNo), NewParm("@login_branch_no", loginBranchNo) };

            object o = _dbHelper.GetSingle(sql, param);
            if (o != DBNull.Value)
                price = Convert.ToDecimal(o);

            return price;
        }

        #endregion

        #endregion

        #region 数据库公共处理类
        public string GetEntityFieldValue(IEntity entity, string fieldName)
        {
            string fieldValue = string.Empty;

            // Looks the property up by exact, case-sensitive name. No match gives an empty string.
            // A non-string property makes the cast throw InvalidCastException.
            Type entityType = entity.GetType();
            System.Reflection.PropertyInfo[] propertyInfos = entityType.GetProperties();
            foreach (System.Reflection.PropertyInfo property in propertyInfos)
            {
                if (property.Name == fieldName)
                {
                    fieldValue = (string)entityType.GetProperty(property.Name).GetValue(entity, null);
                    break;
                }
            }

            return fieldValue;
        }

        public IEntity SetEntityFieldValue(IEntity entity, string fieldName, string fieldValue)
        {
            // Assigns the string to the property with that exact name. SetValue throws if the
            // property is not of type string. The same entity instance is returned; no copy is
            // made.
            Type entityType = entity.GetType();
            System.Reflection.PropertyInfo[] propertyInfos = entityType.GetProperties();
            foreach (System.Reflection.PropertyInfo property in propertyInfos)
            {
                if (property.Name == fieldName)
                {
                    property.SetValue(entity, fieldValue, null);
                    break;
                }
            }

            return entity;
        }
        #endregion

        #region 分页
        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="dataModel"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataTable GetPagingData(PagingDataModel dataModel, string sql, SqlParameter[] parameters)
        {
            int rowCount = 0;
            // GeAllData chooses between the full result with totals and a single page. In both
            // paths a non-empty ColSortStr replaces OrderStr as the sort.
            if (dataModel.GeAllData == true)
            {
                string colSortStr = dataModel.OrderStr;
                if (!string.IsNullOrEmpty(dataModel.ColSortStr))
                {
                    colSortStr = dataModel.ColSortStr;
                }
                string sumMode = dataModel.SumMode;
                // SumMode and NewGetDataMode default to "0" when empty. NewGetDataMode "1"
                // switches to the helper's New variants.
                if (string.IsNullOrEmpty(sumMode))
                {
                    sumMode = "0";
                }
                string newGetDataMode = dataModel.NewGetDataMode;
                if (string.IsNullOrEmpty(newGetDataMode))
                {
                    newGetDataMode = "0";
                }
                if (newGetDataMode == "1")
                {
                    dataModel.ResultDt = _dbHelper.GetAllDataTableNew(sql, null, parameters,
                                    colSortStr, dataModel.DicSum, sumMode, out rowCount);
                }
                else
                {
                    dataModel.ResultDt = _dbHelper.GetAllDataTable(sql, null, parameters,
                                                    colSortStr, dataModel.DicSum, sumMode, out rowCount);
                }
            }
            else
            {
                string colSortStr = dataModel.OrderStr;
                if (!string.IsNullOrEmpty(dataModel.ColSortStr))
                {
                    colSortStr = dataModel.ColSortStr;
                }
                string newGetDataMode = dataModel.NewGetDataMode;
                if (string.IsNullOrEmpty(newGetDataMode))
                {
                    newGetDataMode = "0";
                }
                if (newGetDataMode == "1")
                {
                    // The offset is (PageIndex - 1) * PageSize, so page 3 with 50 rows per page
                    // skips 100 rows and reads 50.
                    dataModel.ResultDt = _dbHelper.GetPagingDataTableNew(sql, parameters, colSortStr,
                                    (dataModel.PageIndex - 1) * dataModel.PageSize,
                                   dataModel.PageSize, dataModel.DicSum,
                                   out rowCount);
                }
                else
                {
                    dataModel.ResultDt = _dbHelper.GetPagingDataTable(sql, parameters, colSortStr,
                                    (dataModel.PageIndex - 1) * dataModel.PageSize,
                                   dataModel.PageSize, dataModel.DicSum,
                                   out rowCount);
                }
            }
            // The row count and result table are written back to the model as well as returned, so
            // callers can read either.
            dataModel.RowCount = rowCount;

            return dataModel.ResultDt;
        }
        #endregion

        #region 销售单

        public string GetSheetNo(string sheetFlag, string masterTableName, string branchNo)
        {
            // Numbers have the form flag + branch + yyMMdd + a 4-digit serial. t_sys_sheetno_flow
            // keeps the last serial issued for each flag and branch. An empty flag returns an
            // empty string without touching the database.
            lock (LOCKSHEETNO)
            {
                string sheetNo = string.Empty; //新取得的单号
                int noInc = 1; //流水号	
                StringBuilder sb = new StringBuilder();
                //取当前存储的单号
                if (sheetFlag != "")
                {
                    sb.Append(" SELECT sheet_value ");
                    sb.Append(" FROM t_sys_sheetno_flow    ");
                    sb.Append(" WHERE sheet_id =@sheet_id ");
                    sb.Append(" and branch_no=@branch_no ");

                    // First use of a flag at a branch inserts the counter row with serial 1 and
                    // issues 0001.
                    if (_dbHelper.GetSingle(sb.ToString(), SheetNoParms(sheetFlag, branchNo)) == null)
                    {
                        string sql = "insert into t_sys_sheetno_flow(sheet_id,branch_no,sheet_value,temp_value,last_time)";
                        sql += "values(@sheet_id,@branch_no,'1','0',getdate())";
                        _dbHelper.GetSingle(sql.ToString(), SheetNoParms(sheetFlag, branchNo));
                        sheetNo = sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd") + "0001";
                    }
                    else
                    {
                        string nextNo = _dbHelper.GetSingle(sb.ToString(), SheetNoParms(sheetFlag, branchNo)).ToString();
                        string updateStr = string.Empty;
                        DateTime timenow = System.DateTime.Now;
                        string timenow_ = timenow.ToString("yyyy-MM-dd");
                        string tim_ = _dbHelper.GetSingle("SELECT convert(char(10),last_time,121) FROM t_sys_sheetno_flow  WHERE sheet_id =@sheet_id and branch_no=@branch_no", SheetNoParms(sheetFlag, branchNo)).ToString();
                        // last_time is formatted by SQL style 121 and the local date as
                        // yyyy-MM-dd, so both are ten-character dates that can be compared as
                        // text.
                        if (timenow_ == tim_)//当前日期与原单号中的日期相同时取下一个数
                        {
                            // On the same day the stored serial plus one is issued and stored: 7
                            // gives 0008. A stored 0 is read as 1, so the next serial is 0002.
                            // From 9999 the counter restarts at 1.
                            noInc = int.Parse(nextNo);
                            if (noInc == 0)
                            {
                                noInc = 1;
                            }
                            if (noInc < 9999)
                            {
                                updateStr = "Update t_sys_sheetno_flow set sheet_value = " + (noInc + 1).ToString() + ",last_time=getdate()  WHERE sheet_id =@sheet_id and branch_no=@branch_no";
                                nextNo = (noInc + 1).ToString();
                            }
                            else
                            {
                                updateStr = "Update t_sys_sheetno_flow set sheet_value = 1,last_time=getdate() WHERE sheet_id =@sheet_id and branch_no=@branch_no";
                                nextNo = "1";
                            }
                            sheetNo = sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd") + nextNo.PadLeft(4, '0');
                        }
                        else
                        {
                            //check sheet_no,不重单

                            string tableName = masterTableName;
                            string FieldName = "sheet_no";
                            sheetNo = sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd") + "0001";

                            // PS sheets are checked by plan_no, and PT and TF by flow_no in the
                            // sales and payment flow tables; other flags use sheet_no in the given
                            // master table.
                            if (sheetFlag == "PS")
                            {
                                FieldName = "plan_no";
                            }
                            else if (sheetFlag == "PT")
                            {
                                tableName = "t_rm_saleflow";
                                FieldName = "flow_no";
                            }
                            else if (sheetFlag == "TF")
                            {
                                tableName = "t_rm_payflow";
                                FieldName = "flow_no";
                            }

                            string sqlTem = "select count(1) from " + tableName + " where " + FieldName + "=@sheet_no";
                            if (SISString.TryInt(_dbHelper.GetSingle(sqlTem, new SqlParameter[] { NewParm("@sheet_no", sheetNo) })) > 0)
                            {
                                string strNo = "select max(" + FieldName + ") from " + tableName + " where " + FieldName + " like @sheet_prefix";
                                string curNo = _dbHelper.GetSingle(strNo, new SqlParameter[] { NewParm("@sheet_prefix", sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd") + "%") }).ToString().Trim();
                                // Reads the serial after the prefix from today's largest number
                                // and adds one: a largest number ending in 0012 gives 13, which is
                                // issued as 0013 and stored.
                                int inumNo = int.Parse(curNo.Substring((sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd")).Length)) + 1;
                                sheetNo = sheetFlag + branchNo + System.DateTime.Now.ToString("yyMMdd") + inumNo.ToString().PadLeft(4, '0');
                                updateStr = "Update t_sys_sheetno_flow set sheet_value = '" + inumNo + "',last_time=getdate() WHERE sheet_id =@sheet_id and branch_no=@branch_no";
                            }
                            else
                            {
                                updateStr = "Update t_sys_sheetno_flow set sheet_value = 1,last_time=getdate() WHERE sheet_id =@sheet_id and branch_no=@branch_no";
                            }
                        }

                        //更新流水号
                        _dbHelper.ExecuteSql(updateStr, SheetNoParms(sheetFlag, branchNo));
                    }
                }

                return sheetNo;
            }
        }
        #endregion

        #region 单据
        /// <summary>
        /// 盘点备份记录数
        /// </summary>
        /// <returns></returns>
        public string CheckStock(string sheet_no)
        {
            // Returns the row count of the stock-check backup for the sheet, as a string.
            string strSql = @"select count(*) from t_im_check_bak  where sheet_no = @sheet_no";
            return  _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@sheet_no", sheet_no) }).ToString();
        }

        public string CheckSumStock(string sheet_no, string branch_no)
        {
            decimal sum_qnty, stock_qnty;

            // Sums the counted quantities recorded for the check sheet.
            string strSql = @"select sum(isnull(stock_qty,0)) from t_im_check_sum  where sheet_no = @sheet_no";
            sum_qnty = SISString.TryDec(_dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@sheet_no", sheet_no) }));

            // Sums the branch's current stock, taking barcode-level stock when there is a row for
            // it. Items with item_stock '1', sale_flag '2' or combine_sta '1' are left out.
            strSql = @"
                select sum(ISNULL(c.stock_qty,ISNULL(a.stock_qty,0)))
                from t_im_branch_stock a
                inner join t_bd_item_info b on a.item_no = b.item_no
                left join t_im_barcode_stock c on a.item_no = c.item_no and a.branch_no = c.branch_no
                where a.branch_no = @branch_no
                and b.item_stock <> '1' 
                and b.sale_flag <> '2'
                and b.combine_sta <> '1'";
            stock_qnty = SISString.TryDec(_dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@branch_no", branch_no) }));
            
            // "1" when the two totals are exactly equal, otherwise "0".
            if (sum_qnty == stock_qnty)
            {
                return "1";
            }
            else
            {
                return "0";
            }

        }

        /// <summary>
        /// 盘点汇总记录数
        /// </summary>
        /// <returns></returns>
        public string CheckSumStock(string sheet_no)
        {
            // Returns the row count of the stock-check summary for the sheet, as a string.
            string strSql = @"select count(*) from t_im_check_sum  where sheet_no = @sheet_no";
            return _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@sheet_no", sheet_no) }).ToString();
        }
        #endregion
        #region 收银员折扣
        #region 获取收银员折扣

        /// <summary>
        /// 获取收银员折扣
        /// </summary>
        /// <param name="operID">收银员号</param>
        /// <returns></returns>
        public decimal GetSavRate(string operID)
        {
            // An operator with no row gives 0; otherwise the stored save_discount is converted to
            // decimal.
            string strSql = "select save_discount from t_sys_operator where oper_id=@oper_id ";
            object objTemp = _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@oper_id", operID) });
            if (objTemp != null)
            {
                return Convert.ToDecimal(objTemp);
            }
            return 0;
        }

 

        #endregion
        #endregion

        #region 用户操作符

        /// <summary>
        /// 获取基单个数据权限
        /// </summary>
        /// <param name="branchTable">门店字段前缀</param>
        /// <param name="clsTable">类比字段前缀</param>
        /// <param name="brandTable">品牌字段前缀</param>
        /// <param name="dataGrantBranch">登录门店</param>
        /// <param name="dataGrantType">数据权限类型：0类比权限，1品牌</param>
        /// <param name="itemClsDataGrant">类比权限串</param>
        /// <param name="itemBrandDataGrant">品牌权限串</param>
        /// <returns></returns>
        public string GetGrantSQL(string branchTable, string clsTable, string brandTable, string dataGrantBranch, string dataGrantType, string itemClsDataGrant, string itemBrandDataGrant)
        {
            // Returns a fragment starting with " AND", to be appended to an existing WHERE. Values
            // are written into the text as literals, so the class and brand lists must already be
            // quoted and comma-separated, such as '01','02'.
            StringBuilder strSQl = new StringBuilder();

            if (!string.IsNullOrEmpty(branchTable) && !string.IsNullOrEmpty(dataGrantBranch))
            {
                // With branchTable "a" and branch "0001" this adds " AND (a.branch_no = '0001')".
                strSQl.AppendFormat(" AND ({0}.branch_no = '{1}')  ", branchTable, dataGrantBranch);
            }
            // dataGrantType "0" limits items by the first two characters of item_clsno, and "1" by
            // the first two of item_brand. dataGrantType must not be null when clsTable is given,
            // because Equals is called on it.
            if (!string.IsNullOrEmpty(clsTable) && dataGrantType.Equals("0"))
            {
                if (!string.IsNullOrEmpty(itemClsDataGrant))
                {
                    strSQl.AppendFormat(" AND ( left({0}.item_clsno,2) IN({1}) ) ", clsTable, itemClsDataGrant);
                }
            }
            else if (!string.IsNullOrEmpty(brandTable) && dataGrantType.Equals("1"))
            {
                if (!string.IsNullOrEmpty(itemBrandDataGrant))
                {
                    strSQl.AppendFormat(" AND ( left({0}.item_brand,2) IN({1}) )", brandTable, itemBrandDataGrant);
                }
            }

            return strSQl.ToString();
        }
        #endregion

        #region 升级文件

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public SqlDataReader GetBlobReader(string fileName)
        {
            // The file name is quote-escaped with SqlLiteral and written into the text. The reader
            // is returned open, so the caller must close it.
            string strSql = string.Format("select version,filename,filesize,filebody from sys_verfile where is_branch_file='1' and filename='{0}' ", SqlLiteral(fileName));
            SqlDataReader reader = _dbHelper.GetBlobReader(strSql);
            return reader;
        }

        /// <summary>
        /// 门店升级程序文件名,是不是相等
        /// </summary>
        /// <param name="fileName">门店升级程序文件名</param>
        /// <returns>文件名</returns>
        public DataTable GetUpdateZipFileName(string fileName, bool isEqual, string posid)
        {
            // Lists branch-side files except the two named ones. The join only picks up status
            // rows for this posid whose down_flag is not '1', and down_flag shows '1' when no such
            // row exists.
            string strSql = @"select version = a.version,filename = a.filename, down_flag=isnull(b.down_flag,'1')
                           from sys_verfile a left join t_sys_pos_downfile_status b
                            on a.filename = b.filename and b.posid=@posid and isnull(b.down_flag,'') <>'1'
                           where a.is_branch_file='1' and 
                           a.filename!='posupdate_yytv3.zip' and a.filename!='update.zip'";

            DataTable tblTemp = _dbHelper.GetData(strSql, NewParm("@posid", posid));
            return tblTemp;
        }

        public string GetPosUpdateVersion(string fileName)
        {

            // Returns the stored version of the named branch file, or whatever TryStr makes of a
            // missing value.
            string strSql = "select version from sys_verfile where is_branch_file='1' and filename=@filename ";
            object obj = _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@filename", fileName) });
            return SISString.TryStr(obj);
        }

        #endregion

        #region 指定门店更新
        /// <summary>
        /// 指定门店更新
        /// </summary>
        /// <returns></returns>
        public List<string> GetPosIdsForUpgrade()
        {
            // Returns null if the helper gives no table; otherwise one string per posid row, in
            // the order returned.
            DataTable dtPosids = _dbHelper.GetData(" SELECT posid FROM t_sys_specpos_autoupdate");
            if (dtPosids==null)
	        {
		        return null;
	        }
            return dtPosids.Rows.Cast<DataRow>().Select(row => SISString.TryStr(row["posid"])).ToList();

        }
        #endregion
        #region 工具

        public string GetMachinePosId(string machineIp)
        {
            // Looks the POS id up by matching the given machine address against the hostname
            // column.
            string strSql = "SELECT posid FROM t_sys_pos_status WHERE hostname=@hostname ";
            object obj = _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@hostname", machineIp) });
            return SISString.TryStr(obj);
        }
        #endregion

        #region ERP

        #region 获取组合商品主体的编码

        public string GetAutoItemNo(string itemNo)
        {
            // Finds the combined item (combine_sta '6') that contains the given item. If several
            // qualify, GetSingle takes the first row SQL Server returns.
            string sql = @"select B.item_no from t_bd_item_combsplit A,t_bd_item_info B where A.item_no=@item_no and A.comb_item_no=B.item_no and B.combine_sta='6' ";

            object obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@item_no", itemNo) });
            return SISString.TryStr(obj);
        }
        #endregion

        #region 获取组合主体商品编码,销售状态
        public string GetAutoItemNo(string itemNo, out string mainItemSaleFlag)
        {
            mainItemSaleFlag = string.Empty;

            string sql = @"select B.item_no,B.sale_flag from t_bd_item_combsplit A,t_bd_item_info B where A.item_no=@item_no and A.comb_item_no=B.item_no and B.combine_sta='6' ";
           
            // Same lookup as the one-argument overload, but it also returns the parent's
            // sale_flag. Both outputs are empty when there is no parent. The item number is
            // trimmed; sale_flag is not.
            DataTable tbl = _dbHelper.GetData(sql, NewParm("@item_no", itemNo));
            if (tbl != null && tbl.Rows.Count > 0)
            {
                mainItemSaleFlag = tbl.Rows[0]["sale_flag"].ToString();
                return tbl.Rows[0]["item_no"].ToString().Trim();
            }
            return string.Empty;
            
        }
        #endregion

        #region 查询畅销商品
        public DataTable GetCXItem(string branchNo, int days, int topN)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // topN goes straight into TOP, so 0 gives no rows. memo and plu_key are empty
                // placeholder columns.
                sb.AppendFormat(@"select top {0} rtrim(B.item_no) as item_no,B.item_name,'' as memo,'' as plu_key from ", topN);
                // The start date is the local date minus days, written as yyyy-MM-dd, so sales
                // from that day onward count. Only items with sale_flag '0' and a positive total
                // are kept, highest quantity first.
                sb.AppendFormat(@"(select item_no,SUM(sale_qnty) as salecount from t_rm_saleflow where oper_date>='{0}' and branch_no=@branchNo group by item_no) A 
inner join t_bd_item_info B on A.item_no=B.item_no AND B.sale_flag='0' ", DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd"));
                sb.Append(@" where salecount>0 order by salecount desc ");

                SqlParameter[] param = new SqlParameter[] { new SqlParameter("@branchNo", branchNo) };
                DataTable dtResult = _dbHelper.GetData(sb.ToString(), param, false);
                return dtResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 流水线操作数据库

        public bool CheckDbConnect()
        {
            // Reports whatever connection check the helper performs.
            return _dbHelper.DbConnect();
        }

        /// <summary>
        /// 商品自动编码
        /// </summary>
        /// <param name="strParamSet"></param>
        /// <param name="supNo"></param>
        /// <param name="clsNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="autoFlg"></param>
        /// <returns></returns>
        public string AutoItemNo(string strParamSet, string supNo, string clsNo, string itemNo, string autoFlg)
        {
            String sqlStr = string.Empty;
            string whereSql = string.Empty;
            // strParamSet is read by position after splitting on '/': [0] mode (gd, cls or hh),
            // [1] prefix text or length, [3] step, [4] total digits, [5] check-digit flag, [6]
            // length of supplier suffix. Fewer than five parts throws here.
            string[] aryParamSet = strParamSet.Split('/');
            string firstFlg = aryParamSet[0];
            string prefixStr = string.Empty;
            int startStep = SISString.TryInt(aryParamSet[3]);
            string bitNo = aryParamSet[4];
            string writeNo = "";
            // auto_num 1 keeps item-number counters apart from sub-number counters (2) in
            // t_bd_auto_subno, even when the prefix is the same.
            int auto_num = autoFlg == "itemno" ? 1 : 2;
            //step 开始基数
            int step = 1;
            //数据库最大基数
            object maxStep = null;
            int prefixLen = 0;

            // "gd" starts from the fixed prefix in [1]. For item numbers, it appends the last [6]
            // characters of the supplier number when the supplier number is at least that long.
            if (firstFlg == "gd")
            {
                prefixStr = aryParamSet[1];
                if (autoFlg.Equals("itemno"))
                {
                    prefixLen = SISString.TryInt(aryParamSet[6]);
                    if (prefixLen > 0 && supNo.Length >= prefixLen)
                    {
                        string supNoAuto = supNo.Substring(supNo.Length - prefixLen, prefixLen);
                        prefixStr += supNoAuto;
                    }
                }
            }
            else if (firstFlg == "cls")
            {
                // "cls" uses the first [1] characters of the class number. A shorter class number
                // is used whole. For item numbers the supplier suffix is appended as in gd mode.
                prefixLen = SISString.TryInt(aryParamSet[1]);
                string finalClsNo = clsNo;
                if (clsNo.Length >= prefixLen)
                {
                    finalClsNo = clsNo.Substring(0, prefixLen);
                }
                prefixStr = finalClsNo;

                if (autoFlg.Equals("itemno"))
                {
                    prefixLen = SISString.TryInt(aryParamSet[6]);
                    if (prefixLen > 0 && supNo.Length >= prefixLen)
                    {
                        string supNoAuto = supNo.Substring(supNo.Length - prefixLen, prefixLen);
                        prefixStr += supNoAuto;
                    }
                }
            }
            else if (firstFlg == "hh")
            {
                // "hh" has no prefix for item numbers. Sub-numbers take the last [1] characters of
                // the item number as their prefix.
                prefixStr = "";
                if (autoFlg.Equals("subno"))
                {
                    prefixLen = SISString.TryInt(aryParamSet[1]);
                    if (prefixLen > 0 && itemNo.Length >= prefixLen)
                    {
                        string itemBrandAuto = itemNo.Substring(itemNo.Length - prefixLen, prefixLen);
                        prefixStr = itemBrandAuto;
                    }
                }
            }

            // The counter is stored per prefix. For example, cls mode with [1]=2, class "0305",
            // [6]=3 and supplier "S0012" gives the prefix "03012".
            sqlStr = string.Format("SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num={0} ", auto_num);
            maxStep = _dbHelper.GetSingle(sqlStr, new SqlParameter[] { NewParm("@item_clsno", prefixStr) });
            if (maxStep != null)
            {
                // Adds the configured step to the stored counter. With counter 41, step 1 and 10
                // digits, prefix "03012" gives "03012" + "00042".
                step = SISString.TryInt(maxStep) + SISString.TryInt(startStep, 1);
                if (SISString.TryInt(bitNo) > prefixStr.Length)//如设定位数大于前缀长度，则按设定位数补前导0
                {
                    // If prefix and serial together are longer than the digit setting, a message
                    // box is shown and an empty code returned. The counter has not been written
                    // yet, so it does not move.
                    if (prefixStr.Length + step.ToString().Length > SISString.TryInt(bitNo))
                    {
                        MsgBox.Show("自动编码失败，流水位数超过设定位数，请重新设置自动编码规则！");
                        return string.Empty;
                    }

                    writeNo = prefixStr + step.ToString().PadLeft(SISString.TryInt(bitNo) - prefixStr.Length, '0');
                }
                else
                {
                    // When the digit setting is not longer than the prefix, the code is the prefix
                    // alone and the counter value is not part of it.
                    writeNo = prefixStr;
                }
                sqlStr = string.Format("UPDATE t_bd_auto_subno SET num1={0} WHERE item_clsno = @item_clsno and auto_num={1} ", step, auto_num);
            }
            else
            {
                // With no counter row the serial starts at 1 and the row is inserted with num1 =
                // 1.
                if (SISString.TryInt(bitNo) > prefixStr.Length)
                {
                    writeNo = prefixStr + step.ToString().PadLeft(SISString.TryInt(bitNo) - prefixStr.Length, '0');
                }
                else
                {
                    writeNo = prefixStr;
                }

                sqlStr = string.Format(" INSERT into t_bd_auto_subno (item_clsno,auto_num,num1) VALUES (@item_clsno,{0},{1})", auto_num, step);
            }
            // The counter is written before the code is checked below, so each retry moves the
            // counter forward.
            _dbHelper.ExecuteSql(sqlStr.ToString(), new SqlParameter[] { NewParm("@item_clsno", prefixStr) });

            //商品表判断是否已经使用
            sqlStr = @"select top 1 1 from t_bd_item_info where 1=1 {0} ";

            if (auto_num == 1)
            {
                whereSql = " and item_no=@write_no ";
            }
            else
            {
                whereSql = " and item_subno=@write_no ";
            }
            sqlStr = string.Format(sqlStr, whereSql);
            object obj = _dbHelper.GetSingle(sqlStr, new SqlParameter[] { NewParm("@write_no", writeNo) });
            // If the code is already used as an item or sub-number, a new code is drawn by calling
            // again. The retry is skipped when the code equals the prefix, because then every
            // retry would return the same prefix.
            if (obj != null && SISString.TryInt(obj) > 0 && writeNo != prefixStr)
            {
                writeNo = AutoItemNo(strParamSet, supNo, clsNo, itemNo, autoFlg);
            }

            //判断条码是否存在,只是商品号判断,在保存时判断
            obj = null;
            if (auto_num == 1)
            {
                // For item numbers the code is also checked against existing barcodes, and redrawn
                // the same way if it is taken.
                sqlStr = "select top 1 1 from t_bd_item_barcode where item_barcode=@write_no ";
                obj = _dbHelper.GetSingle(sqlStr.ToString(), new SqlParameter[] { NewParm("@write_no", writeNo) });
                if (obj != null && SISString.TryInt(obj) > 0 && writeNo != prefixStr)
                {
                    writeNo = AutoItemNo(strParamSet, supNo, clsNo, itemNo, autoFlg);
                }
            }

            if (autoFlg.Equals("itemno") && aryParamSet != null && aryParamSet.Length > 5 && SISString.TryInt(aryParamSet[5]) == 1)
            {
                // The uniqueness checks above test the code before the check digit is added.
                // Running GetPLU on a code that already has its digit gives the same code back.
                writeNo = GetPLU(writeNo);
            }

            return writeNo;
        }

        public bool JudgeClsBrandItem(string judgeType, string judgeNo, string jugParent)
        {
            String sqlStr = "";
            // Returns true when at least one row matches. With a parent given, "cls" and "brand"
            // ask whether that parent has any child, and judgeNo is not used.
            if (judgeType.Equals("cls"))//类别
            {
                if (string.IsNullOrEmpty(jugParent))
                {

                    sqlStr = @"select top 1 1 from t_bd_item_cls where item_clsno=@judge_no ";
                }
                else
                {
                    sqlStr = @"select top 1 1 from t_bd_item_cls where cls_parent=@jug_parent ";
                }
            }
            else if (judgeType.Equals("brand"))//品牌
            {
                if (string.IsNullOrEmpty(jugParent))
                {

                    sqlStr = @"select top 1 1 from t_bd_item_brand where item_brandno=@judge_no ";
                }
                else
                {
                    sqlStr = @"select top 1 1 from t_bd_item_brand where brand_parent=@jug_parent ";
                }
            }
            else if (judgeType.Equals("item"))//全部的s商品货号
            {
                sqlStr = @"select top 1 1 from t_bd_appitem_info where item_no=@judge_no ";
            }
            else if (judgeType.Equals("item_no"))//全部的r商品货号
            {
                sqlStr = @"select top 1 1 from t_bd_item_info where item_no=@judge_no ";
            }
            else if (judgeType.Equals("sup"))//商品供应商
            {
                sqlStr = @"select top 1 1 from t_bd_supcust_info where supcust_flag='S' and supcust_no=@judge_no ";
            }
            else if (judgeType.Equals("itemName"))//商品名称
            {
                if (string.IsNullOrEmpty(jugParent))
                {

                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_name=@judge_no ";
                }
                else
                {
                    // Passing the current item number as jugParent leaves that item out, so
                    // renaming an item to its own name is not reported as a clash.
                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_name=@judge_no and item_no!=@jug_parent ";
                }
            }
            else if (judgeType.Equals("subno"))//商品码
            {
                if (string.IsNullOrEmpty(jugParent))
                {

                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_subno=@judge_no  union  select top 1 1 from t_bd_item_info where item_subno=@judge_no";
                }
                else
                {
                    // The exclusion only applies to the t_bd_appitem_info half; the t_bd_item_info
                    // half matches any item with this sub-number.
                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_subno=@judge_no and item_no!=@jug_parent  union  select top 1 1 from t_bd_item_info where item_subno=@judge_no";
                }
            }
            else if (judgeType.Equals("IsSubNoEqualsItemNo"))//商品码
            {
                if (string.IsNullOrEmpty(jugParent))
                {

                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_no=@judge_no  union  select top 1 1 from t_bd_item_info where item_no=@judge_no";
                }
                else
                {
                    sqlStr = @"select top 1 1 from t_bd_appitem_info where item_no=@judge_no and item_no!=@jug_parent  union  select top 1 1 from t_bd_item_info where item_no=@judge_no";
                }
            }
            try
            {
                // Both parameters are bound for every kind of check, even when the SQL uses only
                // one of them.
                SqlParameter[] sqlParms = new SqlParameter[] { NewParm("@judge_no", judgeNo), NewParm("@jug_parent", jugParent) };
                object obj = _dbHelper.GetSingle(sqlStr, sqlParms);
                return SISString.TryInt(obj) > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        /// <summary>
        /// 插入plu,并且除去后几位的 全部为0的
        /// </summary>
        /// <param name="itemno"></param>
        /// <returns></returns>

        public string GetPLU(string itemno)
        {
            int iItemnoLen = itemno.Length;

            // Only 7, 8, 12 and 13 digit codes get a check digit; other lengths come back
            // unchanged. Non-numeric codes fail Convert.ToInt64 and are returned as given.
            if (iItemnoLen != 7 && iItemnoLen != 8 && iItemnoLen != 12 && iItemnoLen != 13)
            {
                return itemno;
            }
            try
            {
                Convert.ToInt64(itemno);

                // 8 and 13 digit codes are cut to 7 and 12 digits, so any existing last digit is
                // replaced by a newly computed one.
                if (iItemnoLen > 8)
                {
                    iItemnoLen = 12;
                }
                else
                {
                    iItemnoLen = 7;
                }

                itemno = itemno.Substring(0, iItemnoLen);
                int iOdd = 0;
                int iEven = 0;
                int iSum = 0;

                // Seven digits: positions 0, 2, 4 and 6 are weighted 3, and positions 1, 3 and 5
                // weighted 1. "1234567" sums to 48 + 12 = 60.
                if (iItemnoLen == 7)
                {
                    iOdd += 3 * int.Parse(itemno.Substring(0, 1));
                    for (int i = 1; i <= 3; i++)
                    {
                        iOdd += 3 * int.Parse(itemno.Substring(2 * i, 1));
                        iEven += int.Parse(itemno.Substring(2 * i - 1, 1));
                    }
                }
                else
                {
                    // Twelve digits: odd positions are weighted 3 and even positions 1.
                    // "123456789012" sums to 66 + 26 = 92.
                    for (int i = 1; i <= 6; i++)
                    {
                        iOdd += 3 * int.Parse(itemno.Substring(2 * i - 1, 1));
                        iEven += int.Parse(itemno.Substring(2 * i - 2, 1));
                    }
                }

                iSum = iOdd + iEven;
                // The check digit is 10 minus the last digit of the sum, and 0 when that is 10. So
                // 92 gives 8 ("1234567890128") and 60 gives 0 ("12345670").
                iOdd = 10 - int.Parse(iSum.ToString().Substring(iSum.ToString().Length - 1, 1));
                if (iOdd == 10)
                {
                    itemno += "0";
                }
                else
                {
                    itemno += iOdd.ToString();
                }

                return itemno;
            }
            catch
            {
                return itemno;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// 获取供应商的销售方式
        /// </summary>
        /// <param name="suplyNo"></param>
        /// <returns></returns>
        public string GetSuplySaleWay(string suplyNo)
        {
            try
            {
                // Reads sale_way only for rows flagged 'S' as suppliers; an unknown number gives
                // whatever TryStr makes of a missing value.
                string strSql = @"select top 1 sale_way from t_bd_supcust_info where supcust_no=@suplyNo and supcust_flag='S' ";

                SqlParameter[] param = new SqlParameter[] { 
                    new SqlParameter("@suplyNo",suplyNo) 
                };
                object objTemp = _dbHelper.GetSingle(strSql, param);
                return SISString.TryStr(objTemp);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public DataTable GetCRSelectYPSheetNO(ListParams listParms, bool im_load_precheck_ctrl = false)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"  SELECT sheet_no, branch_no, oper_id,oper_date,
    (select top 1 branch_name from t_bd_branch_info where branch_no=t_im_checkrecord_master.branch_no) as branch_name,
    (select top 1 oper_name from t_sys_operator where oper_id=t_im_checkrecord_master.oper_id) as oper_name  
FROM t_im_checkrecord_master  
                                WHERE (t_im_checkrecord_master.approve_flag = '0') 
                                ");
            // With the flag set, check records whose trimmed number already appears in
            // t_im_check_master.other1 are left out.
            if (im_load_precheck_ctrl)
            {
                sb.Append(" AND RTRIM(LTRIM(sheet_no)) NOT IN(SELECT RTRIM(LTRIM(ISNULL(other1,''))) FROM t_im_check_master) ");
            }

            String whereSql = listParms.GetWhereSentence();
            if (whereSql.Length > 0)
            {
                sb.Append(whereSql.Replace("WHERE", "AND"));
            }
            else
            {
                sb.Append(whereSql);
            }
            // Newest records come first. ORDER BY follows the caller's conditions, so the clause
            // must only filter.
            sb.Append(" order by oper_date desc");
            SqlParameter[] sqlparms = listParms.SqlParms;
            return _dbHelper.GetData(sb.ToString(), sqlparms);

        }
        public DataTable GetVipType()
        {
            // Returns all member types with id and name trimmed, and no filter.
            string sqlstr = "select RTRIM(LTRIM(type_id)) as type_id,RTRIM(LTRIM(type_name)) as type_name from t_rm_vip_type";
            return _dbHelper.GetData(sqlstr);
        }

        #region 网单数据同步


        public string GetLocalTimeStamp(string tableName)
        {
            string strSql = @"SELECT time_stamp FROM t_pub_cm_breakpoint WHERE  com_table = @com_table";
            object ret = _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@com_table", tableName) });
            // Both a missing row and a NULL stamp give null, so callers cannot tell them apart.
            if (ret == null || ret == DBNull.Value)
                return null;
            else
                return SISString.TryStr(ret);
        }

        public void UpdateLocalTimeStamp(string tableName, string timeStamp)
        {
            try
            {
                string strSql = @"SELECT COUNT(1) FROM t_pub_cm_breakpoint WHERE  com_table = @com_table";
                object ret = _dbHelper.GetSingle(strSql, new SqlParameter[] { NewParm("@com_table", tableName) });
                // Inserts the stamp with update_date on first use. Later updates change only
                // time_stamp, so update_date keeps the time of the first insert.
                if (Convert.ToInt32(ret) == 0)
                {
                    strSql = @"INSERT INTO t_pub_cm_breakpoint ( com_table, update_date, time_stamp)
                VALUES ( @com_table, getdate(), @time_stamp)";
                }
                else
                {
                    strSql = @"UPDATE t_pub_cm_breakpoint SET  time_stamp = @time_stamp
                 WHERE  com_table = @com_table";
                }
                _dbHelper.ExecuteSql(strSql, new SqlParameter[] { NewParm("@com_table", tableName), NewParm("@time_stamp", timeStamp) });
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public string GetInsrtSql(DataRow dr, string table, List<string> IgnoreCol = null)
        {
            StringBuilder strSql = new StringBuilder();
            // Column names and @name placeholders are written in the same order. Whether a comma
            // is needed is decided by whether the text so far ends with '('.
            strSql.AppendFormat("INSERT INTO {0} (", table);
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                // With columns a, b and c and b ignored, this produces "INSERT INTO t (a,c) VALUES
                // (@a,@c)". GetParameterSql must get the same IgnoreCol list so the parameter
                // names match.
                if (IgnoreCol != null && IgnoreCol.Count > 0 && IgnoreCol.Contains(dr.Table.Columns[i].ColumnName))
                    continue;

                if (strSql[strSql.Length - 1] == '(')
                    strSql.Append(dr.Table.Columns[i].ColumnName);
                else
                    strSql.AppendFormat(",{0}", dr.Table.Columns[i].ColumnName);
            }
            strSql.Append(") VALUES (");

            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                if (IgnoreCol != null && IgnoreCol.Count > 0 && IgnoreCol.Contains(dr.Table.Columns[i].ColumnName))
                    continue;

                if (strSql[strSql.Length - 1] == '(')
                    strSql.AppendFormat("@{0}", dr.Table.Columns[i].ColumnName);
                else
                    strSql.AppendFormat(",@{0}", dr.Table.Columns[i].ColumnName);
            }
            strSql.Append(")");
            return strSql.ToString();
        }

        public List<SqlParameter> GetParameterSql(DataRow row, List<string> IgnoreCol = null)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {

                if (IgnoreCol != null && IgnoreCol.Count > 0 && IgnoreCol.Contains(row.Table.Columns[i].ColumnName))
                    continue;

                // String columns pass through SISString.TryStr; other types pass the raw cell,
                // including DBNull.
                if (row.Table.Columns[i].DataType == typeof(string))
                    param.Add(new SqlParameter(string.Format("@{0}", row.Table.Columns[i].ColumnName), SISString.TryStr(row[i])));
                else
                    param.Add(new SqlParameter(string.Format("@{0}", row.Table.Columns[i].ColumnName), row[i]));
            }
            return param;
        }

        #endregion



        public bool ExistsCodeNo(string codeNo, PubCodeType codeType)
        {
            string sql = "";
            object obj = null;
            // Only gift classes are checked. Any other code type returns true without a query.
            switch (codeType)
            {
                case PubCodeType.GiftClass:
                    sql = "select 1 from t_pub_gift_class where gift_class_id = @gift_class_id";
                    break;
                default:
                    return true;
            }

            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@gift_class_id", codeNo) });
            return SISString.TryInt(obj) == 1;
        }

        public bool SavePubCode(string codeNo, string codeName, string operType, PubCodeType codeType, out string errMsg)
        {
            errMsg = "";
            string sql = "";
            SqlParameter[] param;

            switch (codeType)
            {
                case PubCodeType.GiftClass:
                    // "A" inserts; any other operType updates the name. An update of an unknown id
                    // affects no rows but still commits and returns true.
                    if (operType == "A")
                    {
                        sql = "insert into t_pub_gift_class(gift_class_id,gift_class_name) values(@gift_class_id,@gift_class_name)";
                    }
                    else
                    {
                        sql = "update t_pub_gift_class set gift_class_name= @gift_class_name where gift_class_id = @gift_class_id";
                    }
                    param = GetSqlParameter(codeNo, codeName, codeType);
                    break;
                default:
                    return true;
            }

            if (param != null && sql.Length > 0)
            {
                // The single statement runs in its own transaction. On failure it is rolled back,
                // the error is logged and errMsg is set.
                IDbTransaction tran = _dbHelper.BeginSQLTrans();
                try
                {
                    _dbHelper.ExecuteSql(sql, param, tran);
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    tran.Rollback();
                    LogWriter.WriteErrLog(ex);
                    return false;
                }
            }
            else
            {
                // Reached when GetSqlParameter gives no parameters or no SQL was chosen.
                errMsg = "生成SQL参数失败！";
                return false;
            }

        }

        public SqlParameter[] GetSqlParameter(string codeNo, string codeName, PubCodeType codeType)
        {
            SqlParameter[] param;

            switch (codeType)
            {
                case PubCodeType.GiftClass:
                    // The id is sent as varchar(10) and the name as varchar(50); the parameter
                    // Size cuts longer input.
                    param = new SqlParameter[]{
                            new SqlParameter("@gift_class_id", SqlDbType.VarChar,10),
                            new SqlParameter("@gift_class_name", SqlDbType.VarChar,50)
                        };
                    param[0].Value = codeNo;
                    param[1].Value = codeName;
                    return param;
                default:
                    return null;
            }
        }

        public DataTable GetGiftClass()
        {
            string strSql = "select gift_class_id,gift_class_name,'PRE' as class_parent from t_pub_gift_class";
            DataTable dt = _dbHelper.GetData(strSql);
            if (dt != null)
            {
                // Every class gets 'PRE' as its parent, and this extra row is the root 'PRE' with
                // an empty parent, so the rows form a two-level tree.
                dt.Rows.Add(new object[] { "PRE", "礼券分类", "" });
            }
            return dt;
        }

        public DataTable GetGiftClassAndType()
        {
            // Class ids get a 'C' prefix and type ids a 'T' prefix so ids from the two tables
            // cannot clash. Each type's parent is 'C' plus its class id, so the tree has three
            // levels under the 'PRE' root added below.
            string strSql = @"select 'C' + gift_class_id as gift_class_id,gift_class_name,'PRE' as class_parent from t_pub_gift_class union all
                           select 'T' + gift_type_id,gift_type_name,'C' + gift_class_id from t_pub_gift_type ";
            DataTable dt = _dbHelper.GetData(strSql);
            if (dt != null)
            {
                dt.Rows.Add(new object[] { "PRE", "礼券分类", "" });
            }
            return dt;
        }

        public string GetPubCodeName(string codeNo, PubCodeType codeType)
        {
            string sql = "";
            object obj = null;
            switch (codeType)
            {
                case PubCodeType.GiftClass:
                    // Only gift classes have names here; other types return an empty string.
                    sql = "select gift_class_name from t_pub_gift_class where gift_class_id = @gift_class_id";
                    break;
                default:
                    return "";
            }

            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@gift_class_id", codeNo) });
            return SISString.TryStr(obj);
        }

        public bool ExistsSubGiftType(string codeNo)
        {
            string sql = "";
            object obj = null;
            // True when at least one gift type belongs to the class.
            sql = "select count(*) from t_pub_gift_type where gift_class_id = @gift_class_id";

            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@gift_class_id", codeNo) });
            return SISString.TryInt(obj) > 0;
        }

        public bool deleteGiftClass(string codeNo, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Deletes by id without looking at gift types. A missing id still returns true;
                // only an exception returns false.
                string sql = "delete from t_pub_gift_class where gift_class_id = @gift_class_id";
                _dbHelper.ExecuteSql(sql, new SqlParameter[] { NewParm("@gift_class_id", codeNo) });
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }

        }



        public bool OperatorLog(string msg, string oper_id, String trans_no, String branch_no)
        {
            try
            {
                // Records the local machine name from Windows Forms, so it needs that assembly at
                // run time.
                string workstationName = System.Windows.Forms.SystemInformation.ComputerName;
                string sql = "insert into t_pub_prom_operator_log(oper_date,oper_id,computer_name,trans_no,memo,branch_no)";
                sql += "values(getdate(),@oper_id,@computer_name,@trans_no,@memo,@branch_no)";
                SqlParameter[] sqlParms = new SqlParameter[]
                {
                    NewParm("@oper_id", SISString.Str2Str(oper_id)),
                    NewParm("@computer_name", SISString.Str2Str(workstationName)),
                    NewParm("@trans_no", trans_no),
                    NewParm("@memo", msg),
                    NewParm("@branch_no", SISString.Str2Str(branch_no))
                };
                // False on zero affected rows or on any exception, which is logged instead of
                // thrown.
                return _dbHelper.ExecuteSql(sql, sqlParms) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }


        #region 门店权限
        /// <summary>
        /// 获取门店权限
        /// </summary>
        /// <returns></returns>
        public DataTable GetOpertorSearchStopBranch(string plan_no1, string item_no1, long rowid1)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select p.branch_no as branch_no,b.branch_name as branch_name");
            sb.Append(@" from t_pub_plan_branch p left join t_bd_branch_info b on b.branch_no = p.branch_no");

            // Lists the plan's branches that have no stop record for this item and row id. rowid1
            // is a long written into the text as a number. The left join leaves branch_name NULL
            // for branches missing from the branch table.
            sb.AppendFormat(@" where p.plan_no = @plan_no and not exists(select 1 from t_pub_plan_stop_branch s where s.plan_no = p.plan_no and s.branch_no = p.branch_no and s.item_no = @item_no and s.row_id = {0})", rowid1.ToString());

            DataTable dt = _dbHelper.GetData(sb.ToString(), NewParm("@plan_no", plan_no1), NewParm("@item_no", item_no1));
            return dt;
        }
        #endregion

        #region 获取新功能列表
        /// <summary>
        /// 获取新功能列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetNewFuncList(string product_id, string m_type)
        {
            // Null when the tip table is missing. Otherwise it lists unexpired tips whose func_id
            // starts with m_type, with the menu name taken from the first four characters of
            // func_id.
            if (_dbHelper.DbObjectExists("t_sys_new_func_tip", "u"))
            {
                string sqlStr = @" select t_sys_new_func_tip.func_id,   
                 t_sys_new_func_tip.func_name, 
                 menu_name = isnull(t_sys_menu.menu_name, ''), 
                 t_sys_new_func_tip.func_objName,   
                 t_sys_new_func_tip.end_date  
                    FROM t_sys_new_func_tip left join t_sys_menu on left(t_sys_new_func_tip.func_id,4) = t_sys_menu.menu_id
                  where t_sys_new_func_tip.end_date >=getdate() and (func_id like @m_type)";
                return _dbHelper.GetData(sqlStr, new SqlParameter("@m_type", m_type + "%"));

            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 获取促销数据集
        /// <summary>
        /// 获取促销数据集
        /// </summary>
        /// <returns></returns>
        public DataSet GetPromoteRec(string plan_no, string card_type, string cardIdList,string productId)
        {
            SqlParameter[] parms;
            string tmpStr = string.Empty;
            /*11.0版本需要有批量参数传入，又不能影响其他产品，特此区别*/
            if (productId=="hbposv11")
            {
                tmpStr = "pr_get_promote_rec_11";//调用存储过程名称
                parms = new SqlParameter[] {
                                                new SqlParameter("@plan_no",plan_no),
                                                new SqlParameter("@byVipType",card_type),
                                                new SqlParameter("@cardIdList",cardIdList),
                                                new SqlParameter("@productId",productId)
                                            };
            }
            else
            {
                tmpStr = "pr_get_promote_rec";
                parms = new SqlParameter[] {
                                                new SqlParameter("@plan_no",plan_no)
                                            };
            }
            return _dbHelper.GetDataSet(tmpStr, parms, true);
        }


        public bool ExistsTable(string tableName)
        {
            return _dbHelper.DbObjectExists(tableName, "u");
        }
        #endregion

        #region 上传功能点点击
        /// <summary>
        /// 上传功能点点击
        /// </summary>
        /// <param name="productId">产品主键</param>
        /// <param name="funcId">菜单ID</param>
        /// <param name="funcName">菜单名称</param>
        /// <returns></returns>
        public bool UpdateCustHitCount(string productId, string funcId, string funcName)
        {
            string sqlStr = "";
            try
            {
                // Four product ids count hits in t_cust_data. com_flag is '0' for functions listed
                // in t_cust_func_list and '1' otherwise.
                if (productId == "hbposv10" || productId == "hbposv11" || productId == "okbh11" || productId == "hbposev9")
                {
                    // A missing count table returns false before any SQL is built.
                    if (!_dbHelper.DbObjectExists("t_cust_data", "u"))
                    {
                        //为了避免商户没有执行升级脚本遇到了问题，在这里做一个兼容，如果t_cust_data不存在，那么也让用户继续执行
                        return false;
                    }
                    sqlStr = @"if exists(select 1 from t_cust_func_list where func_id =@func_id)
                    begin
                       if exists(select 1 from t_cust_data where func_id =@func_id)
                          update t_cust_data set hit_count = isnull(hit_count,0) + 1,com_flag = '0' where func_id = @func_id
                       else
                         insert into t_cust_data(func_id,func_name,hit_count,com_flag) 
                           values(@func_id,@func_name,1,'0')
                    end
                    else
                    begin
                        if exists(select 1 from t_cust_data where func_id =@func_id)
                          update t_cust_data set hit_count = isnull(hit_count,0) + 1,com_flag = '1' where func_id = @func_id
                       else
                         insert into t_cust_data(func_id,func_name,hit_count,com_flag) 
                           values(@func_id,@func_name,1,'1')
                    end";
                }
                else if (productId == "hbposepro")
                {
                    if (!_dbHelper.DbObjectExists("t_sys_menu_hitcnt", "u"))
                    {
                        return false;
                    }
                    // For this product only listed functions are counted, in t_sys_menu_hitcnt. An
                    // unlisted function runs the batch without changing anything.
                    sqlStr = @"if exists(select 1 from t_cust_func_list where func_id =@func_id)
                    begin
                       if exists(select 1 from t_sys_menu_hitcnt where menu_id =@func_id)
                          update t_sys_menu_hitcnt set hit_count = isnull(hit_count,0) + 1,com_flag = '0' where menu_id = @func_id
                       else
                         insert into t_sys_menu_hitcnt(menu_id,menu_name,hit_count,com_flag) 
                           values(@func_id,@func_name,1,'0')
                    end";
                }
                // A product id not handled above builds no SQL and still returns true.
                if (sqlStr.Length > 0)
                {
                    _dbHelper.ExecuteSql(sqlStr, new SqlParameter[] { NewParm("@func_id", funcId), NewParm("@func_name", funcName) });
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                LogWriter.WriteLog("执行_dal.UpdateCustHitCount出错，语句：" + sqlStr,false);
                return false;
            }
        }
        #endregion
        #region AI推送
        public bool sendAIPush(String wx_shopid, string oper_id, string mobile, string flag, bool lbRelaFlag, string msg, string planno, string card_id, String item_no, string productId)
        {
            try
            {
                string sql = "";
                List<SqlParameter> messParms = new List<SqlParameter>();
                // One specific product id writes no message row, only the item rows below. For the
                // others, flag "1" queues a text message, and any other flag queues a row in the
                // wx flow table.
                if (productId != "hbposv11")
                {
                    //发送短信标志flag=1
                    if (flag == "1")
                    {
                        sql = "insert into mess_t_mess_flow(cust_no,mobile,oper_id,oper_date,send_date,mess,region,memo) ";
                        sql += "values('',@mobile,@oper_id,getdate(),getdate(),@mess,0,'AI推送')";
                        messParms.Add(NewParm("@mobile", SISString.Str2Str(mobile)));
                        messParms.Add(NewParm("@oper_id", SISString.Str2Str(oper_id)));
                        messParms.Add(NewParm("@mess", SISString.Str2Str(msg)));
                    }
                    else //发送微信标志flag=2
                    {
                        if (wx_shopid.Length == 8)
                        {
                            // An 8-character shop id starting with '5' or '88' gets the extended
                            // template row with smstype '17'. The mobile value is stored in the
                            // openid column.
                            if (wx_shopid.Substring(0, 1) == "5" || wx_shopid.Substring(0, 2) == "88")
                            {
                                sql = @"INSERT INTO mess_t_wx_flow(cust_no,openid,oper_id,oper_date,send_date,mess,region,memo,first,keyword1,keyword2,keyword3,keyword4,keyword5,remark,smstype)
			                   Values('123',@mobile,@oper_id,getdate(),getdate(),@mess,'0','促销AI推送','促销AI推送',null,@mess,null,null,null,null,'17')";
                            }
                            else
                            {
                                sql = @"INSERT INTO mess_t_wx_flow(cust_no,openid,oper_id,oper_date,send_date,mess,region,memo)
			                    Values('',@mobile,@oper_id,getdate(),getdate(),@mess,'0','促销AI推送');";
                            }
                        }
                        else
                        {
                            sql = @"INSERT INTO mess_t_wx_flow(cust_no,openid,oper_id,oper_date,send_date,mess,region,memo)
			                    Values('',@mobile,@oper_id,getdate(),getdate(),@mess,'0','促销AI推送');";
                        }
                        messParms.Add(NewParm("@mobile", mobile));
                        messParms.Add(NewParm("@oper_id", oper_id));
                        messParms.Add(NewParm("@mess", msg));

                    }
                }
                
                string sql1 = "";
                string sql3 = "";
                string itemno1 = "";
                string qty = "";
                string itemlist = "";
                int len = 0;
                int len1 = 0;
                int relateNo = 0;
                List<SqlParameter> relateParms = new List<SqlParameter>();
                relateParms.Add(NewParm("@plan_no", SISString.Str2Str(planno)));
                relateParms.Add(NewParm("@card_id", SISString.Str2Str(card_id)));
                // Item rows are written only when lbRelaFlag is false, a card id is given and
                // item_no is not blank. A null card_id throws here, which ends in the catch and
                // returns false.
                if (!lbRelaFlag && card_id.Length > 0 && item_no.Trim().Length > 0)
                {
                    len = item_no.IndexOf(",");
                    if (len >= 0)
                    {
                        // The list is read as "item/qty" entries separated by commas: "A/2,B"
                        // becomes "A/2,B," and gives rows (A,2) and (B,1). A slash at position 0
                        // counts as no quantity.
                        if (!item_no.EndsWith(",")) item_no += ",";
                        while (len >= 0)
                        {
                            itemlist = item_no.Substring(0, len);
                            len1 = itemlist.IndexOf("/");
                            if (len1 > 0)
                            {
                                itemno1 = itemlist.Substring(0, len1);
                                qty = itemlist.Substring(len1 + 1);
                            }
                            else
                            {
                                itemno1 = itemlist;
                                qty = "1";
                            }

                            // Each entry gets numbered parameters @item_noN and @rec_flagN, so all
                            // inserts can run as one batch that shares @plan_no and @card_id.
                            sql1 += string.Format("insert into t_promote_rec_relate(plan_no,card_id,item_no,rec_flag) values(@plan_no,@card_id,@item_no{0},@rec_flag{0});", relateNo);
                            relateParms.Add(NewParm("@item_no" + relateNo.ToString(), SISString.Str2Str(itemno1)));
                            relateParms.Add(NewParm("@rec_flag" + relateNo.ToString(), SISString.Str2Str(qty)));
                            relateNo++;
                            sql3 += "'" + itemno1 + "',";
                            item_no = item_no.Substring(len + 1);
                            len = item_no.IndexOf(",");
                        }
                    }
                    else
                    {
                        len1 = item_no.IndexOf("/");
                        if (len1 > 0)
                        {
                            itemno1 = item_no.Substring(0, len1);
                            qty = item_no.Substring(len1 + 1);
                        }
                        else
                        {
                            itemno1 = item_no;
                            qty = "1";
                        }
                        sql1 += string.Format("insert into t_promote_rec_relate(plan_no,card_id,item_no,rec_flag) values(@plan_no,@card_id,@item_no{0},@rec_flag{0});", relateNo);
                        relateParms.Add(NewParm("@item_no" + relateNo.ToString(), SISString.Str2Str(itemno1)));
                        relateParms.Add(NewParm("@rec_flag" + relateNo.ToString(), SISString.Str2Str(qty)));
                        sql3 += "'" + itemno1 + "',";
                    }
                }
                if (sql3.Length > 0)
                {
                    sql3 = sql3.Substring(0, sql3.Length - 1);
                }

                // The message row and the item rows are written by separate calls with no
                // transaction. If the second write fails, the first stays in place and the method
                // returns false.
                if (!string.IsNullOrEmpty(sql) )
                {
                    if (_dbHelper.ExecuteSql(sql, messParms.ToArray()) <= 0)
                    {
                        return false;
                    }
                }

                if (sql1.Length > 0)
                {
                    if (_dbHelper.ExecuteSql(sql1, relateParms.ToArray()) <= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }
        #endregion
        #region 单据状态修改,已上传
        public bool UpdatePromOther4(string plan_no)
        {
            try
            {
                // Marks the plan as uploaded by setting other4 to '1'. An unknown plan_no still
                // returns true; only an exception returns false.
                string sql = "update t_pub_plan_master set other4 = '1' where plan_no = @plan_no";
                _dbHelper.ExecuteSql(sql, new SqlParameter[] { NewParm("@plan_no", SISString.Str2Str(plan_no)) });
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }
        #endregion
        
        #region AI上传外网
        /*AI上传外网*/
        public bool sendAIToOL(string planno, string productId)
        {
            return true;
        }
        #endregion
        #region 单据状态修改,取消促销成功
        public bool UpdatePromOther5(string plan_no)
        {
            try
            {
                // Sets other5 to '1' the same way, returning true unless an exception is thrown.
                string sql = "update t_pub_plan_master set other5 = '1' where plan_no = @plan_no";
                _dbHelper.ExecuteSql(sql, new SqlParameter[] { NewParm("@plan_no", SISString.Str2Str(plan_no)) });
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }
        #endregion

        #region 获取当前的加密锁ID
        public string Getdogid()
        {
            string sql = "";

            // When checklibrary_dog_id_flag is '1', the stored id is rebuilt character by
            // character with a shift based on position and length, then reversed. An empty stored
            // value gives a fixed constant. Otherwise the stored value is returned unchanged.
            sql = @"if exists(select 1 from t_sys_system where sys_var_id = 'checklibrary_dog_id_flag' and sys_var_value = '1')
begin
declare @as_source varchar(50)
select @as_source = sys_var_value from t_sys_system where sys_var_id like 'checklibrary_dog_id'
if @as_source is null or @as_source=''
begin
select '00000000' as sys_var_value
return
end
declare @i int,@ll_len int
declare @ls_text varchar(50),@ls_result varchar(50)
select @ls_text=ltrim(rtrim(@as_source))
select @ll_len=len(@ls_text)
select @ls_result=''
select @i=1
while @i<=@ll_len
begin
select @ls_result=@ls_result+char(ascii(substring(@ls_text,@i,1)) - (2 * (@ll_len - @i - 2)))
select @i=@i+1
end
select reverse(@ls_result) as sys_var_value
end
else
begin
select sys_var_value from t_sys_system where sys_var_id like 'checklibrary_dog_id'
end
";

            object obj = _dbHelper.GetSingle(sql);
            // Null when the batch returns no value or NULL, otherwise the value as a string.
            if (obj == null || obj == DBNull.Value)
                return null;
            else
                return SISString.TryStr(obj);
        }
        #endregion

        #region 获取门店
        /// <summary>
        /// AI推送，获取门店
        /// </summary>
        /// <returns></returns>
        public DataTable GetBranchAI(string planno)
        {
            // Lists the plan's branches with address and phone. The left join gives NULL details
            // for branch numbers missing from the branch table.
            StringBuilder sb = new StringBuilder();
            sb.Append("select b.branch_no,b.branch_name,b.address,b.branch_tel");
            sb.Append(" from t_pub_plan_branch left join t_bd_branch_info b on t_pub_plan_branch.branch_no = b.branch_no");
            sb.Append(" where t_pub_plan_branch.plan_no = @plan_no");
            DataTable dt = _dbHelper.GetData(sb.ToString(), NewParm("@plan_no", planno));
            return dt;
        }
        #endregion
        #region 推送促销表
        /// <summary>
        /// 推送促销表
        /// </summary>
        /// <returns></returns>
        public DataTable Getpromote_info(string planno)
        {
            StringBuilder sb = new StringBuilder();
            // Returns the plan's header fields: dates, week, time window and member type.
            sb.Append("select plan_no,rule_no,begin_date,end_date,week,confirm_date,is_time,time_begin,time_end,vip_type");
            sb.Append(" from t_pub_plan_master");
            sb.Append(" where plan_no = @plan_no");
            DataTable dt = _dbHelper.GetData(sb.ToString(), NewParm("@plan_no", planno));
            return dt;
        }
        #endregion
        #region 商品明细
        /// <summary>
        /// AI推送，商品明细
        /// </summary>
        /// <returns></returns>
        public DataTable GetItemAI(string planno)
        {
            StringBuilder sb = new StringBuilder();
            // The inner join drops flow rows whose item has no info row. An item that appears in
            // several flow rows is listed once per row.
            sb.Append("select i.item_no as item_no,i.item_name as item_name,i.unit_no as unit_no,i.item_size as item_size,i.sale_price as sale_price");
            sb.Append(" from t_bd_item_info i inner join t_pub_plan_flow f on i.item_no = f.item_no ");
            sb.Append(" where f.plan_no = @plan_no");
            DataTable dt = _dbHelper.GetData(sb.ToString(), NewParm("@plan_no", planno));
            return dt;
        }
        #endregion
        #region t_pub_plan_flow 商品参数表
        /// <summary>
        /// 商品参数表
        /// </summary>
        /// <returns></returns>
        public DataTable GetPromote_itemAI(string planno)
        {
            StringBuilder sb = new StringBuilder();
            // For rules starting with 'DD' the rate is reported as sale_price; for other rules the
            // price is.
            sb.Append("select plan_no,item_no,amt,(case when left(rule_no,2) = 'DD' then rate else price end) as sale_price");
            sb.Append(" from t_pub_plan_flow");
            sb.Append(" where plan_no = @plan_no");
            DataTable dt = _dbHelper.GetData(sb.ToString(), NewParm("@plan_no", planno));
            return dt;
        }
        #endregion
        #region 判断门店地址是否存在
        /// <summary>
        /// AI推送，判断是否存在门店地址
        /// </summary>
        /// <returns></returns>
        public bool Existsnulladdress(string planno)
        {
            string sql = "";
            object obj = null;
            // Also true when a plan branch has no row in t_bd_branch_info, because the left join
            // then gives a NULL address.
            sql = "select count(1) from t_pub_plan_branch left join t_bd_branch_info on t_pub_plan_branch.branch_no = t_bd_branch_info.branch_no where t_pub_plan_branch.plan_no = @plan_no and t_bd_branch_info.address is null";

            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@plan_no", planno) });
            return SISString.TryInt(obj) > 0;
        }
        #endregion

        #region 判断该促销方式能否支持推送单据
        /// <summary>
        /// 判断该促销方式能否支持推送单据
        /// </summary>
        /// <returns></returns>
        public bool IsSupportPushSheet(string planno)
        {
            string sql = "";
            object obj = null;
            // True only for plans whose range_flag is 'I' and whose rule is DD, PS, PT or PQ.
            sql = "select count(1) from t_pub_plan_master where plan_no = @plan_no and range_flag  = 'I' and rule_no in ('DD','PS','PT','PQ')";

            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@plan_no", planno) });
            return SISString.TryInt(obj) > 0;
        }
        #endregion

        #region 发送停用促销数据
        /// <summary>
        /// 发送停用促销数据
        /// </summary>
        /// <returns></returns>
        public bool sendStopAIToOL(string itemlist, String planno, string branchno, string productId,decimal Item_qty=0)
        {
            
            try
            {
                branchno = "";
                string dogId=Getdogid();
                List<clr_t_bd_branch_info> Lcbbi = new List<clr_t_bd_branch_info>();
                List<clr_t_promote_item_detail> Lcpid = new List<clr_t_promote_item_detail>();
                List<clr_t_promote_sheet> Lcps = new List<clr_t_promote_sheet>();
                clr_t_promote_item_detail cpid=new clr_t_promote_item_detail();
                clr_t_promote_sheet cps=new clr_t_promote_sheet();
                //商品为空，默认停止该促销方案。
                if (string.IsNullOrEmpty(itemlist) || itemlist.Trim().Length <= 0)
                {
                    cps = new clr_t_promote_sheet();
                    cps.Plan_no = planno;
                    Lcps.Add(cps);
                }
                if (!string.IsNullOrEmpty(itemlist) && itemlist.Trim().Length > 0)
                {
                    cpid = new clr_t_promote_item_detail();
                    cpid.Plan_no = planno;
                    cpid.Item_no = itemlist;
                    cpid.Item_qty = Item_qty;

                    Lcpid.Add(cpid);
                }

                clr_Request_data CRD = new clr_Request_data();
                CRD.Dongle_no = dogId;
                CRD.Product_id = productId;
                CRD.clr_t_bd_branch_info = Lcbbi;
                CRD.clr_t_promote_item_detail = Lcpid;
                CRD.clr_t_promote_sheet = Lcps;

                // The request is serialized to JSON, logged, AES-encrypted and posted as the body,
                // with a 10-second timeout. The address comes from the AiPromoteUrl app setting.
                string strAllData = JsonConvert.SerializeObject(CRD);
                LogWriter.WriteLog("clr_Request_data为：" + strAllData.ToString(), false);
                string encryptStr = SIEntrypt.EncodeAES(strAllData, "YOUR-AES-KEY-16B", "YOUR-AES-IV--16B");
                string url = (System.Configuration.ConfigurationManager.AppSettings["AiPromoteUrl"] ?? "http://aipromote.example") + "/AI/ClrPromote";
                

                //推送。
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(encryptStr);
                request.ContentLength = postData.Length;
                Stream outputStream = request.GetRequestStream();
                outputStream.Write(postData, 0, postData.Length);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();              
                Stream myResponseStream = response.GetResponseStream();
                string retString=string.Empty;
                using (System.IO.StreamReader reader = new System.IO.StreamReader(myResponseStream, System.Text.Encoding.UTF8))
                {
                    retString = reader.ReadToEnd();
                    // Surrounding double quotes are trimmed before decryption, so a reply sent as
                    // a JSON string literal is decrypted as the bare text.
                    retString = retString.Trim(new char[] { '"' });
                }
                retString = SIEntrypt.DecodeAES(retString, "YOUR-AES-KEY-16B", "YOUR-AES-IV--16B");
                Response_data stadata = JsonConvert.DeserializeObject<Response_data>(retString);

                // res_code 0 means success. Either way the service's message is logged, and any
                // exception along the way also returns false.
                if (stadata.res_code == 0)
                {
                    LogWriter.WriteLog(stadata.msg, false);
                    return true;
                }
                else
                {
                    LogWriter.WriteLog(stadata.msg, false);
                    return false;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// 保存二维码图片到数据库
        /// </summary>
        /// <param name="filedata"></param>
        public void SaveQRCodeToDB(byte[] filedata, out string ret)
        {
            ret = "";
            IDbTransaction Trans = _dbHelper.BeginSQLTrans();
            try
            {
                // The procedure receives the image bytes with print flag '1' and type '3', inside
                // a transaction. An empty ret means it was committed; otherwise ret holds the
                // error and the transaction is rolled back.
                string sql = "exec pr_save_wxd_qrcode_image @image,@is_qrcode_print,@qrcode_type";
                var paras = new List<SqlParameter>();
                var para_image = new SqlParameter("@image", SqlDbType.Binary);
                para_image.Value = filedata;
                paras.Add(para_image);

                var para = new SqlParameter("@is_qrcode_print", SqlDbType.Char);
                para.Value = "1";
                paras.Add(para);

                var para1 = new SqlParameter("@qrcode_type", SqlDbType.Char);
                para1.Value = "3";
                paras.Add(para1);

                _dbHelper.ExecuteSqlEx(sql, paras, Trans);
                Trans.Commit();
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Trans.Rollback();
            }
        }

        public void SaveQRCodeToDB(string fileName, out string ret)
        {
            ret = "";
            // The file is read before the transaction starts, so a missing or locked file throws
            // to the caller instead of being reported through ret.
            byte[] dataArray = System.IO.File.ReadAllBytes(fileName);

            IDbTransaction Trans = _dbHelper.BeginSQLTrans();
            try
            {
                string sql = "exec pr_save_wxd_qrcode_image @image,@is_qrcode_print,@qrcode_type";
                var paras = new List<SqlParameter>();
                var para_image = new SqlParameter("@image", SqlDbType.Binary);
                para_image.Value = dataArray;
                paras.Add(para_image);

                var para = new SqlParameter("@is_qrcode_print", SqlDbType.Char);
                para.Value = "1";
                paras.Add(para);

                var para1 = new SqlParameter("@qrcode_type", SqlDbType.Char);
                para1.Value = "3";
                paras.Add(para1);

                _dbHelper.ExecuteSqlEx(sql, paras, Trans);
                Trans.Commit();
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                Trans.Rollback();
            }
        }

        #region 获取促销方式编号
        /// <summary>
        /// 获取促销方式编号
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public string GetRuleNo(string plan_no)
        {
            string sql = "";
            object obj = null;
            // Returns the plan's rule number, or whatever TryStr makes of a missing value.
            sql = "select rule_no from t_pub_plan_master where plan_no = @plan_no";
            obj = _dbHelper.GetSingle(sql, new SqlParameter[] { NewParm("@plan_no", plan_no) });
            return SISString.TryStr(obj);
        }
        #endregion

        /// <summary>
        /// 保存记录到MSP库
        /// </summary>
        /// <param name="messFlow"></param>
        /// <returns></returns>

       public bool SaveMspMess(t_msp_mess_flow messFlow)
       {
           try
           {
               // Both dates are set by the server clock. A null property would leave its parameter
               // without a value, so the insert fails, the error is logged and the method returns
               // false.
               string sql = @"insert into t_msp_mess_flow(cust_no,mobile,openid,oper_id,mess,region,memo,error,first,keyword1,keyword2,keyword3,keyword4,keyword5,remark,oper_date,send_date)
                            values(@cust_no,@mobile,@openid,@oper_id,@mess,@region,@memo,@error,@first,@keyword1,@keyword2,@keyword3,@keyword4,@keyword5,@remark,getdate(),getdate())";
               var paras=new SqlParameter[] 
               {
                   new SqlParameter("@cust_no",messFlow.cust_no),
                   new SqlParameter("@mobile",messFlow.mobile),
                   new SqlParameter("@openid",messFlow.openid),
                   new SqlParameter("@oper_id",messFlow.oper_id),
                   new SqlParameter("@mess",messFlow.mess),
                   new SqlParameter("@region",messFlow.region),
                   new SqlParameter("@memo",messFlow.memo),
                   new SqlParameter("@error",messFlow.error),
                   new SqlParameter("@first",messFlow.first),
                   new SqlParameter("@keyword1",messFlow.keyword1),
                   new SqlParameter("@keyword2",messFlow.keyword2),
                   new SqlParameter("@keyword3",messFlow.keyword3),
                   new SqlParameter("@keyword4",messFlow.keyword4),
                   new SqlParameter("@keyword5",messFlow.keyword5),
                   new SqlParameter("@remark",messFlow.remark)
               
               };

                _dbHelper.ExecuteSql(sql,paras);
                return true;
            }
            catch (Exception ex)
           {
               LogWriter.WriteErrLog(ex);
               return false;
           }
        }

        #region 获取会员列表
        /// <summary>
        /// 获取会员列表
        /// </summary>
        /// <param name="card_type"></param>
        /// <returns></returns>
        public DataTable GetYunVipList(string card_type)
        {
            // Returns every column for members of the given card type.
            string sql = "select * from t_rm_vip_info where card_type= @card_type";
            return _dbHelper.GetData(sql, NewParm("@card_type", card_type));
        }
        #endregion

        /// <summary>
        /// 插入零时表
        /// </summary>
        /// <returns></returns>
        public int TmpVipTypeInsert()
        {
            // Adds each card id from the purchase history that is not yet in the temporary table,
            // with an empty type to fill in later. Returns the number of rows inserted.
            string sql = @"insert into t_pub_vip_tmp(card_id,card_type,oper_date,other1,other2,other3) 
                           select distinct card_id,'',getdate(),'','','' from t_rm_vip_buy_his
                           where not exists(select 1 from t_pub_vip_tmp where card_id = t_rm_vip_buy_his.card_id)";
            return _dbHelper.ExecuteSql(sql);
        }

        /// <summary>
        /// 获取促销零时表的数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetTmpVipType()
        {
            // Returns temporary rows whose type is still empty or NULL, the ones TmpVipTypeModify
            // fills in.
            string sql = @"select card_id,card_type from t_pub_vip_tmp where isnull(card_type,'') = ''";

            return _dbHelper.GetData(sql);
        }

        /// <summary>
        /// 更新促销会员类型
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int TmpVipTypeModify(List<t_rm_vip_info> list)
        {
            // One UPDATE per member, with values quote-escaped by SqlLiteral. The statements are
            // sent through ExecuteSqlTran in batches of 5000.
            int ret = 0;
            List<string> strlist = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                string strSql = "update t_pub_vip_tmp set card_type = '" + SqlLiteral(SISString.TryStr(list[i].card_type)) + "',oper_date = getdate() where card_id = '" + SqlLiteral(SISString.TryStr(list[i].card_id)) + "'";
                strlist.Add(strSql);
                if (strlist.Count == 5000)
                {
                    ret = _dbHelper.ExecuteSqlTran(strlist);
                    strlist = new List<string>();
                }
            }
            if (strlist.Count > 0)
            {
                // ret keeps only the last batch's result: 12000 members run as 5000, 5000 and
                // 2000, and the third call's result is returned. An empty list runs nothing and
                // returns 0.
                ret = _dbHelper.ExecuteSqlTran(strlist);
            }
            return ret;
        }
    }

}
