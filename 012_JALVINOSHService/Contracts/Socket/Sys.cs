// The service's own protocol: the socket services head office invokes (Sys).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace EVMETOR.SH.Trans.Contracts.Socket.Sys
{
    public interface IOperationLogService
    {
        GridResponseDTO QueryPosCashLog(Newtonsoft.Json.Linq.JObject data);
        GridResponseDTO QueryPosExceptionLog(Newtonsoft.Json.Linq.JObject data);
        GridResponseDTO QueryPosGrantLog(Newtonsoft.Json.Linq.JObject data);
    }
}
