/*
 * Serves the member purchase report by calling the stored procedure pr_wxsf_vip_sale_flow_new from
 * an overridden Query instead of building SQL text. Request values are read with defaults and
 * bound with explicit types. The procedure's rows are returned as RptBranchWxsfVipSaleDTO, and any
 * exception is logged and reported in the response rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;

using CSock.Dependency;
using Newtonsoft.Json;

using EVMETOR.SH.Trans.Contracts.Socket;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO;
using JALVINO.SH.Service.Socket;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.Core.Data.Flying;
using Newtonsoft.Json.Linq;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptBranchWxsfVipSaleService : BaseRequestService<RptBranchWxsfVipSaleDTO>, IRptBranchWxsfVipSaleService
    {

        protected override string DefaultSortField
        {
            get
            {
                return "branch_no";
            }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            throw new NullReferenceException();
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            throw new NullReferenceException();
        }

        /// <summary>
        /// Paging and filtering are left to the procedure, so the rows returned are exactly what it
        /// yields for the requested page; no totals query is run here.
        /// </summary>
        public override GridResponseDTO Query(SocketQueryParameter requestPar)
        {
            GridResponseDTO response = new GridResponseDTO();
            try
            {
                string sql = "EXEC pr_wxsf_vip_sale_flow_new @card_id,@branch_no,@begin_date,@end_date,@pageindex,@pagesize ";

                Dictionary<string, JToken> conditions = requestPar.param;

                // Missing dates default to the current time. This service reads the camelCase keys
                // cardNo and branchNo rather than branch_no, so clients must use these spellings;
                // a missing card or branch becomes an empty string.
                DateTime beginDate = conditions.ContainsKey("beginDate") ? conditions["beginDate"].ToObject<DateTime>() : DateTime.Now;
                DateTime endDate = conditions.ContainsKey("endDate") ? conditions["endDate"].ToObject<DateTime>() : DateTime.Now;
                string cardNo = conditions.ContainsKey("cardNo") ? conditions["cardNo"].ToObject<string>() : "";
                string branchNo = conditions.ContainsKey("branchNo") ? conditions["branchNo"].ToObject<string>() : "";

                // beginPosition is passed as the page index and endPosition as the page size; a
                // null value becomes 0.
                int pageindex = requestPar.beginPosition.GetValueOrDefault();
                int pagesize = requestPar.endPosition.GetValueOrDefault();

                // The branch is sent as a prefix with % appended, e.g. 0101 becomes 0101%, and
                // that value must fit within Size 6.
                List<RptBranchWxsfVipSaleDTO> data = _dbContext.SqlQuery<RptBranchWxsfVipSaleDTO>(sql, CommandType.Text,
                    new FakeMsSqlParameter("@card_id", cardNo) { SqlDbType = SqlDbType.VarChar, Size = 20 } ,
                    new FakeMsSqlParameter("@branch_no", branchNo + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 } ,
                    new FakeMsSqlParameter("@begin_date", JALVINO.SH.Service.Utils.Utility.ToBeginDate(beginDate)) { SqlDbType = SqlDbType.DateTime },
                    new FakeMsSqlParameter("@end_date", JALVINO.SH.Service.Utils.Utility.ToEndDate(endDate)) { SqlDbType = SqlDbType.DateTime },
                    new FakeMsSqlParameter("@pageindex", pageindex) { SqlDbType = SqlDbType.Int },
                    new FakeMsSqlParameter("@pagesize", pagesize) { SqlDbType = SqlDbType.Int }
                    ).ToList();

                // Rows are added only after ToList has read every result, so a failure part way
                // through leaves rows empty.
                response.rows.AddRange(data);
            }
            catch (Exception e)
            {
                // The exception message goes back to the client with success set to false, and the
                // response object is still returned.
                Logger.Error(e);
                response.success = false;
                response.message = e.Message;
            }
            return response;
        }

    }


}
