/*
 * Builds and runs the branch's Quartz scheduler. The constructor creates the scheduler, lets the
 * XML plugin read extra definitions from quartz_jobs.config and attaches one listener to every
 * job. Start then registers six jobs that repeat every few minutes from configured intervals and
 * seven daily cron jobs, whose times can be overridden by rows in sys_BackgroundJob. It then
 * starts the scheduler and writes the cron jobs' effective schedules back to that table.
 * LoadDatabaseJobs and SaveJobMetaToDatabase share the lazily resolved database helper, and Start
 * reads the stored rows before it saves, so stored times are applied before the table is synced.
 */
using Quartz;
using Quartz.Impl;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Jobs;
using JALVINO.SH.Service.Jobs.Base;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using EVMETOR.SH.Trans.Contracts.DTO;


namespace JALVINO.SH.Service.Business
{
    /// <summary>
    /// 定时作业管理
    /// </summary>
    public partial class BackgroundTransWorker
    {
        /// <summary>
        /// Used only to build the scheduler in the constructor; the scheduler itself is held in
        /// JobScheduler.
        /// </summary>
        private ISchedulerFactory _jobSchedulerFactory;
        /// <summary>
        /// Resolved from the engine container on first use by LoadDatabaseJobs or Start, so
        /// constructing the worker needs no database.
        /// </summary>
        private IDatabaseHelper _dbHelper;
        
        /// <summary>
        /// 后台定时作业驱动程序是否已启动
        /// </summary>
        public bool Started
        {
            // Set true only after the scheduler has started in Start and false after Stop; it
            // makes a repeated Start or Stop return without doing anything.
            get;
            private set;
        }

        /// <summary>
        /// 后台定时作业驱动程序是否繁忙运行中
        /// </summary>
        public bool IsWorking { get; 
            private set;
        }

        /// <summary>
        /// 定时作业调度器
        /// </summary>
        public IScheduler JobScheduler { get; 
            private set;
        }

        /// <summary>
        ///构造方法
        /// </summary>
        public BackgroundTransWorker()
        { 
            // Quartz settings: a fixed scheduler instance name plus the XML scheduling plugin,
            // which reads job and trigger definitions from quartz_jobs.config.
            NameValueCollection jobProperties = new NameValueCollection();
            jobProperties.Add("quartz.scheduler.instanceName", "sh_background_scheduler_instance");
            jobProperties.Add("quartz.plugin.xml.type", "Quartz.Plugin.Xml.XMLSchedulingDataProcessorPlugin, Quartz");
            jobProperties.Add("quartz.plugin.xml.fileNames", "~/quartz_jobs.config");
            
            _jobSchedulerFactory = new StdSchedulerFactory(jobProperties);
            // GetScheduler returns the scheduler in standby mode; no trigger fires until Start
            // calls JobScheduler.Start.
            JobScheduler = _jobSchedulerFactory.GetScheduler();
            // A job listener added without matchers receives events for every job, including all
            // jobs scheduled later in Start.
            JobScheduler.ListenerManager.AddJobListener(new GlobalJobExecutionListener());
        }

        /// <summary>
        /// 后台定时作业驱动程序启动运行
        /// </summary>
        public void Start()
        {
            // Guards against a second Start; scheduling the same job keys again would make Quartz
            // throw because those keys already exist.
            if (Started)
            {
                return;
            }
            if (JobScheduler.IsShutdown)
            {
                JobScheduler = _jobSchedulerFactory.GetScheduler();
                JobScheduler.ListenerManager.AddJobListener(new GlobalJobExecutionListener());
            }
            List<QuartzJobDescDTO> cronList = this.LoadDatabaseJobs();
            // 后台数据下载 
           IJobDetail backgroundDownloadDetail = JobBuilder.Create<BackgroundDownloadJob>()
                                      .WithIdentity("background_download_job", "default_group")
                                      .StoreDurably(false).Build();

            // StartNow plus RepeatForever fires once as soon as the scheduler starts and then
            // every DownloadInterval minutes. For example, an interval of 5 gives runs at minute
            // 0, 5, 10 and so on.
            ITrigger trigger = TriggerBuilder.Create()
                            .WithSimpleSchedule(b =>
                            b.WithIntervalInMinutes( EVMETOREngine.Instance.Config.DownloadInterval).RepeatForever())
                            .ForJob(backgroundDownloadDetail)
                            .WithIdentity("trigger_background_download")
                            .StartNow()
                            .Build();

            JobScheduler.ScheduleJob(backgroundDownloadDetail, trigger);

           //后台数据上传
            IJobDetail backgroundUploadDetail = JobBuilder.Create<BackgroundUploadJob>()
                                          .WithIdentity("background_upload_job", "default_group")
                                          .StoreDurably(false).Build();

            // The upload, member account and account flow jobs all use UploadInterval, so they
            // fire together at startup and then on the same cadence.
            ITrigger uploadTrigger = TriggerBuilder.Create()
                            .WithSimpleSchedule(b =>
                            b.WithIntervalInMinutes( EVMETOREngine.Instance.Config.UploadInterval).RepeatForever())
                            .ForJob(backgroundUploadDetail)
                            .WithIdentity("trigger_background_upload")
                            .StartNow()
                            .Build();

            JobScheduler.ScheduleJob(backgroundUploadDetail, uploadTrigger);

           //会员帐户数据上传
            IJobDetail vipAccDetail = JobBuilder.Create<VipAccJob>()
                                        .WithIdentity("vipAcc_job", "default_group")
                                        .StoreDurably(false).Build();

            ITrigger vipAccTrigger = TriggerBuilder.Create()
                          .WithSimpleSchedule(b =>
                          b.WithIntervalInMinutes(EVMETOREngine.Instance.Config.UploadInterval).RepeatForever())
                          .ForJob(vipAccDetail)
                          .WithIdentity("trigger_vipAcc")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(vipAccDetail, vipAccTrigger);

            //会员账户流水上传
            IJobDetail vipAccFlowDetail = JobBuilder.Create<VipSaleFlowJob>()
                                        .WithIdentity("VipSaleFlowUpload_job", "default_group")
                                        .StoreDurably(false).Build();

            ITrigger vipAccFlowTrigger = TriggerBuilder.Create()
                          .WithSimpleSchedule(b =>
                          b.WithIntervalInMinutes(EVMETOREngine.Instance.Config.UploadInterval).RepeatForever())
                          .ForJob(vipAccFlowDetail)
                          .WithIdentity("trigger_VipSaleFlowUpload_job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(vipAccFlowDetail, vipAccFlowTrigger);

            //会员分销提成异动上传
            IJobDetail vipSaleDetail = JobBuilder.Create<SaleAnalyseJob>()
                                        .WithIdentity("saleAnalyse_job", "default_group")
                                        .StoreDurably(false).Build();

            // The sale analysis job and the POS top-up job below each have their own interval
            // setting, so they can run at a different pace from the other uploads.
            ITrigger vipSaleTrigger = TriggerBuilder.Create()
                          .WithSimpleSchedule(b =>
                          b.WithIntervalInMinutes(EVMETOREngine.Instance.Config.UploadSaleInterval).RepeatForever())
                          .ForJob(vipSaleDetail)
                          .WithIdentity("trigger_saleAnalyse_job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(vipSaleDetail, vipSaleTrigger);

            //POS充值上传
            IJobDetail posPayInDetail = JobBuilder.Create<PosPayInJob>()
                                        .WithIdentity("pos_pay_in_job", "default_group")
                                        .StoreDurably(false).Build();

            ITrigger posPayInTrigger = TriggerBuilder.Create()
                          .WithSimpleSchedule(b =>
                          b.WithIntervalInMinutes(EVMETOREngine.Instance.Config.UploadPosPayInInterval).RepeatForever())
                          .ForJob(posPayInDetail)
                          .WithIdentity("trigger_pos_pay_in_job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(posPayInDetail, posPayInTrigger);
            //灰度升级检测任务
            // Collects the effective schedule of each cron job; at the end of Start this becomes
            // the full list of rows kept in sys_BackgroundJob.
            List<QuartzJobDescDTO> quartzInfo = new List<QuartzJobDescDTO>();
            if (this._dbHelper == null)
            {
                this._dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
            }
            
            IJobDetail grayUpdateCheckJob = JobBuilder.Create<GrayUpdateCheckJob>()
                                        .WithIdentity("GrayUpdateCheckJob", "default_group")
                                        .StoreDurably(false).Build();

            // Quartz cron fields are seconds, minutes, hours, day of month, month and day of week,
            // so this default fires every day at 01:00:00.
            string cronExpression = "0 00 01 * * ?";
            // The override applies only when a row's Name equals the job key name exactly and its
            // Cron parses. A missing row or an invalid expression keeps the default. For example,
            // a GrayUpdateCheckJob row holding 0 45 00 * * ? moves the check to 00:45. With
            // duplicate names, the first row returned wins.
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(grayUpdateCheckJob.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(grayUpdateCheckJob.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(grayUpdateCheckJob.Key.Name)).Cron;
            }

            // TypeName and Group are stored empty and Durable and Recover false; only Name,
            // Description and Cron differ between these rows.
            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = grayUpdateCheckJob.Key.Name,
                Description = "灰度升级检测任务",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });

            // For a cron schedule, StartNow only sets the earliest start time, so the job does not
            // run at startup but waits for the next matching time of day.
            ITrigger grayUpdateCheckTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(grayUpdateCheckJob)
                          .WithIdentity("trigger_GrayUpdateCheckJob")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(grayUpdateCheckJob, grayUpdateCheckTrigger);

            //POS支付方式明细上传
            IJobDetail payWayItemNoDetail = JobBuilder.Create<PayWayItemNoUploadJob>()
                                        .WithIdentity("payWayItemNoUpload_job", "default_group")
                                        .StoreDurably(false).Build();

            // The defaults are spread across the day: 01:30 here, 03:30 for the daysum check,
            // 03:00 for recommendations, 12:10 for branch lock info, 02:30 for commissions and
            // 04:00 for the commission check.
            cronExpression = "0 30 01 * * ?";
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(payWayItemNoDetail.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(payWayItemNoDetail.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(payWayItemNoDetail.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = payWayItemNoDetail.Key.Name,
                Description = "支付汇总数据上传任务",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });

            ITrigger payWayItemNoTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(payWayItemNoDetail)
                          .WithIdentity("trigger_payWayItemNoUpload_job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(payWayItemNoDetail, payWayItemNoTrigger);

            //日结数据漏传检查&重传
            IJobDetail daysumCheckJob = JobBuilder.Create<DaysumDataCheckJob>()
                                        .WithIdentity("DaysumDataCheckJob", "default_group")
                                        .StoreDurably(false).Build();

            cronExpression = "0 30 03 * * ?";
            // Same override rule as above: the stored Cron wins only if the row's Name matches
            // this job key and the expression is valid.
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(daysumCheckJob.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(daysumCheckJob.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(daysumCheckJob.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = daysumCheckJob.Key.Name,
                Description = "日结数据漏传检查&重传任务",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });

            ITrigger daysumCheckTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(daysumCheckJob)
                          .WithIdentity("trigger_DaysumDataCheckJob")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(daysumCheckJob, daysumCheckTrigger);

            //推荐商品定时任务
            IJobDetail recoDaySumJob = JobBuilder.Create<RecoDaySumJob>()
                                            .WithIdentity("recoDaySum_Job", "default_group")
                                            .StoreDurably(false).Build();

            cronExpression = "0 00 03 * * ?";
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(recoDaySumJob.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(recoDaySumJob.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(recoDaySumJob.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = recoDaySumJob.Key.Name,
                Description = "推荐商品AI运算任务",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });
            ITrigger recoDaySumTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(recoDaySumJob)
                          .WithIdentity("trigger_recoDaySum_Job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(recoDaySumJob, recoDaySumTrigger);

            //分店锁数据推送
            IJobDetail branchLockDetail = JobBuilder.Create<BranchLockInfoJob>()
                                           .WithIdentity("branchLockInfoUpload_job", "default_group")
                                           .StoreDurably(false).Build();

            cronExpression = "0 10 12 * * ?";
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(branchLockDetail.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(branchLockDetail.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(branchLockDetail.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = branchLockDetail.Key.Name,
                Description = "分店锁信息上传任务",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });
            ITrigger branchLockTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(branchLockDetail)
                          .WithIdentity("trigger_branchLockInfoUpload_job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(branchLockDetail, branchLockTrigger);

            //会员分销提成
            IJobDetail vipDeductJob = JobBuilder.Create<VipDeductJob>()
                                         .WithIdentity("VipDeduct", "default_group")
                                         .StoreDurably(false).Build();

            cronExpression = "0 30 02 * * ?";
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(vipDeductJob.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(vipDeductJob.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(vipDeductJob.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = vipDeductJob.Key.Name,
                Description = "计算会员分销提成",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });
            ITrigger vipDeductTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(vipDeductJob)
                          .WithIdentity("trigger_VipDeduct_Job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(vipDeductJob, vipDeductTrigger);

            //会员分销提成检查&重传
            IJobDetail vipDeductCheckJob = JobBuilder.Create<VipDeductCheckJob>()
                                        .WithIdentity("VipDeductCheck", "default_group")
                                        .StoreDurably(false).Build();
            cronExpression = "0 00 04 * * ?";
            if (cronList.Count > 0 && cronList.Exists(t => t.Name.Equals(vipDeductCheckJob.Key.Name)) && CronExpression.IsValidExpression(cronList.Find(t => t.Name.Equals(vipDeductCheckJob.Key.Name)).Cron))
            {
                cronExpression = cronList.Find(t => t.Name.Equals(vipDeductCheckJob.Key.Name)).Cron;
            }

            quartzInfo.Add(new QuartzJobDescDTO()
            {
                Name = vipDeductCheckJob.Key.Name,
                Description = "会员分销提成检查&重传",
                TypeName = string.Empty,
                Durable = false,
                Recover = false,
                Group = string.Empty,
                Cron = cronExpression
            });
            ITrigger vipDeductCheckTrigger = TriggerBuilder.Create().WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression))
                          .ForJob(vipDeductCheckJob)
                          .WithIdentity("trigger_VipDeductCheck_Job")
                          .StartNow()
                          .Build();

            JobScheduler.ScheduleJob(vipDeductCheckJob, vipDeductCheckTrigger);
         

            // Every job is scheduled while the scheduler is in standby. Starting it now lets the
            // StartNow simple triggers fire at once, while the cron triggers wait for their times.
            JobScheduler.Start();
            // Set only after the scheduler starts, so an exception while scheduling or loading
            // rows leaves Started false.
            Started = true;
            // syncDelete true removes rows for any name not in quartzInfo, including the interval
            // jobs, which never get rows. update false inserts missing rows but leaves existing
            // ones as they are, so a Cron edited in the table survives restarts.
            SaveJobMetaToDatabase(true, false, quartzInfo);
        }

        /// <summary>
        /// 停止后台定时作业驱动程序
        /// </summary>
        public void Stop()
        {
            // Stop before Start, or a second Stop, does nothing.
            if (!Started)
            {
                return;
            }

            // Shutdown with no argument does not wait for running jobs to finish.
            JobScheduler.Shutdown();
            Started = false;
        }

        /// <summary>
        /// 从数据库加载任务信息列表
        /// </summary>
        /// <returns>任务信息列表</returns>
        public List<QuartzJobDescDTO> LoadDatabaseJobs()
        {
            // Resolves the helper on first use; Start relies on this call to have _dbHelper set
            // before SaveJobMetaToDatabase uses it.
            if (this._dbHelper == null)
            {
                this._dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
            }
            
            // Reads every row with no filter, and Start matches rows to jobs by Name. The query
            // has no try around it here, so a failure propagates out of Start before the scheduler
            // starts.
            return this._dbHelper.ExecuteQueryAsList<QuartzJobDescDTO>(
                @"SELECT [Name], [Description], [TypeName], [Durable], [Recover], [DataMap], [Group], [Cron] FROM dbo.sys_BackgroundJob",
                CommandType.Text).ToList();
        }

        /// <summary>
        /// 保存定时作业任务元数据到数据库
        /// </summary>
        /// <param name="syncDelete">删除数据库记录中存在已经不存在于正在运行的Job的记录。</param>
        /// <param name="update">如果数据库记录中存在，则更新记录；否则忽略。</param>
        /// <param name="metaData">定时作业任务元数据列表，不允许NULL。</param>
        /// <returns>操作成功或失败</returns>
        public bool SaveJobMetaToDatabase(bool syncDelete, bool update, List<QuartzJobDescDTO> metaData)
        {
            try
            {
                // A null or empty list returns true before anything runs, so the DELETE below is
                // never built with an empty NOT IN list.
                if (metaData == null || metaData.Count == 0)
                {
                    return true;
                }

                List<SqlCommandModel> sqlCommands = new List<SqlCommandModel>();
                // Removes every row whose Name is not among metaData, keeping the table in step
                // with the set of jobs just scheduled.
                if (syncDelete)
                {
                    int index = 0;
                    // Each name becomes a numbered parameter. index advances once per element
                    // because ToList enumerates the Select once, so three names give @0, @1 and @2
                    // and the statement reads NOT IN ( @0, @1, @2 ).
                    var parameters = metaData.Select(d => new SqlParameter(string.Format("@{0}", (index++).ToString()), d.Name)).Cast<DbParameter>().ToList();
                    var paramNames = string.Join(", ", parameters.Select(p => p.ParameterName));
                    sqlCommands.Add(new SqlCommandModel(string.Format("DELETE FROM sys_BackgroundJob WHERE [Name] NOT IN ( {0} )", paramNames), parameters.ToList()));
                }

                // The default statement inserts a row only when none has this Name, leaving
                // existing rows untouched.
                string sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.sys_BackgroundJob WHERE [Name] = @Name) BEGIN INSERT INTO dbo.sys_BackgroundJob ( [Name], [Description], [TypeName], [Durable], [Recover], [DataMap], [Group], [Cron]) VALUES ( @Name, @Description, @TypeName, @Durable, @Recover, @DataMap, @Group, @Cron) END";
                if (update)
                {
                    // With update set, an existing row has every column except Name overwritten,
                    // and a missing one is inserted.
                    sql = @"IF EXISTS (SELECT 1 FROM dbo.sys_BackgroundJob WHERE [Name] = @Name) BEGIN UPDATE sys_BackgroundJob SET [Description] = @Description, [TypeName] = @TypeName, [Durable]= @Durable, [Recover] = @Recover, [DataMap] = @DataMap, [Group] = @Group, [Cron] = @Cron WHERE [Name]= @Name END ELSE BEGIN INSERT INTO dbo.sys_BackgroundJob ( [Name], [Description], [TypeName], [Durable], [Recover], [DataMap], [Group], [Cron]) VALUES ( @Name, @Description, @TypeName, @Durable, @Recover, @DataMap, @Group, @Cron) END";
                }

                foreach (var jobMeta in metaData)
                {
                    // A blank Cron is allowed, but an unparseable one throws. The catch below
                    // turns that into a false result. Because commands run only after this loop,
                    // nothing is written, not even the DELETE.
                    if (!string.IsNullOrWhiteSpace(jobMeta.Cron) && !CronExpression.IsValidExpression(jobMeta.Cron))
                    {
                        throw new ApplicationException("后台任务触发条件的CRON表达式格式不正确。");
                    }

                    // One command per job, all sharing the same SQL text. DataMap is always
                    // written as NULL. Name, TypeName, Group and Cron are sent as VarChar, while
                    // Description is NVarChar.
                    sqlCommands.Add(new SqlCommandModel(sql, new List<DbParameter> {
                            new SqlParameter("@Name", jobMeta.Name ) { SqlDbType = SqlDbType.VarChar},
                            new SqlParameter("@Description", jobMeta.Description) { SqlDbType = SqlDbType.NVarChar},
                            new SqlParameter("@TypeName", jobMeta.TypeName) { SqlDbType = SqlDbType.VarChar},
                            new SqlParameter("@Durable", jobMeta.Durable) { SqlDbType = SqlDbType.Bit},
                            new SqlParameter("@Recover", jobMeta.Recover) { SqlDbType = SqlDbType.Bit},
                            new SqlParameter("@DataMap", DBNull.Value) { SqlDbType = SqlDbType.NVarChar},
                            new SqlParameter("@Group", jobMeta.Group) { SqlDbType = SqlDbType.VarChar},
                            new SqlParameter("@Cron",jobMeta.Cron) { SqlDbType = SqlDbType.VarChar}
                        }));

                }

                // All collected commands, with the DELETE first when present, go to the helper in
                // a single call with ReadUncommitted isolation; its result becomes the success
                // flag.
                return _dbHelper.ExecuteNonQuery(sqlCommands, IsolationLevel.ReadUncommitted);
            }
            catch (Exception ex)
            {
                // Any failure, including the cron check above, is logged and reported as false
                // rather than rethrown.
                Logger.Error(ex);
                return false;
            }
        }
    }
}
