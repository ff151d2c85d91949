/*
 * Stores one link between a gift record and an item class. The gift is identified by its number,
 * flow and branch, alongside a numeric flow id. The class holds values only, with no logic.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// Serializable, and every field is a decimal or a string.
    /// </summary>
    [Serializable]
    public class t_rm_gift_item_cls //优惠券、电子钱包消费类别
    {
        public t_rm_gift_item_cls()
        {
        }

        /// <summary>
        /// flow_id is a decimal, not an int, and starts at zero. The strings start null because no
        /// field has an initializer.
        /// </summary>
        private decimal _flow_id;
        private string _gift_no;
        private string _gift_flow;
        private string _gift_branch;
        private string _item_clsno;

        public decimal flow_id
        {
            get
            {
                return _flow_id;
            }
            set
            {
                _flow_id = value;
            }
        }
        public string Gift_no
        {
            get
            {
                return _gift_no;
            }
            set
            {
                _gift_no = value;
            }
        }
        public string Gift_flow
        {
            get
            {
                return _gift_flow;
            }
            set
            {
                _gift_flow = value;
            }
        }
        public string Gift_branch
        {
            get
            {
                return _gift_branch;
            }
            set
            {
                _gift_branch = value;
            }
        }
        public string Item_clsno
        {
            get
            {
                return _item_clsno;
            }
            set
            {
                _item_clsno = value;
            }
        }

    }
}
