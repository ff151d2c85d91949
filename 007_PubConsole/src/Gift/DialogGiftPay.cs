/*
 * Plain data holders with no logic: GroupAmt pairs an item with two decimal amounts, and
 * GiftPayGroup links a gift certificate number to its related gift records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Timers;
using System.Windows.Forms;
using System.Threading;
using Timer = System.Timers.Timer;
using System.Windows.Forms.Design;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace PubConsole.Gift
{
    public class GroupAmt
    {

        public string item { get; set; }
        public decimal total { get; set; }
        public decimal itemAmt { get; set; }

    }

    /// <summary>
    /// listGift is a public field rather than a property and is null until a caller assigns a list.
    /// </summary>
    public class GiftPayGroup
    {
        /// <summary>
        /// 赠送券号
        /// </summary>
        public string giftcert_id { get; set; }

        /// <summary>
        /// 关联赠送券
        /// </summary>
        public List<G_giftInfo> listGift;
    }
}
