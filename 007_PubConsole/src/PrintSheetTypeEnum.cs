/*
 * Print sheet kinds numbered implicitly in declaration order from NONE (0), so inserting or
 * reordering members shifts every later value; SheetProm, for example, is 36.
 */
namespace PubConsole
{

    public enum PrintSheetTypeEnum
    {
        NONE,
        SaleOrderSheet,
        SheetSO,
        SheetRI,
        PurOrderSheet,
        SheetPI,
        SheetRO,
        SheetCR,
        SheetOO,
        PcPriceSheet,
        ChangerPriceSheet,
        SheetPD,
        SaleOutResultSheet,//出库单(生成销售后)
        CusSupCostSheet,
        PaymentSheet,
        RecPaySheet,
        ChangerBsePriceSheet,
        PNCustsPriceSheet,
        SheetAP,
        SheetDY,
        SheetDI,
        SheetDO,
        SheetMD,
        SheetCH,
        SheetJK,
        SheetYP,
        SheetRP,
        SheetPosTmpl,
        SheetBO,
        SheetIO,
        SheetQS,
        SheetQB,
        SheetPx,
        SheetPE,
        SheetDC,
        SheetQX,
        SheetProm
    }
}
