/*
 * Supports print template import. ReturnDefFileName maps a sheet type to its report definition
 * name, and SupplementNewCol adds data fields or report parameters to a template file for certain
 * sheet types. Every file edit goes through RdlUtil. In most branches, a namespace adjustment runs
 * before the fields are added.
 */
using System;
using System.Windows.Forms;
using PubConsole;

namespace PubConsole
{
    public class ImportPrintForm
    {
        /// <summary>
        /// Each listed type maps to a string identical to its enum member name. NONE and any enum
        /// member not listed return an empty string.
        /// </summary>
        public static string ReturnDefFileName(PrintSheetTypeEnum sheetType)
        {
            string ReportDef = string.Empty;
            switch (sheetType)
            {
                case PrintSheetTypeEnum.NONE:
                    break;
                case PrintSheetTypeEnum.SheetPx:
                    ReportDef = "SheetPx";
                    break;
                case PrintSheetTypeEnum.SheetPE:
                    ReportDef = "SheetPE";
                    break;
                case PrintSheetTypeEnum.SaleOrderSheet:
                    ReportDef = "SaleOrderSheet";
                    break;
                case PrintSheetTypeEnum.SheetSO:
                    ReportDef = "SheetSO";
                    break;
                case PrintSheetTypeEnum.SheetRI:
                    ReportDef = "SheetRI";
                    break;
                // These three types share one case label, and the nested checks pick the name. The
                // result is the same as having separate cases.
                case PrintSheetTypeEnum.PurOrderSheet:
                case PrintSheetTypeEnum.SheetPI:
                case PrintSheetTypeEnum.SheetRO:
                    if (sheetType == PrintSheetTypeEnum.PurOrderSheet)
                    {
                        ReportDef = "PurOrderSheet";
                    }
                    if (sheetType == PrintSheetTypeEnum.SheetPI)
                    {
                        ReportDef = "SheetPI";
                    }
                    if (sheetType == PrintSheetTypeEnum.SheetRO)
                    {
                        ReportDef = "SheetRO";
                    }
                    break;
                case PrintSheetTypeEnum.SheetCR:
                    ReportDef = "SheetCR";
                    break;
                case PrintSheetTypeEnum.SheetDC:
                    ReportDef = "SheetDC";
                    break;
                case PrintSheetTypeEnum.SheetOO:
                    ReportDef = "SheetOO";
                    break;
                case PrintSheetTypeEnum.PcPriceSheet:
                    ReportDef = "PcPriceSheet";
                    break;
                case PrintSheetTypeEnum.ChangerPriceSheet:
                    ReportDef = "ChangerPriceSheet";
                    break;
                case PrintSheetTypeEnum.SheetPD:
                    ReportDef = "SheetPD";
                    break;
                case PrintSheetTypeEnum.SaleOutResultSheet:
                    ReportDef = "SaleOutResultSheet";
                    break;
                case PrintSheetTypeEnum.CusSupCostSheet:
                    ReportDef = "CusSupCostSheet";
                    break;
                case PrintSheetTypeEnum.PaymentSheet:
                    ReportDef = "PaymentSheet";
                    break;
                case PrintSheetTypeEnum.RecPaySheet:
                    ReportDef = "RecPaySheet";
                    break;
                case PrintSheetTypeEnum.SheetAP:
                    ReportDef = "SheetAP";
                    break;
                case PrintSheetTypeEnum.SheetDY:
                    ReportDef = "SheetDY";
                    break;
                case PrintSheetTypeEnum.SheetDO:
                    ReportDef = "SheetDO";
                    break;
                case PrintSheetTypeEnum.SheetDI:
                    ReportDef = "SheetDI";
                    break;
                case PrintSheetTypeEnum.SheetMD:
                    ReportDef = "SheetMD";
                    break;
                case PrintSheetTypeEnum.SheetCH:
                    ReportDef = "SheetCH";
                    break;
                case PrintSheetTypeEnum.SheetJK:
                    ReportDef = "SheetJK";
                    break;
                case PrintSheetTypeEnum.SheetYP:
                    ReportDef = "SheetYP";
                    break;
                case PrintSheetTypeEnum.SheetPosTmpl:
                    ReportDef = "SheetPosTmpl";
                    break;
                case PrintSheetTypeEnum.SheetRP:
                    ReportDef = "SheetRP";
                    break;
                case PrintSheetTypeEnum.SheetBO:
                    ReportDef = "SheetBO";
                    break;
                case PrintSheetTypeEnum.SheetIO:
                    ReportDef = "SheetIO";
                    break;
                case PrintSheetTypeEnum.SheetQS:
                    ReportDef = "SheetQS";
                    break;
                case PrintSheetTypeEnum.SheetQB:
                    ReportDef = "SheetQB";
                    break;
                case PrintSheetTypeEnum.SheetQX:
                    ReportDef = "SheetQX";
                    break;
                case PrintSheetTypeEnum.SheetProm:
                    ReportDef = "SheetProm";
                    break;
                default:
                    break;
            }
            return ReportDef;
        }

        /// <summary>
        /// Sheet types not named below leave the file unchanged. Each field update passes a section
        /// name, "Data", the field name and a type string to RdlUtil.UpDateClientLocalXml2.
        /// </summary>
        public static void SupplementNewCol(PrintSheetTypeEnum sheetType, string filePath)
        {
            if (sheetType == PrintSheetTypeEnum.SheetAP || sheetType == PrintSheetTypeEnum.SheetDY)
            {
                // FixRdlXmlNamespace runs before the field additions in this branch and the other
                // Fields branches, so the additions act on the file after that call has processed
                // it.
                RdlUtil.FixRdlXmlNamespace(filePath);
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "stock_qty", "System.Decimal");
            }
            // The checks are separate ifs rather than else-if. Each type matches at most one
            // branch, so one call applies only one group of updates.
            if (sheetType == PrintSheetTypeEnum.SheetSO)
            {
                RdlUtil.FixRdlXmlNamespace(filePath);
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "send_amt", "System.Decimal");
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "item_size", "System.String");
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "produce_date", "System.DateTime");
            }
            // SheetPI and SheetRO share a name lookup case in ReturnDefFileName, and they also get
            // the same pair of added price and amount fields.
            if (sheetType == PrintSheetTypeEnum.SheetPI || sheetType == PrintSheetTypeEnum.SheetRO)
            {
                RdlUtil.FixRdlXmlNamespace(filePath);
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "sale_price", "System.Decimal");
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "sale_money", "System.Decimal");
            }
            if (sheetType == PrintSheetTypeEnum.SheetMD)
            {
                RdlUtil.FixRdlXmlNamespace(filePath);
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "sub_amt", "System.Decimal");
            }
            // This branch edits two sections. It first adds four ReportParameters entries typed
            // with the names Float and String, then one Fields entry typed with a .NET type name.
            if (sheetType == PrintSheetTypeEnum.SheetPosTmpl)
            {
                RdlUtil.UpDateClientLocalXml2(filePath, "ReportParameters", "Data", "value_card_balance", "Float");
                RdlUtil.UpDateClientLocalXml2(filePath, "ReportParameters", "Data", "vip_cur_point", "Float");
                RdlUtil.UpDateClientLocalXml2(filePath, "ReportParameters", "Data", "vip_remain_point", "Float");
                RdlUtil.UpDateClientLocalXml2(filePath, "ReportParameters", "Data", "pay_remark", "String");
                //pos打印新增字段--折扣率
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "discount_rate", "System.Decimal");
            }
            // SheetCR follows the same pattern as the other Fields branches, with a single decimal
            // field.
            if (sheetType == PrintSheetTypeEnum.SheetCR)
            {
                RdlUtil.FixRdlXmlNamespace(filePath);
                RdlUtil.UpDateClientLocalXml2(filePath, "Fields", "Data", "balance_qty", "System.Decimal");
            }
        }
    }
}
