/*
 * Encrypts a string with DES in the provider's default CBC mode and PKCS7 padding, using the
 * class's static key and IV. The text goes through a StreamWriter into a CryptoStream over a
 * memory buffer, and the buffer is returned as Base64.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace PubConsole.Common
{
    public class DES
    {
        /// <summary>
        /// Public and mutable: reassigning these arrays or changing their bytes affects every later
        /// Encrypt call. DES needs both to be 8 bytes.
        /// </summary>
        public static byte[] IV = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef }; // 用于 DES 加密的初始化向量 
        /// <summary>
        /// The bytes come from Encoding.Default, which depends on the process's default encoding. A
        /// key that does not come to 8 bytes makes the Key setter throw.
        /// </summary>
        public static byte[] Key = System.Text.Encoding.Default.GetBytes("CHANGEME"); // 加密以及解密用的 8 字节密钥数据
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="encryptStr">被加密的字符串</param>
        /// <returns></returns>
        public static string Encrypt(string encryptStr)
        {
            string encryptedStr = string.Empty;

            System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider();
            descsp.IV = IV;
            descsp.Key = Key;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, descsp.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(cs))
                    {
                        sw.Write(encryptStr);
                        sw.Flush();
                        // The padded last block is written only by FlushFinalBlock, so the buffer
                        // must be read after this call. Output length is the next multiple of 8
                        // above the UTF-8 byte count: 5 bytes give 8, and 8 give 16.
                        cs.FlushFinalBlock();

                        encryptedStr = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }

            return encryptedStr;
        }
    }
}
