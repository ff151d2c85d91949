/*
 * Encrypts and decrypts strings with Rijndael in CBC mode with PKCS7 padding, using the UTF-8
 * bytes of the key and IV strings directly. Encrypt returns Base64 text and Decrypt expects that
 * same Base64 form. A value round-trips only with the identical key and IV.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace JALVINO.SH.Service.Utils
{
    public class AESHelper
    {
        /// <summary>
        /// Rijndael加密字符串
        /// </summary>
        /// <param name="str">要被加密的字符串</param>
        /// <param name="key">密钥必须为32位 </param>
        /// <param name="iv">向量必须为16位</param>
        /// <returns></returns>
        public string Encrypt(string str, string key, string iv)
        {
            // Lengths are counted in characters before UTF-8 encoding. With ASCII text, a
            // 32-character key gives 32 bytes (a 256-bit key) and a 16-character IV gives the
            // 16-byte block size.
            if (iv.Length != 16)
                throw new InvalidOperationException("请指定16位向量");
            if (key.Length != 32)
                throw new InvalidOperationException("请指定32位密钥长度");
            byte[] keyArray = Encoding.UTF8.GetBytes(key); //密钥AES加密必须32位
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);
            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = keyArray;
                rDel.Mode = CipherMode.CBC; //还有ECB加密模式等。
                rDel.Padding = PaddingMode.PKCS7;//填充模式要与PHP一致。
                rDel.IV = Encoding.UTF8.GetBytes(iv);//向量必须为16位

                ICryptoTransform cTransform = rDel.CreateEncryptor();
                // PKCS7 always adds padding up to the next 16-byte block. Example: a 5-byte input
                // yields 16 bytes (24 Base64 characters), and a 16-byte input yields 32 bytes.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0,
                toEncryptArray.Length);
                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
        }

        /// <summary>
        /// Rijndael解密字符串
        /// </summary>
        /// <param name="str">要被解密的字符串</param>
        /// <param name="key">密钥必须为32位 </param>
        /// <param name="iv">向量必须为16位 </param>
        /// <returns></returns>
        public string Decrypt(string str, string key, string iv)
        {
            if (iv.Length != 16)
                throw new InvalidOperationException("请指定16位向量");
            if (key.Length != 32)
                throw new InvalidOperationException("请指定32位密钥长度");
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            // Input that is not valid Base64 throws FormatException here. A mismatched key or IV
            // usually surfaces as a padding CryptographicException at TransformFinalBlock.
            byte[] toEncryptArray = Convert.FromBase64String(str);
            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = keyArray;
                rDel.Mode = CipherMode.CBC; //还有ECB加密模式等。
                rDel.Padding = PaddingMode.PKCS7;
                rDel.IV = Encoding.UTF8.GetBytes(iv);
                ICryptoTransform cTransform = rDel.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0,
                toEncryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
        }
    }
}
