/*
 * Provides AES (Rijndael) encryption of strings to Base64 and decryption back, in two independent
 * pairs. AESEncrypt/AESDecrypt use Rijndael.Create defaults, a UTF-8 key and one fixed static IV;
 * their one-argument overloads fall back to the static keys field. EncodeAES/DecodeAES build a
 * RijndaelManaged with explicit CBC, PKCS7 and 128-bit blocks, turning key and IV strings into
 * bytes with UTF-8; defaults come from GetSecretKey/GetSecretIV, or from Gvar for EncodeVipAES.
 * The encode side and the two-argument decode turn every exception into string.Empty and log it
 * only under Gvar.DEBUG, while the internal three-argument DecodeAES lets exceptions through.
 */
#region Using Directives

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace Jalvino.SQ10.Core
{
    /// <summary>
    ///     AES加密、是基于 Rijndael加密算法 的最新标准，比DES更快速也更安全.(AES加密数据块分组长度必须为128bit，密钥长度可以是
    ///     128bit、192bit、256bit中的任意一个)
    /// </summary>
    public class AesSecurity
    {
        /// <summary>
        ///     AES公用key1 长度128位数
        /// </summary>
        private static readonly byte[] _key1 = Encoding.ASCII.GetBytes("PLACEHOLDER_IV_1");

        /// <summary>
        ///     AES公用key 长度128位数
        /// </summary>
        private static readonly string keys = "PLACEHOLDER_KEY1";

        /// <summary>
        ///     AES加密
        /// </summary>
        /// <param name="plainText">明文字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>返回加密后的密文字符串</returns>
        public static string AESEncrypt(string plainText, string key)
        {
            // Rijndael.Create keeps its default mode, padding and 128-bit block, so only Key and
            // IV are set here; the UTF-8 bytes of key must be 16, 24 or 32 long or the Key setter
            // throws, and the IV is the same static array AESDecrypt uses.
            var mRijndael = Rijndael.Create();
            var mm = Encoding.UTF8.GetBytes(plainText);
            mRijndael.Key = Encoding.UTF8.GetBytes(key);
            mRijndael.IV = _key1;
            var ms = new MemoryStream();
            var encStream = new CryptoStream(ms, mRijndael.CreateEncryptor(), CryptoStreamMode.Write);
            encStream.Write(mm, 0, mm.Length);
            // FlushFinalBlock writes the padded last block into ms and must come before ToArray,
            // or the tail would be missing; a 5-byte plaintext becomes one 16-byte block, which is
            // 24 Base64 characters.
            encStream.FlushFinalBlock();
            var encryptByte = ms.ToArray();
            encStream.Close();
            ms.Close();
            return Convert.ToBase64String(encryptByte);
        }

        /// <summary>
        ///     AES加密(无向量)
        /// </summary>
        /// <param name="plainText">明文字符串</param>
        /// <returns>密文</returns>
        public static string AESEncrypt(string plainText)
        {
            // Uses the static keys field, so this output is read back by AESDecrypt(string) or by
            // AESDecrypt with that same key string.
            return AESEncrypt(plainText, keys);
        }


        /// <summary>
        ///     AESAES解密(无向量)
        /// </summary>
        /// <param name="encryptStr">密文字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>返回解密后的明文字符串</returns>
        public static string AESDecrypt(string encryptStr, string key)
        {
            // FromBase64String throws FormatException on text that isn't Base64; nothing in this
            // method catches it.
            var encryptByte = Convert.FromBase64String(encryptStr);
            var mRijndael = Rijndael.Create();
            mRijndael.Key = Encoding.UTF8.GetBytes(key);
            mRijndael.IV = _key1;
            // The buffer is sized to the ciphertext, which is never shorter than the unpadded
            // plaintext; GetString below decodes only the byte count Read reports, so the unused
            // tail is ignored.
            var orgin = new byte[encryptByte.Length];
            var ms = new MemoryStream(encryptByte);
            var encStream = new CryptoStream(ms, mRijndael.CreateDecryptor(), CryptoStreamMode.Read);
            var length = encStream.Read(orgin, 0, orgin.Length);
            encStream.Close();
            ms.Close();
            return Encoding.UTF8.GetString(orgin, 0, length);
        }


        /// <summary>
        ///     AES解密(无向量)
        /// </summary>
        /// <param name="encryptStr">密文</param>
        /// <returns>明文</returns>
        public static string AESDecrypt(string encryptStr)
        {
            // Mirror of AESEncrypt(string): same static key, same static IV.
            return AESDecrypt(encryptStr, keys);
        }


        /// <summary>
        /// Built-in key string for the one-argument EncodeAES; its UTF-8 bytes become the AES key,
        /// so its length sets the key size.
        /// </summary>
        private static string GetSecretKey()
        {
            return "PLACEHOLDER_SECRET_KEY24";
        }

        /// <summary>
        /// Built-in IV string used by the one-argument EncodeAES and by DecodeAES(string, string);
        /// its UTF-8 bytes must number 16 to match the 128-bit block.
        /// </summary>
        private static string GetSecretIV()
        {
            return "PLACEHOLDER_IV16";
        }

        /// <summary>
        ///     加密
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string EncodeAES(string txt)
        {
            // To decrypt this output, DecodeAES(string, string) must be given the same key string,
            // because that overload supplies only the IV.
            return EncodeAES(txt, GetSecretKey(), GetSecretIV());
        }


        /// <summary>
        ///     和算法、密钥 密钥与属性内置差异化 加密文本
        ///     出错时返回 string.Empty
        /// </summary>
        /// <param name="txt">需要加密的内容</param>
        /// <returns>返回加密后的内容</returns>
        public static string EncodeVipAES(string txt)
        {
            // Key and IV come from Gvar; since DecodeAES(string, string) always adds GetSecretIV,
            // reading this output back goes through the three-argument DecodeAES with Gvar.Key and
            // Gvar.OffsetIV.
            return EncodeAES(txt, Gvar.Key, Gvar.OffsetIV);
        }


        /// <summary>
        ///     AES加密
        /// </summary>
        /// <param name="text">需要加密的文本</param>
        /// <param name="key">密钥</param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string EncodeAES(string text, string key, string iv)
        {
            // Any failure (null text, a key whose UTF-8 length isn't a valid AES size, an IV that
            // isn't 16 bytes) lands in the catch and yields string.Empty; even empty text encrypts
            // to one padding block, so an empty result always means an error.
            try
            {
                var r = new RijndaelManaged();
                r.Mode = CipherMode.CBC;
                r.Padding = PaddingMode.PKCS7;
                // KeySize is set first, but assigning Key afterwards resets the size to the key's
                // own length, so 24- or 32-byte keys are accepted too; the IV must still be 16
                // bytes.
                r.KeySize = 128;
                r.BlockSize = 128;
                var keys = Encoding.UTF8.GetBytes(key);
                r.Key = keys;
                r.IV = Encoding.UTF8.GetBytes(iv);

                var cryptoTransform = r.CreateEncryptor();
                var plainText = Encoding.UTF8.GetBytes(text);
                // TransformFinalBlock encrypts the whole buffer and appends PKCS7 padding in one
                // call, so no stream is needed here.
                var cipherBytes = cryptoTransform.TransformFinalBlock(plainText, 0, plainText.Length);
                return Convert.ToBase64String(cipherBytes);
            }
            catch (Exception ex)
            {
                // Errors are written to the log only while Gvar.DEBUG is set; otherwise the caller
                // sees just string.Empty.
                if (Gvar.DEBUG)
                {
                    Logger.Error(ex);
                }
            }
            return string.Empty;
        }


        /// <summary>
        ///     AES解密算法 DencodeAES
        /// </summary>
        /// <param name="encryptTxt">需要解密的内容</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string DecodeAES(string encryptTxt, string key)
        {
            try
            {
                // Exceptions from the inner DecodeAES (bad Base64, wrong key or IV size, padding
                // mismatch) become string.Empty here; an empty result also comes back for the
                // ciphertext of empty text.
                return DecodeAES(encryptTxt, key, GetSecretIV());
            }
            catch (Exception ex)
            {
                if (Gvar.DEBUG)
                {
                    Logger.Error(ex);
                }
            }
            return string.Empty;
        }

        /// <summary>
        ///     AES解密算法 DencodeAES
        /// </summary>
        /// <param name="text">需要解密的内容</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">IV</param>
        /// <returns></returns>
        internal static string DecodeAES(string text, string key, string iv)
        {
            // Unlike the two-argument overload, this one catches nothing: FormatException and
            // CryptographicException reach the caller.
            var r = new RijndaelManaged();
            r.Mode = CipherMode.CBC;
            r.Padding = PaddingMode.PKCS7;
            r.KeySize = 128;
            r.BlockSize = 128;
            var cipherBytes = Convert.FromBase64String(text);
            var keys = Encoding.UTF8.GetBytes(key);
            r.Key = keys;
            r.IV = Encoding.UTF8.GetBytes(iv);
            var cTransform = r.CreateDecryptor();
            // TransformFinalBlock strips the PKCS7 padding, so resultArray holds exactly the
            // original UTF-8 bytes.
            var resultArray = cTransform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
