/*
 * Downloads each configured data type from the server and writes it into the matching local table.
 * The public Download overloads build DownloadParameter items from the DownloadType enum and read
 * each table's saved breakpoint. They then post either one request or repeated batch requests
 * until the server returns no rows. Each response goes through a compiled delegate, cached per DTO
 * type, into HandleData<T>, which hands off to a custom handler or to SaveToDatabase<T>.
 * SaveToDatabase bulk-copies rows into a uniquely named staging table and runs one command list:
 * it truncates for full downloads, deletes and records removed rows, updates, inserts, advances
 * the breakpoint and drops the staging table. Any failure on that path ends in DownloadError,
 * which writes a failed transfer log entry and raises the error callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.DTO;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Flying.Emit;
using EVMETOR.Core.Data.Schema;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// Each SaveToDatabase call overwrites _tempTableName, and HandleException reads it to clean up
    /// after a failure. The two caches are static and shared by every instance.
    /// </summary>
    public class DownloadHandler : BaseTransHandler
    {
        /// <summary>
        /// 临时表名
        /// </summary>
        private string _tempTableName = string.Empty;

        //缓存属性定义
        private static readonly ConcurrentDictionary<PropertyInfo, Func<object, object>> _cachedGetters = new ConcurrentDictionary<PropertyInfo, Func<object, object>>();

        /// <summary>
        /// Rows requested per batch for DTO types derived from BatchIncrementData. It is 1000
        /// unless the constructor reads a positive configured value.
        /// </summary>
        private readonly int _default_batch_size = 1000;
        //缓存数据类型的保存方法
        private static readonly ConcurrentDictionary<Type, Func<DownloadParameter, DownloadResponseDTO, DownloadHandler, int>> _cachedHandlers = new ConcurrentDictionary<Type, Func<DownloadParameter, DownloadResponseDTO, DownloadHandler, int>>();

        /// <summary>
        /// Reads the download_batch_rows setting at construction, so a change to the setting only
        /// affects handlers created afterwards.
        /// </summary>
        public DownloadHandler()
            : base("/DataTrans/Download")
        {
            //配置批量下载条数
            var config = _dbContext.SqlQuery<int?>("SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = 'download_batch_rows'", CommandType.Text).SingleOrDefault();
            // A missing row, a null value, zero or a negative number all keep the default of 1000.
            // More than one matching row makes SingleOrDefault throw.
            if (config.HasValue && config.Value > 0)
            {
                _default_batch_size = config.Value;
            }
        }

        /// <summary>
        /// Runs one download item end to end and writes a success log entry with the summed row
        /// count and the elapsed time.
        /// </summary>
        private void Download(DownloadParameter p)
        {
            StartTimeCounting();
            ReportProgress("开始下载：" + p.DownloadFlag.DisplayName);
            // The value is 100 once the system is initialized and 300 before that, multiplied by
            // 1000. That gives 100000 or 300000 for PostData.
            var timeout = (EVMETOREngine.Instance.Config.SystemInitilized ? 100 : 300) * 1000;
            int totalRows = 0;

            // BatchSize stays 0 unless the DTO type derives from BatchIncrementData, so only those
            // types use the batch loop.
            if (p.BatchSize == 0)
            {
                var responseDTO = HttpDownloader.PostData<DownloadResponseDTO>(ServiceAddress, p, timeout);
                totalRows = Download(p, responseDTO);
            }
            else//分批下载
            {
                while (true)
                {
                    // The breakpoint is reread before every request because SaveToDatabase stores
                    // a new end_timestamp after each batch. The next request therefore asks for
                    // rows after the batch just saved.
                    ReadLocalBreakpoints(p);//获取最新本地断点
                    var responseDTO = HttpDownloader.PostData<DownloadResponseDTO>(ServiceAddress, p, timeout);
                    var resultCount = (responseDTO.Data as JArray)?.Count ?? 0;
                    // The loop stops when the server reports zero rows, or when a batch could not
                    // be saved.
                    if (responseDTO.Success && responseDTO.Rows == 0)//服务端没有返回数据，停止下载
                    {
                        break;
                    }
                    var savedRows = Download(p, responseDTO);
                    if (savedRows <= 0)
                    {
                        return;
                    }
                    totalRows += savedRows;
                }
            }
            ReportProgress($"{p.DownloadFlag.DisplayName}下载完成，耗时：{ExecuteTime}ms");
            WriteTransLog(new DataTransLogDTO
            {
                Dir = TransDirection.Download,
                DisplayName = p.DownloadFlag.DisplayName,
                TableName = p.DownloadFlag.TableName,
                RowCount = totalRows,
                ElapsedTime = ExecuteTime,
                Success = true,
                TransTime = DateTime.Now
            });
            GC.Collect();
        }

        /// <summary>
        /// Returns the number of rows saved for one response. A failed response or an unknown DTO
        /// type is logged and counts as 0.
        /// </summary>
        private int Download(DownloadParameter p, DownloadResponseDTO responseDTO)
        {
            if (!responseDTO.Success)
            {
                var errMsg = $"下载出错：{responseDTO.Message}";
                DownloadError(errMsg, p);
                return 0;
            }

            // A DownloadType value named X resolves to the type
            // EVMETOR.SH.Trans.Contracts.DTO.Trans.X in the EVMETOR.SH.Trans.Contracts assembly.
            // The false argument makes a missing type return null instead of throwing.
            var typeName = $"EVMETOR.SH.Trans.Contracts.DTO.Trans.{p.DownloadType.ToString()},EVMETOR.SH.Trans.Contracts";
            var type = Type.GetType(typeName, false);
            if (type == null)
            {
                var errMsg = $"数据已下载到，但保存时失败。找不到数据类型：{typeName}";
                DownloadError(errMsg, p);
                return 0;
            }

            // The delegate is built once per DTO type and stored in the static cache. The handler
            // instance is passed as a parameter rather than captured, so a delegate compiled by
            // one instance works for any other instance.
            return _cachedHandlers.GetOrAdd(type, t =>
            {
                //generic call: HandleData<Type>(p, responseDTO)
                var method = GetType().GetMethod("HandleData", BindingFlags.Instance | BindingFlags.NonPublic)
                  .MakeGenericMethod(t);

                var p1 = Expression.Parameter(typeof(DownloadParameter));
                var p2 = Expression.Parameter(typeof(DownloadResponseDTO));
                var pHandler = Expression.Parameter(typeof(DownloadHandler));
                var pEx = Expression.Parameter(typeof(Exception), "ex");

                var methodCall = Expression.Call(pHandler, method, p1, p2);

                //catch (Exception ex) { }
                var handlerHandleExceptionMethod = GetType().GetMethod("HandleException", BindingFlags.Instance | BindingFlags.NonPublic);
                // In the catch branch, HandleException returns 0, which becomes the delegate's
                // result. Both branches of the try/catch must return int for the lambda to
                // compile.
                var catchBlockBody = Expression.Call(pHandler, handlerHandleExceptionMethod, pEx, p1); //handler.HandleException(ex, p)

                var block = Expression.Block(methodCall);

                var exceptionHandlerBlock = Expression.TryCatch(block,
                  Expression.Catch(pEx, catchBlockBody)
                  );
                // The compiled lambda is equivalent to: try { return handler.HandleData<T>(p, r);
                // } catch (Exception ex) { return handler.HandleException(ex, p); }.
                var expr = Expression.Lambda<Func<DownloadParameter, DownloadResponseDTO, DownloadHandler, int>>(exceptionHandlerBlock, p1, p2, pHandler);
                var handler = expr.Compile();
                return handler;

            }).Invoke(p, responseDTO, this);
        }

        /// <summary>
        /// Chooses between a custom handler and the generic table save. It returns the handler's or
        /// the save's row count, or -1 when the custom type cannot be found.
        /// </summary>
        private int HandleData<T>(DownloadParameter p, DownloadResponseDTO responseDTO)
        {
            if (p.DownloadFlag.IsCustomHandle)
            {
                // The custom type name is the namespace of ICustomDownloadHandler plus the
                // DownloadType name plus "DownloadHandler", and the instance comes from the
                // container.
                var typeName = string.Format("{0}.{1}DownloadHandler", typeof(ICustomDownloadHandler).Namespace,
                  p.DownloadType.ToString());
                var type = Type.GetType(typeName);
                if (type == null)
                {
                    DownloadError($"{p.DownloadFlag.DisplayName}写入时发生错误：找不到自定义类型：{typeName}。", p);
                    return -1;
                }
                var handler = EVMETOREngine.Instance.Container.Get(type) as ICustomDownloadHandler;
                // The custom handler's exception and progress callbacks are pointed at this
                // handler's own, so its errors and messages reach the same listeners.
                handler.OnException = OnException;
                handler.OnReportProgress = OnReportProgress;
                return handler.HandleData(p, responseDTO);
            }
            else
            {
                var result = SaveToDatabase<T>(p, responseDTO);
                // The response is disposed only on the generic path, after SaveToDatabase has read
                // both the data and the deleted data from it.
                responseDTO.Dispose();
                return result;
            }
        }

        /// <summary>
        /// 保存数据到数据库。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="p"></param>
        /// <param name="responseDTO"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual int SaveToDatabase<T>(DownloadParameter p, DownloadResponseDTO responseDTO, List<T> data = null)
        {
            // When callers pass data already read from the response, it is used as given;
            // otherwise the rows are read from the response as a List<T>.
            if (data == null)
            {
                data = responseDTO.GetResponseData<List<T>>();
            }
            // The column layout comes from the local table, not from the server. A missing schema
            // aborts with -1 before anything is written.
            var schema = ((MsSqlHelper)_dbHelper).GetTableSchema(p.TableName);
            if (schema == null)
            {
                var errMsg = $"{p.DownloadFlag.DisplayName}写入时发生错误：本地找不到表结构信息。";
                DownloadError(errMsg, p);
                return -1;
            }
            // The row count returned here is the number of rows received, not the number of rows
            // the UPDATE or INSERT affected.
            var dataRows = data.Count;
            if (dataRows == 0)
            {
                //同步时，如果没有数据下载，但是除了有delete data还要更新本地的断点值
                if (p.DownloadFlag.SyncDeleteData)
                {
                    // With no rows but some deletions, only the deletions and end_cm_com_no are
                    // applied. An existing endpoint row keeps its end_timestamp, and a new one
                    // gets a fixed literal.
                    var deletedData = responseDTO.GetDeletedData<List<T>>();
                    if (deletedData != null && deletedData.Count > 0)
                    {
                        var deleteCommands = SaveAndDeleteData(schema, deletedData);
                        //更新本地数据库断点
                        deleteCommands.Add(new SqlCommandModel(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                            BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, CAST(0x0000000000000000 AS VARBINARY(8)), @end_cm_com_no, @update_date) END ELSE 
                            BEGIN UPDATE dbo.t_transfer_endpoint SET end_cm_com_no = @end_cm_com_no, update_date = @update_date WHERE com_table = @com_table END", new List<DbParameter>
                            {
                                new SqlParameter("@com_table", p.TableName) {SqlDbType = SqlDbType.NVarChar, Size = 50},
                                new SqlParameter("@end_cm_com_no", responseDTO.CurrentDeletedIndex) {SqlDbType= SqlDbType.Decimal, Precision = 18, Scale =0},
                                new SqlParameter("@update_date", DateTime.Now) {SqlDbType = SqlDbType.DateTime, Size = 8}
                            }));
                        // This branch runs its commands directly and never creates a staging
                        // table.
                        _dbHelper.ExecuteNonQuery(deleteCommands);
                    }
                }

                return 0;
            }

            ReportProgress($"获取到：{dataRows}条数据,开始写入。");

            //找到匹配的本地列和服务端响应数据列
            var errMsg1 = string.Empty;
            // A null result means a required column has no matching DTO property; errMsg1 already
            // holds the text to log.
            var matchedColumns = GetMatchedColumns(schema, typeof(T), ref errMsg1);
            if (matchedColumns == null)
            {
                DownloadError(errMsg1, p);
                return -1;
            }
            // At least one key column is required because the UPDATE and INSERT below both join
            // the staging table to the target on the key columns.
            if (matchedColumns.Count(c => c.IsPrimaryKey) == 0)
            {
                errMsg1 = "找不到主键信息！";
                DownloadError(errMsg1, p);
                return -1;
            }

            // matchedColumns never contains time_stamp, so the staging table and the bulk copy
            // both leave that column out.
            var columnsWithoutTimestamp = string.Join(", ", matchedColumns.Select(c => $"[{c.ColumnName}]"));

            // The name is unique per call because Guid format "N" adds 32 hex digits without
            // hyphens, giving temp_<table>_<32 hex digits>. It is kept in the field so
            // HandleException can drop it if a later step throws.
            _tempTableName = $"temp_{p.TableName}_{Guid.NewGuid().ToString("N")}";
            var dropSql = $"IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{_tempTableName}' AND TABLE_TYPE = 'BASE TABLE') BEGIN DROP TABLE {_tempTableName} END";
            // SELECT INTO with WHERE 1=2 copies the chosen columns' definitions from the target
            // table without copying any rows.
            var createNewTableSql = $"{dropSql} SELECT {columnsWithoutTimestamp} INTO {_tempTableName} FROM [dbo].[{p.TableName}] WHERE 1=2";
            _dbHelper.ExecuteNonQuery(createNewTableSql, CommandType.Text);
            var dataTable = data.ToDataTable();
            // The DataTable built from the DTOs may carry time_stamp, but the staging table does
            // not, so the column is removed before the bulk copy.
            if (dataTable.Columns.Contains("time_stamp"))
            {
                dataTable.Columns.Remove("time_stamp");
            }
            dataTable.TableName = _tempTableName;
            ((MsSqlHelper)_dbHelper).BulkWriteData(dataTable, 10000);

            //按照指定的超时时间
            var commandTimeout = 60;

            //开始处理数据
            var commandModels = new List<SqlCommandModel>();
            //对于全量更新，因为根据FlagCount判断是否需要做更新，如果是0行，就不用做了。
            if (p.DownloadFlag.IsFullDownload && data.Count > 0)
            {
                // For a full download the target is emptied first. The UPDATE then matches nothing
                // and the INSERT writes every received row.
                commandModels.Add(new SqlCommandModel($"TRUNCATE TABLE [dbo].[{p.TableName}]") { CommandTimeout = commandTimeout });
            }

            var hasDeleteData = false;
            if (p.DownloadFlag.SyncDeleteData)
            {
                var deletedData = responseDTO.GetDeletedData<List<T>>();
                if (deletedData != null && deletedData.Count > 0)
                {
                    hasDeleteData = true;
                    // Delete commands are queued before the UPDATE and INSERT. A key that appears
                    // in both the deleted list and the data is deleted first and then inserted
                    // again.
                    commandModels.AddRange(SaveAndDeleteData(schema, deletedData));
                }
            }

            // The join uses all primary-key columns from the schema. For keys branch_no and
            // item_no it reads [a].[branch_no] = [b].[branch_no] AND [a].[item_no] =
            // [b].[item_no].
            var joinSql = string.Join(" AND ", schema.Columns.Where(c => c.IsPrimaryKey).Select(c => $"[a].[{c.ColumnName}] = [b].[{c.ColumnName}]"));
            // Key and identity columns are left out of the SET list: keys are what the rows are
            // matched on, and identity values belong to the local table.
            var updateSqlInner = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity && !c.IsPrimaryKey).Select(c => $"[a].[{c.ColumnName}] = [b].[{c.ColumnName}]"));
            // The timeout grows with the batch, with integer arithmetic and multiplication first,
            // and never drops below commandTimeout.
            commandModels.Add(new SqlCommandModel($"UPDATE [a] SET {updateSqlInner} FROM [dbo].[{p.TableName}] AS [a], [dbo].[{_tempTableName}] AS [b] WHERE {joinSql}") { CommandTimeout = Math.Max(commandTimeout, commandTimeout * data.Count / 5000) });

            var sourceColumns = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => $"[a].[{c.ColumnName}]"));
            var insertColumns = string.Join(", ", matchedColumns.Where(c => !c.IsIdentity).Select(c => $"[{c.ColumnName}]"));
            // Inserts only the staged rows whose key is not yet in the target. Identity columns
            // are left out, so the local table generates them.
            commandModels.Add(new SqlCommandModel($@"INSERT INTO [dbo].[{p.TableName}] ( {insertColumns} ) SELECT {sourceColumns} FROM [dbo].[{_tempTableName}] AS [a] WHERE NOT EXISTS(SELECT 1 FROM [dbo].[{p.TableName}] AS [b] WHERE {joinSql})") { CommandTimeout = Math.Max(commandTimeout, commandTimeout * data.Count / 10000) });

            //处理时间戳
            if (responseDTO.CurrentTimestamp == null || responseDTO.CurrentTimestamp.Length < 8)
            {
                throw new InvalidOperationException($"服务端返回的时间戳数据不正确。");
            }
            // With deletions the breakpoint records the server's CurrentDeletedIndex. Without
            // them, the SQL text built below does not reference @end_cm_com_no.
            var endCmComNoValue = hasDeleteData ? responseDTO.CurrentDeletedIndex : decimal.MinusOne;

            // {0} fills the end_cm_com_no value for a new endpoint row, and {1} adds or omits that
            // column in the UPDATE branch. Without deletions, a new row gets 0 and an existing row
            // keeps its value.
            const string insertSql = @"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, {0}, @update_date) END ELSE 
                BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date{1} WHERE com_table = @com_table END";

            var lastTimestamp = responseDTO.CurrentTimestamp;
            if (lastTimestamp == null || lastTimestamp.Length < 8)
            {
                throw new InvalidOperationException("服务端返回的时间戳不正确");
            }
            // BitConverter.ToString gives dash-separated hex, so bytes 0x00, 0x1A are logged as
            // 0x001A.
            Logger.DebugFormat("increment download data:{0} timestamp:{1}", p.TableName, $"0x{BitConverter.ToString(lastTimestamp).Replace("-", string.Empty)}");
            commandModels.Add(new SqlCommandModel(string.Format(insertSql, hasDeleteData ? "@end_cm_com_no" : "0", hasDeleteData ? ", end_cm_com_no = @end_cm_com_no" : string.Empty), new List<DbParameter>
            {
                new SqlParameter("@com_table", p.TableName) {SqlDbType = SqlDbType.NVarChar, Size = 50},
                new SqlParameter("@end_timestamp", lastTimestamp) {SqlDbType= SqlDbType.VarBinary, Size = 8},
                new SqlParameter("@end_cm_com_no",endCmComNoValue) {SqlDbType= SqlDbType.Decimal, Precision = 18, Scale =0},
                new SqlParameter("@update_date", DateTime.Now) {SqlDbType = SqlDbType.DateTime, Size = 8}
            }));

            //总是删除临时表
            commandModels.Add(new SqlCommandModel(dropSql) { CommandTimeout = commandTimeout });
            // The whole list runs in one call, in this order: truncate, deletes and their tracking
            // rows, update, insert, breakpoint, drop. If a command throws, HandleException drops
            // the staging table instead.
            _dbHelper.ExecuteNonQuery(commandModels);

            dataTable.Dispose();
            dataTable = null;
            return dataRows;
        }

        /// <summary>
        /// Builds one DELETE and one tracking INSERT into sys_deleted_data for each deleted DTO.
        /// DTOs whose key values cannot all be read are skipped.
        /// </summary>
        protected List<SqlCommandModel> SaveAndDeleteData<T>(Table schema, List<T> deletedData)
        {
            // This runs on every call and creates sys_deleted_data only if it is absent, so the
            // tracking INSERTs always have a target.
            EnsureDeleteTableExists();
            var insertTrackSql = InsertSqlForDeleteData(schema);

            var commandModels = new List<SqlCommandModel>();
            // Only key columns without a default value are matched. This is the same column set
            // that GetPrimaryKeyParameter and InsertSqlForDeleteData use, so the parameter names
            // line up.
            var whereSql = string.Join(" AND ", schema.Columns.Where(c => c.IsPrimaryKey && string.IsNullOrEmpty(c.DefaultValue)).Select(c => $"[{c.ColumnName}] = @{c.ColumnName}"));
            foreach (var deletedRow in deletedData)
            {
                var parameters = GetPrimaryKeyParameter(schema, deletedRow);
                if (parameters != null)
                {
                    commandModels.Add(new SqlCommandModel($"DELETE FROM [dbo].[{schema.TableName}] WHERE {whereSql}", parameters) { CommandTimeout = 60 });
                    // A second parameter list is built because each command needs its own
                    // SqlParameter objects, and this one also gets @TableName for the tracking
                    // row.
                    var trackParameters = GetPrimaryKeyParameter(schema, deletedRow);
                    trackParameters.Add(new SqlParameter("@TableName", schema.TableName));
                    commandModels.Add(new SqlCommandModel(insertTrackSql, trackParameters));
                }
            }

            return commandModels;
        }

        /// <summary>
        /// Records a failed transfer with zero rows. It raises OnException when an exception is
        /// given and OnError with the message otherwise.
        /// </summary>
        protected void DownloadError(string errMsg, DownloadParameter p, Exception exception = null)
        {
            var error = new DataTransLogDTO
            {
                Dir = TransDirection.Download,
                Error = errMsg,
                Success = false,
                RowCount = 0,
                ElapsedTime = ExecuteTime,
                DisplayName = p.DownloadFlag.DisplayName,
                TableName = p.DownloadFlag.TableName,
                TransTime = DateTime.Now
            };
            if (exception != null)
            {
                error.StackTrace = exception.StackTrace;
            }
            WriteTransLog(error);
            if (exception != null)
            {
                Logger.Error($"下载：{p.TableName}时发生异常", exception);
                OnException(exception);
            }
            else
            {
                OnError(errMsg);
            }
        }

        /// <summary>
        /// 获取匹配的属性与列定义。
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="dataType">DTO数据类型</param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        protected List<Column> GetMatchedColumns(Table schema, Type dataType, ref string errMsg)
        {
            //查找匹配和增量下载条件的列，字段名称不区分大小写。dataType是跟据表构造出来的，字段上不会带属性（无NonSerializedAttribute属性）。
            var propertyNames = dataType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).Select(p => p.Name);
            //调整服务端返回数据列，以配置的表结构为主，服务端返回的多余列忽略，配置的列如果在服务端没有找到，如果不可空的话报错
            var matchedColumns = new List<Column>();
            foreach (var field in schema.Columns)
            {
                // time_stamp is always left out; its value goes to t_transfer_endpoint instead of
                // being copied.
                if (string.Equals(field.ColumnName, "time_stamp", StringComparison.CurrentCultureIgnoreCase)) { continue; }
                //服务端返回了没有的列
                if (!field.IsNullable || field.IsPrimaryKey)
                {
                    // Names are compared case-insensitively, so a property ItemNo matches a column
                    // item_no only if the letters are equal apart from case. Nullable non-key
                    // columns are kept even without a matching property.
                    if (!propertyNames.Any(p => string.Equals(p, field.ColumnName, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        errMsg = $"下载[{schema.TableName}]时发生错误：不可空字段[{field.ColumnName}]没有对应的数据结构！";
                        return null;
                    }
                }
                matchedColumns.Add(field);
            }

            return matchedColumns;
        }

        /// <summary>
        /// Fills each parameter's LastTimestamp, DeleteIndex and, for most tables, TotalRowCount
        /// from the local breakpoint table before it is sent to the server.
        /// </summary>
        private void ReadLocalBreakpoints(params DownloadParameter[] parameters)
        {
            var commandWithColumns = string.Join(", ", _breakPointTable.Columns.Select(c => $"[{c.ColumnName}]"));
            string command = $"SELECT {commandWithColumns} FROM dbo.[{_breakPointTable.TableName}] WHERE [com_table] = @com_table";
            var emptyValue = new byte[8];
            foreach (var p in parameters)
            {
                //需要先获取表结构信息，否则获取的数据根据字段名称找不到断点数据，会认为是初始同步
                var endpoint = _dbContext.SqlQuery<TransferBreakpointDTO>(command,
                    new { com_table = p.TableName }, CommandType.Text).FirstOrDefault();
                // A missing row, a null value or an empty end_timestamp falls back to a new 8-byte
                // array, and the request is then sent with that array.
                p.LastTimestamp = endpoint == null || endpoint.end_timestamp == null || endpoint.end_timestamp.Length == 0 ? emptyValue : endpoint.end_timestamp;

                // DeleteIndex keeps the stored end_cm_com_no and is 0 when the table has no
                // breakpoint row.
                p.DeleteIndex = endpoint == null ? 0 : endpoint.end_cm_com_no;

                // These two tables are skipped, so their TotalRowCount keeps whatever value it
                // already had.
                if (p.TableName != "t_rm_posflow_ipad" && p.TableName != "wxsf_order_repair_payway")
                {
                    //获取当前表的本地行数
                    p.TotalRowCount = _dbContext.SqlQuery<int>($"SELECT COUNT(0) FROM [dbo].[{p.TableName}]", CommandType.Text).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// action中的catch中必须返回0，如果再弹出错误的话会报 “Exception type: System.ExecutionEngineException at ” 异常。
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private int HandleException(Exception ex, DownloadParameter p)
        {
            // The IF EXISTS guard lets this run even when the named table was already dropped or
            // belongs to an earlier call.
            if (!string.IsNullOrWhiteSpace(_tempTableName))
            {
                //结束时一定要删除临时表,否则若下次同步的是同一张表,会同步不过去,原因是有同名的临时表,创建临时表会一直报错
                var dropSql = $"IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{_tempTableName}' AND TABLE_TYPE = 'BASE TABLE') BEGIN DROP TABLE {_tempTableName} END";
                _dbHelper.ExecuteNonQuery(dropSql, CommandType.Text);
            }

            DownloadError(ex.Message, p, ex);
            return 0;
        }

        private List<DbParameter> GetPrimaryKeyParameter(Table table, object model)
        {
            if (model == null || table == null)
            {
                return null;
            }

            var parameters = new List<DbParameter>();
            var primaryKeyColumns = table.Columns.Where(c => c.IsPrimaryKey && string.IsNullOrEmpty(c.DefaultValue)).ToList();
            foreach (var pkcolumn in primaryKeyColumns)
            {
                // Unlike GetMatchedColumns, GetProperty without IgnoreCase needs the property name
                // to match the column name exactly, including case.
                var property = model.GetType().GetProperty(pkcolumn.ColumnName,
                    BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public);
                if (property == null)
                {
                    return null;
                }

                // The getter from CreateValueGetter is stored per PropertyInfo in the static
                // cache, so repeated deletions of the same type reuse it.
                var value = _cachedGetters.GetOrAdd(property, p => p.CreateValueGetter()).Invoke(model);
                if (value == null)
                {
                    return null;
                }
                parameters.Add(new SqlParameter("@" + pkcolumn.ColumnName, value));
            }
            return parameters;
        }

        private void EnsureDeleteTableExists()
        {
            var createSql = @"IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.tables WHERE TABLE_NAME = 'sys_deleted_data') 
            BEGIN
            CREATE TABLE sys_deleted_data(
	            [Id] INT NOT NULL IDENTITY(1,1),
	            [TableName] VARCHAR(100) NOT NULL,
	            [Key1] VARCHAR(100),
	            [Key2] VARCHAR(100),
	            [Key3] VARCHAR(100),
	            [LocalTime] DATETIME NOT NULL CONSTRAINT DF_sys_deleted_data_LocalTime DEFAULT(GETDATE()),
	            CONSTRAINT PK_sys_deleted_data PRIMARY KEY CLUSTERED ( [Id] )
            )
            END";

            _dbHelper.ExecuteNonQuery(createSql, CommandType.Text);
        }

        private string InsertSqlForDeleteData(Table table)
        {
            var primaryKeyColumns = table.Columns.Where(c => c.IsPrimaryKey && string.IsNullOrEmpty(c.DefaultValue)).ToList();
            // OnError is raised before the exception is thrown, so listeners see the error even
            // though the throw is caught further up.
            if (primaryKeyColumns.Count <= 0)
            {
                var exception = new InvalidOperationException($"表{table.TableName}未定义主键");
                OnError(exception);
                throw exception;
            }

            var index = 1;
            var columns = string.Join(", ", primaryKeyColumns.Select(x => $"@{x.ColumnName}"));
            var key = string.Join(", ", primaryKeyColumns.Select(x => index++).Select(x => $"[Key{x}]"));
            var sql = $"INSERT INTO [sys_deleted_data] ( [TableName], {key} ) VALUES (@TableName, {columns} )";

            return sql;
        }

        /// <summary>
        /// Downloads every flagged type in enum order and calls OnComplete once after the last one.
        /// </summary>
        public void Download(string branchNo = "")
        {
            foreach (var p in GetAllDownloadItems(branchNo))
            {
                Download(p);
            }

            OnComplete();
        }

        /// <summary>
        /// GetAllDownloadItems reads breakpoints for all types before the category filter is
        /// applied.
        /// </summary>
        public void Download(DataCategory category)
        {
            foreach (var p in GetAllDownloadItems().Where(p => p.DownloadFlag.Category == category))
            {
                Download(p);
            }

            OnComplete();
        }

        /// <summary>
        /// Downloads a single type and uses the batch loop when its DTO derives from
        /// BatchIncrementData.
        /// </summary>
        public void Download(DownloadType downloadType)
        {
            var parameter = new DownloadParameter
            {
                BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                DownloadType = downloadType
            };

            var typeName = $"EVMETOR.SH.Trans.Contracts.DTO.Trans.{parameter.DownloadType.ToString()},EVMETOR.SH.Trans.Contracts";
            var type = Type.GetType(typeName, false);
            if (type != null && typeof(BatchIncrementData).IsAssignableFrom(type))
            {
                parameter.BatchSize = _default_batch_size;
            }
            // The breakpoint is read here for the single-request path. In batch mode the loop
            // reads it again before each request.
            ReadLocalBreakpoints(parameter);

            Download(parameter);

            OnComplete();
        }

        /// <summary>
        /// Builds one parameter per DownloadType field marked with DownloadFlagAttribute, sorted by
        /// numeric value. Convert.ToInt16 requires each value to fit in a 16-bit integer.
        /// </summary>
        private List<DownloadParameter> GetAllDownloadItems(string branchNo = "")
        {
            var parameters = typeof(DownloadType).GetFields()
              .Where(f => f.IsDefined(typeof(DownloadFlagAttribute), false))
              .Select(f => (DownloadType)Enum.Parse(typeof(DownloadType), f.Name))
              .Select(e => new DownloadParameter
              {
                  DownloadType = e,
                  BranchNo = string.IsNullOrEmpty(EVMETOREngine.Instance.Config.BranchNo) ? branchNo : EVMETOREngine.Instance.Config.BranchNo //解决在前台启动的的问题
              })
              .OrderBy(p => Convert.ToInt16(p.DownloadType))
              .ToList();

            foreach (var p in parameters)
            {
                var typeName = $"EVMETOR.SH.Trans.Contracts.DTO.Trans.{p.DownloadType.ToString()},EVMETOR.SH.Trans.Contracts";
                var type = Type.GetType(typeName, false);
                // Types that cannot be resolved, or that do not derive from BatchIncrementData,
                // keep BatchSize 0 and are fetched with one request.
                if (type != null && typeof(BatchIncrementData).IsAssignableFrom(type))
                {
                    p.BatchSize = _default_batch_size;
                }
            }
            ReadLocalBreakpoints(parameters.ToArray());
            return parameters;
        }
    }
}
