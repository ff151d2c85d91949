namespace PubConsole
{

    /// <summary>
    /// Values go in blocks of ten per module: 10 for daily trading, 20 for membership, 30 for
    /// stock, 40 for distribution, 50 for assets, 60 for wholesale, 70 for purchasing and 90 for
    /// system, with each module's screens following its base value.
    /// </summary>
    public enum ImageModel
    {
        NONE=0,
        Refresh = 1,//刷新
        Rtm = 10,//日交易管理
        Rtm_PosSale = 11,//基本销售处理
        Rtm_Saleflow = 12,//销售流水
        Rtm_OperAcount = 13,//收银员流水
        Rtm_SaleSummary = 14,//销售日报表
        Rtm_SaleSumTime = 15,//销售分时表
        Rtm_SalerSummary = 16,//收银员报表
        Rtm_PrintSet=17,//打印机设置
        Rtm_SetUp = 18,//系统设置
        Rtm_DeviceSet=19,//设备配置 小票机 小钱箱 扫码枪
        Vip = 20,//会员销售管理
        Vip_BaseInfo = 21,//会员资料

        Vip_ChangeCard = 22,//会员换卡
        Vip_SaveAmtAdd = 23,//储值充值
        Vip_GiftInfo = 24,//赠品信息
        Vip_GiftAcc = 25,//赠品发放
        Vip_SaveProjectAdd = 26,//疗程充值
        Vip_JfToSav = 27,//积分折现
        Vip_JfAdd = 28,//积分调整

        Vip_SaleRpt = 29,//会员销售日报表
        Stm = 30,//进销存
        Stm_PDInit = 31,//盘点初始化
        Stm_SheetCR = 32,//盘点处理
        Stm_SheetPD = 33,//盘点调整单
        Stm_SheetOO = 34,//其他出库单
        Stm_PDRpt = 35,//盘点调整统计

        Stm_StockRpt = 36,//进销存查询
        Stm_OtherStockRpt = 37,//其它出入库统计
        Stm_ExcepStockRpt = 38,//异动统计表

        //配货
        Dcm = 40,
        Dcm_SheetDy = 41,
        Dcm_SheetAP = 42,//AP配货申请单
        Dcm_SheetDI = 43,//DI配货入库单
        Dcm_SheetDO = 44,//DO配货出库单
        Dcm_ApproveBranch = 45,//配货门店审批

        Dcm_BranchAddRpt = 46,//门店进货统计
        Dcm_DRpt = 47,//配货统计
        
        //资产调拨
        Fim = 50,
        Fim_SheetAO = 51,
        Fim_AOSummary =52,//资产调拨统计

        Wsm = 60,//批发管理

        Wsm_CustInfo = 61,//批发客户资料
        Wsm_SheetSO = 62,//批发发货单
        Wsm_SheetRI = 63,//批发退货单
        Wsm_Summary = 64,//批发业务统计表

        Wsm_CustSummary = 65,//批发客户统计
        Wsm_CustAmt = 66,//业绩统计
        Wsm_SheetRP = 67,//批发核销
        Wsm_OperSummary = 68,//批发人员统计

        Pur = 70,//采购管理
        Pur_SheetPI = 71,//采购入库单

     

        //系统管理
        Sys = 90,
        Sys_DayAlert=91,//日结提示
        Sys_Notice = 92,//通知公告
        Sys_OperLog = 93,//操作日志
        Sys_About = 94,//关于

        #region YVip-POS储值界面
        /// <summary>
        /// These stored-value screens sit after the system block at 95 to 97 rather than in the
        /// membership block, because the 20s block is already full up to 29.
        /// </summary>
        VipStoredFlow = 95,
        VipStored = 96,
        VipStoredSaleFlow = 97,
        #endregion

        /// <summary>
        /// From 98 onward the values run past 100, so they no longer follow the ten-per-module
        /// layout and a module cannot be worked out by dividing by ten.
        /// </summary>
        ItemDeposit = 98,//商品寄售
        ItemWithdraw = 99,//商品撤柜
        DepositQuery = 100,//寄售统计表
        BatchStockQuery = 101,//批号库存统计表
        SubcodeStockQuery = 102,//条码库存统计表
        StockDetailQuery = 103, //查库存
    }

}
