/*
 * Routes item lookups to either the server or the local data-access object of one GConn, which is
 * picked from the shared SpContext when the object is built. Most lookups go to ServerDal only
 * when the server is connected and _isItemQLocal is false, and fall back to LocalDal otherwise.
 * Stock quantity queries use only the server and return 0 when it is offline. GetItemType ignores
 * the local-priority flag. The five-argument GetItemInfo turns the first row of the table lookup
 * into a t_rm_saleflow priced for the given quantity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;



namespace PubConsole
{
    /// <summary>
    /// 商品业务逻辑
    /// </summary>
    public class ItemBll
    {
       


        #region 成员

        private SpContext spCont;                                       //上下文信息(用于本地与服务端信息交互)

        /// <summary>
        /// Starts as a fresh GConn, so it is kept only when the context holds none of the four sale
        /// parameter sets.
        /// </summary>
        private GConn _gConn = new GConn();

        /// <summary>
        /// When true, every lookup that checks this flag reads LocalDal even while the server is
        /// connected.
        /// </summary>
        public bool _isItemQLocal;                                      //优先用本地(主要用于新增转正式商品时,防止写回服务器失败,造成服务器数据不一致)
        public bool _isShowColorSize;                                   //操作未确定,暂未使用

        #endregion

        #region 构造函数
        public ItemBll(bool bQLocal)
        {
            // The sale parameter sets are checked in a fixed order, and the first non-null one
            // supplies the GConn. For example, when both SParam and SGiftParam are set, the
            // connection of SParam is used.
            spCont = SpContext.GetMcContext();                          //获取上下文
            _isItemQLocal = bQLocal;

            //获取GConn
            if (spCont.SParam != null) _gConn = spCont.SParam.SGConn;                   //pos销售
            else if (spCont.SGiftParam != null) _gConn = spCont.SGiftParam.SGConn;      //礼品销售
            else if (spCont.SPicParam != null) _gConn = spCont.SPicParam.SGConn;        //拍照销售
            else if (spCont.SRecoParam != null) _gConn = spCont.SRecoParam.SGConn;      //返利销售
        }

        public ItemBll()
        {
            spCont = SpContext.GetMcContext();                          //获取上下文
            // The same as the bool overload with local priority off, so lookups prefer the server
            // whenever it is connected.
            _isItemQLocal = false;

            //获取GConn
            if (spCont.SParam != null) _gConn = spCont.SParam.SGConn;                   //pos销售
            else if (spCont.SGiftParam != null) _gConn = spCont.SGiftParam.SGConn;      //礼品销售
            else if (spCont.SPicParam != null) _gConn = spCont.SPicParam.SGConn;        //拍照销售
            else if (spCont.SRecoParam != null) _gConn = spCont.SRecoParam.SGConn;      //返利销售
        }

        public ItemBll(bool bQLocal, bool bShowColorSize)
        {
            spCont = SpContext.GetMcContext();                          //获取上下文
            _isItemQLocal = bQLocal;
            // Only stored here. Nothing shown in this class reads it.
            _isShowColorSize = bShowColorSize;

            //获取GConn
            if (spCont.SParam != null) _gConn = spCont.SParam.SGConn;                   //pos销售
            else if (spCont.SGiftParam != null) _gConn = spCont.SGiftParam.SGConn;      //礼品销售
            else if (spCont.SPicParam != null) _gConn = spCont.SPicParam.SGConn;        //拍照销售
            else if (spCont.SRecoParam != null) _gConn = spCont.SRecoParam.SGConn;      //返利销售
        }
        #endregion

        #region 商品信息

        /// <summary>
        /// 获取商品名称
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <returns>商品名称</returns>
        public string GetItemName(string itemNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                // The server branch is taken only when both conditions hold. Being offline or
                // having local priority set sends the call to LocalDal. The same rule is repeated
                // by the other lookup methods that check _isItemQLocal.
                return _gConn.ServerDal.GetItemName(itemNo);
            }
            else
            {
                return _gConn.LocalDal.GetItemName(itemNo);
            }
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns>查询到的商品</returns>
        public t_rm_saleflow GetItemInfo(string branchNo, string itemNo, decimal saleQty, bool isFullName, List<t_rm_saleflow> listSaleFlow)
        {
            t_rm_saleflow saleflow = new t_rm_saleflow();

            branchNo = SISString.TryStr(branchNo).Trim();
            // Both keys are trimmed before the lookup, so a scanned code with padding such as "
            // 1001 " is searched as "1001".
            itemNo = SISString.TryStr(itemNo).Trim();
            //服务器上取数据,服务器数据可能更新
            DataTable dtItem = null;
            // Goes through the two-argument overload, so the server-or-local choice follows the
            // same flag rules.
            dtItem = GetItemInfo(branchNo, itemNo);
            //取到值才赋值
            if (dtItem != null && dtItem.Rows.Count > 0)
            {
                // Only the first row is used. Any further rows the lookup returns are ignored.
                DataRow drItem = dtItem.Rows[0];

                saleflow.item_no = SISString.TryStr(drItem["item_no"]);
                saleflow.item_name = SISString.TryStr(drItem["item_name"]);
                // The subname and the last shown name both start as a copy of the full name.
                // SetItemLastName can later choose between them.
                saleflow.item_subname = saleflow.item_name;
                saleflow.last_item_name = saleflow.item_name;
                saleflow.item_clsno = SISString.TryStr(drItem["item_clsno"]).Trim();
                saleflow.sale_price = SISString.TryDec(drItem["sale_price"]);
                saleflow.item_brand = SISString.TryStr(drItem["item_brand"]).Trim();
                saleflow.item_size = SISString.TryStr(drItem["item_size"]).Trim();
            }
            else
            {
                // A null table or an empty table both yield null, so callers must treat null as
                // item not found.
                return null;
            }

            //商品信息
            saleflow.source_price = saleflow.sale_price;
            saleflow.sale_qnty = saleQty;
            // The sale money is derived from the looked-up price. For example, sale_price 12.5 and
            // saleQty 2 give sale_money 25. source_price keeps the original price alongside it.
            saleflow.sale_money = saleflow.sale_price * saleflow.sale_qnty;

            //附属信息
            saleflow.sell_way = "A";

            return saleflow;
        }

        /// <summary>
        /// 设置上一商品名称
        /// </summary>
        public static bool SetItemLastName(t_rm_saleflow saleflow, bool isFullName)
        {
            //验证
            if (saleflow == null) return false;

            //全称
            saleflow.last_item_name = isFullName ? saleflow.item_name : saleflow.item_subname;
            // When the chosen name is empty, the other names are tried in turn, and item_subname
            // wins if both are non-empty. For example, with isFullName true, item_name "" and
            // item_subname "Cola", the result is "Cola".
            if (saleflow.last_item_name == string.Empty)
            {
                if (saleflow.item_name != string.Empty) saleflow.last_item_name = saleflow.item_name;
                if (saleflow.item_subname != string.Empty) saleflow.last_item_name = saleflow.item_subname;
            }
            // The last resort when both names are empty, so last_item_name is never left as an
            // empty string here.
            if (saleflow.last_item_name == string.Empty) saleflow.last_item_name = "商品名称未设置";

            // Returns false only for a null saleflow. Otherwise the name is always set.
            return true;
        }

        /// <summary>
        /// 商品是否已存在
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <returns>是否存在</returns>
        public bool ItemExists(string itemNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.ItemExists(itemNo);
            }
            else
            {
                return _gConn.LocalDal.ItemExists(itemNo);
            }
        }

        /// <summary>
        /// 查效商品条码是否存在（返回商品条码 / 商品编码）
        /// </summary>
        /// <param name="itemNo">商品编码/条码</param>
        /// <returns>是否存在</returns>
        public string ItemBarcodeExist(string itemNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.ItemBarcodeExist(itemNo);
            }
            else
            {
                return _gConn.LocalDal.ItemBarcodeExist(itemNo);
            }
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="branchNo">柜组编码</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>查询到的商品信息</returns>
        public DataTable GetItemInfo(string branchNo, string itemNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.GetItemInfo(branchNo, itemNo);
            }
            else
            {
                return _gConn.LocalDal.GetItemInfo(branchNo, itemNo);
            }
        }

        /// <summary>
        /// 根据商品子编码获取商品信息
        /// </summary>
        public DataTable GetItemInfoBySubCode(string branchNo, string itemNoSubCode)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.GetItemInfoBySubCode(branchNo, itemNoSubCode);
            }
            else
            {
                return _gConn.LocalDal.GetItemInfoBySubCode(branchNo, itemNoSubCode);
            }
        }

        /// <summary>
        /// 获取物料库存
        /// </summary>
        public decimal GetItemStockQty(string stockNo, string itemNo)
        {
            try
            {
                // Stock is read only from the server, and _isItemQLocal is not consulted. Offline,
                // the result is 0, which cannot be told apart from a real zero stock.
                if (_gConn.IsConnectServer)
                {
                    return _gConn.ServerDal.GetItemStockQty(stockNo, itemNo);
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 根据商品编码+条码获取库存信息
        /// </summary>
        public decimal GetItemBarCodeStockQty(string stockNo, string itemNo, string itemBarcode)
        {
            try
            {
                if (_gConn.IsConnectServer)
                {
                    // Follows the same server-only rule as GetItemStockQty, returning 0 when the
                    // server is not connected.
                    return _gConn.ServerDal.GetItemBarCodeStockQty(stockNo, itemNo, itemBarcode);
                }
                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取 销售机构价目表 通过商品编码
        /// </summary>
        public DataTable GetBranchPrice(string branchNo, string itemNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.GetBranchPrice(branchNo, itemNo);
            }
            else
            {
                return _gConn.LocalDal.GetBranchPrice(branchNo, itemNo);
            }
        }       

        #endregion

        #region 商品档案

        /// <summary>
        /// 获取商品类型 美食 普通 代办
        /// </summary>
        public string GetItemType(string item_no)
        {
            string itemType = string.Empty;

            //pos档案商品
            if (_gConn.IsConnectServer)
            {
                itemType = _gConn.ServerDal.GetItemType(item_no);
            }
            else
            {
                itemType = _gConn.LocalDal.GetItemType(item_no);
            }

            return itemType;
        }

        /// <summary>
        /// 获取品牌
        /// </summary>
        /// <param name="brandNo">品牌编码</param>
        public string GetItemBrandName(string brandNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.GetItemBrandName(brandNo);
            }
            else
            {
                return _gConn.LocalDal.GetItemBrandName(brandNo);
            }
        }

        /// <summary>
        /// 获取分类
        /// </summary>
        /// <param name="clsNo">分类编码</param>
        public string GetItemClsName(string clsNo)
        {
            //连接服务器并且非本地优先
            if (_gConn.IsConnectServer && !_isItemQLocal)
            {
                return _gConn.ServerDal.GetItemClsName(clsNo);
            }
            else
            {
                return _gConn.LocalDal.GetItemClsName(clsNo);
            }
        }

        #endregion
    }
}
