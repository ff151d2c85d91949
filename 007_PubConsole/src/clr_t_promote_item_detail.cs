/*
 * Item row for a plan: Plan_no, Item_no and a decimal quantity.
 */
namespace PubConsole
{
    public class clr_t_promote_item_detail
    {
        public string Plan_no { get; set; }
        public string Item_no { get; set; }
        public decimal Item_qty { get; set; }
    }
}
