// The service's own protocol: the socket services head office invokes (Config).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace EVMETOR.SH.Trans.Contracts.Socket.Config
{
    public interface IBranchConfigureService
    {
        SyncConfigureDTO LoadSyncConfig();
        bool SaveSyncConfig(SyncConfigureDTO configureDTO);
        GridResponseDTO QueryBranchSyncLog(SocketQueryParameter queryParameter);
        BaseResponseDTO RegistAddinFunction(string funcCode, string registCode);
        bool SyncSettingAndRestartService(SyncGrayUpdateSettingDTO dto);
    }

    public interface IBranchLincenseService
    {
        CodeResponseDTO<List<BranchLicenseUserAccount>> QueryCheckinList(SocketQueryParameter requestPar);
        BaseResponseDTO ForceLogoutSoft(string outOperId, string outBranchNo);
    }
}
