/*
 * Holds one promotion rule as text. The condition and result are stored as strings and not parsed,
 * so their format is fixed only by the code that writes and reads them. The plan master carries
 * fields of the same names, so a rule's values can be copied onto a plan.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// Serializable, and its fields are only strings and one DateTime, so each can be written out.
    /// </summary>
    [Serializable()]
    public class t_pub_plan_rule
    {
        /// <summary>
        /// The empty constructor leaves every string null and time_stamp at DateTime.MinValue.
        /// </summary>
        public t_pub_plan_rule()
        {
        }
        private string _rule_no;
        public string rule_no
        {
            get
            {
                return _rule_no;
            }
            set
            {
                _rule_no = value;
            }
        }
        private string _range_flag;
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
        private string _rule_describe;
        public string rule_describe
        {
            get
            {
                return _rule_describe;
            }
            set
            {
                _rule_describe = value;
            }
        }
        private string _rule_condition;
        public string rule_condition
        {
            get
            {
                return _rule_condition;
            }
            set
            {
                _rule_condition = value;
            }
        }
        private string _rule_result;
        public string rule_result
        {
            get
            {
                return _rule_result;
            }
            set
            {
                _rule_result = value;
            }
        }
        private string _plu_flag;
        public string plu_flag
        {
            get
            {
                return _plu_flag;
            }
            set
            {
                _plu_flag = value;
            }
        }
        private DateTime _time_stamp;
        public DateTime time_stamp
        {
            get
            {
                return _time_stamp;
            }
            set
            {
                _time_stamp = value;
            }
        }
    }
}
