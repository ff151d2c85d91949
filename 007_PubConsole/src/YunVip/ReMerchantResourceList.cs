/*
 * Response whose dataInfo lists resource trees, each ReMerchantResourceDTO nesting its own
 * children.
 */
using System.Collections.Generic;

namespace PubConsole.YunVip
{
    public class ReMerchantResourceList:ReVipDTOBase
    {
        public List<ReMerchantResourceDTO> dataInfo { get; set; }
    }
}
