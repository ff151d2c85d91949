/*
 * Business-layer wrapper, implementing IBaseBll, for per-operator, per-window column settings. It
 * forwards queries and edits to SYSColumnsDal, turns the DAL's affected-row counts into success
 * flags, and maps a result row onto a t_pub_sys_columns model.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace PubConsole
{
    public class SYSColumnsBll : IBaseBll
    {        
        DBHelper _helper;
        SYSColumnsDal _dal;

        public SYSColumnsBll(DBHelper helper)
        {
            // The DAL is built from the supplied helper and reused by every call on this instance.
            _dal = new SYSColumnsDal(helper);
        }

       

        public bool Exists(IEntity entity)
        {
            return _dal.Exists(entity);
        }

        public bool Insert(IEntity entity)
        {
            // Success means the DAL reported more than zero affected rows; zero or a negative
            // count gives false. Update and Delete follow the same rule.
            return _dal.Insert(entity) > 0;
        }

        public bool Update(IEntity entity)
        {
            return _dal.Update(entity) > 0;
        }

        public bool Delete(IEntity entity)
        {
            return _dal.Delete(entity) > 0;
        }

        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        public DataTable Select()
        {
            return _dal.Select();
        }

        public IEntity DataRowToIEntity(DataRow row)
        {
            // Every listed column must exist in the row, or the DataRow indexer throws
            // ArgumentException. table_id, page_size and def_page_size go through TryInt, and
            // oper_date goes through TryDateTime. The order, width, visibility and flag columns
            // stay strings.
            t_pub_sys_columns model = new t_pub_sys_columns();
            {
                model.frm_id = SISString.TryStr(row["frm_id"]);
                model.table_id = SISString.TryInt(row["table_id"]);
                model.oper_id = SISString.TryStr(row["oper_id"]);
                model.frm_name = SISString.TryStr(row["frm_name"]);
                model.oper_date = SISString.TryDateTime(row["oper_date"]);
                model.page_size = SISString.TryInt(row["page_size"]);
                model.def_page_size = SISString.TryInt(row["def_page_size"]);
                model.col_id = SISString.TryStr(row["col_id"]);
                model.col_order = SISString.TryStr(row["col_order"]);
                model.col_name = SISString.TryStr(row["col_name"]);
                model.col_flag = SISString.TryStr(row["col_flag"]);
                model.col_format = SISString.TryStr(row["col_format"]);
                model.col_defname = SISString.TryStr(row["col_defname"]);
                model.col_width = SISString.TryStr(row["col_width"]);
                model.col_defwidth = SISString.TryStr(row["col_defwidth"]);
                model.col_visible = SISString.TryStr(row["col_visible"]);
                model.col_defvisible = SISString.TryStr(row["col_defvisible"]);
            }
            return model;
        }

        /// <summary>
        /// 获取指定操作员 窗口ID的用户自定义列设置
        /// </summary>
        public DataTable SelectTableColumn(string oper_id, string frm_id, int table_id)
        {
            // Forwards the three keys as given and returns SYSColumnsDal's table.
            return _dal.SelectTableColumn(oper_id, frm_id, table_id);
        }
    }
}
