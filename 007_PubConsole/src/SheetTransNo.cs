namespace PubConsole
{
    /// <summary>
    /// None is -1, so a default 0 is PI, not None. Values must stay fixed because sheet types are
    /// identified by these numbers.
    /// </summary>
    public enum SheetTransNo
    {
        None=-1,
        PI=0,
        SO=1//销售
        , RI=2//退货
        , OO=3//其它出库
        , CR=4//盘点录入
        , PD=5//盘点调整
        , FB=6//配货补货
        ,RP = 7//核销
        ,AP=8//配货申请
        ,DY=9//要货
        ,DO=10//配货出库
        , DI = 11
        , CF = 12 //（加工生产）
        , BO = 13 //商品组装
        , BA = 14 //组装解除
        , RO = 15//采购退货
        , PX = 16//形象店配货
        , MD = 17//机构数据更新
        ,JK=18//借款单
        ,CH=19//借货单
        ,ST = 20 //调价单
        ,TA = 21//异常库其它出库
        ,YP = 22//样品出库单
        ,JC = 23//机构申请单
        ,PS = 24
    }
}
