/*
 * Tells a till whether one branch still has rows in t_rm_daysum that are newer than that table's
 * transfer endpoint. It fetches at most one matching row and passes branch_no as a VarChar
 * parameter.
 */
using CSock.Dependency;
using JALVINO.SH.Service.Business;
using EVMETOR.SH.Trans.Contracts.Socket.Adm;
using EVMETOR.Core.Data.Flying;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALVINO.SH.Service.Socket.Adm
{
    [SockService]
    public class PosFlowService : SocketServiceBase, IPosFlowService
    {
        /// <summary>
        /// 检查是否有未上传的日结
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public bool CheckExistsNotUploadDaysum(string branch_no)
        {
            // There is no ISNULL fallback here. Without an endpoint row for t_rm_daysum the
            // comparison is made against NULL, no row matches and the method returns false.
            string sql = @"SELECT top 1 1 
                            FROM dbo.t_rm_daysum
                            WHERE branch_no = @branch_no
                            and TIME_STAMP > ( 
	                            SELECT end_timestamp FROM dbo.t_transfer_endpoint WHERE com_table = 't_rm_daysum'
                            )";
            List<FakeParameter> paramList = new List<FakeParameter>();
            paramList.Add(new FakeMsSqlParameter("@branch_no", branch_no) { SqlDbType = SqlDbType.VarChar });

            // FirstOrDefault turns an empty result into 0, so total is 1 when a row exists and 0
            // when none does.
            int total = _dbContext.SqlQuery<int>(sql,CommandType.Text,paramList.ToArray()).FirstOrDefault();
            return total > 0;
        }
    }
}
