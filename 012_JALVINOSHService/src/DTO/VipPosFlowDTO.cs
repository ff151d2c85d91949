/*
 * Header of one POS sale flow that carries a member number. It holds company, POS, flow, branch,
 * operator, shift and voucher fields, several string flags, and two nullable times.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipPosFlowDTO
    {
        public int com_no { get; set; }
        public string pos_no { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string oper_id { get; set; }
        public string vip_no { get; set; }
        /// <summary>
        /// oper_date and uptime are both nullable, so either may be missing on a row while the
        /// other is set.
        /// </summary>
        public Nullable<System.DateTime> oper_date { get; set; }
        public string remote_flag { get; set; }
        public string shift_no { get; set; }
        public string com_flag { get; set; }
        public string posid { get; set; }
        public Nullable<System.DateTime> uptime { get; set; }
        public string voucher_no { get; set; }
        public string flowno_rand { get; set; }
        public string paysum_flag { get; set; }
        public string exchange_flag { get; set; }
        public string kz_no { get; set; }
        public string scs_flag { get; set; }
        public string points_flag { get; set; }
    }

}
