using System;
using System.Configuration;

namespace ProLibrary
{
    /// <summary>
    /// 线上服务地址: 每个主机的地址可在宿主程序的appSettings中改指, 键为"ProLibrary:"+主机名,
    /// 如 &lt;add key="ProLibrary:shop.example" value="http://127.0.0.1:8090" /&gt;; 未设置时用代码中的地址
    /// </summary>
    internal static class ServiceUrl
    {
        public static string Of(string url)
        {
            Uri uri = new Uri(url);
            string baseUrl = ConfigurationManager.AppSettings["ProLibrary:" + uri.Host];
            if (String.IsNullOrEmpty(baseUrl))
            {
                return url;
            }
            return baseUrl.TrimEnd('/') + uri.PathAndQuery;
        }
    }
}
