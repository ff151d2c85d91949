/*
 * Uploads one table's changed rows to the server in batches ordered by time_stamp, and keeps a
 * per-table breakpoint in t_transfer_endpoint between runs. UploadData drives each run. It first
 * touches rows the server rejected earlier, then reads the stored breakpoint and the table's
 * current maximum time_stamp as the range. It then loads a batch, posts it and lets
 * HandleUploadResponse advance the breakpoint, repeating until no rows remain. Rejected batches
 * are recorded row by row in sys_upload_error by primary key, and HandleLastError uses those keys
 * on the next run so the rows are sent again. All methods share state through _uploadParameter,
 * whose Starting, Ending, Data and CurrentTimestamp change as the loop runs.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Flying.Emit;
using EVMETOR.Core.Data.Schema;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// Subclasses pick the row type T and the upload type; the virtual steps let them add a
    /// pre-upload check or change how a batch is loaded, answered or recorded.
    /// </summary>
    public abstract class UploadHandler<T> : BaseTransHandler, IUploadHandler where T : IncrementUploadData
    {
        /// <summary>
        /// Shared mutable state for the whole run (range bounds, current batch, its row count and
        /// highest timestamp), and also the object posted to the server.
        /// </summary>
        protected UploadParameter _uploadParameter;

        /// <summary>
        /// Loaded once in the constructor; when null, UploadData stops at once, and both error
        /// handlers take primary keys from it.
        /// </summary>
        protected Table _schema;

        /// <summary>
        /// Column that HandleLastError assigns to itself to touch rejected rows, so it must exist
        /// in the uploaded table.
        /// </summary>
        protected string _updateTimestampByColumn = "other1";

        /// <summary>
        /// Optional SQL condition appended verbatim to that touch update; it can refer to the table
        /// through the alias src, and when empty no condition is added.
        /// </summary>
        protected string _updateTimestampFilter = string.Empty;

        public UploadHandler(UploadType uploadType)
            : base("/DataTrans/Upload")
        {
            // The table to upload is read from UploadFlag, so the schema lookup below has to
            // follow building this object.
            this._uploadParameter = new UploadParameter
            {
                BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                UploadType = uploadType
            };
            this._schema = this._dbHelper.GetTableSchema(this._uploadParameter.UploadFlag.TableName);
        }

        public void UploadData(bool incrementUpload)
        {
            try
            {
                if (this._schema == null)
                {
                    this.OnError($"上传出错：没有此表结构：{this._uploadParameter.UploadFlag.TableName}");
                    return;
                }
                // Errors while re-queuing earlier rejected rows are only logged, so they never
                // stop the new upload.
                try
                {
                    // Runs before LoadBreakpointScope: touching rejected rows gives them new
                    // time_stamp values, which then fall inside the range read next.
                    this.HandleLastError();
                }
                catch (Exception ex)
                {
                    Logger.Error("处理上次上传失败的数据时，出现异常：", ex);
                }
                this.ReportProgress("准备上传数据：" + this._uploadParameter.UploadFlag.DisplayName);
                // The default check always passes; a subclass returning false ends the run without
                // uploading or logging.
                if (!this.CheckBeforeUpload())
                {
                    return;
                }
                this.ReportProgress("上传检查通过，开始上传...");
                // The range is fixed once per run; rows changed later get a time_stamp above
                // Ending and wait for the next run.
                this.LoadBreakpointScope();
                // A full upload sends the whole table, so its range starts below every time_stamp
                // instead of at the stored breakpoint.
                if (!incrementUpload)
                {
                    this._uploadParameter.Starting = this._emptyTimestamp;
                }
                int batchCount = 0;
                while (true)
                {
                    this.StartTimeCounting();
                    // False only when the schema cannot be read; the run then ends without the
                    // final progress message.
                    if (!this.LoadUploadData())
                    {
                        return;
                    }
                    // A batch with no rows is what ends the loop.
                    if (this._uploadParameter.Data == null)
                    {
                        this.ReportProgress($"没有要上传的{this._uploadParameter.UploadFlag.DisplayName}");
                        break;
                    }
                    batchCount++;
                    // Starting is copied first because HandleUploadResponse may move it to the
                    // batch's highest timestamp; both values go into the log.
                    byte[] batchStart = this._uploadParameter.Starting;
                    DataTransResponseDTO dataTransResponse = HttpDownloader.PostData<DataTransResponseDTO>(this.ServiceAddress, this._uploadParameter, 100000);
                    this.HandleUploadResponse(dataTransResponse);
                    byte[] batchEnd = this._uploadParameter.Starting;
                    // One log entry per batch, with each bound shown as hex from
                    // BitConverter.ToString without dashes, e.g. bytes 00 00 00 00 00 00 07 D1
                    // appear as 0x00000000000007D1.
                    WriteTransLog(new DataTransLogDTO
                    {
                        Dir = TransDirection.Upload,
                        DisplayName = this._uploadParameter.UploadFlag.DisplayName,
                        TableName = this._uploadParameter.UploadFlag.TableName,
                        ElapsedTime = base.ExecuteTime,
                        RowCount = this._uploadParameter.RowCount,
                        Success = dataTransResponse.Success,
                        Error = dataTransResponse.Message,
                        StackTrace = $"第{batchCount}批数据上传数据，本次起始：{string.Format("0x{0}", BitConverter.ToString(batchStart).Replace("-", ""))}，截止：{string.Format("0x{0}", BitConverter.ToString(batchEnd).Replace("-", ""))}",
                        TransTime = DateTime.Now
                    });
                }
                this.ReportProgress($"本次任务上传{batchCount}次，共耗时：{base.ExecuteTime}ms");
            }
            catch (Exception ex)
            {
                // Any exception in the loop ends the run here; a failed log entry is written with
                // the last batch's row count, and OnException reports it.
                Logger.Error(ex);
                WriteTransLog(new DataTransLogDTO
                {
                    Dir = TransDirection.Upload,
                    DisplayName = this._uploadParameter.UploadFlag.DisplayName,
                    TableName = this._uploadParameter.UploadFlag.TableName,
                    ElapsedTime = base.ExecuteTime,
                    RowCount = this._uploadParameter.RowCount,
                    Success = false,
                    TransTime = DateTime.Now,
                    Error = ex.Message
                });
                this.OnException(ex);
            }
        }

        protected virtual void LoadBreakpointScope()
        {
            // Trailing spaces are removed from string columns before they reach the DTO.
            string columnList = string.Join(", ", (from c in this._breakPointTable.Columns
                                            select c.GetCSharpType() == typeof(string) ? $"RTRIM([{c.ColumnName}]) AS [{c.ColumnName}]" : $"[{c.ColumnName}] AS [{c.ColumnName}]"));
            string sql = $"SELECT {columnList} FROM dbo.[{this._breakPointTable.TableName}] WHERE [com_table] = @com_table";
            TransferBreakpointDTO transferBreakpointDTO = this._dbContext.SqlQuery<TransferBreakpointDTO>(sql, new
            {
                com_table = this._uploadParameter.UploadFlag.TableName
            }, CommandType.Text).FirstOrDefault();
            // With no stored row or an empty end_timestamp, the run starts from _emptyTimestamp.
            this._uploadParameter.Starting = ((transferBreakpointDTO == null || transferBreakpointDTO.end_timestamp == null || transferBreakpointDTO.end_timestamp.Length == 0) ? this._emptyTimestamp : transferBreakpointDTO.end_timestamp);
            // Ending is the table's highest time_stamp at this moment; an empty table gives
            // _emptyTimestamp.
            sql = $"SELECT MAX({"time_stamp"}) FROM [dbo].[{this._uploadParameter.UploadFlag.TableName}]";
            byte[] maxTimestamp = this._dbContext.SqlQuery<byte[]>(sql, CommandType.Text, new FakeParameter[0]).FirstOrDefault();
            this._uploadParameter.Ending = ((maxTimestamp == null || maxTimestamp.Length == 0) ? this._emptyTimestamp : maxTimestamp);
        }

        protected virtual bool CheckBeforeUpload()
        {
            return true;
        }

        /// <summary>
        /// Loads the next batch of up to DaysumUploadBatchSize rows and records its size and
        /// highest timestamp; returns false only when the schema is missing.
        /// </summary>
        protected virtual bool LoadUploadData()
        {
            Table tableSchema = this._dbHelper.GetTableSchema(this._uploadParameter.UploadFlag.TableName);
            string columnList = string.Empty;
            if (tableSchema == null)
            {
                this.OnError("上传失败，没有表结构：" + this._uploadParameter.UploadFlag.TableName);
                return false;
            }
            columnList = string.Join(", ", (from c in tableSchema.Columns
                                     select c.GetCSharpType() == typeof(string) ? $"RTRIM([{c.ColumnName}]) AS [{c.ColumnName}]" : $"[{c.ColumnName}] AS [{c.ColumnName}]").ToArray());
            string sql = $"SELECT TOP {EVMETOREngine.Instance.Config.DaysumUploadBatchSize} {columnList} FROM [dbo].[{this._uploadParameter.UploadFlag.TableName}]";
            object parameter = new object();
            // The range filter applies whenever both bounds are non-empty, for a full upload as
            // well, since it is what moves each batch past the one before.
            if (this._uploadParameter.Starting != null && this._uploadParameter.Starting.Length != 0 && this._uploadParameter.Ending != null && this._uploadParameter.Ending.Length != 0)
            {
                sql += $" WHERE [{"time_stamp"}] > @start AND [{"time_stamp"}] <= @end";
                parameter = new
                {
                    start = this._uploadParameter.Starting,
                    end = this._uploadParameter.Ending
                };
            }
            // Ascending order makes each batch the oldest rows past Starting, so moving Starting
            // to the batch maximum skips none of them.
            sql = $"{sql} ORDER BY [{"time_stamp"}] ASC";
            List<T> rows = this._dbContext.SqlQuery<T>(sql, parameter, CommandType.Text).ToList();
            this._uploadParameter.RowCount = rows.Count;
            if (rows.Count > 0)
            {
                this._uploadParameter.Data = rows;
                // Highest timestamp of the batch, found by reading each value as a hex number:
                // bytes 00 00 00 00 00 00 07 D1 become "0x00000000000007D1", which Convert.ToInt64
                // with base 16 parses as 2001.
                this._uploadParameter.CurrentTimestamp = (from d in (from c in rows
                                                                     select new
                                                                     {
                                                                         ts = c.time_stamp,
                                                                         val = Convert.ToInt64(string.Format("0x{0}", BitConverter.ToString(c.time_stamp, 0).Replace("-", "")), 16)
                                                                     }) orderby d.val descending
                                                          select d).First().ts;
            }
            else
            {
                // Null Data is the signal for UploadData to stop.
                this._uploadParameter.Data = null;
            }
            return true;
        }

        protected virtual void HandleUploadResponse(DataTransResponseDTO dataTransResponse)
        {
            // A successful upload counts as handled; a failed one only if its rows were recorded
            // in sys_upload_error.
            bool handled = true;
            if (!dataTransResponse.Success)
            {
                handled = this.HandleUploadError(dataTransResponse.Message);
            }
            // ignoreUploadErrUnset is true unless IsTrue holds for the ignore_upload_err value. Since either
            // flag advances the breakpoint, a failed batch keeps the old breakpoint only when that
            // variable is set and recording failed.
            bool ignoreUploadErrUnset = !this._dbContext.SqlQuery<string>("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = @sys_var_id", new
            {
                sys_var_id = "ignore_upload_err"
            }, CommandType.Text).FirstOrDefault().IsTrue();
            if (handled | ignoreUploadErrUnset)
            {
                // Upserts the table's breakpoint row: a new row gets end_cm_com_no -1, while an
                // existing row keeps it and only end_timestamp and update_date change.
                string sql = "IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) \r\n                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE \r\n                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END";

                var cur_time = DateTime.Now;

                this._dbContext.SqlQuery(sql, new
                {
                    com_table = this._uploadParameter.UploadFlag.TableName,
                    end_timestamp = this._uploadParameter.CurrentTimestamp,
                    end_cm_com_no = -1,

                    update_date = cur_time
                }, CommandType.Text);
                // Moving Starting makes the next LoadUploadData read only rows after this batch.
                this._uploadParameter.Starting = this._uploadParameter.CurrentTimestamp;
            }
        }

        /// <summary>
        /// Records each row of the rejected batch in sys_upload_error by up to five primary-key
        /// values; returns true only when all rows were written and committed.
        /// </summary>
        protected virtual bool HandleUploadError(string error)
        {
            if (this._uploadParameter.Data == null || this._schema == null)
            {
                return false;
            }
            if (!(this._uploadParameter.Data is IEnumerable<IncrementUploadData> rows) || rows.Count() == 0)
            {
                return false;
            }
            // Properties come from the runtime type of the first row and are matched to key
            // columns by exact, case-sensitive name.
            IEnumerable<PropertyInfo> properties = from p in rows.First().GetType().GetProperties()
                                                   where p.CanWrite && p.CanRead
                                                   select p;
            // This query is deferred, so each later Count, First and Skip evaluates it again and
            // builds new getters.
            var keys = from c in this._schema.Columns
                       where c.IsPrimaryKey
                       select new
                       {
                           prop = properties.FirstOrDefault((PropertyInfo p) => string.Equals(p.Name, c.ColumnName)),
                           columnName = c.ColumnName,
                           getter = properties.FirstOrDefault((PropertyInfo p) => string.Equals(p.Name, c.ColumnName)) is PropertyInfo prop ? DelegateGenerator.CreateValueGetter(prop) : null
                       };
            // A key column without a matching property makes recording impossible; an operator log
            // names the first such column and the batch is not recorded.
            if (keys.Any(k => k.prop == null))
            {
                EVMETOREngine.Instance.DbLogger.AddOperatorLogAsync(new[]
                {
                    new t_sys_operator_log
                    {
                        oper_date = DateTime.Now,
                        oper_id = "0000",
                        trans_no = "UP",
                        computer_name = Environment.MachineName,
                        description = $"处理{this._uploadParameter.UploadFlag.TableName}上传失败数据时错误：找不到主键列[{keys.First(k => k.prop == null).columnName}]数据。"
                    }
                });
                return false;
            }
            try
            {
                // The WHERE text grows with the key count, e.g. two keys give "key1 = @key1 AND
                // key2 = @key2"; key columns past the fifth are ignored.
                string keyCondition = string.Format("key1 = @key1{0}{1}{2}{3}", keys.Count() > 1 ? " AND key2 = @key2" : string.Empty, keys.Count() > 2 ? " AND key3 = @key3" : string.Empty, keys.Count() > 3 ? " AND key4 = @key4" : string.Empty, keys.Count() > 4 ? " AND key5 = @key5" : string.Empty);
                // Does nothing when sys_upload_error is absent; otherwise a row already recorded
                // gets error_count raised and err_msg replaced, and a new one is inserted with
                // count 1.
                string sql = "IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.tables WHERE TABLE_NAME = 'sys_upload_error') BEGIN \r\n                    IF EXISTS ( SELECT 1 FROM dbo.sys_upload_error WHERE " + keyCondition + " ) BEGIN \r\n                    UPDATE dbo.sys_upload_error SET error_count = error_count + 1, err_msg = @err_msg WHERE " + keyCondition + " END ELSE BEGIN \r\n                    INSERT INTO dbo.sys_upload_error ([name], key1, key2, key3, key4, key5, err_msg, error_count) VALUES (@name, @key1, @key2, @key3, @key4, @key5, @err_msg, 1) END END";
                // One transaction per batch, so either every row is recorded or none.
                this._dbContext.Session.BeginTransaction();
                foreach (IncrementUploadData row in rows)
                {
                    // key1 is stored as text, e.g. an integer key 42 becomes "42"; a null first
                    // key throws, and the batch rolls back.
                    string key1 = keys.First().getter(row).ToString();
                    // Unused or null later keys are sent as DBNull, so the insert stores NULL for
                    // them.
                    object key2 = (keys.Count() <= 1) ? DBNull.Value : keys.Skip(1).First().getter(row);
                    object key3 = (keys.Count() <= 2) ? DBNull.Value : keys.Skip(2).First().getter(row);
                    object key4 = (keys.Count() <= 3) ? DBNull.Value : keys.Skip(3).First().getter(row);
                    object key5 = (keys.Count() <= 4) ? DBNull.Value : keys.Skip(4).First().getter(row);
                    key2 = ((key2 == null) ? DBNull.Value : key2);
                    key3 = ((key3 == null) ? DBNull.Value : key3);
                    key4 = ((key4 == null) ? DBNull.Value : key4);
                    key5 = ((key5 == null) ? DBNull.Value : key5);
                    var param = new
                    {
                        name = this._uploadParameter.UploadFlag.TableName,
                        key1 = key1,
                        key2 = key2,
                        key3 = key3,
                        key4 = key4,
                        key5 = key5,
                        err_msg = error
                    };
                    this._dbContext.SqlQuery(sql, param, CommandType.Text);
                }
                this._dbContext.Session.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // After rollback the method reports failure, which can leave the breakpoint
                // unmoved in HandleUploadResponse.
                this._dbContext.Session.RollbackTransaction();
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// FirstOrDefault yields 0 when the query returns nothing.
        /// </summary>
        protected int LastErrorDataCount()
        {
            return this._dbContext.SqlQuery<int>("SELECT COUNT(1) FROM sys_upload_error WHERE name = @name", new
            {
                name = this._uploadParameter.UploadFlag.TableName
            }, CommandType.Text).FirstOrDefault();
        }

        protected virtual void HandleLastError()
        {
            if (this.LastErrorDataCount() > 0)
            {
                this.ReportProgress("处理上次上传失败的数据：" + this._uploadParameter.UploadFlag.DisplayName);
                List<Column> keyColumns = this._schema.Columns.Where((Column f) => f.IsPrimaryKey).ToList();
                if (keyColumns.Any())
                {
                    // Assigning {0} to itself changes no data but makes SQL Server give each
                    // touched row a new rowversion in time_stamp, which brings rejected rows into
                    // the next upload range.
                    string sqlFormat = "UPDATE src SET src.{0} = src.{0} FROM {1} src INNER JOIN sys_upload_error err ON ";
                    // Joins key column i to err.key(i+1), e.g. keys branch_no and item_no give
                    // "src.branch_no = err.key1 AND src.item_no = err.key2"; the break after the
                    // fifth key matches the five keys HandleUploadError stores.
                    for (int i = 0; i < keyColumns.Count; i++)
                    {
                        sqlFormat += $"src.{keyColumns[i].ColumnName} = err.key{i + 1}";
                        if (i == 4)
                        {
                            break;
                        }
                        if (i + 1 < keyColumns.Count)
                        {
                            sqlFormat += " AND ";
                        }
                    }
                    sqlFormat += " WHERE err.name = @name";
                    if (this._updateTimestampFilter != string.Empty)
                    {
                        sqlFormat += " AND {2}";
                    }
                    // {0} is _updateTimestampByColumn, {1} the table name and {2} the filter,
                    // which appears in the text only when a filter is set.
                    string sql = string.Format(sqlFormat, this._updateTimestampByColumn, this._uploadParameter.UploadFlag.TableName, this._updateTimestampFilter);
                    string deleteErrorsSql = "DELETE FROM sys_upload_error WHERE name = @name";
                    var nameParam = new
                    {
                        name = this._uploadParameter.UploadFlag.TableName
                    };
                    try
                    {
                        // Touch and delete share one transaction, so error rows are cleared only
                        // together with the touch; on failure both stay for the next run.
                        this._dbContext.Session.BeginTransaction();
                        this._dbContext.SqlQuery(sql, nameParam, CommandType.Text);
                        this._dbContext.SqlQuery(deleteErrorsSql, nameParam, CommandType.Text);
                        this._dbContext.Session.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        this._dbContext.Session.RollbackTransaction();
                        Logger.Error("处理上次上传失败的数据时，出现异常：", ex);
                    }
                }
            }
        }
    }
}
