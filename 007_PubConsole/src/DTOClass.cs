/*
 * Holds the store software's shared parameter and result records. ResultClass gives an
 * ErrorCode/ErrorMessage pair that ResultList<T> and ResultListData<T> extend with a generic
 * payload, named data in one and Data in the other, so their serialized keys differ.
 * InitParamClass carries connection, store, operator and product settings. The Prom* classes and
 * RelateParm carry promotion inputs and outputs: switches are strings in most classes but bools in
 * RelateParm. Every class is [Serializable], and binary serialization of any of them also needs
 * each nested type to be serializable.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace PubConsole
{
    /// <summary>
    /// 返回值基类
    /// </summary>
    [Serializable]
    public class ResultClass
    {
        /// <summary>
        /// 错误代码 0 为正常
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrorMessage { get; set; }
    }
    /// <summary>
    /// 返回结果集DataSet基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ResultList<T> : ResultClass
    {
        /// <summary>
        /// 返回结果集 list 列表
        /// </summary>
        public T data { get; set; }
    }
    /// <summary>
    /// 返回结果集DataTable基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ResultListData<T> : ResultClass
    {
        /// <summary>
        /// 返回结果集 DataTable
        /// </summary>
        public T Data { get; set; }
    }

    /// <summary>
    /// 程序主要初始化参数
    /// </summary>
    [Serializable]
    public class InitParamClass
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public string ProductId { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 服务器连接字符串
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 数据库
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// 远程用户ID
        /// </summary>
        public string LogId { get; set; }
        /// <summary>
        /// 远程密码
        /// </summary>
        public string LogPass { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string OperId { get; set; }
        /// <summary>
        /// 放单总柜
        /// </summary>
        public string zbBranchNo { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 库存门店
        /// </summary>
        public string StockNo { get; set; }
        /// <summary>
        /// 应用程序路径
        /// </summary>
        public string AppDir { get; set; }
        /// <summary>
        /// 是否跟据id取本地库查询
        /// </summary>
        public string NeedLocalDb { get; set; }
        /// <summary>
        /// 连接状态
        /// </summary>
        public string IsConnectServer { get; set; }
        /// <summary>
        /// 业务员权限
        /// </summary>
        public string Oper_GrantBranch { get; set; }
        /// <summary>
        /// 价格权限
        /// </summary>
        public string PriceGrant { get; set; }
        /// <summary>
        /// web 地址
        /// </summary>
        public string webApiUrl { get; set; }

        /// <summary>
        /// Like most switches in this class, IsNetCall is a string and starts null on a new
        /// instance. Nothing here fixes its allowed values, so any check against it has to allow
        /// for null.
        /// </summary>
        public string IsNetCall { get; set; }
        /// <summary>
        /// 不存在时是否网络调用
        /// </summary>
        public string IsNotOnlineInf { get; set; }
        /// <summary>
        /// 0 促销直接赠送 1 促销打包销售
        /// </summary>

        public string IsPOS { get; set; }
        /// <summary>
        /// 加密狗 id
        /// </summary>

        public string DogId { get; set; }
        /// <summary>
        /// 产品序号ID
        /// </summary>
        public string ProductNumId { get; set; }
        /// <summary>
        /// 产品简称
        /// </summary>
        public string ProductShortName { get; set; }
        /// <summary>
        /// pos机ID
        /// </summary>
        public string PosId { get; set; }
    }
    /// <summary>
    /// 打包类参数
    /// </summary>
    [Serializable]
    public class PromTransClass
    {
        /// <summary>
        /// 远程服务器连接字符串
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 数据库
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// 连接id
        /// </summary>
        public string LogId { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string LogPass { get; set; }
        /// <summary>
        /// 上传下载 0 初始股数据 1 下载 2 上传 -1 退出
        /// </summary>
        public string DUFlag { get; set; }
    }
    /// <summary>
    /// 打包设置参数
    /// </summary>
    [Serializable]
    public class PromSetClass
    {
        /// <summary>
        /// yPos串
        /// </summary>
        public string grantString { get; set; }
    }
    /// <summary>
    /// 活动转换参数
    /// </summary>
    [Serializable]
    public class PromConvetClass
    {
        /// <summary>
        /// yPos串
        /// </summary>
        public string grantString { get; set; }
    }
    /// <summary>
    /// 管理打包参数
    /// </summary>
    [Serializable]
    public class PromManClass
    {
        /// <summary>
        /// 打包金额
        /// </summary>
        public string PlanNo { get; set; }
        /// <summary>
        /// 按赠送流水 false 或 按赠送金额 true
        /// </summary>
        public string AccFlag { get; set; }
        /// <summary>
        /// 按单品 true 或按整单 false
        /// </summary>
        public string GiftFlag { get; set; }
        /// <summary>
        /// 按折扣false 或按折让 true
        /// </summary>
        public string DecRateFlag { get; set; }
        /// <summary>
        /// 全部 。 1 类别 0 ,单品 2
        /// </summary>
        public string ItemStatusSQL { get; set; }
        /// <summary>
        /// yPos串
        /// </summary>
        public string GrantString { get; set; }
        /// <summary>
        /// 跟据ypos
        /// </summary>
        public string yPos { get; set; }
        /// <summary>
        /// 流程类型
        /// </summary>
        public string NotUseFQ { get; set; }
        /// <summary>
        /// 准备计算 true 或 实际计算 false
        /// </summary>
        public string SaveFlag { get; set; }
        /// <summary>
        /// 新旧 VIP
        /// </summary>
        public string VipNewFlag { get; set; }
    }
    /// <summary>
    /// 报表查询参数
    /// </summary>
    [Serializable]
    public class RptQueryClass
    {
        /// <summary>
        /// 报表名称
        /// </summary>
        public string RptName { get; set; }
        /// <summary>
        /// 报表中文名称
        /// </summary>
        public string RptChName { get; set; }
        /// <summary>
        /// ypos串
        /// </summary>
        public string GrantString { get; set; }
        /// <summary>
        /// ypos
        /// </summary>
        public string yPos { get; set; }
        /// <summary>
        /// 新旧 VIP
        /// </summary>
        public string VipNewFlag { get; set; }
        /// <summary>
        /// 按赠送流水 false 或 按赠送金额 true
        /// </summary>
        public string AccFlag { get; set; }
        /// <summary>
        /// 按单品 true 或按整单 false
        /// </summary>
        public string GiftFlag { get; set; }
    }
    /// <summary>
    /// 付款信息返回类
    /// </summary>
    [Serializable]
    public class PromPayWayClass
    {
        /// <summary>
        /// 程序段关联信息
        /// </summary>
        public RelateParm relateParm { get; set; }
        /// <summary>
        /// 结果返回信息
        /// </summary>
        public PromPayWayResult result { get; set; }
        /// <summary>
        /// 执行级别
        /// </summary>
        public string update_flag { get; set; }
    }
    /// <summary>
    /// 打包结果对象
    /// </summary>
    [Serializable]
    public class PromPayWayResult
    {
        /// <summary>
        /// 方案号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 分品类型
        /// </summary>
        public string spec_flag { get; set; }
        /// <summary>
        /// 促销优惠金额
        /// </summary>
        public decimal reduceAmt{ get; set; }
        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal amt { get; set; }
    }
    /// <summary>
    /// 打包对象
    /// </summary>
    [Serializable]
    public class PromSaleClass
    {
        /// <summary>
        /// 流水单信息
        /// </summary>
        public List<t_rm_saleflow> listSaleFlow { get; set; }
        /// <summary>
        /// 当前流水单信息
        /// </summary>
        public t_rm_saleflow saleflow { get; set; }
        /// <summary>
        /// 联系参数
        /// </summary>
        public RelateParm relateParm { get; set; }
        /// <summary>
        /// 赠送中的促销礼品行
        /// </summary>
        public List<t_rm_plan_gift> listGift { get; set; }
        /// <summary>
        /// 快满减计划信息
        /// </summary>
        public List<t_rm_plan_save> listSave { get; set; }
        /// <summary>
        /// 随机促销信息
        /// </summary>
        public PromRnInfo randInfo { get; set; }
        /// <summary>
        /// 立即执行标记
        /// </summary>
        public string update_flag { get; set; }
    }
    /// <summary>
    /// 程序段参少参数集
    /// </summary>
    [Serializable]
    public class RelateParm
    {
        
        /// <summary>
        /// 当前连接类型
        /// </summary>
        public bool IsConnectServer { get; set; }
        /// <summary>
        /// 弹出选中促销
        /// </summary>
        public bool is_PopSel { get; set; }
        /// <summary>
        /// 弹出选中促销
        /// </summary>
        public bool is_SelfPos { get; set; }
        /// <summary>
        /// 当前销售方式
        /// </summary>
        public string CurSaleWay { get; set; }
        /// <summary>
        /// 是否小票退货 0 或简单退货 1
        /// </summary>
        public bool IsReturnBySheet { get; set; }
        /// <summary>
        /// flag 0 返回 1 计算开始 2 计算结束 
        /// </summary>
        public string flag { get; set; }
        /// <summary>
        /// 支付单号
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal pay_amt { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string stockNo { get; set; }
        /// <summary>
        /// 会员门店
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }
        /// <summary>
        /// 新旧会员标记  旧0新 1
        /// </summary>
        public bool is_vip_new { get; set; }
        /// <summary>
        /// 会员生日日期
        /// </summary>
        public string vip_date { get; set; }
        /// <summary>
        /// 会员生日
        /// </summary>
        public string birthday { get; set; }
        /// <summary>
        /// 是否 后台启用高级版 空或0 不启用或停用 否则为高级版
        /// </summary>
        public string is_vip_plus { get; set; }
    }
    /// <summary>
    /// 促销说明信息
    /// </summary>
    [Serializable]
    public class PromHintInfo
    {
        /// <summary>
        /// 方案号
        /// </summary>
        public string PlanNo { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 数量描述行
        /// </summary>
        public List<string> DetailDescripitons { get; set; }
    }
    /// <summary>
    /// 注册用户信息
    /// </summary>
    [Serializable]
    public class RegUserInfo
    {
        /// <summary>
        /// 分部标记 0 总部 其他分部
        /// </summary>
        public string BranchFlag { get; set; }
        /// <summary>
        /// 注册类型 基础版，升级版
        /// </summary>
        public string RegType { get; set; }
        /// <summary>
        /// 加密狗ID
        /// </summary>
        public string dog { get; set; }
        /// <summary>
        /// 使用单位
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 门店 数
        /// </summary>
        public int UserNum { get; set; }
        /// <summary>
        /// 总部连接串
        /// </summary>
        public string hq_Server { get; set; }
        /// <summary>
        ///  连接数据库
        /// </summary>
        public string hq_database { get; set; }
        /// <summary>
        /// 连接ID
        /// </summary>
        public string hq_uid { get; set; }
        /// <summary>
        /// 连接密码
        /// </summary>
        public string hq_password { get; set; }
        /// <summary>
        /// 管理工具表中的ID
        /// </summary>
        public string IdHq { get; set; }
        /// <summary>
        /// 管理工具表中的ProductNumId 
        /// </summary>
        public string ProductVerHq { get; set; }
    }
	
	/// <summary>
    /// 管理软件--二维码信息
    /// </summary>
	[Serializable]
    public class qrCodeInfo
    {
        /// <summary>
        /// 扣款标识  获取成功1，未关注0,关注取消-1
        /// </summary>
        public string err { get; set; }
        /// <summary>
        /// 坐席定时接口调用频率s
        /// </summary>
        public string reqRate { get; set; }
        /// <summary>
        /// 扫描轮询的时间
        /// </summary>
        public string extReq { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName { set; get; }
    }
	
	
	/// <summary>
    /// 销售软件--关注信息
    /// </summary>
	[Serializable]
    public class qrUserInfo
    {
        /// <summary>
        /// openId
        /// </summary>
        public string openId { get; set; }
    }
}
