/*
 * Lenient conversions that return 0 or an empty string instead of throwing on null, empty or
 * unparsable input, plus millisecond timestamp helpers and the reverse conversion to a formatted
 * local time string. TryConvertLong and GetDateTimeFromUnixTimestamp both go through TryParseLong,
 * so they share its zero-on-failure rule.
 */
using System;

namespace JALVINO.Mall.Service.Util
{
    /// <summary>
    /// 通用工具
    /// </summary>
    class UData
    {
        /// <summary>
        /// long类型尝试转化
        /// </summary>
        /// <param name="value">需要转化字符</param>
        /// <returns>转化结果</returns>
        public static long TryParseLong(string value)
        {
            if (value == null || value.Length == 0)
            {
                return 0;
            }

            long result = 0;
            // TryParse leaves 0 on failure, so "12a" or an out-of-range number returns 0, which
            // cannot be told apart from a real 0.
            long.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// 尝试转化为int类型
        /// </summary>
        /// <param name="value">原值</param>
        /// <returns>目标值</returns>
        public static int TryConvertInt(object value)
        {
            if (value == null)
            {
                return 0;
            }

            // A boxed int is returned directly; anything else goes through ToString, so 3L gives
            // "3" and then 3, while 2.5 gives "2.5", which fails and returns 0.
            if (value is int)
            {
                return Convert.ToInt32(value);
            }

            string str = value.ToString();
            int result = 0;
            int.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// 尝试转化为long类型
        /// </summary>
        /// <param name="value">原值</param>
        /// <returns>目标值</returns>
        public static long TryConvertLong(object value)
        {
            if (value == null)
            {
                return 0;
            }

            if (value is long)
            {
                return Convert.ToInt64(value);
            }

            string str = value.ToString();
            return TryParseLong(str);
        }

        /// <summary>
        /// 尝试转化为decimal类型
        /// </summary>
        /// <param name="value">原值</param>
        /// <returns>目标值</returns>
        public static decimal TryConvertDecimal(object value)
        {
            if (value == null)
            {
                return 0;
            }

            if (value is decimal)
            {
                return Convert.ToDecimal(value);
            }

            string str = value.ToString();
            decimal result = 0;
            // Parses using the current culture's number format.
            decimal.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// 尝试转化为字符窜
        /// </summary>
        /// <param name="value">原值</param>
        /// <returns>目标值</returns>
        public static string TryConvertString(object value)
        {
            // DBNull from data rows is treated like null; other values are trimmed, so "  a "
            // becomes "a".
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }

            return value.ToString().Trim();
        }

        /// <summary>
        /// 获取当前系统时间的 Unix格式时间戳
        /// </summary>
        /// <returns>时间戳</returns>
        public static long GetUnixTimestamp()
        {
            DateTime time = DateTime.Now.ToUniversalTime();
            // Whole milliseconds from the tick count minus a fixed offset; integer division drops
            // any sub-millisecond ticks.
            long timestamp = (time.Ticks / TimeSpan.TicksPerMillisecond) - 62135596800000;
            return timestamp;
        }

        /// <summary>
        /// 获取指定日期时间的 Unix格式时间戳
        /// </summary>
        /// <param name="time">指定的时间</param>
        /// <returns>时间戳</returns>
        public static long GetUnixTimestamp(DateTime time)
        {
            // A Utc value passes through unchanged, while Local and Unspecified values are
            // converted from local time.
            time = time.ToUniversalTime();
            long timestamp = (time.Ticks / TimeSpan.TicksPerMillisecond) - 62135596800000;
            return timestamp;
        }

        /// <summary>
        /// 通过时间戳获取时间字符串
        /// </summary>
        /// <param name="value">时间戳</param>
        /// <returns>时间字符串</returns>
        public static string GetDateTimeFromUnixTimestamp(string value)
        {
            long timestamp = TryParseLong(value);
            // Zero, negative or unparsable input gives an empty string rather than the 1970 start
            // date.
            if (timestamp <= 0)
            {
                return string.Empty;
            }

            // The milliseconds are added to the UTC 1970-01-01 start and the result is moved to
            // local time, so the text is in local time; for example, 1000 gives one second after
            // that start, shown in local time.
            DateTime dateTimeStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTimeStart = dateTimeStart.AddMilliseconds(timestamp).ToLocalTime();
            return dateTimeStart.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
