/*
 * Upserts downloaded head-office system parameters into t_sys_system by sys_var_id, all in one
 * transaction. The hq_keyid and hq_serialno entries are encrypted with the local lock data before
 * they are stored. When the server has no lock KeyId, those entries are skipped. After commit,
 * their plain values go into the in-memory lock info. A yunapi_no_lock value is copied into the
 * engine config as soon as it is met. A batch containing permitted_9z_data_param then starts the
 * sync agent service or runs its install job through Quartz.
 */
using log4net;
using Quartz;
using JALVINO.SH.Service.Jobs;
using JALVINO.SH.Service.License;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALVINO.SH.Service.Business.Trans
{
    public class SysParameterDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            try
            {
                // An empty list commits an empty transaction and returns 0. A null list fails in
                // the loop and ends in the outer catch with -1.
                var list = ((DataTransResponseDTO)responseDTO).GetResponseData<List<SysParameter>>();
                _dbContext.Session.BeginTransaction();
                // Read once. Whether the lock has a KeyId decides whether licence entries are
                // stored at all.
                var lockinfo = EVMETOREngine.Instance.Config.LockData;
                var keyid = string.Empty;
                var serialno = string.Empty;
                foreach (var s in list)
                {
                    // An encryption failure is logged and skips only that entry, which is then not
                    // saved. The rest of the batch continues.
                    try
                    {
                        //把授权密钥解密后传入脱机
                        if (string.Equals(s.sys_var_id, "hq_keyid", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Without a lock KeyId, continue skips the upsert, so no local row is
                            // written for this entry.
                            if (lockinfo != null && !string.IsNullOrWhiteSpace(lockinfo.KeyId))
                            {
                                // The plain value is kept for the in-memory update after commit.
                                // The database receives the AES form, keyed by KeyId plus a
                                // constant suffix and by SerialNo.
                                keyid = s.sys_var_value;
                                s.sys_var_value = SignatureTool.AESEncrypt(s.sys_var_value, "UTF-8", lockinfo.KeyId + "<KEY_SUFFIX_PLACEHOLDER>", lockinfo.SerialNo);
                            }
                            else
                            {
                                //脱机服务器没有授权（内网账号不用授权）
                                continue;
                            }
                        }
                        // Handled like hq_keyid. Its plain value ends up in lockinfo.HqSerialNo.
                        if (string.Equals(s.sys_var_id, "hq_serialno", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (lockinfo != null && !string.IsNullOrWhiteSpace(lockinfo.KeyId))
                            {
                                serialno = s.sys_var_value;
                                s.sys_var_value = SignatureTool.AESEncrypt(s.sys_var_value, "UTF-8", lockinfo.KeyId + "<KEY_SUFFIX_PLACEHOLDER>", lockinfo.SerialNo);
                            }
                            else
                            {
                                //脱机服务器没有授权（内网账号不用授权）
                                continue;
                            }
                        }
	                }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                        continue;
                    }

                    //yunapi_no_lock
                    if (string.Equals(s.sys_var_id, "yunapi_no_lock", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // This in-memory flag is set during the loop and is not reverted if the
                        // transaction later rolls back.
                        EVMETOREngine.Instance.Config.YunApiLockFlag = s.sys_var_value;
                    }

                    // Parameters are taken from the SysParameter's sys_var_id, sys_var_name,
                    // sys_var_value and vch_file. An existing row keeps its id and has its other
                    // three fields overwritten.
                    _dbContext.SqlQuery(@"IF NOT EXISTS(SELECT 1 FROM t_sys_system WHERE sys_var_id = @sys_var_id) 
                    BEGIN INSERT INTO dbo.t_sys_system(sys_var_id, sys_var_name, sys_var_value,vch_file) VALUES(@sys_var_id, @sys_var_name, @sys_var_value,@vch_file) END ELSE 
                    BEGIN UPDATE dbo.t_sys_system SET sys_var_value = @sys_var_value, sys_var_name = @sys_var_name,vch_file=@vch_file WHERE sys_var_id = @sys_var_id END", s, System.Data.CommandType.Text);

                }
                _dbContext.Session.CommitTransaction();

                // Runs only after commit and only when an hq_keyid value was taken. If the batch
                // had no hq_serialno entry, HqSerialNo is set to an empty string.
                if (lockinfo != null && !string.IsNullOrWhiteSpace(keyid))
                {
                    // 更新脱机内存里的值
                    lockinfo.HqKeyId = keyid;
                    lockinfo.HqSerialNo = serialno;
                }

                //更新总部的第9参数后,进行服务启动
                if (list.Any(x => string.Equals(x.sys_var_id, "permitted_9z_data_param", StringComparison.CurrentCultureIgnoreCase)))
                {
                    try
                    {
                        TriggerNinthJob();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }
                // Counts every received entry, including ones that were skipped or failed to
                // encrypt.
                return list.Count;
            }
            catch (Exception e)
            {
                _dbContext.Session.RollbackTransaction();
                DownloadError(e.Message, downloadParameter, e);
                return -1;
            }
        }

        

        /// <summary>
        /// If the agent service is installed, it is started. Otherwise the install_ninth job is
        /// fired now: an existing job is triggered directly, because scheduling the same key again
        /// would be rejected by Quartz. A new job is non-durable with a single firing (repeat count
        /// 0), so Quartz drops it once it has run, and the next call creates it again.
        /// </summary>
        private void TriggerNinthJob()
        {
            if (WinServiceHelper.CheckServiceInstalled("IDASSyncAgent"))
            {
                WinServiceHelper.StartupService("IDASSyncAgent", autoSearchSvc: true, 3, 30);
                return;
            }

            JobKey jobkey = new JobKey("install_ninth", "default_group");
            if (EVMETOREngine.Instance.BackgroundWorker.JobScheduler.CheckExists(jobkey))
            {
               EVMETOREngine.Instance.BackgroundWorker.JobScheduler.TriggerJob(jobkey);
            }
            else
            {
                IJobDetail job = JobBuilder.Create<NinthJob>().WithIdentity(jobkey).StoreDurably(false).Build();
                var trigger = TriggerBuilder.Create().WithSchedule(SimpleScheduleBuilder.Create().WithRepeatCount(0)).ForJob(job).WithIdentity(string.Format("trigger_{0}", "install_ninth")).StartNow().Build();
                EVMETOREngine.Instance.BackgroundWorker.JobScheduler.ScheduleJob(job, trigger);
            }
        }
    }
}
