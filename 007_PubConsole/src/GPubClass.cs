/*
 * Static helpers shared by the console's forms: fixed code-to-label lists for combo boxes and
 * their reverse lookups, database-backed lists, tab-separated text and Excel export and import of
 * DataTables, item-number resolution with a chooser dialog, greedy splitting of a payment across
 * gift certificates, and product-id switches. GetComboTableData is the single source of the fixed
 * lists, and GetComboDisplayValue, GetComboHashTable and GetTabelName all build on it. Every list,
 * fixed or queried, is a two-column DataTable whose columns are named colName and colName +
 * "_name". GetHelper and GetParam read the same SpContext parameter objects chosen by
 * InterfaceFlag, and both fall back to a fresh DBHelper or an empty string when that object is
 * null. IsSingle, the proxy settings and ListLimitGift are static, so one setting applies to every
 * caller in the process.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System;
using System.Data.OleDb;


namespace PubConsole
{
    /// <summary>
    /// 全局公用类
    /// </summary>
    public static class GPubClass
    {
        /// <summary>
        /// 获取一个套餐下拉的数据列表。
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="colName">字段名</param>
        /// <returns></returns>
        public static DataTable GetComboTableData(string tableName, string colName)
        {
            // Builds a fresh table on every call, with column 0 holding the stored code and column
            // 1 holding the label shown to users, both typed as string. A table or column name not
            // listed below, or one that differs only in case, falls through and returns the empty
            // two-column table rather than null. Callers can therefore bind the result without a
            // null check.
            DataTable dtCombo = new DataTable();
            dtCombo.Columns.Add(colName);
            // Derived column name: for colName status the columns are status and status_name.
            // GetComboTableDataHq uses the same naming, so both kinds of list have identical
            // column names.
            dtCombo.Columns.Add(colName + "_name");
            // Each case tests colName against its own literals in separate if blocks. A string
            // equals at most one literal, so at most one block fills the table. A known table with
            // an unknown column still returns the empty table.
            switch (tableName)
            {
                #region 基础信息
                case "t_bd_item_info":
                    // status is listed here and again under t_pub_gift_certificate with different
                    // codes and labels, so the table name must always travel with the column name.
                    if (colName == "status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0","新品"});
                        dtCombo.Rows.Add(new Object[] { "1", "正常" });
                        dtCombo.Rows.Add(new Object[] { "2", "淘汰" });
                    }
                    if (colName == "combine_sta")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "普通商品" });
                        dtCombo.Rows.Add(new Object[] { "1", "捆绑商品" });
                        dtCombo.Rows.Add(new Object[] { "2", "制单拆分" });
                        dtCombo.Rows.Add(new Object[] { "3", "制单组合" });
                    }
                    if (colName == "code_order")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "款号+花色+尺码" });
                        dtCombo.Rows.Add(new Object[] { "1", "款号+尺码+花色" });
                        dtCombo.Rows.Add(new Object[] { "2", "款号+尺码" });
                    }
                    if (colName == "season_no")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "春" });
                        dtCombo.Rows.Add(new Object[] { "1", "夏" });
                        dtCombo.Rows.Add(new Object[] { "2", "秋" });
                        dtCombo.Rows.Add(new Object[] { "3", "冬" });
                    }
                    if (colName == "unit_no")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "件" });
                        dtCombo.Rows.Add(new Object[] { "1", "双" });
                        dtCombo.Rows.Add(new Object[] { "2", "套" });
                        dtCombo.Rows.Add(new Object[] { "3", "条" });
                        dtCombo.Rows.Add(new Object[] { "4", "顶" });
                    }
                    if (colName == "dpfm_type")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "按比率" });
                        dtCombo.Rows.Add(new Object[] { "1", "按金额" });
                    }
                    if (colName == "item_stock")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "是" });
                        dtCombo.Rows.Add(new Object[] { "1", "否" });
                    }
                    break;
                case "t_bd_supcust_info":
                    if (colName == "sale_way")
                    {
                        dtCombo.Rows.Add(new Object[] { "A", "购销" });
                        dtCombo.Rows.Add(new Object[] { "B", "代销" });
                        dtCombo.Rows.Add(new Object[] { "C", "联营" });
                        dtCombo.Rows.Add(new Object[] { "D", "租赁" });
                    }
                    break;
                #endregion
                #region 进销存
                case "t_pm_sheet_master":
                    if (colName == "order_status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "1", "部分处理" });
                        dtCombo.Rows.Add(new Object[] { "2", "已处理" });
                    }
                    break;
                case "t_im_sheet_master":
                    if (colName == "order_status")
                    {
                        // Besides 0 and 1, the literal text "NULL" and a single space are keys
                        // here, so four distinct stored values all read 未处理. The lookup helpers
                        // trim both sides, so an empty or all-blank value matches the " " row,
                        // because "".Trim() equals " ".Trim().
                        dtCombo.Rows.Add(new Object[] { "NULL", "未处理" });
                        dtCombo.Rows.Add(new Object[] { " ", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "0", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "1", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "2", "已处理" });
                        dtCombo.Rows.Add(new Object[] { "3", "已终止" });
                    }
                    if (colName == "other_appr_flag")
                    {
                        // Only the codes listed map to labels. Any other stored code, such as 2,
                        // resolves to an empty string through GetComboDisplayValue.
                        dtCombo.Rows.Add(new Object[] { "NULL", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "0", "未处理" });
                        dtCombo.Rows.Add(new Object[] { "1", "已同意" });
                        dtCombo.Rows.Add(new Object[] { "4", "不同意" });
                    }
                    break;
                case "t_im_check_init":
                    if (colName == "oper_range")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "全场盘点" });
                        dtCombo.Rows.Add(new Object[] { "1", "单品盘点" });
                        dtCombo.Rows.Add(new Object[] { "2", "类别盘点" });
                        dtCombo.Rows.Add(new Object[] { "3", "品牌盘点" });
                    }
                    break;
                case "t_im_sheet_detail":
                    if (colName == "db_no")
                    {
                        dtCombo.Rows.Add(new Object[] { "+", "入库" });
                        dtCombo.Rows.Add(new Object[] { "-", "出库" });
                    }
                    if (colName == "db_no_search")
                    {
                        // The search variant puts an extra "%" entry labelled 全部 first, ahead of
                        // the same two direction codes used by db_no.
                        dtCombo.Rows.Add(new Object[] { "%", "全部" });
                        dtCombo.Rows.Add(new Object[] { "+", "入库" });
                        dtCombo.Rows.Add(new Object[] { "-", "出库" });
                    }
                    break;
                #endregion
                #region 交易支付
                case "t_rm_saleflow":
                    if (colName == "sell_way")
                    {
                        dtCombo.Rows.Add(new Object[] { "A", "销售" });
                        dtCombo.Rows.Add(new Object[] { "B", "退货" });
                        dtCombo.Rows.Add(new Object[] { "C", "赠送" });
                    }
                    break;
                case "t_rm_payflow":
                    if (colName == "pay_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "交易收款" });
                        dtCombo.Rows.Add(new Object[] { "1", "非交易收款" });
                    }
                    break;
                #endregion
                #region 会员
                case "t_rm_vip_type":
                    if (colName == "sale_way")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "折扣" });
                        dtCombo.Rows.Add(new Object[] { "1", "会员价" });
                    }
                    if (colName == "acc_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "是" });
                        dtCombo.Rows.Add(new Object[] { "1", "否" });
                    }
                    if (colName == "saving_flag")
                    {
                        // The codes here run 1 = 是 and 0 = 否, the reverse of acc_flag just above
                        // and of item_stock, where 0 is 是. Copying a yes/no block between columns
                        // must keep each column's own coding.
                        dtCombo.Rows.Add(new Object[] { "1", "是" });
                        dtCombo.Rows.Add(new Object[] { "0", "否" });
                    }
                    break;
                case "t_rm_vip_info":
                    if (colName == "card_status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "正常" });
                        dtCombo.Rows.Add(new Object[] { "1", "无效" });
                        dtCombo.Rows.Add(new Object[] { "2", "挂失" });
                        dtCombo.Rows.Add(new Object[] { "3", "作废" });
                        dtCombo.Rows.Add(new Object[] { "4", "黑名单" });
                    }
                    if (colName == "bth_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "公历" });
                        dtCombo.Rows.Add(new Object[] { "1", "农历" });
                    }
                    if (colName == "marriage")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "未婚" });
                        dtCombo.Rows.Add(new Object[] { "1", "已婚" });
                    }
                    if (colName == "salary_level")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "保密" });
                        dtCombo.Rows.Add(new Object[] { "1", "1000以下" });
                        dtCombo.Rows.Add(new Object[] { "2", "1000-3000" });
                        dtCombo.Rows.Add(new Object[] { "3", "3000-5000" });
                        dtCombo.Rows.Add(new Object[] { "4", "5000-8000" });
                        dtCombo.Rows.Add(new Object[] { "5", "8000-10000" });
                        dtCombo.Rows.Add(new Object[] { "6", "10000-20000" });
                        dtCombo.Rows.Add(new Object[] { "7", "20000以上" });
                    }
                    if (colName == "blood_type")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "A型" });
                        dtCombo.Rows.Add(new Object[] { "1", "B型" });
                        dtCombo.Rows.Add(new Object[] { "2", "AB型" });
                        dtCombo.Rows.Add(new Object[] { "3", "O型" });
                    }
                    break;
                #endregion
                case "t_sys_operator":
                    if (colName == "oper_status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "无效" });
                        dtCombo.Rows.Add(new Object[] { "1", "正常" });
                        // "?" is a literal key. It matches only a stored value that is exactly a
                        // question mark after trimming, not arbitrary other codes.
                        dtCombo.Rows.Add(new Object[] { "?", "其他" });
                    }
                    break;
                #region 礼券
                case "t_pub_gift_certificate":
                    if (colName == "status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "搁置" });
                        dtCombo.Rows.Add(new Object[] { "1", "可用" });
                        dtCombo.Rows.Add(new Object[] { "2", "已用" });
                        dtCombo.Rows.Add(new Object[] { "3", "不可用" });
                        dtCombo.Rows.Add(new Object[] { "4", "作废" });
                        dtCombo.Rows.Add(new Object[] { "5", "已过期" });
                    }
                    break;
                case "system":
                    if (colName == "approve_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "未审核" });
                        dtCombo.Rows.Add(new Object[] { "1", "已审核" });
                        dtCombo.Rows.Add(new Object[] { "2", "已终止" });
                    }
                    if (colName == "pos_dct_max")
                    {
                        // Keys are decimal-looking strings that the lookup helpers compare as
                        // text, so a stored 1 does not match "1.0" and 0.10 does not match "0.1".
                        // The 0.05 label ends in a space, which GetComboDisplayValue trims away
                        // but a bound table keeps.
                        dtCombo.Rows.Add(new Object[] { "0", "实款实收(默认)" });
                        dtCombo.Rows.Add(new Object[] { "0.1", "抹掉角以下的金额" });
                        dtCombo.Rows.Add(new Object[] { "1.0", "抹掉元以下的金额" });
                        dtCombo.Rows.Add(new Object[] { "0.05", "角以下的金额四舍五入 " });
                        dtCombo.Rows.Add(new Object[] { "0.5", "元以下的金额四舍五入" });
                    }

                    // gift_type and gift_type_flag share one list, the only block in this method
                    // that answers to two column names.
                    if (colName == "gift_type" || colName == "gift_type_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "代金券" });
                        dtCombo.Rows.Add(new Object[] { "1", "折扣券" });
                    }
                    if (colName == "type_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "通用券" });
                        dtCombo.Rows.Add(new Object[] { "1", "品类券" });
                        dtCombo.Rows.Add(new Object[] { "2", "品牌券" });
                        dtCombo.Rows.Add(new Object[] { "3", "单品券" });
                        dtCombo.Rows.Add(new Object[] { "4", "计次项目" });
                    }

                    break;
                case "t_bd_supcust_cls":

                    if (colName == "use_way")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "类别" });
                        dtCombo.Rows.Add(new Object[] { "1", "品牌" });
                    }

                    break;

                case "about_sh":
                    if (colName == "del_time")
                    {
                        // GetTabelName maps del_time, del_flag, del_day_one and del_subno_flag to
                        // "about_sh", so lookups that start from a bare column name reach these
                        // lists. delivery_flag and order_status here are not in that mapping and
                        // need the table name passed explicitly.
                        dtCombo.Rows.Add(new Object[] { "m", "早" });
                        dtCombo.Rows.Add(new Object[] { "a", "中" });
                        dtCombo.Rows.Add(new Object[] { "n", "晚" });
                    }
                    if (colName == "del_subno_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "否" });
                        dtCombo.Rows.Add(new Object[] { "1", "是" });
                    }
                    if (colName == "delivery_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "1", "待上户" });
                        dtCombo.Rows.Add(new Object[] { "2", "已上户" });
                    }
                    if (colName == "del_flag")
                    {
                        dtCombo.Rows.Add(new Object[] { "1", "按星期配送" });
                        dtCombo.Rows.Add(new Object[] { "2", "按单双日配送" });
                    }
                    if (colName == "del_day_one")
                    {
                        dtCombo.Rows.Add(new Object[] { "1", "单日" });
                        dtCombo.Rows.Add(new Object[] { "2", "双日" });
                    }
                    if (colName == "order_status")
                    {
                        dtCombo.Rows.Add(new Object[] { "0", "正常" });
                        dtCombo.Rows.Add(new Object[] { "2", "终止" });
                    }
                    break;
                case "prom_jf_flag":
                    if (colName == "notacc_flag")
                    {
                        // Code 0 has an empty label, so GetComboDisplayValue returns the same
                        // empty string for 0 as for an unknown code.
                        dtCombo.Rows.Add(new Object[] { "0", "" });
                        dtCombo.Rows.Add(new Object[] { "1", "√" });
                    }
                    break;
                #endregion
                // Unknown table names end here, and the table still has its two columns and no
                // rows.
                default:
                    break;
            }
            return dtCombo;
        }


        /// <summary>
        /// 获取一个套餐下拉的数据列表。
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="colName">字段名</param>
        /// <returns></returns>
        public static DataTable GetComboTableDataHq(string tableName, string colName,InterfaceFlag iFlag)
        {
            // Database-backed counterpart of GetComboTableData. It starts from the same empty
            // two-column shape, takes the DBHelper for iFlag from GetHelper, and replaces or fills
            // the table by query for the listed table names. If TestConnect fails, the empty
            // shaped table is returned at once, so callers get no rows instead of a query error.
            // Unlisted table names also return it empty.
            SpContext spCon = SpContext.GetMcContext();

            DBHelper dbHelper = GetHelper(spCon, iFlag);

            string strSql = string.Empty;
            DataTable dt = new DataTable();
            dt.Columns.Add(colName);
            dt.Columns.Add(colName + "_name");
            if (!dbHelper.TestConnect())
            {
                return dt;
            }
            switch (tableName)
            {
                #region 促销条件
                case "t_pub_gift_type":
                    // Each plain query renames its key and label columns through QuoteAlias, so
                    // the result has the same column names as the empty table it replaces. For
                    // example, colName gift_type gives select gift_type_id as
                    // [gift_type],gift_type_name as [gift_type_name].
                    strSql = "select gift_type_id as " + QuoteAlias(colName) + ",gift_type_name as " + QuoteAlias(colName + "_name") + "  from t_pub_gift_type";
                    dt = dbHelper.GetData(strSql);
                    break;
                case "t_bd_branch_info":
                    strSql = "select branch_no as " + QuoteAlias(colName) + ",branch_name as " + QuoteAlias(colName + "_name") + "  from t_bd_branch_info";
                    dt = dbHelper.GetData(strSql);
                    break;
                case "t_sys_operator":
                    strSql = "select oper_id as " + QuoteAlias(colName) + ",oper_name as " + QuoteAlias(colName + "_name") + "  from t_sys_operator";
                    dt = dbHelper.GetData(strSql);
                    break;
                case "prom_vip_type":
                    // Unlike the other cases, the query result is not returned directly. Five
                    // fixed choices are added to the prebuilt table first, and the vip type rows
                    // are then read by position, so column order in this select matters more than
                    // the names.
                    strSql = "select type_id ,type_name from t_rm_vip_type";
                    DataTable dtTemp0 = dbHelper.GetData(strSql);
                    dt.Rows.Add(new Object[] { "ALL", "不限" });
                    dt.Rows.Add(new Object[] { "无", "无" });
                    dt.Rows.Add(new Object[] { "Y", "所有会员" });
                    dt.Rows.Add(new Object[] { "N", "非会员" });
                    dt.Rows.Add(new Object[] { "M", "多等级" });
                    foreach (DataRow rowTemp in dtTemp0.Rows)
                    {
                        // Type rows follow the five fixed choices in query order, with both fields
                        // passed through SISString.Str2Str. An empty vip type table leaves just
                        // the fixed five.
                        dt.Rows.Add(new Object[] { SISString.Str2Str(rowTemp[0].ToString()), SISString.Str2Str(rowTemp[1].ToString()) });
                    }
                    break;
                case "t_pub_plan_rule":
                    // Each rule number is prefixed with ^ by string concatenation inside the SQL,
                    // so rule 01 is keyed as ^01. Callers matching these keys must include the
                    // prefix, and distinct drops repeated key/label pairs.
                    strSql = "select distinct '^' + rule_no as " + QuoteAlias(colName) + ",rule_describe as " + QuoteAlias(colName + "_name") + "  from t_pub_plan_rule";
                    dt = dbHelper.GetData(strSql);

                    // v_prom_spec is read only if DbObjectExists reports it with type V, so a
                    // database without the view yields just the rule rows. The view's first two
                    // columns, whatever their names, are appended trimmed to the two-column rule
                    // table.
                    if (dbHelper.DbObjectExists("v_prom_spec", "V"))
                    {
                        strSql = "select * from v_prom_spec";
                        DataTable dt1 = dbHelper.GetData(strSql);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt1.Rows)
                            {
                                dt.Rows.Add(new Object[] { row[0].ToString().Trim(), row[1].ToString().Trim() });
                            }
                        }
                    }
                    break;
                case "t_pub_gift_class":
                    strSql = "select gift_class_id as " + QuoteAlias(colName) + ",gift_class_name as " + QuoteAlias(colName + "_name") + "  from t_pub_gift_class";
                    dt = dbHelper.GetData(strSql);
                    break;
                #endregion
                default:
                    break;
            }
            return dt;
        }

        /// <summary>
        /// 将列别名转为带方括号的标识符。
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        private static string QuoteAlias(string alias)
        {
            // Wraps the alias in square brackets and doubles every closing bracket so it cannot
            // end the identifier early. For example, a]b becomes [a]]b], and null becomes []. Only
            // aliases are quoted here, because the table names in the queries are fixed literals.
            return "[" + (alias ?? string.Empty).Replace("]", "]]") + "]";
        }

        #region 获取卡状态
        /// <summary>
        /// 获取卡状态参数。
        /// </summary>
        /// <param name="flag">状态标记</param>
        /// <returns></returns>
        public static string GetCardStatusByFlag(string flag)
        {
            string strStatus = "";
            // Maps a card status code to its label. Codes 0 to 4 correspond to the card_status
            // list in GetComboTableData, though code 1 reads 失效 here and 无效 there. Any other
            // value, including null (which a string switch sends to default), yields 其他.
            switch (flag)
            {
                case "0":
                    strStatus = "正常";
                    break;

                case "1":
                    strStatus = "失效";
                    break;

                case "2":
                    strStatus = "挂失";
                    break;

                case "3":
                    strStatus = "作废";
                    break;

                case "4":
                    strStatus = "黑名单";
                    break;

                default:
                    strStatus = "其他";
                    break;
            }
            return strStatus;
        }

        #endregion

        /// <summary>
        /// 以键值对的方式返回指定列的下拉选项值显示值。
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="colName"></param>
        /// <param name="colValue"></param>
        /// <returns></returns>
        public static string GetComboDisplayValue(string tableName, string colName, string colValue)
        {
            // Looks the code up in the fixed list for the table and column and returns the trimmed
            // label. It returns an empty string when the list is empty or has no match. colValue
            // must not be null, since Trim is called on it. The list is rebuilt on every call; the
            // DataTable overload below takes a prebuilt one.
            DataTable dtCombo = GetComboTableData(tableName, colName);
            string strReturn = string.Empty;
            foreach (DataRow row in dtCombo.Rows)
            {
                // Both sides are trimmed before an ordinal compare, so stored " 2 " matches key
                // "2" but "02" does not. The first matching row wins.
                if (row[0].ToString().Trim() == colValue.Trim())
                {
                    strReturn = row[1].ToString().Trim();
                    break;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// 以键值对的方式返回指定列的下拉选项值显示值。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colValue"></param>
        /// <returns></returns>
        public static string GetComboDisplayValue(DataTable dt, string colValue)
        {
            // Same scan as the overload above, over any table whose column 0 is the code and
            // column 1 the label, such as one from GetComboTableDataHq. An empty table yields an
            // empty string, and colValue must not be null.
            string strReturn = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                if (row[0].ToString().Trim() == colValue.Trim())
                {
                    strReturn = row[1].ToString().Trim();
                    break;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// 以键值对的方式返回指定列的下拉选项值显示值。
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        public static Hashtable GetComboHashTable(string tableName, string colName)
        {
            // Returns the fixed list as a Hashtable from trimmed code to trimmed label. The
            // Hashtable is empty for unknown table or column names.
            Hashtable htReturn = new Hashtable();
            DataTable dtCombo = GetComboTableData(tableName, colName);
            foreach (DataRow row in dtCombo.Rows)
            {
                // Hashtable.Add throws on a duplicate key, so every fixed list must keep its codes
                // distinct after trimming. The t_im_sheet_master order_status list passes because
                // " " trims to an empty string, which equals no other code there.
                htReturn.Add(row[0].ToString().Trim(), row[1].ToString().Trim());
            }
            return htReturn;
        }

        #region 表格数据数据导出
        public static void DataTableExport(string fileName, DataTable dt)
        {
            // Asks for a target file in a save dialog preset to fileName with the .txt filter,
            // writes dt through SetTxtData and reports success. Only data rows are written; column
            // names are not.
            string saveFileName = "";
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.DefaultExt = "txt";
            saveDialog.Filter = "文本文件|*.txt";
            saveDialog.FileName = fileName;
            saveDialog.ShowDialog();
            saveFileName = saveDialog.FileName;
            // The dialog result is not read. Instead, the chosen name must contain a colon, as a
            // full path with a drive letter does. An unchanged bare default name, such as the one
            // left after cancelling, ends the export without a message.
            if (saveFileName.IndexOf(":") < 0) return;
            SetTxtData(dt, saveFileName);
            MsgBox.Show("导出成功!");
        }

        public static bool SetXlsData(DataTable dt, string saveFileName)
        {
            // Writes dt to a new Excel workbook through COM automation and saves it as xlExcel8
            // under saveFileName. The application object is created from a COM class id, so Excel
            // must be installed on the machine. The sheet is filled with one COM call per cell.
            Microsoft.Office.Interop.Excel.Application excelApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            if (excelApp == null)
            {
                MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                return false;
            }

            Microsoft.Office.Interop.Excel.Workbooks workbooks = null;
            Microsoft.Office.Interop.Excel.Workbook workbook1 = null;
            Microsoft.Office.Interop.Excel.Worksheet worksheet1 = null;
            try
            {
            workbooks = excelApp.Workbooks;
            workbook1 = workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
            // Worksheet and cell indexes in the Excel object model start at 1, so the first sheet
            // is Worksheets[1] and table column i goes to sheet column i + 1.
            worksheet1 = (Microsoft.Office.Interop.Excel.Worksheet)workbook1.Worksheets[1];//取得sheet1


            //写入标题
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Row 1 holds the column names, and data row r is written to sheet row r + 2.
                worksheet1.Cells[1, i + 1] = dt.Columns[i].ColumnName;
            }
            //写入数值
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // For string columns the cell gets the text number format @ before the value
                    // is written, so values like 00123 stay text instead of being converted to
                    // numbers. Other column types are left to Excel's own conversion.
                    if (dt.Columns[i].DataType == typeof(string))
                    {
                        Microsoft.Office.Interop.Excel.Range range = worksheet1.get_Range(worksheet1.Cells[r + 2, i + 1], worksheet1.Cells[r + 2, i + 1]);
                        range.NumberFormatLocal = "@";
                    }
                    // Every value is written as its ToString text, so DBNull becomes an empty
                    // cell, and numbers and dates take the current culture's formatting.
                    worksheet1.Cells[r + 2, i + 1] = dt.Rows[r][i].ToString();
                }
                // DoEvents after each row lets the message loop run, so the form keeps repainting
                // during a long export. It also lets other UI events run in the middle of the
                // export.
                Application.DoEvents();
            }
            worksheet1.Columns.EntireColumn.AutoFit();//列宽自适应
            // An empty saveFileName fills the workbook but skips saving, and the workbook is
            // discarded when Excel quits below.
            if (saveFileName != "")
            {
                try
                {
                    // Marking the workbook as saved lets Quit in the finally block close it
                    // without a save prompt.
                    workbook1.Saved = true;
                    workbook1.SaveAs(saveFileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("导出文件时出错,文件可能正被打开！\n" + ex.Message);
                }
            }
            }
            finally
            {
                // Cleanup runs whether or not filling or saving threw. Excel is told to quit, each
                // COM wrapper is released from the worksheet outward to the application, and a
                // forced collection finalises any remaining wrappers so the Excel process can
                // exit.
                if (workbook1 != null) workbook1.Saved = true;
                //关闭此流程
                excelApp.Quit();
                if (worksheet1 != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet1);
                if (workbook1 != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook1);
                if (workbooks != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
                System.GC.Collect();//垃圾回收
            }
            return true;
        }

        public static bool SetTxtData(DataTable dt, string saveFileName)
        {
            // Opening with OpenOrCreate and closing at once guarantees the file exists, because
            // FileMode.Truncate on the next line throws if it is missing. Together the two opens
            // empty an existing file or create a new empty one.
            FileStream nfs = new FileStream(saveFileName, FileMode.OpenOrCreate, FileAccess.Write);
            nfs.Close();
            FileStream fs = new FileStream(saveFileName, FileMode.Truncate, FileAccess.Write);

            // StreamWriter uses its default UTF-8 encoding, which GetTextData's StreamReader also
            // reads by default.
            StreamWriter sw = new StreamWriter(fs);
            string strData = string.Empty;
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                strData = string.Empty;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Every cell, the last included, is followed by a tab, so a row (A, 1) is
                    // written as A\t1\t, and DBNull becomes an empty field.
                    strData += dt.Rows[r][i].ToString() + "\t";
                }
                // With at least one column the line is never empty, so this test skips rows only
                // when the table has no columns.
                if (!string.IsNullOrEmpty(strData))
                {
                    sw.WriteLine(strData);
                }
            }
            sw.Flush();
            sw.Close();
            fs.Close();
            return true;
        }
        #endregion

        #region 指定表数据导入
        public static DataTable DataTableImport(DataTable importDt)
        {
            // Lets the user pick a .txt file and loads it through GetTextData. It returns null
            // when the dialog is not confirmed with OK; otherwise it returns the passed table with
            // rows added.
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "文本文件|*.txt";
            openDialog.FilterIndex = 0;
            openDialog.RestoreDirectory = true;
            openDialog.Title = "请选择要导入的文件";
            if (openDialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return GetTextData(importDt, openDialog.FileName);
        }

        public static DataTable GetTextData(DataTable importDt, string fileName)
        {
            // Reads fileName line by line as tab-separated fields and appends one row to importDt
            // for each line with enough fields, converting each field by its column's DataType.
            // Existing rows are kept, so importing the same file twice adds its rows twice. The
            // same table instance is returned.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (StreamReader sWriter = new StreamReader(fs))
            {
            string strData = string.Empty;
            while ((strData = sWriter.ReadLine()) != null)
            {
                // A trailing tab written by SetTxtData gives one extra empty field: A\t1\t splits
                // into A, 1 and an empty string.
                Object[] objData = strData.Split('\t');

                // Lines with fewer fields than the table has columns are skipped without notice; a
                // blank line splits into one field, so it is skipped unless the table has a single
                // column. Surplus fields are ignored, and fields match columns by position only.
                if (importDt.Columns.Count <= objData.Length)
                {
                    Object[] objColData = new Object[importDt.Columns.Count];
                    for (int col = 0; col < importDt.Columns.Count; col++)
                    {
                        if (importDt.Columns[col].DataType == typeof(DateTime))
                        {
                            // DateTime, decimal, int, short and long columns go through the
                            // matching SISString Try helper. The date text is trimmed first, while
                            // numeric fields are passed untrimmed.
                            objColData[col] = SISString.TryDateTime(objData[col].ToString().Trim());
                        }
                        else if (importDt.Columns[col].DataType == typeof(decimal))
                        {
                            objColData[col] = SISString.TryDec(objData[col]);
                        }
                        else if (importDt.Columns[col].DataType == typeof(int))
                        {
                            objColData[col] = SISString.TryInt(objData[col]);
                        }
                        else if (importDt.Columns[col].DataType == typeof(short))
                        {
                            objColData[col] = SISString.TryShort(objData[col]);
                        }
                        else if (importDt.Columns[col].DataType == typeof(long))
                        {
                            objColData[col] = SISString.TryLong(objData[col]);
                        }
                        else
                        {
                            // All other column types, string among them, receive the raw untrimmed
                            // field text.
                            objColData[col] = objData[col];
                        }
                    }
                    importDt.Rows.Add(objColData);
                }
            }
            sWriter.Close();
            fs.Close();
            }
            return importDt;
        }

        public static DataTable GetXlsData(string filepath)
        {
            // Reads an .xls file through the Jet OLE DB 4.0 provider, which is available only to
            // 32-bit processes. HDR=YES takes the first sheet row as column names, and IMEX=1
            // reads mixed-type columns as text.
            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filepath + ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1;\"";
            OleDbConnection objConn = new OleDbConnection(strConn);
            // Only a sheet literally named Sheet1 is read; a workbook without such a sheet makes
            // Fill throw.
            string strCmd = "SELECT * FROM [Sheet1$]";
            objConn.Open();
            DataSet myDataSet = new DataSet();
            try
            {
                OleDbDataAdapter myCommand = new OleDbDataAdapter(strCmd, objConn);
                myCommand.Fill(myDataSet, "[Sheet1$]");
            }
            finally
            {
                // The connection is closed even if Fill throws. If Open itself throws, nothing has
                // been opened.
                objConn.Close();
            }
            // Fill creates a single table in the new DataSet, so Tables[0] holds the sheet data.
            return myDataSet.Tables[0];
        }
        #endregion

        public static t_bd_item_info_select GetItemWhereModel()
        {
            // Returns an item query model with every filter switched off: select type NONE, no
            // where clause, no top limit and empty data-grant strings, so callers set only the
            // parts they need.
            t_bd_item_info_select modelItem = new t_bd_item_info_select();
            modelItem.SelectType = ItemSelectType.NONE;
            modelItem.StrSelect = string.Empty;
            modelItem.IsSelectWhere = false;
            modelItem.StrWhere = string.Empty;
            modelItem.IsSelectTop = false;
            modelItem.DataGrantType = string.Empty;
            modelItem.ItemBrandDataGrant = string.Empty;
            modelItem.ItemClsDataGrant = string.Empty;
            return modelItem;
        }

        /// <summary>
        /// 获取DBHelper.
        /// </summary>
        /// <param name="spCon"></param>
        /// <param name="iFlag"></param>
        /// <returns></returns>
        public static DBHelper GetHelper(SpContext spCon, InterfaceFlag iFlag)
        {
            // Returns the DBHelper held by the SpContext parameter object that matches iFlag; a
            // branch is taken only when that object is not null and the flag matches. Otherwise,
            // for example iFlag Prom with SParam null, a new default-constructed DBHelper is
            // returned, never null.
            DBHelper dbHelper = new DBHelper();
            if (spCon.SParam != null && iFlag == InterfaceFlag.Prom)
            {
                dbHelper = spCon.SParam.dbHelper;
            }
            else if (spCon.SGiftParam != null && iFlag == InterfaceFlag.GIft)
            {
                dbHelper = spCon.SGiftParam.dbHelper;
            }
            else if (spCon.SPicParam != null && iFlag == InterfaceFlag.Pic)
            {
                dbHelper = spCon.SPicParam.dbHelper;
            }
            else if (spCon.SRecoParam != null && iFlag == InterfaceFlag.Reco)
            {
                dbHelper = spCon.SRecoParam.dbHelper;
            }
            else if (spCon.SInvoiceParm != null && iFlag == InterfaceFlag.Invoice)
            {
                dbHelper = spCon.SInvoiceParm.dbHelper;
            }
            return dbHelper;
        }

        /// <summary>
        /// 获取常用参数.
        /// </summary>
        /// <param name="spCon"></param>
        /// <param name="eStr"></param>
        /// <param name="iFlag"></param>
        /// <returns></returns>
        public static string GetParam(SpContext spCon, StrFlag eStr, InterfaceFlag iFlag)
        {
            // Reads one named setting from the SpContext parameter object chosen by iFlag, with
            // the same not-null-and-flag test as GetHelper. All five branches map the same StrFlag
            // values to identically named properties (ItemStatus reads ItemStatusSQL), so a new
            // setting must be added to every branch. An unmatched flag, a null parameter object or
            // an unlisted StrFlag returns an empty string.
            string strParam = string.Empty;
            if (spCon.SParam != null && iFlag == InterfaceFlag.Prom)
            {
                switch (eStr)
                {
                    case StrFlag.ItemStatus:
                        strParam = spCon.SParam.ItemStatusSQL;
                        break;

                    case StrFlag.OperID:
                        strParam = spCon.SParam.OperId;
                        break;

                    case StrFlag.Branch:
                        strParam = spCon.SParam.BranchNo;
                        break;

                    case StrFlag.Stock:
                        strParam = spCon.SParam.StockNo;
                        break;

                    case StrFlag.zbBranch:
                        strParam = spCon.SParam.zbBranchNo;
                        break;

                    case StrFlag.Product:
                        strParam = spCon.SParam.ProductId;
                        break;

                    case StrFlag.DataGrantType:
                        strParam = spCon.SParam.DataGrantType;
                        break;

                    case StrFlag.ItemBrandDataGrant:
                        strParam = spCon.SParam.ItemBrandDataGrant;
                        break;

                    case StrFlag.ItemClsDataGrant:
                        strParam = spCon.SParam.ItemClsDataGrant;
                        break;

                    case StrFlag.DateFormat:
                        strParam = spCon.SParam.DateFormat;
                        break;

                    case StrFlag.DateTimeFormat:
                        strParam = spCon.SParam.DateTimeFormat;
                        break;

                    case StrFlag.NumberFormat:
                        strParam = spCon.SParam.NumberFormat;
                        break;

                    case StrFlag.PriceFormat:
                        strParam = spCon.SParam.PriceFormat;
                        break;

                    case StrFlag.AmountFormat:
                        strParam = spCon.SParam.AmountFormat;
                        break;

                    case StrFlag.RateFormat:
                        strParam = spCon.SParam.RateFormat;
                        break;

                    case StrFlag.PriceRight:
                        strParam = spCon.SParam.PriceRight;
                        break;

                    case StrFlag.Oper_GrantBranch:
                        strParam = spCon.SParam.Oper_GrantBranch;
                        break;

                    default:
                        break;
                }
            }
            else if (spCon.SGiftParam != null && iFlag == InterfaceFlag.GIft)
            {
                switch (eStr)
                {
                    case StrFlag.ItemStatus:
                        strParam = spCon.SGiftParam.ItemStatusSQL;
                        break;

                    case StrFlag.OperID:
                        strParam = spCon.SGiftParam.OperId;
                        break;

                    case StrFlag.Branch:
                        strParam = spCon.SGiftParam.BranchNo;
                        break;

                    case StrFlag.Stock:
                        strParam = spCon.SGiftParam.StockNo;
                        break;

                    case StrFlag.zbBranch:
                        strParam = spCon.SGiftParam.zbBranchNo;
                        break;

                    case StrFlag.Product:
                        strParam = spCon.SGiftParam.ProductId;
                        break;

                    case StrFlag.DataGrantType:
                        strParam = spCon.SGiftParam.DataGrantType;
                        break;

                    case StrFlag.ItemBrandDataGrant:
                        strParam = spCon.SGiftParam.ItemBrandDataGrant;
                        break;

                    case StrFlag.ItemClsDataGrant:
                        strParam = spCon.SGiftParam.ItemClsDataGrant;
                        break;

                    case StrFlag.DateFormat:
                        strParam = spCon.SGiftParam.DateFormat;
                        break;

                    case StrFlag.DateTimeFormat:
                        strParam = spCon.SGiftParam.DateTimeFormat;
                        break;

                    case StrFlag.NumberFormat:
                        strParam = spCon.SGiftParam.NumberFormat;
                        break;

                    case StrFlag.PriceFormat:
                        strParam = spCon.SGiftParam.PriceFormat;
                        break;

                    case StrFlag.AmountFormat:
                        strParam = spCon.SGiftParam.AmountFormat;
                        break;

                    case StrFlag.RateFormat:
                        strParam = spCon.SGiftParam.RateFormat;
                        break;

                    case StrFlag.PriceRight:
                        strParam = spCon.SGiftParam.PriceRight;
                        break;

                    case StrFlag.Oper_GrantBranch:
                        strParam = spCon.SGiftParam.Oper_GrantBranch;
                        break;

                    default:
                        break;
                }
            }
            else if (spCon.SPicParam != null && iFlag == InterfaceFlag.Pic)
            {
                switch (eStr)
                {
                    case StrFlag.ItemStatus:
                        strParam = spCon.SPicParam.ItemStatusSQL;
                        break;

                    case StrFlag.OperID:
                        strParam = spCon.SPicParam.OperId;
                        break;

                    case StrFlag.Branch:
                        strParam = spCon.SPicParam.BranchNo;
                        break;

                    case StrFlag.Stock:
                        strParam = spCon.SPicParam.StockNo;
                        break;

                    case StrFlag.zbBranch:
                        strParam = spCon.SPicParam.zbBranchNo;
                        break;

                    case StrFlag.Product:
                        strParam = spCon.SPicParam.ProductId;
                        break;

                    case StrFlag.DataGrantType:
                        strParam = spCon.SPicParam.DataGrantType;
                        break;

                    case StrFlag.ItemBrandDataGrant:
                        strParam = spCon.SPicParam.ItemBrandDataGrant;
                        break;

                    case StrFlag.ItemClsDataGrant:
                        strParam = spCon.SPicParam.ItemClsDataGrant;
                        break;

                    case StrFlag.DateFormat:
                        strParam = spCon.SPicParam.DateFormat;
                        break;

                    case StrFlag.DateTimeFormat:
                        strParam = spCon.SPicParam.DateTimeFormat;
                        break;

                    case StrFlag.NumberFormat:
                        strParam = spCon.SPicParam.NumberFormat;
                        break;

                    case StrFlag.PriceFormat:
                        strParam = spCon.SPicParam.PriceFormat;
                        break;

                    case StrFlag.AmountFormat:
                        strParam = spCon.SPicParam.AmountFormat;
                        break;

                    case StrFlag.RateFormat:
                        strParam = spCon.SPicParam.RateFormat;
                        break;

                    case StrFlag.PriceRight:
                        strParam = spCon.SPicParam.PriceRight;
                        break;

                    case StrFlag.Oper_GrantBranch:
                        strParam = spCon.SPicParam.Oper_GrantBranch;
                        break;

                    default:
                        break;
                }
            }
            else if (spCon.SRecoParam != null && iFlag == InterfaceFlag.Reco)
            {
                switch (eStr)
                {
                    case StrFlag.ItemStatus:
                        strParam = spCon.SRecoParam.ItemStatusSQL;
                        break;

                    case StrFlag.OperID:
                        strParam = spCon.SRecoParam.OperId;
                        break;

                    case StrFlag.Branch:
                        strParam = spCon.SRecoParam.BranchNo;
                        break;

                    case StrFlag.Stock:
                        strParam = spCon.SRecoParam.StockNo;
                        break;

                    case StrFlag.zbBranch:
                        strParam = spCon.SRecoParam.zbBranchNo;
                        break;

                    case StrFlag.Product:
                        strParam = spCon.SRecoParam.ProductId;
                        break;

                    case StrFlag.DataGrantType:
                        strParam = spCon.SRecoParam.DataGrantType;
                        break;

                    case StrFlag.ItemBrandDataGrant:
                        strParam = spCon.SRecoParam.ItemBrandDataGrant;
                        break;

                    case StrFlag.ItemClsDataGrant:
                        strParam = spCon.SRecoParam.ItemClsDataGrant;
                        break;

                    case StrFlag.DateFormat:
                        strParam = spCon.SRecoParam.DateFormat;
                        break;

                    case StrFlag.DateTimeFormat:
                        strParam = spCon.SRecoParam.DateTimeFormat;
                        break;

                    case StrFlag.NumberFormat:
                        strParam = spCon.SRecoParam.NumberFormat;
                        break;

                    case StrFlag.PriceFormat:
                        strParam = spCon.SRecoParam.PriceFormat;
                        break;

                    case StrFlag.AmountFormat:
                        strParam = spCon.SRecoParam.AmountFormat;
                        break;

                    case StrFlag.RateFormat:
                        strParam = spCon.SRecoParam.RateFormat;
                        break;

                    case StrFlag.PriceRight:
                        strParam = spCon.SRecoParam.PriceRight;
                        break;

                    case StrFlag.Oper_GrantBranch:
                        strParam = spCon.SRecoParam.Oper_GrantBranch;
                        break;

                    default:
                        break;
                }
            }
            else if (spCon.SInvoiceParm != null && iFlag == InterfaceFlag.Invoice)
            {
                switch (eStr)
                {
                    case StrFlag.ItemStatus:
                        strParam = spCon.SInvoiceParm.ItemStatusSQL;
                        break;

                    case StrFlag.OperID:
                        strParam = spCon.SInvoiceParm.OperId;
                        break;

                    case StrFlag.Branch:
                        strParam = spCon.SInvoiceParm.BranchNo;
                        break;

                    case StrFlag.Stock:
                        strParam = spCon.SInvoiceParm.StockNo;
                        break;

                    case StrFlag.zbBranch:
                        strParam = spCon.SInvoiceParm.zbBranchNo;
                        break;

                    case StrFlag.Product:
                        strParam = spCon.SInvoiceParm.ProductId;
                        break;

                    case StrFlag.DataGrantType:
                        strParam = spCon.SInvoiceParm.DataGrantType;
                        break;

                    case StrFlag.ItemBrandDataGrant:
                        strParam = spCon.SInvoiceParm.ItemBrandDataGrant;
                        break;

                    case StrFlag.ItemClsDataGrant:
                        strParam = spCon.SInvoiceParm.ItemClsDataGrant;
                        break;

                    case StrFlag.DateFormat:
                        strParam = spCon.SInvoiceParm.DateFormat;
                        break;

                    case StrFlag.DateTimeFormat:
                        strParam = spCon.SInvoiceParm.DateTimeFormat;
                        break;

                    case StrFlag.NumberFormat:
                        strParam = spCon.SInvoiceParm.NumberFormat;
                        break;

                    case StrFlag.PriceFormat:
                        strParam = spCon.SInvoiceParm.PriceFormat;
                        break;

                    case StrFlag.AmountFormat:
                        strParam = spCon.SInvoiceParm.AmountFormat;
                        break;

                    case StrFlag.RateFormat:
                        strParam = spCon.SInvoiceParm.RateFormat;
                        break;

                    case StrFlag.PriceRight:
                        strParam = spCon.SInvoiceParm.PriceRight;
                        break;

                    case StrFlag.Oper_GrantBranch:
                        strParam = spCon.SInvoiceParm.Oper_GrantBranch;
                        break;

                    default:
                        break;
                }
            }
            return strParam;
        }

        public static  bool CheckInput(string input_data,string trans_no, out string item_no)
        {

            // Resolves typed input to a single item number. With IsSingle set, the input is
            // accepted as is and no database lookup runs. Otherwise an exact count, then
            // GetItemNumByLike with trans_no, then a chooser dialog when there are several hits
            // decide item_no. The Prom helper is used whichever interface calls it.
            if (IsSingle)
            {
                item_no = input_data;
                return true; 
            }

            item_no = "";
            SpContext spCon = SpContext.GetMcContext();
            DBHelper dbHelper = GetHelper(spCon, InterfaceFlag.Prom);
            BDItemInfoBll itemBll = new BDItemInfoBll(dbHelper);

            int matchCount = 0;
            //精确查询商品
            matchCount = itemBll.GetItemNoAccurate(input_data);
            if (matchCount == 1)
            {
                item_no = input_data;
                return true;
            }

            //根据条件模糊查询商品
            matchCount = itemBll.GetItemNumByLike(input_data, trans_no, "",out item_no);
            if (matchCount <= 0)
            {
                // On no match the user is told, and item_no is reset to empty before returning
                // false.
                MessageBox.Show("商品[" + input_data + "]，不存在，请重新输入！");
                item_no = "";
                return false;
            }
            else if (matchCount == 1)
            {
                return true;
            }

            //根据模糊查询的结果是多条,弹出一个列表选择
            FrmItemChoose formSelect = new FrmItemChoose(input_data, trans_no, InterfaceFlag.Prom);
            formSelect.ShowDialog();
            item_no = formSelect.Item_No;
            if (string.IsNullOrEmpty(item_no))
            {
                item_no = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 重新获取商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public static string GetItemNo(string itemNo)
        {
            // Passes the item number to BDItemInfoBll.GetItemNo through the Prom helper and
            // returns that result unchanged.
            SpContext spCon = SpContext.GetMcContext();
            DBHelper dbHelper = GetHelper(spCon, InterfaceFlag.Prom);
            BDItemInfoBll itemBll = new BDItemInfoBll(dbHelper);
            string newItemNo = itemBll.GetItemNo(itemNo);
            return newItemNo;
        }

        public static FuncMode GetFuncMode(string strFormName)
        {
            // Returns a new default FuncMode; strFormName is not read, so every form gets the same
            // settings.
            FuncMode funcMode = new FuncMode();
            return funcMode;
        }

        public static string GetTabelName(string colName)
        {
            string tablename;
            // Gives the GetComboTableData table name for a trimmed column name, so a caller
            // holding only a column can fetch its list. Unlisted names return an empty string, for
            // which GetComboTableData returns an empty list. colName must not be null.
            switch (colName.Trim())
            {
                case "item_stock"://有无库存0有1无
                case "combine_sta"://商品属性
                case "dpfm_type"://折扣折后价标记
                    tablename = "t_bd_item_info";
                    break;
                case "card_status"://卡状态
                    tablename = "t_rm_vip_info";
                    break;
                case "del_time":
                case "del_flag":
                case "del_day_one":
                case "del_subno_flag":
                    tablename = "about_sh";
                    break;
                // status maps to the gift-certificate list even though t_bd_item_info also has a
                // status list, so item status lookups must pass the table name themselves.
                case "status":
                    tablename = "t_pub_gift_certificate";
                    break;
                default:
                    tablename = "";
                    break;
            }
            return tablename;
        }

        /// <summary>
        /// 计算礼券多券的问题
        /// </summary>
        /// <param name="allPay">支付10分钱的折扣券，不能使用.  支付10千万，够了。</param>
        /// <param name="lstPayInfo"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<Gift.GiftUseJson> CalcGiftPayAmt(decimal allPay, System.Collections.Generic.List<Gift.G_giftInfo> lstPayInfo)
        {
            // Spreads allPay greedily over the certificates in list order, each taking up to its
            // own amount until nothing is owed. For example, allPay 150 with certificates of 100,
            // 80 and 50 gives entries paying 100 and 50. If the certificates together cover less
            // than allPay, each is listed at its full amount. A null list gives an empty list.
            System.Collections.Generic.List<Gift.GiftUseJson> temGiftUse = new List<Gift.GiftUseJson>();
            decimal total = allPay;
            if (lstPayInfo != null)
            {
                Gift.GiftUseJson giftJson;
                foreach (Gift.G_giftInfo gift in lstPayInfo)
                {
                    giftJson = new Gift.GiftUseJson();
                    giftJson.giftcert_amt = gift.giftcert_amt;
                    giftJson.GiftCertNo = gift.giftcert_no;
                    // canUse is the smaller of the certificate's value and what is still owed, so
                    // with 30 owed an 80 certificate records 30.
                    decimal canUse = Math.Min(gift.giftcert_amt, total);

                    //已经记录。
                    giftJson.PayAmt = canUse;

                    //剩余的是要继续抵扣的
                    total = total - canUse;
                    temGiftUse.Add(giftJson);

                    //如果没有继续记录的必要
                    if (total <= 0)
                    {
                        // Stopping once total reaches zero leaves later certificates out of the
                        // result rather than listing them with zero. When allPay is zero or
                        // negative, the first certificate is still listed with PayAmt equal to
                        // allPay, provided its amount is not below allPay.
                        break;
                    }
                }
            }

            return temGiftUse;
        }

        #region MyRegion

        /// <summary>
        /// 返回主题类型。
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="themeColor"></param>
        /// <returns></returns>
        public static ITheme GetTheme(string productId, System.Drawing.Color themeColor)
        {
            ITheme retTheme = null;
            // Picks a theme by product id after lower-casing it, so SXPOSPRO11 also selects
            // Sxpospro11Theme. Every other id, including an empty one, gets UseTheme with the same
            // colour. productId must not be null.
            switch (productId.ToLower())
            {
                case "sxpospro11":
                    retTheme = new Sxpospro11Theme(themeColor);
                    break;
                default:
                    retTheme = new UseTheme(themeColor);
                    break;
            }
            return retTheme;
        }


        /// <summary>
        /// 放在全局参数，aa方乙方会不同。
        /// </summary>
        public static System.Collections.Generic.List<string> ListLimitGift = new System.Collections.Generic.List<string>() { "1", "2", "4", "5" };


        /// <summary>
        /// 单据类型可选商家。
        /// </summary>
        private static bool _isSingle = false;
        /// <summary>
        /// 是否直接使用输入的商品编码。
        /// </summary>
        public static bool IsSingle
        {
            // Process-wide switch backed by _isSingle and false by default. While it is true,
            // CheckInput accepts any input as the item number without checking it against the
            // database.
            get { return _isSingle; }
            set { _isSingle = value; }
        }

        /// <summary>
        /// 使用代理配置。
        /// </summary>
        public static bool UseProxy { get; set; }

        /// <summary>
        /// 代理地址。
        /// </summary>
        public static string ProxyIP { get; set; }

        /// <summary>
        /// 代理端口。
        /// </summary>
        public static string ProxyPort { get; set; }


        /// <summary>
        /// 选择执行某段业务逻辑。
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static bool ChooseRunLogic(string productId)
        {
            // Returns true only for the four listed product ids. The HashSet uses its default
            // case-sensitive comparer, so unlike GetTheme an upper-case id does not match. The set
            // is rebuilt on every call.
            System.Collections.Generic.HashSet<string> hsNotNeedRun = new System.Collections.Generic.HashSet<string>() { "sxposflag10", "sxpospro11", "isszmbalv8","isszmv10" };
            return hsNotNeedRun.Contains(productId);
        }


        /// <summary>
        /// 此项目以URL方式访问接口。
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static bool ChooseRunURLModel(string productId)
        {
            // True for two ids, both also in ChooseRunLogic's set, so those products answer true
            // to both checks.
            System.Collections.Generic.HashSet<string> runURLModel = new System.Collections.Generic.HashSet<string>() { "sxposflag10", "sxpospro11" };
            return runURLModel.Contains(productId);
        }

        /// <summary>
        /// 以Web Service直接调用方式直接访问。
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static bool ChooseRunDirectModel(string productId)
        {
            // True only for isszmbalv8, which is in ChooseRunLogic's set but not
            // ChooseRunURLModel's, so for the listed ids at most one of the URL and direct checks
            // is true.
            System.Collections.Generic.HashSet<string> runDirectModel = new System.Collections.Generic.HashSet<string>() { "isszmbalv8" };
            return runDirectModel.Contains(productId);
        }

        #endregion

        #region 计算多券问题


        /// <summary>
        /// 重新计算金额。
        /// </summary>
        /// <param name="gift"></param>
        /// <returns></returns>
        public static BaseResponse<T> ReCalcAmt<T>(GiftOption gift)
        {
            // Wraps the gift option in a new GiftContext and returns that context's ReCalcAmt
            // result for the requested response type T.
            GiftContext context = new GiftContext(gift);

            BaseResponse<T> result = context.ReCalcAmt<T>();


            return result;
        }
        #endregion

    }
}
