/*
 * Internal conversion helpers that the Extensions class builds on. IsIn tests membership with the
 * default equality, and IsValuable treats null, DBNull and empty text as having no value.
 * TryConvert converts an object to a runtime type through the chain of TypeConverter, enum,
 * Nullable and Convert.ChangeType. TryConvert<T> handles IConvertible values and unwraps
 * Nullable<T>. None of them keeps any state, so they can be called in any order.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Jalvino.SQ10.Core
{
    /// <summary>
    /// 自动转化扩展方法
    /// </summary>
    internal static class JsonConvertExtension
    {
        #region 类型转化扩展
        /// <summary>
        /// 任意值序列中是否包含当前值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="thisValue"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Boolean IsIn<T>(this T thisValue, params T[] values)
        {
            // Uses EqualityComparer<T>.Default through Contains, so strings are compared with case
            // and reference types without an Equals override are compared by reference.
            return values.Contains(thisValue);
        }

        /// <summary>
        /// 不为null或者String.Empty
        /// </summary>
        /// <param name="thisValue"></param>
        /// <returns></returns>
        public static Boolean IsValuable(this Object thisValue)
        {
            // Only null, DBNull and values whose text is "" count as empty. The values " " and 0
            // both count as valuable.
            if (thisValue == null || thisValue == DBNull.Value)
            {
                return false;
            }
            return thisValue.ToString() != "";
        }

        /// <summary>
        /// Object尝试转化方法
        /// </summary>
        /// <param name="srcValue"></param>
        /// <param name="destinationType"></param>
        /// <param name="useDefaultIfFail"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static Object TryConvert(this Object srcValue, Type destinationType, Boolean useDefaultIfFail, CultureInfo culture)
        {
            // A null input gives null even for value-type destinations. A value already of the
            // destination type is returned unchanged before any converter is looked up.
            if (srcValue == null)
                return null;

            Type srcType = srcValue.GetType();

            if (srcType == destinationType)
                return srcValue;

            TypeConverter destTypeConverter = TypeDescriptor.GetConverter(destinationType);
            TypeConverter srcTypeConverter = TypeDescriptor.GetConverter(srcType);

            // The destination's converter wins whenever it accepts the source type. For example,
            // "7" to int? is handled by NullableConverter here and gives 7, before the Nullable
            // branch below is reached.
            if (destTypeConverter != null && destTypeConverter.CanConvertFrom(srcType))
            {
                if (destTypeConverter.IsValid(srcValue))
                    return destTypeConverter.ConvertFrom(srcValue);

                if (srcType == typeof(string) && destinationType == typeof(bool))
                    return bool.Parse(srcValue.ToString());
                // A value the converter accepts by type but rejects by content, such as "abc" for
                // int, stops here instead of falling through to Convert.ChangeType.
                if (useDefaultIfFail)
                    return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
                throw new InvalidCastException(string.Format("值:{0}不能从类型{1}转换为:{2}", srcValue.ToString(), srcType.FullName, destinationType.FullName));
            }
            else if (srcTypeConverter != null && srcTypeConverter.CanConvertTo(destinationType))
            {
                return srcTypeConverter.ConvertTo(null, culture, srcValue, destinationType);
            }
            else if (destinationType.IsEnum)
            {
                // Reached for sources neither converter handles, such as a boxed Int32. The value
                // 3 becomes the enum member whose value is 3, and enum values do not have to be
                // defined.
                if (srcValue is string)
                    return Enum.Parse(destinationType, (string)srcValue);
                else if (srcValue is Int32)
                    return Enum.ToObject(destinationType, (Int32)srcValue);
            }
            else if (destinationType.IsAssignableFrom(srcType))
            {
                return srcValue;
            }
            else if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // DBNull bound for a Nullable gives null. Any other value is converted to the
                // underlying type, so the caller receives that type boxed.
                if (Convert.IsDBNull(srcValue))
                {
                    return null;
                }
                else
                {
                    destinationType = destinationType.GetGenericArguments()[0];
                    destTypeConverter = TypeDescriptor.GetConverter(destinationType);
                    if (destTypeConverter != null && destTypeConverter.CanConvertFrom(srcType))
                    {
                        return destTypeConverter.ConvertFrom(null, culture, srcValue);
                    }
                    else if (srcTypeConverter != null && srcTypeConverter.CanConvertTo(destinationType))
                        return srcTypeConverter.ConvertTo(null, culture, srcValue, destinationType);
                }

            }
            else if (destinationType.IsArray && srcValue == DBNull.Value)
            {
                return null;
            }

            // Throws InvalidCastException when the value is not IConvertible, and FormatException
            // or OverflowException for text or numbers out of range.
            return Convert.ChangeType(srcValue, destinationType);
        }

        /// <summary>
        /// 尝试转化为数字的方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defDec"></param>
        /// <returns></returns>
        public static Decimal TryDecimal(this Object obj, Decimal defDec = 0)
        {
            // Currency signs ￥ and $ are removed before parsing with the current culture. For
            // example, "$3.5" gives 3.5 and "n/a" gives defDec.
            Decimal temp = 0m;
            if (obj != null && obj != DBNull.Value && !obj.Equals(string.Empty))
            {
                obj = obj.ToString().Replace("￥", "").Replace("$", "");
                if (Decimal.TryParse(obj.ToString(), out temp))
                    return temp;
            }
            return defDec;
        }

        /// <summary>
        /// From IConvertible对象to T类型转化方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="convertibleValue"></param>
        /// <returns></returns>
        public static T TryConvert<T>(this IConvertible convertibleValue)
        {
            // For a Nullable<U> target such as int?, the value is changed to U and then boxed, so
            // "9" gives 9. A generic target other than Nullable throws InvalidCastException.
            if (null == convertibleValue)
                return default(T);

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

            throw new InvalidCastException(string.Format("类型无法无法从: \"{0}\" 转换为: \"{1}\".", convertibleValue.GetType().FullName, typeof(T).FullName));
        }

        /// <summary>
        /// Object尝试转化为指定类型方法
        /// </summary>
        /// <param name="srcValue"></param>
        /// <param name="destinationType"></param>
        /// <param name="useDefaultIfFail"></param>
        /// <returns></returns>
        public static Object TryConvert(this Object srcValue, Type destinationType, Boolean useDefaultIfFail = true)
        {
            // The current culture is passed on. It only affects the branches that call ConvertTo,
            // or ConvertFrom with a culture.
            return srcValue.TryConvert(destinationType, useDefaultIfFail, CultureInfo.CurrentCulture);
        }
        #endregion
    }
}
