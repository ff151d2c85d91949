/*
 * Converts strings to and from Base64 AES ciphertext using one fixed key, ECB mode and PKCS7
 * padding, so Decrypt reverses Encrypt. Its output cannot be read by SIEntrypt, which uses CBC
 * mode, even though the constants look alike.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PubElecApi
{
    /// <summary>
    /// AESHelper类
    /// </summary>
    public static class AESHelper
    {
        private const string Iv = "REPLACE_AES_IV16";
        /// <summary>
        /// Encoded as UTF-8, this must be 16, 24 or 32 bytes long, or the Key setter throws in both
        /// methods.
        /// </summary>
        private const string ASEKey = "REPLACE_WITH_AES_KEY_24B";

        /// <summary>
        /// AES加密算法
        /// </summary>
        /// <param name="str">明文（待加密）</param>
        /// <returns></returns>
        public static string Encrypt(string str)
        {
            //密钥 
            string key = ASEKey;
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);
            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = keyArray; //密钥
                rDel.Mode = CipherMode.ECB; //运算模式
                rDel.Padding = PaddingMode.PKCS7; //填充
                rDel.IV = Encoding.UTF8.GetBytes(Iv);  //偏移向量
                using (ICryptoTransform cTransform = rDel.CreateEncryptor())
                {
                    // PKCS7 pads the UTF-8 plaintext up to a multiple of 16 bytes, so even an
                    // empty string yields one 16-byte block, which is 24 Base64 characters.
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                }
            }
        }

        /// <summary>
        /// AES解密方法
        /// </summary>
        /// <param name="str">密文（待解密）</param>
        /// <returns></returns>
        public static string Decrypt(string str)
        {
            //密钥 
            string key = ASEKey;
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            // The input must be valid Base64 that decodes to whole 16-byte blocks; otherwise
            // FromBase64String or the final transform throws, and nothing here catches it.
            byte[] toEncryptArray = Convert.FromBase64String(str);
            using (RijndaelManaged rDel = new RijndaelManaged())
            {
                rDel.Key = keyArray; //密钥
                rDel.Mode = CipherMode.ECB; //运算模式
                rDel.Padding = PaddingMode.PKCS7; //填充
                rDel.IV = Encoding.UTF8.GetBytes(Iv); //偏移向量
                using (ICryptoTransform cTransform = rDel.CreateDecryptor())
                {
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    return Encoding.UTF8.GetString(resultArray);
                }
            }
        }
    }
}
