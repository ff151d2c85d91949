/*
 * Gives data access to the t_bd_item_brand brand table. It offers an existence check on the
 * two-column key (item_brandno, item_flag), an unfiltered list and a ListParams-filtered list. It
 * also builds typed SqlParameter arrays from a key or from a DataRow. When the brand table does
 * not exist, the unfiltered list is drawn from brand codes in t_bd_base_code under the same three
 * column names. All queries go through the injected DBHelper, and Exists pairs its count query
 * with the key parameters built here.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// 数据访问类:BDItemBrandDal
    /// </summary>
    public class BDItemBrandDal
    {
        private DBHelper _helper;
        public BDItemBrandDal(DBHelper helper)
        {
            _helper = helper;
        }
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(string item_brandno, string item_flag)
        {
            // DBHelper.Exists runs the count(1) query with the key parameters and turns the count
            // into the true or false result.
            return _helper.Exists(GetExistsSql(), GetKeyParamete(item_brandno, item_flag));
        }
        /// <summary>
        /// 获取Exists语句
        /// </summary>
        /// <returns></returns>
        public string GetExistsSql()
        {
            return @"select count(1) from t_bd_item_brand where item_brandno=@item_brandno and item_flag=@item_flag ";
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public System.Data.DataTable Select()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(string.Empty);
            // DbObjectExists is asked about a user table ('U' is SQL Server's object type for user
            // tables). If the table is missing, base codes with type_no 'PP' are returned as
            // item_brandno, item_brandname and a null brand_parent. Callers therefore get the same
            // columns either way.
            if (_helper.DbObjectExists("t_bd_item_brand", "U"))
            {
                strSql.Append("select item_brandno,item_brandname,brand_parent ");
                strSql.Append(" FROM t_bd_item_brand ");
            }
            else
            {
                strSql.Append("select  item_brandno = code_id,item_brandname = code_name,brand_parent = null from t_bd_base_code where type_no='PP' ");
            }
            return _helper.GetData(strSql.ToString());
        }

        /// <summary>
        /// 得到分页数据
        /// </summary>
        public System.Data.DataTable Select(ListParams listParms)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(string.Empty);
            // item_brandno is repeated as item_no ahead of every column, so the result carries
            // both names.
            strSql.Append("select item_brandno as item_no,* ");
            strSql.Append(" FROM t_bd_item_brand ");
            if (listParms == null)
            {
                return _helper.GetData(strSql.ToString());
            }

            //where中不包括WHERE单词
            string where = listParms.GetWhereSentence();
            SqlParameter[] sqlParms = listParms.SqlParms;

            //得到前台传过来的参数存放在this.ListParms里。
            if (where.Length > 0)
            {
                // The where text from ListParams is appended directly after the table name, and
                // its SqlParms provide the values.
                strSql.Append(where);

                return _helper.GetData(strSql.ToString(), sqlParms);
            }

            // A listParms with no where text returns all rows, like a null listParms.
            return _helper.GetData(strSql.ToString());
        }
        /// <summary>
        /// 转换Key参数
        /// </summary>
        /// <returns></returns>
        public SqlParameter[] GetKeyParamete(string item_brandno, string item_flag)
        {
            // The sizes match the key columns: the brand number is up to 20 characters and the
            // flag is one character. The array order is item_brandno, then item_flag.
            SqlParameter[] parameters = {
					new SqlParameter("@item_brandno", SqlDbType.VarChar,20),
					new SqlParameter("@item_flag", SqlDbType.Char,1)};
            parameters[0].Value = item_brandno;
            parameters[1].Value = item_flag;

            return parameters;
        }
        /// <summary>
        /// 转换插入参数
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public SqlParameter[] GetRowParamete(DataRow row)
        {
            // There are eight parameters in a fixed order. The index-based assignments below must
            // stay in step with this list if a column is added or moved.
            SqlParameter[] parameters = {
					new SqlParameter("@item_brandno", SqlDbType.VarChar,20),
					new SqlParameter("@item_brandname", SqlDbType.VarChar,20),
					new SqlParameter("@item_flag", SqlDbType.Char,1),
					new SqlParameter("@brand_parent", SqlDbType.Char,6),
					new SqlParameter("@display_flag", SqlDbType.Char,1),
					new SqlParameter("@return_rate", SqlDbType.Decimal,5),
					new SqlParameter("@comp_rate", SqlDbType.Decimal,9),
					new SqlParameter("@trans_flag", SqlDbType.Char,1)};
            parameters[0].Value = row["item_brandno"];
            parameters[1].Value = row["item_brandname"];
            parameters[2].Value = row["item_flag"];

            // Only brand_parent and return_rate are checked before they are assigned. All other
            // values are copied from the row as they are.
            if (row["brand_parent"] == null)
            {
                parameters[3].Value = DBNull.Value;
            }
            else
            {
                parameters[3].Value = row["brand_parent"];
            }

            parameters[4].Value = row["display_flag"];

            if (row["return_rate"] == null)
            {
                parameters[5].Value = DBNull.Value;
            }
            else
            {
                parameters[5].Value = row["return_rate"];
            }


            parameters[6].Value = row["comp_rate"];
            parameters[7].Value = row["trans_flag"];

            return parameters;
        }
    }
}
