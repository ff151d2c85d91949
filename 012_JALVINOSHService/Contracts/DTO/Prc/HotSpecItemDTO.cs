// The service's own protocol: a related item the POS recommends (pr_get_rela_item / pr_get_vip_rela_item).
using System;

namespace EVMETOR.SH.Trans.Contracts.DTO.Prc
{
    public class HotSpecItemDTO
    {
        public string rela_item_no { get; set; }
        public string rela_item_name { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? spec_price { get; set; }
        public DateTime? spec_enddate { get; set; }
    }
}
