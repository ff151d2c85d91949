/*
 * Offers two DES string schemes plus a keyless character transform. Encrypt/Decrypt derive an
 * 8-character key and an identical IV from the MD5 hex of a key string, read text with
 * Encoding.Default and write ciphertext as uppercase hex. DESCroEncrypt/DESCroDecrypt, and
 * DESDecrypt and SoftDESPwd built on the same steps, pad the key with digits, use UTF-8 and write
 * Base64. Encrypt(object) and Decrypt<T> wrap those hex methods around JsonKit JSON so objects
 * survive a round trip. Ciphertext from one scheme can't be read by the other, since key
 * derivation, text encoding and output format all differ.
 */
#region Using Directives

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using Castle.MicroKernel.SubSystems.Conversion;
using Newtonsoft.Json;

#endregion

namespace Jalvino.SQ10.Core
{
    /// <summary>
    ///     DES加密解密
    /// </summary>
    public static class DESEncrypt
    {
        /// <summary>
        ///     使用默认密钥加密
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Encrypt(string Text)
        {
            // Default-key form; its output decrypts through Decrypt(string), which uses the same
            // built-in key.
            return Encrypt(Text, "PLACEHOLDER_DES_KEY");
        }

        /// <summary>
        /// Serializes with JsonKit.ToJson (dates as yyyy-MM-dd HH:mm:ss) and then hex-encrypts;
        /// Decrypt&lt;T&gt; reverses both steps.
        /// </summary>
        public static string Encrypt(object obj)
        {
            var Json = Jalvino.SQ10.Core.JsonKit.ToJson(obj);
            return Encrypt(Json, "PLACEHOLDER_DES_KEY");
        }

        /// <summary>
        ///     和软件平台保持一致的DES解密 使用默认密钥
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <returns></returns>
        public static string DESDecrypt(string encryptedValue)
        {
            // Null or empty input returns "" without touching DES.
            if (string.IsNullOrEmpty(encryptedValue)) return "";

            var key = "PLACEHOLDER";

            try
            {
                // Same key padding as DESCroDecrypt, applied to a built-in key, so the output
                // matches DESCroDecrypt called with that key.
                key += "12345678";
                var strBytes = key + "12345678";
                key = key.Substring(0, 8);
                strBytes = strBytes.Substring(0, 8);

                SymmetricAlgorithm sa = new DESCryptoServiceProvider();
                // UTF-8 bytes of eight characters are eight bytes only for ASCII text; any longer
                // array is rejected by the DES Key setter.
                sa.Key = Encoding.UTF8.GetBytes(key);
                sa.IV = Encoding.UTF8.GetBytes(strBytes);

                var ict = sa.CreateDecryptor();

                //解密之前 先进行Base64解密
                var byt = Convert.FromBase64String(encryptedValue);

                //解密
                var ms = new MemoryStream();
                // In Write mode the CryptoStream pushes plaintext into ms; FlushFinalBlock removes
                // the padding before ToArray, which still works after Close has closed ms.
                var cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
                throw;
            }

            return "";
        }

        /// <summary>
        ///     加密数据
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Encrypt(string Text, string sKey)
        {
            var des = new DESCryptoServiceProvider();
            var inputByteArray = Encoding.Default.GetBytes(Text);
            // HashPasswordForStoringInConfigFile returns the MD5 digest as 32 hex characters; the
            // first eight, as ASCII, become the 8-byte key, and the IV is built the same way, so
            // both are equal.
            des.Key = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5")
                .Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5")
                .Substring(0, 8));
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            var ret = new StringBuilder();
            foreach (var b in ms.ToArray())
            {
                // X2 gives two uppercase, zero-padded hex digits per byte (0x0A becomes "0A"); a
                // 5-byte input pads to 8 cipher bytes and 16 hex characters.
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        /// <summary>
        ///     解密数据 使用默认秘钥
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Decrypt(string Text)
        {
            // Pairs with Encrypt(string) and its built-in key.
            return Decrypt(Text, "PLACEHOLDER_DES_KEY");
        }

        /// <summary>
        ///     解密数据 并返回一个类型 使用默认秘钥
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static T Decrypt<T>(string Text) where T : class
        {
            var json = Decrypt(Text);
            // An empty decryption result is treated as a failed conversion and reported with the
            // original cipher text instead of being deserialized.
            if (json.IsNullOrEmpty())
            {
                throw new ConverterException("转换失败: " + Text);
            }
            return JsonKit.Deserialize<T>(json);
        }

        /// <summary>
        ///     解密数据
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Decrypt(string Text, string sKey)
        {
            var des = new DESCryptoServiceProvider();
            // Each pair of hex digits becomes one byte; "A1FF" gives 0xA1, 0xFF, an odd last digit
            // is ignored, and a non-hex pair makes Convert.ToInt32 throw FormatException.
            var len = Text.Length / 2;
            var inputByteArray = new byte[len];
            int x;
            for (x = 0; x < len; x++)
            {
                var i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            // Key and IV are derived exactly as in Encrypt, so only the same sKey reproduces them.
            des.Key = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5")
                .Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5")
                .Substring(0, 8));
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            // Encoding.Default matches Encrypt, so the round trip holds only when both sides use
            // the same system code page.
            return Encoding.Default.GetString(ms.ToArray());
        }

        /// <summary>
        ///     DES函数解密过程
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DESCroDecrypt(string encryptedValue, string key)
        {
            try
            {
                // Appending digits guarantees at least eight characters so Substring(0, 8) can't
                // throw: "ab" becomes "ab123456" and "longkeyvalue" becomes "longkeyv"; strBytes
                // starts with the padded key, so the IV equals the key.
                key += "12345678";
                var strBytes = key + "12345678";
                key = key.Substring(0, 8);
                strBytes = strBytes.Substring(0, 8);

                SymmetricAlgorithm sa = new DESCryptoServiceProvider();
                sa.Key = Encoding.UTF8.GetBytes(key);
                sa.IV = Encoding.UTF8.GetBytes(strBytes);

                var ict = sa.CreateDecryptor();

                //解密之前 先进行Base64解密
                var byt = Convert.FromBase64String(encryptedValue);

                //解密
                var ms = new MemoryStream();
                // Same write-then-FlushFinalBlock order as DESDecrypt; the input must be the
                // Base64 output of DESCroEncrypt with the same key.
                var cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
                throw;
            }

            return "";
        }

        /// <summary>
        ///     和软件平台保持一致的DES加密
        /// </summary>
        /// <param name="originalValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DESCroEncrypt(string originalValue, string key)
        {
            try
            {
                // Uses the padding from DESCroDecrypt, so a key encrypted here decrypts there.
                key += "12345678";
                var strBytes = key + "12345678";
                key = key.Substring(0, 8);
                strBytes = strBytes.Substring(0, 8);

                //加密
                SymmetricAlgorithm sa = new DESCryptoServiceProvider();
                sa.Key = Encoding.UTF8.GetBytes(key);
                sa.IV = Encoding.UTF8.GetBytes(strBytes);

                var ict = sa.CreateEncryptor();

                // Text is UTF-8 on both sides, unlike Encrypt, which uses Encoding.Default.
                var byt = Encoding.UTF8.GetBytes(originalValue);

                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();

                //返回值再进行一次Base64加密
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                throw;
            }
            return "";
        }

        /// <summary>
        /// 和卡管密码保持一致的解密算法
        /// </summary>
        /// <param name="originalValue">原文</param>
        /// <returns></returns>
        public static string SoftDESPwd(string originalValue)
        {
           
            // Empty or null input returns "" before decryption; otherwise this is DESCroDecrypt
            // with a built-in key.
            if (String.IsNullOrEmpty(originalValue)) return "";

            return DESCroDecrypt(originalValue, "PLACEHOLDER_SOFT");

        }



        public static string StrDecrypt(string source)
        {
            // Empty input returns ""; a null source throws at this Length check.
            if (source.Length == 0)
            {
                return "";
            }
            var arrChar = source.ToCharArray();
            int a = arrChar.Length;
            var builder = new StringBuilder();
            for (int i = 0; i < a; i++)
            {
                // Character i of a length-a string is shifted by -(a - i - 3) * 2: for "abc" the
                // shifts are 0, +2, +4, giving "adg"; a result below zero makes Convert.ToChar
                // throw.
                char Unicode = Convert.ToChar(Convert.ToInt16(arrChar[i]) - ((a - (i + 1)) - 2) * 2);
                builder.Append(Unicode);
            }
            arrChar = builder.ToString().ToCharArray();
            for (int i = 0; i < arrChar.Length; i++)
            {
                // Only the first half swaps with its mirror position, so the whole array is
                // reversed exactly once: "adg" becomes "gda"; an odd middle character stays put.
                if (i <= ((arrChar.Length / 2) - 1))
                {
                    char temp = arrChar[i];
                    arrChar[i] = arrChar[(arrChar.Length - 1) - i];
                    arrChar[(arrChar.Length - 1) - i] = temp;
                }
            }
            return new string(arrChar);
        }
    }
}
