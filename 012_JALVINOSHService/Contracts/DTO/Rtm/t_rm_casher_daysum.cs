// The service's own protocol: a cashier day-end row as the JK app reads it (SELECT * FROM t_rm_casher_daysum).
using System;

namespace EVMETOR.SH.Trans.Contracts.DTO.Rtm
{
    public class t_rm_casher_daysum
    {
        public string branch_no { get; set; }
        public string casher_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string sale_way { get; set; }
        public string pay_way { get; set; }
        public string coin_no { get; set; }
        public decimal? pay_amt { get; set; }
        public decimal? real_amt { get; set; }
        public string other1 { get; set; }
    }
}
