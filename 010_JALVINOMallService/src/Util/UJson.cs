/*
 * Thin wrappers over Json.NET's JsonConvert with default settings, so every caller shares the same
 * serialization behavior.
 */
using Newtonsoft.Json;

namespace JALVINO.Mall.Service.Util
{
    /// <summary>
    /// json格式转化类
    /// </summary>
    public class UJson
    {
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="value">对象</param>
        /// <returns>序列化后json字符串</returns>
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// 反序列化为对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="value">json字符串</param>
        /// <returns>反序列化后对象</returns>
        public static T DeserializeObject<T>(string value)
        {
            // Throws rather than returning a default when the text is not valid JSON for T.
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
