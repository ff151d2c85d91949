/*
 * Uploads the store's cash deposit sheets and clears them locally once head office accepts them.
 * Upload reads all master rows ordered by time_stamp and all detail rows. It sends both tables as
 * JSON strings in one POST. On success it deletes every master up to the last row's timestamp,
 * together with that master's details. Exceptions are logged and never rethrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace JALVINO.SH.Service.Business.Trans
{
    public class PosPayInHandler : BaseTransHandler
    {
        public PosPayInHandler() : base("") { }

        public void Upload()
        {
            try
            {
                // The timestamp column is also read as a BIGINT (bit_stamp) so it can be passed
                // back as a parameter and converted to TIMESTAMP again in the delete statements.
                string masterSql = "SELECT sheet_no, trans_no, branch_no, selldate, approve_flag, oper_date, payin_date, sheet_amt, oper_id, confirm_man, work_date, memo, branch_flag, web_flag, time_stamp, CONVERT(BIGINT, time_stamp) bit_stamp FROM t_rm_payin_master ORDER BY time_stamp";
                DataTable posPayInMasterSource = _dbHelper.ExecuteQueryAsDataTable(masterSql, CommandType.Text);

                // With no master rows, nothing is sent and no log entry is written.
                if (posPayInMasterSource == null || posPayInMasterSource.Rows.Count == 0)
                {
                    return;
                }

                string detailSql = "SELECT sheet_no, pay_way, amount, par_value, rate, memo, casher_id, row_id FROM t_rm_payin_detail";
                DataTable posPayInDetailSource = _dbHelper.ExecuteQueryAsDataTable(detailSql, CommandType.Text);

                JObject data = new JObject();
                // Each table goes in as a serialized JSON string under "master" and "detail", not
                // as nested JSON objects.
                data.Add("master", JsonConvert.SerializeObject(posPayInMasterSource));
                data.Add("detail", JsonConvert.SerializeObject(posPayInDetailSource));

                this.StartTimeCounting();
                var dtoResponse = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadPosPayIn", data, 100000);
                if (dtoResponse.Success)
                {
                    // Because of the ORDER BY, the last row holds the highest timestamp that was
                    // read, so sheets written after the read have higher stamps and survive the
                    // delete.
                    DataRow maxTimeStampRow = posPayInMasterSource.Rows[posPayInMasterSource.Rows.Count - 1];

                    SqlCommandModel deletePosPayInDetail = new SqlCommandModel();
                    // Details are deleted before masters because this join needs the master rows
                    // to still exist.
                    deletePosPayInDetail.Sql = "DELETE d FROM t_rm_payin_detail d INNER JOIN t_rm_payin_master m ON d.sheet_no = m.sheet_no WHERE m.time_stamp <= CONVERT(TIMESTAMP, @time_stamp)";
                    deletePosPayInDetail.Parameters = new List<DbParameter> { new SqlParameter("@time_stamp", maxTimeStampRow["bit_stamp"]) };

                    SqlCommandModel deletePosPayInMaster = new SqlCommandModel();
                    deletePosPayInMaster.Sql = "DELETE FROM t_rm_payin_master WHERE time_stamp <= CONVERT(TIMESTAMP, @time_stamp)";
                    deletePosPayInMaster.Parameters = new List<DbParameter> { new SqlParameter("@time_stamp", maxTimeStampRow["bit_stamp"]) };

                    // Both deletes go to one ExecuteNonQuery call with the given isolation level,
                    // detail first.
                    _dbHelper.ExecuteNonQuery(new List<SqlCommandModel> { deletePosPayInDetail, deletePosPayInMaster }, IsolationLevel.ReadUncommitted);
                }

                this.WriteTransLog(new DataTransLogDTO()
                {
                    Dir = TransDirection.Upload,
                    DisplayName = "缴款数据",
                    TableName = "t_rm_payin_master,t_rm_payin_detail",
                    ElapsedTime = this.ExecuteTime,
                    RowCount = posPayInMasterSource.Rows.Count,
                    Success = dtoResponse.Success,
                    TransTime = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                Logger.Error("缴款数据上传失败", ex);
            }
        }
    }
}
