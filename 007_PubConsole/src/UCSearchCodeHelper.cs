/*
 * Supplies lookup popups with what each SearchCodeFlag needs: grid columns, SQL filter conditions
 * built from typed text, the fetched DataTable, and the id and name column pair. GetData
 * normalises the text and calls GetListBllParms twice, once with a trailing wildcard and once
 * literally. It then hands one list, or the raw text, to a per-flag GCommonBll query. Each static
 * method gets its own context and DBHelper, and the class keeps no static state. A flag missing
 * from a switch gives no columns, a null table, an empty list or a null key.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Groups the four static lookups that drive a search popup. The instance properties are
    /// independent holders that none of the static methods read.
    /// </summary>
    public class UCSearchCodeHelper
    {
        /// <summary>
        /// Plain backing field and property pairs with no validation or change notification.
        /// Callers can set them in any order.
        /// </summary>
        private SearchCodeFlag searchCodeFlag;
        public SearchCodeFlag SearchCodeFlag
        {
            get { return searchCodeFlag; }
            set { searchCodeFlag = value; }
        }

        private ListParams listParams;
        public ListParams ListParams
        {
            get { return listParams; }
            set { listParams = value; }
        }

        private List<object> list;
        public List<object> List
        {
            get { return list; }
            set { list = value; }
        }

        private string lbText;
        public string LbText
        {
            get { return lbText; }
            set { lbText = value; }
        }

        /// <summary>
        /// Builds the grid column list for one lookup kind. Items are DataColumnParm objects typed
        /// as object, added in display order. When muteChoose is true, a "selected" checkbox column
        /// of width 60 comes first. A flag with no case below, such as StockNo or SupplyArea,
        /// returns either an empty list or only that checkbox column. The DB helper is resolved on
        /// every call, but only the customer case actually reads system parameters through it.
        /// </summary>
        public static List<object> GetColumnsList(SearchCodeFlag searchCodeFlag, InterfaceFlag iFlag,bool muteChoose)
        {
            // The context and helper come from the same pair of calls as in GetData, so column
            // visibility reads the same parameter source as the query.
            SpContext mcContext = SpContext.GetMcContext();
            DBHelper dbHelper = GPubClass.GetHelper(mcContext, iFlag);
            GCommonBll common = new GCommonBll(dbHelper);
            List<object> result = new List<object>();

            // Adding the checkbox before the switch keeps it at index 0, whatever columns the flag
            // adds.
            if (muteChoose)
            {
                result.Add(new DataColumnParm("selected", "选择", 60, ColumnControl.CheckBox, ""));
            }

            // Declared outside the switch, but only the customer case assigns and reads it.
            string showVipCustoms;
            switch (searchCodeFlag)
            {
                // ALLBranchNO, SubBranchNO and BranchNo produce the same eight columns, listed
                // separately. A change meant for all three has to be repeated in each case.
                case SearchCodeFlag.ALLBranchNO:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    result.Add(new DataColumnParm("branch_man", "联系人"));
                    result.Add(new DataColumnParm("address", "地址"));
                    result.Add(new DataColumnParm("zip", "邮编"));
                    result.Add(new DataColumnParm("branch_email", "电子邮件"));
                    result.Add(new DataColumnParm("branch_tel", "电话"));
                    result.Add(new DataColumnParm("branch_fax", "传真"));
                    break;
                case SearchCodeFlag.SubBranchNO:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    result.Add(new DataColumnParm("branch_man", "联系人"));
                    result.Add(new DataColumnParm("address", "地址"));
                    result.Add(new DataColumnParm("zip", "邮编"));
                    result.Add(new DataColumnParm("branch_email", "电子邮件"));
                    result.Add(new DataColumnParm("branch_tel", "电话"));
                    result.Add(new DataColumnParm("branch_fax", "传真"));
                    break;
                case SearchCodeFlag.BranchNo:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    result.Add(new DataColumnParm("branch_man", "联系人"));
                    result.Add(new DataColumnParm("address", "地址"));
                    result.Add(new DataColumnParm("zip", "邮编"));
                    result.Add(new DataColumnParm("branch_email", "电子邮件"));
                    result.Add(new DataColumnParm("branch_tel", "电话"));
                    result.Add(new DataColumnParm("branch_fax", "传真"));
                    break;
                case SearchCodeFlag.ClsNo:
                    // Columns given an explicit width use it. Columns built with the two-argument
                    // constructor take whatever default DataColumnParm supplies.
                    result.Add(new DataColumnParm("item_clsno", "类别编码", 150));
                    result.Add(new DataColumnParm("item_clsname", "类别名称", 200));
                    break;

                // The item popup shows code, own code, name, mnemonic, class, unit, size and main
                // supplier. GetData's item query has to return all of these fields.
                case SearchCodeFlag.ItemNo:
                    result.Add(new DataColumnParm("item_no", "商品编码", 120));
                    result.Add(new DataColumnParm("item_subno", "自编码"));
                    result.Add(new DataColumnParm("item_name", "商品名称"));
                    result.Add(new DataColumnParm("item_rem", "助记码"));
                    result.Add(new DataColumnParm("item_clsno", "商品类别"));
                    result.Add(new DataColumnParm("unit_no", "单位"));
                    result.Add(new DataColumnParm("item_size", "规格"));
                    result.Add(new DataColumnParm("main_supcust", "主供应商"));
                    break;
                // The simpler item layout used with the literal-match parameter list in GetData.
                case SearchCodeFlag.BabyItemNo:
                    result.Add(new DataColumnParm("item_no", "商品编码", 120));
                    result.Add(new DataColumnParm("item_name", "商品名称", 200));
                    result.Add(new DataColumnParm("item_rem", "助记码", 120));
                    break;
                // Same two columns as Supply and AllSupply, with a wide name column of 400.
                case SearchCodeFlag.PromSupply:
                    result.Add(new DataColumnParm("supcust_no", "供应商编码"));
                    result.Add(new DataColumnParm("sup_name", "供应商名称", 400));
                    break;
                case SearchCodeFlag.Supply:
                case SearchCodeFlag.AllSupply:
                    result.Add(new DataColumnParm("supcust_no", "供应商编码"));
                    result.Add(new DataColumnParm("sup_name", "供应商名称", 400));
                    break;
                // The customer popup always shows code, name and mnemonic. The two system
                // parameters below can then add contact columns in two independent ways.
                case SearchCodeFlag.Custom:
                case SearchCodeFlag.BranchCustom:
                case SearchCodeFlag.FranBranchCustom:
                    result.Add(new DataColumnParm("supcust_no", "客户编码"));
                    result.Add(new DataColumnParm("sup_name", "客户名称"));
                    result.Add(new DataColumnParm("sub_no", "助记码"));
                    // When cust_only_code_name reads "0", address, contact, mobile, phone and zip
                    // are all added unconditionally.
                    if (common.GetSysParm("000", "cust_only_code_name", "0") == "0")
                    {
                        result.Add(new DataColumnParm("sup_addr", "地址", 200));
                        result.Add(new DataColumnParm("sup_man", "联系人"));
                        result.Add(new DataColumnParm("mobile", "手机"));
                        result.Add(new DataColumnParm("sup_tel", "电话"));
                        result.Add(new DataColumnParm("zip", "邮编"));
                    }
                    // When show_customername reads "1", show_message_cust is read as a flag
                    // string. Characters at indexes 1 to 5 switch on address, contact, mobile,
                    // phone and zip in that order, and index 0 is never looked at. For example,
                    // "011001" adds address, contact and zip. Both blocks can run, so one field
                    // can be added twice. A flag string shorter than six characters makes
                    // Substring throw ArgumentOutOfRangeException.
                    if (common.GetSysParm("000", "show_customername", "0") == "1")
                    {
                        showVipCustoms = SISString.TryStr(common.GetSysParm("000", "show_message_cust", "000000"));
                        if (showVipCustoms.Substring(1, 1) == "1")
                            result.Add(new DataColumnParm("sup_addr", "地址", 200));
                        if (showVipCustoms.Substring(2, 1) == "1")
                            result.Add(new DataColumnParm("sup_man", "联系人"));
                        if (showVipCustoms.Substring(3, 1) == "1")
                            result.Add(new DataColumnParm("mobile", "手机"));
                        if (showVipCustoms.Substring(4, 1) == "1")
                            result.Add(new DataColumnParm("sup_tel", "电话"));
                        if (showVipCustoms.Substring(5, 1) == "1")
                            result.Add(new DataColumnParm("zip", "邮编"));
                    }
                    break;
                // Both operator flags show the same id and name columns. They differ only in the
                // filters GetListBllParms builds.
                case SearchCodeFlag.Opertor:
                    result.Add(new DataColumnParm("oper_id", "操作员编码", 150));
                    result.Add(new DataColumnParm("oper_name", "操作员姓名", 200));
                    break;
                case SearchCodeFlag.OpertorAll:
                    result.Add(new DataColumnParm("oper_id", "操作员编码", 150));
                    result.Add(new DataColumnParm("oper_name", "操作员姓名", 200));
                    break;
                case SearchCodeFlag.CustomerArea:
                    result.Add(new DataColumnParm("supcust_clsno", "区域编码", 150));
                    result.Add(new DataColumnParm("supcust_clsname", "区域名称", 200));
                    break;
                case SearchCodeFlag.BrandNo:
                    result.Add(new DataColumnParm("item_brandno", "品牌编码", 150));
                    result.Add(new DataColumnParm("item_brandname", "品牌名称", 200));
                    break;
                case SearchCodeFlag.ClsPP:
                    result.Add(new DataColumnParm("code_id", "编码", 100));
                    result.Add(new DataColumnParm("code_name", "名称", 200));
                    result.Add(new DataColumnParm("c_type", "类型", 100));
                    break;
                // Stock-check batch lookups. CheckNo and CheckNoApp share one layout but use
                // different queries in GetData.
                case SearchCodeFlag.CheckNo:
                    result.Add(new DataColumnParm("sheet_no", "盘点批号", 120));
                    result.Add(new DataColumnParm("branch_no", "盘点仓库", 100));
                    result.Add(new DataColumnParm("oper_range_name", "盘点范围", 100));
                    result.Add(new DataColumnParm("check_cls_name", "品牌类别", 160));
                    break;
                case SearchCodeFlag.CheckNoApp:
                    result.Add(new DataColumnParm("sheet_no", "盘点批号", 120));
                    result.Add(new DataColumnParm("branch_no", "盘点仓库", 100));
                    result.Add(new DataColumnParm("oper_range_name", "盘点范围", 100));
                    result.Add(new DataColumnParm("check_cls_name", "品牌类别", 160));
                    break;
                // Sheet picker layout with warehouse and operator names and the operation date.
                case SearchCodeFlag.CRSelectYPSheetNO:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 160));
                    result.Add(new DataColumnParm("branch_no", "仓库", 80));
                    result.Add(new DataColumnParm("branch_name", "仓库名称", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员", 80));
                    result.Add(new DataColumnParm("oper_name", "操作员名称", 80));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 120));
                    break;
                // VipList and AllVipList share five equal-width member columns.
                case SearchCodeFlag.VipList:
                case SearchCodeFlag.AllVipList:
                    result.Add(new DataColumnParm("card_id", "会员ID", 200));
                    result.Add(new DataColumnParm("card_no", "卡号", 200));
                    result.Add(new DataColumnParm("vip_name", "姓名", 200));
                    result.Add(new DataColumnParm("vip_start_date", "开始有效期", 200));
                    result.Add(new DataColumnParm("vip_end_date", "结束有效期", 200));
                    break;
                // The "Id" column name is capitalised as written here. It must match the field
                // casing the stored-list query returns.
                case SearchCodeFlag.VipStoredList:
                    result.Add(new DataColumnParm("cust_no", "客户号", 95));
                    result.Add(new DataColumnParm("Id", "客户ID", 95));
                    result.Add(new DataColumnParm("cust_name", "客户名称", 120));
                    result.Add(new DataColumnParm("tel_no", "联系电话", 150));
                    break;
                // Purchase order picker. order_status and valid_date are expected in the PO query
                // result.
                case SearchCodeFlag.POListForPI:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("order_status", "订单状态", 100));
                    result.Add(new DataColumnParm("supcust_no", "供应商ID", 100));
                    result.Add(new DataColumnParm("sup_name", "供应商名称", 200));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员ID", 100));
                    result.Add(new DataColumnParm("valid_date", "订货有效期", 80));
                    result.Add(new DataColumnParm("memo", "备注", 200));
                    break;
                // SSListForSO and CHSelectCH share this layout. SOListForSS below repeats it
                // column for column.
                case SearchCodeFlag.SSListForSO:
                case SearchCodeFlag.CHSelectCH:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("supcust_no", "客户编号", 100));
                    result.Add(new DataColumnParm("sup_name", "客户名称", 200));
                    result.Add(new DataColumnParm("order_man", "业务员编码", 100));
                    result.Add(new DataColumnParm("oper_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    result.Add(new DataColumnParm("valid_date", "有效日期", 80));
                    break;
                case SearchCodeFlag.SOListForSS:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("supcust_no", "客户编号", 100));
                    result.Add(new DataColumnParm("sup_name", "客户名称", 200));
                    result.Add(new DataColumnParm("order_man", "业务员编码", 100));
                    result.Add(new DataColumnParm("oper_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    result.Add(new DataColumnParm("valid_date", "有效日期", 80));
                    break;
                // Salesperson picker, including commission rate and duty columns.
                case SearchCodeFlag.SaleMan:
                    result.Add(new DataColumnParm("sale_id", "营业员编号", 200));
                    result.Add(new DataColumnParm("sale_name", "营业员名称", 100));
                    result.Add(new DataColumnParm("return_rate", "销售提成率", 120));
                    result.Add(new DataColumnParm("sale_dutyName", "职务", 200));
                    result.Add(new DataColumnParm("sale_duty_rate", "职务提成率", 100));
                    result.Add(new DataColumnParm("memo", "备注", 100));
                    break;
                // PosPayWay, PosNoSavPayWay and PayWay each list the same code and name pair. The
                // rows differ only through their separate queries.
                case SearchCodeFlag.PosPayWay:
                    result.Add(new DataColumnParm("pay_way", "编码", 100));
                    result.Add(new DataColumnParm("pay_name", "名称", 100));
                    break;
                case SearchCodeFlag.PosNoSavPayWay:
                    result.Add(new DataColumnParm("pay_way", "编码", 100));
                    result.Add(new DataColumnParm("pay_name", "名称", 100));
                    break;
                case SearchCodeFlag.PayWay:
                    result.Add(new DataColumnParm("pay_way", "编码", 100));
                    result.Add(new DataColumnParm("pay_name", "名称", 100));
                    break;
                // Item own-code picker. The last two columns are right-aligned and use price
                // formatting. Each carries a PriceGrantType: InPrice for the purchase price column
                // and SalePrice for the sale price column.
                case SearchCodeFlag.ItemSubno:
                    result.Add(new DataColumnParm("item_subno", "自编码", 100));
                    result.Add(new DataColumnParm("item_no", "货号", 100));
                    result.Add(new DataColumnParm("item_name", "品名", 100));
                    result.Add(new DataColumnParm("item_rem", "助记码"));
                    result.Add(new DataColumnParm("item_subname", "简称", 100));
                    result.Add(new DataColumnParm("item_clsno", "类别", 100));
                    result.Add(new DataColumnParm("unit_no", "单位", 100));
                    result.Add(new DataColumnParm("price", "进价", 100, AlignmentMethod.Right, GlobalFormatType.Price,PriceGrantType.InPrice));
                    result.Add(new DataColumnParm("sale_price", "售价", 100, AlignmentMethod.Right, GlobalFormatType.Price, PriceGrantType.SalePrice));
                    break;
                case SearchCodeFlag.PlaceNo:
                    result.Add(new DataColumnParm("place_no", "货架编号", 100));
                    result.Add(new DataColumnParm("place_name", "货架名称", 100));
                    break;
                // Sheet-type picker keyed by sheet_id.
                case SearchCodeFlag.TransNo:
                    result.Add(new DataColumnParm("sheet_id", "单据类型", 100));
                    result.Add(new DataColumnParm("sheet_name", "单据名称", 100));
                    break;
                // Destination-warehouse pickers for several sheet types show only code and name.
                // GetListBllParms decides which warehouses qualify.
                case SearchCodeFlag.APToBranchNo:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    break;
                case SearchCodeFlag.DYToBranchNo:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    break;
                case SearchCodeFlag.DOToBranchNO:
                case SearchCodeFlag.DIToBranchNO:
                    result.Add(new DataColumnParm("branch_no", "仓库编码"));
                    result.Add(new DataColumnParm("branch_name", "仓库名称"));
                    break;
                // Outgoing transfer sheet picker. It shows both the source warehouse and the
                // destination warehouse (d_branch_no).
                case SearchCodeFlag.DISelectDOSheetNO:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 150));
                    result.Add(new DataColumnParm("branch_no", "调出仓库", 80));
                    result.Add(new DataColumnParm("branch_name", "调出仓库名称", 100));
                    result.Add(new DataColumnParm("d_branch_no", "目的仓库", 80));
                    result.Add(new DataColumnParm("d_branch_name", "目的仓库名称", 100));
                    result.Add(new DataColumnParm("order_man", "业务员ID", 100));
                    result.Add(new DataColumnParm("order_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    break;
                // The sheet-number pickers from here to ROSelectDISheetNO all use the same five
                // columns.
                case SearchCodeFlag.DOSelectAPSheetNO:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("order_man", "业务员ID", 100));
                    result.Add(new DataColumnParm("order_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    break;
                case SearchCodeFlag.DOSelectPISheetNO:
                case SearchCodeFlag.DOSelectDYSheetNO:
                case SearchCodeFlag.DOSelectMDSheetNO:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("order_man", "业务员ID", 100));
                    result.Add(new DataColumnParm("order_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    break;
                case SearchCodeFlag.ROSelectDISheetNO:
                    result.Add(new DataColumnParm("sheet_no", "单据号", 200));
                    result.Add(new DataColumnParm("order_man", "业务员ID", 100));
                    result.Add(new DataColumnParm("order_name", "业务员名称", 100));
                    result.Add(new DataColumnParm("oper_date", "操作日期", 80));
                    result.Add(new DataColumnParm("oper_id", "操作员编号", 100));
                    break;
                // Twelve base-code flags share one code and name layout, widths 200 and 100.
                // GetListBllParms tells them apart by type_no.
                case SearchCodeFlag.BaseCodeIN:
                case SearchCodeFlag.BaseCodeOO:
                case SearchCodeFlag.VipSpe1:
                case SearchCodeFlag.VipSpe2:
                case SearchCodeFlag.VipSpe3:
                case SearchCodeFlag.VipSpe4:
                case SearchCodeFlag.VipSpe5:
                case SearchCodeFlag.VipSpe6:
                case SearchCodeFlag.VipSpe7:
                case SearchCodeFlag.VipSpe8:
                case SearchCodeFlag.VipSpe9:
                case SearchCodeFlag.VipSpe10:
                    result.Add(new DataColumnParm("code_id", "编码", 200));
                    result.Add(new DataColumnParm("code_name", "名称", 100));
                    break;
                // Same fields as the base-code group, but with both widths at 100.
                case SearchCodeFlag.SaleWay:
                    result.Add(new DataColumnParm("code_id", "编码", 100));
                    result.Add(new DataColumnParm("code_name", "名称", 100));
                    break;

                // BranchSysParam and PosSysParam read the same branch_no and branch_name fields.
                // Only the captions differ: the POS variant labels them as POS code and computer
                // name.
                case SearchCodeFlag.BranchSysParam:
                    result.Add(new DataColumnParm("branch_no", "编码", 100));
                    result.Add(new DataColumnParm("branch_name", "仓库名称", 150));
                    break;
                case SearchCodeFlag.PosSysParam:
                    result.Add(new DataColumnParm("branch_no", "POS编码", 100));
                    result.Add(new DataColumnParm("branch_name", "计算机名称", 150));
                    break;
                // Each single-field member search pairs its visible column with a tempother column
                // of width 0. That column is built with false as the fourth constructor argument.
                case SearchCodeFlag.CardID:
                    result.Add(new DataColumnParm("card_id", "卡ID", 200));
                    result.Add(new DataColumnParm("tempother", "卡ID", 0, false));
                    break;
                case SearchCodeFlag.CardNo:
                    result.Add(new DataColumnParm("card_no", "卡号", 200));
                    result.Add(new DataColumnParm("tempother", "卡ID", 0, false));
                    break;
                case SearchCodeFlag.VipName:
                    result.Add(new DataColumnParm("vip_name", "姓名", 250));
                    result.Add(new DataColumnParm("tempother", "卡ID", 0, false));
                    break;
                case SearchCodeFlag.BeginDate:
                    result.Add(new DataColumnParm("vip_start_date", "开始有效期", 250));
                    result.Add(new DataColumnParm("tempother", "卡ID", 0, false));
                    break;
                case SearchCodeFlag.EndDate:
                    result.Add(new DataColumnParm("vip_end_date", "结束有效期", 250));
                    result.Add(new DataColumnParm("tempother", "卡ID", 0, false));
                    break;
                // VipType, PromVipType and PromVipType2 all show level id and name.
                case SearchCodeFlag.VipType:
                    result.Add(new DataColumnParm("type_id", "等级", 100));
                    result.Add(new DataColumnParm("type_name", "名称", 250));
                    break;
                case SearchCodeFlag.PromVipType:
                case SearchCodeFlag.PromVipType2:
                    result.Add(new DataColumnParm("type_id", "等级", 100));
                    result.Add(new DataColumnParm("type_name", "名称", 250));
                    break;
                // PromPlan and PromFPlan show plan number, name and summary.
                case SearchCodeFlag.PromPlan:
                case SearchCodeFlag.PromFPlan:
                    result.Add(new DataColumnParm("plan_no", "方案编号", 100));
                    result.Add(new DataColumnParm("plan_name", "方案名称", 250));
                    result.Add(new DataColumnParm("plan_memo", "方案摘要", 250));
                    break;

                case SearchCodeFlag.PromSpec:
                    result.Add(new DataColumnParm("spec_id", "类型编码", 100));
                    result.Add(new DataColumnParm("spec_name", "类型名称", 250));
                    break;

                case SearchCodeFlag.VipStoredType:
                    result.Add(new DataColumnParm("server_id", "计次类型编码", 100));
                    result.Add(new DataColumnParm("server_idName", "计次类型名称", 150));
                    result.Add(new DataColumnParm("server_no", "计次项目编码", 100));
                    result.Add(new DataColumnParm("server_name", "计次项目名称", 150));
                    result.Add(new DataColumnParm("end_date", "有效期", 120));
                    break;
                // Branch pickers for promotion sheets and reports. The filter depends on the
                // operator's granted branches, read in GetData.
                case SearchCodeFlag.PromBranch:
                case SearchCodeFlag.PromRptBranch:
                    result.Add(new DataColumnParm("branch_no", "分店编码", 100));
                    result.Add(new DataColumnParm("branch_name", "分店名称", 150));
                    break;

                case SearchCodeFlag.GiftTypeBranch:
                    result.Add(new DataColumnParm("branch_no", "分店编码", 100));
                    result.Add(new DataColumnParm("branch_name", "分店名称", 150));
                    break;

                // GiftType shows three columns. PubGiftType adds a fourth column, gift_type2.
                case SearchCodeFlag.GiftType:
                    result.Add(new DataColumnParm("gift_type", "券类型编码", 100));
                    result.Add(new DataColumnParm("gift_type_name", "券类型名称", 150));
                    result.Add(new DataColumnParm("type_flag", "券范围", 100));
                    break;
                case SearchCodeFlag.PubGiftType:
                    result.Add(new DataColumnParm("gift_type", "券类别编码", 100));
                    result.Add(new DataColumnParm("gift_type_name", "券类别名称", 150));
                    result.Add(new DataColumnParm("type_flag", "券范围", 100));
                    result.Add(new DataColumnParm("gift_type2", "券类型", 100));
                    break;
                case SearchCodeFlag.GiftClass:
                    result.Add(new DataColumnParm("gift_class_id", "券分类编码", 100));
                    result.Add(new DataColumnParm("gift_class_name", "券分类名称", 150));
                    break;
                // Same five fields as VipStoredType, reordered so the item code comes first.
                case SearchCodeFlag.VipStoredItem:
                    result.Add(new DataColumnParm("server_no", "计次项目编码", 100));
                    result.Add(new DataColumnParm("server_name", "计次项目名称", 150));
                    result.Add(new DataColumnParm("server_id", "计次类型编码", 100));
                    result.Add(new DataColumnParm("server_idName", "计次类型名称", 150));
                    result.Add(new DataColumnParm("end_date", "有效期", 120));
                    break;
                // SHEET_NO is added twice, the second time with false as the fourth argument. The
                // same pattern repeats for baby_name and tel_no below.
                case SearchCodeFlag.VipStoredSHEETNO:
                    result.Add(new DataColumnParm("SHEET_NO", "单号", 200));
                    result.Add(new DataColumnParm("SHEET_NO", "单号", 200, false));
                    break;
                case SearchCodeFlag.VipStoredBABYNAME:
                    result.Add(new DataColumnParm("baby_name", "宝宝姓名", 200));
                    result.Add(new DataColumnParm("baby_name", "宝宝姓名", 200, false));
                    result.Add(new DataColumnParm("cust_name", "客户名称", 200));
                    result.Add(new DataColumnParm("cust_no", "客户号", 200));
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNAME:
                    result.Add(new DataColumnParm("cust_name", "客户名称", 200));
                    result.Add(new DataColumnParm("cust_no", "客户号", 200));
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNO:
                    result.Add(new DataColumnParm("cust_no", "客户号", 200));
                    result.Add(new DataColumnParm("cust_name", "客户名称", 200));
                    break;
                case SearchCodeFlag.VipStoredPHONE:
                    result.Add(new DataColumnParm("tel_no", "联系电话", 200));
                    result.Add(new DataColumnParm("tel_no", "联系电话", 200, false));
                    result.Add(new DataColumnParm("cust_no", "客户号", 200));
                    result.Add(new DataColumnParm("cust_name", "客户名称", 200));
                    break;
                // Season picker. GetData fills it from one of two season queries, not from the
                // parameter list.
                case SearchCodeFlag.Season:
                    result.Add(new DataColumnParm("code_id", "季节编码", 100));
                    result.Add(new DataColumnParm("code_name", "季节名称", 100));
                    break;
                case SearchCodeFlag.VipStoredServerType:
                    result.Add(new DataColumnParm("code_id", "项目编码", 100));
                    result.Add(new DataColumnParm("code_name", "项目名称", 200));
                    break;
                // Member picker for sales tasks. GetData fills it from three positional values.
                case SearchCodeFlag.SaleVip:
                    result.Add(new DataColumnParm("card_id", "会员ID", 100));
                    result.Add(new DataColumnParm("vip_name", "会员名称", 150));
                    result.Add(new DataColumnParm("vip_rem", "助记码", 100));
                    result.Add(new DataColumnParm("mobile", "手机", 120));
                    result.Add(new DataColumnParm("vip_tel", "电话", 120));
                    break;
                case SearchCodeFlag.SaleTask:
                    result.Add(new DataColumnParm("sheet_no", "任务编号", 100));
                    result.Add(new DataColumnParm("begin_date", "开始日期", 80));
                    result.Add(new DataColumnParm("end_date", "结束日期", 80));
                    result.Add(new DataColumnParm("task_content", "任务内容", 200));
                    break;
                // consum_amt uses the .NET "F2" format string, so 12.5 shows as "12.50". The count
                // columns are only right-aligned.
                case SearchCodeFlag.VipStoredNormal:
                    result.Add(new DataColumnParm("server_no", "项目编号", 100));
                    result.Add(new DataColumnParm("server_name", "项目名称", 200));
                    result.Add(new DataColumnParm("consum_amt", "消费金额", 80, AlignmentMethod.Right) { GlobalFormatString = "F2" });
                    result.Add(new DataColumnParm("consum_count", "消费次数", 80, AlignmentMethod.Right));
                    result.Add(new DataColumnParm("give_count", "赠送次数", 80, AlignmentMethod.Right));
                    break;
                // Branch area picker keyed by branch_clsno.
                case SearchCodeFlag.BranchArea:
                    result.Add(new DataColumnParm("branch_clsno", "区域编码"));
                    result.Add(new DataColumnParm("branch_clsname", "区域名称", 200));
                    break;
            }
            // Returns the list even when no case matched. Callers get an empty list, or just the
            // checkbox column, rather than null.
            return result;
        }

        /// <summary>
        /// Fetches the rows for one lookup. values[0] is the typed search text. For ItemNo,
        /// values[1] is a day flag. For SaleVip, the first three values are passed to the query in
        /// reverse order. Flags with no case below, such as StockNo or SupplyArea, return null.
        /// </summary>
        public static DataTable GetData(SearchCodeFlag searchCodeFlag, InterfaceFlag iFlag, params string[] values)
        {
            // Stays "0" for every flag except ItemNo when a second value is given.
            string dayFlag = "0";
            SpContext mcContext = SpContext.GetMcContext();
            DBHelper dbHelper = GPubClass.GetHelper(mcContext, iFlag);
            GCommonBll bll = new GCommonBll(dbHelper);

            string text = string.Empty;
            // With no values at all, the array is replaced by a single empty slot. The values[0]
            // writes below then cannot throw, and text stays empty.
            if (values.Length == 0)
            {
                values = new string[] { string.Empty };
            }
            else
                text = values[0];
            // Only the item search reads a second value, passed on as the day flag.
            if ((searchCodeFlag == SearchCodeFlag.ItemNo) && (values.Length > 1)) //商品查询用
                dayFlag = values[1];

            values[0] = SISString.TryStr(text) + "%";
            // listBllParms1 is built from the text with a trailing "%". Most cases below use it,
            // so many filters end up as prefix or contains matches.
            ListParams listBllParms1 = GetListBllParms(searchCodeFlag, iFlag, values);
            values[0] = SISString.TryStr(text);
            // listBllParms2 is built from the literal text. BabyItemNo, VipStoredServerType and
            // SaleTask use it, so Equal and empty-text checks see the raw value.
            ListParams listBllParms2 = GetListBllParms(searchCodeFlag, iFlag, values);

            DataTable dataTable = null;

            string mbranchNo = "";
            // The login branch (StrFlag.Branch). GetListBllParms uses a variable of the same name
            // for StrFlag.Stock, so the two mbranchNo values differ.
            mbranchNo = GPubClass.GetParam(mcContext, StrFlag.Branch, iFlag);

            string myBranchNo = "";
            // The operator's granted branch parameter. Only the promotion and gift branch lookups
            // pass it on.
            myBranchNo = GPubClass.GetParam(mcContext, StrFlag.Oper_GrantBranch, iFlag);


            switch (searchCodeFlag)
            {
                case SearchCodeFlag.BranchNo:
                    dataTable = bll.GetBranchSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.ALLBranchNO:
                    dataTable = bll.GetBranchSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.SubBranchNO:
                    dataTable = bll.GetBranchSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.ClsNo:
                    dataTable = bll.GetClsSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.ItemNo:
                    // This adds the last member of the bracket opened on item_no in
                    // GetListBllParms and closes it. It must stay after that list is built.
                    // Example: text "123" adds item_name LIKE "%123".
                    listBllParms1.Add("item_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}", text), LogicalOperator.Or, BracketPart.End);
                    dataTable = bll.GetItemSearchFormData(listBllParms1, mbranchNo, dayFlag);
                    break;
                case SearchCodeFlag.BabyItemNo:
                    // Uses the literal list, so the single-value branch in GetListBllParms
                    // compares item_no with Equal against "123" rather than "123%".
                    dataTable = bll.GetItemSearchFormData(listBllParms2, mbranchNo);
                    break;
                case SearchCodeFlag.Supply:
                case SearchCodeFlag.AllSupply:
                    // Supply and AllSupply share one query. Their lists differ in the order_flag
                    // and sale_way filters.
                    dataTable = bll.GetSupplySearchFormData(listBllParms1, mbranchNo);
                    break;
                case SearchCodeFlag.Custom:
                case SearchCodeFlag.BranchCustom:
                    dataTable = bll.GetCustomerSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.FranBranchCustom:
                    dataTable = bll.GetFranCustomerSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.Opertor:
                    dataTable = bll.GetOpertorSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.OpertorAll:
                    dataTable = bll.GetOpertorSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.CustomerArea:
                    dataTable = bll.GetCustomerAreaSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.BrandNo:
                    dataTable = bll.GetBrandNoSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.ClsPP:
                    dataTable = bll.GetClsPPSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.CheckNo:
                    dataTable = bll.GetCheckNoSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.CheckNoApp:
                    dataTable = bll.GetCheckNoAppSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.CRSelectYPSheetNO:
                    // The extra argument is true only when im_load_precheck_ctrl reads "1".
                    dataTable = bll.GetCRSelectYPSheetNO(listBllParms1, bll.GetSysParm("000", "im_load_precheck_ctrl", "0") == "1");
                    break;
                case SearchCodeFlag.VipList:
                    // The VIP list, stored-list and all-VIP queries take the raw text rather than
                    // a parameter list.
                    dataTable = bll.GetVipListSearchFormData(text);
                    break;
                case SearchCodeFlag.VipStoredList:
                    dataTable = bll.GetVipStoredListSearchFormData(text);
                    break;
                case SearchCodeFlag.AllVipList:
                    dataTable = bll.GetAllVipListSearchFormData(text);
                    break;
                case SearchCodeFlag.POListForPI:
                    dataTable = bll.GetPOListForPISearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.SSListForSO:
                    dataTable = bll.GetSSListForSOSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.SOListForSS:
                    dataTable = bll.GetSOListForSSSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.SaleMan:
                    dataTable = bll.GetSaleManSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.PosPayWay:
                    dataTable = bll.GetPosPayWaySearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.PosNoSavPayWay:
                    dataTable = bll.GetPosNoSavPayWaySearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.PayWay:
                    dataTable = bll.GetPayWaySearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.ItemSubno:
                    dataTable = bll.GetItemSubnoSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.PlaceNo:
                    dataTable = bll.GetPlaceNoSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.TransNo:
                    dataTable = bll.GetTransNoSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.APToBranchNo:
                    dataTable = bll.GetBranchListToAO(listBllParms1);
                    break;
                case SearchCodeFlag.DYToBranchNo:
                    dataTable = bll.GetBranchListToDY(listBllParms1);
                    break;
                case SearchCodeFlag.DOToBranchNO:
                    dataTable = bll.GetBranchListToDO(listBllParms1);
                    break;
                case SearchCodeFlag.DIToBranchNO:
                    dataTable = bll.GetBranchListToDI(listBllParms1);
                    break;
                case SearchCodeFlag.DISelectDOSheetNO:
                    // The result of the second call replaces the first.
                    dataTable = bll.GetDISelectDOSheetNO(listBllParms1, string.Empty);
                    dataTable = bll.GetDISelectDOSheetNO(listBllParms1, "");
                    break;
                case SearchCodeFlag.DOSelectAPSheetNO:
                    dataTable = bll.GetDOSelectAPSheetNO(listBllParms1);
                    break;
                case SearchCodeFlag.DOSelectPISheetNO:
                    dataTable = bll.GetDOSelectPISheetNO(listBllParms1);
                    break;
                case SearchCodeFlag.DOSelectDYSheetNO:
                    dataTable = bll.GetDOSelectDYSheetNO(listBllParms1);
                    break;
                case SearchCodeFlag.ROSelectDISheetNO:
                    dataTable = bll.GetROSelectDISheetNO(listBllParms1);
                    break;
                case SearchCodeFlag.DOSelectMDSheetNO:
                    dataTable = bll.GetDOSelectMDSheetNO(listBllParms1);
                    break;
                case SearchCodeFlag.BaseCodeIN:
                case SearchCodeFlag.BaseCodeOO:
                case SearchCodeFlag.VipSpe1:
                case SearchCodeFlag.VipSpe2:
                case SearchCodeFlag.VipSpe3:
                case SearchCodeFlag.VipSpe4:
                case SearchCodeFlag.VipSpe5:
                case SearchCodeFlag.VipSpe6:
                case SearchCodeFlag.VipSpe7:
                case SearchCodeFlag.VipSpe8:
                case SearchCodeFlag.VipSpe9:
                case SearchCodeFlag.VipSpe10:
                    // All base-code flags share one query. The type_no condition from
                    // GetListBllParms selects the code family.
                    dataTable = bll.GetBaseCode(listBllParms1);
                    break;
                case SearchCodeFlag.SaleWay:
                    dataTable = bll.GetSaleWay(listBllParms1);
                    break;

                case SearchCodeFlag.BranchSysParam:
                    // Excludes the stock branch read in GetListBllParms.
                    dataTable = bll.GetSysDefaultParam(listBllParms1);
                    break;
                case SearchCodeFlag.PosSysParam:
                    dataTable = bll.GetSysDefaultPOSParam(listBllParms1);
                    break;
                case SearchCodeFlag.CardID:
                    // The card and date searches name the column to search and pass the raw text.
                    dataTable = bll.GetVipSch("card_id", text);
                    break;
                case SearchCodeFlag.CardNo:
                    dataTable = bll.GetVipSch("card_no", text);
                    break;
                case SearchCodeFlag.VipName:
                    dataTable = bll.GetVipSch("vip_name", text);
                    break;
                case SearchCodeFlag.BeginDate:
                    dataTable = bll.GetVipSch("vip_start_date", text);
                    break;
                case SearchCodeFlag.EndDate:
                    dataTable = bll.GetVipSch("vip_end_date", text);
                    break;
                case SearchCodeFlag.VipType:
                    dataTable = bll.GetVipType(listBllParms1);
                    break;
                case SearchCodeFlag.PromVipType:
                    dataTable = bll.GetPromVipType(listBllParms1);
                    break;

                case SearchCodeFlag.PromRptBranch:
                    {
                        // The report variant removes the first row whose trimmed branch_no equals
                        // "ALL". The break right after Remove is needed, because changing Rows
                        // during foreach makes the enumerator throw on its next step.
                        dataTable = bll.GetPromBranchList(listBllParms1, myBranchNo);
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            if (dr["branch_no"].ToString().Trim().Equals("ALL"))
                            {
                                dataTable.Rows.Remove(dr);
                                break;
                            }
                        }
                        break;
                    }

                case SearchCodeFlag.PromBranch:
                    // The sheet variant keeps any "ALL" row, unlike PromRptBranch above.
                    dataTable = bll.GetPromBranchList(listBllParms1, myBranchNo);
                    break;
                case SearchCodeFlag.GiftType:
                    dataTable = bll.GetGiftType(listBllParms1);
                    break;
                case SearchCodeFlag.PubGiftType:
                    dataTable = bll.GetPubGiftType(listBllParms1);
                    break;
                case SearchCodeFlag.GiftTypeBranch:
                    // Gift branch rows come from GiftBll, built on the same dbHelper as the common
                    // queries.
                    GiftBll giftBll = new GiftBll(dbHelper);
                    dataTable = giftBll.GetGiftTypeBranchList(listBllParms1, myBranchNo);
                    break;
                case SearchCodeFlag.GiftClass:
                    dataTable = bll.GetGiftClass(listBllParms1);
                    break;
                case SearchCodeFlag.PromVipType2:
                    dataTable = bll.GetPromVipType2(listBllParms1);
                    break;
                case SearchCodeFlag.PromPlan:
                    dataTable = bll.GetPromPlan(listBllParms1);
                    break;
                case SearchCodeFlag.PromSpec:
                    dataTable = bll.GetPromSpec(listBllParms1);
                    break;
                case SearchCodeFlag.PromSupply:
                    dataTable = bll.GetPromSupply(listBllParms1);
                    break;
                case SearchCodeFlag.CHSelectCH:
                    dataTable = bll.GetCHSelectCH(listBllParms1);
                    break;
                case SearchCodeFlag.VipStoredType:
                case SearchCodeFlag.VipStoredItem:
                    dataTable = bll.GetVipStoredBasicInfo(listBllParms1);
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNAME:
                case SearchCodeFlag.VipStoredBABYNAME:
                case SearchCodeFlag.VipStoredCUSTOMNO:
                    dataTable = bll.GetVipStoredBabyAndCustoms(listBllParms1);
                    break;
                case SearchCodeFlag.VipStoredSHEETNO:
                    dataTable = bll.GetVipStoredSheetNo(listBllParms1);
                    break;
                case SearchCodeFlag.VipStoredPHONE:
                    dataTable = bll.GetVipStoredPhone(listBllParms1);
                    break;
                case SearchCodeFlag.Season:
                    // The season source depends on the product id in SParam. A null SParam falls
                    // through to GetSeason1. Neither call uses the search text.
                    if (mcContext.SParam != null && mcContext.SParam.ProductId == "hbfsv10")
                    {
                        dataTable = bll.GetSeason2();
                    }
                    else
                    {
                        dataTable = bll.GetSeason1();
                    }
                    break;
                case SearchCodeFlag.VipStoredServerType:
                    // Uses the literal list, so an empty search leaves only the type_no "JC"
                    // filter.
                    dataTable = bll.GetBaseCode(listBllParms2);
                    break;
                case SearchCodeFlag.SaleVip:
                    // Needs at least three values, or the index throws. values[0] here is the
                    // trimmed text without the wildcard, and it is passed last.
                    dataTable = bll.GetSaleTaskVipInfo(values[2], values[1], values[0]);
                    break;
                case SearchCodeFlag.SaleTask:
                    // Uses the literal list, so sheet_no is matched as "%text%" without a doubled
                    // wildcard.
                    dataTable = bll.GetTaskInfo(listBllParms2);
                    break;
                case SearchCodeFlag.VipStoredNormal:
                    // Passes the login branch and the raw text, not a parameter list.
                    dataTable = bll.GetNormalVipStored(mbranchNo, text);
                    break;
                case SearchCodeFlag.BranchArea:
                    dataTable = bll.GetBranchAreaSearchFormData(listBllParms1);
                    break;
                case SearchCodeFlag.PromFPlan:
                    dataTable = bll.GetPromFPlan(listBllParms1);
                    break;

            }
            // Stays null for any flag without a case above. Callers must check before reading
            // rows.
            return dataTable;
        }

        /// <summary>
        /// Turns a lookup kind and its values into ListParams conditions. Each Add takes a field,
        /// comparison, data type, value and optionally a logical operator and a BracketPart. Begin
        /// and End mark the first and last member of a grouped condition. Branch, operator and
        /// stock values are read from the context on every call. A flag with no case returns an
        /// empty list.
        /// </summary>
        public static ListParams GetListBllParms(SearchCodeFlag searchCodeFlag, InterfaceFlag iFlag, params string[] values)
        {
            SpContext mcContext = SpContext.GetMcContext();
            DBHelper dbHelper = GPubClass.GetHelper(mcContext, iFlag);
            GCommonBll bll = new GCommonBll(dbHelper);

            string values0 = string.Empty;
            // With an empty values array the filters see an empty string. GetData always passes at
            // least one slot.
            if (values.Length > 0) values0 = values[0];
            string HeadBranchNo = "";
            // The head branch code serves as a prefix filter. Example: "00" becomes branch_no LIKE
            // "00%".
            HeadBranchNo = GPubClass.GetParam(mcContext, StrFlag.zbBranch, iFlag);

            string branchNo = "";
            branchNo = GPubClass.GetParam(mcContext, StrFlag.Branch, iFlag);

            string operId = "";
            operId = GPubClass.GetParam(mcContext, StrFlag.OperID, iFlag);

            string mbranchNo = "";
            // Read from StrFlag.Stock. Only BranchSysParam uses it.
            mbranchNo = GPubClass.GetParam(mcContext, StrFlag.Stock, iFlag);

            // Set by each dated case from the Query_day system parameter, which falls back to
            // "30".
            int dayTo;
            ListParams listParams = new ListParams();
            string reCheck;
            switch (searchCodeFlag)
            {
                // The item_no condition opens a bracket that GetData closes with item_name. With
                // values0 "123%", item_no gets "%123%%" and item_subno and item_rem get "%123%".
                case SearchCodeFlag.ItemNo: //商品提示联想
                    listParams.Add("item_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.And, BracketPart.Begin);
                    listParams.Add("item_subno", ComparOperators.Like, ParamDataType.String, String.Format("%{0}", values0), LogicalOperator.Or);
                    listParams.Add("item_rem", ComparOperators.Like, ParamDataType.String, String.Format("%{0}", values0), LogicalOperator.Or);
                    break;
                case SearchCodeFlag.BabyItemNo:      //宝宝商品编码
                    {
                        // With exactly two values, the text is matched inside code, name or
                        // mnemonic, and the item class is matched as a prefix. Example:
                        // ["A01","05"] gives item_clsno LIKE "05%". Any other count falls back to
                        // an exact item_no match.
                        if (values.Length == 2)
                        {
                            listParams.Add("item_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.And, BracketPart.Begin);
                            listParams.Add("item_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                            listParams.Add("item_rem", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or, BracketPart.End);
                            listParams.Add("item_clsno", ComparOperators.Like, ParamDataType.String, values[1] + "%");
                        }
                        else
                        {
                            listParams.Add("item_no", ComparOperators.Equal, ParamDataType.String, values0);
                        }
                        // Applies in both branches, excluding items whose sale_flag is "2".
                        listParams.Add("sale_flag", ComparOperators.NotEqual, ParamDataType.String, "2");
                    }
                    break;
                // Under the head branch prefix, excludes trade types 0, 5 and 6, then adds a
                // second branch_no LIKE for the typed text. ALLBranchNO keeps every trade type.
                // SubBranchNO excludes only 0 and 6.
                case SearchCodeFlag.BranchNo:     //门店
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "0");//不是直营店
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "5");  //非服装专柜
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "6");
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.ALLBranchNO:     //门店
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.SubBranchNO:     //子门店
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "0");
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "6"); 
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));                    
                    break;
                case SearchCodeFlag.BrandNo://服装方式下对品牌表的查询条件
                    // "U" is the SQL Server object type code for a user table. If the brand table
                    // exists, the brand columns are filtered. Otherwise the code_id and code_name
                    // pair is filtered. GetColumnsList and GetKey name only the brand columns.
                    if (dbHelper.DbObjectExists("t_bd_item_brand", "U"))
                    {
                        listParams.Add("item_brandno", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                        listParams.Add("item_brandname", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                    }
                    else
                    {
                        listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                        listParams.Add("code_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                    }
                    break;
                case SearchCodeFlag.ClsPP://品牌查找 服装ERP
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("code_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                    break;
                case SearchCodeFlag.PromBranch://分店查询（仅适用于促销单分店查询）
                case SearchCodeFlag.PromRptBranch:
                    // Login branch and operator id are passed as Equal conditions so the branch
                    // query can apply the operator's grants.
                    listParams.Add("loginBranch", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("operId", ComparOperators.Equal, ParamDataType.String, operId);
                    // Wildcards are stripped before the empty check. An empty search then becomes
                    // "ALL" at the head branch, or the login branch elsewhere. Example: text ""
                    // arrives as "%", becomes "", then "ALL" when branchNo equals HeadBranchNo.
                    values0 = values0.Replace("%", "");
                    if (values0.Trim() == "" || String.IsNullOrEmpty(values0))
                    {
                        if (HeadBranchNo == branchNo)
                            values0 = "ALL";
                        else
                        {
                            values0 = branchNo;
                        }
                    }
                    listParams.Add("refBranch", ComparOperators.Equal, ParamDataType.String, values0);
                    break;

                // Same defaulting as the promotion branch lookup: strip "%", then use "ALL" at
                // head or the login branch elsewhere for an empty search.
                case SearchCodeFlag.GiftTypeBranch://卡券分店查询（仅适用于卡券单据分店查询）
                    listParams.Add("loginBranch", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("operId", ComparOperators.Equal, ParamDataType.String, operId);
                    values0 = values0.Replace("%", "");
                    if (values0.Trim() == "" || String.IsNullOrEmpty(values0))
                    {
                        if (HeadBranchNo == branchNo)
                            values0 = "ALL";
                        else
                        {
                            values0 = branchNo;
                        }
                    }
                    listParams.Add("refBranch", ComparOperators.Equal, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.GiftType:
                    // An empty search stays empty here. Otherwise the value is wrapped as "%x%",
                    // so "A" becomes "%A%".
                    values0 = values0.Replace("%", "").Trim();
                    if (values0 != "")
                        values0 = "%" + values0 + "%";
                    listParams.Add("gift_type", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.PubGiftType:
                    // Always wrapped after stripping, so an empty search becomes "%%". The one
                    // value is matched against id or name.
                    values0 = values0.Replace("%", "").Trim();
                    values0 = "%" + values0 + "%";
                    listParams.Add("gift_type_id", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("gift_type_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    break;
                case SearchCodeFlag.GiftClass:
                    values0 = values0.Replace("%", "").Trim();
                    values0 = "%" + values0 + "%";
                    listParams.Add("gift_class_id", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("gift_class_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    break;
                case SearchCodeFlag.ClsNo:
                    listParams.Add("item_clsno", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("item_clsname", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                    break;
                // Customer lookups read use_cust_zb. When it reads "0", only the login branch's
                // customers match. Otherwise a bracketed group also admits mbranch_no "000".
                case SearchCodeFlag.Custom:
                case SearchCodeFlag.BranchCustom:
                case SearchCodeFlag.FranBranchCustom:
                    {
                        reCheck = "0";
                        reCheck = bll.GetSysParm("000", "use_cust_zb", "0");
                        if (reCheck == "0")
                        {
                            listParams.Add("mbranch_no", ComparOperators.Like, ParamDataType.String, branchNo);
                        }
                        else
                        {
                            listParams.Add("mbranch_no", ComparOperators.Like, ParamDataType.String, branchNo, LogicalOperator.And, BracketPart.Begin);
                            listParams.Add("mbranch_no", ComparOperators.Like, ParamDataType.String, "000", LogicalOperator.Or, BracketPart.End);
                        }

                        listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "C");
                        //模糊匹配增加助记码
                        listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", values0), LogicalOperator.And, BracketPart.Begin);
                        listParams.Add("sup_name", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", values0), LogicalOperator.Or);
                        listParams.Add("sub_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", values0), LogicalOperator.Or, BracketPart.End);
                        break;
                    }
                // Supplier lookup excludes order_flag "1" and sale_way "C", then matches the text
                // inside code or name. AllSupply keeps only the supcust_flag filter.
                case SearchCodeFlag.Supply:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "S");
                    listParams.Add("order_flag", ComparOperators.NotEqual, ParamDataType.String, "1");
                    listParams.Add("sale_way", ComparOperators.NotEqual, ParamDataType.String, "C");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.And, BracketPart.Begin);
                    listParams.Add("sup_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or, BracketPart.End);
                    break;
                case SearchCodeFlag.AllSupply:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "S");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.And, BracketPart.Begin);
                    listParams.Add("sup_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or, BracketPart.End);
                    break;
                // The bracket admits the literal oper_id "1001", rows whose branch_no is the
                // literal 全部, or branches like the login branch. The typed id and a status of 正常
                // are then required.
                case SearchCodeFlag.Opertor:
                    listParams.Add("oper_id", ComparOperators.Equal, ParamDataType.String, "1001", LogicalOperator.Or, BracketPart.Begin);
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, "全部", LogicalOperator.Or);
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, branchNo, LogicalOperator.Or, BracketPart.End);
                    listParams.Add("oper_id", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.And);
                    listParams.Add("oper_status", ComparOperators.Equal, ParamDataType.String, "正常");
                    break;
                case SearchCodeFlag.OpertorAll:
                    // Matches the text inside either id or name, limited to status 正常, with no
                    // branch restriction.
                    listParams.Add("oper_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.And);
                    listParams.Add("oper_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or);
                    listParams.Add("oper_status", ComparOperators.Equal, ParamDataType.String, "正常");
                    break;
                // GetData builds lists for SupplyArea, CustomValiad, SupplyAccount, CustomAccount,
                // SupplyValiad and StockNo, but returns null for these flags.
                case SearchCodeFlag.SupplyArea:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "S");
                    listParams.Add("supcust_clsno", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.CustomerArea:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "C");
                    listParams.Add("supcust_clsno", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.SaleMan:
                    // Salespeople of the login branch or of branch "ALL", filtered by sale_id LIKE
                    // the text, which is a prefix match when the text carries GetData's "%".
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo, LogicalOperator.And, BracketPart.Begin);
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, "ALL", LogicalOperator.Or, BracketPart.End);
                    listParams.Add("sale_id", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.CustomValiad:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "C");
                    listParams.Add("order_flag", ComparOperators.Like, ParamDataType.String, "0");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.SupplyAccount:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "S");
                    listParams.Add("pay_flag", ComparOperators.Like, ParamDataType.String, "0");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.CustomAccount:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "C");
                    listParams.Add("pay_flag", ComparOperators.Like, ParamDataType.String, "0");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.SupplyValiad:
                    listParams.Add("supcust_flag", ComparOperators.Equal, ParamDataType.String, "S");
                    listParams.Add("order_flag", ComparOperators.Like, ParamDataType.String, "0");
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.StockNo:
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "3");
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, branchNo);
                    break;
                // One value is matched against id or name. With GetData's trailing "%", both
                // become prefix matches.
                case SearchCodeFlag.VipType:
                case SearchCodeFlag.PromVipType:
                case SearchCodeFlag.PromVipType2:
                    listParams.Add("type_id", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("type_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    break;
                case SearchCodeFlag.PromPlan:
                case SearchCodeFlag.PromFPlan:
                    listParams.Add("plan_no", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("plan_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    // Only in the gift interface, and only when SGiftParam's product id matches,
                    // plan_name is further limited by an In condition. The value is passed as one
                    // pre-quoted list string.
                    if (mcContext.SGiftParam != null && mcContext.SGiftParam.ProductId == "isszmbalv8" && iFlag == InterfaceFlag.GIft)
                    {
                        listParams.Add("plan_name", ComparOperators.In, ParamDataType.String, "'FG','FL','MG','ML'", LogicalOperator.And);
                    }
                    break;
                case SearchCodeFlag.PromSpec:
                    listParams.Add("spec_id", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("spec_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    break;
                case SearchCodeFlag.PromSupply:
                    listParams.Add("supcust_no", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("sup_name", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or);
                    break;
                case SearchCodeFlag.VipList:
                case SearchCodeFlag.AllVipList:
                    // Card id or card number, each as a prefix. Text that already ends in "%" gets
                    // a second "%".
                    listParams.Add("card_id", ComparOperators.Like, ParamDataType.String, SISString.TryStr(values0) + "%", LogicalOperator.Or);
                    listParams.Add("card_no", ComparOperators.Like, ParamDataType.String, SISString.TryStr(values0) + "%", LogicalOperator.Or);
                    break;
                case SearchCodeFlag.POListForPI:
                    // Orders from the login branch with trans_no "PO" within the last Query_day
                    // days. The range runs from midnight dayTo days ago to 23:59:59.997 today, the
                    // last instant SQL Server datetime can hold before midnight. sheet_no uses the
                    // value as given, a prefix match from GetData.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, values0);
                    listParams.Add("trans_no", ComparOperators.Equal, ParamDataType.String, "PO");
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.SSListForSO:
                    // Same window as the PO list, but sheet_no is matched anywhere and trans_no is
                    // "SS".
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("trans_no", ComparOperators.Equal, ParamDataType.String, "SS");
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.SOListForSS:
                    // Mirror of the SS list with trans_no "SO".
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("trans_no", ComparOperators.Equal, ParamDataType.String, "SO");
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.PosPayWay:
                    // POS pay ways use the value as given. PayWay below wraps it in wildcards.
                    listParams.Add("pay_way", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.PosNoSavPayWay:
                    listParams.Add("pay_way", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.PayWay:
                    listParams.Add("pay_way", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.ItemSubno:
                    // Own code uses the value as given, which is a prefix match via GetData, while
                    // mnemonic is matched anywhere. The two are bracketed together.
                    listParams.Add("item_subno", ComparOperators.Like, ParamDataType.String, values0, LogicalOperator.Or, BracketPart.Begin);
                    listParams.Add("item_rem", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0), LogicalOperator.Or, BracketPart.End);
                    break;
                case SearchCodeFlag.PlaceNo:
                    listParams.Add("place_no", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.TransNo:
                    listParams.Add("sheet_id", ComparOperators.Like, ParamDataType.String, values0);
                    break;
                case SearchCodeFlag.APToBranchNo:        //采购退单-查询配送仓库
                    // Warehouses under the head branch, excluding the head branch itself and trade
                    // type 6, matched by the typed text.
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, HeadBranchNo);
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "6");
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, branchNo); //客户端及内网采购退单不能选择自己的仓库
                    break;
                case SearchCodeFlag.DYToBranchNo:    //配货单-查询配送仓库
                    // Under the head prefix, excluding the login branch and trade type 6. The
                    // typed text is matched anywhere in branch_no.
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, branchNo);
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "6");
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.DOToBranchNO:
                case SearchCodeFlag.DIToBranchNO:    //配送单-查询配送仓库
                    // Same conditions as the DY lookup, added in a different order.
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", HeadBranchNo));
                    listParams.Add("trade_type", ComparOperators.NotEqual, ParamDataType.String, "6");
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, branchNo);
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.DISelectDOSheetNO:
                    // Incoming transfers: d_branch_no must equal the login branch, within the
                    // Query_day window.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("d_branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.DOSelectAPSheetNO:
                    // Purchase sheets of the login branch within the window. When
                    // part_approve_in_hq reads "1", only rows with other_appr_flag "1" qualify.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);                //采购单
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    if (bll.GetSysParm("000", "part_approve_in_hq", "0") == "1")
                        listParams.Add("other_appr_flag", ComparOperators.Equal, ParamDataType.String, "1");
                    break;
                case SearchCodeFlag.DOSelectDYSheetNO:
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("d_branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);              //配货单
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.DOSelectMDSheetNO://留样单
                    {
                        // No date window here, unlike the other sheet pickers.
                        listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                        listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                        break;
                    }
                case SearchCodeFlag.DOSelectPISheetNO:
                    // Same login-branch and date window as the AP picker, without the approval
                    // check.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);              //调拨单
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.ROSelectDISheetNO:
                    // Like DISelectDOSheetNO, filters on d_branch_no being the login branch.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("d_branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);              //返仓单
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                case SearchCodeFlag.BaseCodeIN:
                    // Each base-code flag fixes a type_no and matches code_id anywhere. VipSpe10
                    // uses "V0", not "V10".
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "IN");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.BaseCodeOO:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "OO");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe1:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V1");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe2:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V2");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe3:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V3");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe4:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V4");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe5:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V5");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe6:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V6");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe7:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V7");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe8:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V8");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe9:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V9");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipSpe10:
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "V0");
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.SaleWay:
                    // Has no type_no condition. GetData hands this list to GetSaleWay, not
                    // GetBaseCode.
                    listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.CheckNo:
                    // The login branch is used as a prefix, and sheet_no is matched as a prefix of
                    // the text.
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", branchNo));
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", values0));
                    break;
                case SearchCodeFlag.CheckNoApp:
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", branchNo));
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", values0));
                    break;
                case SearchCodeFlag.CRSelectYPSheetNO:
                    listParams.Add("branch_no", ComparOperators.Like, ParamDataType.String, String.Format("{0}%", branchNo));
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;

                case SearchCodeFlag.BranchSysParam:
                    // String.Format("{0}", x) yields x itself, so this excludes the stock branch
                    // read above.
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, String.Format("{0}", mbranchNo));
                    break;
                case SearchCodeFlag.PosSysParam:
                    // Excludes the typed value as a branch_no. From GetData it still carries the
                    // trailing "%".
                    listParams.Add("branch_no", ComparOperators.NotEqual, ParamDataType.String, String.Format("{0}", values0));
                    break;
                case SearchCodeFlag.CHSelectCH:
                    // Chain sheet picker with the same login-branch and Query_day window as the SS
                    // list.
                    dayTo = SISString.TryInt(bll.GetSysParm("000", "Query_day", "30"));
                    listParams.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branchNo);
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    listParams.Add("oper_date", ComparOperators.GreaterAndEqual, ParamDataType.DateTime, DateTime.Now.AddDays(-dayTo).ToString("yyyy-MM-dd 00:00:00"));
                    listParams.Add("oper_date", ComparOperators.LessAndEqual, ParamDataType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 23:59:59.997"));
                    break;
                // The stored-value lookups each match one field anywhere in its value.
                case SearchCodeFlag.VipStoredType:
                    listParams.Add("server_id", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredItem:
                    listParams.Add("server_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNAME:
                case SearchCodeFlag.VipStoredBABYNAME:
                    listParams.Add("cust_name", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNO:
                    listParams.Add("cust_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredPHONE:
                    listParams.Add("tel_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredSHEETNO:
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, String.Format("%{0}%", values0));
                    break;
                case SearchCodeFlag.VipStoredServerType:
                    // The text filter is added only for a non-empty value. GetData passes the
                    // literal list here, so a blank search returns every "JC" code.
                    listParams.Add("type_no", ComparOperators.Equal, ParamDataType.String, "JC");
                    if (!String.IsNullOrEmpty(values0))
                    {
                        listParams.Add("code_id", ComparOperators.Like, ParamDataType.String, "%" + values0 + "%", LogicalOperator.And, BracketPart.Begin);
                        listParams.Add("code_name", ComparOperators.Like, ParamDataType.String, "%" + values0 + "%", LogicalOperator.Or, BracketPart.End);
                    }
                    break;
                case SearchCodeFlag.SaleTask:
                    // Only approved tasks, with sheet_no matched anywhere in the literal text.
                    listParams.Add("approve_flag", ComparOperators.Equal, ParamDataType.String, "1");
                    listParams.Add("sheet_no", ComparOperators.Like, ParamDataType.String, "%" + values0 + "%");
                    break;
            }

            // Empty for flags without a case, which gives the called query no extra conditions.
            return listParams;
        }


        /// <summary>
        /// Returns the column names a popup reads as the chosen row's id and display name. Flags
        /// without a case return null. These include PromBranch, GiftType, CheckNo, AllVipList and
        /// the sheet pickers, so callers must check for null.
        /// </summary>
        public static ListItem GetKey(SearchCodeFlag searchCodeFlag)
        {
            // Starts as an empty pair. The default branch replaces it with null, so an empty pair
            // is never returned.
            ListItem listItem = new ListItem(string.Empty, string.Empty);
            switch (searchCodeFlag)
            {

                case SearchCodeFlag.ItemNo:
                case SearchCodeFlag.BabyItemNo:
                    listItem.ID = "item_no";
                    listItem.Name = "item_name";
                    break;
                case SearchCodeFlag.BranchNo:
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.BrandNo:
                    listItem.ID = "item_brandno";
                    listItem.Name = "item_brandname";
                    break;
                case SearchCodeFlag.ClsPP:
                    listItem.ID = "code_id";
                    listItem.Name = "code_name";
                    break;
                case SearchCodeFlag.ClsNo:
                    listItem.ID = "item_clsno";
                    listItem.Name = "item_clsname";
                    break;
                case SearchCodeFlag.Custom:
                case SearchCodeFlag.BranchCustom:
                case SearchCodeFlag.FranBranchCustom:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.Supply:
                case SearchCodeFlag.AllSupply:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.Opertor:
                    listItem.ID = "oper_id";
                    listItem.Name = "oper_name";
                    break;
                case SearchCodeFlag.OpertorAll:
                    listItem.ID = "oper_id";
                    listItem.Name = "oper_name";
                    break;
                case SearchCodeFlag.PosPayWay:
                    listItem.ID = "pay_way";
                    listItem.Name = "pay_name";
                    break;
                case SearchCodeFlag.PosNoSavPayWay:
                    listItem.ID = "pay_way";
                    listItem.Name = "pay_name";
                    break;
                case SearchCodeFlag.PayWay:
                    listItem.ID = "pay_way";
                    listItem.Name = "pay_name";
                    break;
                case SearchCodeFlag.SupplyArea:
                    listItem.ID = "supcust_clsno";
                    listItem.Name = "supcust_clsname";
                    break;
                case SearchCodeFlag.CustomerArea:
                    listItem.ID = "supcust_clsno";
                    listItem.Name = "supcust_clsname";
                    break;
                case SearchCodeFlag.SaleMan:
                    listItem.ID = "sale_id";
                    listItem.Name = "sale_name";
                    break;
                case SearchCodeFlag.CustomValiad:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.SupplyAccount:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.CustomAccount:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.SupplyValiad:
                    listItem.ID = "supcust_no";
                    listItem.Name = "sup_name";
                    break;
                case SearchCodeFlag.StockNo:
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.VipType:
                    listItem.ID = "type_id";
                    listItem.Name = "type_name";
                    break;
                case SearchCodeFlag.APToBranchNo:        //采购退单-查询配送仓库
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.DYToBranchNo:    //配货单-查询配送仓库
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.DOToBranchNO:
                case SearchCodeFlag.DIToBranchNO:    //配送单-查询配送仓库
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;

                case SearchCodeFlag.BaseCodeIN:
                case SearchCodeFlag.BaseCodeOO:
                case SearchCodeFlag.VipSpe1:
                case SearchCodeFlag.VipSpe2:
                case SearchCodeFlag.VipSpe3:
                case SearchCodeFlag.VipSpe4:
                case SearchCodeFlag.VipSpe5:
                case SearchCodeFlag.VipSpe6:
                case SearchCodeFlag.VipSpe7:
                case SearchCodeFlag.VipSpe8:
                case SearchCodeFlag.VipSpe9:
                case SearchCodeFlag.VipSpe10:
                // VipStoredServerType reads the same code pair as the base-code family, matching
                // GetData's use of GetBaseCode.
                case SearchCodeFlag.VipStoredServerType:
                    listItem.ID = "code_id";
                    listItem.Name = "code_name";
                    break;
                case SearchCodeFlag.SaleWay:
                    listItem.ID = "code_id";
                    listItem.Name = "code_name";
                    break;
                // VipList and SaleVip return card_id and vip_name. AllVipList has no case and
                // returns null.
                case SearchCodeFlag.VipList:
                case SearchCodeFlag.SaleVip:
                    listItem.ID = "card_id";
                    listItem.Name = "vip_name";
                    break;

                case SearchCodeFlag.BranchSysParam:
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.PosSysParam:
                    listItem.ID = "branch_no";
                    listItem.Name = "branch_name";
                    break;
                case SearchCodeFlag.VipStoredType:
                    listItem.ID = "server_id";
                    listItem.Name = "server_idName";
                    break;
                case SearchCodeFlag.VipStoredItem:
                case SearchCodeFlag.VipStoredNormal:
                    listItem.ID = "server_no";
                    listItem.Name = "server_name";
                    break;
                // Single-field lookups return the same column for id and name.
                case SearchCodeFlag.VipStoredBABYNAME:
                    listItem.ID = "baby_name";
                    listItem.Name = "baby_name";
                    break;
                case SearchCodeFlag.VipStoredSHEETNO:
                    listItem.ID = "sheet_no";
                    listItem.Name = "sheet_no";
                    break;
                case SearchCodeFlag.VipStoredCUSTOMNAME:
                case SearchCodeFlag.VipStoredCUSTOMNO:
                    listItem.ID = "cust_no";
                    listItem.Name = "cust_name";
                    break;
                case SearchCodeFlag.VipStoredPHONE:
                    listItem.ID = "tel_no";
                    listItem.Name = "tel_no";
                    break;
                case SearchCodeFlag.SaleTask:
                    listItem.ID = "sheet_no";
                    listItem.Name = "task_content";
                    break;
                // Unmatched flags end up with null.
                default:
                    listItem = null;
                    break;
            }

            return listItem;
        }
    }
}
