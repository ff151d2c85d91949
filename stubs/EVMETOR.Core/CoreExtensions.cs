// Stand-in for the EVMETOR.Core string extensions (outside library).
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.Core
{
    public static class StringExtensions
    {
        /// <summary>Converts the text to T, or gives def when it cannot.</summary>
        public static T TryConvert<T>(this string value, T def = default(T))
        {
            if (string.IsNullOrWhiteSpace(value)) return def;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                var converter = TypeDescriptor.GetConverter(type);
                return (T)converter.ConvertFromInvariantString(value.Trim());
            }
            catch
            {
                return def;
            }
        }

        /// <summary>Converts a value (number, text) to decimal, or gives def when it cannot.</summary>
        public static decimal TryDecimal(this object value, decimal def = 0)
        {
            if (value == null || value == DBNull.Value) return def;
            decimal d;
            return decimal.TryParse(value.ToString().Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : def;
        }

        public static bool IsInt(this string value)
        {
            int i;
            return int.TryParse(value, out i);
        }

        public static bool IsDateTime(this string value)
        {
            DateTime d;
            return DateTime.TryParse(value, out d);
        }

        /// <summary>True for "1", "true", "yes", "y", "on" (case ignored).</summary>
        public static bool IsTrue(this string value)
        {
            if (value == null) return false;
            switch (value.Trim().ToLowerInvariant())
            {
                case "1":
                case "true":
                case "yes":
                case "y":
                case "on":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>MD5 of the UTF-8 text as 32 lower-case hex digits.</summary>
        public static string MD5Hash(this string value)
        {
            using (var md5 = MD5.Create())
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")));
        }

        internal static string ToHex(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
