/*
 * Compares each day's branch commission flow records with the flow numbers head office holds and
 * re-sends extra local rows. VerifyUploadData walks day by day from GetCheckStartDate to the last
 * completed day. For each day it asks head office for the flow numbers through RequestVerifyData
 * and hands them to VerifyMissingFlows. Matching counts and successful re-sends store the day
 * through SaveCheckDate unless an earlier day of the run did not pass, and the next run resumes
 * after the stored day. When the branch has more
 * rows, head office's numbers go into a scratch table and UploadMissingData posts the local rows
 * that are not in it.
 */
using JALVINO.SH.Service.Entities;
using EVMETOR.Core;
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
using System.Threading;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 分销提成上传数据检查器
    /// </summary>
    public class VipDeductUploadCheckHandler : BaseTransHandler
    {
        /// <summary>
        /// 总部返回的临时流水表名
        /// </summary>
        private readonly string _tempFlowTable = "TEMP_VIP_DEDUCT_FLOW";

        /// <summary>
        /// 表名
        /// </summary>
        private readonly string _tableName = "t_vip_fathercard_deduct_flow";

        /// <summary>
        /// 本次检查中是否有未通过的日期
        /// </summary>
        private bool _dayMissed;

        public VipDeductUploadCheckHandler() : base(string.Empty)
        {
        }

        /// <summary>
        ///  开始将本地日期计数和服务器对比
        /// </summary>
        public void VerifyUploadData()
        {
            // Does nothing until the system is initialised and has a branch number, which both the
            // verify request and the saved check date use.
            if (!EVMETOREngine.Instance.Config.SystemInitilized || string.IsNullOrEmpty(EVMETOREngine.Instance.Config.BranchNo)) return;

            //1、到数据库查最小的记录时间，并取出最后的检查时间
            _dayMissed = false;
            DateTime checkStartDate = this.GetCheckStartDate();
            // MinValue means there is neither a stored check date nor any local flow row, so there
            // is nothing to compare.
            if (checkStartDate == DateTime.MinValue) return;

            //最大日期取昨天
            var maxDateStr = _dbContext.SqlQuery<string>("SELECT MAX(CONVERT(VARCHAR(10),oper_date,120)) FROM dbo.t_vip_fathercard_deduct_flow", System.Data.CommandType.Text).FirstOrDefault();
            if (string.IsNullOrEmpty(maxDateStr) || !maxDateStr.IsDateTime()) return;

            DateTime maxDate = maxDateStr.TryConvert<DateTime>().Date;
            // When the newest rows are from today, the range ends at yesterday, so the current day
            // is never compared.
            if (maxDate.Date == DateTime.Now.Date) maxDate = maxDate.Date.AddDays(-1);

            // The first request is made before the loop; after that, each branch of the loop
            // issues the next request itself, either for the following day or again for the same
            // day.
            var response = this.RequestVerifyData(checkStartDate);
            int retryCount = 0;

            while (checkStartDate <= maxDate)
            {
                // A successful response moves on to the next day whatever VerifyMissingFlows
                // returns; only the stored check date records whether the day passed.
                if (response.Success)
                {
                    //2、取出总部指定日期的流水号
                    var temp = response.GetResponseData<List<decimal>>();

                    //3、到本地数据库取指定日期的流水号
                    if (!VerifyMissingFlows(checkStartDate, temp)) _dayMissed = true;
                    checkStartDate = checkStartDate.AddDays(1);

                    retryCount = 0;
                    response = this.RequestVerifyData(checkStartDate);
                }
                else
                {
                    //保存本次检查结果
                    string desc = string.Format("数据检查发生服务器错误：{0}的会员分销提成数据第{1}次检查失败。错误：{2}", checkStartDate.ToString("yyyy-MM-dd"), (retryCount + 1), response.Message);
                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, desc, "ERR"));

                    //响应失败，等待1-59秒后重试
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Abs(new Random().Next(1, 60))));
                    retryCount++;

                    // Trace: failures one, two and three raise retryCount to 1, 2 and 3. The third
                    // is above 2, so after three failed requests the date is logged as skipped and
                    // the next day is tried with the counter reset.
                    if (retryCount > 2)
                    {
                        var dataDesc = string.Format("连续检查{0}次失败，将跳过{1}日期的会员分销提成数据检查。", (retryCount + 1), checkStartDate.ToString("yyyy-MM-dd"));
                        EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, dataDesc, "ERR"));
                        _dayMissed = true;
                        checkStartDate = checkStartDate.AddDays(1);
                        retryCount = 0;
                    }

                    response = this.RequestVerifyData(checkStartDate);
                }
            }
        }

        /// <summary>
        /// 验证遗漏的单据。如果遗漏的流水数量大于本地的，则重传这些单据。
        /// </summary>
        /// <param name="checkDate">核对日期</param>
        /// <param name="serverFlows">总部服务器的流水集合</param>
        private bool VerifyMissingFlows(DateTime checkDate, List<decimal> serverFlows)
        {
            try
            {
                int localFlowCount = _dbContext.SqlQuery<int>("SELECT COUNT(0) FROM dbo.t_vip_fathercard_deduct_flow WHERE CONVERT(VARCHAR(10),oper_date,120) = @oper_date", new { oper_date = checkDate.ToString("yyyy-MM-dd") }, System.Data.CommandType.Text).FirstOrDefault();

                // Only the row counts are compared, not the flow numbers themselves; equal counts
                // pass and store the date.
                if (localFlowCount == serverFlows.Count)
                {
                    //I、正常
                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(true, string.Format("{0}的会员分销提成数据检查通过：总部与分店数据条数为：{1}条。", checkDate.ToString("yyyy-MM-dd"), localFlowCount), "="));
                    SaveCheckDate(checkDate);
                    return true;
                }
                else if (localFlowCount < serverFlows.Count)
                {
                    //II、本地比服务器少，返回错误信息，下次重传
                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, string.Format("{0}的会员分销提成数据检查异常：总部数据{1}条，大于本地数据{2}条。", checkDate.ToString("yyyy-MM-dd"), serverFlows.Count, localFlowCount), ">"));
                    // Fewer local rows cannot be repaired by uploading, so this case is only
                    // logged and returns true without storing the check date.
                    _dayMissed = true;
                    return true;
                }

                //III、数据不一致
                WriteTempServerFlow(serverFlows);

                EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, string.Format("{0}的会员分销提成数据上传遗漏。总部：{1}条，本地：{2}条。", checkDate.ToString("yyyy-MM-dd"), serverFlows.Count, localFlowCount), "<"));

                //上传差异数据
                int missingCount = localFlowCount - serverFlows.Count;
                int flowCount = 0;
                bool result = false;
                int i = 0;
                // Up to three upload attempts. The loop stops early on success, or when the query
                // finds no unmatched rows, since another attempt would have nothing to send.
                for (; i < 3; i++)
                {
                    flowCount = 0;
                    result = this.UploadMissingData(checkDate, ref flowCount);
                    if (result || flowCount == 0) break;
                }

                if (!result)
                {
                    // A failed re-send also goes to the operator log, in addition to the
                    // transfer-log entry that UploadMissingData writes.
                    EVMETOREngine.Instance.DbLogger.SaveOperatorLogAsync(new t_sys_operator_log
                    {
                        oper_id = "0000",
                        oper_date = DateTime.Now,
                        trans_no = "会员分销提成检查",
                        computer_name = Environment.MachineName,
                        description = string.Format("{0}的遗漏数据{1}条重传{2}次上传失败，上传条数：{3}。", checkDate.ToString("yyyy-MM-dd"), missingCount, i + 1, flowCount)
                    });
                }

                return result;
            }
            catch (Exception ex)
            {
                // Database or upload exceptions are logged and reported as false; the caller still
                // moves on to the next day.
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 上传遗漏数据
        /// </summary>
        /// <param name="date">日期</param>
        /// <param name="count">流水条数</param>
        /// <returns></returns>
        private bool UploadMissingData(DateTime date, ref int count)
        {
            Table schema = this._dbHelper.GetTableSchema(_tableName);
            if (schema == null) return false;

            // String columns are wrapped in RTRIM and every column is aliased to its own name. A
            // column [X] of a string type therefore becomes RTRIM([X]) AS [X] and still maps onto
            // the entity property of that name.
            var field = string.Join(", ", schema.Columns.Select(c => string.Format("{0} AS [{1}]", c.GetCSharpType() == typeof(string) ? string.Format("RTRIM([{0}])", c.ColumnName) : string.Format("[{0}]", c.ColumnName), c.ColumnName)));
            // Selects the day's rows whose Com_NO is not among head office's numbers, so
            // WriteTempServerFlow must have filled the scratch table for the same day first.
            string missingSql = string.Format("SELECT {0} FROM [dbo].[{1}] WHERE CONVERT(VARCHAR(10),oper_date,120) = @oper_date AND Com_NO NOT IN ( SELECT FLOWNO FROM {2} )", field, schema.TableName, _tempFlowTable);
            var missingFlows = _dbContext.SqlQuery<t_vip_fathercard_deduct_flow>(missingSql, new { oper_date = date.ToString("yyyy-MM-dd") }, CommandType.Text).ToList();
            // The count is returned through ref even when nothing is posted, so VerifyMissingFlows
            // can tell an empty result apart from a failed upload.
            count = missingFlows.Count;
            if (missingFlows.Count <= 0) return false;

            var response = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadVipDeductFlow", missingFlows, 100000);
            string respStr = response.Success ? "成功" : "失败";
            string desc = string.Format("日期{0}的会员分销提成数据重传{1}，数据条数：{2}。{3}", date.ToString("yyyy-MM-dd"), respStr, missingFlows.Count, response.Success ? string.Empty : string.Format("错误：{0}", response.Message));
            EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(response.Success, desc, respStr));

            // A successful re-send counts as a passed check and stores this date.
            if (response.Success) SaveCheckDate(date);

            return response.Success;
        }

        /// <summary>
        /// 写入临时总部服务器流水数据
        /// </summary>
        private void WriteTempServerFlow(List<decimal> tempFlows)
        {
            // Creates the one-column scratch table on first use and truncates it otherwise, so
            // only the current day's numbers are present when the new rows are written.
            _dbHelper.ExecuteNonQuery(string.Format("IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}') BEGIN CREATE TABLE {0} (FLOWNO NUMERIC(16, 0) NOT NULL) END ELSE BEGIN TRUNCATE TABLE {0} END", _tempFlowTable), CommandType.Text);
            // The DataTable is named after the scratch table and has one FLOWNO column, matching
            // the table created above.
            var flowTable = new DataTable(_tempFlowTable);
            flowTable.Columns.Add(new DataColumn("FLOWNO", typeof(decimal)));
            foreach (var f in tempFlows)
            {
                var flowRow = flowTable.NewRow();
                flowRow[0] = f;
                flowTable.Rows.Add(flowRow);
            }

            _dbHelper.BulkWriteData(flowTable, 10000, 100, SqlBulkCopyOptions.Default);
        }

        /// <summary>
        /// 请求验证数据
        /// </summary>
        /// <param name="checkDate">指定的日期</param>
        /// <returns></returns>
        private DataTransResponseDTO RequestVerifyData(DateTime checkDate)
        {
            try
            {
                //系统已初始化时100秒超时，否则300秒
                int timeout = (EVMETOREngine.Instance.Config.SystemInitilized ? 100 : 300) * 1000;

                var parameter = new UploadDataVerifyParameter
                {
                    TableName = _tableName,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    CheckDate = checkDate
                };

                return HttpDownloader.PostData<DownloadResponseDTO>("/DataTrans/VerifyVipDeductUploadData", parameter, timeout);
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a failed response, so network errors follow the same
                // retry-and-skip path in VerifyUploadData as errors reported by the server.
                return new DataTransResponseDTO { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// 取出上次成功检查的日期
        /// </summary>
        /// <returns></returns>
        private DateTime GetCheckStartDate()
        {
            //最小日期取[上次检查日期]的下一天，如果没有取本地已上传数据的最小日期
            string checkDateSqlText = @"DECLARE @val VARCHAR(20)
                SELECT @val = sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = 'vip_deduct_verify_date'
                IF(ISNULL(@val,'') <> '' AND ISDATE(@val) = 1) BEGIN SELECT CONVERT(VARCHAR(10), DATEADD(DAY, 1, CONVERT( DATETIME, @val)), 23) END ELSE BEGIN SELECT MIN(CONVERT(VARCHAR(10),oper_date,120)) FROM dbo.t_vip_fathercard_deduct_flow END";
            var strCheckDate = _dbContext.SqlQuery<string>(checkDateSqlText, CommandType.Text).FirstOrDefault();

            // If there is no valid stored date and the flow table is empty, the query yields NULL
            // and this returns DateTime.MinValue.
            if (string.IsNullOrEmpty(strCheckDate) || !strCheckDate.IsDateTime()) return DateTime.MinValue;

            return strCheckDate.TryConvert(DateTime.MinValue).Date;
        }

        /// <summary>
        /// 保存检查日期
        /// </summary>
        /// <param name="date"></param>
        private void SaveCheckDate(DateTime date)
        {
            //保存检查日期
            if (_dayMissed) return;
            _dbContext.SqlQuery(@"IF EXISTS(SELECT 1 FROM dbo.t_sys_system WHERE sys_var_id = @id) BEGIN UPDATE dbo.t_sys_system SET sys_var_value = @val WHERE sys_var_id = @id END ELSE BEGIN INSERT INTO dbo.t_sys_system (sys_var_id, sys_var_name, sys_var_value, branch_no) VALUES (@id, @id, @val, @branch_no) END", new
            {
                id = "vip_deduct_verify_date",
                val = date.ToString("yyyy-MM-dd"),
                branch_no = EVMETOREngine.Instance.Config.BranchNo
            }, CommandType.Text);
        }

        /// <summary>
        /// memo is stored in StackTrace, where callers put short markers such as "=", "&gt;",
        /// "&lt;" or "ERR" to tag the outcome; RowCount is always 0.
        /// </summary>
        private DataTransLogDTO CreateLog(bool success, string desc, string memo)
        {
            return new DataTransLogDTO
            {
                Dir = TransDirection.Upload,
                DisplayName = "会员分销提成检查",
                TableName = _tableName,
                RowCount = 0,
                Success = success,
                Error = desc,
                StackTrace = memo,
                TransTime = DateTime.Now
            };
        }
    }
}
