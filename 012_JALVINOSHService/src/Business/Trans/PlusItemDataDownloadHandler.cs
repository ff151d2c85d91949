/*
 * Replaces extra item data for the downloaded item numbers. Inside one transaction it deletes the
 * local rows for those item numbers, inserts every received row and upserts the table's
 * t_transfer_endpoint checkpoint. The INSERT statement comes from the local table schema matched
 * against PlusItemData; if the table or mapping can't be resolved, the problem is reported and -1
 * is returned before any change. A success is logged with the processed item numbers, and any
 * database error rolls everything back and returns -1.
 */
using Newtonsoft.Json;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Schema;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Web.UI;

namespace JALVINO.SH.Service.Business.Trans
{
    public class PlusItemDataDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            List<PlusItemData> rows = responseDTO.GetResponseData<List<PlusItemData>>();

            ReportProgress($"获取到：{(rows == null ? 0 : rows.Count)}条数据");

            if (rows == null || rows.Count <= 0) { return 0; }

            int i = 0;
            // Gives each item number its own parameter, @p0, @p1 and so on. The counter advances
            // as ToList runs the query once, so each name stays tied to its item.
            var items = rows.Select(p => new FakeMsSqlParameter(string.Format("@p{0}", i++.ToString()), p.item_no) { SqlDbType = SqlDbType.VarChar, Size = 20 }).OfType<FakeParameter>().ToList();

            string tableName = downloadParameter.TableName;
            string insertSql = CreateInsertSql(tableName, typeof(PlusItemData), downloadParameter);

            if (string.IsNullOrEmpty(insertSql)) { return -1; }

            try
            {
                _dbContext.Session.BeginTransaction();

                // Deletes run in pages of 500 parameters, below SQL Server's limit of 2100
                // parameters per request. The loop runs Count/500 + 1 times: 1200 items give pages
                // of 500, 500 and 200, while 1000 items give a third, empty page that the Any
                // check skips.
                if (items.Count > 500)
                {
                    for (int p = 0; p <= items.Count / 500; p++)
                    {
                        var pageitem = items.Skip(p*500).Take(500).ToArray();
                        string param = string.Format("[item_no] IN ( {0} )", string.Join(", ", pageitem.Select(n => n.Name)));
                        string deleteSql = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, param);

                        if (pageitem.Any())
                        {
                            _dbContext.Session.ExecuteNonQuery(deleteSql, CommandType.Text, ParameterUtils.Clone(pageitem).ToArray());
                        }
                    }
                }
                else
                {
                    string param = string.Format("[item_no] IN ( {0} )", string.Join(", ", items.Select(n => n.Name)));
                    string deleteSql = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, param);
                    _dbContext.Session.ExecuteNonQuery(deleteSql, CommandType.Text, items.Clone().ToArray());
                }


                // Inserts follow the deletes in the same transaction, so stored rows for these
                // item numbers are replaced by the received ones.
                foreach (PlusItemData rowData in rows)
                {
                    _dbContext.SqlQuery(insertSql, rowData, CommandType.Text);
                }

                // A new checkpoint row gets end_cm_com_no -1. An existing row keeps its delete
                // index and takes the new timestamp and update time.
                _dbContext.SqlQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                                                  new { com_table = downloadParameter.TableName, end_timestamp = responseDTO.CurrentTimestamp, end_cm_com_no = -1, update_date = DateTime.Now }, CommandType.Text);

                _dbContext.Session.CommitTransaction();

                // The comma-joined item numbers go into the log's Error field even though the
                // entry is marked successful.
                string ss = string.Join(", ", rows.Select(x => x.item_no));

                WriteTransLog(new DataTransLogDTO()
                {
                    Dir = TransDirection.D,
                    DisplayName = "",
                    TableName = downloadParameter.TableName,
                    Error = ss,
                    Success = true,
                    ElapsedTime = ExecuteTime,
                    RowCount = rows.Count,
                    TransTime = DateTime.Now
                });

                return rows.Count;
            }
            catch (Exception exp)
            {
                _dbContext.Session.RollbackTransaction();
                DownloadError(exp.Message, downloadParameter, exp);
                return -1;
            }
        }

        /// <summary>
        /// Reports the problem and returns an empty string when the local table has no schema, or
        /// when GetMatchedColumns yields null along with its error text. The caller treats an empty
        /// string as failure.
        /// </summary>
        private string CreateInsertSql(string tableName, Type dtoType, DownloadParameter p)
        {
            string error = string.Empty;
            Table table = ((MsSqlHelper)_dbHelper).GetTableSchema(tableName);
            if (table == null)
            {
                DownloadError($"{tableName}写入时发生错误：本地找不到表结构信息。", p, null);
                return string.Empty;
            }

            List<Column> matchedColumns = GetMatchedColumns(table, dtoType, ref error);
            if (matchedColumns == null)
            {
                DownloadError(error, p, null);
                return string.Empty;
            }

            // Identity columns are left out because SQL Server fills them itself and rejects
            // explicit values unless IDENTITY_INSERT is on. Field and value lists share one column
            // order, e.g. [a], [b] paired with @a, @b.
            string fields = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("[{0}]", c.ColumnName)));
            string valueList = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("@{0}", c.ColumnName)));

            return string.Format("INSERT INTO [dbo].[{0}] ( {1} ) VALUES ( {2} )", tableName, fields, valueList);
        }
    }
}
