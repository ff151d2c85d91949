using System.Security.Cryptography;
using System.Text;

namespace ProLibrary
{
    /// <summary>
    /// MD5签名
    /// </summary>
    internal static class MD5UtilHelper
    {
        /// <summary>
        /// 按指定编码取MD5, 32位大写十六进制
        /// </summary>
        public static string GetMD5(string encypStr, string charset)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(encypStr));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
