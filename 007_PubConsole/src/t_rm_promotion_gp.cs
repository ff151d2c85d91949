/*
 * Two plain data holders for promotion plans: t_rm_promotion_gp carries a plan number, a group
 * number, a check flag, a list of strings and a list of t_rm_plan_master records, while
 * t_rm_promotion_dm carries a plan number, a range flag, a list of t_rm_plan_master records and a
 * quantity/discount table. Neither runs logic beyond its constructor; callers fill and read the
 * members.
 */
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    public class t_rm_promotion_gp
    {
        private string _plan_no = string.Empty;
        private string _ex_group_no = string.Empty;
        /// <summary>
        /// Defaults to true, so readers see true until a caller sets it to false.
        /// </summary>
        private bool _needCheck = true;
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to or enumerate them at
        /// once; the setters accept any list, null included, and replace the instance outright.
        /// </summary>
        private List<string> _lstSameItemGp = new List<string>();
        private List<t_rm_plan_master> _lstPromoteItem = new List<t_rm_plan_master>();

        public string Plan_No
        {
            get
            {
                return _plan_no;
            }
            set
            {
                _plan_no = value;
            }
        }

        public string Ex_Group_No
        {
            get
            {
                return _ex_group_no;
            }
            set
            {
                _ex_group_no = value;
            }
        }

        public bool NeedCheck
        {
            get
            {
                return _needCheck;
            }
            set
            {
                _needCheck = value;
            }
        }

        public List<string> LstSameItemGp
        {
            get
            {
                return _lstSameItemGp;
            }
            set
            {
                _lstSameItemGp = value;
            }
        }

        public List<t_rm_plan_master> LstPromoteItem
        {
            get
            {
                return _lstPromoteItem;
            }
            set
            {
                _lstPromoteItem = value;
            }
        }
    }


    public class t_rm_promotion_dm
    {
        /// <summary>
        /// Both strings start empty rather than null.
        /// </summary>
        string _plan_no = string.Empty;

        string _range_flag = string.Empty;

        /// <summary>
        /// Creates both collection members so a new instance never hands out null for ListRange or
        /// DtCond unless a caller later assigns null through the public setters.
        /// </summary>
        public t_rm_promotion_dm()
        {
            ListRange = new List<t_rm_plan_master>();
            DtCond = new System.Data.DataTable();
            // DtCond gets a fixed schema of two decimal columns; a value that cannot convert to
            // decimal in either column fails when the row field is set.
            DtCond.Columns.Add("qty", typeof(decimal));
            DtCond.Columns.Add("dis", typeof(decimal));
        }

        public string Plan_No
        {
            get
            {
                return _plan_no;
            }
            set
            {
                _plan_no = value;
            }
        }

        public string range_flag
        {
            get
            {
                return _range_flag;
            }
            set
            {
                _range_flag = value;
            }
        }

        public List<t_rm_plan_master> ListRange { get; set; }

        public DataTable DtCond { get; set; }
    }
}
