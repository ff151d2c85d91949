/*
 * Encrypts and decrypts strings with Rijndael in CBC mode with PKCS7 padding, turning UTF-8 text
 * into Base64 ciphertext and back. Both methods build a new algorithm object from the caller's key
 * and the same class-level IV. Decrypt therefore recovers only text that Encrypt produced with an
 * identical key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PubConsole
{
    public class AES
    {
        /// <summary>
        /// Converted to bytes on every call. RijndaelManaged keeps its default 128-bit block, so
        /// this must encode to exactly 16 bytes or setting IV throws.
        /// </summary>
        private static string _iv = "abcdefghABCDEFGH";

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="encryptStr">被加密的字符串</param>
        /// <returns></returns>
        public static string Encrypt(string encryptStr, string key)
        {
            byte[] ivBytes = Encoding.UTF8.GetBytes(_iv); //对称算法的初始化向量（128位）
            // Key length is counted in UTF-8 bytes and must be 16, 24 or 32, or the Key setter
            // throws CryptographicException. A character outside ASCII takes more than one byte.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);  //对称算法的密钥（256位）

            RijndaelManaged crytoAlgorithm = new RijndaelManaged();
            crytoAlgorithm.Key = keyBytes;      //设置密钥的大小，单位为bit  也许为 128 192 256
            crytoAlgorithm.IV = ivBytes;       // IV  initialization vector （初始化向量）方向量大小等于「BlockSize大小」
            crytoAlgorithm.Padding = PaddingMode.PKCS7;     //采用PKCS7算法对数据进行填充，以匹配算法的块长度
            crytoAlgorithm.Mode = CipherMode.CBC;             //加密模式

            ICryptoTransform transform = crytoAlgorithm.CreateEncryptor(crytoAlgorithm.Key, crytoAlgorithm.IV);
            // PKCS7 always adds padding: 5 plaintext bytes give 16 cipher bytes, and exactly 16
            // give 32. An empty string still yields one block.
            byte[] cipherBytes = transform.TransformFinalBlock(Encoding.UTF8.GetBytes(encryptStr), 0, Encoding.UTF8.GetBytes(encryptStr).Length);
            transform.Dispose();

            return Convert.ToBase64String(cipherBytes);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="decryptStr">被解密的字符串</param>
        /// <returns></returns>
        public static string Decrypt(string decryptStr, string key)
        {
            byte[] ivBytes = Encoding.UTF8.GetBytes(_iv); //对称算法的初始化向量（128位）
            RijndaelManaged cryptoAlgorithm = new RijndaelManaged();

            cryptoAlgorithm.Key = Encoding.UTF8.GetBytes(key);
            cryptoAlgorithm.IV = ivBytes;
            cryptoAlgorithm.Padding = PaddingMode.PKCS7;     //采用PKCS7算法对补码，以匹配算法的块长度
            cryptoAlgorithm.Mode = CipherMode.CBC;             //加密模式

            // Non-Base64 input throws FormatException here. A key that differs from the one used
            // to encrypt normally fails the padding check in TransformFinalBlock with
            // CryptographicException.
            byte[] cipherBytes = Convert.FromBase64String(decryptStr);

            ICryptoTransform transform = cryptoAlgorithm.CreateDecryptor(cryptoAlgorithm.Key, cryptoAlgorithm.IV);
            byte[] plainText = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            transform.Dispose();

            return Encoding.UTF8.GetString(plainText);
        }
    }
}
