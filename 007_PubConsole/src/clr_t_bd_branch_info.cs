/*
 * Pairs a Plan_no with a branch_no, one row per branch.
 */
namespace PubConsole
{
    public class clr_t_bd_branch_info
    {
        public string Plan_no { get; set; }
        public string branch_no { get; set; }
    }
}
