// The service's own protocol: the socket services head office invokes (Prc).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace EVMETOR.SH.Trans.Contracts.Socket.Prc
{
    public interface IHotItemSaleService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
        GridResponseDTO MobileQuery(SocketQueryParameter requestPar);
    }

    public interface IRptGiftStatisticsService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLDMPromQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPayWayPromQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromBrandSaleSummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromClsSaleSummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromItemSaleSummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromProSaleSummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromSaleFlowQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOLPromTypeSaleSummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }
}
