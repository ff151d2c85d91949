/*
 * Checkpoint per table: the end timestamp bytes and end company number reached, and when the
 * record was updated.
 */
using System;

namespace JALVINO.SH.Service.DTO
{
    /// <summary>
    /// 数据传输断点记录
    /// </summary>
    public class TransferBreakpointDTO
    {
        public string com_table { get; set; }
        public byte[] end_timestamp { get; set; }
        public decimal end_cm_com_no { get; set; }
        public DateTime update_date { get; set; }
    }
}
