/*
 * Builds HTTP clients that honour a proxy stored in the database. Every factory method calls
 * GetProxySetting, which reads the server_proxy row of t_sys_system through a helper resolved from
 * the engine container. Each client creation therefore costs one query and needs the engine to be
 * initialized. When the stored value enables a proxy, its host and port are applied; otherwise the
 * client connects directly.
 */
using JALVINO.SH.Service.Business.Vip;
using EVMETOR.Core.Data;
using System;
using System.Data.Common;
using System.Net;
using System.Net.Http;

namespace JALVINO.SH.Service.Utils
{
    public class AppUtil
    {
        /// <summary>
        /// 获取UDB数据访问
        /// </summary>
        /// <returns></returns>
        private static IDatabaseHelper GetDBContext()
        {
            // IDatabaseHelper is registered as transient, so each call gets a new helper.
            return EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
        }

        /// <summary>
        /// 创建REST API调用对象
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static RestClient CreateHttpClient(string uri)
        {
            var client = new RestClient(uri);
            ProxySetting proxy = GetProxySetting();
            if (proxy != null)
            {
                client.UseProxy = true;
                client.ProxyHost = proxy.Host;
                client.ProxyPort = proxy.Port;
            }
            return client;
        }

        /// <summary>
        /// 创建HttpClient
        /// </summary>
        /// <returns></returns>
        public static HttpClient CreateHttpClient()
        {
            HttpClient client = null;
            ProxySetting proxy = GetProxySetting();
            if (proxy != null)
            {
                client = new HttpClient(
                    new HttpClientHandler()
                    {
                        Proxy = new WebProxy(proxy.Host, proxy.Port),
                        UseProxy = true
                    }
                    );
            }
            else
            {
                client = new HttpClient();
            }
            return client;
        }

        /// <summary>
        /// 创建HttpClient（支持HttpClientHandler定制）
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public static HttpClient CreateHttpClient(HttpClientHandler handler)
        {
            // Changes the caller's handler in place when a proxy is configured; the handler's
            // other settings are kept.
            ProxySetting proxy = GetProxySetting();
            if (proxy != null)
            {
                handler.Proxy = new WebProxy(proxy.Host, proxy.Port);
                handler.UseProxy = true;
            }
            return new HttpClient(handler);
        }
        
        /// <summary>
        /// 获取特约代理服务器配置
        /// </summary>
        /// <returns></returns>
        public static ProxySetting GetProxySetting()
        {
            // WITH(NOLOCK) reads the setting without waiting on locks held by writers.
            object value = GetDBContext()
                .ExecuteQueryAsSingle("SELECT sys_var_value FROM t_sys_system WITH(NOLOCK) WHERE sys_var_id = 'server_proxy'");

            if (value != null
                && value != DBNull.Value)
            {
                string proxyVal = value.ToString().Trim();
                //0|192.168.13.111|8080
                if (proxyVal.StartsWith("1"))
                {
                    // The value format is flag|host|port, and a leading 1 enables the proxy.
                    // Example: "1|proxyhost|8080" gives Host proxyhost and Port from
                    // TryInt("8080"). A leading 0, a missing row, DBNull, a count other than three
                    // parts or an empty host all return null.
                    var proxyArr = proxyVal.Split('|');
                    if (proxyArr.Length == 3
                        && !string.IsNullOrWhiteSpace(proxyArr[1]))
                    {
                        return new ProxySetting()
                        {
                            Host = proxyArr[1],
                            Port = proxyArr[2].TryInt()
                        };
                    }
                }
            }
            return null;
        }
    }
   
    public class ProxySetting
    {
        /// <summary>
        /// 代理服务器地址
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// 代理服务器端口
        /// </summary>
        public int Port { get; set; }
    }
}
