/*
 * Answers two till calls about daily summaries waiting to be uploaded. SetPosClientSetting counts
 * the rows in three summary tables that are newer than each table's transfer endpoint. It stores
 * each group's highest TIME_STAMP as Base64 text in end, starts the background shuttle and returns
 * all of this as JSON. GetWaitUploadCount takes such a list back, decodes end and recounts each
 * table only up to that bound, so its count covers the rows that existed at the first call.
 */
using CSock.Dependency;
using Newtonsoft.Json;
using JALVINO.SH.Service.Business;
using EVMETOR.SH.Trans.Contracts.Socket.Adm;
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using EVMETOR.Core.Data.Flying;
using System.Data;

namespace JALVINO.SH.Service.Socket.Adm
{
    [SockService]
    public class PosConfService : SocketServiceBase, IPosConfService
    {
        /// <summary>
        /// The allowed summary names; GetWaitUploadCount puts a name into a table name only when it
        /// appears in this list.
        /// </summary>
        private static readonly string[] DaysumTables = { "daysum", "casher_daysum", "saleman_daysum" };

        public string SetPosClientSetting(string[] types)
        {
            // The counts are read before the shuttle starts, so they show what was pending when
            // the request came in. If the query fails, the list is empty and the total stays 0.
            var upload_daysum_list = GetUploadDaysum();
            var a_upload_total = 0;
            if (upload_daysum_list.Count > 0)
            {
                // Null totals count as 0, so totals of 3, null and 5 give 8.
                a_upload_total = upload_daysum_list.Sum(r => r.total.GetValueOrDefault());
                foreach (var r in upload_daysum_list)
                {
                    // Binary stamps become Base64 text for the JSON, so four bytes give eight
                    // characters. A group with no matching rows has no MAX stamp and gets a null
                    // end.
                    r.end = r.time_stamp == null ? null : Convert.ToBase64String(r.time_stamp);
                }
            }
            var started = BackgroundDataShuttle.Start(types);
            
            // msg takes the success text when started is true and the retry-later text in every other
            // case.
            return JsonConvert.SerializeObject(new
            {
                ok = started,
                a_upload_total = a_upload_total,
                upload_daysum_list = upload_daysum_list,
                msg = started == true ? "已经成功发送数据同步指令" : "数据正在下传同步中,请稍后重试!"
            });
        }

        private List<DaysumSummary> GetUploadDaysum()
        {
            var daysum_list = new List<DaysumSummary>();
            try
            {
                // UNION ALL returns one row per table. When a table has no endpoint row, ISNULL
                // supplies a fixed binary floor, so every row of that table is counted.
                string sql = @"SELECT 'daysum' AS name,COUNT(1) as total,MAX(TIME_STAMP) AS TIME_STAMP FROM dbo.t_rm_daysum 
                                            WHERE TIME_STAMP > ISNULL((SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table = 't_rm_daysum'),0x00000000)
                        UNION ALL
                        SELECT 'casher_daysum' AS name,COUNT(1) as total,MAX(TIME_STAMP) AS TIME_STAMP FROM dbo.t_rm_casher_daysum 
                                            WHERE TIME_STAMP > ISNULL((SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table = 't_rm_casher_daysum'),0x00000000)
                        UNION ALL
                        SELECT 'saleman_daysum' AS name,COUNT(1) as total,MAX(TIME_STAMP) AS TIME_STAMP FROM dbo.t_rm_saleman_daysum 
                                            WHERE TIME_STAMP > ISNULL((SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table = 't_rm_saleman_daysum'),0x00000000)
                        ";
                daysum_list = _dbContext.SqlQuery<DaysumSummary>(sql, System.Data.CommandType.Text).ToList();
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed, so callers always get a list back, possibly an
                // empty one.
                Logger.Error("获取门店部上传数出错",ex);
            }
            
            return daysum_list;
        }

        public string GetWaitUploadCount(List<DaysumSummary> list)
        {
            try
            {
                var sql = string.Empty;
                foreach (var item in list)
                {
                    // Items with a blank end or a name outside DaysumTables skip the query and
                    // keep the total they arrived with.
                    if (!string.IsNullOrWhiteSpace(item.end) && DaysumTables.Contains(item.name))
                    {
                        item.time_stamp = Convert.FromBase64String(item.end);

                        // The upper bound @end counts only rows no newer than the stamp handed out
                        // earlier, so rows written since then are left out.
                        sql = string.Format(@"SELECT COUNT(1) as total FROM dbo.t_rm_{0}
                            WHERE TIME_STAMP > ISNULL((SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table = 't_rm_{0}'),0x00000000)
                            and TIME_STAMP <= @end ", item.name);
                        var total = _dbContext.SqlQuery<int>(sql, new
                        {
                            end = item.time_stamp
                        }, CommandType.Text);
                        item.total = total.FirstOrDefault();
                    }
                    Logger.Info("GetWaitUploadCount...total...:" + item.total);
                }

                var a_total = list.Sum(r => r.total.GetValueOrDefault());
                return JsonConvert.SerializeObject(new { ok = true, a_total = a_total, list = list });
            }
            catch (Exception ex)
            {
                Logger.Error("获取门店待上传数出错", ex);
                // Any failure, including end text that is not valid Base64, yields ok false,
                // a_total 0 and the exception message.
                return JsonConvert.SerializeObject(new { ok = false, a_total=0,msg = ex.Message });
            }
        }
    }
}
