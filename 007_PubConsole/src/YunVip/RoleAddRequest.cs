using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 商户上传角色信息参数
    /// </summary>
    [Serializable]
    public class RoleAddRequest
    {
        /// <summary>
        /// 角色CODE
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// id
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 商户编号，后台设置，无需页面传递
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 角色名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 权限平台编号（1：CRM）
        /// </summary>
        public int platformId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 资源编号ID集合
        /// </summary>
        public long[] resoureIds { get; set; }
        /// <summary>
        /// 修改人id，不用设置，系统自动更新
        /// </summary>
        public long updatedBy { get; set; }
    }
}
