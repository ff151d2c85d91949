/*
 * Logs each Quartz job's lifecycle. A veto is written only to the database log, the start of a run
 * only to the debug log, and completion to both. The veto and completion messages list whichever
 * of the previous, next and current fire times the context has, as local time. After a failed run
 * the listener clears the exception's unschedule flags before logging. Every database write goes
 * through WriteDbLog, which hands one operator log record to EVMETOREngine.Instance.DbLogger; the
 * listener keeps no state between calls.
 */
using System;
using Quartz;
using JALVINO.SH.Service.Entities;

namespace JALVINO.SH.Service.Jobs.Base {
    /// <summary>
    /// 任务执行监听器
    /// </summary>
    public class GlobalJobExecutionListener : IJobListener {
        /// <summary>
        /// 监听器名字
        /// </summary>
        public string Name
        {
            // The name is a constant, so every instance of this listener reports the same name.
            get { return "后台任务执行监听"; }
        }

        /// <summary>
        /// 调度程序将要执行任务到给出的任务的否决方法被调用。这意味这个触发器触发了，结果设置为导致执行任务的被否决，
        /// 并且任务的JobExecutionVetoed()方法被调用得到否决消息。
        /// </summary>
        /// <param name="context"><see cref="Quartz.IJobExecutionContext"/>相关上下文</param>
        public void JobExecutionVetoed(IJobExecutionContext context) {
            // A time part is added only when the context has that value, otherwise it adds an
            // empty string. On a first firing with no previous time, for example, the text starts
            // with the next execution time. UTC values are turned into local time with millisecond
            // precision.
            String strExecuteInfo = String.Format("{0}{1}{2}",
                                    (context.PreviousFireTimeUtc.HasValue) ? String.Format("上次执行：{0}，", context.PreviousFireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty,
                                    (context.NextFireTimeUtc.HasValue) ? String.Format("下次执行：{0}，", context.NextFireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty,
                                    (context.FireTimeUtc.HasValue) ? String.Format("本次执行：{0}，", context.FireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty);

            // A vetoed run goes only to the database table, not to Logger.
            WriteDbLog(string.Format("调度程序否决执行任务：{0}。{1}", context.JobDetail.JobType.Name, strExecuteInfo), context);
        }

        /// <summary>
        /// 当一个<see cref="IJobDetail" />即将被执行，相关的<see cref="ITrigger" />被触发。
        /// </summary>
        /// <param name="context"><see cref="Quartz.IJobExecutionContext"/>相关上下文</param>
        public void JobToBeExecuted(IJobExecutionContext context) {
            // The start of a run is logged at debug level only and never reaches the database
            // table.
            Logger.Debug(string.Format("任务：{0} 开始执行。", context.JobDetail.JobType.Name));
        }

        /// <summary>
        /// 当一个<see cref="IJobDetail" />刚刚完成执行。这个方法的实现应该调用相联系的触发器，发布与任务通知，被执行时的结果等。
        /// </summary>
        /// <param name="context"><see cref="Quartz.IJobExecutionContext"/>相关上下文</param>
        /// <param name="jobException">执行异常信息。没有错误则返回null</param>
        public void JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException) {
            // The run time is added last, in milliseconds from TotalMilliseconds. A run of 1234.5
            // ms, for example, gives "耗时：1234.5ms。".
            string strExecuteInfo = string.Format("{0}{1}{2}{3}",
                                            (context.PreviousFireTimeUtc.HasValue) ? String.Format("上次执行：{0}，", context.PreviousFireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty,
                                            (context.NextFireTimeUtc.HasValue) ? String.Format("下次执行：{0}，", context.NextFireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty,
                                            (context.FireTimeUtc.HasValue) ? String.Format("本次执行：{0}，", context.FireTimeUtc.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")) : String.Empty,
                                            string.Format("耗时：{0}ms。", context.JobRunTime.TotalMilliseconds));
            // The error part is added only when jobException is not null, and it holds the
            // exception's full string form.
            string strMsg = String.Format("任务：{0} 执行完成。{1}{2}",
                                                context.JobDetail.JobType.Name,
                                                strExecuteInfo,
                                                (jobException == null) ? String.Empty : String.Format("错误：{0}。", jobException));
            
            /*
             * 发生错误后，若想Job继续执行，则应在此方法进行实现：
             * 
             *     1. 将JobExecutionException的RefireImmediately设置为true，使得任务再次被执行。注意：只有当任务处于无状态(stateless)时才应如此。
             *     2. 将JobExecutionException的UnscheduleFiringTrigger设置为true，使得触发器停止活动。
             *     3. 将JobExecutionException的UnscheduleAllTriggers设置为true，使得与任务相关联的所有触发器停止活动。
             */
            if(jobException!=null) {
                // Both flags are cleared whenever either is set, so anything reading this
                // exception after the listener sees no request to unschedule triggers.
                // RefireImmediately is left unchanged.
                if(jobException.UnscheduleAllTriggers||jobException.UnscheduleFiringTrigger) {
                    jobException.UnscheduleAllTriggers=false;
                    jobException.UnscheduleFiringTrigger=false;
                }
            }

            // A completed run is written both to the debug log and to the database table, with the
            // same text.
            Logger.Debug(strMsg);
            WriteDbLog(strMsg, context);
        }

        /// <summary>
        /// 写入数据库日志表
        /// </summary>
        private void WriteDbLog(String content, IJobExecutionContext context) {
            // Content that is empty or only whitespace is dropped. Both callers always pass
            // non-empty text.
            if(string.IsNullOrWhiteSpace(content))
                return;

            // The record always uses the fixed operator id "0000", this machine's name and the
            // local time of the call. The result of SaveOperatorLogAsync is not used here.
            EVMETOREngine.Instance.DbLogger.SaveOperatorLogAsync(new t_sys_operator_log {
                oper_id = "0000",
                computer_name = Environment.MachineName,
                oper_date = DateTime.Now,
                trans_no = "后台任务",
                description = content,
            });
        }
    }
}
