/*
 * Reads one registry value as a string from a path written as a hive name, a backslash, then a
 * subkey. If opening the key or reading the value fails, it returns the caller's default instead.
 */
using Microsoft.Win32;

namespace PubElecApi
{
    /// <summary>
    /// RegistryHelper类
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// 读取注册表键值
        /// </summary>
        /// <param name="regPath"></param>
        /// <param name="regKey"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static string GetRegistryKey(string regPath, string regKey, string def)
        {
            // regPath must contain a backslash: with none, IndexOf gives -1 and Substring throws
            // before the try block. Example: HKEY_CURRENT_USER\Software\App splits into
            // HKEY_CURRENT_USER and Software\App.
            string sKeyName = regPath.Substring(0, regPath.IndexOf('\\'));
            string sSubKeyName = regPath.Substring(regPath.IndexOf('\\') + 1);
            string sValue;
            RegistryKey key = null;
            try
            {
                switch (sKeyName)
                {
                    case "HKEY_LOCAL_MACHINE":
                        key = Registry.LocalMachine.OpenSubKey(sSubKeyName);
                        break;
                    case "HKEY_CLASS_ROOT":
                    case "HKEY_CLASSES_ROOT":
                        key = Registry.ClassesRoot.OpenSubKey(sSubKeyName);
                        break;
                    case "HKEY_CURRENT_USER":
                        key = Registry.CurrentUser.OpenSubKey(sSubKeyName);
                        break;
                    case "HKEY_USERS":
                        key = Registry.Users.OpenSubKey(sSubKeyName);
                        break;
                    case "HKEY_CURRENT_CONFIG":
                        key = Registry.CurrentConfig.OpenSubKey(sSubKeyName);
                        break;
                    // Any hive name not matched above falls back to HKEY_LOCAL_MACHINE.
                    default:
                        key = Registry.LocalMachine.OpenSubKey(sSubKeyName);
                        break;
                }
                // A missing subkey leaves key null, and a missing value makes GetValue return
                // null; both throw here and end in the catch, which returns def while finally
                // still closes any opened key.
                sValue = key.GetValue(regKey).ToString();
            }
            catch
            {
                return def;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
            return sValue;
        }
    }
}
