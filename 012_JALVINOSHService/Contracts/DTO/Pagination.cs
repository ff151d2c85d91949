// The service's own protocol: a grouped, paged report query (run by DatabaseHelperExtension) and its
// conversion to the grid response.
using System.Collections.Generic;
using System.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;

namespace EVMETOR.SH.Trans.Contracts.DTO
{
    public class GroupedPaginationQueryModel
    {
        public string SelectSql { get; set; }
        public List<FakeParameter> Parameters { get; set; }
        public string[] GroupFields { get; set; }
        public List<string> SumFields { get; set; }
        /// <summary>排序字段</summary>
        public string Sort { get; set; }
        /// <summary>true: 升序</summary>
        public bool Order { get; set; }
        /// <summary>小计行排在组首</summary>
        public bool FirstGroupIndex { get; set; }
        public bool EnablePagination { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalRowCount { get; set; }
        public DataTable PageData { get; set; }
        public DataTable Subtotal { get; set; }

        public GridResponseDTO ToDataGridResponse()
        {
            return new GridResponseDTO
            {
                success = true,
                rows = PageData.ToObjectList("GroupedPaginationQuery"),
                total = TotalRowCount
            };
        }
    }
}

namespace EVMETOR.SH.Trans.Contracts.DTO.Sys
{
    /// <summary>分页参数(EasyUI)</summary>
    public class QueryPaginationModel
    {
        public int page { get; set; }
        public int rows { get; set; }
        public string sort { get; set; }
        public string order { get; set; }
    }
}
