/*
 * Serves branch configuration requests. It reads and saves the sync intervals, saves the
 * one-key-update setting, and restarts the Windows service on a background task. It also pages the
 * data-transfer log, with the sort column restricted to a fixed list, and verifies add-on
 * registration codes. A verified code is stored in t_sys_system inside one transaction, and
 * registering vafunc_23 also ensures a YZF payment row exists. Settings come from and return to
 * EVMETOREngine.Instance.Config and BranchConfig.Save.
 */
using JALVINO.SH.Service.DTO;
using CSock.Dependency;
using JALVINO.SH.Service.License;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MsData = System.Data;

namespace JALVINO.SH.Service.Socket.Configure
{
    [SockService]
    public class BranchConfigureService : SocketServiceBase, IBranchConfigureService
    {
        /// <summary>
        /// These are the only column names GetSyncLogSortField will put into the ORDER BY clause.
        /// </summary>
        private static readonly string[] SyncLogSortFields = new string[]
        {
            "Id", "Dir", "DisplayName", "TableName", "RowCount", "ElapsedTime", "Success", "Error", "StackTrace", "TransTime"
        };

        /// <summary>
        /// 读取门店设置
        /// </summary>
        /// <returns></returns>
        public SyncConfigureDTO LoadSyncConfig()
        {
            // The values are read from the in-memory config, so they reflect the last Config.Load
            // and not necessarily the file on disk.
            return new SyncConfigureDTO
            {
                download_interval = EVMETOREngine.Instance.Config.DownloadInterval,
                upload_interval = EVMETOREngine.Instance.Config.UploadInterval,
                flush_days_before = EVMETOREngine.Instance.Config.FlushJournalLogDaysBefore,
            };
        }

        /// <summary>
        /// 设置门店配置
        /// </summary>
        /// <param name="configureDTO"></param>
        /// <returns></returns>
        public bool SaveSyncConfig(SyncConfigureDTO configureDTO)
        {
            try
            {
                // ServerAddress and DbConnectionString are copied from the current config, so
                // saving the intervals keeps both unchanged.
                var localconfig = new BranchConfig
                {
                    FlushJournalLogDaysBefore = configureDTO.flush_days_before,
                    DownloadInterval = configureDTO.download_interval,
                    UploadInterval = configureDTO.upload_interval,
                    ServerAddress = EVMETOREngine.Instance.Config.ServerAddress,
                    DbConnectionString = EVMETOREngine.Instance.Config.DbConnectionString
                };
                if (localconfig.Save())
                {
                    // The in-memory config is reloaded only after a successful save. If Save
                    // returns false, the old values stay in effect.
                    EVMETOREngine.Instance.Config.Load(false);
                }
                //执行重启
                if (configureDTO.restart_service)
                {
                    // The stop and start run on a background task, so this call can return true
                    // before the service goes down. The restart runs whenever restart_service is
                    // set, whether or not the save succeeded.
                    Task.Factory.StartNew(() =>
                    {
                        WinServiceHelper.StopService(Constant.WinServiceName);
                        WinServiceHelper.StartupService(Constant.WinServiceName);
                    });
                }
                // True means no exception was thrown. A Save that returned false still reaches
                // this line.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 门店数据传输日志
        /// </summary>
        /// <param name="queryParameter"></param>
        /// <returns></returns>
        public GridResponseDTO QueryBranchSyncLog(SocketQueryParameter queryParameter)
        {
            // Rows are numbered from 1 in the requested order, and BETWEEN is inclusive. For
            // example, start 1 and end 20 return the first 20 rows.
            string queryTextFormt = @"WITH data AS (SELECT ROW_NUMBER() OVER(ORDER BY {0} {1}) AS RowId, Id , Dir , DisplayName , TableName , [RowCount] , ElapsedTime , Success , Error , StackTrace , TransTime FROM sys_DataTransferJournal ) SELECT * FROM data WHERE RowId BETWEEN @start AND  @end";
            // Only the sort column and the direction are formatted into the text. The column comes
            // from the list, and the direction can only be ASC or DESC.
            string queryText = string.Format(queryTextFormt, GetSyncLogSortField(queryParameter.sort), queryParameter.asc ? "ASC" : "DESC");
            List<DataTransLogDTO> list = _dbContext.SqlQuery<DataTransLogDTO>(queryText, new
            {
                start = queryParameter.beginPosition.GetValueOrDefault(),
                end = queryParameter.endPosition.GetValueOrDefault()
            }, MsData.CommandType.Text).ToList();
            GridResponseDTO resp = new GridResponseDTO() { success = true };
            resp.rows.AddRange(list);
            // total is counted separately over the whole journal, so it stays the same from page
            // to page.
            resp.total = _dbContext.SqlQuery<int>("SELECT COUNT(0) FROM sys_DataTransferJournal", MsData.CommandType.Text, new FakeParameter[] { }).FirstOrDefault();
            return resp;
        }

        private static string GetSyncLogSortField(string sort)
        {
            // Surrounding spaces and brackets are stripped first. For example, " [rowcount] "
            // becomes "rowcount".
            string requested = sort == null ? null : sort.Trim().Trim('[', ']');
            string field = SyncLogSortFields.FirstOrDefault(f => string.Equals(f, requested, StringComparison.OrdinalIgnoreCase));
            // The match ignores case, and the result is bracketed with the list's own spelling. So
            // "rowcount" gives "[RowCount]", while null or an unlisted name such as "Foo" gives
            // "[TransTime]".
            return "[" + (field ?? "TransTime") + "]";
        }

        /// <summary>
        /// 注册增值功能
        /// </summary>
        /// <param name="funcCode"></param>
        /// <param name="registCode"></param>
        /// <returns></returns>
        public BaseResponseDTO RegistAddinFunction(string funcCode, string registCode)
        {
            // Blank inputs are rejected before any licence check or database work.
            if (string.IsNullOrWhiteSpace(funcCode))
            {
                return new BaseResponseDTO() { success = false, message = "增值功能项名称不能为空。" };
            }
            if (string.IsNullOrWhiteSpace(registCode))
            {
                return new BaseResponseDTO() { success = false, message = "注册码不能为空。" };
            }
            JalviNoLicense licenseMgr = new License.JalviNoLicense();
            string exception = "";
            var verifyResponse = new BaseResponseDTO();
            // This match is exact and case-sensitive, unlike the vafunc_23 check further down.
            // Only the exact code vafunc_24 is sent to CheckFaceRecognition.
            if (string.Equals(funcCode, "vafunc_24")) //人脸识别功能
            {
                bool result = licenseMgr.CheckFaceRecognition(registCode, ref exception);
                verifyResponse = new BaseResponseDTO() { success = result, message = exception };
            }
            else
            {
                // The prefix is stripped before verification, so "vafunc_18" is checked as "18".
                // Any failure text comes back through exception.
                bool result = licenseMgr.CheckAddinFunctionCode(funcCode.Replace("vafunc_", ""), registCode, ref exception);
                verifyResponse = new BaseResponseDTO() { success = result, message = exception };
            }
            // This map only sets the display name stored with the code. A code not in the map is
            // stored under its own code as its name.
            Dictionary<string, string> nameMapping = new Dictionary<string, string>();
            nameMapping.Add("vafunc_1", "项目1");
            nameMapping.Add("vafunc_2", "项目2");
            nameMapping.Add("vafunc_17", "项目17(客至)");
            nameMapping.Add("vafunc_18", "项目18(银联接口)");
            nameMapping.Add("vafunc_19", "项目19(会员营销)");
            nameMapping.Add("vafunc_20", "项目20(商务平台)");
            nameMapping.Add("vafunc_23", "项目23(翼支付)");
            nameMapping.Add("vafunc_24", "项目24(人脸识别)");
            nameMapping.Add("vafunc_25", "项目25(第三方支付)");
            nameMapping.Add("vafunc_27", "项目27(智慧投屏)");
            nameMapping.Add("vafunc_28", "项目28(中转服务)");
            nameMapping.Add("vafunc_29", "项目29");
            nameMapping.Add("vafunc_35", "项目35(电子发票)");
            if (verifyResponse.success)
            {
                try
                {
                    // The delete, the insert and the optional payment row are committed together,
                    // or all rolled back by the catch.
                    _dbContext.Session.BeginTransaction();
                    // Deleting first keeps at most one row per code for this branch. Registering
                    // the same code again replaces the stored registration code.
                    _dbContext.SqlQuery("delete t_sys_system where sys_var_id = @id and branch_no = @no", new { id = funcCode, no = EVMETOREngine.Instance.Config.BranchNo }, MsData.CommandType.Text);
                    //增加注册码注册信息后续可以查询增值功能
                    _dbContext.SqlQuery("insert into t_sys_system(sys_var_id, sys_var_name, sys_var_value, branch_no) values(@id, @name, @value, @no)",
                        new
                        {
                            id = funcCode,
                            name = nameMapping.ContainsKey(funcCode) ? nameMapping[funcCode] : funcCode,
                            value = registCode,
                            no = EVMETOREngine.Instance.Config.BranchNo
                        }, MsData.CommandType.Text);

                    if (string.Equals(funcCode, "vafunc_23", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The insert below runs only when no row with pay_way YZF and pay_flag '0'
                        // exists, so repeated registrations never add a second one.
                        List<CommonDataDTO> list = _dbContext.SqlQuery<CommonDataDTO>("select pay_way as [id], pay_name as [text] from t_bd_payment_info where pay_flag = '0' and pay_way = 'YZF'", MsData.CommandType.Text, new FakeParameter[] { }).ToList();
                        if (list == null || list.Count == 0)
                        {
                            _dbContext.SqlQuery("insert into t_bd_payment_info(pay_way, pay_flag, pay_name, rate, default_amt, pay_memo, is_opdrawer) values(@pay_way, @pay_flag, @pay_name, @rate, @default_amt, @pay_memo, @is_opdrawer)",
                            new
                            {
                                pay_way = "YZF",
                                pay_flag = "0",
                                pay_name = "翼支付",
                                rate = 1.0000m,
                                default_amt = 0.0000m,
                                pay_memo = "系统默认",
                                is_opdrawer = "0"
                            }, MsData.CommandType.Text);
                        }
                    }
                    _dbContext.Session.CommitTransaction();
                    return new BaseResponseDTO() { success = true, message = string.Empty };
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // The rollback undoes the delete as well. A failed save therefore leaves the
                    // previous registration in place.
                    _dbContext.Session.RollbackTransaction();
                    return new BaseResponseDTO() { success = false, message = "增值功能验证码保存失败：" + ex.Message };
                }
            }
            else
                return verifyResponse;
        }

        /// <summary>
        /// 同步灰度更新设置和重启服务
        /// </summary>
        /// <returns></returns>
        public bool SyncSettingAndRestartService(SyncGrayUpdateSettingDTO dto)
        {
            try
            {

                // Only oneKeyUpdate comes from the request. The three interval settings are copied
                // from the current config.
                var localconfig = new BranchConfig
                {
                    oneKeyUpdate = dto.oneKeyUpdate,
                    DownloadInterval = EVMETOREngine.Instance.Config.DownloadInterval,
                    UploadInterval = EVMETOREngine.Instance.Config.UploadInterval,
                    FlushJournalLogDaysBefore = EVMETOREngine.Instance.Config.FlushJournalLogDaysBefore
                };
                if (localconfig.Save())
                {
                    // The restart here depends on Save returning true. Unlike SaveSyncConfig, this
                    // method does not reload the config in memory first.
                    Task.Factory.StartNew(() =>
                    {
                        WinServiceHelper.StopService(Constant.WinServiceName);
                        WinServiceHelper.StartupService(Constant.WinServiceName);
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
    }
}
