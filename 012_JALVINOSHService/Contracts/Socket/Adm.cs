// The service's own protocol: the socket services head office invokes (Adm).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace EVMETOR.SH.Trans.Contracts.Socket.Adm
{
    public interface IPosConfService
    {
        string SetPosClientSetting(string[] types);
        string GetWaitUploadCount(List<DaysumSummary> list);
    }

    public interface IPosFlowService
    {
        bool CheckExistsNotUploadDaysum(string branch_no);
    }
}
