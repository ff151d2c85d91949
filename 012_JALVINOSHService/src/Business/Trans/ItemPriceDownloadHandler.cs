/*
 * Writes a batch of downloaded item prices into t_bd_item_info by item number and records the
 * batch's server timestamp in t_transfer_endpoint, all in one ReadCommitted transaction. The
 * UPDATE statement is built once, from the columns that both exist in the local table schema and
 * match a read-write ItemPrice property. Each row then supplies one parameter per public ItemPrice
 * property. Rows are only updated, never inserted, so an item number missing locally changes
 * nothing.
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
using System.Linq;
using System.Reflection;

namespace JALVINO.SH.Service.Business.Trans
{
    public class ItemPriceDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            byte[] timestamp = responseDTO.CurrentTimestamp;
            // A missing or short timestamp throws before any database work. Because this sits
            // outside the try block, the exception reaches the caller instead of becoming a return
            // of 0.
            if (timestamp == null || timestamp.Length < 8)
            {
                throw new InvalidOperationException("服务端返回的时间戳不正确");
            }

            Logger.DebugFormat("increment download data:{0} timestamp:{1}", downloadParameter.TableName, $"0x{BitConverter.ToString(timestamp).Replace("-", string.Empty)}");


            var rows = responseDTO.GetResponseData<List<ItemPrice>>();

            // The schema is always read for t_bd_item_info, whatever table name the download
            // parameter carries; that name is used only for the log and the checkpoint row.
            var tableSchema = ((MsSqlHelper)_dbHelper).GetTableSchema("t_bd_item_info");

            var dataFields = typeof(ItemPrice)
                .GetProperties()
                .Where(p => p.CanWrite && p.CanRead)
                .Select(t => t.Name)
                .ToArray();

            // Keeps non-key columns whose names equal a read-write property, ignoring case. The
            // query is lazy and is evaluated again each time mapping is enumerated.
            var mapping = tableSchema.Columns
                .Where(c => !c.IsPrimaryKey)
                .Where(c => dataFields.Any(f => string.Equals(c.ColumnName, f, StringComparison.CurrentCultureIgnoreCase)))
                
                ;

            // For matched columns a and b (time_stamp left out) this gives "[a] = @a, [b] = @b".
            // main_supcust and item_sup_flag are then filled from @supcust_no and @sale_way, which
            // bind only if ItemPrice declares properties with those names.
            var setFields = string.Join(", ", mapping
                .Select(c => c.ColumnName)
                .Except(new string[] { "time_stamp" })
                .Select(c => string.Format("[{0}] = @{0}", c))
                );

            setFields += ", main_supcust = @supcust_no";
            setFields += ", item_sup_flag = @sale_way";

            var sql = string.Format("UPDATE [dbo].[{0}] SET {1} WHERE [item_no] = @item_no", tableSchema.TableName, setFields);


            using (var tran = _dbHelper.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // One command serves every row and then the checkpoint; clearing its
                    // parameters before each use keeps one row's names from clashing with the
                    // next.
                    using (var command = tran.Connection.CreateCommand())
                    {
                    command.Transaction = tran;

                    command.CommandText = sql;

                    foreach (var price in rows)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddRange(CreateParameters(price, mapping));
                        command.ExecuteNonQuery();
                    }

                    // A new checkpoint row starts end_cm_com_no at 0. An existing row keeps its
                    // delete index, and only its timestamp and update time change.
                    command.CommandText = @"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
						BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, 0, @update_date) END ELSE 
						BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END";

                    command.Parameters.Clear();
                    command.Parameters.AddRange(new SqlParameter[] {
							new SqlParameter("@com_table", downloadParameter.TableName){ SqlDbType = System.Data.SqlDbType.NVarChar, Size = 50 },
							new SqlParameter("@end_timestamp", timestamp){ SqlDbType = System.Data.SqlDbType.VarBinary, Size = 8 },
							new SqlParameter("@update_date", DateTime.Now) {SqlDbType = System.Data.SqlDbType.DateTime, Size = 8  },
						});

                    command.ExecuteNonQuery();
                    }

                    tran.Commit();

                    return rows.Count;
                }
                catch (Exception exp)
                {
                    // Errors are logged and reported as 0 rows. Commit is never reached, so the
                    // transaction is disposed uncommitted by the using block and its updates are
                    // not kept.
                    Logger.Error(exp);
                    return 0;
                }
            }
        }

        private SqlParameter[] CreateParameters(ItemPrice price, IEnumerable<Column> setFields)
        {
            // Creates a parameter for every public readable property declared on ItemPrice itself,
            // whether or not its column is in the SET list. Null values become DBNull so SQL
            // receives NULL.
            return typeof(ItemPrice)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(p => p.CanRead)
                .Select(p =>
                {
                    var value = p.GetValue(price, null);
                    return new SqlParameter(string.Format("@{0}", p.Name), (value == null ? DBNull.Value : value));
                })
                .ToArray();
        }
    }
}
