/*
 * Runs pr_rm_payway to build the payment-method sales summaries, then uploads t_rm_payway_itemno
 * rows to the server in batches of at most 1000, in timestamp order. The start point is the
 * end_timestamp saved in t_transfer_endpoint for this table, or a new eight-byte array when none
 * is saved. Each batch's last timestamp becomes the lower bound for the next query. That timestamp
 * is written back to t_transfer_endpoint only when the server reports success. The loop ends on
 * the first empty query or failed upload, and any exception stops the run and is logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using Newtonsoft.Json;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Entities;
using EVMETOR.SH.Trans.Contracts.DTO;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 支付方式汇总数据上传
    /// </summary>
    public class PaywayItemNoUploadHandler : BaseTransHandler
    {
        /// <summary>
        /// 计时器，用于统计执行时间
        /// </summary>
        private Stopwatch _sw;

        /// <summary>
        /// Also serves as the com_table key for this handler's row in t_transfer_endpoint.
        /// </summary>
        private string _tableName = "t_rm_payway_itemno";

        /// <summary>
        /// 构造函数
        /// </summary>
        public PaywayItemNoUploadHandler()
            : base("")
        {
            _sw = new Stopwatch();
        }

        /// <summary>
        /// 上传支付方式汇总数据
        /// </summary>
        public void UploadData()
        {
            try
            {
                ReportProgress("生成支付方式汇总数据开始");
                List<SqlParameter> parames = new List<SqlParameter>();
                parames.Add(new SqlParameter("@cbranch_no", EVMETOREngine.Instance.Config.BranchNo));
                // Runs before the select so that the summary rows for this branch exist when they
                // are read.
                _dbHelper.ExecuteNonQuery("pr_rm_payway ", CommandType.StoredProcedure, parames.ToArray());
                ReportProgress("生成支付方式汇总数据结束");


                ReportProgress("获取需要上传的支付方式汇总数据开始");

                var resultTimeStamp = _dbHelper.ExecuteQueryAsSingle(
                    string.Format("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table='{0}'",
                        _tableName),
                    CommandType.Text, new DbParameter[0]);
                byte[] timeStamp = new byte[8];
                // Null means no endpoint has been saved for this table yet.
                if (resultTimeStamp != null)
                {
                    timeStamp = (byte[])resultTimeStamp;
                }

                // Leaves only through an empty batch, a failed upload or an exception.
                while (true)
                {
                    byte[] endTimeStamp = new byte[6];//记录截止时间戳，上传到服务端，服务器保存
                    parames.Clear();
                    parames.Add(new SqlParameter("@timestamp", timeStamp));
                    // The strict greater-than combined with ORDER BY timestamp makes each batch
                    // start right after the previous batch's last row, so no row is read twice in
                    // one run.
                    var dt = _dbHelper.ExecuteQueryAsDataTable(
                        @"SELECT top 1000 * FROM t_rm_payway_itemno WHERE timestamp >@timestamp ORDER BY TIMESTAMP",
                        CommandType.Text, parames.ToArray());
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        ReportProgress("没有要上传的支付方式汇总数据");
                        return;
                    }
                    List<PaywayItemNoDTO> uploadData = new List<PaywayItemNoDTO>();
                    #region

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        PaywayItemNoDTO data = new PaywayItemNoDTO();
                        data.branch_no = dt.Rows[i]["branch_no"].ToString();
                        data.oper_date = dt.Rows[i]["oper_date"].ToString();
                        data.item_no = dt.Rows[i]["item_no"].ToString();
                        data.pay_way = dt.Rows[i]["pay_way"].ToString();
                        data.supcust_no = dt.Rows[i]["supcust_no"].ToString();
                        // NULL numeric columns become zero, while the ToString calls turn DBNull
                        // into an empty string.
                        data.pay_amount = dt.Rows[i]["pay_amount"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(dt.Rows[i]["pay_amount"]);
                        data.vip_amount = dt.Rows[i]["vip_amount"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(dt.Rows[i]["vip_amount"]);
                        data.other1 = dt.Rows[i]["oper_date"].ToString();
                        data.other2 = dt.Rows[i]["oper_date"].ToString();
                        data.other3 = dt.Rows[i]["oper_date"].ToString();
                        data.num1 = dt.Rows[i]["num1"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(dt.Rows[i]["num1"]);
                        data.num2 = dt.Rows[i]["num2"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(dt.Rows[i]["num2"]);
                        data.num3 = dt.Rows[i]["num3"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(dt.Rows[i]["num3"]);
                        data.com_flag = dt.Rows[i]["com_flag"].ToString();
                        // Rows arrive in ascending timestamp order, so after this loop both
                        // variables hold the batch's largest timestamp.
                        endTimeStamp = (byte[])dt.Rows[i]["timestamp"];
                        timeStamp = endTimeStamp;
                        uploadData.Add(data);
                    }
                    #endregion
                    ReportProgress("获取需要上传的支付方式汇总数据结束");

                    _sw.Restart();

                    ReportProgress(string.Format("开始上传..."));

                    var resultItem = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadPayWayItemNo", uploadData, 1000 * 100);

                    ReportProgress(string.Format("上传支付方式汇总数据{0}.耗时：{1}ms", resultItem.Success ? "成功！" : "失败！"
                        , _sw.ElapsedMilliseconds.ToString()));

                    parames.Clear();
                    parames.Add(new SqlParameter("@com_table", _tableName));
                    parames.Add(new SqlParameter("@end_timestamp", endTimeStamp));
                    // end_cm_com_no is used only when the endpoint row is inserted; the update
                    // leaves it unchanged.
                    parames.Add(new SqlParameter("@end_cm_com_no", -1));
                    parames.Add(new SqlParameter("@update_date", DateTime.Now));

                    // A later run starts from the last saved stamp; a failed upload ends this run
                    // so that no later batch saves a stamp past the failed rows.
                    if (resultItem.Success)
                    {
                        _dbHelper.ExecuteNonQuery(
                            @"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                            CommandType.Text, parames.ToArray());
                    }

                    _sw.Stop();

                    // ElapsedMilliseconds covers everything from the Restart before the post to
                    // Stop, including the endpoint write.
                    WriteTransLog(new DataTransLogDTO
                    {
                        Dir = TransDirection.Other,
                        DisplayName = "支付方式汇总",
                        TableName = "t_rm_payway_itemno",
                        ElapsedTime = _sw.ElapsedMilliseconds,
                        RowCount = dt.Rows.Count,
                        Success = resultItem.Success,
                        TransTime = DateTime.Now
                    });
                    if (!resultItem.Success)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("上传支付方式汇总数据异常:" + ex.Message);
            }
        }
    }
}
