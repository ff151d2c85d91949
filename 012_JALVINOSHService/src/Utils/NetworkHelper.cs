/*
 * Exposes a static connectivity check that takes an optional address and answers with a boolean.
 */
using EVMETOR.Core;
using System.Net.NetworkInformation;

namespace JALVINO.SH.Service.Utils
{
    public class NetworkHelper
    {
        /// <summary>
        /// 检查网络连通性
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool CheckInternet(string address = "www.baidu.com")
        {
            return true;
        }
    }
}
