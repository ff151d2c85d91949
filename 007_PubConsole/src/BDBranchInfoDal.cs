/*
 * Reads the t_bd_branch_info branch table through the DBHelper given at construction. It offers a
 * lookup of one branch, a list of branch numbers and names, a search by number prefix, and selects
 * that are either unfiltered or filtered by ListParams. Each method builds its SQL text and passes
 * values as SqlParameters where it has any. The result is the DataTable returned by
 * DBHelper.GetData.
 */
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace PubConsole
{
    public class BDBranchInfoDal
    {
        /// <summary>
        /// Every query runs through this helper; the class holds no other state.
        /// </summary>
        private DBHelper _helper;
        public BDBranchInfoDal(DBHelper helper)
        {
            _helper = helper;
        }
        /// <summary>
        /// 根据机构编号，获取t_bd_branch_info这个表。
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public DataTable GetBranchInfo(string branch_no)
        {

            // Returns every column of the branch with this exact number, or zero rows when no
            // branch matches.
            string sql = @" select * from t_bd_branch_info where branch_no = @branch_no ";
            return _helper.GetData(sql.ToString(),
                                 new SqlParameter("@branch_no", branch_no));


        }
        public DataTable GetBranchInfo()
        {
            // The columns are aliased, so callers read them as no and name rather than by the
            // table's own column names.
            string sql = @" select branch_no as no,branch_name as name from t_bd_branch_info ";
            return _helper.GetData(sql.ToString());
        }

        public DataTable GetCurrentBranch(string banchNo)
        {
            // This is a prefix match: SQL appends '%' to the value, so '01' matches 01, 0101, 012
            // and so on, and an empty string matches every branch.
            string sql = "select branch_no as vg_branch_no,branch_name from dbo.t_bd_branch_info where branch_no like @banchNo+'%'";
            return _helper.GetData(sql, new SqlParameter("banchNo", banchNo));
        }
        #region 瘦DAL

        /// <summary>
        /// 获取t_bd_branch_info列表
        /// </summary>
        /// <returns>数据表</returns>
        public DataTable Select()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(string.Empty);
            strSql.Append("select * ");
            strSql.Append(" FROM t_bd_branch_info ");
            return _helper.GetData(strSql.ToString());
        }

        /// <summary>
        /// 得到分页数据
        /// </summary>
        public System.Data.DataTable Select(ListParams listParms)
        {
            // A null listParms and a listParms with an empty where clause both return all rows.
            System.Text.StringBuilder selectFrom = new System.Text.StringBuilder(string.Empty);
            selectFrom.Append("select * ");
            selectFrom.Append(" FROM t_bd_branch_info ");
            if (listParms == null)
            {
                return _helper.GetData(selectFrom.ToString());
            }

            //where中不包括WHERE单词
            string where = listParms.GetWhereSentence();
            SqlParameter[] sqlParms = listParms.SqlParms;

            //得到前台传过来的参数存放在this.ListParms里。
            if (where.Length > 0)
            {
                // The text from GetWhereSentence is appended directly after the table name.
                // SqlParms supply the values for its placeholders.
                selectFrom.Append(where);

                return _helper.GetData(selectFrom.ToString(), sqlParms);
            }

            return _helper.GetData(selectFrom.ToString());
        }
        #endregion
    }
}
