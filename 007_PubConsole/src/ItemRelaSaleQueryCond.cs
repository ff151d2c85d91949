/*
 * Holds query inputs for one item: branch strings and a length, a product id, and start and end
 * DateTime pairs for four weeks, last week, this week, last month and this month. All of them are
 * set by the caller with no checks.
 */
using System;

namespace PubConsole
{
    public class ItemRelaSaleQueryCond
    {
        public string ItemNo { get; set; }
        public string BranchList { get; set; }
        public string SaleBranch { get; set; }
        public int BranchLen { get; set; }
        public string ProductId { get; set; }

        public DateTime Dt4WeekStart { get; set; }
        public DateTime dt4WeekEnd { get; set; }
        public DateTime DtLastWeekStart { get; set; }
        public DateTime dtLastWeekEnd { get; set; }
        public DateTime DtThisWeekStart { get; set; }
        public DateTime dtThisWeekEnd { get; set; }
        public DateTime DtLastMonthStart { get; set; }
        public DateTime dtLastMonthEnd { get; set; }
        public DateTime DtThisMonthStart { get; set; }
        public DateTime dtThisMonthEnd { get; set; }
    }
}
