/*
 * Builds and runs SQL Server queries over the item master table t_bd_item_info and its branch
 * price, branch stock, class, brand, supplier, barcode and combination tables, returning
 * DataTables or single values through the shared DBHelper. The selection-model list queries share
 * one assembly order: a select template with a {0} slot for an optional "top 100", a where clause,
 * the shared filters from GetPublicWhereSql, an optional single-item test, then an order by
 * item_no. Branch and item codes usually travel as SqlParameters. Other filter text is either
 * quoted in after EscapeSql doubles its single quotes or appended as given. A last group of
 * methods creates and maintains t_sys_item_mucond, which stores named condition sets keyed by name
 * and save time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
namespace PubConsole
{
    /// <summary>
    /// 商品基本档数据访问处理接口
    /// </summary>
    public class BDItemInfoDal
    {
        /// <summary>
        /// Runs every query in this class. The constructor sets it once and all methods share it,
        /// including the GCommonDal instances that the purchase queries create to read system
        /// parameters.
        /// </summary>
        private DBHelper _helper;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="helper"></param>
        public BDItemInfoDal(DBHelper helper)
        {
            // No null check is made, so a null helper only shows up at the first query, as a
            // NullReferenceException.
            this._helper = helper;
        }

        #region 基本档操作
        /// <summary>
        /// 查询操作信息
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemInfoLikeItemNo(string branchNo, string itemNo)
        {
            // Despite the method name, the item is matched exactly on item_no, and only status '1'
            // or '0' rows come back. sale_flag takes the @branch_no price row's flag unless that
            // flag is '0' or the row is missing; in that case the item's own flag is used, and '0'
            // if that is NULL too. Example: branch '2' with item '0' gives '2'; branch '0' with
            // item '1' gives '1'; no branch row with item NULL gives '0'. The supplier name comes
            // from a scalar subquery on main_supcust.
            string sqlStr = @" select t_bd_item_info.item_no,t_bd_item_info.item_subno,t_bd_item_info.item_name,t_bd_item_info.item_subname,
                                      sale_flag =isnull((case when t_pc_branch_price.sale_flag <>'0' then t_pc_branch_price.sale_flag else t_bd_item_info.sale_flag end),'0'),
                                      t_bd_item_info.item_clsno,t_bd_item_info.item_brand,t_bd_item_info.item_brandname,t_bd_item_info.unit_no,
                                      t_bd_item_info.price,t_bd_item_info.base_price,t_bd_item_info.sale_price ,t_bd_item_info.price,t_bd_item_info.vip_price, 
                                      t_bd_item_info.sale_tax,t_bd_item_info.item_rem,
                                      t_bd_item_info.purchase_tax,t_bd_item_info.purchase_spec,
                                      t_bd_item_cls.item_clsname,
                                      ( select sup_name from t_bd_supcust_info where supcust_no = t_bd_item_info.main_supcust ) as sup_name,
                                      t_bd_item_info.status
                               from t_bd_item_info
                                    left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
                                     left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                               where t_bd_item_info.status in ('1','0') and 
                                     ( t_bd_item_info.item_no = @itemNo ) ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@itemNo",SqlDbType.VarChar),
                                      };

            // Values are assigned by array position, so these lines must stay in step with the
            // order of the parameter array above.
            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <param name="branchNo">机构编码</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemInfo(string branchNo, string itemNo)
        {
            // Returns one item's sale-side record for a branch. The sale price and VIP prices 1 to
            // 5 come from fn_get_branch_price for @branch_no, cost comes from fn_get_avg_cost, and
            // class and brand rates come from their own functions. pro_code1 and pro_code2 show
            // the code_name of the matching t_bd_base_code row of type 'S1' or 'S2', falling back
            // to the raw code. sale_flag is the item's own flag, not the branch-resolved value,
            // and no status filter applies.
            string sqlStr = @" select t_bd_item_info.item_subno,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_clsno,t_bd_item_info.sale_min_price,
                               t_bd_item_info.allow_flag,t_bd_item_info.price,dbo.fn_get_branch_price(t_bd_item_info.item_no,'sale_price',@branch_no) as sale_price,t_bd_item_info.item_rem,
                               t_bd_item_info.en_gift,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price',@branch_no) as vip_price,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price2',@branch_no) as vip_price2,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price3',@branch_no) as vip_price3,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price4',@branch_no) as vip_price4,
                               dbo.fn_get_branch_price(t_bd_item_info.item_no,'vip_price5',@branch_no) as vip_price5,
                               --dbo.fn_get_branch_price(t_bd_item_info.item_no,'sale_flag',@branch_no) as sale_flag,
                               t_bd_item_info.measure_flag,t_bd_item_info.item_brand,t_bd_item_info.combine_sta,t_bd_item_info.status,t_bd_item_info.sale_flag,
                               t_bd_item_info.item_stock,t_bd_item_info.en_dis,t_bd_item_info.change_price,t_bd_item_info.promote_flag,t_bd_item_info.dpfm_type,t_bd_item_info.return_rate,
                               dbo.fn_get_cls_rate(t_bd_item_info.item_clsno) as clss_rate,dbo.fn_get_brand_rate(t_bd_item_info.item_brand) as Brand_rate,t_bd_item_info.vip_acc_flag,
                               isnull(t_bd_item_info.vip_acc_num,0) vip_acc_num,t_bd_item_info.sup_rate,
                               dbo.fn_get_avg_cost(@branch_no,@itemNo) as cost_price,t_bd_item_info.unit_no,isnull(t_bd_item_info.item_size,'') as item_size,
                                ISNULL(colorcode.code_name,pro_code1) AS pro_code1,ISNULL(sizecode.code_name,pro_code2) AS pro_code2, t_bd_item_info.item_picture
                               from t_bd_item_info left outer join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno)
                                    left outer join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand)
                                    left outer join t_bd_base_code colorcode on t_bd_item_info.pro_code1=colorcode.code_id and colorcode.type_no='S1'
                                    left outer join t_bd_base_code sizecode on t_bd_item_info.pro_code2=sizecode.code_id and sizecode.type_no='S2'
                               where t_bd_item_info.item_no = @itemNo ";

            // itemNo is trimmed before binding, so surrounding spaces do not defeat the exact
            // item_no match or the average-cost lookup that also uses @itemNo. A null itemNo
            // throws here, before any query runs.
            return this._helper.GetData(sqlStr,
                new SqlParameter("@branch_no", branchNo),
                new SqlParameter("@itemNo", itemNo.Trim()));
        }

        /// <summary>
        /// 获取商品平均成本
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>商品平均成本</returns>
        public decimal GetAvgPrice(string branchNo, string itemNo)
        {
            // Reads avg_cost directly from the item's stock row for the branch, rather than
            // through fn_get_avg_cost as GetItemInfo does. When the branch has no stock row, the
            // query returns no value for TryDec to convert.
            string sqlStr = @" select t_im_branch_stock.avg_cost from t_im_branch_stock
                                where t_im_branch_stock.item_no = @item_no and t_im_branch_stock.branch_no = @branch_no ";

            object objAvgPrice = this._helper.GetSingle(sqlStr,
                new SqlParameter("branch_no", branchNo),
                new SqlParameter("item_no", itemNo));

            return SISString.TryDec(objAvgPrice);
        }
        /// <summary>
        /// 获取机构价格表 商品机构的进价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetItemInPrice(string branchNo, string itemNo)
        {
            // No table is read directly. The scalar function resolves the 'price' column for the
            // item and branch, the same function GetItemInfo uses for the sale and VIP prices.
            string sqlStr = @" select dbo.fn_get_branch_price(@itemNo,'price',@branchNo) as price
                                  ";
            object objAvgPrice = this._helper.GetSingle(sqlStr,
                new SqlParameter("itemNo", itemNo),
                new SqlParameter("branchNo", branchNo));

            return SISString.TryDec(objAvgPrice);
        }
        /// <summary>
        /// 根据商品编码查询当前商品库存
        /// </summary>
        /// <param name="branchNo">机构编码</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>返回商品库存</returns>
        public decimal GetItemStock(string branchNo, string itemNo)
        {
            // Reads one branch's per-item stock. isnull only covers a row whose stock_qty is NULL;
            // a missing row still returns no value at all.
            string sqlStr = @" select isnull(stock_qty,0) from t_im_branch_stock
                                where item_no = @itemNo
                                and branch_no = @branchNo";

            object objStock = this._helper.GetSingle(sqlStr,
                new SqlParameter("itemNo", itemNo),
                new SqlParameter("branchNo", branchNo));

            return SISString.TryDec(objStock);
        }

        /// <summary>
        /// 根据商品编码和条码查询当前商品库存
        /// </summary>
        /// <param name="branchNo">机构编码</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="barcode">条码</param>
        /// <param name="typeId">大中小类标识</param>
        /// <returns>返回商品库存</returns>
        public decimal GetItemStock(string branchNo, string itemNo, string barcode, string typeId)
        {
            String sqlStr = String.Empty;
            // typeId is compared in lower case, so "b" and "B" both read the per-item branch stock
            // table. Every other value reads the per-barcode stock table and needs the barcode
            // too. A null typeId throws from ToLower.
            if (typeId.ToLower() == "b")
            {
                sqlStr = @"select isnull(stock_qty,0)
                    from t_im_branch_stock
                    where branch_no = @branchNo
                    and item_no = @itemNo";
            }
            else
            {
                sqlStr = @"select isnull(stock_qty,0)
                    from t_im_barcode_stock
                    where branch_no = @branchNo
                    and item_no = @itemNo
                    and item_barcode = @barcode";
            }

            // All three parameters are always sent, even though the branch-stock query does not
            // use @barcode. A null barcode is replaced by an empty string because a SqlParameter
            // whose Value is null counts as not supplied.
            object objStock = this._helper.GetSingle(sqlStr,
                new SqlParameter("@branchNo", branchNo),
                new SqlParameter("@itemNo", itemNo),
                new SqlParameter("@barcode", barcode ?? ""));

            return SISString.TryDec(objStock);
        }

        /// <summary>
        /// 根据商品编码查询商品是否正常销售
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string IsItemNomal(string branchNo, string itemNo)
        {
            // Reads only the item-level sale_flag, with 0 substituted when it is NULL, and returns
            // it as text through TryStr.
            string sqlStr = @" select isnull(sale_flag,0) from t_bd_item_info
                                where item_no = @itemNo ";

            object objSale_flag = this._helper.GetSingle(sqlStr, new SqlParameter("itemNo", itemNo));

            return SISString.TryStr(objSale_flag);
        }
        /// <summary>
        /// 获取商品最低售价
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public decimal GetItemISaleMinPrice(string itemNo)
        {
            // Returns the item's sale_min_price from the item master as a decimal via TryDec. No
            // branch price table is consulted.
            string sqlStr = @" select sale_min_price from t_bd_item_info
                                where item_no = @itemNo ";

            object objPrice = this._helper.GetSingle(sqlStr, new SqlParameter("itemNo", itemNo));

            return SISString.TryDec(objPrice);
        }
       /// <summary>
        /// 获取商品指定字段信息
       /// </summary>
       /// <param name="fieldName">字段名</param>
       /// <param name="itemNo">商品号</param>
       /// <returns></returns>
        public object GetItemInfoByName(string fieldName,string itemNo)
        {
            // The column name is wrapped in square brackets, so it is read as an identifier. It
            // must name a column of t_bd_item_info; "item_name" gives SELECT [item_name]. The raw
            // scalar is returned without conversion.
            string sql = string.Format("SELECT [{0}] FROM t_bd_item_info WHERE item_no = @item_no", fieldName);
            return _helper.GetSingle(sql, new SqlParameter("@item_no", itemNo));
        }

        /// <summary>
        /// 获取商品指定字段信息
        /// </summary>
        /// <param name="fieldNames">字段名</param>
        /// <param name="itemNo">商品号</param>
        /// <returns></returns>
        public DataTable GetItemInfoByNames(string fieldNames, string itemNo)
        {
            // fieldNames goes in unbracketed as the select list, so it can hold several
            // comma-separated columns such as "item_name,price". Unlike GetItemInfoByName, the
            // result is a table with one row per matching item.
            string sql = string.Format("SELECT {0} FROM t_bd_item_info WHERE item_no = @item_no", fieldNames);
            return _helper.GetData(sql, new SqlParameter("@item_no", itemNo) );
        }
       

        #endregion

        #region 基本档数据获取使用
        /// <summary>
        /// 获取商品基本档数据
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="stockNo">库存机构</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns>商品基本档数据集</returns>
        public DataTable GetItemInfoByBas( string branchNo, string stockNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // Lists items with prices from branchNo, and with stock and average cost from stockNo,
            // which may be a different branch. The statement is built in a fixed order: select and
            // joins, the where clause, Format for the row cap, the trans-type filter,
            // GetPublicWhereSql, the single-item test, StrMuCondition, and finally the order by.
            // Each later piece starts with "and", so the where clause must already be open.
            string sqlStr = string.Empty;

            // ItemStatusSQL must not be null, because its Length is read. A fragment without the
            // table prefix gets one in front: "status in ('1','0')" becomes "t_bd_item_info.status
            // in ('1','0')". Only the start of the fragment is prefixed, so later column names in
            // a compound fragment stay as written.
            string itemStatusSQL = selectModel.ItemStatusSQL; //商品状态SQL语句
            if (itemStatusSQL.Length > 0)
            {
                //status有可能是backgroud而不是t_bd_item_info.status
                if (itemStatusSQL.IndexOf("t_bd_item_info.") < 0)
                {
                    itemStatusSQL = "t_bd_item_info." + itemStatusSQL;
                }
            }

            // DbObjectExists is checked on every call. When the brand table exists, brand names
            // come from it. Otherwise they come from the t_bd_base_code row of type 'PP' whose
            // code_id equals item_brand. Both branches return the same column names.
            if (this._helper.DbObjectExists("t_bd_item_brand", "U"))//判断t_bd_item_brand(商品品牌表)是否存在
            {
                // {0} is left for string.Format below. Base, sale and VIP prices fall back from
                // the @branch_no price row to the item's own values, but price falls back to 0.
                // cost_price prefers the average cost in the @stock_no stock row, then the branch
                // purchase price, and stock_qty defaults to 0.
                sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.item_brand,
                                                  t_bd_item_info.item_clsno,
                                                  t_bd_item_brand.item_brandname,
                                                  t_bd_item_cls.item_clsname,                                          
                                                  isnull(t_pc_branch_price.price,0) as price,
                                                  isnull(t_pc_branch_price.base_price,t_bd_item_info.base_price) as base_price,
                                                  isnull(t_pc_branch_price.sale_price,t_bd_item_info.sale_price) as sale_price,
                                                  isnull(t_pc_branch_price.vip_price,t_bd_item_info.vip_price) as vip_price,
                                                  isnull(t_im_branch_stock.avg_cost,t_pc_branch_price.price) as cost_price,
                                                  isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                                  t_bd_item_info.main_supcust as main_supcust,
                                                  sup_name
                                           from t_bd_item_info
                                                left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @stock_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                                left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust) ";

                // A where keyword is always emitted here: the status fragment, the item sale_flag
                // test, or the neutral 1=1. Everything appended later starts with " and" or " AND"
                // and needs it.
                if (itemStatusSQL.Length > 0)
                {
                    sqlStr += " where " + itemStatusSQL;
                }
                else if (selectModel.ExistsSaleFlagCol)  //商品信息表中存在单品档档状态字段
                {
                    sqlStr += " where t_bd_item_info.sale_flag<>'2' ";
                }
                else
                {
                    sqlStr += " where 1=1 ";
                }
            }
            else
            {
                sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.item_brand,
                                                  t_bd_item_info.item_clsno,
                                                  item_brandname = code_name,
                                                  t_bd_item_cls.item_clsname,                                          
                                                 isnull(t_pc_branch_price.price,0) as price,
                                                  isnull(t_pc_branch_price.base_price,t_bd_item_info.base_price) as base_price,
                                                  isnull(t_pc_branch_price.sale_price,t_bd_item_info.sale_price) as sale_price,
                                                  isnull(t_pc_branch_price.vip_price,t_bd_item_info.vip_price) as vip_price,
                                                  isnull(t_im_branch_stock.avg_cost,t_pc_branch_price.price) as cost_price,
                                                  isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                                  main_supcust,
                                                  sup_name
                                           from t_bd_item_info
                                                left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @stock_no)
								left join t_bd_base_code on (t_bd_base_code.type_no='PP' and t_bd_base_code.code_id = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                                left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust) ";
                if (itemStatusSQL.Length > 0)
                {
                    sqlStr += " where " + itemStatusSQL;
                }
                else if (selectModel.ExistsSaleFlagCol)  //商品信息表中存在单品档档状态字段
                {
                    sqlStr += " where t_bd_item_info.sale_flag<>'2' ";
                }
                else
                {
                    sqlStr += " where 1=1 ";
                }
            }

            // Format runs after the where fragment has been appended, so a brace inside
            // ItemStatusSQL would be read as a format item. {0} must stay the template's only
            // placeholder.
            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);

            // Only the trans type "OO", trimmed and compared in upper case, narrows the list to
            // items with item_stock '0', or with item_stock '1' and combine_sta '1'.
            if (!string.IsNullOrEmpty(selectModel.SheetTransNo) && selectModel.SheetTransNo.Trim().ToUpper() == "OO")
            {
                sqlStr += " AND (t_bd_item_info.item_stock = '0' OR (t_bd_item_info.item_stock = '1' AND t_bd_item_info.combine_sta = '1'))";
            }
            sqlStr += this.GetPublicWhereSql(selectModel);

            // @item_no is always bound but only used when IsSelectSingle adds this test. Otherwise
            // the whole filtered list comes back, capped at 100 rows when IsSelectTop is set.
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }
            // StrMuCondition is appended as raw SQL after " and". It must be a complete boolean
            // expression over the tables joined here. The Length test repeats what IsNullOrEmpty
            // already ensures.
            if (!string.IsNullOrEmpty(selectModel.StrMuCondition) && selectModel.StrMuCondition.Length > 0)
            {
                sqlStr += " and " + selectModel.StrMuCondition;
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@stock_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                      };
            
            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = stockNo;
            sqlParams[2].Value = itemNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取商品基本档数据
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="stockBranchList">库存机构</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <param name="branch_len">机构长度</param>
        /// <param name="productid">系统名</param>
        /// <returns>商品基本档数据集</returns>
        public DataTable GetItemInfoByPS(string branchNo, string stockBranchList, string itemNo, t_bd_item_info_select selectModel, int branch_len,string productid)
        {
            // Multi-branch form of GetItemInfoByBas. Prices come from branchNo, stock is summed
            // over stockBranchList, and productid decides how branch codes are compared. It also
            // decides whether season columns and a branch_sale test are added. Assembly follows
            // the same order, with a second Format slot {1} for the season columns.
            string sqlStr = string.Empty;

            //商品状态SQL语句
            string itemStatusSQL = selectModel.ItemStatusSQL; 
            if (itemStatusSQL.Length > 0)
            {
                //status有可能是backgroud而不是t_bd_item_info.status
                if (itemStatusSQL.IndexOf("t_bd_item_info.") < 0)
                {
                    itemStatusSQL = "t_bd_item_info." + itemStatusSQL;
                }
            }
            //判断t_bd_item_brand(商品品牌表)是否存在
            if (this._helper.DbObjectExists("t_bd_item_brand", "U"))
            {
                // Stock is not joined per branch. It is summed in a correlated subquery that this
                // template opens and leaves unclosed, so a branch filter can be inserted before it
                // is closed. cost_price here falls back from the branch purchase price to the
                // item's price, not to an average cost.
                sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.item_brand,
                                                  t_bd_item_info.item_clsno,
                                                  t_bd_item_brand.item_brandname,
                                                  t_bd_item_cls.item_clsname,
                                                  {1}                                            
                                                  isnull(t_pc_branch_price.price,0) as price,
                                                  isnull(t_pc_branch_price.base_price,t_bd_item_info.base_price) as base_price,
                                                  isnull(t_pc_branch_price.sale_price,t_bd_item_info.sale_price) as sale_price,
                                                  isnull(t_pc_branch_price.vip_price,t_bd_item_info.vip_price) as vip_price,
                                                  isnull(t_pc_branch_price.price,t_bd_item_info.price) as cost_price,
                                                  (select sum(stock_qty) from t_im_branch_stock where t_bd_item_info.item_no = t_im_branch_stock.item_no ";
                // stockBranchList is pasted straight after "in", so it must already be a
                // parenthesised SQL list such as ('01','02'). An empty list sums over all
                // branches. There is no isnull, so an item with no matching stock rows gets a NULL
                // stock_qty.
                if (stockBranchList.Length > 0)
                {
                    // productid is looked up as a substring of the fixed list, so any fragment of
                    // a listed id matches; an empty productid matches too, because IndexOf of an
                    // empty string returns 0. A null productid throws. For matching ids, branch
                    // codes are cut to branch_len characters first: with branch_len 2 and list
                    // ('01'), branch '0105' counts because left('0105',2) is '01'.
                    if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                    {
                        sqlStr += " and left(t_im_branch_stock.branch_no," + branch_len.ToString() + ") in " + stockBranchList;
                    }
                    else
                    {
                        sqlStr += " and t_im_branch_stock.branch_no in " + stockBranchList;
                    }
                }
                  // Closes the stock subquery and adds the remaining joins. t_im_branch_stock is
                  // not joined, because the subquery already reads it.
                  sqlStr +=   @" ) as stock_qty,
                                                  t_bd_item_info.main_supcust as main_supcust,
                                                  sup_name
                                           from t_bd_item_info
                                                left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                                left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust) ";
                // Same rule as GetItemInfoByBas: a where clause is always opened so that the later
                // " and" fragments attach to it.
                if (itemStatusSQL.Length > 0)
                {
                    sqlStr += " where " + itemStatusSQL;
                }
                else if (selectModel.ExistsSaleFlagCol)  //商品信息表中存在单品档档状态字段
                {
                    sqlStr += " where t_bd_item_info.sale_flag<>'2' ";
                }
                else
                {
                    sqlStr += " where 1=1 ";
                }
            }
            else
            {
                sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.item_brand,
                                                  t_bd_item_info.item_clsno,
                                                  item_brandname = code_name,
                                                  t_bd_item_cls.item_clsname,
                                                  {1}                                          
                                                  isnull(t_pc_branch_price.price,0) as price,
                                                  isnull(t_pc_branch_price.base_price,t_bd_item_info.base_price) as base_price,
                                                  isnull(t_pc_branch_price.sale_price,t_bd_item_info.sale_price) as sale_price,
                                                  isnull(t_pc_branch_price.vip_price,t_bd_item_info.vip_price) as vip_price,
                                                  isnull(t_pc_branch_price.price,t_bd_item_info.price) as cost_price,
                                                  (select sum(stock_qty) from t_im_branch_stock where t_bd_item_info.item_no = t_im_branch_stock.item_no ";
                if (stockBranchList.Length > 0)
                {
                    if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                    {
                        sqlStr += " and left(t_im_branch_stock.branch_no," + branch_len.ToString() + ") in " + stockBranchList;
                    }
                    else
                    {
                        sqlStr += " and t_im_branch_stock.branch_no in " + stockBranchList;
                    }
                }
                // In this branch the tail of the statement is built piece by piece. It takes brand
                // names from t_bd_base_code rows of type 'PP' instead of the brand table.
                sqlStr += " ) as stock_qty,main_supcust,sup_name from t_bd_item_info\r\n"; 
                sqlStr += "left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)\r\n";
                sqlStr += "left join t_bd_base_code on (t_bd_base_code.type_no='PP' and t_bd_base_code.code_id = t_bd_item_info.item_brand )\r\n";
                sqlStr += "left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )\r\n";
                sqlStr += "left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust) ";
                if (itemStatusSQL.Length > 0)
                {
                    sqlStr += " where " + itemStatusSQL;
                }
                else if (selectModel.ExistsSaleFlagCol)  //商品信息表中存在单品档状态字段
                {
                    sqlStr += " where t_bd_item_info.sale_flag<>'2' ";
                }
                else
                {
                    sqlStr += " where 1=1 ";
                }
                // This test is added only when the brand table is absent, productid is exactly
                // "hbposev9" and IsBranch is set. The branch price row's branch_sale wins over the
                // item's own branch_sale, and only '1' passes.
                if (productid == "hbposev9" && selectModel.IsBranch)
                {
                    sqlStr += " and isnull(t_pc_branch_price.branch_sale,t_bd_item_info.branch_sale) = '1' ";
                }
            }

            // seaSql fills {1}. Normally it gives empty season_no and year_no columns. For
            // productid "hbfsv10" it gives the season code_name looked up in t_bd_base_code type
            // 'SE', plus the item's year_no. The column names are the same either way.
            string seaSql="'' as season_no, '' as year_no,";
            if (productid == "hbfsv10")
            {
                seaSql = "(select code_name from t_bd_base_code where type_no = 'SE' and code_id = t_bd_item_info.season_no) as season_no, t_bd_item_info.year_no,";
            }
            // Both slots are filled in one call after the branch list and status fragment have
            // been spliced in. A brace in either of them would disturb this Format.
            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty, seaSql);

            if (!string.IsNullOrEmpty(selectModel.SheetTransNo) && selectModel.SheetTransNo.Trim().ToUpper() == "OO")
            {
                sqlStr += " AND (t_bd_item_info.item_stock = '0' OR (t_bd_item_info.item_stock = '1' AND t_bd_item_info.combine_sta = '1'))";
            }
            sqlStr += GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }
            if (!string.IsNullOrEmpty(selectModel.StrMuCondition) && selectModel.StrMuCondition.Length > 0)
            {
                sqlStr += " and " + selectModel.StrMuCondition;
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";

            // No @stock_no parameter is needed here, because stock comes from the list-based
            // subquery.
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取商品基本档数据
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="itemNo">商品号</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns>商品基本档数据集</returns>
        public DataTable GetItemInfoByPX(string branchNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // Price and stock both come from the single @branch_no. Price columns are taken raw
            // from t_pc_branch_price, so items without a branch price row show NULL prices, while
            // cost and stock default to 0. The where clause is fixed to status '1' or '0' and item
            // sale_flag not '2'. ItemStatusSQL and StrMuCondition play no part, and sale_flag
            // follows the branch-over-item rule of GetItemInfoLikeItemNo.
            string sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,t_bd_item_info.item_rem,
                                           sale_flag =isnull((case when t_pc_branch_price.sale_flag <>'0' then t_pc_branch_price.sale_flag else t_bd_item_info.sale_flag end),'0'),
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.item_stock,t_bd_item_info.combine_sta,
                                                  t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.measure_flag,
                                                  t_bd_item_brand.item_brandname,
                                                  t_bd_item_cls.item_clsname,
                                                  t_pc_branch_price.price,
                                                  t_pc_branch_price.base_price,
                                                  t_pc_branch_price.sale_price,                                                  
                                                  t_pc_branch_price.scheme_price,
t_pc_branch_price.vip_price,t_pc_branch_price.vip_price2,t_pc_branch_price.vip_price3,t_pc_branch_price.vip_price4,t_pc_branch_price.vip_price5,
t_pc_branch_price.base_price1,t_pc_branch_price.base_price2,t_pc_branch_price.base_price3,t_pc_branch_price.base_price4,
t_pc_branch_price.base_price5,t_pc_branch_price.base_price6,t_pc_branch_price.base_price7,t_pc_branch_price.base_price8,
                                                  isnull(t_im_branch_stock.avg_cost,0) as cost_price,
                                                  isnull(t_im_branch_stock.stock_qty,0) as stock_qty
                                           from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                            where t_bd_item_info.status in ('1','0') and t_bd_item_info.sale_flag<>'2' ";

            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);
            sqlStr += this.GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取商品基本档数据
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="supcustNo">供应商编码</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns></returns>
        public DataTable GetItemInfoByPur(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // sup_name is shown as '***' unless the branch row, matched on right-trimmed
            // branch_no, has sup_grant '1'. price comes from fn_get_valid_price for the supplier
            // and branch, and the other prices and cost default to 0. Rows are kept only with
            // status '1' or '0' and a branch sale_flag other than '2' (a missing branch row counts
            // as 0). combine_sta must also differ from '7', with NULL counting as '0'.
            string sqlStr = @" select {0}  t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,t_bd_item_info.item_rem,t_bd_item_info.sale_flag,
                                      t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.item_stock,
                                      t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.combine_sta,t_bd_item_info.item_sup_flag,
                                      t_bd_item_brand.item_brandname,
                                      t_bd_item_cls.item_clsname,
                                      t_bd_item_info.main_supcust,
                                      sup_name =(case when (select sup_grant from t_bd_branch_info where rtrim(branch_no) = @branch_no)='1' then sup_name else '***' end),
                                      dbo.fn_get_valid_price(t_bd_item_info.item_no,@supcust_no,@branch_no) as price,
                                      isnull(t_pc_branch_price.base_price,0) as base_price,
                                      isnull(t_pc_branch_price.sale_price,0) as sale_price,
                                      isnull(t_pc_branch_price.vip_price,0) as vip_price,
                                      isnull(t_pc_branch_price.scheme_price,0) as scheme_price,
                                      isnull(t_im_branch_stock.avg_cost,0) as cost_price,
                                      isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                      isnull(t_bd_item_info.status,'1') as status,
                                      pro_code1,pro_code2
                                      ,t_bd_item_info.valid_days
                                      , t_bd_item_cls.type_id
                               from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                    left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust)
                               where t_bd_item_info.status in ('1','0') and isnull(t_pc_branch_price.sale_flag,0) <> '2'
                                    and isnull(t_bd_item_info.combine_sta,'0') <> '7'";

            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);
            sqlStr += GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }

            //添加判断商品是否隶属于供应商SQL语句
            GCommonDal comDal = new GCommonDal(this._helper);
            // supitem_ctrl is read for branch "000", with default "0", on every call through a new
            // GCommonDal that shares this helper. Only value "2" with a non-empty supcustNo limits
            // the list to items whose main supplier is supcustNo. @supcust_no feeds the price
            // function whether or not this test is added.
            string isSupCtrl = comDal.GetSysParm("000", "supitem_ctrl", "0");
            if (isSupCtrl == "2" && !string.IsNullOrEmpty(supcustNo))
            {
                sqlStr += " and t_bd_item_info.main_supcust = @supcust_no ";
            }

            sqlStr += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                          new SqlParameter("@supcust_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;
            sqlParams[2].Value = supcustNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        ///  商品查询模糊提速
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="supcustNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="selectModel"></param>
        /// <returns></returns>
        public DataTable GetSingleInfoByPurLike(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // sqlStrnot collects the tail of the statement (the supplier test and the order by).
            // It is joined to serwhere only when the query runs.
            string sqlStrnot = string.Empty;

            string serwhere = @" select {0}  t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,t_bd_item_info.item_rem,t_bd_item_info.sale_flag,
                                      t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.item_stock,
                                      t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.combine_sta,
                                      t_bd_item_brand.item_brandname,
                                      t_bd_item_cls.item_clsname,
                                      dbo.fn_get_valid_price(t_bd_item_info.item_no,@supcust_no,@branch_no) as price,
                                      t_pc_branch_price.base_price,
                                      t_pc_branch_price.sale_price,
                                      t_pc_branch_price.vip_price,
                                      t_pc_branch_price.scheme_price,
                                      isnull(t_im_branch_stock.avg_cost,0) as cost_price,
                                      isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                      isnull(t_bd_item_info.status,'1') as status
                               from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                where t_bd_item_info.status in ('1','0') and isnull(t_pc_branch_price.sale_flag,0) <> '2'";

            // Unlike GetItemInfoByPur, IsSelectTop caps the result at a single row. There is no
            // sup_name masking and no combine_sta test, and the price columns are returned raw
            // from the branch price row.
            serwhere = string.Format(serwhere, selectModel.IsSelectTop ? "top 1" : string.Empty);
            serwhere += GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                //当订货系统显示商品时一定要加上括号
                serwhere += " and (t_bd_item_info.item_subno = @item_no) ";
            }

            //添加判断商品是否隶属于供应商SQL语句
            GCommonDal comDal = new GCommonDal(this._helper);
            string isSupCtrl = comDal.GetSysParm("000", "supitem_ctrl", "0");
            // The supplier restriction depends only on supitem_ctrl being "2"; supcustNo is not
            // tested for emptiness as GetItemInfoByPur does.
            if (isSupCtrl == "2")
            {
                sqlStrnot += " and t_bd_item_info.main_supcust = @supcust_no ";
            }
            sqlStrnot += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                          new SqlParameter("@supcust_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;
            sqlParams[2].Value = supcustNo;

            return this._helper.GetData(serwhere + sqlStrnot, sqlParams);
        }

        /// <summary>
        /// Lists items for a supplier and branch. price is the raw branch purchase price, 0 if
        /// missing, while valid_price comes from fn_get_base_price for the supplier and rate from
        /// fn_get_cust_rate by supplier, class and brand. sup_name is masked unless the branch has
        /// sup_grant '1'. Rows are filtered on status and combine_sta only; sale_flag is returned
        /// rather than tested, and supitem_ctrl is not consulted.
        /// </summary>
        public DataTable GetItemInfoByWsm(string branchNo, string supcustNo, string itemNo, t_bd_item_info_select selectModel)
        {
            string sqlStr = @" select {0}  t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,t_bd_item_info.item_rem,isnull(t_pc_branch_price.sale_flag,0) as sale_flag,
                                      t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.main_supcust,
                                      t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.item_stock,
                                      sup_name =(case when (select sup_grant from t_bd_branch_info where rtrim(branch_no) = @branch_no)='1' then sup_name else '***' end),
                                      t_bd_item_brand.item_brandname,
                                      t_bd_item_cls.item_clsname,
                                      isnull(t_pc_branch_price.price,0) as price,
                                      dbo.fn_get_base_price(t_bd_item_info.item_no,@supcust_no,@branch_no) as valid_price,
                                      isnull(t_pc_branch_price.base_price,0) as base_price,
                                      isnull(t_pc_branch_price.sale_price,0) as sale_price,
                                      isnull(t_pc_branch_price.vip_price,0) as vip_price,
                                      isnull(t_pc_branch_price.scheme_price,0) as scheme_price,
                                      isnull(t_im_branch_stock.avg_cost,0) as cost_price,
                                      isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                      pro_code1,pro_code2,
                                      t_bd_item_info.valid_days,
                                      t_bd_item_cls.type_id,
                                      dbo.fn_get_cust_rate(@supcust_no,t_bd_item_info.item_clsno,t_bd_item_info.item_brand) as rate
                               from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                    left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust)
                                where t_bd_item_info.status in ('1','0') and isnull(t_bd_item_info.combine_sta,'0') <> '7' ";

            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);
            sqlStr += this.GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                          new SqlParameter("@supcust_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;
            sqlParams[2].Value = supcustNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }

        /// <summary>
        /// 获取商品信息表
        /// </summary>
        /// <param name="tobranchNo">采购机构</param>
        /// <param name="frombranchNo">供应商机构</param>
        /// <param name="loginbranchNo">操作机构</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemInfoByDcm(string tobranchNo, string frombranchNo, string loginbranchNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // Branch code "000" is replaced with "000001" for the purchasing and supplying
            // branches only. loginbranchNo passes through unchanged.
            if (tobranchNo == "000")
            {
                tobranchNo = "000001";
            }

            if (frombranchNo == "000")
            {
                frombranchNo = "000001";
            }

            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            // Only this first piece goes through AppendFormat, so {0} receives "top 100" or
            // nothing, and later pieces may contain braces freely. Class and brand names come from
            // scalar functions rather than joins, so no brand table is joined.
            sbSQL.AppendFormat("select {0} t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,",selectModel.IsSelectTop ? "top 100" : string.Empty);
            sbSQL.Append("t_bd_item_info.item_rem,t_bd_item_info.sale_flag,t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,");
            sbSQL.Append("t_bd_item_info.item_brand,dbo.fn_get_brand_name(t_bd_item_info.item_brand) as item_brandname,t_bd_item_info.item_clsno,dbo.fn_get_cls_name(t_bd_item_info.item_clsno) as item_clsname,");
            sbSQL.Append("t_bd_item_info.item_stock,t_bd_item_info.combine_sta,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,");
            sbSQL.Append("t_bd_item_info.main_supcust,sup_name =(case when (select sup_grant from t_bd_branch_info where rtrim(branch_no) = @loginbranch_no)='1' then sup_name else '***' end), ");
            sbSQL.Append("isnull(t_pc_branch_price.price,0) as price,isnull(t_pc_branch_price.base_price,0) as base_price,isnull(t_pc_branch_price.sale_price,0) as sale_price,isnull(t_pc_branch_price.vip_price,0) as vip_price,");
            // valid_price is fn_get_scheme_price between the supplying and purchasing branches,
            // seen from the login branch. The price, cost and stock columns all come from the
            // login branch.
            sbSQL.Append("dbo.fn_get_scheme_price(@frombranch_no,@tobranch_no,@loginbranch_no,t_bd_item_info.item_no) as valid_price,");
            sbSQL.Append("isnull(t_pc_branch_price.scheme_price,0) as scheme_price,");
            sbSQL.Append("isnull(t_im_branch_stock.avg_cost,0) as cost_price,");
            sbSQL.Append("isnull(t_im_branch_stock.stock_qty,0) as stock_qty,");
            sbSQL.Append("pro_code1,pro_code2 ");
            sbSQL.Append(",t_bd_item_info.valid_days ");
            sbSQL.Append(",t_bd_item_cls.type_id  ");
            sbSQL.Append(" from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @loginbranch_no) ");
            sbSQL.Append(" left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @loginbranch_no) ");
            sbSQL.Append(" left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )");
            sbSQL.Append(" left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust)");
            sbSQL.Append(" where t_bd_item_info.status in ('1','0') and isnull(t_pc_branch_price.sale_flag,0) <> '2' and isnull(t_bd_item_info.combine_sta,'0') <> '7' ");

            sbSQL.Append(this.GetPublicWhereSql(selectModel));
            if (selectModel.IsSelectSingle)
            {
                sbSQL.Append(" and t_bd_item_info.item_no = @item_no ");
            }
            sbSQL.Append(" order by t_bd_item_info.item_no asc ");

            // Values are set inline. @tobranch_no and @frombranch_no carry the codes as rewritten
            // above.
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@tobranch_no",SqlDbType.VarChar){ Value = tobranchNo},
                                          new SqlParameter("@frombranch_no",SqlDbType.VarChar){ Value = frombranchNo},
                                          new SqlParameter("@loginbranch_no",SqlDbType.VarChar){ Value = loginbranchNo},
                                          new SqlParameter("@item_no",SqlDbType.VarChar){ Value = itemNo},
                                      };

            return this._helper.GetData(sbSQL.ToString(), sqlParams);
        }
        /// <summary>
        /// Lists items for a stock-count sheet. The statement is built by concatenation, so "top
        /// 100" goes in directly and no Format call is involved. Price, cost and stock come from
        /// branchNo, and sup_name is masked unless that branch has sup_grant '1'.
        /// </summary>
        public DataTable GetItemInfoByCR(string branchNo, string sheetNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // cost_price is the branch's average cost when a stock row exists, otherwise the
            // branch purchase price, and 0 when neither exists. bak_stock_qty is the first
            // t_im_check_bak quantity for this sheet, branch and item, or NULL when there is none.
            // combine_sta <> '8' is not true for NULL, so items with NULL combine_sta are excluded
            // even though the '7' test alone would keep them.
            string sqlStr1 = "select " + (selectModel.IsSelectTop ? "top 100" : string.Empty) + " t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subno,t_bd_item_info.item_subname,t_bd_item_info.item_rem,t_bd_item_info.sale_flag,\r\n                                      t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.combine_sta,\r\n                                      t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.item_stock,t_bd_item_info.main_supcust,\r\n                                      sup_name =(case when (select sup_grant from t_bd_branch_info where rtrim(branch_no) = @branch_no)='1' then sup_name else '***' end),\r\n                                      t_bd_item_brand.item_brandname,\r\n                                      t_bd_item_cls.item_clsname,\r\n                                      isnull(t_pc_branch_price.price,0) as price,\r\n                                      isnull(t_pc_branch_price.base_price,0) as base_price,\r\n                                      isnull(t_pc_branch_price.sale_price,0) as sale_price,\r\n                                      isnull(t_pc_branch_price.vip_price,0) as vip_price,\r\n                                      isnull(t_pc_branch_price.scheme_price,0) as scheme_price,\r\n                                    --20160415 devuser 成本价优先取库存成本价，如无库存记录，则取机构价格表进价\r\n                                    --ISNULL(t_im_branch_stock.avg_cost, 0) AS cost_price ,\r\n                                    cost_price = ( CASE WHEN t_im_branch_stock.avg_cost IS NOT NULL\r\n                                                        THEN ISNULL(t_im_branch_stock.avg_cost, 0)\r\n                                                        ELSE ISNULL(t_pc_branch_price.price, 0)\r\n                                                   END ) ,\r\n                                      isnull(t_im_branch_stock.stock_qty,0) as stock_qty,\r\n                                      --ISNULL(t_im_check_bak.stock_qty,0) as bak_stock_qty,\r\n                                        (SELECT TOP 1 t_im_check_bak.stock_qty FROM t_im_check_bak WHERE t_im_check_bak.branch_no = @branch_no AND t_im_check_bak.sheet_no = @sheet_no AND t_im_check_bak.item_no= dbo.t_bd_item_info.item_no) AS bak_stock_qty,                            \r\n                                      pro_code1,pro_code2\r\n                                      ,t_bd_item_info.valid_days,t_bd_item_cls.type_id \r\n                               from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no )\r\n                                    left join t_im_branch_stock on (t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no )\r\n                                    --INNER join t_im_check_bak on (t_im_check_bak.item_no = t_bd_item_info.item_no  and t_im_check_bak.branch_no = @branch_no and t_im_check_bak.sheet_no = @sheet_no )\r\n\t\t\t\t\t\t\t\t\tleft join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )\r\n\t\t\t\t\t\t\t\t\tleft join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )\r\n                                     left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust)\r\n                              where t_bd_item_info.status in ('1','0') and isnull(t_pc_branch_price.sale_flag,0) <> '2' and t_bd_item_info.combine_sta <> '8' and isnull(t_bd_item_info.combine_sta,'0') <> '7' ";

            sqlStr1 += GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr1 += " and t_bd_item_info.item_no = @item_no ";
            }
            sqlStr1 += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                          new SqlParameter("@sheet_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;
            sqlParams[2].Value = sheetNo;

            return _helper.GetData(sqlStr1, sqlParams);
        }
        /// <summary>
        /// 根据机构查询中衡商品相关信息
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemInfoByJC(string branchNo, string itemNo, t_bd_item_info_select selectModel)
        {
            // usedate is valid_days as a whole-number string, 15 when NULL; valid_days 30 gives
            // '30'. Price columns default to 0, and cost falls back from average cost to the
            // branch purchase price. The only fixed filter is combine_sta other than '7', so items
            // of any status or sale_flag come back, with sale_flag resolved branch-over-item and
            // sup_name masked unless sup_grant is '1'.
            string sqlStr = @" select {0} change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                           sale_flag =isnull((case when t_pc_branch_price.sale_flag <>'0' then t_pc_branch_price.sale_flag else t_bd_item_info.sale_flag end),'0'),
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.item_stock,t_bd_item_info.combine_sta,
                                                  t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.measure_flag,usedate = convert(varchar(10),convert(int,isnull(t_bd_item_info.valid_days,15))),
                                                  t_bd_item_brand.item_brandname,
                                                  t_bd_item_cls.item_clsname,                                          
                                                  isnull(t_pc_branch_price.price,0) as price,
                                                  isnull(t_pc_branch_price.base_price,0) as base_price,
                                                  isnull(t_pc_branch_price.sale_price,0) as sale_price,
                                                  isnull(t_pc_branch_price.vip_price,0) as vip_price,
                                                  isnull(t_pc_branch_price.scheme_price,0),
                                                  isnull(t_im_branch_stock.avg_cost,t_pc_branch_price.price) as cost_price,
                                                  isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                                  main_supcust,
                                                  --(SELECT sup_name FROM t_bd_supcust_info WHERE t_bd_item_info.main_supcust=t_bd_supcust_info.supcust_no )AS sup_name,
                                                  sup_name =(case when (select sup_grant from t_bd_branch_info where rtrim(branch_no) = @branch_no)='1' then sup_name else '***' end),
                                                  pro_code1,pro_code2
                                                  ,t_bd_item_info.valid_days,t_bd_item_cls.type_id
                                           from t_bd_item_info
                                                left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                                left join t_bd_supcust_info on (t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust)
                                            where isnull(t_bd_item_info.combine_sta,'0') <> '7' ";

            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);
            sqlStr += this.GetPublicWhereSql(selectModel);
            if (selectModel.IsSelectSingle)
            {
                sqlStr += " and t_bd_item_info.item_no = @item_no ";
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@item_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = itemNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }

        /// <summary>
        /// Returns every item with measure_flag '1' or '2', status '1' or '0' and item sale_flag
        /// not '2', priced and stocked for one branch. No selection model, row cap or extra filter
        /// applies. Branch price columns are raw, so they are NULL where the item has no price row
        /// for the branch.
        /// </summary>
        public DataTable GetItemInfoByAllWeight(string branchNo)
        {
            string sqlStr = @" select change_price,en_dis, t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.item_subname,t_bd_item_info.item_subno,t_bd_item_info.item_rem,
                                           sale_flag =isnull((case when t_pc_branch_price.sale_flag <>'0' then t_pc_branch_price.sale_flag else t_bd_item_info.sale_flag end),'0'),
                                                  t_bd_item_info.unit_no,t_bd_item_info.item_size,t_bd_item_info.purchase_spec,t_bd_item_info.item_brand,t_bd_item_info.item_stock,t_bd_item_info.combine_sta,
                                                  t_bd_item_info.item_clsno,t_bd_item_info.sale_tax,t_bd_item_info.purchase_tax,t_bd_item_info.measure_flag,usedate = convert(varchar(10),convert(int,isnull(t_bd_item_info.valid_days,15))),
                                                  t_bd_item_brand.item_brandname,
                                                  t_bd_item_cls.item_clsname,
                                                  t_pc_branch_price.price,
                                                  t_pc_branch_price.base_price,
                                                  t_pc_branch_price.sale_price,
                                                  t_pc_branch_price.vip_price,
                                                  t_pc_branch_price.scheme_price,
                                                  isnull(t_im_branch_stock.avg_cost,0) as cost_price,
                                                  isnull(t_im_branch_stock.stock_qty,0) as stock_qty,
                                                  main_supcust,pro_code1,pro_code2
                                           from t_bd_item_info left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branch_no)
								left join t_im_branch_stock on( t_bd_item_info.item_no = t_im_branch_stock.item_no and t_im_branch_stock.branch_no = @branch_no)
								left join t_bd_item_brand on (t_bd_item_brand.item_brandno = t_bd_item_info.item_brand )
								left join t_bd_item_cls on (t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno )
                                            where t_bd_item_info.status in ('1','0') and t_bd_item_info.sale_flag<>'2' and ( t_bd_item_info.measure_flag = '1' or t_bd_item_info.measure_flag = '2' ) ";
            sqlStr += " order by t_bd_item_info.item_no asc ";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = branchNo;

            return this._helper.GetData(sqlStr, sqlParams);
        }

        /// <summary>
        /// Builds replenishment rows. For each item with a stock target at the branch it returns
        /// current stock, summed min and max target quantities, in-transit quantity, purchase and
        /// scheme prices, valid_price and the main supplier. Branch, class and brand are matched
        /// with LIKE, so branchNo may itself carry wildcards.
        /// </summary>
        public DataTable GetItemInfoByAutoStock(string branchNo, string d_branch_no, string cls, string brand, string supNo)
        {
            // route_qty sums, per item, how far real_qty exceeds order_qty on approved PO and DY
            // sheets for the branch that are still valid and have order_status '0', '1', '2' or
            // NULL. A line with real 10 and order 4 adds 6; real 3 and order 5 adds 0. The
            // sale-flag test uses the first matching branch price row's flag when one exists and
            // the item's own flag otherwise, treats NULL as '0' and excludes '2'. Only combine_sta
            // '0' items are included.
            string sqlStr = @"SELECT bi.item_clsno,
			bi.item_no, 
			bi.item_subno, 
			bi.item_name,
			branch_stock = isnull((Select stock_qty from t_im_branch_stock a
							where a.item_no = bi.item_no and a.branch_no like @branch_no ),0),   
			bi.purchase_spec,   
			sum(isnull(target.min_qty,0)) as min_qty,
			sum(isnull(target.max_qty,0)) as max_qty,
            bi.price,
            dbo.fn_get_scheme_price(@d_branch_no,@branch_no,@branch_no,bi.item_no) as valid_price,
            bi.purchase_tax,
			isnull(g.route_qty ,0) as route_qty,
            pb.scheme_price,bi.main_supcust,
            (select sup_name from t_bd_supcust_info where bi.main_supcust=t_bd_supcust_info.supcust_no) as sup_name   
              FROM 
			t_im_stock_target as target,
			t_pc_branch_price pb,
            t_bd_item_info bi left join
			(
				select 
					  t_im_sheet_detail.item_no,
					  route_qty=isnull(sum(
						 case 
						 when t_im_sheet_detail.real_qty - t_im_sheet_detail.order_qty>0 then
							t_im_sheet_detail.real_qty - t_im_sheet_detail.order_qty
						 else
							0
						 end
					   ),0)
					 FROM t_im_sheet_detail,   
							t_im_sheet_master  
					WHERE t_im_sheet_detail.sheet_no = t_im_sheet_master.sheet_no  and  
							t_im_sheet_master.approve_flag='1' and
							t_im_sheet_master.trans_no in ('PO','DY') AND  
							(t_im_sheet_master.order_status in ('1','2','0') or t_im_sheet_master.order_status is null) and
                            t_im_sheet_master.valid_date > getdate()  and 
							t_im_sheet_master.d_branch_no like @branch_no
					group by item_no
			) g  on bi.item_no = g.item_no
             WHERE ( target.branch_no like @branch_no ) and 
            pb.branch_no like @branch_no and
			( bi.item_no = target.item_no ) and 
            --20160603 devuser N160601-382465 查询逻辑商品状态判断和总部保持一致
			--( bi.status ='1' ) 
            ISNULL(( CASE WHEN EXISTS ( SELECT  1
                                            FROM    t_pc_branch_price a
                                            WHERE   a.branch_no LIKE @branch_no
                                                    AND a.item_no = bi.item_no )
                                THEN ( SELECT TOP 1
                                            sale_flag
                                        FROM   t_pc_branch_price a
                                        WHERE  a.branch_no LIKE @branch_no
                                            AND a.item_no = bi.item_no
                                    )
                                ELSE bi.sale_flag
                            END ), '0') <> '2' and 
			( bi.combine_sta = '0') and
            pb.item_no = bi.item_no and
            bi.item_clsno like @cls_no and
            bi.item_brand like @brand_no ";
            // The supplier test is added only for a non-empty supNo. It must come before the Group
            // By appended next.
            if (!string.IsNullOrEmpty(supNo))
            {
                sqlStr += " and bi.main_supcust = @sup_no ";
            }
            // Group By lists every non-aggregated column, so that min_qty and max_qty are summed
            // across the item's target rows. route_qty and scheme_price are grouped as single
            // values.
            sqlStr += @"Group By bi.item_clsno,
bi.item_no,
bi.item_subno,
bi.item_name,
bi.purchase_spec,
bi.price,
bi.purchase_tax,
g.route_qty,
pb.scheme_price,
bi.main_supcust
Order By bi.item_clsno ASC, bi.item_no ASC";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@cls_no",SqlDbType.VarChar),
                                          new SqlParameter("@brand_no",SqlDbType.VarChar),
                                          new SqlParameter("@sup_no",SqlDbType.VarChar),
                                          new SqlParameter("@d_branch_no",SqlDbType.VarChar)
                                      };


            sqlParams[0].Value = branchNo;
            // A trailing % turns class and brand into prefix patterns: cls "01" becomes '01%' and
            // matches class '0105'.
            sqlParams[1].Value = cls +"%";
            sqlParams[2].Value = brand + "%";
            sqlParams[3].Value = supNo;
            sqlParams[4].Value = d_branch_no;

            return this._helper.GetData(sqlStr, sqlParams);
        }

        /// <summary>
        /// Builds safety-stock rows from recent daily sales. Each item gets current stock summed
        /// over matching branches, average daily sales over the last 28 days, in-transit quantity,
        /// purchase and scheme prices, valid_price and the main supplier.
        /// </summary>
        public DataTable GetItemInfoBySafeStock(string branchNo, string d_branch_no, string cls, string brand, string supNo)
        {
            // sale_qty_4wk adds sales-order, POS, POS-return and POS-send quantities over the
            // window and divides by 28. route_qty follows the same rule as in
            // GetItemInfoByAutoStock. Only items with combine_sta '0', po_cycle not '0' and a
            // resolved sale flag other than '2' qualify. An item appears only if it has daysum
            // rows in the window, because that table is inner-joined.
            string sqlStr = @"  SELECT bi.item_clsno,
			                    bi.item_no, 
			                    bi.item_subno, 
			                    bi.item_name,
			                    bi.po_cycle,
			                    bi.purchase_spec,
			                    branch_stock = isnull((Select sum(stock_qty) from t_im_branch_stock a
						                    where a.item_no = bi.item_no and a.branch_no like @branch_no ),0),   
			                    sale_qty_4wk = sum(daysum.so_qty + daysum.pos_qty + pos_ret_qty + daysum.pos_send_qty) / 28,
			                    bi.price,
                                dbo.fn_get_scheme_price(@d_branch_no,@branch_no,@branch_no,bi.item_no) as valid_price,
			                    isnull(g.route_qty ,0) as route_qty,
		                        pb.scheme_price,bi.main_supcust,
                                (select sup_name from t_bd_supcust_info where bi.main_supcust=t_bd_supcust_info.supcust_no) as sup_name 
                                 FROM 
                                t_pc_branch_price pb,
			                    t_da_jxc_daysum as daysum,
                                t_bd_item_info bi left join 
			                    (	
				                    select 
					                      t_im_sheet_detail.item_no,
					                      route_qty=isnull(sum(
						                     case 
						                     when t_im_sheet_detail.real_qty - t_im_sheet_detail.order_qty>0 then
							                    t_im_sheet_detail.real_qty - t_im_sheet_detail.order_qty
						                     else
							                    0
						                     end
					                       ),0)
					                     FROM t_im_sheet_detail,   
						                    t_im_sheet_master  
					                    WHERE t_im_sheet_detail.sheet_no = t_im_sheet_master.sheet_no  and  
						                    t_im_sheet_master.approve_flag='1' and
						                    t_im_sheet_master.trans_no in ('PO','DY') AND  
						                    (t_im_sheet_master.order_status in ('1','2','0') or t_im_sheet_master.order_status is null) and
						                    t_im_sheet_master.valid_date>getdate()  and 
						                    t_im_sheet_master.d_branch_no like @branch_no 

					                    group by item_no
			                    ) g on bi.item_no = g.item_no

                               WHERE ( daysum.branch_no like @branch_no ) and 
                                     ( daysum.oper_date between @as_start and @as_to ) and
			                            ( bi.item_no = daysum.item_no) and
                                        pb.item_no = bi.item_no and 
                                        pb.branch_no like @branch_no and
                                        bi.item_brand like @brand_no AND
			                            --20160603 devuser N160601-382465 查询逻辑商品状态判断和总部保持一致
		                                --( bi.status ='1' ) 
                                        ISNULL(( CASE WHEN EXISTS ( SELECT  1
                                                                        FROM    t_pc_branch_price a
                                                                        WHERE   a.branch_no LIKE @branch_no
                                                                                AND a.item_no = bi.item_no )
                                                            THEN ( SELECT TOP 1
                                                                        sale_flag
                                                                    FROM   t_pc_branch_price a
                                                                    WHERE  a.branch_no LIKE @branch_no
                                                                        AND a.item_no = bi.item_no
                                                                )
                                                            ELSE bi.sale_flag
                                                        END ), '0') <> '2' and 
                                        ( bi.item_clsno like @cls_no )  and
			                            ( bi.combine_sta = '0' ) and 
                                         bi.po_cycle <> '0' ";
            if (!string.IsNullOrEmpty(supNo))
            {
                sqlStr += " and bi.main_supcust = @sup_no ";
            }
            // Every non-aggregated column is grouped, so the daysum rows of one item collapse into
            // a single row whose sales are summed.
            sqlStr += @"Group By bi.item_clsno, bi.item_no, bi.item_subno, 
           bi.item_name, bi.po_cycle, bi.purchase_spec, bi.price,
           g.route_qty, pb.scheme_price, bi.main_supcust
Order By bi.item_clsno ASC, bi.item_no ASC";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no",SqlDbType.VarChar),
                                          new SqlParameter("@cls_no",SqlDbType.VarChar),
                                          new SqlParameter("@as_start",SqlDbType.DateTime),
                                          new SqlParameter("@as_to",SqlDbType.DateTime),
                                          new SqlParameter("@brand_no",SqlDbType.VarChar),
                                          new SqlParameter("@sup_no",SqlDbType.VarChar),
                                          new SqlParameter("@d_branch_no",SqlDbType.VarChar)
                                      };


            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = cls +"%";
            // The window runs from midnight 27 days ago to now, which spans 28 calendar days
            // including today. This matches the divisor of 28 above: 56 units sold in the window
            // give sale_qty_4wk 2.
            sqlParams[2].Value = DateTime.Now.Date.AddDays(-27);
            sqlParams[3].Value = DateTime.Now;
            sqlParams[4].Value = brand + "%";
            sqlParams[5].Value = supNo;
            sqlParams[6].Value = d_branch_no;

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="pdSheetNo">盘点单号</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemInfoByPDBas(string pdSheetNo, string branchNo, t_bd_item_info_select selectModel)
        {
            // Lists items whose sale_flag is not 2, each with stock_qty summed from the
            // count-backup rows for this sheet and branch, 0 when there are none. Filtering uses
            // the selection model directly rather than GetPublicWhereSql.
            string sqlStr = @" select item_no,item_name,unit_no,price,sale_price,item_subno,item_clsno,item_size,
stock_qty=(select isnull(sum(isnull(stock_qty,0)),0) as stock_qty from t_im_check_bak
where t_im_check_bak.branch_no=@branch_no AND sheet_no=@sheet_no 
and t_im_check_bak.item_no=t_bd_item_info.item_no
 ) from t_bd_item_info where sale_flag <> 2 ";

            string wheresql = EscapeSql(selectModel.StrSelect);
            sqlStr = string.Format(sqlStr, selectModel.IsSelectTop ? "top 100" : string.Empty);
            if (selectModel.SelectType == ItemSelectType.ItemCls)
            { 
                // wheresql is a comma list of class codes. Both sides are padded with commas, so a
                // class passes when its first four characters, first two characters or whole
                // trimmed code is in the list. With "01,0203", class '0105' passes because
                // ',01,0203,' is like '%,01,%'.
                sqlStr += " and (('," + wheresql + ",' like '%,'+left(ltrim(rtrim(item_clsno)),4)+',%') or('," + wheresql + ",' like '%,'+left(ltrim(rtrim(item_clsno)),2)+',%') or('," + wheresql + ",' like '%,'+ltrim(rtrim(item_clsno))+',%'))";
            }
            else if(selectModel.SelectType == ItemSelectType.ItemBrand)
            {
                // Brand codes are matched against the list with the same first-four, first-two or
                // whole-code rule as classes.
                sqlStr += " and (('," + wheresql + ",' like '%,'+left(ltrim(rtrim(item_brand)),4)+',%') or('," + wheresql + ",' like '%,'+left(ltrim(rtrim(item_brand)),2)+',%') or('," + wheresql + ",' like '%,'+ltrim(rtrim(item_brand))+',%'))";
            }
            else if (selectModel.SelectType == ItemSelectType.ItemAll)
            {
                // For ItemAll, only items whose summed backup quantity on this sheet is non-zero
                // are kept, using the same subquery as the stock_qty column.
                sqlStr += @" and (select isnull(sum(isnull(stock_qty,0)),0) as stock_qty from t_im_check_bak
                                    where t_im_check_bak.branch_no=@branch_no AND sheet_no=@sheet_no 
                                    and t_im_check_bak.item_no=t_bd_item_info.item_no ) <> 0 ";
            }
            sqlStr += " order by t_bd_item_info.item_no asc ";
            // Parameters are built with values directly, so SqlClient infers their types from the
            // strings.
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@branch_no", branchNo),
                                          new SqlParameter("@sheet_no", pdSheetNo),
                                      };

            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取商品相关信息
        /// </summary>
        /// <param name="selectModel">商品查询实体类</param>
        /// <returns></returns>
        private string GetPublicWhereSql(t_bd_item_info_select selectModel)
        {
            // Returns only " and ..." fragments and never a where keyword, so callers append it
            // after opening their own where clause. Pieces come in a fixed order: at most one of
            // the class, brand or supplier filters chosen by SelectType, then the keyword search,
            // then at most one data-grant filter, then LastWhereSql. An empty string adds nothing.
            string sqlStr = string.Empty;
            
            string strWhere = selectModel.StrWhere;
            string strSelect = selectModel.StrSelect;
            // StrSelect holds the chosen class, brand or supplier code. It is escaped once here
            // and reused by whichever filter applies.
            string selectSql = EscapeSql(strSelect);
            //选择商品大类
            if (selectModel.SelectType == ItemSelectType.ItemCls)
            {
                // The equality form is used only when both StrSelect and StrWhere are empty. Any
                // non-empty value switches to a prefix match: StrSelect "01" gives item_clsno like
                // '01%', which also takes '0105'.
                if (strSelect == string.Empty && strWhere == string.Empty)
                {
                    sqlStr = string.Format(" and t_bd_item_info.item_clsno = '{0}'", selectSql);
                }
                else
               {
                   sqlStr = string.Format(" and t_bd_item_info.item_clsno like '{0}%'", selectSql);
               }
            }
            else if (selectModel.SelectType == ItemSelectType.ItemBrand) //选择商品品牌
            {
                if (strSelect == string.Empty && strWhere == string.Empty)
                {
                    sqlStr = string.Format(" and t_bd_item_info.item_brand = '{0}'", selectSql);
                }
                else
                {
                    sqlStr = string.Format(" and t_bd_item_info.item_brand like '{0}%'", selectSql);
                }
            }
            else if (selectModel.SelectType == ItemSelectType.ItemSupcust) //选择商品供应商
            {
                // SupNoLike set to true forces the equality form whatever is entered. Otherwise
                // the supplier follows the same exact-or-prefix rule as class and brand.
                if (selectModel.SupNoLike || (strSelect == string.Empty && strWhere == string.Empty))
                {
                    sqlStr = string.Format(" and t_bd_item_info.main_supcust = '{0}'", selectSql);
                }
                else
                {
                    sqlStr = string.Format(" and t_bd_item_info.main_supcust like '{0}%'", selectSql);
                }
            }
            //输入关键字支持商品模糊查询
            if (selectModel.IsSelectWhere )
            {
                //where字段要包括表t_bd_item_info

                if (SISString.TryStr(strWhere) != string.Empty)
                {
                    // The keyword is escaped and wrapped in % on both sides, then tested against
                    // item_no, name, sub-code, class, brand and unit. The whole OR group is
                    // parenthesised so it cannot override the and-conditions before it. % and _
                    // typed in the keyword keep their LIKE meaning.
                    string whereSql = EscapeSql(strWhere);
                    string strTemp = " t_bd_item_info.item_no like '%" + whereSql + "%'  ";
                    strTemp += " or  t_bd_item_info.item_name like '%" + whereSql + "%'  ";
                    strTemp += " or  t_bd_item_info.item_subno like '%" + whereSql + "%'  ";
                    strTemp += " or  t_bd_item_info.item_clsno like '%" + whereSql + "%'  ";
                    strTemp += " or  t_bd_item_info.item_brand like '%" + whereSql + "%'  ";
                    strTemp += " or  t_bd_item_info.unit_no like '%" + whereSql + "%'  ";
                    decimal price = 0;
                    // If the raw keyword also parses as a decimal, an exact price test joins the
                    // OR group: "12.5" adds or t_bd_item_info.price = 12.5.
                    if (decimal.TryParse(strWhere, out price))
                    {
                        strTemp += " or t_bd_item_info.price = " + price.ToString();
                    }
                    sqlStr += " and (" + strTemp + ")";
                }
            }

            //横纵向数据权限
            if (selectModel.DataGrantType.Equals("0"))//横向权限
            {
                // DataGrantType must not be null, since Equals is called on it. With "0", access
                // is limited by the first two characters of item_clsno. ItemClsDataGrant goes into
                // IN(...) as given, so it must be a list of quoted codes such as '01','02', under
                // which class '0105' passes.
                if (!string.IsNullOrEmpty(selectModel.ItemClsDataGrant))
                {
                    sqlStr += string.Format(" AND ( left({0}.item_clsno,2) IN({1}) ) ", "t_bd_item_info", selectModel.ItemClsDataGrant);
                }
            }
            else if (selectModel.DataGrantType.Equals("1"))//纵向权限
            {
                // With "1" the same two-character rule applies to item_brand using
                // ItemBrandDataGrant. Any other DataGrantType adds no access filter.
                if (!string.IsNullOrEmpty(selectModel.ItemBrandDataGrant))
                {
                    sqlStr += string.Format(" AND ( left({0}.item_brand,2) IN({1}) )", "t_bd_item_info", selectModel.ItemBrandDataGrant);
                }
            }

            // LastWhereSql is appended as given, with no separator, so it must begin with its own
            // " and". It always comes after every other fragment.
            if (SISString.TryStr(selectModel.LastWhereSql) != string.Empty)
            {
                sqlStr += selectModel.LastWhereSql;
            }

            return sqlStr;
        }

        public DataTable GetRefreshInfoByWsm(string branchNo, string supcustNo, List<string> itemNo)
        {
            // Re-reads valid_price and rate for a batch of items for one supplier and branch. An
            // empty list returns null rather than an empty table; a null list or null element
            // throws.
            if (itemNo.Count <= 0)
            {
                return null;
            }
            string strWhere = String.Empty;
            foreach (string singleItemNo in itemNo)
            {
                strWhere += "'" + EscapeSql(singleItemNo.Trim()) + "'" + ",";
            }
            // The loop leaves a trailing comma, which this empty literal closes: items "A1 " and
            // "B2" give 'A1','B2',''. Each code is trimmed and escaped before quoting.
            strWhere = strWhere + "''";
            string sqlStr = @"select t_bd_item_info.item_no,
                dbo.fn_get_base_price(t_bd_item_info.item_no,@supcust_no,@branch_no) as valid_price,
                dbo.fn_get_cust_rate(@supcust_no,t_bd_item_info.item_clsno,t_bd_item_info.item_brand) as rate
                from t_bd_item_info 
                where item_no in (" + strWhere + ") ";


            SqlParameter[] sqlParams ={
                                         new SqlParameter("@branch_no",SqlDbType.VarChar),
                                         new SqlParameter("@supcust_no",SqlDbType.VarChar),
                                     };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = supcustNo;
            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// Purchase counterpart of GetRefreshInfoByWsm. It builds the same quoted IN list and
        /// returns fn_get_valid_price per item, with null for an empty list.
        /// </summary>
        public DataTable GetRefreshInfoByPur(string branchNo, string supcustNo, List<string> itemNo)
        {
            if (itemNo.Count <= 0)
            {
                return null;
            }
            string strWhere = String.Empty;
            foreach (string singleItemNo in itemNo)
            {
                strWhere += "'" + EscapeSql(singleItemNo.Trim()) + "'" + ",";
            }
            strWhere = strWhere + "''";

            string sqlStr = @" select t_bd_item_info.item_no,
                                      dbo.fn_get_valid_price(t_bd_item_info.item_no,@supcust_no,@branch_no) as valid_price
                                from t_bd_item_info 
                                where item_no in (" + strWhere + ") ";

            SqlParameter[] sqlParams ={
                                         new SqlParameter("@branch_no",SqlDbType.VarChar),
                                         new SqlParameter("@supcust_no",SqlDbType.VarChar),
                                     };

            sqlParams[0].Value = branchNo;
            sqlParams[1].Value = supcustNo;
            return this._helper.GetData(sqlStr, sqlParams);
        }
        #endregion

        #region 商品业务操作

        /// <summary>
        /// 根据商品编码获取单号
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="transNo">单据模板</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>返回单号</returns>
        public string GetSheetNoByItem(string branchNo, string transNo, string itemNo)
        {
            // Picks the newest sheet, by descending sheet_no, of the given trans type at the
            // branch that is approved, not in order_status '3', still valid, and has a line for
            // the item with order_qty 0. The sheet number is returned as text via TryStr.
            string sqlStr = @" select top 1 a.sheet_no 
                                from t_im_sheet_master a,t_im_sheet_detail b
                            where a.sheet_no = b.sheet_no and a.approve_flag = '1'
                            and a.order_status<>'3'
                            and a.trans_no = @transNo and a.valid_date >= getdate()
                            and b.item_no = @itemNo and a.branch_no = @branchNo
                            and b.order_qty =0 order by a.sheet_no desc";
            object objSheetNo = this._helper.GetSingle(sqlStr,
                new SqlParameter("@itemNo", itemNo),
                new SqlParameter("@transNo", transNo),
                new SqlParameter("@branchNo", branchNo));

            return SISString.TryStr(objSheetNo);

        }

        /// <summary>
        /// 获取供应商非常用商品
        /// </summary>
        /// <param name="supcustNo">供应商编码</param>
        /// <returns>商品信息表</returns>
        public DataTable GetSupcustItemInfo(string supcustNo)
        {
            // Lists the items recorded against a supplier in t_bd_supcust_item, with code, name,
            // class name from a scalar subquery, and the supplier's appointed, last, top and
            // bottom prices. The inner join drops entries whose item is missing from
            // t_bd_item_info.
            string sqlStr = @" select a.item_no,b.item_subno,b.item_name,
                                item_clsname = (select item_clsname from t_bd_item_cls where item_clsno =b.item_clsno),
                                a.appointed_price,a.last_price,a.top_price,a.bottom_price,a.memo	
                                from t_bd_supcust_item a,
                                t_bd_item_info b
                                where a.item_no = b.item_no
                                and a.supcust_no = @supcustNo";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@supcustNo",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = supcustNo;
            return this._helper.GetData(sqlStr, sqlParams);
        }


        /// <summary>
        /// 获取供应商类别
        /// </summary>
        /// <param name="supcustNo">供应商编码</param>
        /// <returns>商品信息表</returns>
        public DataTable GetSupcustYhInfoCls(string supcustNo)
        {
            // t_bd_supcust_cls keys supplier rates by a code stored in its item_no column. Rows
            // with use_way '0' are joined to item classes here, and rows without a class match are
            // dropped. Results are ordered by that code.
            string sqlStr = @" SELECT t_bd_supcust_cls.supcust_no,   
                                 t_bd_supcust_cls.item_no,   
                                 t_bd_item_cls.item_clsname,
                                 t_bd_supcust_cls.use_way,
	 		                        t_bd_supcust_cls.rate,    
                                 t_bd_supcust_cls.memo  
                            FROM t_bd_item_cls,   
                                 t_bd_supcust_cls  
                           WHERE ( t_bd_item_cls.item_clsno = t_bd_supcust_cls.item_no )  
                                 AND (t_bd_supcust_cls.supcust_no = @supcustNo) 
			                        AND (t_bd_supcust_cls.use_way = '0') 
                           ORDER BY t_bd_supcust_cls.item_no";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@supcustNo",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = supcustNo;
            return this._helper.GetData(sqlStr, sqlParams);
        }
        /// <summary>
        /// 获取供应商品牌
        /// </summary>
        /// <param name="supcustNo">供应商编码</param>
        /// <returns>商品信息表</returns>
        public DataTable GetSupcustYhInfoPp(string supcustNo)
        {
            // Same table as GetSupcustYhInfoCls, restricted to use_way '1' and joined to
            // t_bd_item_brand so the code resolves to a brand name. Codes without a brand row are
            // dropped by the inner join.
            string sqlStr = @" SELECT t_bd_supcust_cls.supcust_no,   
                                     t_bd_supcust_cls.item_no,   
                                     t_bd_item_brand.item_brandname,
                                     t_bd_supcust_cls.use_way,
	 		                            t_bd_supcust_cls.rate,    
                                     t_bd_supcust_cls.memo  
                                FROM t_bd_item_brand,   
                                     t_bd_supcust_cls  
                               WHERE ( t_bd_item_brand.item_brandno = t_bd_supcust_cls.item_no )  
                                     AND (t_bd_supcust_cls.supcust_no = @supcustNo)
			                            AND (t_bd_supcust_cls.use_way = '1')  
                               ORDER BY t_bd_supcust_cls.item_no";

            SqlParameter[] sqlParams ={
                                          new SqlParameter("@supcustNo",SqlDbType.VarChar),
                                      };

            sqlParams[0].Value = supcustNo;
            return this._helper.GetData(sqlStr, sqlParams);
        }

        /// <summary>
        /// 根据商品编码查询组合商品基本档
        /// </summary>
        /// <param name="stritem">商品编码</param>
        /// <returns>返回组合商品信息</returns>
        public DataTable GetCombinestaItems(string stritem)
        {
            // stritem goes into IN(...) as given, so it must already be a comma-separated list of
            // quoted codes such as 'A01','A02'. Every column of the matching combination rows is
            // returned.
            string strSql = string.Format(" select * from t_bd_item_combsplit where comb_item_no in ({0}) ", stritem);
            return this._helper.GetData(strSql);
        }

        /// <summary>
        /// 根据模糊条件查询得到商品编码
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="statusSql">商品状态SQL</param>
        /// <param name="item_no">返回的商品编码</param>
        /// <returns></returns>
        public int GetItemNumByLike(string query_data, string trans_no,
            string statusSql, out string item_no)
        {
            //初始化
            if (string.IsNullOrEmpty(query_data)) { query_data = ""; }
            if (string.IsNullOrEmpty(trans_no)) { trans_no = ""; }
            if (string.IsNullOrEmpty(statusSql)) { statusSql = ""; }

            // The escaped text is wrapped in % for a contains match. % and _ inside query_data
            // keep their LIKE meaning.
            string whereSql = "%" + EscapeSql(query_data) + "%";
            
            // The left join to barcodes can repeat an item once per barcode, so the count is over
            // distinct item_no. max(item_no) gives the sole code when only one item matches. The
            // same pattern is tested against item code, sub-code, item_rem, barcode, item_supcust
            // and name.
            string sqlStr = string.Format(@"select count(distinct(a.item_no)),max(a.item_no) from t_bd_item_info a left outer join t_bd_item_barcode b
                                              on a.item_no = b.item_no  
                                            where (a.item_no like '{0}' or a.item_subno like '{0}' or a.item_rem like '{0}'
                                            or b.item_barcode  like '{0}' or a.item_supcust like '{0}'
                                            or a.item_name like '{0}') ",whereSql);

            // The table prefix is removed and "a." is put in front, because the item table is
            // aliased a here: "t_bd_item_info.status in ('1','0')" becomes " and a.status in
            // ('1','0')".
            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sqlStr = sqlStr + " and a." + statusSql;

            }

            DataTable dtItems = this._helper.GetData(sqlStr);
            if (dtItems == null) 
            {
                item_no = "";
                return 0; 
            }
            // Anything other than exactly one result row is treated like no match, with an empty
            // code and count 0.
            if (dtItems.Rows.Count !=1)
            {
                item_no = "";
                return 0;
            }
            int icount = 0;
            // If the count cannot be parsed, TryParse leaves icount at 0, which then takes the
            // no-match path.
            int.TryParse(dtItems.Rows[0][0].ToString(), out icount);
            if (icount <= 0)
            {
                item_no = "";
                return 0;
            }
            else if (icount == 1)
            {
                // With exactly one distinct match, max(item_no) is that item's code, returned
                // trimmed. More than one match returns the count with an empty code, so callers
                // can tell an ambiguous search from an empty one.
                item_no = dtItems.Rows[0][1].ToString();
                if (string.IsNullOrEmpty(item_no))
                {
                    item_no = "";
                }
                item_no = item_no.Trim();
                return icount;
            }
            else
            {
                item_no = "";
                return icount;
            }
        }

        /// <summary>
        /// 根据模糊条件查询商品信息列表
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="branch_no">机构编号</param>
        /// <param name="statusSql">商品状态Sql</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemListByLike(string query_data, string trans_no, string branch_no,
             string statusSql)
        {
            //初始化
            if (string.IsNullOrEmpty(query_data)) { query_data = ""; }
            if (string.IsNullOrEmpty(trans_no)) { trans_no = ""; }
            if (string.IsNullOrEmpty(branch_no)) { branch_no = ""; }
            if (string.IsNullOrEmpty(statusSql)) { statusSql = ""; }

            string whereSql = "%" + EscapeSql(query_data) + "%";
            // Stock is joined for the single branch_no, escaped and quoted as a literal, unlike
            // the PS variant where branch_no is a list. distinct collapses the repeats the barcode
            // join adds. No sale_flag or status test is built in; statusSql, prefixed with a. as
            // in GetItemNumByLike, is the only status control.
            string sqlStr = string.Format(@"select distinct a.item_no,a.item_subno,a.item_name,a.unit_no,a.item_size,a.item_rem,
                                     isnull(st.stock_qty,0) as stock_qty
                                            from t_bd_item_info a left outer join t_bd_item_barcode b
                                              on a.item_no = b.item_no  
                        left outer join t_im_branch_stock st on a.item_no=st.item_no and st.branch_no='{1}'
                                            where (a.item_no like '{0}' or a.item_subno like '{0}' or a.item_rem like '{0}'
                                            or b.item_barcode like '{0}' or a.item_supcust like '{0}' 
                                            or a.item_name like '{0}')  ", whereSql, EscapeSql(branch_no));

            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sqlStr = sqlStr + " and a." + statusSql;
            }
            return this._helper.GetData(sqlStr);
        }

        /// <summary>
        /// 根据模糊条件查询商品信息列表
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="branch_no">机构编号</param>
        /// <param name="statusSql">商品状态Sql</param>
        /// <param name="blen">机构长度</param>
        /// <param name="productid">系统名</param>
        /// <param name="branch_no_rel">机构编码关系</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemListByLikePS(string query_data, string trans_no, string branch_no,
             string statusSql, int blen, string productid, string branch_no_rel)
        {
            //初始化
            if (string.IsNullOrEmpty(query_data)) { query_data = ""; }
            if (string.IsNullOrEmpty(trans_no)) { trans_no = ""; }
            if (string.IsNullOrEmpty(branch_no)) { branch_no = ""; }
            if (string.IsNullOrEmpty(statusSql)) { statusSql = ""; }

            string whereSql = "%" + EscapeSql(query_data) + "%";
            // Here branch_no is a parenthesised SQL list pasted after "in" inside the stock-sum
            // subquery. isnull turns a sum over no rows into 0.
            string sqlStr = "select distinct a.item_no,a.item_subno,a.item_name,a.unit_no,a.item_size,a.item_rem,\r\n" +
                 "isnull((select sum(stock_qty) from t_im_branch_stock where t_im_branch_stock.item_no = a.item_no ";
            if (branch_no.Length > 0)
            {
                // Same product-list substring test as GetItemInfoByPS. Matching ids compare branch
                // codes cut to blen characters.
                if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                {
                    sqlStr += " and left(t_im_branch_stock.branch_no," + blen.ToString() + ") in " + branch_no;
                }
                else
                {
                    sqlStr += " and t_im_branch_stock.branch_no in " + branch_no;
                }
            }
            sqlStr += "),0) as stock_qty from t_bd_item_info a left outer join t_bd_item_barcode b on a.item_no = b.item_no ";
            // For "hbposev9" with a related branch, that branch's price row is joined. The later
            // test keeps an item only when its branch_sale, taken from that row or else from the
            // item, is '1'.
            if (productid == "hbposev9" && !string.IsNullOrEmpty(branch_no_rel))
            {
                sqlStr += "left join t_pc_branch_price c on a.item_no = c.item_no and c.branch_no ='" + EscapeSql(branch_no_rel) + "' ";
            }
            sqlStr += string.Format(@"where (a.item_no like '{0}' or a.item_subno like '{0}' or a.item_rem like '{0}'
                                            or b.item_barcode like '{0}' or a.item_supcust like '{0}' 
                                            or a.item_name like '{0}') ", whereSql);

            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sqlStr = sqlStr + " and a." + statusSql;
            }
            if (productid == "hbposev9" && !string.IsNullOrEmpty(branch_no_rel))
            {
                sqlStr += " and isnull(c.branch_sale,a.branch_sale) = '1' ";
            }

            return this._helper.GetData(sqlStr);
        }

        /// <summary>
        /// 根据模糊条件查询商品信息列表
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="branch_no">机构编号</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemListByScan(string query_data, string trans_no, string branch_no)
        {
            string whereSql = "%" + EscapeSql(query_data) + "%";
            // Barcodes come from the UNION of sub-codes and item barcodes, which removes duplicate
            // pairs. Because item_barcode is selected, an item appears once per distinct barcode,
            // or once with NULL if it has none. Only sale_flag '0' items are returned.
            string sqlStr = string.Format(@"select distinct a.item_no,a.item_subno,a.item_name,a.unit_no,a.item_size,a.item_rem,
                isnull(st.stock_qty,0) as stock_qty,a.item_supcust,b.item_barcode
                from t_bd_item_info a left outer join (SELECT    item_no,item_barcode FROM  t_bd_item_subcode
                UNION SELECT    item_no ,item_barcode FROM   t_bd_item_barcode ) b ON a.item_no = b.item_no 
                left outer join t_im_branch_stock st on a.item_no=st.item_no and st.branch_no='{1}'
                where (a.item_no like '{0}' or a.item_subno like '{0}' or a.item_rem like '{0}'
                or b.item_barcode like '{0}' or a.item_supcust like '{0}' 
                or a.item_name like '{0}') and a.sale_flag = '0' ", whereSql, EscapeSql(branch_no));
            // For trans type "CR" the status test is skipped, so items of every status are listed.
            if (trans_no != "CR")
            {
                sqlStr += " and a.status in ('1','0') ";
            }
            return this._helper.GetData(sqlStr);
        }

        /// <summary>
        /// 根据模糊条件查询商品信息列表
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="branch_no">机构编号</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemListByEquals(string query_data, string trans_no, string branch_no)
        {
            string whereSql = EscapeSql(query_data);
            // Exact match on item_subno only, limited to sale_flag '0', with stock for the single
            // branch_no quoted as a literal.
            string sqlStr = string.Format(@"select distinct a.item_no,a.item_subno,a.item_name,a.unit_no,a.item_size,a.item_rem,
                                     isnull(st.stock_qty,0) as stock_qty
                                            from t_bd_item_info a left outer join t_bd_item_barcode b
                                              on a.item_no = b.item_no  
                        left outer join t_im_branch_stock st on a.item_no=st.item_no and st.branch_no='{1}'
                                            where (a.item_subno = '{0}') and a.sale_flag = '0' ", whereSql, EscapeSql(branch_no));
            if (trans_no != "CR")
            {
                sqlStr += " and a.status in ('1','0') ";
            }
            return this._helper.GetData(sqlStr);
        }

        /// <summary>
        /// 根据模糊条件查询商品信息列表
        /// </summary>
        /// <param name="query_data">模糊条件</param>
        /// <param name="trans_no">单据模板</param>
        /// <param name="branch_no">机构编号</param>
        /// <param name="blen">机构长度</param>
        /// <param name="productid">系统名</param>
        /// <returns>商品信息表</returns>
        public DataTable GetItemListByEqualsPS(string query_data, string trans_no, string branch_no, int blen, string productid)
        {
            string whereSql = EscapeSql(query_data);
            // Unlike GetItemListByEquals, there is no sale_flag test, and stock is summed over the
            // branch list rather than read for one branch.
            string sqlStr = "select distinct a.item_no,a.item_subno,a.item_name,a.unit_no,a.item_size,a.item_rem,\r\n"+
                 "isnull((select sum(stock_qty) from t_im_branch_stock where t_im_branch_stock.item_no = a.item_no";
            if (branch_no.Length > 0)
            {
                if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                {
                    sqlStr += " and left(t_im_branch_stock.branch_no," + blen.ToString() + ") in " + branch_no;
                }
                else
                {
                    sqlStr += " and t_im_branch_stock.branch_no in " + branch_no;
                }
            }

                // Closes the stock subquery with isnull 0, then requires an exact item_subno
                // match.
                sqlStr += string.Format("),0) as stock_qty \r\n" +
                                             "from t_bd_item_info a left outer join t_bd_item_barcode b\r\n" +
                                              "on a.item_no = b.item_no  \r\n"+
                                            "where (a.item_subno = '{0}') ", whereSql);
            if (trans_no != "CR")
            {
                sqlStr += " and a.status in ('1','0') ";
            }
            return this._helper.GetData(sqlStr);
        }

        /// <summary>
        /// 根据商品条码获取商品编码
        /// </summary>
        /// <param name="itemNo">商品条码</param>
        /// <returns>返回商品编码</returns>
        public string GetItemNo(string itemNo)
        {
            // Resolves any entered code, whether item_no, item_subno or item barcode, to an
            // item_no. UNION removes duplicates, but with no order by, which match top 1 returns
            // when several items share the code is left to SQL Server.
            string strSql = string.Format("select top 1 item_no from (select item_no from t_bd_item_info where (item_no='{0}' or item_subno='{0}') union select item_no from t_bd_item_barcode where item_barcode='{0}') C ", EscapeSql(itemNo));
            object objItem = this._helper.GetSingle(strSql);
            return SISString.TryStr(objItem);
        }

        /// <summary>
        /// 根据商品编码确定商品单个编码
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <returns>返回商品数量</returns>
        public int GetItemNoAccurate(string itemNo)
        {
            // Returns how many rows have exactly this item_no after trimming the input, or 0 when
            // none do. A null itemNo throws from Trim.
            string strSql = string.Format("select item_no from t_bd_item_info where item_no='{0}'", EscapeSql(itemNo.Trim()));
            DataTable dt = this._helper.GetData(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows.Count;
            }
            return 0;
        }

        public DataTable GetItemNoAndOthNo()
        {
            // Lists every item with its sub-code barcodes. An item with several sub-codes appears
            // once per sub-code, and one with none appears once with NULL item_barcode.
            string strSql = string.Format(@"select a.item_no,a.item_subno,b.item_barcode from t_bd_item_info a
	                                left join t_bd_item_subcode b on a.item_no =b.item_no ");
             
            DataTable dt = this._helper.GetData(strSql);
            return dt;
        }

        /// <summary>
        /// 根据商品编码、子编码或条码查询商品编码及条码
        /// </summary>
        /// <param name="whereIn">商品编码或条码集合</param>
        /// <returns>返回商品信息表</returns>
        public DataTable GetItemNoAndOthNo(string whereIn)
        {
            // whereIn goes into four IN(...) lists as given, so it must be a comma-separated list
            // of quoted codes. It is compared against trimmed item_no, item_subno, item barcode
            // and sub-code barcode. Colour and size names come from t_bd_base_code rows of type
            // 'CO' and 'SI'.
            string strSql = string.Format(@"select a.item_no,a.item_subno,b.item_barcode,d.item_barcode as item_barcode1,b.color_code,b.size_code,c.code_name as color_name,c1.code_name as size_name from t_bd_item_info a
	                                left join t_bd_item_subcode b on a.item_no =b.item_no  
                                     LEFT JOIN t_bd_base_code c on c.code_id=b.color_code and c.type_no='CO'
	                                  LEFT JOIN t_bd_base_code c1 ON c1.code_id=b.size_code AND c1.type_no = 'SI' AND c1.size_group_id = 'SI'
                                     left join t_bd_item_barcode d on a.item_no=d.item_no
where RTRIM(LTRIM(a.item_no)) IN ({0}) 
OR RTRIM(LTRIM(a.item_subno)) IN ({0})  
or RTRIM(LTRIM(d.item_barcode)) IN ({0}) 
OR RTRIM(LTRIM(b.item_barcode)) IN ({0})", whereIn);

            DataTable dt = this._helper.GetData(strSql);
            return dt;
        }

        /// <summary>
        /// 查询组合分解类商品
        /// </summary>
        /// <returns>商品信息表</returns>
        public DataTable GetTransItem()
        {
            // Lists each component of every combine_sta '6' item, with the parent's sale_flag. The
            // inner join drops combination rows whose parent is not a combine_sta '6' item.
            string strSql = string.Format(@"select t_bd_item_combsplit.comb_item_no,t_bd_item_combsplit.item_no AS part_item_no,t_bd_item_info.sale_flag
    FROM t_bd_item_combsplit    
        INNER JOIN  t_bd_item_info  on  t_bd_item_combsplit.comb_item_no = t_bd_item_info.item_no   and t_bd_item_info.combine_sta='6'
  ");
            DataTable dt = this._helper.GetData(strSql);
            return dt;
        }

        /// <summary>
        /// 查询组合分解类商品
        /// </summary>
        /// <returns>商品信息表</returns>
        public DataTable GetCombItem()
        {
            // Lists combine_sta '1' items with their component item_no and item_qty. Because of
            // the left join, such an item with no component rows still appears once, with NULL
            // component columns.
            string strSql = string.Format(@"select 
    t_bd_item_info.item_no as  comb_item_no,t_bd_item_combsplit.item_no,item_qty 
            FROM t_bd_item_info       
        LEFT JOIN t_bd_item_combsplit   on  t_bd_item_combsplit.comb_item_no = t_bd_item_info.item_no   where t_bd_item_info.combine_sta='1'
  ");
            DataTable dt = this._helper.GetData(strSql);
            return dt;
        }

        /// <summary>
        /// 查询子条码执行动作
        /// </summary>
        /// <returns>结果</returns>
        public bool GetSelectItemSubNo()
        {
            // Reads system variable takestock_itemsub for branch '000'. Only the exact text "1"
            // gives true.
            object obj = this._helper.GetSingle("select sys_var_value from t_sys_system where sys_var_id='takestock_itemsub' and branch_no='000'");
            bool status = SISString.TryStr(obj) == "1";
            return status;
        }

        /// <summary>
        /// 根据子编码查询对应的商品号
        /// </summary>
        /// <param name="itemSubNo">商品子编码</param>
        /// <returns>返回商品信息表</returns>
        public DataTable GetItemNoByItemSubNo(string itemSubNo)
        {
            // Returns every item with this item_subno: several rows if the sub-code is shared,
            // none if it is unknown.
            string strSql = string.Format(@"select item_no from t_bd_item_info where item_subno=@item_subno");
            SqlParameter[] para ={  
                                     new SqlParameter("@item_subno",itemSubNo) };
            DataTable dt = this._helper.GetData(strSql, para);
            return dt;
        }

        /// <summary>
        /// 根据条码查询对应的商品号
        /// </summary>
        /// <param name="itemBarCode">商品条码</param>
        /// <returns>返回商品信息表</returns>
        public DataTable GetItemNoByItemBarCode(string itemBarCode)
        {
            // Looks the code up in t_bd_item_subcode only, not in t_bd_item_barcode as GetItemNo
            // also does.
            string strSql = string.Format(@"select item_no from t_bd_item_subcode where item_barcode=@item_barcode");
            SqlParameter[] para ={  
                                     new SqlParameter("@item_barcode",itemBarCode) };
            DataTable dt = this._helper.GetData(strSql, para);
            return dt;
        }

        /// <summary>
        /// 根据分解组合商品查询
        /// </summary>
        /// <param name="itemNo">子商品编码</param>
        /// <param name="branchNo">机构编码</param>
        /// <returns>返回子类商品信息表</returns>
        public DataTable GetMainItem(string itemNo,string branchNo) 
        {
            //查询该机构商品是否存在库存 存在且为零售状态则返回
            string strSql=string.Format(@"select B.item_no,B.item_stock,B.combine_sta,B.status,isnull(C.stock_qty,0) as stock_qty,A.item_no as detailNo from t_bd_item_combsplit A inner join t_bd_item_info B on (A.comb_item_no=B.item_no and B.combine_sta='6' and B.status in ('1','0') and A.item_no='{0}' and B.item_stock='0') left join t_im_branch_stock C on (B.item_no=C.item_no and c.branch_no='{1}') ",EscapeSql(itemNo),EscapeSql(branchNo));
            // Finds the combine_sta '6' parents that contain itemNo as a component, limited to
            // status '1' or '0' and item_stock '0'. Each parent comes with its stock at branchNo,
            // 0 when it has no stock row. detailNo echoes the component code.
            DataTable dt =this._helper.GetData(strSql);
            return dt;
        }

        /// <summary>
        /// 根据商品获取机构价格
        /// </summary>
        /// <param name="branchNo">机构号</param>
        /// <param name="itemNo">商品编码</param>
        /// <returns>返回商品售价</returns>
        public string GetItemPriceOnBranch(string branchNo,string itemNo)
        {
            // Reads only the branch's own sale price row, with no fallback to the item's base sale
            // price.
            string strSql=string.Format(@"select sale_price from t_pc_branch_price where branch_no=@branch_no and item_no=@item_no");
            SqlParameter[] para ={  
                                     new SqlParameter("@branch_no",branchNo),
                                     new SqlParameter("@item_no",itemNo) };
            DataTable dt = this._helper.GetData(strSql, para);
            // Only exactly one row with a non-NULL price returns that price as text. No row,
            // several rows or a NULL price all return "0".
            if (dt.Rows.Count == 1 && dt.Rows[0]["sale_price"] != DBNull.Value)
            {
                return dt.Rows[0]["sale_price"].ToString();
            }
            return "0";
        }

        /// <summary>
        /// 判断单品类型（时价狗或定量狗）
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <returns></returns>
        public object GetItemClsTypeByNo(string itemNo)
        {
            // Resolves the item's class and returns its type_id as a raw scalar. Because of the
            // inner join, an item whose class is missing from t_bd_item_cls returns no value.
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("select b.type_id ")
                .Append("from t_bd_item_info a ")
                .Append("inner join t_bd_item_cls b ")
                .Append("on a.item_clsno = b.item_clsno ")
                .Append("where a.item_no = @item_no");

            return this._helper.GetSingle(sbSQL.ToString(), new SqlParameter("@item_no", itemNo));
        }

        /// <summary>
        /// 逐单过账--判断当前商品和条码是否存在服饰属性子表或称重辅助表
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <param name="itemBarcode">商品条码(服饰为子商品条码,称重为条码)</param>
        /// <returns></returns>
        public object CheckItemExistsByBarcode(string itemNo,string itemBarcode,string typeId)
        {
            string sql = string.Empty;
            // typeId "F" checks the sub-code table and "P" the barcode stock table for the item
            // and barcode pair, returning the count from GetSingle.
            if (typeId == "F")
            {
                sql = string.Format("select count(1) from t_bd_item_subcode where item_no = '{0}' and item_barcode = '{1}'",
                    EscapeSql(itemNo),EscapeSql(itemBarcode));
            }
            else if (typeId == "P")
            {
                sql = string.Format("select count(1) from t_im_barcode_stock where item_no = '{0}' and item_barcode = '{1}'",
                    EscapeSql(itemNo), EscapeSql(itemBarcode));
            }
            else
            {
                // Any other typeId returns the string "0" without a query. Callers therefore get
                // different object types and should compare converted values, not the objects.
                return "0";
            }

            return this._helper.GetSingle(sql);
        }

        /// <summary>
        /// 校验子商品编码是否存在数据库中（除去当前商品（更新时））
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <param name="subcodes">商品子编码集合</param>
        /// <returns></returns>
        public DataTable CheckItemSubcode(string itemNo,List<string> subcodes)
        {
            // A null or empty list returns null rather than an empty table.
            if (subcodes == null || subcodes.Count == 0)
            {
                return null;
            }

            StringBuilder sbSQL = new StringBuilder();
            // Rows of itemNo itself are excluded, so an item being updated does not collide with
            // its own sub-codes. The loop writes every code but the last with a trailing comma.
            sbSQL.AppendFormat("SELECT item_barcode FROM t_bd_item_subcode WHERE item_no <> '{0}' AND item_barcode IN (",EscapeSql(itemNo));
            for (int i = 0; i < subcodes.Count - 1;i++)
            {
                sbSQL.AppendFormat("'{0}',", EscapeSql(subcodes[i]));
            }

            // The last code closes the list: ["X","Y"] gives IN ('X','Y'), and ["X"] skips the
            // loop and gives IN ('X').
            sbSQL.AppendFormat("'{0}')", EscapeSql(subcodes[subcodes.Count - 1]));

            return _helper.GetData(sbSQL.ToString());
        }
        #endregion

        #region 商品综合查询
        /// <summary>
        /// Saves one named condition set. Each condition row of dtCond becomes one insert, and all
        /// rows share one oper_date, which together with cond_name is the key that
        /// getItemMuCondDetail and DelItemMuCond use to find the set again.
        /// </summary>
        public bool SaveItemMuCond(string condName, DataTable dtCond,out string errMsg)
        {
            try
            {
                //创建商品条件记录表
                if (!CreateCondTable(out errMsg))
                {
                    return false;
                }

                string sql = "";
                List<string> listSql = new List<string>();
                // The timestamp is formatted to whole seconds once, before the loop. This matches
                // convert(varchar(19),oper_date,121) in the reading methods, since style 121 gives
                // yyyy-mm-dd hh:mi:ss.mmm and varchar(19) cuts off the milliseconds.
                string operDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string colName, colOper, colValue, colRela;
                foreach (DataRow dr in dtCond.Rows)
                {
                    colName = SISString.TryStr(dr["colName"], "");
                    colOper = SISString.TryStr(dr["colOper"], "");
                    colValue = SISString.TryStr(dr["colValue"], "");
                    colRela = SISString.TryStr(dr["colRela"], "");
                    // dtCond must have colName, colOper, colValue and colRela columns, because
                    // indexing a missing column throws. That throw lands in the catch below. Every
                    // value is escaped and quoted.
                    sql = "insert into t_sys_item_mucond(cond_name,col_name,col_oper,col_value,col_rela,oper_date) \r\n" +
                             "values('" + EscapeSql(condName) + "','" + EscapeSql(colName) + "','" + EscapeSql(colOper) + "','" + EscapeSql(colValue) + "','" + EscapeSql(colRela) + "','" + operDate + "')";
                    listSql.Add(sql);
                }
                // All inserts are passed to ExecuteSqlTran in one list. Any exception goes to the
                // catch and becomes a false return.
                this._helper.ExecuteSqlTran(listSql);
                return true;
            }
            catch(Exception ex)
            {
                // On failure errMsg carries the exception message. On success it holds what
                // CreateCondTable set.
                errMsg=ex.Message;
                return false;
            }
            
        }
        public bool DelItemMuCond(string condName, string oper_date, out string errMsg)
        {
            try
            {
                errMsg = "";
                // oper_date must be text in the 19-character form that getItemMuCond returns,
                // because it is compared with the stored date converted the same way. All rows of
                // that name and time are removed.
                string sql = "delete from t_sys_item_mucond where cond_name='" + EscapeSql(condName) + "' and convert(varchar(19),oper_date,121) = '"+EscapeSql(oper_date)+"'";
                this._helper.ExecuteSql(sql);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 增加表
        /// </summary>
        /// <returns></returns>
        public bool CreateCondTable(out string errMsg)
        {
            try
            {
                errMsg = "";
                // The table is created only if sysobjects has no user table of that name, so
                // repeated calls do nothing. The identity flow_id records insertion order, which
                // getItemMuCondDetail uses to return conditions in the order they were saved.
                string sql = "if not exists(select 1 from sysobjects where name='t_sys_item_mucond' and type='U')\r\n"+
                                  "create table t_sys_item_mucond(flow_id numeric(16,0) identity,cond_name varchar(100) null,col_name varchar(30) null,"+ 
                                  "col_oper varchar(20) null,col_value varchar(255) null,col_rela varchar(10) null,oper_date datetime null,primary key(flow_id))";
                this._helper.ExecuteSql(sql);
                return true;
            }
            catch (Exception ex)
            {
                errMsg=ex.Message;
                return false;
            }            
        }
        /// <summary>
        /// Returns null when the table cannot be created or any query fails, since every exception
        /// is caught.
        /// </summary>
        public DataTable getItemMuCond()
        {
            try
            {
                string errMsg = "";
                if (!CreateCondTable(out errMsg))
                {
                    return null;
                }
                // Each saved set appears once as name plus second-precision time text. The
                // yyyy-mm-dd form sorts chronologically as text, so the newest sets come first.
                string sql = "select distinct cond_name,convert(varchar(19),oper_date,121) as oper_date from t_sys_item_mucond order by oper_date desc";
                return this._helper.GetData(sql);
            }
            catch (Exception)
            {
                return null;    
            }
        }
        public DataTable getItemMuCondDetail(string cond_name,string oper_date,out string errMsg)
        {
            try
            {
                errMsg = "";
                // The column aliases match the names SaveItemMuCond reads from dtCond, so the
                // returned table can be saved again. The conditions come back in flow_id order.
                string sql = "select col_name as colName,col_oper as colOper,col_value as colValue,col_rela as colRela from t_sys_item_mucond where cond_name='" + EscapeSql(cond_name) + "' and convert(varchar(19),oper_date,121) ='" + EscapeSql(oper_date) + "' order by flow_id asc";
                return this._helper.GetData(sql);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value stays inside one T-SQL string literal: a'b
            // becomes a''b. Null passes through as null. % and _ are left alone, so they keep
            // their wildcard meaning in LIKE patterns.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
