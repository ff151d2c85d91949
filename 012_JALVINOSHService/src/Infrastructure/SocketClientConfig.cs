/*
 * Reads the socket client's server address, port and call timeout from an application
 * configuration section. When the section is missing, it returns a new instance, and each property
 * then gives its declared default value.
 */
using System.Configuration;

namespace JALVINO.SH.Service.Infrastructure {
    public sealed class SocketClientConfig : ConfigurationSection {
        /// <summary>
        /// 获取配置
        /// </summary>
        /// <returns></returns>
        public static SocketClientConfig GetConfig() {
            // Uses "SocketConfig" as the section name.
            return GetConfig("SocketConfig");
        }

        /// <summary>
        /// 获取Ajax请求Socket通迅配置，不存在则返回默认配置
        /// </summary>
        public static SocketClientConfig GetConfig(string sectionName) {
            // If a section with this name exists but is of another type, the cast throws
            // InvalidCastException.
            var local = (SocketClientConfig)ConfigurationManager.GetSection(sectionName);

            if (local == null) {
                return new SocketClientConfig();
            }

            return local;
        }

        /// <summary>
        /// 远程调用指定见超时，缺省15秒
        /// </summary>
        [ConfigurationProperty("RemoteInvokeTimeout", IsRequired = false, DefaultValue = 15000)]
        public int RemoteInvokeTimeout {
            // The value is in milliseconds, so the default of 15000 means the 15 seconds named in
            // the summary.
            get { return (int)this["RemoteInvokeTimeout"]; }
            set { this["RemoteInvokeTimeout"] = value; }
        }

        /// <summary>
        /// 连接服务器地址，缺省127.0.0.1
        /// </summary>
        [ConfigurationProperty("ServerAddress", IsRequired = false, DefaultValue = "127.0.0.1")]
        public string ServerAddress {
            get { return this["ServerAddress"].ToString(); }
            set { this["ServerAddress"] = value; }
        }

        /// <summary>
        /// 服务端口
        /// </summary>
        [ConfigurationProperty("Port", IsRequired = false, DefaultValue = 18000)]
        public int Port {
            // Without a configured value, the port is 18000.
            get { return (int)this["Port"]; }
            set { this["Port"] = value; }
        }
    }
}
