using System.Data.SqlClient;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// POS 系统参数
    /// </summary>
    public class PosBiz : BizBase
    {
        /// <summary>
        /// 从 t_sys_system 重新读取微商店密钥和偏移量，有变化时返回 true
        /// </summary>
        public bool LoadSystemParam()
        {
            bool change = false;
            string key = GetSysParm("wxsf_privateSecretKey");
            string iv = GetSysParm("wxsf_privateSecretOffset");
            if (key.Length > 0 && MSConfig.PrivateKey != key)
            {
                MSConfig.PrivateKey = key;
                change = true;
            }
            if (iv.Length > 0 && MSConfig.IV != iv)
            {
                MSConfig.IV = iv;
                change = true;
            }
            return change;
        }

        private string GetSysParm(string sys_var_id)
        {
            return UData.TryConvertString(ExecuteScalar("select sys_var_value from t_sys_system with(nolock) where sys_var_id=@sys_var_id", new SqlParameter("@sys_var_id", sys_var_id)));
        }
    }
}
