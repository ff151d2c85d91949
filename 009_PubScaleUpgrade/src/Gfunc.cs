/*
 * Provides DES encryption and decryption of strings, with Base64 text as the ciphertext form, and
 * reads and writes INI file values through the Win32 profile-string functions. DESEncrypt and
 * DESDecrypt derive the key and IV the same way, so a string encrypted with a given key decrypts
 * only with that same key string. Both return an empty string on any failure instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PubScaleUpgrade
{
    /// <summary>
    /// 公共函数
    /// </summary>
    internal static class Gfunc
    {
        #region DES数据解密和加密
        /// <summary>
        /// 对数据进行DES加密
        /// </summary>
        /// <param name="originalValue">原始数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        internal static string DESEncrypt(string originalValue, string key)
        {
            try
            {
                // Padding and then cutting to 8 characters lets any key length work. For example,
                // "abc" becomes "abc12345678" and then "abc12345". The IV string is built from the
                // padded key, so it also cuts to "abc12345", and key and IV are the same 8
                // characters. A null key acts as empty and yields "12345678".
                key += "12345678";
                string strIV = key + "12345678";
                key = key.Substring(0, 8);
                strIV = strIV.Substring(0, 8);
                DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                // DES needs exactly 8 key bytes. If the first 8 characters include non-ASCII text,
                // UTF-8 gives more bytes, the setter throws, and the catch returns an empty
                // string.
                desCrypto.Key = Encoding.UTF8.GetBytes(key);
                desCrypto.IV = Encoding.UTF8.GetBytes(strIV);
                ICryptoTransform encryptor = desCrypto.CreateEncryptor();
                byte[] bInput = Encoding.UTF8.GetBytes(originalValue);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write);
                cStream.Write(bInput, 0, bInput.Length);
                // FlushFinalBlock writes the last padded block; without it the final bytes would
                // be missing from mStream. An empty input still yields one 8-byte block.
                cStream.FlushFinalBlock();
                cStream.Close();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch { }
            // Reached only when an exception was caught, for example for a null originalValue.
            return "";
        }

        /// <summary>
        /// 对数据进行DES解密
        /// </summary>
        /// <param name="encryptedValue">已加密数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        internal static string DESDecrypt(string encryptedValue, string key)
        {
            // Null or empty input returns an empty string without touching the key.
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return "";
            }
            try
            {
                key += "12345678";
                string strIV = key + "12345678";
                key = key.Substring(0, 8);
                strIV = strIV.Substring(0, 8);
                DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                desCrypto.Key = Encoding.UTF8.GetBytes(key);
                desCrypto.IV = Encoding.UTF8.GetBytes(strIV);
                ICryptoTransform decryptor = desCrypto.CreateDecryptor();
                byte[] bInput = Convert.FromBase64String(encryptedValue);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Write);
                cStream.Write(bInput, 0, bInput.Length);
                // With a wrong key or corrupted data, the padding check here usually throws. Like
                // a bad Base64 string at FromBase64String, this ends in the empty-string return
                // below.
                cStream.FlushFinalBlock();
                cStream.Close();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch { }
            return "";
        }
        #endregion
        #region Ini文件操作函数
        internal static class SIIniFile
        {
            [DllImport("kernel32")]
            static extern long WritePrivateProfileString(string strSection, string strKey, string strVal, string strFilePath);
            [DllImport("kernel32")]
            static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, System.Text.StringBuilder retVal, int iSize, string strfilePath);
            /// <summary>
            /// 设置INI文件的值
            /// </summary>
            /// <param name="section">域名</param>
            /// <param name="key">键名</param>
            /// <param name="value">新的键值</param>
            /// <param name="filePath">Ini文件路径</param>
            internal static long SetLocalSysParam(string section, string key, string value, string filePath)
            {
                return WritePrivateProfileString(section, key, value, filePath);
            }
            /// <summary>
            /// 获取INI文件的值
            /// </summary>
            /// <param name="section">域名</param>
            /// <param name="key">键名</param>
            /// <param name="def"></param>
            /// <param name="filePath">Ini文件路径</param>
            /// <returns></returns>
            internal static string GetLocalSysParam(string section, string key, string def, string filePath)
            {
                try
                {
                    // 32767 characters is the buffer size passed to GetPrivateProfileString, so
                    // longer values come back cut to fit. The def value is returned when the key
                    // or file is absent.
                    System.Text.StringBuilder s = new System.Text.StringBuilder(32767);
                    GetPrivateProfileString(section, key, def, s, 32767, filePath);
                    return s.ToString();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion
    }
}
