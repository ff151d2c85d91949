/*
 * Provides one shared entry point for common lookups, reference searches, system parameters and
 * small display helpers in the console. Most methods hand their arguments to a GCommonDal built
 * over the same DBHelper and return its table, string, number or flag unchanged. Several lookups
 * turn the returned rows into Hashtable or Dictionary maps of trimmed code to name for list
 * controls. A second group writes its own SQL through the helper, often wrapping a query as a
 * derived table so a ListParams where clause can filter it. The remaining methods only compute: a
 * permission flag string, product id mapping, and masking of member phone numbers and names.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Management;
using System.Text;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PubConsole
{
    /// <summary>
    /// Keeps no state besides the two fields set in the constructor, so its methods can be called
    /// in any order once an instance exists.
    /// </summary>
    public class GCommonBll
    {
        /// <summary>
        /// Used directly by the methods that build their own SQL, such as the size and colour
        /// groups, list-box codes, stored-service lookups, pay ways, branches and the order status
        /// update.
        /// </summary>
        private DBHelper _dbHelper;
        /// <summary>
        /// Built over the same helper object in the constructor, so calls through the data layer
        /// and direct helper queries go through one DBHelper.
        /// </summary>
        private GCommonDal _dal;

        /// <summary>
        /// The helper is stored first and then handed to the new data-layer object, so both fields
        /// refer to the same DBHelper instance.
        /// </summary>
        public GCommonBll(DBHelper helper)
        {
            this._dbHelper = helper;
            this._dal = new GCommonDal(helper);
        }

        #region 获取性别
        public DataTable GetSex()
        {
            // Returns the data layer's table as is; unlike the Hashtable builders below, no key
            // and value conversion is applied.
            return _dal.GetSex();
        }
        #endregion

        #region 获取品牌
        public DataTable GetBrand()
        {
            return _dal.GetBrand();
        }
        #endregion

        #region 获取仓库信息Hash
        public Hashtable GetStockHashTable()
        {
            // Only branches whose trade_type equals "1" are requested.
            ListParams listParms = new ListParams();
            //商场类型都是经销仓库
            listParms.Add("trade_type", ComparOperators.Equal, ParamDataType.String, "1");
            // Each row supplies branch_no as the key and branch_name as the value, both trimmed.
            DataTable dt = _dal.GetStockHashTable(listParms);
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                // Hashtable.Add throws ArgumentException when two rows trim to the same branch_no,
                // so this method relies on unique branch numbers; an empty result gives an empty
                // Hashtable.
                hashReturn.Add(dr["branch_no"].ToString().Trim(), dr["branch_name"].ToString().Trim());
            }
            return hashReturn;
        }
        #endregion

        #region 获取操作员信息Hash
        public Hashtable GetOperManHashTable()
        {
            ListParams listParms = new ListParams();
            // Keeps only operators whose oper_status equals the normal-status text.
            listParms.Add("oper_status", ComparOperators.Equal, ParamDataType.String, "正常");
            DataTable dt = _dal.GetOperManHashTable(listParms);
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                // Same duplicate rule as the stock map: a repeated trimmed oper_id makes Add
                // throw.
                hashReturn.Add(dr["oper_id"].ToString().Trim(), dr["oper_name"].ToString().Trim());
            }
            return hashReturn;
        }
        public Hashtable GetOperManHashTable(string branch_no)
        {
            ListParams listParms = new ListParams();
            // Adds a branch_no condition to the status condition.
            listParms.Add("oper_status", ComparOperators.Equal, ParamDataType.String, "正常");
            listParms.Add("branch_no", ComparOperators.Equal, ParamDataType.String, branch_no);
            // The oper_id "1001" condition is the only one here given an explicit operator,
            // LogicalOperator.Or; how the three conditions combine follows the where clause
            // ListParams builds from them.
            listParms.Add("oper_id", ComparOperators.Equal, ParamDataType.String, "1001", LogicalOperator.Or);
            DataTable dt = _dal.GetOperManHashTable(listParms);
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                hashReturn.Add(dr["oper_id"].ToString().Trim(), dr["oper_name"].ToString().Trim());
            }
            return hashReturn;
        }
        public Dictionary<String, String> GetOperManDictionary()
        {
            ListParams listParms = new ListParams();
            listParms.Add("oper_status", ComparOperators.Equal, ParamDataType.String, "正常");
            // Same query and row mapping as the parameterless GetOperManHashTable, but returned as
            // a typed Dictionary, whose Add also throws on a duplicate trimmed id.
            DataTable dt = _dal.GetOperManHashTable(listParms);
            Dictionary<String, String> Dictionarys = new Dictionary<String, String>();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionarys.Add(dr["oper_id"].ToString().Trim(), dr["oper_name"].ToString().Trim());
            }
            return Dictionarys;
        }

        #endregion

        #region 获取导购员信息Hash
        public Hashtable GetSaleManHashTable(string branch_no)
        {
            // Only the branch number is passed; this lookup takes no ListParams conditions.
            DataTable dt = _dal.GetSaleManHashTable(branch_no);
            Hashtable hashReturn = new Hashtable();
            string key;
            foreach (DataRow dr in dt.Rows)
            {
                key = dr["sale_id"].ToString().Trim();
                // Unlike the other map builders, this one checks ContainsKey first, so when
                // several rows share a sale_id the first row's sale_name is kept and later rows
                // are skipped instead of throwing.
                if (!hashReturn.ContainsKey(key))
                {
                    hashReturn.Add(key, dr["sale_name"].ToString().Trim());
                }
            }
            return hashReturn;
        }
        #endregion

        #region 获取营业款型信息Hash
        public Hashtable GetProjRechargePayWayHashTable()
        {
            ListParams listParms = new ListParams();
            // In conditions take their values as an already-quoted comma list, e.g. "'0','2'", so
            // a new code must be added in the same quote-and-comma form.
            listParms.Add("pay_flag", ComparOperators.In, ParamDataType.String, "'0','2'");
            listParms.Add("pay_way", ComparOperators.In, ParamDataType.String, "'RMB','CRD'");
            // The two conditions pick pay ways RMB and CRD whose pay_flag is 0 or 2 from the
            // payment table, mapped pay_way to pay_name.
            DataTable dt = _dal.GetHashTable("t_bd_payment_info", listParms);
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                hashReturn.Add(dr["pay_way"].ToString().Trim(), dr["pay_name"].ToString().Trim());
            }
            return hashReturn;
        }
        #endregion

        #region 获得表单对应类型数据
        /// <summary>
        /// 获得表单对应类型所有数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetHashTable(string tableName, ListParams listParms)
        {
            // Returns the raw rows; the four-argument overload below reshapes the same kind of
            // query into a Hashtable.
            return _dal.GetHashTable(tableName, listParms);
        }
        #endregion

        #region 获得表单对应类型的key与value
        /// <summary>
        /// 获得表单对应类型的key与value
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="keyColumn">键列</param>
        /// <param name="valueColumn">值列</param>
        /// <param name="listParms">条件组合</param>
        /// <returns></returns>
        public Hashtable GetHashTable(string tableName, string keyColumn, string valueColumn, ListParams listParms)
        {
            // keyColumn and valueColumn are passed to the data layer and then used to read each
            // row, so they must name columns in the returned table, otherwise the row indexer
            // throws ArgumentException.
            DataTable dt = _dal.GetHashTable(tableName, keyColumn, valueColumn, listParms);
            Hashtable ht = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                // Keys and values are trimmed strings; a repeated trimmed key makes Hashtable.Add
                // throw.
                ht.Add(dr[keyColumn].ToString().Trim(), dr[valueColumn].ToString().Trim());
            }
            return ht;
        }
        #endregion

        #region 供应商参照
        /// <summary>
        /// 获得供应商参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <param name="branch_no">门店编号</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetSupplySearchFormData(ListParams listParms, string branch_no)
        {
            // Conditions and the branch number are forwarded together; the branch is a separate
            // argument and not part of listParms.
            return _dal.GetSupplySearchFormData(listParms, branch_no);
        }
        #endregion

        #region 商品参照
        /// <summary>
        /// 获得商品大类参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetClsSearchFormData(ListParams listParms)
        {
            return _dal.GetClsSearchFormData(listParms);
        }
        #endregion

        #region 商品参照
        /// <summary>
        /// 获得商品参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <param name="branch_no">门店编号</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetItemSearchFormData(ListParams listParms, string branch_no)
        {
            // Unlimited form of the item search; the overload below also forwards a row limit.
            return _dal.GetItemSearchFormData(listParms, branch_no);
        }
        /// <summary>
        /// 获得商品参照数据(top100)
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <param name="branch_no">门店编号</param>
        /// <param name="strTop100">TOP限定数</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetItemSearchFormData(ListParams listParms, string branch_no, string strTop100)
        {
            // The row limit travels as a string, strTop100, and is forwarded unchanged.
            return _dal.GetItemSearchFormData(listParms, branch_no, strTop100);
        }

        #endregion

        #region 导购员参照
        /// <summary>
        /// 获得导购员参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetSaleManSearchFormData(ListParams listParms)
        {
            return _dal.GetSaleManSearchFormData(listParms);
        }
        #endregion

        #region 刷卡款型参照数据
        /// <summary>
        /// 获得刷卡款型参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetPosPayWaySearchFormData(ListParams listParms)
        {
            return _dal.GetPosPayWaySearchFormData(listParms);
        }
        #endregion

        #region 非相应充值款型参照数据
        /// <summary>
        /// 获得非相应充值款型参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetPosNoSavPayWaySearchFormData(ListParams listParms)
        {
            return _dal.GetPosNoSavPayWaySearchFormData(listParms);
        }
        #endregion



        #region 款型参照
        /// <summary>
        /// 获得款型参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetPayWaySearchFormData(ListParams listParms)
        {
            return _dal.GetPayWaySearchFormData(listParms);
        }
        #endregion

        #region 商品子品参照
        /// <summary>
        /// 获得商品参照数据
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetItemSubnoSearchFormData(ListParams listParms)
        {
            return _dal.GetItemSubnoSearchFormData(listParms);
        }
        #endregion

        #region 产地参照
        /// <summary>
        /// 产地参照查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetPlaceNoSearchFormData(ListParams listParms)
        {
            return _dal.GetPlaceNoSearchFormData(listParms);
        }
        #endregion

        #region 运输方式
        /// <summary>
        /// 运输方式参照查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetTransNoSearchFormData(ListParams listParms)
        {
            return _dal.GetTransNoSearchFormData(listParms);
        }
        #endregion

        #region 门店往来客户参照
        /// <summary>
        /// 门店往来客户参照
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetCustomerSearchFormData(ListParams listParms)
        {
            return _dal.GetCustomerSearchFormData(listParms);
        }
        #endregion
        #region 加盟商往来客户参照 主要过滤 非物流客户
        /// <summary>
        /// 加盟商往来客户参照
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetFranCustomerSearchFormData(ListParams listParms)
        {
            return _dal.GetFranCustomerSearchFormData(listParms);
        }
        #endregion
        #region 客户区域参照
        /// <summary>
        /// 客户对应的区域参照
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetCustomerAreaSearchFormData(ListParams listParms)
        {
            return _dal.GetCustomerAreaSearchFormData(listParms);
        }
        #endregion

        #region 品牌参照
        /// <summary>
        /// 获得品牌参照
        /// </summary>
        /// <param name="listParms">检索条件集合</param>
        /// <returns>返回品牌参照数据</returns>
        public DataTable GetBrandNoSearchFormData(ListParams listParms)
        {
            return _dal.GetBrandNoSearchFormData(listParms);
        }
        #endregion

        #region 大类品牌参照
        /// <summary>
        /// 品类品牌参照
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetClsPPSearchFormData(ListParams listParms)
        {
            return _dal.GetClsPPSearchFormData(listParms);
        }
        #endregion


        #region 盘点单号
        /// <summary>
        /// 盘点单号
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetCheckNoSearchFormData(ListParams listParms)
        {
            return _dal.GetCheckNoSearchFormData(listParms);
        }
        #endregion

        #region 盘点审核单号
        /// <summary>
        /// 盘点审核单号
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetCheckNoAppSearchFormData(ListParams listParms)
        {
            return _dal.GetCheckNoAppSearchFormData(listParms);
        }
        #endregion

        #region Vip参照
        /// <summary>
        /// 获得Vip参照
        /// </summary>
        /// <param name="value">vip卡号</param>
        /// <returns></returns>
        public DataTable GetVipListSearchFormData(string value)
        {
            // The card number text is forwarded as the only search value; the stored and all-VIP
            // variants below take the same single string.
            return _dal.GetVipListSearchFormData(value);
        }
        #endregion
        #region Vip参照(只有制卡门店，会员寄存门店)
        /// <summary>
        /// 获得Vip参照
        /// </summary>
        /// <param name="value">vip卡号</param>
        /// <returns></returns>
        public DataTable GetVipStoredListSearchFormData(string value)
        {
            return _dal.GetVipStoredListSearchFormData(value);
        }
        #endregion

        #region 取出VIP数据，VIP管理的参照专用
        /// <summary>
        /// 获得Vip参照
        /// </summary>
        /// <param name="value">vip卡号</param>
        /// <returns></returns>
        public DataTable GetAllVipListSearchFormData(string value)
        {
            return _dal.GetAllVipListSearchFormData(value);
        }
        #endregion

        #region 进货单参照（从收货单中查询指定的数据源）
        /// <summary>
        /// 获得进货单参照
        /// </summary>
        /// <param name="listParms">检索条件集合</param>
        /// <returns>返回进货单数据</returns>
        public DataTable GetPOListForPISearchFormData(ListParams listParms)
        {
            return _dal.GetPOListForPISearchFormData(listParms);
        }
        #endregion

        #region 供应商收货单查询
        /// <summary>
        /// 供应商收货单查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetSSListForSOSearchFormData(ListParams listParms)
        {
            return _dal.GetSSListForSOSearchFormData(listParms);
        }
        #endregion
        /// <summary>
        /// CH Select
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>

        #region CH PaySelect
        public DataTable GetCHSelectCH(ListParams listParms)
        {
            // Cash-handling selection forwarded with the caller's conditions only.
            return _dal.GetCHSelectCH(listParms);
        }
        #endregion


        #region 供应商退货单查询
        /// <summary>
        /// 供应商退货单查询
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetSOListForSSSearchFormData(ListParams listParms)
        {
            return _dal.GetSOListForSSSearchFormData(listParms);
        }
        #endregion

        public Hashtable GetVipTypeHash()
        {
            // The Hashtable comes straight from the data layer; no trimming or de-duplication is
            // done here, unlike the map builders above.
            return _dal.GetVipTypeHash();
        }
        #region 门店参照

        public DataTable GetBranchSearchFormData(ListParams listParms)
        {
            return _dal.GetBranchSearchFormData(listParms);
        }

        #endregion
        #region 操作员参照

        public DataTable GetOpertorSearchFormData(ListParams listParms)
        {
            return _dal.GetOpertorSearchFormData(listParms);
        }

        #endregion
        #region 区域检索
        /// <summary>
        /// 获得区域参照数据(主要用于门店区域的基础设置)
        /// </summary>
        /// <param name="listParms">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetBranchAreaSearchFormData(ListParams listParms)
        {
            return _dal.GetBranchAreaSearchFormData(listParms);
        }
        /// <summary>
        /// 获得指定区域种类下的所有区域编号和名称
        /// </summary>
        /// <param name="branch_clsno"></param>
        /// <returns></returns>
        public DataTable GetBranchList(string branch_clsno)
        {
            // Takes a branch class number and returns the data layer's table of branches in that
            // class.
            return _dal.GetBranchList(branch_clsno);
        }
        #region 获得操作员的功能权限
        /// <summary>
        /// 获得操作员对指定功能的授权信息
        /// </summary>
        /// <param name="menuDt"></param>
        /// <param name="funcId"></param>
        /// <returns></returns>
        public string GetOperatorFunctionGrant(DataTable menuDt, string funcId)
        {
            // A null menu table is treated as full access: all eight flags come back as "1".
            if (menuDt == null)
            {
                return "11111111";
            }
            // DataTable.Select takes the rows whose func_id equals funcId, which is placed inside
            // single quotes in the filter expression; only the first match is used.
            DataRow[] drs = menuDt.Select(string.Format(" func_id = '{0}' ", funcId));
            if (drs.Length > 0)
            {
                // The grant columns are joined in the order 0,3,7,1,6,2,4,5, not numeric order, so
                // each character position matches the list in the block comment below. Each column
                // is read with TryStr using "0" as its fallback. Example: grant0, grant3 and
                // grant1 equal "1" and the rest "0" gives "11010000".
                return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
                    SISString.TryStr(drs[0]["grant0"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant3"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant7"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant1"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant6"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant2"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant4"], "0").Trim(),
                    SISString.TryStr(drs[0]["grant5"], "0").Trim());
                /*
                0 增加修改删除 ; 
                3 打印预览打印 ;
                7 生成凭证 ;
                1 单据审核 ; 
                6 附件管理 ;
                2 单据复制 ;
                4 手工特价 ;
                5 批量特价 ;
                */
            }
            // No row for the function means no rights: eight "0" characters, the opposite of the
            // null-table case above.
            return "00000000";
        }
        #endregion

        #endregion  

        #region GetBranchListToAO 获取仓库列表

        public DataTable GetBranchListToAO(ListParams listParms)
        {
            // Forwards the conditions for the warehouse list used by this sheet type.
            return _dal.GetBranchListToAO(listParms);
        }

        #endregion

        #region GetBranchListToDY 获取仓库、门店列表

        public DataTable GetBranchListToDY(ListParams listParms)
        {
            return _dal.GetBranchListToDY(listParms);
        }

        #endregion

        #region GetBranchListToDO 获取仓库、门店列表

        public DataTable GetBranchListToDO(ListParams listParms)
        {
            return _dal.GetBranchListToDO(listParms);
        }

        #endregion

        #region GetBranchListToDI 获取仓库、门店列表

        public DataTable GetBranchListToDI(ListParams listParms)
        {
            return _dal.GetBranchListToDI(listParms);
        }

        #endregion

        #region GetDISelectDOSheetNO 提供DISelect使用

        public DataTable GetDISelectDOSheetNO(ListParams listParms, string AreaNo)
        {
            // AreaNo is forwarded next to the conditions as its own argument.
            return _dal.GetDISelectDOSheetNO(listParms, AreaNo);
        }

        #endregion

        #region GetDOSelectAPSheetNO 提供APSelect使用

        public DataTable GetDOSelectAPSheetNO(ListParams listParms)
        {
            return _dal.GetDOSelectAPSheetNO(listParms);
        }
        #endregion

        #region GetROSelectDISheetNO 提供PO使用

        public DataTable GetROSelectDISheetNO(ListParams listParms)
        {
            return _dal.GetROSelectDISheetNO(listParms);
        }
        #endregion

        #region GetDOSelectPISheetNO 提供PI使用

        public DataTable GetDOSelectPISheetNO(ListParams listParms)
        {
            return _dal.GetDOSelectPISheetNO(listParms);
        }
        #endregion

        #region GetDOSelectMDSheetNO 提供SS使用

        public DataTable GetDOSelectMDSheetNO(ListParams listParms)
        {
            return _dal.GetDOSelectMDSheetNO(listParms);
        }
        #endregion

        #region GetDOSelectDYSheetNO 提供SI使用

        public DataTable GetDOSelectDYSheetNO(ListParams listParms)
        {
            return _dal.GetDOSelectDYSheetNO(listParms);
        }
        #endregion

        #region GetBaseCode 提供BaseCode使用
        /// <summary>
        /// 获取通用编码
        /// </summary>
        /// <param name="listParms">typeNo</param>
        /// <returns>通用编码</returns>
        public DataTable GetBaseCode(ListParams listParms)
        {
            // The type number is expected inside listParms rather than as its own argument.
            return _dal.GetBaseCode(listParms);
        }
        #endregion

        #region GetBaseCode 销售方式
        /// <summary>
        /// 销售方式
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetSaleWay(ListParams listParms)
        {
            return _dal.GetSaleWay(listParms);
        }
        #endregion

        #region GetSysDefaultParam 取得ERP系统参数

        public DataTable GetSysDefaultParam(ListParams listParms)
        {
            // ERP and POS system parameters come from two separate data-layer calls that take the
            // same kind of conditions.
            return _dal.GetSysDefaultParam(listParms);
        }

        #endregion

        #region GetSysDefaultPOSParam 取得POS系统参数

        public DataTable GetSysDefaultPOSParam(ListParams listParms)
        {
            return _dal.GetSysDefaultPOSParam(listParms);
        }

        #endregion

        #region GetVIPSch 取得指定VIP卡号在VIP汇总表的信息

        public DataTable GetVipSch(string columName, string value)
        {
            // columName names the VIP summary column that value is matched against.
            return _dal.GetVipSch(columName, value);
        }

        #endregion 

        #region 取得会员信息

        public DataTable GetVipType(ListParams listParms)
        {
            return _dal.GetVipType(listParms);
        }

        #endregion

        #region 取得会员类型信息(营销专用)

        public DataTable GetPromVipType(ListParams listParms)
        {
            // Returns exactly what GetVipType(listParms) returns; no extra filtering is applied
            // for the marketing use.
            DataTable dtVipInfo = _dal.GetVipType(listParms);
            return dtVipInfo;
        }

        #endregion

        #region 取得会员类型信息(营销专用2)
        /// <summary>
        /// 取得会员类型信息(营销专用2) 
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable GetPromVipType2(ListParams listParms)
        {
            // Identical to GetPromVipType: the same data-layer call with the same conditions.
            DataTable dtVipInfo = _dal.GetVipType(listParms);
            return dtVipInfo;
        }
        #endregion

        #region 取得促销方案信息

        public DataTable GetPromPlan(ListParams listParms)
        {
            // Promotion plan, applied sheet, special-price item and supplier lookups below all
            // return the data layer's table unchanged.
            DataTable dtPromPlanInfo = _dal.GetPromPlan(listParms);
            return dtPromPlanInfo;
        }

        #endregion

        #region 取得应用单据信息

        public DataTable GetPromFPlan(ListParams listParms)
        {
            DataTable dtPromFPlanInfo = _dal.GetPromFPlan(listParms);
            return dtPromFPlanInfo;
        }

        #endregion

        #region 取得特价品信息

        public DataTable GetPromSpec(ListParams listParms)
        {
            DataTable dtPromSpecInfo = _dal.GetPromSpec(listParms);
            return dtPromSpecInfo;
        }

        #endregion

        #region 取得供应商信息

        public DataTable GetPromSupply(ListParams listParms)
        {
            DataTable dtPromSupplyInfo = _dal.GetPromSupply(listParms);
            return dtPromSupplyInfo;
        }

        #endregion

        #region 取得门店信息(营销专用)

        public DataTable GetPromBranchList(ListParams listParms, string operGrantBranch)
        {
            // The branches are read first; rows the operator may not use are then removed from
            // that same table.
            DataTable dtPromBranchInfo = _dal.GetPromBranchList(listParms);
            // An empty grant string skips filtering and every branch is returned; a null string
            // throws NullReferenceException here.
            if (operGrantBranch.Length > 0)
            {
                // Walks backwards so removing row i does not shift rows still to be visited.
                // Example: rows 01, 02, 03 with grant "'01','03'": i=2 keeps 03, i=1 removes 02,
                // i=0 keeps 01.
                for (int i = dtPromBranchInfo.Rows.Count - 1; i >= 0; i--)
                {
                    string sTmpBranch = dtPromBranchInfo.Rows[i]["branch_no"].ToString().Trim();
                    // The branch number is wrapped in single quotes before the substring test, so
                    // "'01'" does not match inside "'001'"; the grant text is expected as a quoted
                    // list.
                    if (operGrantBranch.IndexOf("'" + sTmpBranch + "'") == -1)
                    {
                        dtPromBranchInfo.Rows.Remove(dtPromBranchInfo.Rows[i]);
                    }
                }
            }
            return dtPromBranchInfo;
        }

        #endregion
        #region 获取门店信息

        public string GetBranchName(string branch_no)
        {
 
            // Returns the branch name text from the data layer for a single branch number.
            return _dal.GetBranchName(branch_no);
        }

        #endregion

        #region 取得赠品类型信息

        public DataTable GetGiftType(ListParams listParms)
        {
            // Gift type, coupon class and common coupon lookups below each return the data layer's
            // table unchanged.
            DataTable dtGiftType = _dal.GetGiftType(listParms);
            return dtGiftType;
        }

        #endregion

        #region 取得券类型信息

        public DataTable GetGiftClass(ListParams listParms)
        {
            DataTable dtGiftClass = _dal.GetGiftClass(listParms);
            return dtGiftClass;
        }

        #endregion

        #region 取得普通券和抵金券类型

        public DataTable GetPubGiftType(ListParams listParms)
        {
            DataTable dtGiftInfo = _dal.GetPubGiftType(listParms);
            return dtGiftInfo;
        }

        #endregion

        #region GetSheetMDNo 流水号
        public string GetSheetMDNo(string sheetNo)
        {
            // Takes a sheet number and returns the serial number string from the data layer.
            return _dal.GetSheetMDNo(sheetNo);
        }
        #endregion

        #region GetSysOper 资料卡薪金登记(操作员)
        public DataTable GetSysOper()
        {
            DataTable dt = _dal.GetSysOper();
            // A null table from the data layer is returned as null before any column is added.
            if (dt == null)
            {
                return null;
            }
            // The display column is added to the table the data layer returned, then filled row by
            // row.
            dt.Columns.Add("id_name");
            foreach (DataRow dr in dt.Rows)
            {
                // Formats "[oper_id]oper_name" from trimmed values, e.g. "1001" and "Admin" give
                // "[1001]Admin".
                dr["id_name"] = string.Format("[{0}]{1}", dr["oper_id"].ToString().Trim(), dr["oper_name"].ToString().Trim());
            }
            return dt;
        }
        #endregion

        #region//获取会员
        public DataTable GetVipInfo(ListParams listParms)
        {
            return _dal.GetVipInfo(listParms);
        }
        #endregion

        //获得导购员任务单会员
        public DataTable GetSaleTaskVipInfo(string sheetNo, string saleId, string filter)
        {
            // filter is forwarded as its own argument next to the sheet number and sale id.
            return _dal.GetSaleTaskVipInfo(sheetNo, saleId, filter);
        }
        #region//取得积分任务表

        public DataTable GetTaskInfo(ListParams listParms)
        {
            return _dal.GetTaskInfo(listParms);
        }

        #endregion

        #region 获得服务器端的时间
        /// <summary>
        /// 获得服务器端的时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerTime()
        {
            // The DateTime comes from the data layer call, not from DateTime.Now on this machine.
            return _dal.GetServerTime();
        }
        #endregion

        /// <summary>
        /// The GetSysParm and SetSysParm overloads differ only in shape: a Hashtable of defaults,
        /// parallel id and default arrays, or single values, with or without a branch number; each
        /// forwards its arguments unchanged.
        /// </summary>
        public Hashtable GetSysParm(string branchNo, Hashtable hashTableWithDefaultValue)
        {
            return _dal.GetSysParm(branchNo, hashTableWithDefaultValue);
        }

        public Dictionary<string, string> GetSysParm(string branchNo, string[] varId, string[] defaultValue)
        {
            return _dal.GetSysParm(branchNo, varId, defaultValue);
        }

        public string GetSysParm(string branchNo, string varId, string defaultValue)
        {
            return _dal.GetSysParm(branchNo, varId, defaultValue);
        }

        public bool SetSysParm(string branchNo, string varId, string varValue)
        {
            // Returns the data layer's success flag for the branch-specific write.
            return _dal.SetSysParm(branchNo, varId, varValue);
        }

        public bool SetSysParm(string varId, string varValue)
        {
            return _dal.SetSysParm(varId, varValue);
        }

        public string GetSysParm(string varId)
        {
            return _dal.GetSysParm(varId);
        }

        public string GetSysParmForAlipay2(string varId)
        {
            // Two more single-id reads with their own data-layer calls, kept apart from the plain
            // GetSysParm(varId).
            return _dal.GetSysParmForAlipay2(varId);
        }

        public string GetSysParmForMemo(string varId)
        {
            return _dal.GetSysParmForMemo(varId);
        }

        #region 取得某会员类型的参数
        /// <summary>
        /// 取得某会员类型的参数
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <param name="vipParams"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetVipParm(string vipType, string branchNo, params string[] vipParams)
        {
            // After the method ends the dictionary holds every name in vipParams: first the values
            // found in the database, then empty strings for any name not returned.
            Dictionary<string, string> vipParamsValue = new Dictionary<string, string>();
            DataTable dt = null;
            // The using block disposes the table after its rows are copied; a null table is
            // allowed, because using skips Dispose on null and the check below skips the loop.
            using (dt = _dal.GetVipParm(vipType, branchNo, vipParams))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    string sysVarId;
                    foreach (DataRow dr in dt.Rows)
                    {
                        sysVarId = SISString.TryStr(dr["sys_var_id"]);
                        // When several rows share a sys_var_id only the first row's value is kept,
                        // so Add cannot throw on a duplicate.
                        if (!vipParamsValue.ContainsKey(sysVarId))
                        {
                            vipParamsValue.Add(sysVarId, SISString.TryStr(dr["sys_var_value"]));
                        }
                    }
                }
            }
            // Fills gaps, e.g. asking for "a" and "b" when only "a" exists returns a with its
            // value and b with "". A name returned by the database but not asked for stays in the
            // result, and a name listed twice in vipParams is added once.
            for (int i = 0; i < vipParams.Length; i++)
            {
                if (!vipParamsValue.ContainsKey(vipParams[i]))
                {
                    vipParamsValue.Add(vipParams[i], string.Empty);
                }
            }
            return vipParamsValue;
        }

        #endregion

        public decimal GetValidPrice(string itemNo, string supcustNo, string branchNo)
        {
            // Valid, base and scheme prices are each a decimal from the data layer for one item
            // and the given supplier or branch numbers.
            return _dal.GetValidPrice(itemNo, supcustNo, branchNo);
        }

        public decimal GetBasePrice(string itemNo, string supcustNo, string branchNo)
        {
            return _dal.GetBasePrice(itemNo, supcustNo, branchNo);
        }

        public decimal GetSchemePrice(string itemNo, string toBranchNo, string fromBranchNo, string loginBranchNo)
        {
            // The branch arguments go in the order target branch, source branch, login branch.
            return _dal.GetSchemePrice(itemNo, toBranchNo, fromBranchNo, loginBranchNo);
        }

        public string GetEntityFieldValue(IEntity entity, string fieldName)
        {
            return _dal.GetEntityFieldValue(entity, fieldName);
        }

        public IEntity SetEntityFieldValue(IEntity entity, string fieldName, string fieldValue)
        {
            // The caller gets back the IEntity the data layer returns after setting the named
            // field from its string value.
            return _dal.SetEntityFieldValue(entity, fieldName, fieldValue);
        }

        #region 获取单据号
        public string GetSheetNo(string sheetFlag, string masterTableName, string branchNo)
        {
            // sheetFlag, the master table name and the branch number are forwarded together to
            // produce the next sheet number.
            return _dal.GetSheetNo(sheetFlag, masterTableName, branchNo);
        }

        #endregion

        #region 检查单据表中是否有零库存
        /// <summary>
        /// 检查单据表中是否有零库存
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public string CheckStock(string sheet_no)
        {
            // The check result comes back as a string, not a bool.
            return _dal.CheckStock(sheet_no);
        }
        #endregion

        #region 检查库存现存量
        public string CheckSumStock(string sheet_no, string branch_no)
        {
            // Overloads with and without a branch number, both returning the data layer's string
            // result.
            return _dal.CheckSumStock(sheet_no, branch_no);
        }
        public string CheckSumStock(string sheet_no)
        {
            return _dal.CheckSumStock(sheet_no);
        }
        #endregion

        #region GetSavRate
        public decimal GetSavRate(string operID)
        {
            // Returns a decimal rate for one operator id.
            return _dal.GetSavRate(operID);
        }
        #endregion

        #region GetBlobReader 使用SqlDataReader

        public SqlDataReader GetBlobReader(string fileName)
        {
            // The caller receives the open SqlDataReader and is responsible for disposing it,
            // which also releases what it holds.
            return _dal.GetBlobReader(fileName);
        }
        #endregion

        #region GetUpdateZipFileName 获取升级文件（用于Pos proxy 返回+断线时本地生成+判断版本更新）
        public DataTable GetUpdateZipFileName(string fileName, bool isEqual, string posid)
        {
            // isEqual and posid are forwarded as given along with the file name.
            return _dal.GetUpdateZipFileName(fileName, isEqual, posid);
        }
        #endregion

        #region GetPosUpdateVersion 获取Poc最新升级的文件的版本信息

        public string GetPosUpdateVersion(string fileName)
        {
            return _dal.GetPosUpdateVersion(fileName);
        }
        #endregion

        #region 获取启用升级的POS号
        public List<string> GetPosIdsForUpgrade()
        {
            // Returns the list of POS ids as built by the data layer.
            return _dal.GetPosIdsForUpgrade();
        }
        #endregion

        #region GetMachinePosId
        public string GetMachinePosId(string machineIp)
        {
            // Looks up a POS id from a machine IP string.
            return _dal.GetMachinePosId(machineIp);
        }
        #endregion

        //根据超市码获取本位码
        public string GetAutoItemNo(string itemNo)
        {
            // Forwards the item number; the two-argument overload also passes back the main item
            // sale flag through its out parameter.
            return _dal.GetAutoItemNo(itemNo);
        }
        public string GetAutoItemNo(string itemNo, out string mainItemSaleFlag)
        {
            return _dal.GetAutoItemNo(itemNo, out mainItemSaleFlag);
        }
        public DataTable GetCXItem(string branchNo, int days, int topN)
        {
            // The catch only rethrows the caught exception, so data-layer errors still reach the
            // caller; the same pattern is used in AutoItemNo, GetPLU, JudgeClsBrandItem and
            // GetSuplySaleWay.
            try
            {
                return _dal.GetCXItem(branchNo, days, topN);
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }


        public bool CheckDbConnect()
        {
            // Returns the data layer's connection check result as a bool.
            return _dal.CheckDbConnect();
        }
        //根据商品流水号及料号属性规则自动生成商品编码
        public string AutoItemNo(string strParamSet, string supNo, string clsNo, string itemNo, string autoFlg)
        {
            try
            {
                // All five arguments are forwarded unchanged; the generated code is the data
                // layer's string result.
                return _dal.AutoItemNo(strParamSet, supNo, clsNo, itemNo, autoFlg);
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }

        //根据流水号（PLU码）自动生成商品编码
        public string GetPLU(string itemno)
        {
            try
            {
                return _dal.GetPLU(itemno);
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }

        /// <summary>
        /// 判断品类、品牌、商品、供应商的赋码规则是否为空  
        /// 品类赋码规则是否为空 judgeType='02'  品牌赋码规则是否为空 judgeType='01' 
        /// 商品赋码规则是否为空 judgeType='04'  供应商赋码规则是否为空 judgeType='03'；
        /// 为空返回True 不为空返回False（对商品没有影响）
        /// </summary>
        /// <returns></returns>
        public bool JudgeClsBrandItem(string judgeType, string judgeNo, string jugParent)
        {
            try
            {
                // The judge type codes listed in the summary select which kind of rule is checked;
                // true means the rule is empty.
                return _dal.JudgeClsBrandItem(judgeType, judgeNo, jugParent);
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }
        /// <summary>
        /// 供应商对应的销售方式
        /// </summary>
        /// <param name="suplyNo"></param>
        /// <returns></returns>
        public string GetSuplySaleWay(string suplyNo)
        {
            try
            {
                return _dal.GetSuplySaleWay(suplyNo);
            }
            catch (Exception Err)
            {
                throw Err;
            }
        }

        /// <summary>
        /// 获取所有可选尺码
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSizeGroupHashTable()
        {
            // Reads every size group directly through the helper with no filter; a repeated
            // trimmed size_group_id would make Hashtable.Add throw.
            DataTable dt = _dbHelper.GetData(@"select size_group_id,size_group_name FROM t_bd_size_group ");
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                hashReturn.Add(dr["size_group_id"].ToString().Trim(), dr["size_group_name"].ToString().Trim());
            }
            return hashReturn;
        }

        /// <summary>
        /// 获取花色组
        /// </summary>
        /// <returns></returns>
        public Hashtable GetColorGroupHashTable()
        {
            // The UNION adds one row with an empty id and an all-colours label, giving an "all"
            // choice keyed by ""; UNION also drops exact duplicate rows, and a real group whose
            // trimmed id is empty would collide with that key.
            DataTable dt = _dbHelper.GetData(@"select color_group_id,color_group_name  FROM t_bd_color_group UNION SELECT '','--全部花色--' AS color_group_name ");
            Hashtable hashReturn = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                hashReturn.Add(dr["color_group_id"].ToString().Trim(), dr["color_group_name"].ToString().Trim());
            }
            return hashReturn;
        }



        /// <summary>
        /// 取指定类型 指定Id的数据
        /// </summary>
        /// <param name="typeNo"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetListBoxData(string typeNo, string id)
        {
            // Stays null when id is given but typeNo is neither CO nor SI, so callers must handle
            // a null table.
            DataTable dt = null;
            if (!string.IsNullOrEmpty(id))
            {
                // typeNo is compared ignoring case, so "co" also selects this branch; colours in
                // the group are joined to their base-code names of type CO.
                if (typeNo.Equals("CO", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The group id is sent as a varchar parameter of size 6, so a longer id is cut
                    // to its first six characters before it reaches the server.
                    dt = _dbHelper.GetData(@" SELECT t_bd_color_group_detail.color_group_id,   
                             t_bd_color_group_detail.color_id AS '代码',   
                             t_bd_color_group_detail.sort_no,   
                             t_bd_base_code.code_name AS '名称'  
                        FROM t_bd_color_group_detail, 
                             t_bd_base_code 
                        Where t_bd_base_code.type_no = 'CO'
                         and  t_bd_color_group_detail.color_id = t_bd_base_code.code_id
                         and  t_bd_color_group_detail.color_group_id = @color_group_id",
                                            new SqlParameter("@color_group_id", id) { Size = 6, SqlDbType = SqlDbType.VarChar });
                }
                else if (typeNo.Equals("SI", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Sizes are base codes of type typeNo that belong to the given size group,
                    // returned with the same two column aliases.
                    dt = _dbHelper.GetData(@"SELECT code_id AS '代码',code_name AS '名称' FROM dbo.t_bd_base_code WHERE type_no=@type_no AND size_group_id=@size_group_id",
                                            new SqlParameter("@type_no", typeNo),
                                            new SqlParameter("@size_group_id", id));
                }
            }
            else
            {
                // With no id, every base code of typeNo is returned; the CO branch above also
                // returns color_group_id and sort_no, so the shape differs by case.
                dt = _dbHelper.GetData(@"SELECT code_id AS '代码',code_name AS '名称' FROM dbo.t_bd_base_code WHERE type_no=@type_no",
                                            new SqlParameter("@type_no", typeNo));
            }

            return dt;
        }



        /// <summary>
        /// 1.1   获取季节
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSeason()
        {
            // Fixed season codes "1" to "4" for the four seasons; no database access.
            return new Hashtable()
            {
                {"1","春"},{"2","夏"},
                {"3","秋"},{"4","冬"}
            };
        }

        /// <summary>
        /// 1.1   获取季节
        /// </summary>
        /// <returns></returns>
        public DataTable GetSeason1()
        {
            // Same four codes as GetSeason but as a table with code_name first and code_id second,
            // in season order.
            DataTable dt = new DataTable();
            dt.Columns.AddRange(new DataColumn[]{
                new DataColumn(){ColumnName="code_name",DataType=typeof(string)},
                new DataColumn(){ColumnName="code_id",DataType=typeof(string)}
            });
            dt.Rows.Add(new object[] { "春", "1" });
            dt.Rows.Add(new object[] { "夏", "2" });
            dt.Rows.Add(new object[] { "秋", "3" });
            dt.Rows.Add(new object[] { "冬", "4" });
            return dt;
        }

        /// <summary>
        /// 1.1   获取季节
        /// </summary>
        /// <returns></returns>
        public DataTable GetSeason2()
        {
            // Reads seasons from base codes of type SE, so the result follows the database rather
            // than the fixed lists above.
            string strSql = "select code_id,code_name from t_bd_base_code where type_no = 'SE'";
            return _dbHelper.GetData(strSql);
        }

        public DataTable GetCRSelectYPSheetNO(ListParams listParms, bool im_load_precheck_ctrl = false)
        {
            // im_load_precheck_ctrl defaults to false for callers that leave it out.
            return _dal.GetCRSelectYPSheetNO(listParms, im_load_precheck_ctrl);
        }

        #region VIP宝宝与顾客参照
        /// <summary>
        /// VIP宝宝与顾客参照
        /// </summary>
        /// <param name="paras">查询条件</param>
        /// <returns>返回DataTable</returns>
        public DataTable GetVipStoredBabyAndCustoms(ListParams paras)
        {

            // The grouped query is wrapped as derived table TAB so the ListParams where clause can
            // filter on its output columns, including the aggregated cust_name; grouping gives one
            // row per baby_name, cust_no and branch_no.
            string tempSql = @"select * from (
                                SELECT baby_name,cust_no,MAX(cust_name) AS cust_name,branch_no 
                                FROM  dbo.t_rm_vip_stored GROUP BY baby_name,cust_no,branch_no) 
                                TAB";
            string where = paras.GetWhereSentence();
            // The WHERE text and its parameters both come from the same ListParams instance, so
            // they match each other.
            return _dbHelper.GetData(string.Format("{0} {1}", tempSql, where), paras.SqlParms);

        }
        #endregion

        #region VIP管理之寄存记录单号参照
        public DataTable GetVipStoredSheetNo(ListParams paras)
        {
            // sheet_no is a plain column, so no derived table is needed before the where clause is
            // appended.
            string tempSql = @"select sheet_no FROM dbo.t_rm_vip_stored ";
            string where = paras.GetWhereSentence();
            return _dbHelper.GetData(string.Format("{0} {1}", tempSql, where), paras.SqlParms);

        }
        #endregion

        public DataTable GetVipStoredBasicInfo(ListParams paras)
        {
            // server_idname comes from a TOP 1 subquery on base codes of type JC. The join with
            // base has no condition linking it to flow, so each flow row pairs with every JC code,
            // and the GROUP BY folds those copies back to one row per branch, end date, server id
            // and server number.
            string tempSql = @"select * from (
                                SELECT flow.server_id,(select top 1 code_name from t_bd_base_code where code_id=flow.server_id and type_no='JC' ) AS server_idname,flow.server_no,
                                MAX(flow.server_name) AS server_name,flow.end_date,flow.branch_no
                                FROM dbo.t_rm_vip_stored_flow flow,dbo.t_bd_base_code base 
                                WHERE base.type_no='JC'
                                GROUP BY flow.branch_no,flow.end_date,flow.server_id,flow.server_no
            ) TAB";
            string where = paras.GetWhereSentence();
            return _dbHelper.GetData(string.Format("{0} {1}", tempSql, where), paras.SqlParms);
        }

        /// <summary>
        /// VIP寄存之手机号参照
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public DataTable GetVipStoredPhone(ListParams paras)
        {
            // Same derived-table pattern as the baby lookup, grouped by tel_no instead of
            // baby_name.
            string tempSql = @"select * from (
                                SELECT tel_no,cust_no,MAX(cust_name) AS cust_name,branch_no 
                                FROM  dbo.t_rm_vip_stored GROUP BY  tel_no,cust_no,branch_no)
                                TAB ";
            string where = paras.GetWhereSentence();
            return _dbHelper.GetData(string.Format("{0} {1}", tempSql, where), paras.SqlParms);
        }



        public DataTable GetNormalVipStored(string branchNo, string value)
        {
            StringBuilder sb = new StringBuilder();
            // Only flow rows with stored_flag, stop_flag and sale_way all '0' are read.
            sb.Append(@"SELECT server_no, server_name, consum_amt, consum_count, give_count
FROM t_rm_vip_stored_flow
WHERE stored_flag = '0' AND stop_flag = '0' AND sale_way = '0' ");
            if (!string.IsNullOrEmpty(branchNo))
            {
                // The branch condition also keeps rows whose branch_no is 'ALL'.
                sb.Append("AND (branch_no = @branch_no OR branch_no = 'ALL' ");
                sb.Append(")");
            }
            if (!string.IsNullOrEmpty(value))
            {
                // Both columns are matched against the same @val parameter.
                sb.Append("AND (server_no LIKE @val OR server_name LIKE @val) ");
            }
            // Both parameters are always sent, even when their clause was not added; value is
            // wrapped as "%value%", e.g. "12" becomes "%12%", and a null branchNo is sent as an
            // empty string.
            return _dbHelper.GetData(sb.ToString(), new SqlParameter("@val", string.Format("%{0}%", value)),
                                            new SqlParameter("@branch_no", (object)branchNo ?? string.Empty));
        }


        public DataTable GetBatchBrachItemData(string whereCondtion, string branchNo)
        {
            string strsql = @"SELECT * FROM dbo.t_im_barcode_stock";
            // strWhere starts with WHERE and is replaced below when no item condition is given.
            string strWhere = " WHERE ";

            if (!String.IsNullOrEmpty(branchNo))
            {
                // Ends with AND so the item condition can follow it.
                strWhere += " branch_no = @branch_no AND";
            }
            if (!String.IsNullOrEmpty(whereCondtion))
            {
                // whereCondtion is appended as raw SQL after "item_no ", so it must bring its own
                // operator and operand, e.g. "IN ('A1','A2')". With a branch this gives "WHERE
                // branch_no = @branch_no AND item_no IN (...)".
                strWhere += " item_no " + whereCondtion;
            }
            else
            {
                // Without an item condition the trailing AND is dropped by replacing the whole
                // clause: WHERE branch_no only when a branch is given, otherwise no WHERE and
                // every row is returned.
                strWhere = String.IsNullOrEmpty(branchNo) ? string.Empty : " WHERE branch_no = @branch_no";
            }

            strsql += strWhere;
            // @branch_no is always passed; a null branch is sent as an empty string.
            DataTable dt = _dbHelper.GetData(strsql, new SqlParameter("@branch_no", (object)branchNo ?? string.Empty));
            return dt;

        }



        /// <summary>
        /// POS交款项
        /// </summary>
        /// <returns></returns>
        public DataTable GetPayWay()
        {
            StringBuilder sb = new StringBuilder();
            // Reads pay ways RMB, WXZ and ZFB with pay_flag 0 and rate 1 whose stop_flag is not
            // 'Y', a null stop_flag counting as not stopped.
            sb.Append(@"SELECT * FROM t_bd_payment_info where pay_flag=0 and rate=1 and pay_way in ('RMB','WXZ','ZFB') AND (ISNULL(stop_flag, '') <> 'Y')");
            DataTable dt = _dbHelper.GetData(sb.ToString());
            // An extra row with pay_way "SPAY" and its display name is appended; it is not read
            // from the table, and its other columns keep their default values.
            DataRow dr = dt.NewRow();
            dr["pay_way"] = "SPAY";
            dr["pay_name"] = "思迅Pay";
            dt.Rows.Add(dr);
            //特殊处理，将交款顺序定为  现金 微信支付，支付宝 
            DataTable newDt = new DataTable();
            // Copy followed by Rows.Clear gives an empty table with the same columns, so ImportRow
            // can refill it in a new order.
            newDt = dt.Copy();
            newDt.Rows.Clear();
            // Each of the three passes copies rows of one pay way into newDt and removes them from
            // dt. Example: dt ordered ZFB, RMB, WXZ, SPAY ends as RMB, WXZ, ZFB, SPAY.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["pay_way"].ToString() == "RMB")
                {
                    newDt.ImportRow(dt.Rows[i]);
                    dt.Rows.RemoveAt(i);
                }
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["pay_way"].ToString() == "WXZ")
                {
                    newDt.ImportRow(dt.Rows[i]);
                    dt.Rows.RemoveAt(i);
                }
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["pay_way"].ToString() == "ZFB")
                {
                    newDt.ImportRow(dt.Rows[i]);
                    dt.Rows.RemoveAt(i);
                }
            }

            // Whatever is left in dt, including the added SPAY row, is appended after the three
            // ordered pay ways.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                newDt.ImportRow(dt.Rows[i]);
            }

            return newDt;
        }

        public DataTable GetVipType()
        {
            return _dal.GetVipType();
        }

        /// <summary>
        /// 代码是否存在
        /// </summary>
        /// <param name="codeNo"></param>
        /// <param name="codeType"></param>
        /// <returns></returns>
        public bool ExistsCodeNo(string codeNo, PubCodeType codeType)
        {
            // codeType selects which kind of public code is checked.
            return _dal.ExistsCodeNo(codeNo, codeType);
        }

        public bool SavePubCode(string codeNo, string codeName, string operType,
            PubCodeType codeType, out string errMsg)
        {
            // errMsg is an out parameter, so the data layer sets it on every call alongside the
            // bool result.
            return _dal.SavePubCode(codeNo, codeName, operType, codeType, out errMsg);
        }

        /// <summary>
        /// 取得赠品类型包含的分类(过滤掉分类类型为5的)
        /// </summary>
        /// <returns></returns>
        public DataTable GetGiftClass()
        {
            // Both gift class lookups return the data layer's table unchanged.
            return _dal.GetGiftClass();
        }
        /// <summary>
        /// 取得赠品类型包含的分类(过滤掉分类类型为5的)
        /// </summary>
        /// <returns></returns>
        public DataTable GetGiftClassAndType()
        {
            return _dal.GetGiftClassAndType();
        }

        public string GetPubCodeName(string codeNo, PubCodeType codeType)
        {
            // Returns the name for one code of the given code type.
            return _dal.GetPubCodeName(codeNo, codeType);
        }

        public bool ExistsSubGiftType(string codeNo)
        {
            return _dal.ExistsSubGiftType(codeNo);
        }

        public bool deleteGiftClass(string codeNo, out string errMsg)
        {
            // Like SavePubCode, the out errMsg is filled by the data layer with the bool result.
            return _dal.deleteGiftClass(codeNo, out errMsg);
        }

        #region Save operator log
        /// <summary>
        /// Save operator log
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="oper_id"></param>
        /// <param name="trans_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public bool OperatorLog(string msg, string oper_id, string trans_no, string branch_no)
        {
            // All four values are forwarded unchanged and the data layer's bool is returned.
            return _dal.OperatorLog(msg, oper_id, trans_no, branch_no);
        }
        #endregion

        public string GetLocalTimeStamp(string tableName)
        {
            // Returns the timestamp text the data layer gives for the named table.
            return _dal.GetLocalTimeStamp(tableName);
        }

        public bool UpdSmgCheckStatus(string branchNo, string flowNo, string operID)
        {
            // Sets check_status to '1' for the order whose orderno equals flowNo and whose
            // branch_no starts with branchNo. Single quotes in both values are doubled and null
            // becomes empty; an empty branchNo makes the pattern '%', which matches any branch.
            string sqlBatchDistribute = string.Format(@"UPDATE wxasf_order_master SET check_status = '1' WHERE orderno = '{0}' AND branch_no LIKE '{2}%'",
                (flowNo ?? string.Empty).Replace("'", "''"), operID, (branchNo ?? string.Empty).Replace("'", "''"));
            // True when at least one row was updated.
            return _dbHelper.ExecuteSql(sqlBatchDistribute) > 0;
        }

        #region 营销相关

        #region GetOpertorSearchStopBranch
        /// <summary>
        /// 获取门店参照，该参照是用于 营销 的【活动单据中的【活动执行门店参照授权】
        /// </summary>
        /// <param name="plan_no1"></param>
        /// <param name="item_no1"></param>
        /// <param name="rowid1"></param>
        /// <returns></returns>
        public DataTable GetOpertorSearchStopBranch(string plan_no1, string item_no1, long rowid1)
        {
            // The plan number, item number and row id are forwarded to build the branch list for
            // one activity line.
            return _dal.GetOpertorSearchStopBranch(plan_no1, item_no1, rowid1);
        }
        #endregion

        /// <summary>
        /// 查询权限模块列表
        /// </summary>
        /// <param name="product_id"></param>
        /// <returns></returns>
        public DataTable GetNewFuncList(string product_id, string m_type)
        {
            // Forwards the product id and m_type to list permission modules.
            return _dal.GetNewFuncList(product_id, m_type);
        }

        /// <summary>
        /// 总部、区域、门店促销执行备份查询
        /// </summary>
        /// <param name="plan_no">促销单号</param>
        /// <param name="card_type">会员级别</param>
        /// <param name="cardIdList">会员卡号</param>
        /// <param name="productId">加盟商收费模块的产品代码</param>
        /// <returns></returns>
        public DataSet GetPromoteRec(string plan_no, string card_type, string cardIdList, string productId)
        {
            // Returns a DataSet, not a single table.
            return _dal.GetPromoteRec(plan_no, card_type, cardIdList, productId);
        }

        public bool UpdateCustHitCount(string productId, string funcId, string funcName)
        {
            try
            {
                // Returns false without any update when the t_cust_func_list table does not exist.
                if (!_dal.ExistsTable("t_cust_func_list")) { return false; }

                // productId is lower-cased before the update; a null productId throws inside the
                // try and ends as a logged false.
                return _dal.UpdateCustHitCount(productId.ToLower(), funcId, funcName);
            }
            catch (Exception ex)
            {
                // Any failure is written to the error log and reported as false rather than thrown
                // to the caller.
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }

        public bool sendAIPush(string wx_shopid, string oper_id, string mobile, string flag, bool lbRelaFlag, string msg, string planno, string card_id, string item_no, string productId)
        {
            // All ten arguments are forwarded unchanged and the data layer's bool is returned.
            return _dal.sendAIPush(wx_shopid, oper_id, mobile, flag, lbRelaFlag, msg, planno, card_id, item_no, productId);
        }

        public bool UpdatePromOther4(string plan_no)
        {
            return _dal.UpdatePromOther4(plan_no);
        }

        /// <summary>
        /// 只验证短信地址 投屏和缺货单验证的是shor_url 短信链接
        /// </summary>
        /// <param name="planno"></param>
        /// <returns></returns>
        public bool Existsnulladdress(string planno)
        {
            // Returns the data layer's bool for the given plan.
            return _dal.Existsnulladdress(planno);
        }

        public bool IsSupportPushSheet(string planno)
        {
            return _dal.IsSupportPushSheet(planno);
        }

        //在线计划，投屏和缺货单推送到在线
        public bool sendAIToOL(string planno, string productId)
        {
            return _dal.sendAIToOL(planno, productId);
        }
        #endregion

        public string Getdogid()
        {
            // Returns the id string from the data layer.
            return _dal.Getdogid();
        }

        public void SaveQRCodeToDB(byte[] filedata, out string ret)
        {
            // Two overloads save a QR code from bytes or from a file name; the result text comes
            // back in ret.
            _dal.SaveQRCodeToDB(filedata, out ret);
        }

        public void SaveQRCodeToDB(string fileName, out string ret)
        {
            _dal.SaveQRCodeToDB(fileName, out ret);
        }

        public void GetProductInfo(out string ProductId, out string ProductName)
        {
            // Reads the product id from the current context and maps it to a numeric id and a
            // display name.
            SpContext context = SpContext.GetMcContext();

            // Both outputs start empty and stay empty when no branch matches.
            ProductId = "";
            ProductName = "";
            // Each test accepts either the code, compared by lower-casing both sides, or the
            // numeric id itself, e.g. "HBPOSV10" or "51" both give id "51"; a null context
            // ProductId throws at ToLower.
            if (context.SParam.ProductId.ToLower() == "hbposv10".ToLower() || context.SParam.ProductId == "51")
            {
                {
                    ProductId = "51"; ProductName = "商云X";
                }
            }
            else if (context.SParam.ProductId.ToLower() == "hbposv11".ToLower() || context.SParam.ProductId == "71")
            {

                ProductId = "71"; ProductName = "商云|智强11";

            }
            else if (context.SParam.ProductId.ToLower() == "okbh11".ToLower() || context.SParam.ProductId == "61")
            {


                ProductId = "61"; ProductName = "奥凯百慧11";


            }
            else if (context.SParam.ProductId.ToLower() == "hbposev9".ToLower() || context.SParam.ProductId == "18")
            {
                ProductId = "18"; ProductName = "商锐9.7";

            }
            else if (context.SParam.ProductId.ToLower() == "hbposepro".ToLower() || context.SParam.ProductId == "49")
            {
                ProductId = "49"; ProductName = "商慧7";
            }
            else if (context.SParam.ProductId.ToLower() == "isszmv10".ToLower() || context.SParam.ProductId == "48")
            {


                ProductId = "48"; ProductName = "专卖10";



            }
            else if (context.SParam.ProductId.ToLower() == "estore10".ToLower() || context.SParam.ProductId == "47")
            {


                ProductId = "47"; ProductName = "e店通10";


            }
            else if (context.SParam.ProductId.ToLower() == "issabmyv7".ToLower() || context.SParam.ProductId == "62")
            {

                ProductId = "62"; ProductName = "爱贝7";

            }
            else if (context.SParam.ProductId.ToLower() == "hbfsv10".ToLower() || context.SParam.ProductId == "56")
            {

                ProductId = "56"; ProductName = "服装10";




            }
            else if (context.SParam.ProductId.ToLower() == "issbakev10".ToLower() || context.SParam.ProductId == "53")
            {

                ProductId = "53"; ProductName = "烘焙10";


            }
            else if (context.SParam.ProductId.ToLower() == "sxposflag10".ToLower() || context.SParam.ProductId == "63")
            {
                {
                    ProductId = "63"; ProductName = "商旗10";
                }
            }
            else if (context.SParam.ProductId.ToLower() == "isszmbalv8".ToLower() || context.SParam.ProductId == "58")
            {
                ProductId = "58"; ProductName = "秤心8";
            }
        }


        public void GetProductInfo2(string enProId, out string ProductId, out string ProductName)
        {
            SpContext context = SpContext.GetMcContext();
            ProductId = "";
            ProductName = "";
            // Unlike GetProductInfo, enProId is compared as given against lower-case text and
            // numeric ids are not accepted, so "HBPOSV10" or "51" match nothing and both outputs
            // stay empty.
            if (enProId == "hbposv10".ToLower())
            {
                ProductId = "51"; ProductName = "商云X";
            }
            else if (enProId == "hbposv11".ToLower())
            {
                ProductId = "71"; ProductName = "商云|智强11";
            }
            else if (enProId == "okbh11".ToLower())
            {
                ProductId = "61"; ProductName = "奥凯百慧11";
            }
            else if (enProId == "hbposev9".ToLower())
            {
                ProductId = "18"; ProductName = "商锐9.7";
            }
            else if (enProId == "hbposepro".ToLower())
            {
                ProductId = "49"; ProductName = "商慧7";
            }
            else if (enProId == "isszmv10".ToLower())
            {
                ProductId = "48"; ProductName = "专卖10";
            }
            else if (enProId == "estore10".ToLower())
            {
                ProductId = "47"; ProductName = "e店通10";
            }
            else if (enProId == "issabmyv7".ToLower())
            {
                ProductId = "62"; ProductName = "爱贝7";
            }
            else if (enProId == "hbfsv10".ToLower())
            {
                ProductId = "56"; ProductName = "服装10";
            }
            else if (enProId == "issbakev10".ToLower())
            {
                ProductId = "53"; ProductName = "烘焙10";
            }
            else if (enProId == "sxposflag10".ToLower())
            {
                ProductId = "63"; ProductName = "商旗10";
            }
            else if (enProId == "isszmbalv8".ToLower())
            {
                ProductId = "58"; ProductName = "秤心8";
            }
        }

        public string GetRuleNo(string plan_no)
        {
            // Returns the rule number string for one plan.
            return _dal.GetRuleNo(plan_no);
        }

        public bool SaveMspMess(t_msp_mess_flow messFlow)
        {
            // Returns the data layer's bool for saving one message flow record.
            return _dal.SaveMspMess(messFlow);
        }

        public string GetPrivacyVipMobile(bool vip_privacy_visible, string mobile)
        {
            // Null, empty or whitespace-only input is returned as given, without trimming.
            if (!string.IsNullOrWhiteSpace(mobile))
            {
                mobile = mobile.Trim();
                // Masking happens only when the flag is true and the trimmed text has more than
                // three characters; otherwise the trimmed value is returned.
                if (vip_privacy_visible && mobile.Length > 3)
                {
                    int len = mobile.Length;
                    // Keeps (len-4)/2 leading characters, replaces the next four with stars and
                    // keeps the rest. Example: "12345678901" gives len1=3 and "123****8901"; four
                    // characters give "****"; five give "****" plus the last character.
                    int len1 = (len - 4) / 2;
                    mobile = mobile.Substring(0, len1) + "****" + mobile.Substring(len1 + 4, (mobile.Length - len1 - 4));
                }
            }
            return mobile;
        }

        public string GetPrivacyVipNo(bool vip_privacy_visible, string VipNo)
        {
            if (!string.IsNullOrWhiteSpace(VipNo))
            {
                // Only values that are 11 characters after trimming and start with "1" go through
                // mobile masking; anything else is returned unchanged and untrimmed.
                if (VipNo.Trim().Length == 11 && VipNo.Trim().Substring(0, 1) == "1")
                {
                    // The untrimmed value is passed on; GetPrivacyVipMobile trims it before
                    // masking.
                    VipNo = GetPrivacyVipMobile(vip_privacy_visible, VipNo);
                }
            }
            return VipNo;
        }


        public string GetPrivacyVipName(bool vip_privacy_visible, string vipName)
        {
            if (!string.IsNullOrWhiteSpace(vipName))
            {
                // The name is returned trimmed even when the flag is false.
                vipName = vipName.Trim();
                if (vip_privacy_visible)
                {
                    // One character becomes "*"; longer names keep all but the last character,
                    // e.g. "ABC" gives "AB*".
                    if (vipName.Length == 1)
                    {
                        vipName = "*";
                    }
                    else
                    {
                        vipName = vipName.Substring(0, vipName.Length - 1) + "*";
                    }
                }
            }
            return vipName;
        }

        /// <summary>
        /// 取门店编码名称
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetBranch()
        {
            Dictionary<string, string> ddic = new Dictionary<string, string>();
            StringBuilder sb = new StringBuilder();
            sb.Append("select branch_no,branch_name ");
            // Only branches whose property is '0' or '1' are read.
            sb.Append("  from t_bd_branch_info where property in ('0','1')");

            DataTable dt = _dbHelper.GetData(sb.ToString());
            foreach (DataRow dr in dt.Rows)
            {
                // Keys are lower-cased and trimmed, so lookups must lower-case the branch number
                // first; two numbers that differ only in case collide and Dictionary.Add throws
                // ArgumentException.
                ddic.Add(SISString.TryStr(dr["branch_no"]).ToLower().Trim(), SISString.TryStr(dr["branch_name"]).Trim());
            }
            return ddic;
        }

        /// <summary>
        /// 取得会员清单
        /// </summary>
        /// <param name="card_type"></param>
        /// <returns></returns>
        public DataTable GetYunVipList(string card_type)
        {
            // Forwards the card type and returns the member list table.
            return _dal.GetYunVipList(card_type);

        }

        public void TmpVipTypeInsert()
        {
            // The temporary VIP type insert, read and modify calls are separate steps, each a
            // direct data-layer call.
            _dal.TmpVipTypeInsert();
        }

        public DataTable GetTmpVipType()
        {
            return _dal.GetTmpVipType();
        }

        public int TmpVipTypeModify(List<t_rm_vip_info> list)
        {
            // Returns the int from the data layer for the given list of member records.
            return _dal.TmpVipTypeModify(list);
        }
    }
}
