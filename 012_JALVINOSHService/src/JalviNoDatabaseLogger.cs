/*
 * Writes operator log rows to t_sys_operator_log and transfer records through TransJournalService,
 * all on background tasks. AddOperatorLogAsync buffers entries in an in-memory queue. It flushes
 * the whole queue in one transaction once the queue reaches the batch size read from t_sys_system
 * at construction. SaveOperatorLogAsync writes at once without buffering. Both use the same insert
 * statement, and one lock guards both the enqueue and the flush.
 */
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.Entities;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.SH.Trans.Contracts.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVMETOR.Core.Data.Flying;
using System.Data.Common;
using Castle.Windsor;
using System.Data;

namespace JALVINO.SH.Service
{
    /// <summary>
    /// 数据库日志工具
    /// 日志任务分为两类 - 批处理(系统日志)  单次写入(备份日志)
    /// 系统日志例如操作日志,需要削峰操作 避免在批量交易过程中频繁写入  批处理应当设置在100到1000之间 因为需要考虑内存大小
    /// </summary>
    public class JalviNoDatabaseLogger : IDbLoggerUtil
    {
        /// <summary>
        /// Resolves IDatabaseHelper from the engine container, so the container must be set up
        /// before this logger is created. A missing or NULL setting keeps the default of 10, and a
        /// value below 1 is reset to 10.
        /// </summary>
        public JalviNoDatabaseLogger()
        {

            _operatorLogs = new Queue<t_sys_operator_log>();

            object value = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>().ExecuteQueryAsSingle("SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = 'log_batch_write_size'", CommandType.Text);
            if (value != null && !DBNull.Value.Equals(value))
            {
                int bufferSize = value.TryInt(10);
                if (bufferSize < 1)
                {
                    bufferSize = 10;
                }
                this._batchWriteSize = bufferSize;
            }
        }
        /// <summary>
        /// 操作日志缓冲区
        /// </summary>
        private Queue<t_sys_operator_log> _operatorLogs;

        /// <summary>
        /// 操作日志批处理写入阈值
        /// </summary>
        private int _batchWriteSize = 10;

        /// <summary>
        /// The parameter names match the log table's column names. Buffered and immediate writes
        /// share this statement.
        /// </summary>
        private readonly string _insertOperatorLogSql = "INSERT INTO t_sys_operator_log(oper_date, oper_id, trans_no, [description], computer_name, memo)" +
            " VALUES (@oper_date, @oper_id, @trans_no, @description, @computer_name, @memo)";

        /// <summary>
        /// 处理操作日志读写锁
        /// </summary>
        private static object _operatorLogLock = new object();

        /// <summary>
        /// 处理交易流水的读写锁
        /// </summary>
        private static object _transFlowLock = new object();

        public void AddOperatorLogAsync(params t_sys_operator_log[] logs)
        {
            // 至少是1
            if (logs == null || logs.Length == 0)
            {
                return;
            }

            // Enqueue and flush happen on a worker task, so the caller returns before anything is
            // stored. Null entries are dropped.
            Task.Factory.StartNew(() =>
            {
                lock (_operatorLogLock)
                {
                    foreach (var item in logs)
                    {
                        if (item != null)
                        {
                            _operatorLogs.Enqueue(item);
                        }
                    }
                }

                SaveOperatorLogToDB();
            });
        }

        private void SaveOperatorLogToDB()
        {
            lock (_operatorLogLock)
            {
                // Below the threshold, entries just wait in memory. With a batch size of 10, nine
                // queued entries stay until a later call brings the count to 10.
                if (_operatorLogs.Count < _batchWriteSize)
                {
                    return;
                }
                // 先备份
                List<t_sys_operator_log> parms = new List<t_sys_operator_log>();

                using (var uow = EVMETOREngine.Instance.Container.Get<IDbContext>())
                {
                    try
                    {

                        uow.Session.BeginTransaction();
                        // The whole queue is drained into one transaction, which can be more than
                        // the batch size. Each dequeued item is recorded in parms so that a
                        // failure can put it back.
                        while (_operatorLogs.Count > 0)
                        {
                            var item = _operatorLogs.Dequeue();
                            parms.Add(item);
                            uow.SqlQuery(_insertOperatorLogSql, item, CommandType.Text);
                        }
                        uow.Session.CommitTransaction();
                        parms.Clear();
                    }
                    catch (Exception ex)
                    {
                        // After a rollback, the dequeued items go to the back of the queue, behind
                        // any entries not yet taken. They are retried at the next flush that meets
                        // the threshold.
                        try
                        {
                            uow.Session.RollbackTransaction();
                        }
                        catch (Exception rollbackEx)
                        {
                            Logger.Error(rollbackEx);
                        }
                        // 回滚加入
                        foreach (var item in parms)
                        {
                            this._operatorLogs.Enqueue(item);
                        }
                        Logger.Error(ex);

                    }
                }
            }
        }

        public void SaveOperatorLogAsync(params t_sys_operator_log[] logs)
        {
            // 至少是1
            if (logs == null || logs.Length == 0)
            {
                return;
            }

            // Exceptions inside the unit of work are logged where they occur. The OnlyOnFaulted
            // continuation logs any that escape, such as a failure to resolve IDbContext.
            Task.Factory.StartNew(() =>
            {
                using (var uow = EVMETOREngine.Instance.Container.Get<IDbContext>())
                {
                    try
                    {

                        uow.Session.BeginTransaction();
                        foreach (var item in logs)
                        {
                            if (item != null)
                            {
                                uow.SqlQuery(_insertOperatorLogSql, item, CommandType.Text);
                            }
                        }
                        uow.Session.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // The rollback runs only when a transaction is open, because
                        // BeginTransaction itself may be what failed.
                        if (uow.Session.IsInTransaction)
                        {
                            uow.Session.RollbackTransaction();
                        }
                        Logger.Error(ex);
                    }
                }
            }).ContinueWith(t => { if (t.Exception != null) { Logger.Error(t.Exception); } }, TaskContinuationOptions.OnlyOnFaulted);
        }


        public void SaveTransLogAsync(params DataTransLogDTO[] dataTransLog)
        {
            if (dataTransLog == null || dataTransLog.Length == 0)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // Records are saved one after another. An exception stops the remaining records
                // and is logged by the continuation.
                var jounalService = EVMETOREngine.Instance.Container.Get<TransJournalService>();
                foreach (var item in dataTransLog)
                {
                    jounalService.SaveJournal(item);
                }
            }).ContinueWith(t => { if (t.Exception != null) { Logger.Error(t.Exception); } }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
