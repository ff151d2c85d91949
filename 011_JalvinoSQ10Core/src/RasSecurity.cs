using System;
using System.Security.Cryptography;
using System.Text;

namespace Jalvino.SQ10.Core
{
    /// <summary>
    /// Rsa是 非对称加密 。推荐 2048位密钥 Key对
    /// 你可以自己生成一个  
    /// </summary>
  public static class RasSecurity
    {
      /// <summary>
      ///  使用 RSA 非对称算法两个Key(Xml格式)中的PublicKey(字符串公钥XML) 加密字符串 
      /// </summary>
      /// <param name="publickey"></param>
      /// <param name="content"></param>
      /// <returns></returns>
        public static string RSAEncrypt(string publickey, string content)
        {
            using var cp = new RSACryptoServiceProvider();
            cp.FromXmlString(publickey);
            var cipherbytes = cp.Encrypt(Encoding.UTF8.GetBytes(content), false);
            return Convert.ToBase64String(cipherbytes);
        }

        /// <summary>
        /// 私钥(Privatekey) 解密字符串(刚刚Base64加密后的结果字符串)
        /// </summary>
        /// <param name="privatekey"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string RSADecrypt(string privatekey, string content)
        {
            using var cp = new RSACryptoServiceProvider();
            cp.FromXmlString(privatekey);
            var cipherbytes = cp.Decrypt(Convert.FromBase64String(content), false);
            return Encoding.UTF8.GetString(cipherbytes);
        }

        /// <summary>
        /// 一般建议是将 密钥存放到配置文件或键值中调用 
        /// 使用 RSA 非对称算法两个Key(Xml格式)中的PublicKey(字符串公钥XML) 加密字符串 
        /// </summary>
        /// <param name="bufferKey">字节流类型的 RSA公钥</param>
        /// <param name="content">需要加密的字符串</param>
        /// <returns></returns>
        public static string RSAEncrypt(byte[] bufferKey, string content)
        {
            var Key = Encoding.UTF8.GetString(bufferKey);
            return RSAEncrypt(Key, content);
        }
        
    }
}
