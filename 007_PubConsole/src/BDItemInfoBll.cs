using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class BDItemInfoBll
    {
        /// <summary>
        /// Item lookups for the given helper; most methods delegate unchanged to this DAL.
        /// </summary>
        BDItemInfoDal _dal;

        public BDItemInfoBll(DBHelper helper)
        {
            _dal = new BDItemInfoDal(helper);
        }
        /// <summary>
        /// 取得商品信息
        /// </summary>
        /// <param name="branchNo">门店</param>
        /// <param name="itemNo">货号，模糊匹配（%）</param>
        /// <returns></returns>
        public DataTable GetItemInfoLikeItemNo(string branchNo, string itemNo)
        {
            return _dal.GetItemInfoLikeItemNo(branchNo, itemNo);
        }

        /// <summary>
        /// 取得商品信息
        /// </summary>
        /// <param name="branchNo">门店</param>
        /// <param name="itemNo">货号</param>
        /// <returns></returns>
        public DataTable GetItemInfo(string branchNo, string itemNo)
        {
            return _dal.GetItemInfo(branchNo, itemNo);
        }
        /// <summary>
        /// 得到库存均价
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public  decimal  GetAvgPrice(string branchNo, string itemNo)
        {
            return _dal.GetAvgPrice(branchNo, itemNo);
        }
        /// <summary>
        /// 查询商品库存
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns>返回含义：0、无纸线 -1、超卖 其他 -》正常</returns>
        public decimal GetItemStock(string branchNo, string itemNo)
        {
            return _dal.GetItemStock(branchNo, itemNo);
        }

        /// <summary>
        /// 查询商品库存(重载支持混合查询)
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="typeId"></param>
        /// <returns>返回含义：0、无纸线 -1、超卖 其他 -》正常</returns>
        public decimal GetItemStock(string branchNo, string itemNo, string barcode, string typeId)
        {
            return _dal.GetItemStock(branchNo, itemNo, barcode, typeId);
        }
        
        /// <summary>
        ///得到最新的进货价
        /// </summary>
        /// <param name="helper"></param> 
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetItemInPrice(string branchNo, string itemNo)
        {
            return _dal.GetItemInPrice(branchNo, itemNo);
        }

        /// <summary>
        /// 取得最新的会员卖价
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetItemISaleMinPrice(string itemNo)
        {
            return _dal.GetItemISaleMinPrice(itemNo);
        }

        /// <summary>
        /// 判断是否为正常货品
        /// </summary>
        /// <param name="itemUd"></param>
        /// <returns></returns>
        public string IsItemNomal(string branchNo, string itemNo)
        {
            return _dal.IsItemNomal(branchNo, itemNo);
        }

        /// <summary>
        /// fieldName is handed to the DAL as a column name, so it must be a real column of the item
        /// table.
        /// </summary>
        public object GetItemInfoByName(string fieldName,string itemNo)
        {
            return _dal.GetItemInfoByName(fieldName, itemNo);
        }

        public DataTable GetItemInfoByNames(string fieldNames, string itemNo)
        {
            return _dal.GetItemInfoByNames(fieldNames, itemNo);
        }
        #region 商品信息统一接口（包括编码，库存，单价，金额）
        /// <summary>
        /// 商品信息统一接口 - 查询方式：调拨单（支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="stockNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByBas(string branchNo, string stockNo, t_bd_item_info_select selectModel)
        {
            // Every list variant clears IsSelectSingle and passes an empty item number, while the
            // single-item variants below set it and pass one; the flag is written onto the
            // caller's selectModel, so it persists after the call.
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByBas(branchNo, stockNo, string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：自采配送（支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="stockNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByPS(string branchNo, string stockBranchList, t_bd_item_info_select selectModel, int branch_len, string productid)
        {
            // Same list-mode rule as above; stockBranchList, branch_len and productid go to the
            // DAL unchanged.
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByPS(branchNo, stockBranchList, string.Empty, selectModel, branch_len, productid);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：盘点单（支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="stockNo"></param>
        /// <param name="pdSheetNo"></param>
        /// <param name="cond"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByPX(string branchNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByPX(branchNo, string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：盘点文件折算（支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="pdSheetNo"></param>
        /// <param name="cond"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByPDBasFuck(string pdSheetNo, string branchNo, t_bd_item_info_select selectModel)
        {
            // Argument order here is sheet number first, then store, unlike the other lookups.
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByPDBas(pdSheetNo, branchNo,  selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：进货单 （支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="supcustNo"></param>
        /// <param name="dt"></param>
        /// <param name="strItemCond"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByPur(string branchNo, string supcustNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByPur(branchNo, supcustNo, string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：批售出库单
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="supcustNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByWsm(string branchNo, string supcustNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByWsm(branchNo, supcustNo, string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：一级调拨单
        /// </summary>
        /// <param name="tobranchNo"></param>
        /// <param name="frombranchNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByDcm(string tobranchNo, string frombranchNo, string loginbranchNo, t_bd_item_info_select selectModel)
        {
            // Three store numbers go through: target, source and the logged-in store.
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByDcm(tobranchNo,frombranchNo, loginbranchNo,string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：变更单 （支持厂家商）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="sheetNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByCR(string branchNo, string sheetNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByCR(branchNo, sheetNo, string.Empty, selectModel);
        }

        /// <summary>
        /// 商品信息统一接口 - 查询方式：采购计划
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByJC(string branchNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = false;
            return _dal.GetItemInfoByJC(branchNo, string.Empty, selectModel);
        }

        #region 单一商品
        /// <summary>
        /// 单一数据 - 查询方式：调拨单（支持厂家商品）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByBas(string branchNo, string stockNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // Single-item mode: the flag is set on the shared selectModel before the DAL reads it,
            // so reusing the model for a list query needs the list method to reset it.
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByBas(branchNo, stockNo, itemNo, selectModel);
        }

        /// <summary>
        /// 单一数据 - 查询方式：进货单（支持厂家商品）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByPur(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByPur(branchNo, supcustNo, itemNo, selectModel);
        }
        /// <summary>
        /// 单一数据 - 查询方式：进货单（支持厂家商品）-like代扫条码
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByPurLike(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            // Uses its own DAL method for the like match, unlike the other single-item lookups
            // that reuse the list query.
            return _dal.GetSingleInfoByPurLike(branchNo, supcustNo, itemNo, selectModel);
        }
        /// <summary>
        /// 单一数据 - 查询方式：变更单（支持厂家商品）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByCR(string branchNo, string sheetNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByCR(branchNo, sheetNo, itemNo, selectModel);
        }

        /// <summary>
        /// 单一数据 - 查询方式：批售出库单（支持厂家商品）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByWsm(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByWsm(branchNo, supcustNo, itemNo, selectModel);
        }

        /// <summary>
        /// 通过调拨(一级调拨)刷新数据
        /// </summary>
        /// <param name="tobranchNo"></param>
        /// <param name="frombranchNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByDcm(string tobranchNo, string frombranchNo,string loginbranchNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByDcm(tobranchNo, frombranchNo,loginbranchNo, itemNo, selectModel);
        }

        /// <summary>
        /// 单一数据 - 查询方式：采购计划（支持厂家商品）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByJC(string branchNo, string itemNo, t_bd_item_info_select selectModel)
        {
            selectModel.IsSelectSingle = true;
            return _dal.GetItemInfoByJC(branchNo, itemNo, selectModel);
        }
        #endregion

        /// <summary>
        /// 通过WSM批发刷新数据
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="supcustNo"></param>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public DataTable GetRefreshInfoByWsm(string branchNo, string supcustNo, List<string> strWhere)
        {
            return _dal.GetRefreshInfoByWsm(branchNo, supcustNo, strWhere);
        }

        /// <summary>
        /// 通过进货刷新数据
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="supcustNo"></param>
        /// <param name="strWhere"></param>
        /// <returns></returns>
        public DataTable GetRefreshInfoByPur(string branchNo, string supcustNo, List<string> strWhere)
        {
            return _dal.GetRefreshInfoByPur(branchNo, supcustNo, strWhere);
        }

        #endregion

        /// <summary>
        /// 获取商品能操作的单据
        /// 当没有提交当前门店的数据且其他门店又没有提交数据的情况下才能用
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="transNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string GetSheetNoByItem(string branchNo,string transNo,string itemNo)
        {
            return _dal.GetSheetNoByItem(branchNo,transNo,itemNo);
        }


        /// <summary>
        /// 获取供应商类别条码
        /// </summary>
        /// <returns></returns>
        public DataTable GetSupcustItemInfo(string supcustNo)
        {
            return _dal.GetSupcustItemInfo(supcustNo);
        }
        /// <summary>
        /// 取得供应商优惠差价
        /// </summary>
        /// <param name="supucstNo">供应商编号</param>
        /// <param name="useWay">优惠方式</param>
        /// <returns></returns>
        public DataTable GetSupcustYhInfo(string supcustNo, int useWay)
        {
            // useWay 0 selects discounts by category and 1 by brand; any other value returns null,
            // so callers must handle null.
            if (useWay == 0)
            {
                return _dal.GetSupcustYhInfoCls(supcustNo);
            }
            else if (useWay == 1)
            {
                return _dal.GetSupcustYhInfoPp(supcustNo);
            }
            return null;
        }

        /// <summary>
        /// 按like查询获取商品编码数量
        /// </summary>
        /// <param name="query_data"></param>
        /// <param name="trans_no"></param>
        /// <param name="statusSql"></param>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public int GetItemNumByLike(string query_data, string trans_no, string statusSql, out string item_no)
        {
            // item_no is set by the DAL as an out value alongside the returned count.
            return _dal.GetItemNumByLike(query_data, trans_no, statusSql, out item_no);
        }

        /// <summary>
        /// 按like模式查询获取商品编码数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="query_data"></param>
        /// <param name="trans_no"></param>
        /// <param name="statusSQL"></param>
        /// <returns></returns>
        public DataTable GetItemListByLike(string query_data, string trans_no, string branch_no, string statusSQL)
        {
            return _dal.GetItemListByLike(query_data, trans_no, branch_no, statusSQL);
        }
        public DataTable GetItemListByLikePS(string query_data, string trans_no, string branch_no, string statusSQL,int blen,string productid, string branch_no_rel)
        {
            return _dal.GetItemListByLikePS(query_data, trans_no, branch_no, statusSQL, blen, productid,branch_no_rel);
        }
        /// <summary>
        /// 按Scan模式查询获取商品编码数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="query_data"></param>
        /// <param name="trans_no"></param>
        /// <param name="statusSQL"></param>
        /// <returns></returns>
        public DataTable GetItemListByScan(string query_data, string trans_no, string branch_no)
        {
            return _dal.GetItemListByScan(query_data, trans_no, branch_no);
        }
        /// <summary>
        /// 按Equals模式查询获取商品编码数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="query_data"></param>
        /// <param name="trans_no"></param>
        /// <param name="statusSQL"></param>
        /// <returns></returns>
        public DataTable GetItemListByEquals(string query_data, string trans_no, string branch_no)
        {
            return _dal.GetItemListByEquals(query_data, trans_no, branch_no);
        }
        /// <summary>
        /// 按Equals模式查询获取商品编码数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="query_data"></param>
        /// <param name="trans_no"></param>
        /// <param name="statusSQL"></param>
        /// <returns></returns>
        public DataTable GetItemListByEqualsPS(string query_data, string trans_no, string branch_no, int blen, string productid)
        {
            return _dal.GetItemListByEqualsPS(query_data, trans_no, branch_no, blen, productid);
        }
        /// <summary>
        /// 取得商品编码
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="queryData">查询字符串(商品编码，货号，商品名称的模糊查询)</param>
        /// <param name="tradeType">交易类型(0-进货，2-批式出库，5-调拨)</param>
        /// <returns></returns>
        public string GetItemNo(string itemNo)
        {
            return _dal.GetItemNo(itemNo);
        }
        /// <summary>
        /// 取得精确的商品编码，如：998877
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public int GetItemNoAccurate(string itemNo)
        {
            return _dal.GetItemNoAccurate(itemNo);
        }

        /// <summary>
        /// 获取所有的商品编码
        /// </summary>
        /// <returns></returns>
        public DataTable GetItemNoAndOthNo()
        {
            return _dal.GetItemNoAndOthNo();
        }

        /// <summary>
        /// 获取所有的商品编码
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        public DataTable GetItemNoAndOthNo(string whereIn)
        {
            return _dal.GetItemNoAndOthNo(whereIn);
        }

        /// <summary>
        /// 获取商品信息(对比重量)
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByAllWeight(string branchNo)
        {
            return _dal.GetItemInfoByAllWeight(branchNo);
        }


        /// <summary>
        /// 自动生成进货单的商品数据
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="d_branch_no"></param>
        /// <param name="cls"></param>
        /// <param name="brand"></param>
        /// <param name="supNo"></param>
        /// <returns></returns>
        public DataTable GetItemInfoByAutoStock(string branchNo, string d_branch_no, string cls, string brand, string supNo)
        {
            return _dal.GetItemInfoByAutoStock(branchNo, d_branch_no, cls, brand, supNo);
        }
        /// <summary>
        /// 获取安全库存商品数据
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="d_branch_no"></param>
        /// <param name="cls"></param>
        /// <param name="brand"></param>
        /// <param name="supNo"></param>
        /// <returns></returns>
        public DataTable GetItemInfoBySafeStock(string branchNo, string d_branch_no, string cls, string brand, string supNo)
        {
            return _dal.GetItemInfoBySafeStock(branchNo, d_branch_no, cls, brand, supNo);
        }
        /// <summary>
        /// 调单单位
        /// </summary>
        /// <returns></returns>
        public DataTable GetTransItem()
        {
            return _dal.GetTransItem();
        }

        /// <summary>
        /// 组合规则单位
        /// </summary>
        /// <returns></returns>
        public DataTable GetCombItem()
        {
            return _dal.GetCombItem();
        }

        /// <summary>
        /// 判断JCGL_SelectItemSubNo是否启用
        /// </summary>
        /// <returns></returns>
        public bool GetSelectItemSubNo()
        {
            return _dal.GetSelectItemSubNo();
        }

        /// <summary>
        /// 通过商品子编码获取编码
        /// </summary>
        /// <param name="itemSubNo"></param>
        /// <returns></returns>
        public DataTable GetItemNoByItemSubNo(string itemSubNo)
        {
            return _dal.GetItemNoByItemSubNo(itemSubNo);
        }

        /// <summary>
        /// 通过商品条码获取编码
        /// </summary>
        /// <param name="itemBarCode"></param>
        /// <returns></returns>
        public DataTable GetItemNoByItemBarCode(string itemBarCode)
        {
            return _dal.GetItemNoByItemBarCode(itemBarCode);
        }

        /// <summary>
        /// 判断规格里是否有大包装
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public DataTable GetMainItem(string itemNo, string branchNo)
        {
            return _dal.GetMainItem(itemNo, branchNo);
        }
        /// <summary>
        /// 取的物料价格
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="brabchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string GetItemPriceOnBranch(string branchNo, string itemNo)
        {
            return _dal.GetItemPriceOnBranch(branchNo, itemNo);
        }

        /// <summary>
        /// 判断物料是否存在
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="itemNo">物料编码</param>
        /// <returns>
        /// 物料编码可能取值为：
        /// 0 - 正常
        /// 1 - 无物料
        /// 2 - 无条码
        /// 3 - 一物一码禁用条码
        /// 4 - 条码和编码不匹配
        /// </returns>
        public int CheckItemExists(string itemNo)
        {
            return CheckItemExists(itemNo, string.Empty);
        }

        /// <summary>
        /// Result codes match the summary above: 1 no item, 2 barcode required but empty, 3 barcode
        /// given for a type that forbids it, 4 barcode does not match, 0 passes.
        /// </summary>
        public int CheckItemExists(string itemNo, string itemBarcode)
        {
            object result = _dal.GetItemClsTypeByNo(itemNo);
            // A null type means the item number is unknown, so the check stops before any barcode
            // test.
            if (result == null)
            {
                return 1;
            }
            // Types F and P demand a barcode; with one present they fall through to the barcode
            // match below.
            if (result.ToString() == "F" || result.ToString() == "P")
            {
                // itemBarcode must not be null; the one-argument overload passes an empty string
                // for this reason.
                if (itemBarcode.Length == 0)
                {
                    return 2;
                }
            }
            // Type B never reaches the barcode match: an empty barcode passes at once and any
            // barcode is refused.
            if (result.ToString() == "B")
            {
                if (itemBarcode.Length > 0)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            result = _dal.CheckItemExistsByBarcode(itemNo, itemBarcode, result.ToString());
            // A count of zero (or a value that does not parse, if TryInt yields 0 for it) means
            // the barcode is not linked to this item under its type.
            if (SISString.TryInt(result) == 0)
            {
                return 4;
            }

            return 0;
        }

        /// <summary>
        /// 通过条码，商品编码，商品编码类型判断是否存在
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="itemBarcode">条码</param>
        /// <param name="typeId">条码类型</param>
        /// <returns></returns>
        public bool CheckItemExistsByBarcode(string itemNo, string itemBarcode, string typeId)
        {
            // True only when the DAL result converts to a positive number.
            return SISString.TryInt(_dal.CheckItemExistsByBarcode(itemNo, itemBarcode, typeId)) > 0;
        }

        /// <summary>
        /// 获取商品类型
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string GetItemClsTypeByNo(string itemNo)
        {
            object result = _dal.GetItemClsTypeByNo(itemNo);
            string clstype = string.Empty;
            // An unknown item yields an empty string instead of null.
            if (result != null)
            {
                clstype = result.ToString();
            }
            return clstype;
        }

        /// <summary>
        /// 检查扫描商品是否包含于分货子编码
        /// </summary>
        /// <returns></returns>
        public DataTable CheckItemSubcode(string itemNo, List<string> subcodes)
        {
            return _dal.CheckItemSubcode(itemNo, subcodes);
        }

        /// <summary>
        /// 保存分货规则维护
        /// </summary>
        /// <returns></returns>
        public bool SaveItemMuCond(string condName, DataTable dtCond,out string errMsg)
        {
            return _dal.SaveItemMuCond(condName, dtCond, out errMsg);
        }

        /// <summary>
        /// 删除分货规则维护
        /// </summary>
        /// <returns></returns>
        public bool DelItemMuCond(string condName, string oper_date, out string errMsg)
        {
            return _dal.DelItemMuCond(condName, oper_date, out errMsg);
        }

        /// <summary>
        /// 取得数据
        /// </summary>
        /// <returns></returns>
        public DataTable getItemMuCond()
        {
            return _dal.getItemMuCond();
        }
        /// <summary>
        /// 分货规则明细
        /// </summary>
        /// <param name="cond_name"></param>
        /// <returns></returns>
        public DataTable getItemMuCondDetail(string cond_name, string oper_date, out string errMsg)
        {
            return _dal.getItemMuCondDetail(cond_name, oper_date, out errMsg);
        }
    }
}
