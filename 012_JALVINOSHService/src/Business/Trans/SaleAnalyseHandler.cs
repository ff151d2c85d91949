/*
 * Computes two daily figure sets in the local database, sales analysis and sales by time period,
 * and uploads each set to the head office. SaleAnalyseUpload runs the two uploads in order. Each
 * upload reads its own "next date to process" marker through GetStartDate, runs a stored procedure
 * for that day, reads the resulting rows into the nested row classes and posts them. It then
 * writes a transfer log entry and calls SetStartDate to move the marker forward. The marker moves
 * only when the post succeeds or there are no rows, so a failed day is computed again on the next
 * run.
 */
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 上传销售分析
    /// </summary>
    public class SaleAnalyseHandler : BaseTransHandler
    {
        /// <summary>
        /// Shared by both upload methods; each one restarts it, so the logged elapsed time covers
        /// only the current upload.
        /// </summary>
        System.Diagnostics.Stopwatch _sw;

        public SaleAnalyseHandler()
            : base("")
        {
            _sw = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Returns the day to process as a yyyy-MM-dd string, taken from the marker stored under
        /// paramKey in t_sys_system. If the marker is missing, DBNull or not parseable in the
        /// current culture, it falls back to two days before today. Re-formatting a parsed marker
        /// drops any time part, so the stored procedures and oper_date filters always get a bare
        /// date.
        /// </summary>
        private string GetStartDate(string paramKey)
        {
            string startDate;
            DateTime defaultDate = DateTime.Now;
            defaultDate = defaultDate.AddDays(-2);
            startDate = defaultDate.ToString("yyyy-MM-dd");
            var lastStartDate = _dbHelper.ExecuteQueryAsSingle("SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = @sys_var_id",
                new DbParameter[] { new SqlParameter("@sys_var_id", paramKey) });
            if (lastStartDate != null && !DBNull.Value.Equals(lastStartDate))
            {
                DateTime queryStartDate = DateTime.MinValue;
                if (DateTime.TryParse(lastStartDate.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out queryStartDate))
                {
                    startDate = queryStartDate.ToString("yyyy-MM-dd");
                }
            }
            return startDate;
        }

        /// <summary>
        /// Moves the marker for paramKey to the day after startDate, but never past today. If
        /// computeDay was yesterday, today is stored. If computeDay is already today, today is
        /// stored again, so the current day is recomputed on every run until the date changes. An
        /// unparseable startDate leaves the marker unchanged.
        /// </summary>
        private void SetStartDate(string paramKey, string startDate)
        {
            DateTime currentStartDate = DateTime.MinValue;
            if (!DateTime.TryParse(startDate, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out currentStartDate))
            {
                return;
            }
            string newStartDate = currentStartDate.Date < DateTime.Now.Date ? currentStartDate.AddDays(1).ToString("yyyy-MM-dd")
                  : DateTime.Now.ToString("yyyy-MM-dd");
            // Upsert: the row is updated in place if present, otherwise created with the key also
            // used as its name and branch_no '0000'.
            string query = "IF EXISTS (SELECT * FROM dbo.t_sys_system WHERE sys_var_id = @sys_var_id) BEGIN UPDATE dbo.t_sys_system SET sys_var_value = @sys_var_value WHERE sys_var_id = @sys_var_id END ELSE BEGIN INSERT INTO dbo.t_sys_system(sys_var_id, sys_var_name, sys_var_value, branch_no) VALUES(@sys_var_id, @sys_var_id, @sys_var_value, '0000' ) END";
            _dbHelper.ExecuteNonQuery(query, new DbParameter[]
            {
                new SqlParameter("@sys_var_id", paramKey),
                new SqlParameter("@sys_var_value", newStartDate)
            });


        }

        /// <summary>
        /// 上传销售分析
        /// </summary>
        private void UploadSaleAnalysis()
        {
            ReportProgress("准备生成销售分析数据");
            _sw.Restart();
            // Marker key kept separate from the period upload's key, so each data set advances
            // independently.
            string paramKey = "upload_sale_analysis_date";
            string computeDay = GetStartDate(paramKey);
            List<SqlParameter> plist = new List<SqlParameter>();
            plist.Add(new SqlParameter("@compute_day", computeDay));
            // The stored procedure fills t_rm_sale_analyze for the day; the select below depends
            // on it running first.
            _dbHelper.ExecuteNonQuery("Pr_customer_count", System.Data.CommandType.StoredProcedure, plist.ToArray());
            DataTable dt = _dbHelper.ExecuteQueryAsDataTable(" SELECT * FROM  dbo.t_rm_sale_analyze WHERE oper_date = @oper_date", CommandType.Text,
                new DbParameter[] { new SqlParameter("@oper_date", computeDay) });
            List<t_rm_sale_analyze> analyseList = new List<t_rm_sale_analyze>();
            foreach (DataRow dr in dt.Rows)
            {
                t_rm_sale_analyze analyse = new t_rm_sale_analyze();
                analyse.branch_no = dr["branch_no"].ToString();
                analyse.com_flag = dr["com_flag"].ToString();
                analyse.data_type = dr["data_type"].ToString();
                // Numeric columns go through SIString.TryDec, while text columns go through
                // ToString, which turns DBNull into an empty string.
                analyse.half_num = SIString.TryDec(dr["half_num"]);
                analyse.memo = dr["memo"].ToString();
                analyse.num = SIString.TryDec(dr["num"]);
                analyse.oper_date = dr["oper_date"].ToString();
                analyse.other = dr["other"].ToString();
                analyse.real_amt = SIString.TryDec(dr["real_amt"]);
                analyse.twice_num = SIString.TryDec(dr["twice_num"]);
                analyse.org_amt = SIString.TryDec(dr["org_amt"]);
                analyse.profit_amt = SIString.TryDec(dr["profit_amt"]);
                analyse.num2 = SIString.TryDec(dr["num2"]);
                analyseList.Add(analyse);
            }
            // Logs the marker key, the day and the row count, whatever the outcome.
            Logger.Info(string.Format("{0}:{1}, rows:{2} ", paramKey, computeDay, analyseList.Count));
            ReportProgress("生成销售分析数据结束");
            // With no rows the marker still advances, so a day with no data is not retried
            // forever.
            if (analyseList.Count <= 0)
            {
                SetStartDate(paramKey, computeDay);
                ReportProgress("没有要上传的销售分析数据");
                return;
            }
            ReportProgress("开始上传...");
            // Posts the whole list in one request; 100000 is passed through to HttpDownloader
            // unchanged.
            DataTransResponseDTO response = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadSaleAnalyse", analyseList, 100000);
          
            ReportProgress(string.Format("上传销售分析数据{0}.耗时：{1}ms", response.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));

            // Stopped after the progress message, so ElapsedTime in the log includes that call.
            _sw.Stop();
            // RowCount comes from the DataTable, which always matches analyseList.Count because
            // every row is mapped.
            WriteTransLog(new DataTransLogDTO
            {
                Dir = TransDirection.UploadData,
                DisplayName = "销售分析数据",
                TableName = "t_rm_sale_analyze",
                ElapsedTime = _sw.ElapsedMilliseconds,
                RowCount = dt.Rows.Count,
                Success = response.Success,
                TransTime = DateTime.Now
            });
            // On failure the marker stays on computeDay, so the next run computes and uploads the
            // same day again.
            if (response.Success)
            {
                SetStartDate(paramKey, computeDay);
            }
        }

        /// <summary>
        /// 段时销售
        /// </summary>
        private void UploadPeriodAnalysis()
        {
            // Follows the same marker, compute, read, post and log sequence as UploadSaleAnalysis,
            // against t_rm_period_sale.
            string paramKey = "upload_period_analysis_date";
            string computeDay = GetStartDate(paramKey);
       
            _sw.Restart();
            ReportProgress("生成销售时段数据开始");
            // pr_rm_period_analyse must fill t_rm_period_sale for computeDay before the select
            // below reads it.
            _dbHelper.ExecuteNonQuery("pr_rm_period_analyse", CommandType.StoredProcedure,
                new SqlParameter("@compute_day", computeDay));
            DataTable dt = _dbHelper.ExecuteQueryAsDataTable(" SELECT * FROM  dbo.t_rm_period_sale WHERE oper_date = @oper_date", CommandType.Text,
                new DbParameter[] { new SqlParameter("@oper_date", computeDay) });
            var periodSales = new List<t_rm_period_sale>();
            foreach (DataRow dr in dt.Rows)
            {
                t_rm_period_sale periodSale = new t_rm_period_sale();
                // Empty-string checks cover both NULL and empty cells, because DBNull.ToString()
                // yields an empty string. These parse with the current culture, and a non-numeric
                // value throws. The throw is caught in SaleAnalyseUpload, and the marker does not
                // move.
                periodSale.avg_consume = string.IsNullOrEmpty(dr["avg_consume"].ToString()) ? 0 : decimal.Parse(dr["avg_consume"].ToString());
                periodSale.branch_no = dr["branch_no"].ToString();
                periodSale.com_flag = dr["com_flag"].ToString();
                periodSale.consume_amt = string.IsNullOrEmpty(dr["consume_amt"].ToString()) ? 0 : decimal.Parse(dr["consume_amt"].ToString());
                periodSale.cust_num = string.IsNullOrEmpty(dr["cust_num"].ToString()) ? 0 : int.Parse(dr["cust_num"].ToString());
                periodSale.memo = dr["memo"].ToString();
                // num1 is filled from the avg_consume column.
                periodSale.num1 = string.IsNullOrEmpty(dr["avg_consume"].ToString()) ? 0 : decimal.Parse(dr["avg_consume"].ToString());
                periodSale.oper_date = dr["oper_date"].ToString();
                periodSale.other1 = dr["other1"].ToString();
                periodSale.period = dr["period"].ToString();
                periodSale.qty = string.IsNullOrEmpty(dr["qty"].ToString()) ? 0 : decimal.Parse(dr["qty"].ToString());
                periodSales.Add(periodSale);
            }
            ReportProgress("生成销售时段数据结束");
            Logger.Info(string.Format("{0}:{1}, rows:{2} ", paramKey, computeDay, periodSales.Count));
            // As in the sales analysis upload, an empty day still advances this marker.
            if (periodSales.Count <= 0)
            {
                SetStartDate(paramKey, computeDay);
                ReportProgress("没有要上传的销售笔数数据");
                return;
            }
            ReportProgress("开始上传...");
            // Sent to a separate endpoint from the sales analysis rows, in one request.
            DataTransResponseDTO response = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadSaleAnalysePeriod", periodSales, 100000);
            _sw.Stop();
            ReportProgress(string.Format("上传销售时段数据{0}.耗时：{1}ms", response.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));
            WriteTransLog(new DataTransLogDTO
            {
                Dir = TransDirection.UploadData,
                DisplayName = "销售客单数数据",
                TableName = "t_rm_period_sale",
                ElapsedTime = _sw.ElapsedMilliseconds,
                RowCount = dt.Rows.Count,
                Success = response.Success,
                TransTime = DateTime.Now
            });
            // Only a successful response moves this marker forward.
            if (response.Success)
            {
                SetStartDate(paramKey, computeDay);
            }
        }

        /// <summary>
        /// Sales analysis runs first. An exception there skips the period upload for this run,
        /// because both calls share one try block. The exception is logged by message only and is
        /// not rethrown, so the caller never sees a failure. Markers already advanced before the
        /// exception keep their new values.
        /// </summary>
        public void SaleAnalyseUpload()
        {
            try
            {
                UploadSaleAnalysis();
                UploadPeriodAnalysis();
            }
            catch (Exception ex)
            {
                Logger.Error("上传销售分析数据数据异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Row shape posted to the sales analysis endpoint; property names match t_rm_sale_analyze
        /// columns. flow_id is never filled from the row, so it is sent as 0.
        /// </summary>
        public class t_rm_sale_analyze
        {
            public Nullable<decimal> twice_num { get; set; }
            public Nullable<decimal> half_num { get; set; }
            public string oper_date { get; set; }
            public string other { get; set; }
            public Nullable<decimal> num { get; set; }
            public Nullable<decimal> real_amt { get; set; }
            public string com_flag { get; set; }
            public string memo { get; set; }
            public decimal flow_id { get; set; }
            public string data_type { get; set; }
            public string branch_no { get; set; }
            public Nullable<decimal> org_amt { get; set; }
            public Nullable<decimal> profit_amt { get; set; }
            public Nullable<decimal> num2 { get; set; }
        }

        /// <summary>
        /// Row shape posted to the period endpoint; properties are filled from t_rm_period_sale
        /// columns, with NULL or empty numbers mapped to 0.
        /// </summary>
        public class t_rm_period_sale
        {
            public string com_flag { get; set; }
            public Nullable<decimal> num1 { get; set; }
            public Nullable<decimal> avg_consume { get; set; }
            public Nullable<decimal> consume_amt { get; set; }
            public Nullable<decimal> qty { get; set; }
            public string memo { get; set; }
            public string other1 { get; set; }
            public string oper_date { get; set; }
            public string branch_no { get; set; }
            public string period { get; set; }
            public Nullable<int> cust_num { get; set; }
        }
    }
}
