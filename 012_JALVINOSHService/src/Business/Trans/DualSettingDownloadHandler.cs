/*
 * Applies one batch of second-screen settings from the server to t_sys_dual. Rows whose var_id
 * names a file (play_list, qrcode, logo) first have that file downloaded. Deletions, upserts and
 * the t_transfer_endpoint checkpoint for the table then run in one transaction. The checkpoint
 * moves its timestamp only when updated rows were written, and its delete index only when
 * deletions were applied, so after a failed file download the updated rows are fetched again.
 * Returns the number of rows handled, 0 for an empty batch and -1 when nothing could be applied.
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
using System.IO;
using System.Linq;
using System.Web.UI;

namespace JALVINO.SH.Service.Business.Trans
{
    public class DualSettingDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        /// <summary>
        /// Server-relative root for setting files; the sub-folder under it depends on var_id.
        /// </summary>
        private const string _baseUrl = "/UploadFiles/DualScreen";

        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            List<DualSetting> rows = responseDTO.GetResponseData<List<DualSetting>>();
            List<DualSetting> deletedRows = responseDTO.GetDeletedData<List<DualSetting>>();

            // Either list may come back null, and both counts treat that as zero.
            int rowCount = rows == null ? 0 : rows.Count;
            int deletedRowCount = deletedRows == null ? 0 : deletedRows.Count;

            ReportProgress($"获取到：{rowCount}条更新数据，{deletedRowCount}条删除数据");

            if (rowCount == 0 && deletedRowCount == 0) { return 0; }

            // These var_id values carry a file name in var_value, and that file must be downloaded
            // and stored in file_body.
            List<string> fileList = new List<string>() { "play_list", "qrcode", "logo" };

            bool writeFiles = true;

            if (rowCount > 0 && rows.Exists(t => fileList.Contains(t.var_id)))
            {
                try
                {
                    string filePath = string.Empty;
                    string downloadUrl = string.Empty;

                    foreach (DualSetting row in rows)
                    {
                        if (!fileList.Contains(row.var_id)) { continue; }

                        switch (row.var_id)
                        {
                            // The URL is chosen by var_id: a qrcode row with var_value a.png gives
                            // /UploadFiles/DualScreen/QrCode/a.png, a logo row goes under /Logo,
                            // and play_list sits directly under the root.
                            case "qrcode": downloadUrl = $"{_baseUrl}/QrCode/{row.var_value}"; break;
                            case "logo": downloadUrl = $"{_baseUrl}/Logo/{row.var_value}"; break;
                            default: downloadUrl = $"{_baseUrl}/{row.var_value}"; break;
                        }

                        // filePath is shared by every row and overwritten by each download. The
                        // first failure stops the loop and blocks every upsert in this batch,
                        // while deletions can still go ahead.
                        if(!HttpDownloader.DownloadFile(downloadUrl, ref filePath)) { writeFiles = false; break; }

                        row.file_path = filePath;
                    }
                }
                catch (Exception exp)
                { writeFiles = false; DownloadError(exp.Message, downloadParameter, exp); }
            }

            // 判断本次操作是否有效
            if (deletedRowCount == 0)
            {
                // With no deletions, a batch whose updates can't be written has nothing to apply,
                // so -1 is returned before any transaction opens.
                if (rowCount == 0 || !writeFiles) { return -1; }
            }

            string sql = string.Empty;

            try
            {
                _dbContext.Session.BeginTransaction();

                if (deletedRowCount > 0)
                {
                    sql = "DELETE FROM t_sys_dual WHERE id = @id";

                    foreach (DualSetting item in deletedRows)
                    {
                        _dbContext.Session.ExecuteNonQuery(sql, CommandType.Text, new FakeMsSqlParameter("@id", item.id) { SqlDbType = SqlDbType.Int });
                    }
                }

                // Rows are upserted only when every needed file arrived. The UPDATE branch changes
                // var_value (and file_body) but never var_id or branch_list; those are set on
                // INSERT only, with branch_list taking this terminal's BranchNo.
                if (rowCount > 0 & writeFiles)
                {
                    foreach (DualSetting item in rows)
                    {
                        sql = @"IF EXISTS (SELECT 1 FROM t_sys_dual WHERE id = @id)
UPDATE t_sys_dual SET var_value = @var_value WHERE id = @id
ELSE
INSERT INTO t_sys_dual (id, var_id, var_value, branch_list)
VALUES (@id, @var_id, @var_value, @branch_list)";

                        List<FakeMsSqlParameter> sqlParameters = new List<FakeMsSqlParameter>()
                        {
                            new FakeMsSqlParameter("@id",item.id){SqlDbType=SqlDbType.Int},
                            new FakeMsSqlParameter("@var_id",item.var_id){SqlDbType=SqlDbType.VarChar},
                            new FakeMsSqlParameter("@var_value",item.var_value){SqlDbType=SqlDbType.VarChar},
                            new FakeMsSqlParameter("@branch_list",downloadParameter.BranchNo){SqlDbType=SqlDbType.VarChar}
                        };

                        // A file row whose download left an existing local file gets the longer
                        // statement with file_body. A row without a file path keeps the plain
                        // upsert, because File.Exists is false for a null or empty path.
                        if (fileList.Contains(item.var_id) && File.Exists(item.file_path))
                        {
                            byte[] body = File.ReadAllBytes(item.file_path);
                            FakeMsSqlParameter parameter = new FakeMsSqlParameter("@file_body", body) { SqlDbType = SqlDbType.Image };
                            sqlParameters.Add(parameter);

                            sql = @"IF EXISTS (SELECT 1 FROM t_sys_dual WHERE id = @id)
UPDATE t_sys_dual SET var_value = @var_value, file_body = @file_body WHERE id = @id
ELSE
INSERT INTO t_sys_dual (id, var_id, var_value, branch_list, file_body)
VALUES (@id, @var_id, @var_value, @branch_list, @file_body)";
                        }

                        _dbContext.Session.ExecuteNonQuery(sql, CommandType.Text, sqlParameters.ToArray());
                    }
                }

                // These defaults reach the table only through the INSERT branch, when no
                // checkpoint row exists yet or when that part of the batch was not applied.
                byte[] endTimestamp = _emptyTimestamp;
                decimal endDeleteIndex = 0;

                // The UPDATE clause is built piece by piece: update_date always, end_timestamp
                // only when rows were written, end_cm_com_no only when rows were deleted. For
                // example, a batch of deletions with a failed download moves only the delete
                // index.
                sql = "IF EXISTS (SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table)\r\nUPDATE t_transfer_endpoint SET update_date = GETDATE() ";

                if (rowCount > 0 & writeFiles)
                {
                    sql += ", end_timestamp = @end_timestamp ";
                    endTimestamp = responseDTO.CurrentTimestamp;
                }

                if (deletedRowCount > 0)
                {
                    sql += ", end_cm_com_no = @end_cm_com_no ";
                    endDeleteIndex = responseDTO.CurrentDeletedIndex;
                }

                sql += @"WHERE com_table = @com_table
ELSE
INSERT INTO t_transfer_endpoint (com_table, end_timestamp, end_cm_com_no, update_date) VALUES (@com_table, @end_timestamp, @end_cm_com_no, GETDATE())";

                FakeParameter[] parameters = new FakeMsSqlParameter[] {
                    new FakeMsSqlParameter("@com_table", downloadParameter.TableName){ SqlDbType = SqlDbType.NVarChar },
                    new FakeMsSqlParameter("@end_timestamp", endTimestamp){ SqlDbType = SqlDbType.VarBinary },
                    new FakeMsSqlParameter("@end_cm_com_no", endDeleteIndex){ SqlDbType = SqlDbType.Decimal }
                };

                _dbContext.Session.ExecuteNonQuery(sql, CommandType.Text, parameters);
                // The checkpoint commits in the same transaction as the data, so both advance
                // together or not at all.
                _dbContext.Session.CommitTransaction();

                WriteTransLog(new DataTransLogDTO()
                {
                    Dir = TransDirection.D,
                    DisplayName = "",
                    TableName = downloadParameter.TableName,
                    Success = true,
                    ElapsedTime = ExecuteTime,
                    RowCount = rowCount + deletedRowCount,
                    TransTime = DateTime.Now
                });

                // Counts every received row, including updated rows skipped after a failed
                // download when deletions kept the batch going.
                return rowCount + deletedRowCount;

            }
            catch (Exception exp)
            {
                // Any failure rolls back deletions, upserts and checkpoint together and reports
                // -1.
                _dbContext.Session.RollbackTransaction();
                DownloadError(exp.Message, downloadParameter, exp);
                return -1;
            }
        }
    }
}
