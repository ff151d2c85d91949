/*
 * Replaces local copies of downloaded till transactions and their payment and sales lines. For
 * each batch, rows in the flow, payment and sales tables whose flow_no is in the batch are
 * deleted, and then each transaction and its child lines are inserted. The table's sync endpoint
 * timestamp is moved in the same transaction, so a failure rolls everything back. Insert
 * statements are built from the local table schema before the transaction opens, and a schema
 * mismatch ends the call with -1 before anything is touched.
 */
using log4net;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace JALVINO.SH.Service.Business.Trans
{
    public class PosFlowDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            List<PosFlow> list = responseDTO.GetResponseData<List<PosFlow>>();
            // A null list is reported and handled like an empty one. 0 means nothing to do, while
            // -1 is kept for failures.
            ReportProgress(string.Format("获取到：{0}条数据", (list == null ? 0 : list.Count)));
            if (list == null || list.Count <= 0) return 0;

            int i = 0;
            // Builds one VarChar(100) parameter per transaction, named by position as ToList
            // enumerates, so three flows give @p0, @p1 and @p2.
            var param = list.Select(p => new FakeMsSqlParameter(string.Format("@p{0}", (i++).ToString()), p.flow_no) { SqlDbType = SqlDbType.VarChar, Size = 100 }).OfType<FakeParameter>().ToList();
            // For example "[flow_no] IN ( @p0, @p1, @p2 )". The same clause serves all three
            // tables, so child lines are matched through their parent's flow_no.
            string where = string.Format("[flow_no] IN ( {0} )", string.Join(", ", param.Select(n => n.Name)));
            

            string tableName = "t_rm_posflow";
            string sqlinsert = CreateInsertSql(tableName, typeof(PosFlow), downloadParameter);
            // CreateInsertSql has already reported the error through DownloadError when it returns
            // empty.
            if (string.IsNullOrEmpty(sqlinsert)) return -1;
            string deleteflow = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, where);

            tableName = "t_rm_pospay";
            string pospaySql = CreateInsertSql(tableName, typeof(PosPay), downloadParameter);
            if (string.IsNullOrEmpty(pospaySql)) return -1;
            string deletepay = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, where);

            tableName = "t_rm_possale";
            string possaleSql = CreateInsertSql(tableName, typeof(PosSale), downloadParameter);
            if (string.IsNullOrEmpty(possaleSql)) return -1;
            string deletesale = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, where);

            try
            {
                _dbContext.Session.BeginTransaction();
                // Deleting before inserting makes a re-downloaded flow replace its old rows
                // instead of adding duplicates.
                _dbContext.Session.ExecuteNonQuery(deleteflow, CommandType.Text, param.Clone().ToArray());
                _dbContext.Session.ExecuteNonQuery(deletepay, CommandType.Text, param.Clone().ToArray());
                _dbContext.Session.ExecuteNonQuery(deletesale, CommandType.Text, param.Clone().ToArray());
                foreach (var p in list)
                {
                    _dbContext.SqlQuery(sqlinsert, p, CommandType.Text);
                    // If PosPays or PosSales is null, ForEach throws into the catch and the whole
                    // batch is rolled back.
                    p.PosPays.ForEach(b => _dbContext.SqlQuery(pospaySql, b, CommandType.Text));
                    p.PosSales.ForEach(b => _dbContext.SqlQuery(possaleSql, b, CommandType.Text));
                }

                // On the first download of this table, this inserts the endpoint with
                // end_cm_com_no -1. Later downloads only move end_timestamp and update_date.
                // Because it runs inside the transaction, the endpoint advances only when the rows
                // are saved.
                _dbContext.SqlQuery("IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) \r\n                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE \r\n                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END", 
                    new { com_table = downloadParameter.TableName, end_timestamp = responseDTO.CurrentTimestamp, end_cm_com_no = -1, update_date = DateTime.Now }, CommandType.Text);
                _dbContext.Session.CommitTransaction();
                // The success log carries the saved flow numbers, for example "F1, F2", in its
                // Error field.
                string keys = string.Join(", ", list.Select(x => x.flow_no));
                WriteTransLog(new DataTransLogDTO
                {
                    Dir = TransDirection.Download,
                    DisplayName = "",
                    TableName = downloadParameter.TableName,
                    Error = keys,
                    Success = true,
                    ElapsedTime = ExecuteTime,
                    RowCount = list.Count,
                    TransTime = DateTime.Now
                });
                return list.Count;
            }
            catch (Exception e)
            {
                // The rollback also undoes the deletes, so old copies survive a failed batch.
                _dbContext.Session.RollbackTransaction();
                DownloadError(e.Message, downloadParameter, e);
                return -1;
            }
        }
        private string CreateInsertSql(String tableName, Type dtoType, DownloadParameter p)
        {
            var errMsg = string.Empty;
            // This cast succeeds only when _dbHelper is an MsSqlHelper. It runs outside
            // HandleData's try.
            var schema = ((MsSqlHelper)_dbHelper).GetTableSchema(tableName);
            if (schema == null)
            {
                DownloadError(string.Format("{0}写入时发生错误：本地找不到表结构信息。", tableName), p, null);
                return string.Empty;
            }

            var matchedColumns = GetMatchedColumns(schema, dtoType, ref errMsg);
            if (matchedColumns == null)
            {
                DownloadError(errMsg, p, null);
                return string.Empty;
            }
            var cols = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("[{0}]", c.ColumnName)));
            var vals = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("@{0}", c.ColumnName)));
            return string.Format("INSERT INTO [dbo].[{0}] ( {1} ) VALUES ( {2} )", tableName, cols, vals);
        }
        /// <summary>
        /// Keeps every schema column except com_no, timestamp and time_stamp, and nullable non-key
        /// columns with no DTO property of the same name. It fails with errMsg
        /// when a non-nullable or primary-key column has no DTO property of the same name, compared
        /// ignoring case.
        /// </summary>
        private List<EVMETOR.Core.Data.Schema.Column> GetMatchedColumns(EVMETOR.Core.Data.Schema.Table schema, Type dataType, ref string errMsg)
        {
            var dataProps = dataType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty).Select(p => p.Name);
            var matches = new List<EVMETOR.Core.Data.Schema.Column>();
            foreach (var field in schema.Columns)
            {
                //排除公共字段值
                if (string.Equals(field.ColumnName, "com_no")
                    || string.Equals(field.ColumnName, "timestamp")
                    || string.Equals(field.ColumnName, "time_stamp", StringComparison.CurrentCultureIgnoreCase)) 
                    continue;

                // Nullable non-key columns with no matching property are left out of the column list.
                if (!field.IsNullable || field.IsPrimaryKey)
                {
                    //检查不可空的字段是否有DTO数据
                    if (!dataProps.Any(p => string.Equals(p, field.ColumnName, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        errMsg = string.Format("下载[{0}]时发生错误：不可空字段[{1}]没有对应的数据结构！",
                            schema.TableName, field.ColumnName);
                        return null;
                    }
                }
                else if (!dataProps.Any(p => string.Equals(p, field.ColumnName, StringComparison.CurrentCultureIgnoreCase)))
                    continue;
                matches.Add(field);
            }
            return matches;
        }
    }
}
