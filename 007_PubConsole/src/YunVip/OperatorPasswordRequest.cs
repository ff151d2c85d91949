using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 获取商户重置密码的参数
    /// </summary>
    [Serializable]
    public class OperatorPasswordRequest
    {
        /// <summary>
        /// 管理员账户
        /// </summary>
        public string managerAccount { get; set; }
        /// <summary>
        /// 商户编号，后台设置，无需页面传递
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 新密码:----有新密码则使用oldPassword为加密盐修改密码
        /// </summary>
        public string newPassword { get; set; }
        /// <summary>
        /// 原密码:----添加个人信息需要必填，同时不需要修改为资源
        /// </summary>
        public string oldPassword { get; set; }
        /// <summary>
        /// 修改人id：--server
        /// </summary>
        public long updatedBy { get; set; }
    }
}
