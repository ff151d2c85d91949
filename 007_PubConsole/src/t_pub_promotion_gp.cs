/*
 * Groups a list of plan records under one plan number and one group number for a combined
 * promotion.
 */
using System.Collections.Generic;

namespace PubConsole
{
    public class t_pub_promotion_gp//组合促销
    {
        private string _plan_no = string.Empty;
        private string _ex_group_no = string.Empty;
        /// <summary>
        /// The list is created with the instance, so callers can add plans at once. The setter can
        /// still replace it with null.
        /// </summary>
        private List<t_pub_plan_master> _lstPromoteItem = new List<t_pub_plan_master>();
        public string Plan_No
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }

        public string Ex_Group_No
        {
            get { return _ex_group_no; }
            set { _ex_group_no = value; }
        }

        public List<t_pub_plan_master> LstPromoteItem
        {
            get { return _lstPromoteItem; }
            set { _lstPromoteItem = value; }
        }
    }
}
