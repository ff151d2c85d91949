/*
 * Passes licence-session requests to JalviNoLicense. One call lists the user accounts checked in
 * under the branch licence, and another forces a given operator at a given branch offline. Any
 * exception is logged and returned as a failed response carrying its message.
 */
using CSock.Dependency;
using JALVINO.SH.Service.License;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using EVMETOR.SH.Trans.Contracts.Socket.Config;
using System;
using System.Collections.Generic;

namespace JALVINO.SH.Service.Socket.Configure
{
    [SockService]
    public class BranchLincenseService : SocketServiceBase, IBranchLincenseService
    {
        /// <summary>
        /// 查询门店授权使用用户账号
        /// </summary>
        /// <param name="requestPar"></param>
        /// <returns></returns>
        public CodeResponseDTO<List<BranchLicenseUserAccount>> QueryCheckinList(SocketQueryParameter requestPar)
        {
            try
            {
                JalviNoLicense licenseMgr = new License.JalviNoLicense();
                // requestPar is not read. The licence manager is always queried with two empty
                // strings.
                return licenseMgr.QueryCheckinList("", "");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new CodeResponseDTO<List<BranchLicenseUserAccount>>() { success = false, message = ex.Message };
            }

        }
        /// <summary>
        /// 强制门店授权用户下线
        /// </summary>
        /// <param name="outOperId"></param>
        /// <param name="outBranchNo"></param>
        /// <returns></returns>
        public BaseResponseDTO ForceLogoutSoft(string outOperId, string outBranchNo)
        {
            try
            {
                JalviNoLicense licenseMgr = new License.JalviNoLicense();
                // Both identifiers are passed unchanged, and the licence manager's response is
                // returned as is.
                return licenseMgr.ForceRejectLicenseUser(outOperId, outBranchNo);

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On error a CodeResponseDTO is built, which is returned here through its
                // BaseResponseDTO type with success false.
                return new CodeResponseDTO<List<BranchLicenseUserAccount>>() { success = false, message = ex.Message };
            }
        }
    }
}
