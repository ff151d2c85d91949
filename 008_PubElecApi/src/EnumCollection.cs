namespace PubElecApi
{
    /// <summary>
    /// 单据类型
    /// </summary>
    public enum SheetTransNo
    {
        /// <summary>
        /// 空
        /// </summary>
        None = -1,
        /// <summary>
        /// 进货订单
        /// </summary>
        PI,
        /// <summary>
        /// 销售订单
        /// </summary>
        SO,
        /// <summary>
        /// 进货单
        /// </summary>
        RI,
        /// <summary>
        /// 销售出库单
        /// </summary>
        OO,
        /// <summary>
        /// 收款单
        /// </summary>
        CR,
        /// <summary>
        /// 付款单
        /// </summary>
        PD,
        /// <summary>
        /// 并板单
        /// </summary>
        FB,
        /// <summary>
        /// 借用单
        /// </summary>
        RP,
        /// <summary>
        /// 应付款单
        /// </summary>
        AP,
        /// <summary>
        /// 抽单
        /// </summary>
        DY,
        /// <summary>
        /// 出门出库单
        /// </summary>
        DO,
        /// <summary>
        /// 进门入库单
        /// </summary>
        DI,
        /// <summary>
        /// 缴款单
        /// </summary>
        CF,
        /// <summary>
        /// 质检单
        /// </summary>
        BO,
        /// <summary>
        /// 保质管理
        /// </summary>
        BA,
        /// <summary>
        /// 盘损单
        /// </summary>
        RO,
        /// <summary>
        /// 销售退货单
        /// </summary>
        PX,
        /// <summary>
        /// 盘点单
        /// </summary>
        MD,
        /// <summary>
        /// 技工单
        /// </summary>
        JK
    }

    /// <summary>
    /// 价格版本
    /// </summary>
    public enum ProductVer
    {
        /// <summary>
        /// 买卖通V9
        /// </summary>
        ZM9,
        /// <summary>
        /// 买卖通V10
        /// </summary>
        ZM10,
        /// <summary>
        /// 标签V3
        /// </summary>
        ZMBALV3,
        /// <summary>
        /// 收银微商城版本
        /// </summary>
        STOREV8,
        /// <summary>
        /// 收银3G版本
        /// </summary>
        STOREV9,
        /// <summary>
        /// 水果商城版本
        /// </summary>
        ESHOP4,
        /// <summary>
        /// 母T版本
        /// </summary>
        ISSBAKEV9,
        /// <summary>
        /// 母T版本
        /// </summary>
        ISSYYTV3,
        /// <summary>
        /// 微下单专业版
        /// </summary>
        SXPOS8,
        /// <summary>
        /// 四合一(债权版)
        /// </summary>
        ESTORE10,
        /// <summary>
        /// 四合一-期初（总部版）
        /// </summary>
        HBPOSEV9,
        /// <summary>
        /// 智合门店版
        /// </summary>
        HBPOSEPRO,
        /// <summary>
        /// 标签V8
        /// </summary>
        ZMBALV8,
        /// <summary>
        /// 母点云标签母版
        /// </summary>
        ABMYV7,
        /// <summary>
        /// 微下单专业（标识）
        /// </summary>
        SXPOSFLAG10
    }

    /// <summary>
    /// 0：无过滤
    /// 1：供应商+品类+品牌
    /// 2：供应商+品类
    /// 3：供应商+品牌
    /// </summary>
    public enum FilterMode
    {
        /// <summary>
        /// 无过滤
        /// </summary>
        None = 0,

        /// <summary>
        /// 供应商+品类+品牌
        /// </summary>
        Supplier = 1,

        /// <summary>
        /// 供应商+品类
        /// </summary>
        Cls = 2,


        /// <summary>
        /// 供应商+品牌
        /// </summary>
        Brand = 3,
    }
}
