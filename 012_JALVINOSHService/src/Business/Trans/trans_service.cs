/*
 * Downloads VIP system parameters into t_vip_system, and repairs t_rm_pospay rows stored with
 * pay_way 'WBC' by copying them under a downloaded pay way and deleting the originals. Both
 * download handlers do all their writes in one transaction on _dbContext. On any exception they
 * roll back, report through DownloadError and return -1; otherwise they return the downloaded row
 * count. BaseTransHandler resolves the shared database context, helper and downloader from the
 * container, times work with one stopwatch and forwards progress, errors and completion to
 * optional callbacks. Its static UploadAll finds every UploadHandler<> subclass in the assembly
 * and runs them one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using JALVINO.SH.Service.Infrastructure;
using log4net;
using Newtonsoft.Json; 
using System.Data;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Utils;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System.Diagnostics;
using Quartz;
using System.ServiceProcess;



namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// VIP参数下载（t_vip_system）
    /// </summary>
    public class VipSysParameterDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            try
            {
                // There is no null check here, so a null list throws at the foreach and ends in
                // the catch below with a rollback and -1.
                var list = responseDTO.GetResponseData<List<VipSysParameter>>();
                _dbContext.Session.BeginTransaction();
                foreach (var item in list)
                {
                    // IF NOT EXISTS lets a repeated download of the same sys_var_id, branch_no and
                    // levelNo key update the name and value instead of adding a second row, and
                    // the key columns are never changed.
                    _dbContext.SqlQuery(@"IF NOT EXISTS(SELECT 1 FROM t_vip_system WHERE sys_var_id = @sys_var_id and branch_no = @branch_no and levelNo = @levelNo ) 
                    BEGIN INSERT INTO dbo.t_vip_system(sys_var_id, sys_var_name, sys_var_value,branch_no,levelNo) VALUES(@sys_var_id, @sys_var_name, @sys_var_value,@branch_no,@levelNo) END ELSE 
                    BEGIN UPDATE dbo.t_vip_system SET sys_var_value = @sys_var_value, sys_var_name = @sys_var_name WHERE sys_var_id = @sys_var_id and branch_no = @branch_no and levelNo = @levelNo END",
                        item, CommandType.Text);
                }
                // The commit comes only after every item succeeded, so one failing row leaves the
                // table as it was before the download.
                _dbContext.Session.CommitTransaction();
                return list.Count;
            }
            catch (Exception ex)
            {
                _dbContext.Session.RollbackTransaction();
                DownloadError(ex.Message, downloadParameter, ex);
                // -1 separates a failure from an empty download, which returns 0.
                return -1;
            }
        }
    }

    /// <summary>
    ///未报门店支付宝微信流水修复 
    /// </summary>
    public class WddRepairPaywayDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            List<WddRepairPayway> list;
            try
            {
                list = responseDTO.GetResponseData<List<WddRepairPayway>>();
            }
            catch (Exception ex)
            {
                DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
            // Progress is reported before the empty check, so a null or empty response still
            // reports 0 rows.
            ReportProgress(string.Format("获取到：{0}条数据", list == null ? 0 : list.Count));
            // An empty download opens no transaction and leaves the endpoint timestamp unchanged.
            if (list == null || list.Count <= 0)
                return 0;

            try
            {
                _dbContext.Session.BeginTransaction();
                foreach (var item in list)
                {
                    // The INSERT names no columns, so the selected list must match t_rm_pospay's
                    // column order. It copies every column but pay_way. For example, order "A"
                    // with two 'WBC' rows gains two rows carrying item.payway, and an order with
                    // no matching rows changes nothing.
                    _dbContext.Session.ExecuteNonQuery(@"INSERT INTO t_rm_pospay SELECT pos_no ,flow_id ,sale_amount ,@payway ,sell_way ,card_no ,coin_no ,coin_rate ,pay_amount ,memo ,checkdata FROM t_rm_pospay WITH ( NOLOCK ) WHERE pay_way = 'WBC' AND memo = @orderno", 
                          CommandType.Text, new FakeMsSqlParameter("@orderno", item.orderno) { SqlDbType = SqlDbType.VarChar, Size = 50 }
                            , new FakeMsSqlParameter("@payway", item.payway) { SqlDbType = SqlDbType.VarChar, Size = 50 });

                    // This must run after the copy, because the copy reads the very rows deleted
                    // here. If item.payway is itself 'WBC', the copies match too and are deleted
                    // as well.
                    _dbContext.Session.ExecuteNonQuery("DELETE FROM t_rm_pospay WHERE pay_way = 'WBC' AND memo = @orderno", 
                        CommandType.Text, new FakeMsSqlParameter("@orderno", item.orderno) { SqlDbType = SqlDbType.VarChar, Size = 50 });

                }
                            // Running inside the same transaction means the endpoint timestamp
                            // advances only when the repairs commit. end_cm_com_no is written as
                            // -1 only when the row is first inserted, and updates leave it as it
                            // was.
                            _dbContext.Session.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
            CommandType.Text,
                             new FakeMsSqlParameter("@com_table", downloadParameter.TableName) { SqlDbType = SqlDbType.VarChar, Size = 50 },
                             new FakeMsSqlParameter("@end_timestamp", responseDTO.CurrentTimestamp),
                             new FakeMsSqlParameter("@end_cm_com_no", -1),
                             new FakeMsSqlParameter("@update_date", DateTime.Now));
                _dbContext.Session.CommitTransaction();
                 
                // The log is written only after a successful commit. Reading ExecuteTime here
                // stops the stopwatch.
                WriteTransLog(new DataTransLogDTO
                {
                    Dir = TransDirection.Download,
                    DisplayName = "",
                    TableName = downloadParameter.TableName,
                    Success = true,
                    ElapsedTime = ExecuteTime,
                    RowCount = list.Count,
                    TransTime = DateTime.Now
                });

                return list.Count;
            }
            catch (Exception ex)
            {
                // The failure path writes no transfer log; the error goes only through
                // DownloadError.
                _dbContext.Session.RollbackTransaction();
                DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }
    }

    public abstract class BaseTransHandler
    {
        protected EVMETOR.Core.Data.Flying.IDbContext _dbContext;
        protected IDatabaseHelper _dbHelper;
        protected EVMETOR.Core.Data.Schema.Table _breakPointTable;
        private Stopwatch _sw;

        /// <summary>
        /// http下载器
        /// </summary>
        public HttpDownloader HttpDownloader { get; protected set; }
        /// <summary>
        /// 报告进度
        /// </summary>
        public Action<string> OnReportProgress { get; set; }
        /// <summary>
        /// 出错异常
        /// </summary>
        public Action<Exception> OnException { get; set; }
        /// <summary>
        /// 完成
        /// </summary>
        public Action Complete { get; set; }

        /// <summary>
        /// 服务器地址
        /// </summary>
        public string ServiceAddress { get; protected set; }

        /// <summary>
        /// Reading stops the stopwatch, so the value stays fixed afterwards. For example, a read
        /// 300 ms after StartTimeCounting returns 300, and every later read still returns 300. It
        /// returns 0 if timing never started.
        /// </summary>
        public virtual long ExecuteTime
        {
            get
            {
                if (_sw.IsRunning)
                    _sw.Stop();
                return _sw.ElapsedMilliseconds;
            }
        }

        protected readonly byte[] _emptyTimestamp = new byte[8];

        /// <summary>
        /// The constructor resolves the context, helper and downloader from the container. The
        /// helper must be an MsSqlHelper, or the cast throws. Construction fails when the store
        /// database has no t_transfer_endpoint table.
        /// </summary>
        protected BaseTransHandler(string serviceAddress)
        {
            _sw = new Stopwatch();

            ServiceAddress = serviceAddress;
            _dbContext = EVMETOREngine.Instance.Container.Get<IDbContext>();
            _dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
            HttpDownloader = EVMETOREngine.Instance.Container.Get<HttpDownloader>();

            _breakPointTable = ((MsSqlHelper)_dbHelper).GetTableSchema("t_transfer_endpoint");
            if (_breakPointTable == null)
            {
                throw new InvalidOperationException("门店没有传输断点记录表！");
            }
        }

        /// <summary>
        /// Restart runs only when the stopwatch is stopped, so a second call during a running count
        /// keeps the count. A call after ExecuteTime has stopped it starts again from zero.
        /// </summary>
        protected void StartTimeCounting()
        {
            if (!_sw.IsRunning)
            {
                _sw.Restart();
            }
        }

        /// <summary>
        /// This overload wraps the message in a new exception and marks it as a validation error.
        /// Logging happens before the optional callback.
        /// </summary>
        protected void OnError(string msg)
        {
            var ex = new Exception(msg);
            Logger.Error(ex);
            if (OnException != null)
            {
                OnException(new DataTransException(true, msg, ex));
            }
        }

        /// <summary>
        /// This overload keeps the caught exception as the inner one and sets IsValidationError to
        /// false.
        /// </summary>
        protected void OnError(Exception exception)
        {
            Logger.Error(exception);
            if (OnException != null)
            {
                OnException(new DataTransException(false, exception));
            }
        }

        protected void ReportProgress(string msg)
        {
            if (OnReportProgress != null)
            {
                OnReportProgress(msg);
            }
        }

        protected void OnComplete()
        {
            if (Complete != null)
            {
                Complete();
            }
        }

        protected void WriteTransLog(DataTransLogDTO dataTransLog)
        {
            // Nothing from the save is waited on or checked here.
            EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(new[] { dataTransLog });
        }

        /// <summary>
        /// 上传所有需要同步的数据
        /// </summary>
        public static void UploadAll(bool incrementUpload, Action<string> reportProgress = null, Action<Exception> onException = null)
        {
            // Only types whose direct base type is a closed UploadHandler<> are found, so a class
            // two levels below UploadHandler<> is skipped. Each type is resolved through the
            // container.
            foreach (var handler in System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(UploadHandler<>)).ToList()
                .Select(t => EVMETOREngine.Instance.Container.Get(t) as IUploadHandler).ToList()
                )
            {
                // This overwrites any callbacks the handler already had, even with null.
                handler.OnException = onException;
                handler.OnReportProgress = reportProgress;
                // Handlers run in sequence, so an exception thrown by one UploadData stops the
                // handlers after it.
                handler.UploadData(incrementUpload);
            }
        }
    }

    public class DataTransException : Exception
    {
        /// <summary>
        /// True only for exceptions built by OnError(string); OnError(Exception) sets it to false.
        /// </summary>
        public bool IsValidationError { get; private set; }

        public DataTransException(bool isValidation, string msg, Exception ex)
            : base(msg, ex)
        {
            IsValidationError = isValidation;
        }

        public DataTransException(bool isValidation, Exception ex)
            : base("数据传输异常", ex)
        {
            IsValidationError = isValidation;
        }
    }
}
