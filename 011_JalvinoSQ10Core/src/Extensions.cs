/*
 * Extension helpers shared across the client. They convert loosely typed values (DBNull, strings,
 * JSON tokens, boxed numbers) into typed results and map model lists into DataTables. They read
 * values out of JObjects, dictionaries or plain objects by key, serialize with a fixed date
 * format, and convert between DateTime and Unix-second timestamps. Much of the conversion goes
 * through Json.NET's JToken.FromObject and ToObject. The remainder passes through the
 * TypeConverter chain that TryConvertWithCore shares with JsonConvertExtension.TryConvert.
 * GetTableSchemaOfModel keeps a static cache of one column schema per model type, which
 * ToDataTable clones for each call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace Jalvino.SQ10.Core
{
    /// <summary>
    /// 扩展方法集
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Created lazily and keyed by the model type's FullName. It holds a template DataTable
        /// that has columns but never any rows, because callers only receive clones of it.
        /// </summary>
        static Hashtable _allModelTableSchema = null;

        /// <summary>
        /// Null and DBNull both become an empty string. Any other value is converted with ToString
        /// and then trimmed at both ends.
        /// </summary>
        public static string ToTrimStr(this object srcValue)
        {
            if (srcValue == null || DBNull.Value.Equals(srcValue))
                return string.Empty;
            return srcValue.ToString().Trim();
        }

        /// <summary>
        /// Object值尝试转化为指定类型方法
        /// </summary>
        /// <param name="srcValue"></param>
        /// <param name="destinationType"></param>
        /// <param name="useDefaultIfFail"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static Object TryConvertWithCore(this Object srcValue, Type destinationType, Boolean useDefaultIfFail, CultureInfo culture)
        {
            // The converters are tried in a fixed order: the destination's TypeConverter, then the
            // source's, then the enum, assignable, Nullable and array cases, and finally
            // Convert.ChangeType. For example, "12" to int is taken by Int32Converter and gives
            // 12, while "abc" fails IsValid and gives the default with useDefaultIfFail, else throws
            // InvalidCastException.
            if (srcValue == null)
                return null;

            Type srcType = srcValue.GetType();

            if (srcType == destinationType)
                return srcValue;
            TypeConverter destTypeConverter = TypeDescriptor.GetConverter(destinationType);
            TypeConverter srcTypeConverter = TypeDescriptor.GetConverter(srcType);

            if (destTypeConverter != null && destTypeConverter.CanConvertFrom(srcType))
            {
                if (destTypeConverter.IsValid(srcValue))
                    return destTypeConverter.ConvertFrom(srcValue);

                // A string that BooleanConverter rejects reaches bool.Parse, which throws
                // FormatException instead of the InvalidCastException below.
                if (srcType == typeof(string) && destinationType == typeof(bool))
                    return bool.Parse(srcValue.ToString());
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
                // This branch is reached only when neither converter handles the pair. Strings are
                // parsed by member name, and a boxed Int32 such as 2 becomes the member whose
                // value is 2. Other source types fall through to Convert.ChangeType.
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
                // DBNull to int? ends up here, because neither converter accepts DBNull, and it
                // gives null.
                if (Convert.IsDBNull(srcValue))
                {
                    return null;
                }
                else
                {
                    // Retries with the underlying type, so a value bound for a Nullable is
                    // converted to the underlying type. If neither converter fits, control falls
                    // through to Convert.ChangeType with that underlying type.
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

            // This is the last resort, and it throws when the source does not implement
            // IConvertible or cannot become the destination.
            return Convert.ChangeType(srcValue, destinationType);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Removes currency signs before parsing with the current culture. For example, "￥12.50"
        /// gives 12.50, while null, DBNull, "" or an unparseable text give defDec.
        /// </summary>
        public static Decimal TryDecimal(this object obj, Decimal defDec = 0)
        {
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
        /// 从IConvertible对象到T类型转化方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="convertibleValue"></param>
        /// <returns></returns>
        public static T TryConvertWithCore<T>(this IConvertible convertibleValue)
        {
            // A non-generic T goes straight to Convert.ChangeType. For Nullable<U> the value is
            // changed to U and then boxed into T, so "5" gives an int? of 5. Any other generic T
            // throws InvalidCastException.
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
        /// Object 尝试转化为指定类型方法
        /// </summary>
        /// <param name="srcValue"></param>
        /// <param name="destinationType"></param>
        /// <param name="useDefaultIfFail"></param>
        /// <returns></returns>
        public static Object TryConvertWithCore(this Object srcValue, Type destinationType, Boolean useDefaultIfFail = true)
        {
            // Delegates to JsonConvertExtension.TryConvert with the current culture.
            return srcValue.TryConvert(destinationType, useDefaultIfFail, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 将数据表转化为模型列表,返回一个模型结果列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static IList<T> ToList<T>(this DataTable table) where T : class, new()
        {
            // Builds the models by passing a DataTableReader over the table to
            // ObjectLinqConverter.
            IEnumerable<T> enumerable = ObjectLinqConverter.ToList<T>(table.CreateDataReader());

            return enumerable.ToList();
        }

        /// <summary>
        /// Returns true for non-generic types whose TypeCode is Object, apart from Object and Guid:
        /// classes, structs, and arrays of non-primitive elements, so string[] counts. Primitives,
        /// their arrays, string, DateTime, decimal, enums and every generic type such as
        /// List&lt;T&gt; or int? return false.
        /// </summary>
        public static Boolean IsCustomType(this Type type)
        {
            if (type.IsPrimitive)
            {
                return false;
            }

            if (type.IsArray && type.HasElementType && type.GetElementType().IsPrimitive)
            {
                return false;
            }

            if (type == typeof(Object) || type == typeof(Guid) || Type.GetTypeCode(type) != TypeCode.Object)
            {
                return false;
            }
            ;
            if (type.IsGenericType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将List集合转DataTable
        /// </summary>
        /// <param name="list">集合</param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(this IList<T> list)
        {
            // Each call starts from a fresh clone of the cached schema, so the rows of one call
            // never leak into another.
            if (list == null) return null;
            var schema = GetTableSchemaOfModel(typeof(T));
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var p in list)
            {
                var row = schema.NewRow();
                foreach (DataColumn column in schema.Columns)
                {
                    // Property names are matched to columns without regard to case. Two public
                    // properties whose names differ only in case make SingleOrDefault throw.
                    var _p = properties.Where(prop => prop.Name.Equals(column.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    if (_p != default(PropertyInfo))
                    {
                        var value = _p.GetValue(p, null);
                        // A null property value is stored as DBNull, since a DataRow cannot hold
                        // null.
                        row[_p.Name] = value == null ? DBNull.Value : value;
                    }
                }
                schema.Rows.Add(row);
            }
            return schema;
        }

        /// <summary>
        /// Builds one column per public instance property and skips generic properties other than
        /// Nullable&lt;&gt;, such as List&lt;string&gt;. A Nullable&lt;int&gt; property becomes an
        /// int column with AllowDBNull set to true.
        /// </summary>
        private static DataTable GetTableSchemaOfModel(this Type modelType)
        {
            DataTable schema = null;
            if (_allModelTableSchema == null) _allModelTableSchema = new Hashtable();
            var properties = modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (_allModelTableSchema.ContainsKey(modelType.FullName))
            {
                schema = _allModelTableSchema[modelType.FullName] as DataTable;
            }
            else
            {
                schema = new DataTable(modelType.Name);
                foreach (var p in properties)
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() != typeof(System.Nullable<>))
                    {
                        //不支持集合列设置
                        continue;
                    }
                    DataColumn column = new DataColumn(p.Name);
                    column.DataType = p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments().First() : p.PropertyType;
                    if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(System.Nullable<>))
                    {
                        column.AllowDBNull = true;
                    }
                    schema.Columns.Add(column);
                }
                _allModelTableSchema.Add(modelType.FullName, schema);
            }
            // A Clone copies only the columns, so callers can add rows without touching the cached
            // template.
            return schema.Clone();
        }

        /// <summary>
        /// Maps full-width characters to their half-width forms. U+3000 becomes a space, and U+FF01
        /// to U+FF5E are moved down by 65248 onto ASCII 33 to 126, so '１' (65297) becomes '1' (49).
        /// A null or empty input gives an empty string.
        /// </summary>
        public static string ToDBC(this string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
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

        /// <summary>
        /// A missing date becomes 1970-01-01 00:00, which matches the time-stamp epoch used by
        /// ToUtc and ToTime.
        /// </summary>
        public static DateTime ToValue(this DateTime? value)
        {
            return value != null ? value.Value : DateTime.Parse("1970-01-01");
        }

        /// <summary>
        /// 将Json反序列化为实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T ToDeserializeObject<T>(this string json) where T : class, new()
        {
            // Any parse or mapping error is logged and swallowed, and the result is null rather
            // than an exception.
            try
            {
                if (json.StartsWith("{") && json.EndsWith("}") || json.StartsWith("[") && json.EndsWith("]"))
                {
                    return JToken.Parse(json).ToObject<T>();
                }

                return JToken.Parse(json).ToObject<T>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return default(T);
            }
        }

        /// <summary>
        /// 得到列的值
        /// </summary>
        /// <param name="row"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T To<T>(this DataRow row, string key, T defaultValue = default(T))
        {
            // Gives defaultValue when the row is detached, the column is missing or the value is
            // DBNull.
            if (row.Table != null && row.Table.Columns.Contains(key))
            {
                Object value = row[key];
                if (value != DBNull.Value)
                {
                    // A string column holding a JSON object is parsed and mapped to T directly.
                    // Any other value, including a plain string, goes through JToken.FromObject
                    // and ToObject, so a column holding "42" can be read as an int.
                    if (row.Table.Columns[key].DataType == typeof(string) && typeof(T) != typeof(string))
                    {
                        // string混合json对象/数据的情况
                        var text = value.ToString();
                        if (text.StartsWith("[") || text.StartsWith("{")) return (JToken.Parse(value.ToString())).ToObject<T>();
                    }
                    return JToken.FromObject(value).ToObject<T>();
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts through a JSON token. Any conversion error, and DBNull, give default(T).
        /// </summary>
        public static T To<T>(this object value)
        {
            if (value == DBNull.Value)
                return default(T);
            try
            {
                return JToken.FromObject(value).ToObject<T>();
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 得到JSonToken中key对应的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T To<T>(this JObject data, string key, T defaultValue = default(T))
        {
            return GetJsonValue(data, key, defaultValue);
        }

        /// <summary>
        /// Compared by exact runtime type in GetJsonValue, so subclasses of these dictionaries take
        /// the reflection branch instead.
        /// </summary>
        internal static Type DicArraySS = typeof(Dictionary<string, string>);
        internal static Type DicArraySO = typeof(Dictionary<string, object>);
        /// <summary>
        /// 动态对象值转化T类型方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dynamicValue"></param>
        /// <param name="defaultValue">在无法转化时应返回的默认值</param>
        /// <returns></returns>
        public static T To<T>(this Object dynamicValue, T defaultValue)
        {
            // Null and DBNull give defaultValue before any conversion is tried. A failed
            // conversion through JToken also gives defaultValue.
            Type type = dynamicValue != null ? dynamicValue.GetType() : null;

            if (dynamicValue == DBNull.Value) return defaultValue;
            if (type == typeof(DateTime?) && dynamicValue == null) return default(T);

            if (type == typeof(DateTime) && dynamicValue == null)
                return defaultValue;

            if (dynamicValue == null)
                return defaultValue;
            try
            {
                var jToken = JToken.FromObject(dynamicValue);
                return jToken.ToObject<T>();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 将JToken转T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="token"></param>
        /// <param name="defaultVal"></param>
        /// <returns></returns>
        public static T As<T>(this JToken token, T defaultVal = default(T))
        {
            // Only a null token gives the fallback. ToObject can still throw when the token does
            // not fit T.
            if (token == null) return defaultVal;
            return token.ToObject<T>();
        }

        /// <summary>
        /// Null gives an empty object. Lists and arrays cannot be a JObject, so they are wrapped
        /// under the key "YunList", for example [1,2] becomes {"YunList":[1,2]}. Any other object
        /// is converted property by property.
        /// </summary>
        public static JObject ToJObject(this object data)
        {
            if (data == null)
            {
                return JObject.Parse("{}");
            }
            if (data.GetType().Name == "List`1" || data.GetType().IsArray)
            {
                var array = JArray.FromObject(data);
                var json = new JObject();
                json.Add("YunList", array);
                return json;
            }
            var token = JToken.FromObject(data);
            return JObject.FromObject(token);
        }
        /// <summary>
        /// 将一个序列化对象转为类对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T ToNewtonObject<T>(this object data)
        {
            // Copies data into a T by a JSON round trip, so dates pass through the "yyyy-MM-dd
            // HH:mm:ss" text format and lose their milliseconds.
            var json = ToSerializeJSON(data);
            return JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// 将当前对象序列化,返回Json
        /// </summary>
        /// <returns></returns>
        public static string ToSerializeJSON<T>(this T obj) where T : class, new()
        {
            return ToSerializeJSON(obj, false);
        }

        /// <summary>
        /// 将当前对象序列化为JSON
        /// </summary>
        /// <returns></returns>
        public static string ToSerializeJSON(this object obj, bool formatjson)
        {
            // Every DateTime is written as "yyyy-MM-dd HH:mm:ss", without offset or milliseconds.
            // formatjson only switches on indentation.
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                IsoDateTimeConverter iso = new IsoDateTimeConverter();
                iso.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(iso);
                JsonWriter writer = new JsonTextWriter(sw);
                if (formatjson) writer.Formatting = Formatting.Indented;
                serializer.Serialize(writer, obj);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Searches depth-first for the first property named key and stores its value as text. For
        /// example, with {"a":{"b":1}} and key "b", property a holds a JObject. The search recurses
        /// into that object and finds b, and value becomes "1". Arrays are not entered. Once value
        /// is non-empty, no further objects are searched.
        /// </summary>
        private static void GetJsonValue(JEnumerable<JToken> jToken, string key, ref string value, ref bool isExist)
        {
            var jTokenEnumerator = jToken.GetEnumerator();
            while (jTokenEnumerator.MoveNext())
            {
                var token = jTokenEnumerator.Current;
                var property = token as JProperty;
                if (property != null && property.Name == key)
                {
                    value = property.Value.ToString();
                    isExist = true;
                    return;
                }
                if (string.IsNullOrEmpty(value))
                {
                    if (token is JObject || (property != null && property.Value is JObject))
                    {
                        GetJsonValue(token.Children(), key, ref value, ref isExist);
                    }
                }
            }
        }

        /// <summary>
        /// Reads key from one of three kinds of source: a Dictionary&lt;string,object&gt; or
        /// Dictionary&lt;string,string&gt;, a JObject, or any other object by a public property
        /// with the exact name. When the key is not found, the supplied default is returned.
        /// </summary>
        private static T GetJsonValue<T>(object jsonObj, string key, T defaultValue = default(T))
        {
            T value = defaultValue;
            if (jsonObj != null)
            {
                // 编辑器的Json解析器，也有可能被data.To方法调用
                Type jType = jsonObj.GetType();

                // 如果当前对象为字典类型
                if (jType.IsIn(DicArraySO, DicArraySS))
                {
                    if (jType == DicArraySO)
                    {
                        Dictionary<string, object> temp = (Dictionary<string, object>)jsonObj;
                        var entry = temp.FirstOrDefault(k => k.Key.Equals(key));
                        if (entry.Value.IsValuable())
                        {
                            value = (T)entry.Value.TryConvertWithCore(typeof(T));
                        }
                    }
                    else
                    {
                        Dictionary<string, string> temp = (Dictionary<string, string>)jsonObj;
                        var entry = temp.FirstOrDefault(k => k.Key.Equals(key));
                        if (entry.Value.IsValuable())
                        {
                            value = entry.Value.TryConvert<T>();
                        }
                    }

                }
                else if (jsonObj.GetType() == typeof(JObject))
                {
                    string _value = string.Empty;
                    bool isExist = false;
                    JObject jObject = jsonObj as JObject;
                    // For a JObject the value found is text, which is then converted to T. An
                    // empty value, for example from "", gives the default.
                    GetJsonValue(jObject.Children(), key, ref _value, ref isExist);
                    if (isExist)
                    {
                        if (typeof(T) == typeof(DateTime) && !String.IsNullOrEmpty(_value)) { return (T)_value.TryConvertWithCore(typeof(T)); }

                        if (!String.IsNullOrEmpty(_value))
                        {
                            return (T)_value.TryConvertWithCore(typeof(T));
                        }
                        else
                        {
                            return defaultValue;
                        }
                    }
                }
                else
                {
                    // Property names are compared with case, and a null property value keeps the
                    // default.
                    System.Reflection.PropertyInfo[] properties = jType.GetProperties();
                    System.Reflection.PropertyInfo pInfo = properties.FirstOrDefault(p => p.Name.Equals(key));
                    if (pInfo != default(System.Reflection.PropertyInfo))
                    {
                        var _value = pInfo.GetValue(jsonObj, null);
                        if (_value != null)
                            value = (T)_value.TryConvertWithCore(typeof(T));
                    }
                }

            }

            return value;
        }

        /// <summary>
        /// 当前时间转为时间戳
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long ToUtc(this DateTime dateTime)
        {
            // The time is moved to UTC with the offset in force at that moment, so in a UTC+8 zone a
            // local time of 1970-01-02 08:00 gives 86400. Fractional seconds are cut off by the long cast.
            TimeSpan ts = dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)ts.TotalSeconds;
        }
        /// <summary>
        /// 从时间戳转为时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static DateTime ToTime(this long timeStamp)
        {
            // The inverse of ToUtc: it adds the seconds to the UTC epoch and moves the result to
            // local time, so 0 gives 1970-01-01 08:00 in a UTC+8 zone.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
        }
    }
}
