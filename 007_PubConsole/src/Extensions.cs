/*
 * Extension methods for conversions: object and IConvertible values to other runtime types,
 * nullable default checks, a test for user-defined types, attribute lookup, time-stamped GUIDs,
 * byte arrays to and from base 2 or base 16 strings, MD5 hex digests, half-width and full-width
 * mapping, Chinese uppercase wording of money amounts and a CJK character test. The methods keep
 * no state. Within the class, the two-argument TryConvert delegates to its culture overload, and
 * ToString and ToByteArray dispatch to private helpers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;


namespace PubConsole
{
    public static class Extensions
    {
        #region Object extensions

        /// <summary>
        /// Converts with CultureInfo.CurrentCulture, so number and date parsing follows the
        /// thread's current culture.
        /// </summary>
        public static object TryConvert(this object srcValue, Type destinationType)
        {
            var copyToValue = TryConvert(srcValue, destinationType, CultureInfo.CurrentCulture);
            return copyToValue;
        }
        /// <summary>
        /// Tries in order: null returns null, an identical type returns the value, then the
        /// destination's TypeConverter, the source's TypeConverter, enum handling, Nullable&lt;&gt;
        /// unwrapping, DBNull to zero, and finally Convert.ChangeType. A value no step handles that
        /// is already assignable, such as a string to object, comes back unchanged. "5" to int
        /// succeeds at the first converter check through Int32Converter.
        /// </summary>
        public static object TryConvert(this object srcValue, Type destinationType, CultureInfo culture)
        {
            //来源属性为空时，目标属性可以赋Null值，直接返回null
            if (srcValue == null)
            {
                return null;
            }

            Type srcType = srcValue.GetType();

            //来源类型与目标类型一致时，直接返回
            if (srcType == destinationType)
            {
                return srcValue;
            }

            //通过类型转换器进行类型转换
            TypeConverter destconv = TypeDescriptor.GetConverter(destinationType);
            TypeConverter srcConv = TypeDescriptor.GetConverter(srcType);

            //CanConvertTo和CanConvertFrom的判断很重要，对于Decimal类型在下面这种情况只能用srcConv.CanConvertTo
            //时间类型也如是
            if (destconv != null && destconv.CanConvertFrom(srcType))
            {
                var copyValue = destconv.ConvertFrom(null, culture, srcValue);
                return copyValue;
            }
            else if (srcConv != null && srcConv.CanConvertTo(destinationType))
            {
                var copyValue = srcConv.ConvertTo(null, culture, srcValue, destinationType);
                return copyValue;
            }

            //枚举类型进行转换
            if (destinationType.IsEnum)
            {
                if (srcValue is string)
                {
                    var copyValue = Enum.Parse(destinationType, srcValue.ToString());
                    return copyValue;
                }

                // Enum.ToObject accepts numbers with no named member, so 99 yields an enum value
                // of 99 instead of throwing.
                if (srcValue is int)
                {
                    var copyValue = Enum.ToObject(destinationType, (int)srcValue);
                    return copyValue;
                }
            }

            //目标类型
            if (!destinationType.IsAssignableFrom(srcType))
            {
                //目标类型为Nullable类型
                if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (Convert.IsDBNull(srcValue))
                    {
                        return null;
                    }

                    //获取Nullable<>的参数类型，对于Nullable<int>，取得int类型
                    destinationType = destinationType.GetGenericArguments()[0];
                    destconv = TypeDescriptor.GetConverter(destinationType);
                    if (destconv != null && destconv.CanConvertFrom(srcType))
                    {
                        var copyValue = destconv.ConvertFrom(null, culture, srcValue);
                        return copyValue;
                    }
                    else if (srcConv != null && srcConv.CanConvertTo(destinationType))
                    {
                        var copyValue = srcConv.ConvertTo(null, culture, srcValue, destinationType);
                        return copyValue;
                    }
                }

                // DBNull for a non-nullable value type becomes zero converted to that type. A type
                // that Int32 cannot convert into, such as DateTime, throws InvalidCastException.
                if (destinationType.IsValueType && Convert.IsDBNull(srcValue))
                {
                    var copyValue = Convert.ChangeType(0, destinationType);
                    return copyValue;
                }

                {
                    // Needs an IConvertible source. Without one, or when text does not parse or a
                    // number overflows, ChangeType throws rather than returning a fallback.
                    var copyValue = Convert.ChangeType(srcValue, destinationType);
                    return copyValue;
                }
            }

            return srcValue;
        }
        /// <summary>
        /// Null gives default(T). For Nullable&lt;U&gt; the value is converted to U and the boxed
        /// result unboxes into T, so "12".TryConvert&lt;int?&gt;() returns 12. Any other generic T
        /// throws InvalidCastException.
        /// </summary>
        public static T TryConvert<T>(this IConvertible convertibleValue)
        {
            if (convertibleValue == null)
            {
                return default(T);
            }

            if (!typeof(T).IsGenericType)
            {
                return (T)Convert.ChangeType(convertibleValue, typeof(T));
            }
            else
            {
                Type genericTypeDefinition = typeof(T).GetGenericTypeDefinition();
                if (genericTypeDefinition == typeof(Nullable<>))
                {
                    return (T)Convert.ChangeType(convertibleValue, Nullable.GetUnderlyingType(typeof(T)));
                }
            }

            throw new InvalidCastException(
                string.Format("Invalid cast from type \"{0}\" to type \"{1}\".",
                    convertibleValue.GetType().FullName, typeof(T).FullName)
            );
        }
        #endregion

        #region Nullable Numeric 扩展操作

        /// <summary>
        /// 可空类型是否为Null或者值类型默认值
        /// </summary>
        public static bool IsNullOrDefault<T>(this Nullable<T> value) where T : struct
        {
            // GetValueOrDefault maps null to default(T), so (int?)null and 0 both give true, while
            // 5 gives false.
            return default(T).Equals(value.GetValueOrDefault());
        }
        #endregion

        #region Type 扩展操作
        /// <summary>
        /// 是否是自定义类型
        /// </summary>
        public static bool IsCustomType(this Type type)
        {
            // TypeCode.Object already excludes string, DateTime, decimal, DBNull and enums, since
            // an enum reports its underlying integer's code. Guid needs its own check because its
            // code is Object. Every generic type, Nullable<T> included, is rejected. Arrays and
            // ordinary classes or structs return true.
            return type.IsPrimitive == false &&
                   type != typeof(object) &&
                   type != typeof(Guid) &&
                   Type.GetTypeCode(type) == TypeCode.Object &&
                   !type.IsGenericType;
        }
        #endregion

        #region MemberInfo 扩展方法
        /// <summary>
        /// 获取类型成员的指定自定义特性
        /// </summary>
       
        public static T GetCustomAttribute<T>(this MemberInfo member, bool inherit, bool throwExceptionOnUndefined = false) where T : Attribute
        {
            T attr = default(T);

            // When several attributes are applied, only the first one returned by reflection is
            // used. With no match the result is null unless throwExceptionOnUndefined is set.
            var arr = member.GetCustomAttributes(typeof(T), inherit);
            if (arr.Length == 0)
            {
                if (throwExceptionOnUndefined)
                {
                    throw new ArgumentException(string.Format("类型{0}的成员:{1}上没有找到名称为:{2}的标记"
                        , member.DeclaringType.FullName, member.Name, typeof(T).FullName));
                }
                else
                {
                    return default(T);
                }
            }

            attr = arr[0] as T;
            if (attr == null && throwExceptionOnUndefined)
            {
                throw new ArgumentException(string.Format("类型{0}的成员:{1}上没有找到名称为:{2}的标记"
                , member.DeclaringType.FullName, member.Name, typeof(T).FullName));
            }
            return attr;
        }
        #endregion

        #region Guid 扩展操作
        /// <summary>
        /// Returns a GUID whose last six bytes encode the current local date and time, so later
        /// values compare larger in those bytes. Guid.Empty is first replaced by a random GUID; any
        /// other input keeps its first ten bytes.
        /// </summary>
        public static Guid SequentialGUID(this Guid guid)
        {
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
            }

            byte[] bytes = guid.ToByteArray();
            DateTime time = new DateTime(1900, 1, 1);
            DateTime now = DateTime.Now;
            TimeSpan span = new TimeSpan(now.Ticks - time.Ticks);
            TimeSpan timeOfDay = now.TimeOfDay;
            byte[] dayBytes = BitConverter.GetBytes(span.Days);
            // Time of day in units of about 1/300 second: 10 seconds after midnight is 10000 /
            // 3.333333 = 3000.
            byte[] msecsBytes = BitConverter.GetBytes((long)(timeOfDay.TotalMilliseconds / 3.333333));
            // On little-endian hosts, reversing puts the most significant byte first. The copies
            // below then take the low two day bytes and the low four time bytes in big-endian
            // order, so 3000 is stored as 00 00 0B B8 in the last four bytes.
            Array.Reverse(dayBytes);
            Array.Reverse(msecsBytes);
            Array.Copy(dayBytes, dayBytes.Length - 2, bytes, bytes.Length - 6, 2);
            Array.Copy(msecsBytes, msecsBytes.Length - 4, bytes, bytes.Length - 4, 4);
            return new Guid(bytes);
        }
        #endregion

        #region byte array 扩展方法

        // 二进制字符串与字节数组比较不直观
        // 因为一个字节是8位，这里就把二进制转为八进制，或者采用十六进制
        public static String ToString(this byte[] byteArray, int toBase = 16)
        {
            if (byteArray == null || byteArray.Length == 0)
            {
                return string.Empty;
            }
            switch (toBase)
            {
                case 2:
                    return ByteArrayToBinaryString(byteArray);
                case 16:
                    return ByteArrayToHexStr(byteArray);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null or empty text and unsupported bases give null rather than an empty array. Malformed
        /// text throws from the helpers.
        /// </summary>
        public static byte[] ToByteArray(this String value, int fromBase = 16)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            switch (fromBase)
            {
                case 2:
                    return BinaryStringToByteArray(value);
                case 16:
                    return HexStrToByteArray(value);
                default:
                    return null;
            }
        }
        /// <summary>
        /// 把字节数组转换为二进制字符串
        /// </summary>
        private static string ByteArrayToBinaryString(byte[] byteArray)
        {
            // Eight characters per byte, each left-padded with zeros: {5, 255} becomes
            // "0000010111111111".
            var int32Size = byteArray.Length * 8;
            StringBuilder strBuilder = new StringBuilder(int32Size);
            for (int i = 0; i < byteArray.Length; i++)
            {
                strBuilder.Append(byte2BinString(byteArray[i]));
            }
            return strBuilder.ToString();
        }
        private static string byte2BinString(byte b)
        {
            return Convert.ToString(b, 2).PadLeft(8, '0');
        }
        /// <summary>
        /// 二进制字符串转字节数组
        /// </summary>
        ///<param name="binaryString"> 8个的倍数个数批二进制字符串</param>
        private static byte[] BinaryStringToByteArray(string binaryString)
        {
            // Spaces are removed before the length check, so "0000 0101" is accepted as one byte.
            // Characters other than 0 and 1 make Convert.ToByte throw FormatException.
            binaryString = binaryString.Replace(" ", "");
            if (binaryString.Length % 8 != 0)
            {
                throw new ArgumentException("二进制字符串长度不对");
            }
            byte[] result = new byte[binaryString.Length / 8];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(binaryString.Substring(i * 8, 8).Trim(), 2);
            }
            return result;
        }

        /// <summary>
        /// 把字节数组转换为十六进制字符串
        /// </summary>
        private static string ByteArrayToHexStr(byte[] byteArray)
        {
            int int32Size = byteArray.Length * 2;
            StringBuilder strBuilder = new StringBuilder(int32Size);
            if (byteArray != null)
            {
                for (int i = 0; i < byteArray.Length; i++)
                {
                    // X2 gives two uppercase digits per byte: {10, 255} becomes "0AFF".
                    strBuilder.Append(byteArray[i].ToString("X2"));
                }
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// 十六进制字符串转字节数组
        /// </summary>
        private static byte[] HexStrToByteArray(string hexString)
        {
            // Spaces are removed first, so "0A FF" gives {10, 255}, and lowercase digits are
            // accepted. An odd length after removal throws ArgumentException; non-hex characters
            // throw FormatException.
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("十六进制字符串长度不对");
            }
            byte[] hexbyteArray = new byte[hexString.Length / 2];
            for (int i = 0; i < hexbyteArray.Length; i++)
            {
                hexbyteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            }
            return hexbyteArray;
        }

        #endregion

        /// <summary>
        /// Creates a TChild and copies into it every public readable and writable property visible
        /// on TParent. Properties only TChild has keep their defaults, and reference-typed values
        /// are shared, not cloned. Both type arguments must be named because TChild cannot be
        /// inferred.
        /// </summary>
        public static TChild AutoCopy<TParent, TChild>(this TParent parent)
            where TChild : TParent, new()
        {
            var child = new TChild();
            var ParentType = typeof(TParent);

            var Propertys = ParentType.GetProperties();
            foreach (var pi in Propertys)
            {
                if (pi != null && pi.CanRead && pi.CanWrite)
                {
                    pi.SetValue(child, pi.GetValue(parent, null), null);
                }
            }
            return child;
        }


        #region MD5
        /// <summary>
        /// 返回该字符串MD5值
        /// </summary>
        /// <returns></returns>
        public static String MD5(this String text)
        {
            // Hashes the UTF-8 bytes and returns 32 uppercase hex characters. Null text throws
            // from GetBytes.
            using (var md5 = new MD5CryptoServiceProvider())
            {
                byte[] buffer = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < buffer.Length; i++)
                {
                    sb.AppendFormat("{0:X2}", buffer[i]);
                }
                return sb.ToString();
            }
        }
        #endregion

        #region 转换为全角
        /// <summary>
        /// 转换为全角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToSBC(this string input)
        {
            // 半角转全角：
            char[] c = input.ToCharArray();
            // Space (32) becomes the ideographic space 12288. Printable ASCII 33 to 126 shifts up
            // by 65248 into the full-width block, so 'A' (65) becomes 65313. Every other character
            // is kept, and null input throws.
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                    continue;
                }
                if (c[i] > 32 && c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        } 
        #endregion

        #region 转换为半角
        /// <summary> 
        /// 转为半角的字符串 
        /// </summary> 
        /// <param name="input">输入</param> 
        /// <returns>转换后的字符串</returns> 
        public static string ToDBC(this string input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Inverse of ToSBC: 12288 becomes a space, and 65281 to 65374 shift down by 65248
                // to 33 to 126.
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        } 
        #endregion

        #region 小写字母转为成大写的汉字
        /// <summary> 
        /// 转换为人民币大小金额 
        /// </summary> 
        /// <param name="amount">金额</param> 
        /// <returns>返回大写形式</returns> 
        public static string ToChineseUpperNumber(this decimal amount)
        {
            string sign = "";    //符号 
            string s = "";    //返回的转换后字符串 
            if (amount < 0)
            {
                sign = "负";
                amount = Math.Abs(amount);
            }
            string num = "零壹贰叁肆伍陆柒捌玖";            //0-9所对应的汉字 
            string wei = "万仟佰拾亿仟佰拾万仟佰拾元角分";    //数字位所对应的汉字 
            string str = "";                               //从原num值中取出的值 
            string ch1 = "";                               //数字的汉语读法 
            string ch2 = "";                               //数字位的汉字读法 
            int nzero = 0;                                 //用来计算连续的零值的个数 
            int i;  //循环变量 
            // Rounds away from zero to cents before scaling, so 200.555 becomes 200.56 and the
            // digit string "20056". Amounts whose cent count exceeds the long range throw
            // OverflowException at the cast below.
            amount = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero); //四舍五入保留两位小数 
            str = ((long)(amount * 100)).ToString();            //将数字乘以100并转换成字符串形式 
            int len = str.Length;                           //找出最高位 
            // Sixteen digits or more, meaning amounts of 10^13 or above, return the overflow text
            // instead of wording.
            if (len > 15)            //如果位数大于15，则返回"溢出" 
                return "溢出";
            // Right-aligns the 15 unit characters to the digits, one unit per digit. For "20055",
            // Substring(10) leaves "佰拾元角分".
            wei = wei.Substring(15 - len);                  //取出对应位数的str的值。如：200.55,返回的是"拾元角分" 
            for (i = 0; i < len; i++)
            {
                string tmp = "";
                tmp = str.Substring(i, 1);
                int _x = Convert.ToInt32(tmp);
                // i runs from the most significant digit. len-3 is the 元 digit, and len-7, len-11
                // and len-15 fall on 万, 亿 and the top 万. These positions take the branch below so
                // their unit can appear even for a zero digit.
                if (i != (len - 3) && i != (len - 7) && i != (len - 11) && i != (len - 15))
                {
                    if (tmp == "0")            //取出的数字为0时，则数字位为空、数字为空 
                    {
                        ch1 = "";
                        ch2 = "";
                        // nzero counts the zeros skipped since the last written digit, so the next
                        // non-zero digit gets a single 零 in front.
                        nzero++;
                    }
                    else
                    {
                        if (tmp != "0" && nzero != 0)        //取出的数字不为0且连续取地数字为0时 
                        {
                            ch1 = "零" + num.Substring(_x, 1);
                            ch2 = wei.Substring(i, 1);
                            nzero = 0;
                        }
                        else                               //数字不为0且不存在0或只有一个0时 
                        {
                            ch1 = num.Substring(_x, 1);
                            ch2 = wei.Substring(i, 1);
                            nzero = 0;
                        }
                    }
                }
                else  //或取数字位"万,"、"亿,"、"万亿,"、"元,"时 
                {
                    if (tmp != "0" && nzero != 0)           //数字不为0且已经取过的数字为0时 
                    {
                        ch1 = "零" + num.Substring(_x, 1);
                        ch2 = wei.Substring(i, 1);
                        nzero = 0;
                    }
                    else if (tmp != "0" && nzero == 0)      //数字不为0且没取出过数字为0时 
                    {
                        ch1 = num.Substring(_x, 1);
                        ch2 = wei.Substring(i, 1);
                        nzero = 0;
                    }
                    else if (tmp == "0" && nzero >= 3)     //取出的数字为且且已经取出的零的个数大于等于3时 
                    {
                        ch1 = "";
                        ch2 = "";
                        nzero++;
                    }
                    else if (len >= 11)                    //取出的数字为且且已经取出的零的个数小于三个但这一位数是万位、亿位等的时候 
                    {
                        ch1 = "";
                        nzero++;
                    }
                    else                                  //其它情况 
                    {
                        ch1 = "";
                        ch2 = wei.Substring(i, 1);
                        nzero++;
                    }
                }
                // At the 亿 and 元 positions the unit is written even when the digit was zero, so
                // 100.00 gives "壹佰元整".
                if (i == len - 11 || i == len - 3)        //万位、亿位等数字 
                {
                    ch2 = wei.Substring(i, 1);
                }
                s = s + ch1 + ch2;

                // Only the last (分) digit is checked. 1.50 gives "壹元伍角整", while 200.55 traces to
                // "贰佰元零伍角伍分".
                if (i == len - 1 && tmp == "0")           //最后一位（分）为0时，加上"整" 
                {

                    s = s + '整';
                }
            }
            // Zero, including amounts that round to zero such as 0.004, replaces whatever the loop
            // built. The sign prefix is kept, so -0.004 gives "负零元整".
            if (amount == 0)
            {
                s = "零元整";
            }
            return sign + s;
        } 
        #endregion

        #region 判断传入的字符串是否含有中文
        /// <summary> 
        /// 判断传入的字符串是否含有中文 
        /// </summary> 
         public static bool ContainsChinese(this string text)
         {
             // Matches any single character from U+4E00 to U+9FBB. CJK characters outside this
             // range are not detected, and null text throws ArgumentNullException.
             return System.Text.RegularExpressions.Regex.IsMatch(text, "[\\u4e00-\\u9fbb]");
         } 
        #endregion


    }
}
