/*
 * Returns the cashier day-summary rows for one operating date and one branch. It reads them
 * straight from t_rm_casher_daysum through the shared database context, without using the paged
 * grid flow of its base class.
 */
using CSock.Dependency;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class JKAppService : BaseRequestService<BaseReportDTO>, IJKAppService
    {
        public List<t_rm_casher_daysum> GetCasherDaysumForJK(SocketQueryParameter requestPar)
        {
            var parameters = new List<FakeParameter>();
            string sql = @"SELECT * 
                FROM t_rm_casher_daysum
                WHERE oper_date=@oper_date  and branch_no=@branch_no";
            // Both keys are read from the request without a check, so a missing oper_date or
            // branch_no makes the dictionary indexer throw before any query runs; both values are
            // sent as varchar strings.
            parameters.Add(new FakeMsSqlParameter("@oper_date", requestPar.param["oper_date"].ToObject<string>())
            {
                SqlDbType = SqlDbType.VarChar
            });
            parameters.Add(new FakeMsSqlParameter("@branch_no", requestPar.param["branch_no"].ToObject<string>())
            {
                SqlDbType = SqlDbType.VarChar
            });

            var sale_list = _dbContext.SqlQuery<t_rm_casher_daysum>(sql, CommandType.Text, parameters.ToArray()).ToList();

            return sale_list;
        }
    }
}
