using System.Runtime.InteropServices;
using System.Text;

namespace PubElecApi
{
    /// <summary>
    /// SIIniFile
    /// </summary>
    public static class SIIniFile
    {
        #region read and set elecparam ini
        /// <summary>
        /// WritePrivateProfileString
        /// </summary>
        /// <param name="strSection"></param>
        /// <param name="strKey"></param>
        /// <param name="strVal"></param>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string strSection, string strKey, string strVal, string strFilePath);
        /// <summary>
        /// GetPrivateProfileString
        /// </summary>
        /// <param name="strSection"></param>
        /// <param name="strKey"></param>
        /// <param name="strDef"></param>
        /// <param name="retVal"></param>
        /// <param name="intSize"></param>
        /// <param name="strfilePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDef, StringBuilder retVal, int intSize, string strfilePath);
        /// <summary>
        /// 保存系统参数
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static long SetLocalSysParam(string section, string key, string value, string filePath)
        {
            return WritePrivateProfileString(section, key, value, filePath);
        }
        /// <summary>
        /// 获取系统参数
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetLocalSysParam(string section, string key, string def, string filePath)
        {
            var stringBuilder = new StringBuilder(255);
            GetPrivateProfileString(section, key, def, stringBuilder, 255, filePath);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// IniFile
        /// </summary>
        public static string IniFile = System.Environment.CurrentDirectory + "\\scaleaddress_new.ini";
        /// <summary>
        /// AppIniFile
        /// </summary>
        public static string AppIniFile = System.Environment.CurrentDirectory + "\\ElectronicScale.ini";

        #endregion
    }
}
