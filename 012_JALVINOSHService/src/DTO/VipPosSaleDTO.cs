/*
 * One item line of a POS sale. It carries item number, source and sale price, quantity and money,
 * sell way, in price, salesperson and counter.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    public class VipPosSaleDTO
    {
        public int com_no { get; set; }
        public string pos_no { get; set; }
        public int flow_id { get; set; }
        public string item_no { get; set; }
        public decimal source_price { get; set; }
        public decimal sale_price { get; set; }
        public decimal sale_qnty { get; set; }
        public decimal sale_money { get; set; }
        public string sell_way { get; set; }
        public string spec_flag { get; set; }
        public decimal pref_amt { get; set; }
        public decimal in_price { get; set; }
        public string chr_stan { get; set; }
        /// <summary>
        /// There are three sheet-number and discount pairs: spec_sheet_no with pref_amt, and the
        /// pr_ and ot_ prefixed pairs. Each pair is stored separately rather than summed.
        /// </summary>
        public string spec_sheet_no { get; set; }
        public string pr_spec_sheet_no { get; set; }
        public decimal pr_spec_pref_amt { get; set; }
        public string ot_spec_sheet_no { get; set; }
        public decimal ot_spec_pref_amt { get; set; }
        public string item_no_Fresh { get; set; }
        public string sale_man { get; set; }
        public string counter_no { get; set; }
        public string kz_flag { get; set; }
        /// <summary>
        /// update_date is nullable, unlike the numeric fields, which stay zero when a source omits
        /// them.
        /// </summary>
        public Nullable<System.DateTime> update_date { get; set; }
    }
}
