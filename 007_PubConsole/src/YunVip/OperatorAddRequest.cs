using System;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 上传成员增加和修改参数
    /// </summary>
    [Serializable]
    public class OperatorAddRequest
    {
        /// <summary>
        /// 权限平台编码（1：CRM）
        /// </summary>
        public int authPlatform { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 管理员id，没有则必填
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 登录ip
        /// </summary>
        public string loginIp { get; set; }
        /// <summary>
        /// 管理员账号
        /// </summary>
        public string managerAccount { get; set; }
        /// <summary>
        /// 管理员姓名
        /// </summary>
        public string managerName { get; set; }
        /// <summary>
        /// 管理类型:1:管理员 2:录单人员
        /// </summary>
        public int managerType { get; set; }
        /// <summary>
        /// 商户编号，后台设置，无需页面传递
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 权限设定取值范围(1:系统管理员 2:商户管理员 3:商户操作员)
        /// </summary>
        public int permissionTarget { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string photo { get; set; }
        /// <summary>
        /// 备注信息
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 更新资源标志：0:不更新1:更新
        /// </summary>
        public int updateResourceFlag { get; set; }
        /// <summary>
        /// 资源id列表
        /// </summary>
        public long[] resourceIdList { get; set; }
        /// <summary>
        /// 角色id列表
        /// </summary>
        public long[] roleIdList { get; set; }
        /// <summary>
        /// 加密盐
        /// </summary>
        public string salt { get; set; }
        /// <summary>
        /// 性别:0保密1男2女
        /// </summary>
        public int sex { get; set; }
        /// <summary>
        /// 状态:0 启用1在职2离职3逻辑图删除
        /// </summary>
        public int state { get; set; }
        /// <summary>
        /// 修改人id，不用设置，系统自动更新
        /// </summary>
        public long updatedBy { get; set; }
    }
}
