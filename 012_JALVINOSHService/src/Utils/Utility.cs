/*
 * Extension helpers that snap a DateTime to the first or last second of its day, and that build
 * the value list of a SQL IN clause from strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JALVINO.SH.Service.Utils
{
    public static class Utility
    {
        /// <summary>
        /// 取日期的开始时间（00:00:00）
        /// </summary>
        public static DateTime ToBeginDate(this DateTime dt)
        {
            // Round-trips through text, so the time part and fractional seconds are dropped;
            // ToEndDate likewise yields 23:59:59 with no milliseconds.
            return DateTime.Parse(dt.ToString("yyyy-MM-dd 00:00:00"));
        }

        /// <summary>
        /// 取日期的结束时间（23:59:59）
        /// </summary>
        public static DateTime ToEndDate(this DateTime dt)
        {
            return DateTime.Parse(dt.ToString("yyyy-MM-dd 23:59:59"));
        }

        /// <summary>
        /// 将字符串列表转换为SQL IN条件格式
        /// </summary>
        public static string stringToSQLInFormat(List<string> strOld)
        {
            // Example: ["A", " b'c ", ""] gives 'A','b''c'. Items are trimmed and their single
            // quotes doubled, empty strings are skipped and the trailing comma is removed; an
            // empty list gives an empty string. Length is checked before trimming, so an all-space
            // item becomes ''.
            StringBuilder sb = new StringBuilder();
            foreach (string item in strOld)
            {
                if (item.Length > 0)
                    sb.AppendFormat("'{0}',", item.Trim().Replace("'", "''"));
            }
            return sb.ToString().TrimEnd(',');
        }
    }
}
