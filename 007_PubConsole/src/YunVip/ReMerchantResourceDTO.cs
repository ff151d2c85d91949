using System;
using System.Collections.Generic;

namespace PubConsole.YunVip
{
    /// <summary>
    /// 资源类
    /// </summary>
    [Serializable]
    public class ReMerchantResourceDTO
    {
        /// <summary>
        /// 子集合
        /// </summary>
        public List<ReMerchantResourceDTO> children { get; set; }
        /// <summary>
        /// 引用权限编码
        /// </summary>
        public string citedPermission { get; set; }
        /// <summary>
        /// 菜单图标文件名
        /// </summary>
        public string icon { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 菜单链接URL取值范围)
        /// </summary>
        public string menuUrl { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 父资源编号
        /// </summary>
        public long parentId { get; set; }
        /// <summary>
        /// 权限编码
        /// </summary>
        public string permission { get; set; }
        /// <summary>
        /// 权限类别
        /// </summary>
        public string permissionCategory { get; set; }
        /// <summary>
        /// 资源类型(1:菜单 2:接口 3:按钮)
        /// </summary>
        public int resourceType { get; set; }
        /// <summary>
        /// 显示标识:0不显示 1显示)
        /// </summary>
        public int showFlag { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 目标类型(_blank _parent _self )
        /// </summary>
        public string target { get; set; }
    }
}
