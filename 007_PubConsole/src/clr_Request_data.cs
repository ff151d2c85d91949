/*
 * Bundles two identifying strings with three lists of promotion sheets, item details and branch
 * rows. The constructor creates the lists empty so callers can add to them at once; each row type
 * carries Plan_no as its shared field.
 */
using System;
using System.Collections.Generic;

namespace PubConsole
{
    [Serializable]
    public class clr_Request_data
    {
        public string Dongle_no { get; set; }
        public string Product_id { get; set; }

        public List<clr_t_promote_sheet> clr_t_promote_sheet;
        public List<clr_t_promote_item_detail> clr_t_promote_item_detail;
        public List<clr_t_bd_branch_info> clr_t_bd_branch_info;

        public clr_Request_data()
        {
            this.clr_t_promote_sheet = new List<clr_t_promote_sheet>();
            this.clr_t_promote_item_detail = new List<clr_t_promote_item_detail>();
            this.clr_t_bd_branch_info = new List<clr_t_bd_branch_info>();
        }
    }
}
