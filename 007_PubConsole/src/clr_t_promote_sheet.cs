/*
 * Carries only a Plan_no, the sheet row of a plan.
 */
namespace PubConsole
{
    public class clr_t_promote_sheet
    {
        public string Plan_no { get; set; }
    }
}
