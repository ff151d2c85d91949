/*
 * Wraps Newtonsoft.Json to turn objects into JSON strings or JObject and back into typed objects,
 * lists or anonymous types. ToJson and JSerialize write compact JSON, or indented JSON on request,
 * and add an IsoDateTimeConverter with yyyy-MM-dd HH:mm:ss only when no converters are passed.
 * DeserializeObject round-trips an object through that writer to convert it into another class.
 * The reading methods return null instead of throwing when the result isn't the requested type,
 * and only the JObject path also catches parse errors and logs them through Logger.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

#endregion

namespace Jalvino.SQ10.Core
{
    /// <summary>
    ///     Json 序列化工具
    /// </summary>
    public static class JsonKit
    {
        private static string SerializeObject(object o)
        {
            var Json = JsonConvert.SerializeObject(o);
            return Json;
        }


        /// <summary>
        /// Converts between shapes by writing obj as JSON and reading it as T, so properties match
        /// by name; null in gives null, and a result not assignable to T also gives null through
        /// as.
        /// </summary>
        public static T DeserializeObject<T>(object obj) where T : class
        {
            if (obj == null) return null;

            var json = SerializeJson(obj, false);

            var jsonSerializer = new JsonSerializer();
            var sr = new StringReader(json);
            var o = jsonSerializer.Deserialize(new JsonTextReader(sr), typeof(T));
            var result = o as T;
            return result;
        }

        /// <summary>
        ///     将Json反序列化成实体类
        /// </summary>
        /// <typeparam name="T">转换类型</typeparam>
        /// <param name="json">Json字符串</param>
        /// <returns>实体类对象</returns>
        public static T Deserialize<T>(string json) where T : class
        {
            // JObject is parsed directly with JObject.Parse instead of going through
            // JsonSerializer.
            if (typeof(T) == typeof(JObject))
            {
                try
                {
                    JObject jo = JObject.Parse(json);
                    return jo as T;
                }
                catch (Exception ex)
                {
                    // Bad JSON is logged and yields null on this path only; the serializer path
                    // below lets a parse exception reach the caller.
                    Logger.Error(ex);
                    return null;
                }
            }

            // A JSON literal null, or a value that can't be cast to T, comes back as null.
            var jsonSerializer = new JsonSerializer();
            var sr = new StringReader(json);
            var o = jsonSerializer.Deserialize(new JsonTextReader(sr), typeof(T));
            var result = o as T;
            return result;
        }

        /// <summary>
        ///     Json字符串转换为实体对象列表
        /// </summary>
        /// <typeparam name="T">转换的类型</typeparam>
        /// <param name="json">Json字符串</param>
        /// <returns></returns>
        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            // The JSON must be an array; other shapes make Deserialize throw, and a JSON null
            // returns null.
            var jsonSerializer = new JsonSerializer();
            var sr = new StringReader(json);
            var o = jsonSerializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            var result = o as List<T>;
            return result;
        }

        /// <summary>
        ///     序列化实体list到Json字符串
        /// </summary>
        /// <typeparam name="T">实体</typeparam>
        /// <param name="list">实体列表</param>
        /// <returns>Json字符串</returns>
        public static string SerializeList<T>(List<T> list) where T : class
        {
            // JsonConvert defaults apply here, so dates don't take the yyyy-MM-dd HH:mm:ss form
            // that ToJson and JSerialize use.
            var resultJson = JsonConvert.SerializeObject(list);


            return resultJson;
        }


        /// <summary>
        ///     将Json字符串还原为匿名类型对象
        ///     <example>
        ///         var sample=new {id=0,someValue="value"};
        ///         var Json=Json.JsonConvert.SerializeObject(sample);
        ///         var newSample=JsonKit.DeserializeAnonymousType(json,sample);
        ///     </example>
        /// </summary>
        /// <typeparam name="T">匿名类型参数</typeparam>
        /// <param name="json">Json字符串</param>
        /// <param name="anonymousTypeObject">匿名类型对象</param>
        /// <returns>匿名类型参数对象</returns>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            // The sample object is used only for its type; the result is a new instance filled
            // from json.
            var t = JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
            return t;
        }

        /// <summary>
        ///     将实体对象转换成Json字符串
        ///     注意:如果目标是DataRow.ItemArray 此方法不适用.请换成 Newtonsoft.Json.JsonConvert
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
        public static string ToJson(object obj, params JsonConverter[] converters)
        {
            // Always compact output; use JSerialize with formatjson set for indented text.
            return SerializeJson(obj, false, converters);
        }

        private static string SerializeJson(object obj, bool formatjson, params JsonConverter[] converters)
        {
            var strbuilder = new StringBuilder();
            using (var strWriter = new StringWriter(strbuilder))
            {
                var serializer = new JsonSerializer();


                // Passed converters replace the default date converter instead of joining it, so
                // passing only, say, an enum converter leaves dates in Newtonsoft's default form.
                if (converters != null && converters.Length > 0)
                {
                    converters.ToList().ForEach(c => { serializer.Converters.Add(c); });
                }
                else
                {
                    serializer.Converters.Add(new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }


                var tr = new JsonTextWriter(strWriter);
                if (formatjson) tr.Formatting = Formatting.Indented;
                serializer.Serialize(tr, obj);
            }
            return strbuilder.ToString();
        }

        private static void GetJsonValue(
            JEnumerable<JToken> jToken,
            string key,
            ref string value)
        {
            var items = jToken.GetEnumerator();
            while (items.MoveNext())
            {
                var item = items.Current;

                if (((JProperty)item).Name == key)
                {
                    value = ((JProperty)item).Value.ToString();
                    break;
                }
                if (string.IsNullOrEmpty(value))
                    if ((item is JObject) || ((JProperty)item).Value is JObject)
                        GetJsonValue(item.Children(), key, ref value);
            }
        }

        /// <summary>
        ///     序列化
        /// </summary>
        /// <param name="srcData">原数据，可以是单个、字典数据实体（JSON对象）；列表等不成JSON对象的数据返回空JObject</param>
        public static JObject Serialize(object srcData)
        {
            // A null source gives null rather than an empty JObject.
            if (srcData == null) return null;
            var str = JSerialize(srcData);

            // Only JSON objects parse; a list gives "[1,2]" and a number gives "5", both of which
            // return a new empty JObject.
            if (str.StartsWith("{") && str.EndsWith("}")) return JObject.Parse(str);
            return new JObject();
        }

        /// <summary>
        ///     序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string JSerialize(object obj)
        {
            return JSerialize(obj, false);
        }

        /// <summary>
        ///     序列化对象及容器对象等
        /// </summary>
        /// <param name="obj">序列化目标对象</param>
        /// <param name="formatjson">格式化符号与否 </param>
        /// <param name="converters">使用自定义的转换器，不传入该参数，将使用默认</param>
        /// <returns></returns>
        public static string JSerialize(object obj, bool formatjson, params JsonConverter[] converters)
        {
            // Same steps as SerializeJson but public and open to the formatting flag.
            var strbuilder = new StringBuilder();

            using (var strWriter = new StringWriter(strbuilder))
            {
                var serializer = new JsonSerializer();


                if (converters != null && converters.Length > 0)
                {
                    converters.ToList().ForEach(c => { serializer.Converters.Add(c); });
                }
                else
                {
                    serializer.Converters.Add(new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                var tr = new JsonTextWriter(strWriter);
                if (formatjson) tr.Formatting = Formatting.Indented;
                serializer.Serialize(tr, obj);
            }
            return strbuilder.ToString();
        }
    }
}
