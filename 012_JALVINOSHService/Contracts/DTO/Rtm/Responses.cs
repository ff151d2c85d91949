// The service's own protocol with head office: responses of the socket report services.
using System;
using System.Collections.Generic;

namespace EVMETOR.SH.Trans.Contracts.DTO.Rtm
{
    public class BaseResponseDTO
    {
        public BaseResponseDTO()
        {
            success = true;
        }

        public bool success { get; set; }
        public string message { get; set; }
    }

    public class CodeResponseDTO<T> : BaseResponseDTO
    {
        public T data { get; set; }

        public void SetError(string msg)
        {
            success = false;
            message = msg;
        }
    }

    /// <summary>表格数据(EasyUI datagrid): rows, footer(合计行), total</summary>
    public class GridResponseDTO : BaseResponseDTO
    {
        public GridResponseDTO()
        {
            rows = new List<object>();
            footer = new List<object>();
        }

        public List<object> rows { get; set; }
        public List<object> footer { get; set; }
        public int total { get; set; }
    }

    /// <summary>报表行</summary>
    public class BaseReportDTO
    {
        public int level { get; set; }
    }

    /// <summary>报表合计</summary>
    public class ReportSumDTO
    {
        public ReportSumDTO()
        {
            rows = new List<BaseReportDTO>();
        }

        public List<BaseReportDTO> rows { get; set; }
        public int total { get; set; }
    }

    /// <summary>小票预览</summary>
    public class PosPreviewDTO
    {
        public PosPreviewDTO()
        {
            sale_items = new List<PosSaleItemDTO>();
            pay_items = new List<PosPayItemDTO>();
        }

        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_man { get; set; }
        public string sale_man { get; set; }
        public DateTime? sale_date { get; set; }
        public string resFlag { get; set; }
        public decimal pos_qty { get; set; }
        public decimal pos_amt { get; set; }
        public decimal discount_amt { get; set; }
        public List<PosSaleItemDTO> sale_items { get; set; }
        public List<PosPayItemDTO> pay_items { get; set; }
    }

    public class PosSaleItemDTO
    {
        public int flow_id { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public decimal sale_price { get; set; }
        public decimal sale_qty { get; set; }
        public decimal source_price { get; set; }
        public decimal sale_money { get; set; }
        public string sell_way { get; set; }
        public string sale_man { get; set; }
    }

    public class PosPayItemDTO
    {
        public int flow_id { get; set; }
        public string sell_way { get; set; }
        public string pay_card { get; set; }
        public decimal pay_money { get; set; }
        public string pay_way { get; set; }
        public string pay_way1 { get; set; }
    }

    /// <summary>同步配置</summary>
    public class SyncConfigureDTO
    {
        public int download_interval { get; set; }
        public int upload_interval { get; set; }
        public int flush_days_before { get; set; }
        public bool restart_service { get; set; }
    }

    public class SyncGrayUpdateSettingDTO
    {
        public string oneKeyUpdate { get; set; }
    }
}
