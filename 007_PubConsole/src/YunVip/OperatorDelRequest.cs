using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 商户删除成员参数
    /// </summary>
    [Serializable]
    public class OperatorDelRequest
    {
        /// <summary>
        /// 成员账户列表
        /// </summary>
        public string[] managerAccounts { get; set; }
        /// <summary>
        /// 商户编号，后台设置，无需页面传递
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 更新人id：后台设置，无需页面传递
        /// </summary>
        public long updatedBy { get; set; }
    }
}
