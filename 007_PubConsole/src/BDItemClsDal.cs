/*
 * Queries the t_bd_item_cls category table. It offers a prefix search over several comma-separated
 * category codes, a full list that includes parent codes, and selects that are either unfiltered
 * or filtered by ListParams. Every result comes from the shared DBHelper's GetData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;


namespace PubConsole
{
    public class BDItemClsDal
    {
        private DBHelper _helper;
        public BDItemClsDal(DBHelper helper)
        {
            _helper = helper;
        }
        public DataTable GetClsData(string filterValue)
        {
            // Example: "01,,03" splits into three entries and the blank middle one is skipped.
            // This gives two SELECTs tagged cls_row_id 0 and 2, joined by UNION, with @cls0='01'
            // and @cls2='03'.
            string[] data = filterValue.Split(new char[] { ',' });
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int row = 0; row < data.Length; row++)
            {
                string val = SISString.TryStr(data[row]);
                // Blank entries are skipped; all-blank input gets an empty query below.
                if (val == string.Empty) continue;
                if (sql.Length > 0) sql.Append(" union ");
                // cls_row_id is the entry's position in the input, which maps each result back to
                // the code it matched. Because the id differs for each SELECT, UNION keeps a
                // category once for every prefix it matches.
                sql.Append(" select " + row.ToString() + " as cls_row_id, item_clsno,item_clsname FROM t_bd_item_cls where item_clsno like @cls" + row.ToString() + "+'%'");
                parameters.Add(new SqlParameter("@cls" + row.ToString(), val));

            }
            // The 1=0 query returns no rows but keeps the same three columns as a normal result.
            if (sql.Length == 0) sql.Append(" select 0 as cls_row_id, item_clsno,item_clsname FROM t_bd_item_cls where 1=0");
            return _helper.GetData(sql.ToString(), parameters.ToArray());
        
        }

        /// <summary>
        /// 查找全部类别，带有父节点信息字段
        /// </summary>
        /// <returns></returns>
        public DataTable GetClsData()
        {
            // cls_parent is included, so each row names its parent category.
            string sql = @" select item_clsno,item_clsname,cls_parent FROM t_bd_item_cls ";
            return _helper.GetData(sql);
        
        }
        #region 瘦DAL

        /// <summary>
        /// 获取t_bd_item_cls列表
        /// </summary>
        /// <returns>数据表</returns>
        public DataTable Select()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(string.Empty);
            strSql.Append("select * ");
            strSql.Append(" FROM t_bd_item_cls ");
            return _helper.GetData(strSql.ToString());
        }

        /// <summary>
        /// 得到分页数据
        /// </summary>
        public System.Data.DataTable Select(ListParams listParms)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder(string.Empty);
            // item_clsno is repeated as item_no ahead of every column.
            strSql.Append("select item_clsno as item_no, * ");
            strSql.Append(" FROM t_bd_item_cls ");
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
                // The where text goes right after the table name, and its SqlParms carry the
                // values.
                strSql.Append(where);

                return _helper.GetData(strSql.ToString(), sqlParms);
            }

            // Without where text every row is returned, as for a null listParms.
            return _helper.GetData(strSql.ToString());
        }
        #endregion
    }
}
