/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, using the key and IV from
 * the two private getters, with Base64 for the ciphertext. WebApiHelper calls EncodeAES to sign
 * request bodies, so the receiver must use the same key, IV and mode. ECB output from AESHelper
 * cannot be decoded here.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PubElecApi
{
    /// <summary>
    /// SIEntrypt类
    /// </summary>
    public class SIEntrypt
    {
        #region Private Methods

        private static string GetSecretKey()
        {
            return "REPLACE_WITH_AES_KEY_24B";
        }
        private static string GetSecretIV()
        {
            return "REPLACE_AES_IV16";
        }
        #endregion
        #region Public Method
        /// <summary>
        /// EncodeAES
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeAES(string text)
        {
            string skey = GetSecretKey();
            string siv = GetSecretIV();
            RijndaelManaged rijndaelcsp = new RijndaelManaged();

            rijndaelcsp.Mode = CipherMode.CBC;
            rijndaelcsp.Padding = PaddingMode.PKCS7;
            // Assigning Key below resets KeySize to that key's length, so the UTF-8 key must be
            // 16, 24 or 32 bytes whatever is set here.
            rijndaelcsp.KeySize = 128;
            rijndaelcsp.BlockSize = 128;

            byte[] keyBytes = Encoding.UTF8.GetBytes(skey);
            rijndaelcsp.Key = keyBytes;
            // The IV must encode to exactly 16 bytes to match the 128-bit block size, or the
            // setter throws.
            rijndaelcsp.IV = Encoding.UTF8.GetBytes(siv);

            ICryptoTransform transform = rijndaelcsp.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(text);
            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);

            return Convert.ToBase64String(cipherBytes);
        }
        /// <summary>
        /// DecodeAES
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string DecodeAES(string text)
        {
            string skey = GetSecretKey();
            string siv = GetSecretIV();

            RijndaelManaged rijndaelcsp = new RijndaelManaged();

            rijndaelcsp.Mode = CipherMode.CBC;
            rijndaelcsp.Padding = PaddingMode.PKCS7;
            rijndaelcsp.KeySize = 128;
            rijndaelcsp.BlockSize = 128;

            byte[] encryptedData = Convert.FromBase64String(text);
            byte[] pwdBytes = Encoding.UTF8.GetBytes(skey);

            rijndaelcsp.Key = pwdBytes;
            rijndaelcsp.IV = Encoding.UTF8.GetBytes(siv);

            ICryptoTransform transform = rijndaelcsp.CreateDecryptor();

            // Throws if the data is not whole 16-byte blocks or if the final padding is invalid,
            // as happens with a different key or IV.
            byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

            return Encoding.UTF8.GetString(plainText);
        }

        #endregion
    }
}
