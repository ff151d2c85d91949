/*
 * Checks, one day at a time, that the head office holds as many daily summary records as the local
 * t_rm_daysum table, and re-uploads local rows the server lacks. VerifyUploadData walks from
 * GetCheckStartDate to the last local oper_date, and for each day asks the server for its flow
 * numbers through RequestVerifyData. VerifyMissingFlows compares the counts. When local has more
 * rows, WriteTempServerFlow loads the server's flow numbers into a local table so that
 * UploadMissingData can select the rows absent from it. SaveCheckDate stores progress under
 * daysum_verify_date in t_sys_system, and the next run starts on the day after it.
 */
using JALVINO.SH.Service.Entities;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Schema;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 日结数据的检查和重传工具
    /// </summary>
    public class DaysumUploadCheckHandler : BaseTransHandler
    {
        /// <summary>
        /// 存储从服务器端获取到的日结流水号数据
        /// </summary>
        private readonly string _tempFlowTable = "TEMP_SRV_DAYSUM_FLOW";

        /// <summary>
        /// 本次检查中是否有未通过的日期
        /// </summary>
        private bool _dayMissed;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DaysumUploadCheckHandler()
            : base(string.Empty)
        {
        }

        #region 日结传输检查

        /// <summary>
        /// 检查ERP与服务器端日结数据的数据条数，不匹配则自动重传。
        /// 本地有重复的日结数据则不再重传。
        /// 检查完成后，会将当前日期记录。
        /// </summary>
        public void VerifyUploadData()
        {
            // Every server request carries the branch number, so without it, or before system
            // initialization, there is nothing to verify.
            if (!EVMETOREngine.Instance.Config.SystemInitilized || string.IsNullOrEmpty(EVMETOREngine.Instance.Config.BranchNo))
            {
                return;
            }

            // 检查开始日期

            _dayMissed = false;
            DateTime chkDate = GetCheckStartDate();

            // MinValue means there is no usable saved check date and no local daysum rows.
            if (chkDate == DateTime.MinValue)
                return;

            // 检查结束日期，应是本地已上传的最后一笔销售日期
            string maxDateToUpload = _dbContext.SqlQuery<string>("SELECT MAX(oper_date) FROM dbo.t_rm_daysum", CommandType.Text).FirstOrDefault();

            // oper_date is read as a string, so a missing or non-date maximum ends the run before
            // any request.
            if (string.IsNullOrEmpty(maxDateToUpload) || !maxDateToUpload.IsDateTime())
                return;

            string maxDateStr = maxDateToUpload; // 最后一次销售时间

            DateTime maxDate = maxDateStr.TryConvert(DateTime.MinValue).Date;

            // 1.若最后销售时间就是今日，则初始化检查到昨日
            // 2.否则就一直当检查到最后销售日期止

            if (maxDate.Date == DateTime.Now.Date)
            {
                // A last sale dated today caps the range at yesterday, since today's summaries may
                // still change; a last sale three days ago keeps that day as the end.
                maxDate = maxDate.Date.AddDays(-1).Date;
            }

            // 向服务器端请求从开始日期到结束日期的数据条数
            DataTransResponseDTO request = RequestVerifyData(chkDate);

            // 连续失败3次则跳过
            int skipCount = 0;

            // Each branch that moves or retries chkDate fetches a new response before looping, so
            // request always belongs to the current chkDate.
            while (chkDate <= maxDate)
            {
                // A day with duplicate local flow numbers is logged and skipped with no count
                // comparison, and its check date is not saved.
                if (!CheckHasDuplicateFlowNo(chkDate))
                {
                    // 如果日结单号重复，则给出警告 20170803
                    EVMETOREngine.Instance.DbLogger.SaveOperatorLogAsync(new t_sys_operator_log
                    {
                        oper_id = "0000",
                        oper_date = DateTime.Now,
                        trans_no = "日结检查",
                        computer_name = Environment.MachineName,
                        description = string.Format("{0}的本地日结数据存在重复，将跳过本次数据漏传检查。"
                        , chkDate.ToString("yyyy-MM-dd"))
                    });
                    chkDate = chkDate.AddDays(1);
                    request = RequestVerifyData(chkDate);
                    continue;
                }

                if (request.Success)
                {
                    List<decimal> serverFlows = request.GetResponseData<List<decimal>>();
                    if (!VerifyMissingFlows(chkDate, serverFlows)) _dayMissed = true;
                    // The day advances whatever VerifyMissingFlows returns; its failures are
                    // logged there and not retried by this loop.
                    chkDate = chkDate.AddDays(1);
                    skipCount = 0;
                    request = RequestVerifyData(chkDate);
                }
                else
                {
                    // skipCount + 1 is the attempt number for this day, so the first failure is
                    // reported as attempt 1.
                    string message = string.Format("数据检查发生服务器错误：{0}的日结数据第{1}次检查失败。错误：{2}", chkDate.ToString("yyyy-MM-dd"), (skipCount + 1), request.Message);

                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, message, "ERR"));

                    // 延迟后再重试
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Abs(new Random().Next(1, 60))));

                    skipCount++;

                    // skipCount reaches 3 after three failed requests in a row for one day; the
                    // day is then abandoned and the counter resets, otherwise the same day is
                    // requested again.
                    if (skipCount > 2) // 连续失败三次则跳过
                    {
                        EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, $"连续检查{skipCount + 1}次失败，将跳过{chkDate.ToString("yyyy-MM-dd")}日期的日结数据检查。", "ERR"));
                        _dayMissed = true;
                        chkDate = chkDate.AddDays(1);
                        skipCount = 0;
                    }
                    request = RequestVerifyData(chkDate);
                }
            }
        }

        /// <summary>
        /// Returns true when counts match or the server has more rows, the upload result when local
        /// has more, and false on any exception.
        /// </summary>
        private bool VerifyMissingFlows(DateTime checkDate, List<decimal> serverFlows)
        {
            try
            {
                // oper_date is compared as a yyyy-MM-dd string, the same format used throughout
                // this class.
                int flowCount = _dbContext.SqlQuery<int>("SELECT COUNT(0) FROM dbo.t_rm_daysum WHERE oper_date = @oper_date"
                    , new { oper_date = checkDate.ToString("yyyy-MM-dd") }, CommandType.Text).FirstOrDefault();

                // 总部数据量与分店数据量相等

                if (flowCount == serverFlows.Count)
                {
                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(true, string.Format("{0}的日结数据检查通过：总部与分店数据条数为：{1}条。", checkDate.ToString("yyyy-MM-dd"), flowCount), "="));

                    // 保存检测日期

                    SaveCheckDate(checkDate);

                    return true;
                }

                // Nothing is uploaded and SaveCheckDate is not called in this case.
                if (flowCount < serverFlows.Count) // 总部数据，可能重复上传
                {
                    EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, string.Format("{0}的日结数据检查异常：总部数据{1}条，大于本地数据{2}条。", checkDate.ToString("yyyy-MM-dd"), serverFlows.Count, flowCount), ">"));
                    // *注意：由于可能有重复上传的数据，下次检查时不会传输比对完全正确的数据，
                    // 这样可以保证数据不会丢失，寄希望于下次检查能保持总部数据和分店数据一致（因为有上次检查日期的保证）。
                    _dayMissed = true;
                    return true;
                }

                // The server flow numbers must be in the temp table before UploadMissingData runs,
                // because its query excludes exactly those numbers.
                WriteTempServerFlow(serverFlows);

                // 检查有数据遗漏
                EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(false, string.Format("{0}的日结数据上传遗漏。总部：{1}条，本地：{2}条。", checkDate.ToString("yyyy-MM-dd"), serverFlows.Count, flowCount), "<"));

                // With 10 local rows and 7 on the server, missingCount is 3.
                int missingCount = flowCount - serverFlows.Count; // 计算出遗漏的数据条目
                int uploadCount = 0;

                // 重传遗漏数据
                bool uploadRet = false;

                // 重试三次
                int i = 0;
                // Each attempt reselects the missing rows; the loop stops early on success, or
                // when the selection is empty, since another try would find nothing either.
                for (; i < 3; i++)
                {
                    uploadCount = 0;
                    uploadRet = UploadMissingData(checkDate, ref uploadCount);

                    // 上传成功或没有可上传的数据时结束重试
                    if (uploadRet || uploadCount == 0)
                    {
                        break;
                    }
                }

                // An empty selection also returns false from UploadMissingData, so it is logged
                // here as a failure with an upload count of 0.
                if (!uploadRet)
                {
                    EVMETOREngine.Instance.DbLogger.SaveOperatorLogAsync(new t_sys_operator_log
                    {
                        oper_id = "0000",
                        oper_date = DateTime.Now,
                        trans_no = "日结检查",
                        computer_name = Environment.MachineName,
                        description = string.Format("{0}的遗漏数据{1}条重传{2}次上传失败，上传条数：{3}。"
                        , checkDate.ToString("yyyy-MM-dd"), missingCount, (i + 1), uploadCount)
                    });
                }
                return uploadRet;

            }
            catch (Exception ex)
            {
                // Exceptions are only logged; the caller still moves on to the next day.
                Logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// 重传遗漏数据
        /// </summary>
        /// <param name="date">对比的日期</param>
        /// <param name="count">输出重传数据条数</param>
        /// <returns>重传成功返回true，否则返回false</returns>
        private bool UploadMissingData(DateTime date, ref int count)
        {
            // 获取客户端日结表结构
            Table table_schema = (_dbHelper as MsSqlHelper).GetTableSchema(Daysum.TABLE_NAME);
            // The column list is built from the schema, so without it no query can be formed.
            if (table_schema == null) return false;

            // 生成查询所有字段的SQL语句。字符串字段去除尾部空格
            string columns = string.Join(", ", table_schema.Columns.Select(c =>
            {
                // String columns are RTRIMmed to drop padding, and the original column name is
                // kept as the alias so results still map onto Daysum properties.
                string column = c.GetCSharpType() == typeof(string) ? string.Format("RTRIM([{0}])", c.ColumnName) : string.Format("[{0}]", c.ColumnName);

                return string.Format("{0} AS [{1}]", column, c.ColumnName);
            }));

            // Selects the day's local rows whose FLOW_NO is not among the server flow numbers
            // written to the temp table.
            string select_sql = string.Format("SELECT {0} FROM [dbo].[{1}] WHERE oper_date = @oper_date AND FLOW_NO NOT IN ( SELECT FLOWNO FROM {2} )"
                , columns, table_schema.TableName, _tempFlowTable);

            List<Daysum> missingFlows = _dbContext.SqlQuery<Daysum>(select_sql, new { oper_date = date.ToString("yyyy-MM-dd") }, CommandType.Text).ToList();

            // count is set before the early return so the caller sees 0 and ends its retries.
            count = missingFlows.Count;
            if (missingFlows.Count <= 0) return false;

            UploadParameter uploadParameter = new UploadParameter
            {
                BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                UploadType = UploadType.PerRowPerRequest,
                Data = missingFlows,
                RowCount = missingFlows.Count
            };

            // 使用插入功能上传数据
            DataTransResponseDTO ret = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/Upload", uploadParameter, 1000 * 100);

            string strResult = ret.Success ? "成功" : "失败";
            string logMsg = string.Format("日期{0}的日结数据重传{1}，数据条数：{2}。{3}"
                , date.ToString("yyyy-MM-dd"), strResult, missingFlows.Count, ret.Success ? string.Empty : string.Format("错误：{0}", ret.Message));

            EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(CreateLog(ret.Success, logMsg, strResult));

            // 保存检测日期

            if (ret.Success)
            {
                // Only a successful upload records the day as checked.
                SaveCheckDate(date);
            }

            return ret.Success;
        }

        /// <summary>
        /// 将从服务器端获取的日结数据流水号写入到本地临时表
        /// </summary>
        /// <param name="tempFlows">流水号数据</param>
        private void WriteTempServerFlow(List<decimal> tempFlows)
        {
            // The first use creates the table and later uses truncate it, so it holds only the
            // current day's server flow numbers.
            _dbHelper.ExecuteNonQuery($"IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{_tempFlowTable}') BEGIN CREATE TABLE {_tempFlowTable} (FLOWNO NUMERIC(16, 0) NOT NULL) END ELSE BEGIN TRUNCATE TABLE {_tempFlowTable} END", CommandType.Text);

            // The DataTable carries the temp table's name and its single FLOWNO column, typed
            // decimal to match NUMERIC(16, 0).
            DataTable dt = new DataTable(_tempFlowTable);
            dt.Columns.Add(new DataColumn("FLOWNO", typeof(decimal)));
            foreach (var item in tempFlows)
            {
                DataRow row = dt.NewRow();
                row[0] = item;
                dt.Rows.Add(row);
            }
            (_dbHelper as MsSqlHelper).BulkWriteData(dt);
        }

        /// <summary>
        /// 请求服务器端验证指定日期数据
        /// </summary>
        /// <param name="checkDate"></param>
        /// <returns></returns>
        private DataTransResponseDTO RequestVerifyData(DateTime checkDate)
        {
            // Any exception, including a timeout, becomes a failed response, so VerifyUploadData's
            // retry-and-skip logic handles it like a server error.
            try
            {
                // 总部服务超时时间，初始化300秒，运维100秒
                var serviceTimeOut = (EVMETOREngine.Instance.Config.SystemInitilized ? 100 : 300) * 1000;

                UploadDataVerifyParameter parameter = new UploadDataVerifyParameter
                {
                    TableName = Daysum.TABLE_NAME,
                    BranchNo = EVMETOREngine.Instance.Config.BranchNo,
                    CheckDate = checkDate
                };

                return HttpDownloader.PostData<DownloadResponseDTO>("/DataTrans/VerifyUploadData", parameter, serviceTimeOut);
            }
            catch (Exception ex)
            {
                return new DataTransResponseDTO { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// 根据本地日结情况获取检查开始日期。
        /// 1.若ERP不存在上次检查日期记录，则以本地日结最初日期开始检查。
        /// 2.若ERP存在上次检查日期记录，则以此记录下一天为开始检查日期。
        /// </summary>
        /// <returns>返回开始日期</returns>
        private DateTime GetCheckStartDate()
        {
            // If daysum_verify_date holds a valid date, returns the following day as yyyy-MM-dd
            // (style 23); otherwise returns the earliest local oper_date.
            string startDateSql =
            @"DECLARE @val VARCHAR(20)
                SELECT @val = sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = 'daysum_verify_date'
                IF(ISNULL(@val,'') <> '' AND ISDATE(@val) = 1) BEGIN SELECT CONVERT(VARCHAR(10), DATEADD(DAY, 1, CONVERT( DATETIME, @val)), 23) END ELSE BEGIN SELECT MIN(oper_date) FROM dbo.t_rm_daysum END";

            // 获取检查的开始日期

            String strStartDate = _dbContext.SqlQuery<string>(startDateSql, CommandType.Text).FirstOrDefault();

            // 若值为空则返回最小时间
            if (string.IsNullOrEmpty(strStartDate) || !strStartDate.IsDateTime())
                return DateTime.MinValue;

            return strStartDate.TryConvert(DateTime.MinValue).Date;
        }

        /// <summary>
        /// 检查更新以后，会保存当前检查所处的最大日期，也就是说，以后的数据检查是增量检查，
        /// 不再进行全部检查。
        /// </summary>
        /// <param name="date"></param>
        private void SaveCheckDate(DateTime date)
        {
            // Upsert of a single row keyed on daysum_verify_date, so each save overwrites the
            // previous one; days are checked in ascending order, so within a run the value only
            // moves forward. Once a day of the run has not passed, no later day is stored.
            if (_dayMissed) return;
            _dbContext.SqlQuery(@"IF EXISTS(SELECT 1 FROM dbo.t_sys_system WHERE sys_var_id = @id) BEGIN UPDATE dbo.t_sys_system SET sys_var_value = @val WHERE sys_var_id = @id END ELSE BEGIN INSERT INTO dbo.t_sys_system (sys_var_id, sys_var_name, sys_var_value, branch_no) VALUES (@id, @id, @val, @branch_no) END"
                , new { id = "daysum_verify_date", val = date.ToString("yyyy-MM-dd"), branch_no = EVMETOREngine.Instance.Config.BranchNo }, CommandType.Text);
        }

        /// <summary>
        /// 检查LOCAL的日结数据中是否有重复数据，根据日结单号分组
        /// </summary>
        /// <param name="checkDate">检查日期</param>
        /// <returns>true-无重复数据，false-有重复数据，需要删除</returns>
        public bool CheckHasDuplicateFlowNo(DateTime checkDate)
        {
            // The stored procedure returns a duplicate count, and true means no duplicates,
            // contrary to what the method name suggests.
            int countOfDup = _dbContext.SqlQuery<int>("dbo.sp_check_duplicate_daysum", new
            {
                oper_date = checkDate.ToString("yyyy-MM-dd")
            }, CommandType.StoredProcedure).FirstOrDefault();
            
            return countOfDup == 0;
        }

        /// <summary>
        /// desc goes into Error and memo into StackTrace; memo is a short marker such as "=",
        /// "&gt;", "&lt;", "ERR" or the result word.
        /// </summary>
        private DataTransLogDTO CreateLog(bool success, string desc, string memo)
        {
            return new DataTransLogDTO
            {
                Dir = TransDirection.Other,
                DisplayName = "日结检查",
                TableName = Daysum.TABLE_NAME,
                RowCount = 0,
                Success = success,
                Error = desc,
                StackTrace = memo,
                TransTime = DateTime.Now,
            };
        }

        #endregion
    }
}
