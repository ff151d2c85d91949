using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PubConsole.Reco
{
    #region 下面代码主要用于推荐商品
    /// <summary>
    /// 初始化数据对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class InitRecoJson
    {
        /// <summary>
        /// 小票机方案编号
        /// </summary>
        public string ProductId { get; set; }
        /// <summary>
        /// 小票机方案名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 数据库服务器名称
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// 连接数据库账号
        /// </summary>
        public string LogId { get; set; }
        /// <summary>
        /// 连接数据库密码
        /// </summary>
        public string LogPass { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public string OperId { get; set; }
        /// <summary>
        /// 主部门编号
        /// </summary>
        public string zbBranchNo { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 传递仓库编号
        /// </summary>
        public string StockNo { get; set; }
        /// <summary>
        /// 系统程序路径
        /// </summary>
        public string AppDir { get; set; }
        /// <summary>
        /// 操作员授权部门编号
        /// </summary>
        public string Oper_GrantBranch { get; set; }
        /// <summary>
        /// 客户RESTfulAPI地址
        /// </summary>
        public string webApiUrl { get; set; }
    }

    /// <summary>
    /// 推荐设置数据对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class RecoSetJson
    {
        /// <summary>
        /// 授权选择字符串
        /// </summary>
        public string GrantString { get; set; }
    }

    /// <summary>
    /// 添加还未推荐的商品数据对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class NotRecoItemJson
    {
        /// <summary>
        /// 商品状态SQL
        /// </summary>
        public string ItemStatusSQL { get; set; }
        /// <summary>
        /// 授权
        /// </summary>
        public string GrantString { get; set; }
        /// <summary>
        /// 屏显窗体的高度
        /// </summary>
        public string yPos { get; set; }
    }
    /// <summary>
    /// 推荐热销商品数据对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class RecoHotItemJson
    {
        /// <summary>
        /// 商品状态SQL
        /// </summary>
        public string ItemStatusSQL { get; set; }
        /// <summary>
        /// 授权
        /// </summary>
        public string GrantString { get; set; }
        /// <summary>
        /// 屏显窗体的高度
        /// </summary>
        public string yPos { get; set; }
    }

    /// <summary>
    /// 推荐商品日结数据对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class RecoDaySumJson
    {
        /// <summary>
        /// 授权选择字符串
        /// </summary>
        public string GrantString { get; set; }
    }

    /// <summary>
    /// 获取已设置推荐定义参数对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class GetRelaItemParamJson
    {
        /// <summary>
        /// 已购商品编码
        /// </summary>
        public string ItemNo { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 显示商品总数
        /// </summary>
        public int QtyPerBat { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 特价商品列表前置 1是   0否
        /// </summary>
        public string SpecItemFirst { get; set; }
    }

    /// <summary>
    /// 获取已设置推荐商品记录集
    /// </summary>
    [Serializable]
    public class RelaItemRecordJson
    {
        /// <summary>
        /// 调用结果代码
        /// 0失败，1成功
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 返回失败原因
        /// </summary>
        public string ErrorMessage { get; set; }
        public List<RelaItemRecordData> DataList = new List<RelaItemRecordData>();
    }

    /// <summary>
    /// 获取已设置推荐商品记录数据
    /// </summary>
    [Serializable]
    public class RelaItemRecordData
    {
        /// <summary>
        /// 购买商品编码
        /// </summary>
        public string ItemNo { get; set; }
        /// <summary>
        /// 购买商品购买次数
        /// </summary>
        public int ItemTimes { get; set; }
        /// <summary>
        /// 关联商品编码
        /// </summary>
        public string RelaItemNo { get; set; }
        /// <summary>
        /// 关联商品名称
        /// </summary>
        public string RelaItemName { get; set; }
        /// <summary>
        /// 关联商品规格
        /// </summary>
        public string RealItemSize { get; set; }
        /// <summary>
        /// 关联商品单位
        /// </summary>
        public string RealItemUnitNo { get; set; }
        /// <summary>
        /// 关联商品购买次数
        /// </summary>
        public int RelaItemTimes { get; set; }
        /// <summary>
        /// 关联次数
        /// </summary>
        public int TogTimes { get; set; }
        /// <summary>
        /// 关联度
        /// </summary>
        public decimal Sim { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int RowNum { get; set; }
        /// <summary>
        /// 显示数量
        /// </summary>
        public int MaxNum { get; set; }
        /// <summary>
        /// 关联商品零售价
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>
        /// 特价
        /// </summary>
        public decimal? SpecPrice { get; set; }
        /// <summary>
        /// 折扣截止日期
        /// </summary>
        public string SpecEnddate { get; set; }
    }

    /// <summary>
    /// 获取会员已设置推荐定义参数对象
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class GetVipRelaItemParamJson
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardId { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 显示商品总数
        /// </summary>
        public int QtyPerBat { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 是否特价商品前置 1是   0否
        /// </summary>
        public string SpecItemFirst { get; set; }
    }

    /// <summary>
    /// 会员获取已设置推荐商品记录集
    /// </summary>
    [Serializable]
    public class VipRelaItemRecordJson
    {
        /// <summary>
        /// 调用结果代码
        /// 0失败，1成功
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 返回失败原因
        /// </summary>
        public string ErrorMessage { get; set; }
        public List<VipRelaItemRecordData> DataList = new List<VipRelaItemRecordData>();
    }

    /// <summary>
    /// 会员获取已设置推荐商品记录数据
    /// </summary>
    [Serializable]
    public class VipRelaItemRecordData
    {
        /// <summary>
        /// 购买商品编码
        /// </summary>
        public string ItemNo { get; set; }
        /// <summary>
        /// 关联商品编码
        /// </summary>
        public string RelaItemNo { get; set; }
        /// <summary>
        /// 关联商品名称
        /// </summary>
        public string RelaItemName { get; set; }
        /// <summary>
        /// 关联商品规格
        /// </summary>
        public string RealItemSize { get; set; }
        /// <summary>
        /// 关联商品单位
        /// </summary>
        public string RealItemUnitNo { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int RowNum { get; set; }
        /// <summary>
        /// 显示数量
        /// </summary>
        public int MaxNum { get; set; }
        /// <summary>
        /// 关联商品零售价
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>
        /// 特价
        /// </summary>
        public decimal? SpecPrice { get; set; }
        /// <summary>
        /// 折扣截止日期
        /// </summary>
        public string SpecEnddate { get; set; }
        /// <summary>
        /// 是否可能商品
        /// </summary>
        public string RecFlag { get; set; }
    }

    /// <summary>
    /// 获取已设置热销推荐商品行数
    /// 参数json-数据结构
    /// </summary>
    [Serializable]
    public class GetHotRecoItemParamJson
    {
        /// <summary>
        /// 部门编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 显示商品总数
        /// </summary>
        public int QtyPerBat { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int Batch { get; set; }
    }

    /// <summary>
    /// 获取已设置热销推荐商品记录集
    /// </summary>
    [Serializable]
    public class HotRecoItemRecordJson
    {
        /// <summary>
        /// 调用结果代码
        /// 0失败，1成功
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 返回失败原因
        /// </summary>
        public string ErrorMessage { get; set; }
        public List<HotRecoItemRecordData> DataList = new List<HotRecoItemRecordData>();
    }

    /// <summary>
    /// 获取已设置热销推荐商品记录数据
    /// </summary>
    [Serializable]
    public class HotRecoItemRecordData
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string ItemNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string ItemSize { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string UnitNo { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int RowNum { get; set; }
        /// <summary>
        /// 显示数量
        /// </summary>
        public int MaxNum { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>
        /// 特价
        /// </summary>
        public decimal? SpecPrice { get; set; }
        /// <summary>
        /// 折扣截止日期
        /// </summary>
        public string SpecEnddate { get; set; }
    }
    #endregion
}
