using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Jalvino.SQ10.Core
{
    /// <summary>
    /// 值转换: 读库或读JSON得到的对象转成字符串、数值、日期, 转不了时给默认值
    /// (PubConsole, ProLibrary 共用)
    /// </summary>
    public static class SISString
    {
        public static string Str2Str(this object obj)
        {
            return obj == null || obj == DBNull.Value ? "" : obj.ToString().Trim();
        }

        public static string TryStr(this object obj, string def = "")
        {
            return obj == null || obj == DBNull.Value ? def : obj.ToString();
        }

        public static decimal TryDec(this object obj, decimal def = 0)
        {
            decimal value;
            return decimal.TryParse(Str2Str(obj), out value) ? value : def;
        }

        public static int TryInt(this object obj, int def = 0)
        {
            decimal value;
            return TryWhole(obj, int.MinValue, int.MaxValue, out value) ? (int)value : def;
        }

        public static long TryLong(this object obj, long def = 0)
        {
            decimal value;
            return TryWhole(obj, long.MinValue, long.MaxValue, out value) ? (long)value : def;
        }

        public static short TryShort(this object obj, short def = 0)
        {
            decimal value;
            return TryWhole(obj, short.MinValue, short.MaxValue, out value) ? (short)value : def;
        }

        /// <summary>数值文本按 decimal 读 (如金额*100 得到的 "1234.00"), 在范围内才转; 转换时舍去小数部分</summary>
        private static bool TryWhole(object obj, decimal min, decimal max, out decimal value)
        {
            return decimal.TryParse(Str2Str(obj), NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out value)
                && value >= min && value <= max;
        }

        public static DateTime? TryDateTime(this object obj)
        {
            if (obj is DateTime) return (DateTime)obj;
            DateTime value;
            return DateTime.TryParse(Str2Str(obj), out value) ? value : (DateTime?)null;
        }

        public static DateTime TryDateTime(this object obj, DateTime def)
        {
            return TryDateTime(obj) ?? def;
        }

        public static string Right(this string str, int length)
        {
            if (str == null) return "";
            return str.Length <= length ? str : str.Substring(str.Length - length);
        }

        /// <summary>深拷贝(经JSON)</summary>
        public static T CopyType<T>(this T obj)
        {
            return obj == null ? obj : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        public static List<T> FindAll<T>(this IList<T> list, Predicate<T> match)
        {
            var result = new List<T>();
            foreach (T item in list)
                if (match(item)) result.Add(item);
            return result;
        }
    }

    /// <summary>值转换 (NorraNix, SHService 共用)</summary>
    public static class SIString
    {
        public static string TryStr(object obj, string def = "")
        {
            return SISString.TryStr(obj, def);
        }

        public static decimal TryDec(object obj, decimal def = 0)
        {
            return SISString.TryDec(obj, def);
        }

        public static int TryInt(object obj, int def = 0)
        {
            return SISString.TryInt(obj, def);
        }

        public static DateTime? TryDateTime(object obj)
        {
            return SISString.TryDateTime(obj);
        }

        public static DateTime TryDateTime(object obj, DateTime def)
        {
            return SISString.TryDateTime(obj, def);
        }

        /// <summary>截到最多 maxLength 个字符</summary>
        public static string GetString(string str, int maxLength)
        {
            if (str == null) return "";
            return str.Length <= maxLength ? str : str.Substring(0, maxLength);
        }
    }
}
