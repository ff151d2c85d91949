/*
 * Holds a step promotion's range plans and a table of step conditions, both built empty in the
 * constructor.
 */
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    public class t_pub_promotion_dm
    {
        private string _plan_no = string.Empty;
        private string _range_flag = string.Empty;
        public t_pub_promotion_dm()
        {
           ListRange=new List<t_pub_plan_master>();
           DtCond=new DataTable();
           // Both columns are typed decimal, so each row's values must convert to decimal and read
           // back as decimal. A row holds a qty with its matching dis.
           DtCond.Columns.Add("qty",typeof(decimal));
           DtCond.Columns.Add("dis", typeof(decimal));   
        }
        public string Plan_No
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }

        public string range_flag
        {
            get { return _range_flag; }
            set { _range_flag = value; }
        }

        public List<t_pub_plan_master> ListRange { get; set; }

        public DataTable DtCond { get; set; }
    }
}
