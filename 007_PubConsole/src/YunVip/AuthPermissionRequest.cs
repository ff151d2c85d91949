using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 管理权限接口设置参数
    /// </summary>
    [Serializable]
    public class AuthPermissionRequest
    {
        /// <summary>
        /// 成员账号
        /// </summary>
        public string managerAccount { get; set; }
        /// <summary>
        /// 商户编号，后台设置，无需页面传递
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 权限平台编号（1：CRM）
        /// </summary>
        public int platformId { get; set; }
        /// <summary>
        /// 资源编号集合
        /// </summary>
        public int[] resourceIdList { get; set; }
        /// <summary>
        /// 角色编号集合
        /// </summary>
        public long[] roleIdList { get; set; }
        /// <summary>
        /// 更新人id，无需页面设置，后台根据登录人员设置
        /// </summary>
        public long updatedBy { get; set; }
    }
}
