/*
 * Uploads store day-end sheets and re-sends only recent days. It blocks the upload when flow
 * numbers in the local table repeat.
 */
using Newtonsoft.Json;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 门店日结表单上传处理
    /// </summary>
    public class DaysumUploadHandler : UploadHandler<Daysum>
    {
        public DaysumUploadHandler() : base(UploadType.Daysum)
        {
            // The look-back comes from client_reupload_day, with 15 passed to TryInt as the
            // fallback. The filter keeps rows whose oper_date is on or after the date that many
            // days before now.
            int uploadDays = _dbContext.SqlQuery<string>("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'client_reupload_day'").FirstOrDefault().TryInt(15);
            _updateTimestampFilter = string.Format("oper_date >= '{0:yyyy-MM-dd}'", DateTime.Now.AddDays(-1 * uploadDays));
        }

        protected override bool CheckBeforeUpload()
        {
            // Counts every row involved in a repeat, so two FLOW_NO values that appear twice each
            // give 4. With no repeats SUM yields NULL, which GetValueOrDefault turns into 0.
            int duplicates = _dbContext.SqlQuery<int?>(@"SELECT SUM(a) FROM ( SELECT COUNT(FLOW_NO) as a
	FROM dbo.t_rm_daysum GROUP BY  FLOW_NO HAVING COUNT(FLOW_NO) > 1 ) temp").FirstOrDefault().GetValueOrDefault();

            if (duplicates > 0)
            {
                // The failure is recorded in the transfer log with a row count of 0 before the
                // upload is refused.
                EVMETOREngine.Instance.DbLogger.SaveTransLogAsync(new DataTransLogDTO()
                {
                    Dir = TransDirection.Upload,
                    DisplayName = _uploadParameter.UploadFlag.DisplayName,
                    TableName = _uploadParameter.UploadFlag.TableName,
                    RowCount = 0,
                    Error = string.Format("本次日结数据上传终止：检测到本地数据FLOW_NO存在重复记录{0}条。", duplicates),
                    Success = false,
                    ElapsedTime = this.ExecuteTime,
                    TransTime = DateTime.Now
                });
                return false;
            }
            return true;
        } 
    }    
}
