/*
 * Holds one system setting as internal string fields that only code in the same assembly can
 * reach: an id, name, value, description, flags, memo, branch and operator. is_changed starts as
 * "否", sys_ver_flag as "1" and branch_no as "000".
 */
namespace PubConsole
{
    /// <summary>
    /// 系统变量表 (507)
    /// </summary>
    class t_sys_system
    {
        #region 构造函数
        /// <summary>
        /// The empty constructor leaves every field at its initializer, so a new object holds empty
        /// strings apart from the three fields with set defaults.
        /// </summary>
        public t_sys_system()
        { }
        #endregion

        #region Model
        /// <summary>
        /// 变量ID
        /// </summary>
        internal string sys_var_id = string.Empty;

        /// <summary>
        /// 变量名称
        /// </summary>
        internal string sys_var_name = string.Empty;

        /// <summary>
        /// 变量值
        /// </summary>
        internal string sys_var_value = string.Empty;

        /// <summary>
        /// 变量已设置标志
        /// </summary>
        internal string is_changed = "否";

        /// <summary>
        /// 变量描述
        /// </summary>
        internal string sys_var_desc = string.Empty;

        /// <summary>
        /// 可选参数版本(类别)
        /// </summary>
        internal string sys_ver_flag = "1";

        /// <summary>
        /// 初始化标志
        /// </summary>
        internal string sys_inited = string.Empty;

        /// <summary>
        /// 附注
        /// </summary>
        internal string memo = string.Empty;

        /// <summary>
        /// 所属分店
        /// </summary>
        internal string branch_no = "000";

        /// <summary>
        /// 操作员
        /// </summary>
        internal string oper_id = string.Empty;
        #endregion
    }
}
