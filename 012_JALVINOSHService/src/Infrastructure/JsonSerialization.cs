/*
 * Meets the socket client's JSON serialization contract by passing calls to Json.NET with its
 * default settings.
 */
namespace JALVINO.SH.Service.Infrastructure {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using CSock;

    public class JsonSerialization : IJsonSerialization {
        #region IJsonSerialization 成员

        /// <summary>
        /// 反序列化
        /// </summary>
        public Object Deserialize(string json, Type dataType) {
            // The result is typed as dataType but returned as object, so the caller must cast it.
            return JsonConvert.DeserializeObject(json, dataType);
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public String Serialize(object obj) {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public string Serialize(object[] array) {
            // The array is turned into a JArray and printed with ToString, which indents the
            // output. Serialize(object) produces compact JSON instead.
            return JArray.FromObject(array).ToString();
        }

        #endregion
    }
}
