// The service's own protocol: the socket services head office invokes (Rtm).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace EVMETOR.SH.Trans.Contracts.Socket.Rtm
{
    public interface IJKAppService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
        List<t_rm_casher_daysum> GetCasherDaysumForJK(SocketQueryParameter requestPar);
    }

    public interface IRptBranchCashDailySummaryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptBranchSaleAnalyzeByHourClsService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptBranchSaleAnalyzeByHourService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptBranchWxsfVipSaleService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCDKDailyShiftService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCashierCheckService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCashierDailyReportService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCustomerConsumeBranchDayService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCustomerConsumeBranchService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptCustomerConsumeClassService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptDeliveryQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptDepositQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptInvoiceQueryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptMemberBrandSaleSummeryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptMemberClsSaleSummeryService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptOperatorCheckService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptPOSCheckService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptPayFlowTradeService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptPayFlowNotTradeService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipCardPayflow1Service
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipCardPayflow2Service
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipPlusSaleDetailService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipPlusSaleItemDetailService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipPlusSaleItemSumService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipPlusSaleService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface IRptVipSaleItemflowService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface ISaleManBrandSaleCommissionService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface ISaleManClsSaleCommissionService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface ISaleManSaleCommissionService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface ISaleManSaleCommissionDetailsService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
    }

    public interface ISaleflowRptService
    {
        GridResponseDTO Query(SocketQueryParameter requestPar);
        EVMETOR.SH.Trans.Contracts.DTO.Rtm.PosPreviewDTO GetPosDetails(string flow_no);
    }
}
