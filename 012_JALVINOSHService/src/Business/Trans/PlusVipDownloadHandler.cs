/*
 * Replaces local member card records with the batch sent by head office and records how far the
 * download has reached. HandleData reads the master records from the response, deletes every local
 * row whose card_id is in the batch, and then inserts each master's child rows. It uses one INSERT
 * statement built by CreateInsertSql from the local table schema. The delete, the inserts and the
 * update of the t_transfer_endpoint row run in one session transaction, so a failure rolls all of
 * them back and returns -1.
 */
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.Core.Data;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Schema;
namespace JALVINO.SH.Service.Business.Trans
{
    public class PlusVipDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        /// <summary>
        /// Returns 0 for an empty batch, -1 when the insert statement cannot be built or any
        /// database step throws, and otherwise the number of master records, not the number of
        /// inserted child rows.
        /// </summary>
        public int HandleData(EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadParameter downloadParameter, EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadResponseDTO responseDTO)
        {
            List<PlusVipMaster> pluses = responseDTO.GetResponseData<List<PlusVipMaster>>();
            ReportProgress(string.Format("获取到：{0}条数据", pluses == null ? 0 : pluses.Count));
            if (pluses == null || pluses.Count <= 0)
            {
                return 0;
            }

            List<FakeParameter> fakeParameterList = null;
            int paramIndex = 0;
            // One parameter per master, named by a counter that advances as ToList enumerates; for
            // two masters with card_id A and B this gives @p0 and @p1, and the filter becomes
            // "[card_id] IN ( @p0, @p1 )".
            fakeParameterList = pluses.Select(p => new FakeMsSqlParameter(string.Format("@p{0}", paramIndex++.ToString()), p.card_id)
            {
                SqlDbType = SqlDbType.VarChar,
                Size = 20
            }).OfType<FakeParameter>().ToList();
            string whereString = string.Format("[card_id] IN ( {0} )", string.Join(", ", fakeParameterList.Select(n => n.Name)));
            string tableName = downloadParameter.TableName;

            // Built before the transaction starts, so a missing schema or unmatched columns end
            // the call with nothing deleted.
            string insertSql = CreateInsertSql(tableName, typeof(PlusVip), downloadParameter);
            if (string.IsNullOrEmpty(insertSql))
            {
                return -1;
            }            

            string deleteSql = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereString);

            try
            {
                // The delete comes first inside the transaction, so cards in the batch end up with
                // only the rows just sent, and a failed insert also undoes the delete.
                _dbContext.Session.BeginTransaction();
                _dbContext.Session.ExecuteNonQuery(deleteSql, CommandType.Text, ParameterUtils.Clone(fakeParameterList).ToArray());
                foreach (PlusVipMaster vip in pluses)
                {
                    vip.lstPlusVip.ForEach(p => _dbContext.SqlQuery(insertSql, p, CommandType.Text));
                }
                // Upsert of the download checkpoint for this table: the first run inserts it with
                // end_cm_com_no -1, and later runs change only end_timestamp and update_date.
                _dbContext.SqlQuery("IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) " + 
                    "BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE " + 
                    "BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                    new
                    { 
                        com_table = downloadParameter.TableName, 
                        end_timestamp = responseDTO.CurrentTimestamp, 
                        end_cm_com_no = -1,
                        update_date = DateTime.Now
                    });
                _dbContext.Session.CommitTransaction();

                // On success the log's Error field carries the comma-joined card_ids of the batch,
                // not an error text.
                string error = string.Join(", ", pluses.Select(x => x.card_id));
                WriteTransLog(new DataTransLogDTO
                {
                    Dir = TransDirection.Download,                    
                    DisplayName = "",
                    TableName = downloadParameter.TableName,
                    Error = error,
                    Success = true,
                    ElapsedTime = this.ExecuteTime,
                    RowCount = pluses.Count,
                    TransTime = DateTime.Now
                });

                return pluses.Count;
            }
            catch (Exception ex)
            {
                _dbContext.Session.RollbackTransaction();
                this.DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns the INSERT text, or an empty string after reporting a download error when the
        /// local table schema is missing or GetMatchedColumns returns null.
        /// </summary>
        private string CreateInsertSql(string tableName, Type dtoType, DownloadParameter p)
        {
            string error = string.Empty;
            Table tb = ((MsSqlHelper)_dbHelper).GetTableSchema(tableName);

            if (tb == null)
            {
                this.DownloadError(string.Format("{0}写入时发生错误：本地找不到表结构信息。", tableName), p, null);
                return string.Empty;
            }

            List<Column> matchedColumns = GetMatchedColumns(tb, dtoType, ref error);
            if (matchedColumns == null)
            {
                this.DownloadError(error, p, null);
                return string.Empty;
            }

            // Identity columns are left out of both lists; for columns id (identity), card_id and
            // amt on table t the result is "INSERT INTO [dbo].[t] ( [card_id], [amt] ) VALUES (
            // @card_id, @amt )", with parameters named after the columns.
            string columnString = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("[{0}]", c.ColumnName)));
            string valueString = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => string.Format("@{0}", c.ColumnName)));
            string insertString = string.Format("INSERT INTO [dbo].[{0}] ( {1} ) VALUES ( {2} )", tableName, columnString, valueString);
            return insertString;
        }
    }
}
