/*
 * Data access for promotion plans, kept in the plan tables keyed by plan_no. It deletes whole
 * plans and ends one item of a plan, either for every branch or for one branch. It also looks up
 * items, classes, brands and suppliers for plan entry, runs permission and branch-coverage checks,
 * and reads special-price and price-flow sheets. Every method builds SQL text by concatenation,
 * quotes text values through SqlText, and runs it through the shared SpCont.SParam.dbHelper. The
 * methods that write several tables build all their statements first and only then open one
 * transaction. A failure while building therefore leaves no transaction open.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace PubConsole
{
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, so "O'Neil"
        /// becomes "O''Neil". Null stays null, and a null concatenated into the SQL text becomes an
        /// empty string, so the literal becomes ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Normalises a numeric string for unquoted use in SQL by parsing and reprinting it with
        /// the invariant culture. NumberStyles.Number accepts a sign, thousands separators and a
        /// decimal point, and decimal keeps trailing zeros, so "1,234.50" becomes "1234.50". Text
        /// that is not a number throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes a plan from all six plan tables in one SQL batch inside a transaction.
        /// </summary>
        public override bool DeleteSheet(IEntity entity)
        {
            GCommonDal dal = new GCommonDal(SpCont.SParam.dbHelper);
            String mainTableName = "t_pub_plan_master";
            String detailTableName = "t_pub_plan_detail";
            String flowTableName = "t_pub_plan_flow";
            String branchTableName = "t_pub_plan_branch";
            String detailBTableName = "t_pub_plan_detail_b";
            String sendextTableName = "t_pub_plan_sendext";
            // plan_no is read from the entity and quoted once, then reused in every delete below.
            String plan_no = SqlText(dal.GetEntityFieldValue(entity, "plan_no"));

            StringBuilder sql = new StringBuilder();
            IDbTransaction transaction = SpCont.SParam.dbHelper.BeginSQLTrans();
            try
            {
                // The six deletes are appended into one string separated only by spaces, so they
                // run as a single batch in one ExecuteSql call.
                sql.AppendFormat("delete from {0} where plan_no='{1}' ",detailTableName, plan_no);
                sql.AppendFormat("delete from {0} where plan_no='{1}' ", mainTableName, plan_no);
                sql.AppendFormat("delete from {0} where plan_no='{1}' ", flowTableName, plan_no);
                sql.AppendFormat("delete from {0} where plan_no='{1}' ", branchTableName, plan_no);
                sql.AppendFormat("delete from {0} where plan_no='{1}' ", detailBTableName, plan_no);
                sql.AppendFormat("delete from {0} where plan_no='{1}' ", sendextTableName, plan_no);
                // Only one count comes back for the whole batch. The method returns true only when
                // that count is above zero, and a plan with no rows gives false even though the
                // commit still happens.
                int count = SpCont.SParam.dbHelper.ExecuteSql(sql.ToString(), transaction);
                transaction.Commit();
                if (count > 0) return true;
                else return false;
            }
            catch (Exception ex)
            {
                // On any failure every delete is rolled back. A new exception is then thrown that
                // carries only the original message.
                transaction.Rollback();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the gift or coupon type list. The system parameter use_Pub_GiftInterface chooses
        /// between reading the gift type table directly and calling a stored procedure. When the
        /// chosen source is missing, a one-row placeholder table is returned instead.
        /// </summary>
        public DataTable GetGiftType()
        {
            GCommonDal gCommonDal = new GCommonDal(SpCont.SParam.dbHelper);
            string useGiftInterface = gCommonDal.GetSysParm("use_Pub_GiftInterface");
            if (useGiftInterface == "1") {
                // 'U' is the SQL Server object type for a user table. The query maps the type_flag
                // and gift_type codes to display labels and appends the id in brackets to the
                // name.
                if (SpCont.SParam.dbHelper.DbObjectExists("t_pub_gift_type", "U"))
                {
                    StringBuilder sbSql = new StringBuilder();
                    sbSql.Append(" SELECT gift_type = gift_type_id,   \r\n                                 gift_type_name = gift_type_name+'['+gift_type_id+']',   \r\n                                 type_flag = (case type_flag \r\n                                               when '0' then '通用券'\r\n                                               when '1' then '品类券' \r\n                                               when '2' then '品牌券'\r\n                                               when '3' then '单品券'\r\n                                               when '4' then '计次项目'\r\n                                               else type_flag end),   \r\n\t\t                         gift_type2 = (case when gift_type='0' then '代金券' else '折扣券' end) \r\n                                 FROM t_pub_gift_type                                 \r\n                                 order by gift_type_id asc   ");
                    return SpCont.SParam.dbHelper.GetData(sbSql.ToString());
                }
                // Fallback when the table does not exist: one row of empty strings, so the result
                // is never an empty table.
                DataTable tmpdatatable = new DataTable
                {
                    Columns = {
                { "gift_type_id", typeof(string) },
                { "gift_type_name", typeof(string) },
                { "type_flag", typeof(string) }
                },
                    Rows = {
                new object[]{ "", "","" }
                }
                };
                return tmpdatatable;
            }
            else {
                // 'P' is the SQL Server object type for a stored procedure. The procedure is
                // called with an empty gift_type.
                if (SpCont.SParam.dbHelper.DbObjectExists("pr_pub_prom_gifttype", "P"))
                {
                    string sql = "exec pr_pub_prom_gifttype @gift_type=''";
                    return SpCont.SParam.dbHelper.GetData(sql);
                }
                DataTable tmpdatatable = new DataTable
                {
                    Columns = {
                { "gift_type_id", typeof(string) },
                { "gift_type_name", typeof(string) },
                { "type_flag", typeof(string) }
                },
                    Rows = {
                new object[]{ "", "","" }
                }
                };
                return tmpdatatable;
            }
        }

        /// <summary>
        /// Finds the highest existing plan number for a branch and day. The value is read as text,
        /// so numbering within the day depends on fixed-width numbers sorting correctly.
        /// </summary>
        public string GetMaxPlanNo(string branch_no, string today)
        {
            // The prefix is "PS" plus the branch number, so its length is the branch length plus
            // 2. For branch "01" that is "PS01", length 4: the query matches
            // left(plan_no,4)='PS01' and the six characters starting at position 5 equal today.
            int length = branch_no.Length + 2;
            string prefix = "PS" + branch_no;
            string sql = "SELECT max(plan_no) FROM t_pub_plan_master WHERE left(plan_no," + length.ToString() + ")='" + SqlText(prefix) + "' and substring(plan_no," + (length + 1).ToString() + ",6) ='" + SqlText(today) + "'";
            return SISString.TryStr(SpCont.SParam.dbHelper.GetSingle(sql));
        }


        /// <summary>
        /// Loads one item by item_no, with the sale and purchase prices taken from the branch price
        /// row when one exists and from the item row otherwise. Null or empty arguments are turned
        /// into empty strings first.
        /// </summary>
        public DataTable GetItemInfo(string item_no, string branch_no, string statusSql)
        {
            if (string.IsNullOrEmpty(item_no)) item_no = "";
            if (string.IsNullOrEmpty(branch_no)) branch_no = "";
            if (string.IsNullOrEmpty(statusSql)) statusSql = "";
            
            string sql = "select item_no = a.item_no,item_clsno = a.item_clsno,item_brand = a.item_brand,item_subno = a.item_subno,item_name = a.item_name,unit_no = a.unit_no,item_size = a.item_size,sale_price = isnull(b.sale_price,a.sale_price),in_price = isnull(b.price,a.price) ";
            // Chooses where the sup_ly_rate column comes from. With no rate column configured it
            // is null. Product "hbfsv10" always uses the item-level value. A column named
            // sup_ly_rate prefers the branch value. Any other configured name is read from the
            // item table under the alias sup_ly_rate.
            if (!string.IsNullOrEmpty(SpCont.SParam.DecRateColName))
            {
                if (SpCont.SParam.ProductId.ToLower() == "hbfsv10")
                {
                    sql += ",sup_ly_rate = a.sup_ly_rate ";
                }
                else if (SpCont.SParam.DecRateColName == "sup_ly_rate")
                {
                    sql += ",sup_ly_rate = isnull(b.sup_ly_rate,a.sup_ly_rate) ";
                }
                else
                {
                    sql += (",sup_ly_rate = a." + SpCont.SParam.DecRateColName);
                }
            }
            else
            {
                sql += ",sup_ly_rate = null ";
            }
            sql += (" from t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no ='" + SqlText(branch_no) + "' where a.item_no='" + SqlText(item_no) + "'");
            // statusSql is an extra condition on the item table. Any "t_bd_item_info." qualifier
            // is removed and "a." is put in front, so "t_bd_item_info.status='1'" becomes "and
            // a.status='1'".
            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sql += (" and a." + statusSql);
            }
            // For product "hbposev9", when the current branch differs from zbBranchNo, only items
            // whose branch_sale (branch value first, then item value) is '1' are returned.
            if (SpCont.SParam.BranchNo != SpCont.SParam.zbBranchNo && SpCont.SParam.ProductId.ToLower() == "hbposev9") {
                sql += " and isnull(b.branch_sale,a.branch_sale) = '1'";
            }
            return SpCont.SParam.dbHelper.GetData(sql);
        }
        //商品进价毛利率获取
        public decimal GetItemSupLyRate(string item_no, string branch_no)
        {
            // Returns 0 when no rate column is configured and -1 when the query gives null or
            // DBNull (no item, or a null rate). Otherwise it returns the converted rate, so
            // callers can tell "not configured" apart from "missing".
            string sql = "";
            if (!string.IsNullOrEmpty(SpCont.SParam.DecRateColName))
            {
                // The branch-price fallback is used only for a column named sup_ly_rate outside
                // "hbfsv10". Otherwise the configured column is read from the item table alone.
                if (SpCont.SParam.DecRateColName == "sup_ly_rate" && SpCont.SParam.ProductId.ToLower() != "hbfsv10")
                {
                    sql = "select sup_ly_rate = isnull(b.sup_ly_rate,a.sup_ly_rate) from t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no ='" + SqlText(branch_no) + "' where a.item_no='" + SqlText(item_no) + "'";
                }
                else
                {
                    sql = " select sup_ly_rate = " + SpCont.SParam.DecRateColName + " from t_bd_item_info where item_no='" + SqlText(item_no) + "'";
                }
            }
            else
            {
                return 0;
            }
            object obj = SpCont.SParam.dbHelper.GetSingle(sql);
            if (obj == null || obj == DBNull.Value)
            {
                return -1;
            }
            return SISString.TryDec(obj);
        }

        /// <summary>
        /// Same lookup as GetItemInfo but keyed by item_subno. It returns fewer columns (no class
        /// or brand) and has no branch_sale filter.
        /// </summary>
        public DataTable GetItemInfoBySubNo(string item_subno, string branch_no, string statusSql)
        {
            if (string.IsNullOrEmpty(item_subno)) item_subno = "";
            if (string.IsNullOrEmpty(branch_no)) branch_no = "";
            if (string.IsNullOrEmpty(statusSql)) statusSql = "";

            string sql = "select item_no = a.item_no,item_subno = a.item_subno,item_name = a.item_name,unit_no = a.unit_no,item_size = a.item_size,sale_price = isnull(b.sale_price,a.sale_price),in_price = isnull(b.price,a.price) ";
            if (!string.IsNullOrEmpty(SpCont.SParam.DecRateColName))
            {
                if (SpCont.SParam.ProductId.ToLower() == "hbfsv10")
                {
                    sql += ",sup_ly_rate = a.sup_ly_rate ";
                }
                else if (SpCont.SParam.DecRateColName == "sup_ly_rate")
                {
                    sql += ",sup_ly_rate = isnull(b.sup_ly_rate,a.sup_ly_rate) ";
                }
                else
                {
                    sql += (",sup_ly_rate = a." + SpCont.SParam.DecRateColName);
                }
            }
            else
            {
                sql += ",sup_ly_rate = null ";
            }
            sql += (" from t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no ='" + SqlText(branch_no) + "' where a.item_subno='" + SqlText(item_subno) + "'");
            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sql += (" and a." + statusSql);
            }
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// Same lookup keyed by barcode. The barcode table is joined to the item table through
        /// item_no, so a barcode resolves to the item that owns it.
        /// </summary>
        public DataTable GetItemInfoByBarcode(string barcode, string branch_no, string statusSql)
        {
            if (string.IsNullOrEmpty(barcode)) barcode = "";
            if (string.IsNullOrEmpty(branch_no)) branch_no = "";
            if (string.IsNullOrEmpty(statusSql)) statusSql = "";
            string sql = "select item_no = a.item_no,item_subno = a.item_subno,item_name = a.item_name,unit_no = a.unit_no,item_size = a.item_size,sale_price = isnull(b.sale_price,a.sale_price),in_price = isnull(b.price,a.price) ";
            if (!string.IsNullOrEmpty(SpCont.SParam.DecRateColName))
            {
                if (SpCont.SParam.ProductId.ToLower() == "hbfsv10")
                {
                    sql += ",sup_ly_rate = a.sup_ly_rate ";
                }
                else if (SpCont.SParam.DecRateColName == "sup_ly_rate")
                {
                    sql += ",sup_ly_rate = isnull(b.sup_ly_rate,a.sup_ly_rate) ";
                }
                else
                {
                    sql += (",sup_ly_rate = a." + SpCont.SParam.DecRateColName);
                }
            }
            else
            {
                sql += ",sup_ly_rate = null ";
            }


            // The barcode table is listed with a comma and its join condition is in the WHERE
            // clause, while the branch price stays a left join. Items without a branch price still
            // come back.
            sql += (" from t_bd_item_barcode c,t_bd_item_info a left join t_pc_branch_price b on a.item_no = b.item_no and b.branch_no ='" + SqlText(branch_no) + "' where a.item_no = c.item_no and c.item_barcode='" + SqlText(barcode) + "'");
            if (statusSql.Length > 0)
            {
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") >= 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sql += (" and a." + statusSql);
            }
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        public DataTable GetItemClsInfo(string cls_no)
        {         
            string sql = "select item_clsno,item_clsname,cls_parent from t_bd_item_cls where item_clsno ='" + SqlText(cls_no) + "'";
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// Reads one brand. When there is no dedicated brand table, it reads base codes of type
        /// 'PP' and renames the columns, with brand_parent null, so both paths return the same
        /// three columns.
        /// </summary>
        public DataTable GetItemBrandInfo(string brand_no)
        {
            string sql = string.Empty;
            if (SpCont.SParam.dbHelper.DbObjectExists("t_bd_item_brand", "U"))
            {
                sql = "select item_brandno,item_brandname,brand_parent from t_bd_item_brand where item_brandno ='" + SqlText(brand_no) + "'";
            }
            else {
                sql = "select item_brandno = code_id,item_brandname = code_name,brand_parent = null from t_bd_base_code where type_no='PP' and code_id = '" + SqlText(brand_no) + "'";
            }           
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// Looks up a supplier by number, limited to rows with supcust_flag 'S', pay_flag '0' and
        /// order_flag '0'. The number is returned as sup_no.
        /// </summary>
        public DataTable GetSupInfo(string sup_no)
        {
            string sql = "select supcust_no as sup_no,sup_name from t_bd_supcust_info where supcust_flag = 'S' and pay_flag = '0' and order_flag = '0' and supcust_no = '" + SqlText(sup_no) + "'";
            return SpCont.SParam.dbHelper.GetData(sql);
        }

        /// <summary>
        /// True only when a master row exists. This and ExistSheetDetail use _helper rather than
        /// SpCont.SParam.dbHelper.
        /// </summary>
        public  bool ExistsPlan(string plan_no)
        {
            string sql = "select  1 from t_pub_plan_master where plan_no ='" + SqlText(plan_no) + "'";
            return SISString.TryStr(_helper.GetSingle(sql)) == "1";
        }

        /// <summary>
        /// True when the plan has at least one detail row.
        /// </summary>
        public bool ExistSheetDetail(string plan_no)
        {
            string sql = "select count(1) from t_pub_plan_detail where plan_no ='" + SqlText(plan_no) + "'";
            return SISString.TryInt(_helper.GetSingle(sql)) > 0;
        }
        /// <summary>
        /// Ends one item of a plan for all branches. It finds the detail row or group the item
        /// belongs to, removes its flow, detail_b, detail and stop-branch rows, logs the stop as
        /// 'ALL', and touches the master row, all in one transaction. amt narrows which row is
        /// meant: a quantity for PQI, a group number for PGI and a ten-character date for PMI.
        /// Returns false on any failure or when no matching row is found.
        /// </summary>
        public bool EndSheetDetail(string plan_no, string ruleNo, string itemNo, string amt, long rowid = 0, string oper_id = "1001")
        {
            int nRule = 0;
            string sDel = string.Empty;
            string sDetailDel = string.Empty;
            string sDetailbDel = string.Empty;
            string sUpdMaster = string.Empty;
            // Both table checks run before anything else, so a database without the stop table or
            // the log table just skips those statements.
            bool exitsStopTable = SpCont.SParam.dbHelper.DbObjectExists("t_pub_plan_stop_branch", "U");
            string sStopBranchDel = string.Empty;

            string sInsStopLog = string.Empty;
            bool existsStopLogTable = SpCont.SParam.dbHelper.DbObjectExists("t_pub_plan_stop_log", "U");

            try
            {
                // Default lookup: the row_id of the detail row whose ITEM1 parameter is this item.
                // PQI with an amt adds the requirement that the same row has a T1 parameter.
                string sql = "select row_id from t_pub_plan_detail where plan_no='" + SqlText(plan_no) + "' and rule_para='ITEM1' and rule_val='" + SqlText(itemNo) + "'";
                if (ruleNo == "PQI")
                {
                    if (amt.Length > 0)
                    {
                        sql = "select row_id from t_pub_plan_detail a where plan_no='" + SqlText(plan_no) + "'" +
                            " and rule_para='ITEM1' and rule_val='" + SqlText(itemNo) + "'" +
                            " and exists(select 1 from t_pub_plan_detail b where b.plan_no='" + SqlText(plan_no) + "' and" +
                            " b.row_id = a.row_id and b.rule_para='T1' )";
                    }
                }
                else if (ruleNo == "PGI")//组合商品按组结束 组合商品终止需求 提高循环级别到组
                {
                    // PGI looks up the rule_para of the item's own entry, such as "ITEM3". It then
                    // checks that a G parameter ending in the same character has rule_val equal to
                    // amt, which is the group number.
                    sql = "select a.rule_para from t_pub_plan_detail a where a.plan_no='" + SqlText(plan_no) + "' and a.rule_val='" + SqlText(itemNo) + "'" +
                            " and exists(select 1 from t_pub_plan_detail b where b.plan_no='" + SqlText(plan_no) + "' and" +
                            " RIGHT(a.rule_para,1) = right(b.rule_para,1) and rule_para like 'G%' and rule_val = '" + SqlText(amt) + "')";
                }
                else if (ruleNo == "PMI" && amt.Length > 0)
                {
                    //多买优惠结束需求:(商品,买满金额)加入同时确定行rule_no:PM21906130001
                    sql = "select row_id from t_pub_plan_detail a where plan_no='" + SqlText(plan_no) + "'" +
                            " and rule_para='ITEM1' and rule_val='" + SqlText(itemNo) + "'" +
                            " and exists(select 1 from t_pub_plan_detail b where b.plan_no='" + SqlText(plan_no) + "' and" +
                            " b.row_id = a.row_id and b.rule_para='T2' and substring(rule_val,1,10) ='" + SqlText(amt) + "')";
                }
                // For PGI the group number is read from the end of rule_para. "ITEM12" gives "12",
                // so the group is 12. "ITEM3" gives "M3" from the last two characters, which does
                // not parse, so the last character gives 3.
                if (ruleNo == "PGI")
                {
                    object obj = SpCont.SParam.dbHelper.GetSingle(sql);
                    string str = SISString.TryStr(obj);
                    int num = 0;
                    if (int.TryParse(SISString.Right(str, 2), out num))//两位组合商品
                    {
                        nRule = num;
                    }
                    else int.TryParse(SISString.Right(str, 1), out nRule);//一位组合商品
                }
                else
                {
                    nRule = SISString.TryInt(SpCont.SParam.dbHelper.GetSingle(sql));
                }
                // No positive row or group number means there is nothing to end, so it returns
                // false before any SQL is built or run.
                if (nRule <= 0) return false;

                // Flow rows are removed by plan, rule and item, then narrowed by amt in the same
                // way as the lookup above.
                sDetailDel = "delete from t_pub_plan_flow where plan_no='" + SqlText(plan_no) + "' and rule_no='" + SqlText(ruleNo) + "' and item_no = '" + SqlText(itemNo) + "'";
                if (ruleNo == "PQI")
                {
                    if (amt.Length > 0)
                    {
                        sDetailDel += ("and amt = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PGI")//组合商品按组结束
                {
                    if (amt.Length > 0)
                    {
                        sDetailDel += ("and group_no = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PMI" && amt.Length > 0)
                {
                    //多买优惠结束需求:(商品,买满金额)加入同时确定行rule_no:PM21906130001
                    sDetailDel += ("and convert(varchar(10),begin_date,121) = '" + SqlText(amt) + "'");
                }
                //明细表t_pub_plan_detail_b删除,防止后续通过确定行取到错误的满赠
                sDetailbDel = "delete from t_pub_plan_detail_b where plan_no='" + SqlText(plan_no) + "' and item_no = '" + SqlText(itemNo) + "'";
                if (ruleNo == "PQI")
                {
                    if (amt.Length > 0)
                    {
                        sDetailbDel += (" and extvalue = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PGI")//组合商品按组结束
                {
                    if (amt.Length > 0)
                    {
                        sDetailbDel += (" and group_id = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PMI" && amt.Length > 0)
                {
                    //多买优惠结束需求:(商品,买满金额)加入同时确定行rule_no:PM21906130001
                    sDetailbDel += (" and substring(other2,1,10) = '" + SqlText(amt) + "'");
                }

                // For every rule except PGI the whole detail row with that row_id is deleted. PGI
                // instead deletes every parameter of the group, for example ITEM3, G3, T3, R3 and
                // DR3 for group 3.
                sDel = "delete from t_pub_plan_detail where plan_no='" + SqlText(plan_no) + "' and row_id = " + nRule.ToString();
                if (ruleNo == "PGI")//组合商品按组结束
                {
                    sDel = "delete from t_pub_plan_detail where plan_no='" + SqlText(plan_no) + "' and (rule_para='ITEM" + nRule.ToString() + "' or rule_para='G" + nRule.ToString() + "' or rule_para='T" + nRule.ToString() + "' or rule_para='R" + nRule.ToString() + "' or rule_para='DR" + nRule.ToString() + "' )";
                }
                //单品是否终止表
                sStopBranchDel = "delete from t_pub_plan_stop_branch where plan_no='" + SqlText(plan_no) + "' and row_id in (select id from t_pub_plan_flow where ";
                // Stop-branch rows are chosen through a subquery on t_pub_plan_flow ids. That is
                // why this statement must run before the flow rows are deleted.
                sStopBranchDel += ("plan_no='" + SqlText(plan_no) + "' and rule_no='" + SqlText(ruleNo) + "' and item_no = '" + SqlText(itemNo) +"' ");
                if (ruleNo == "PQI")
                {
                    if (amt.Length > 0)
                    {
                        sStopBranchDel += ("and amt = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PGI")//组合商品按组结束
                {
                    if (amt.Length > 0)
                    {
                        sStopBranchDel += ("and group_no = " + SqlNumber(amt));
                    }
                }
                else if (ruleNo == "PMI" && amt.Length > 0)
                {
                    //多买优惠结束需求:(商品,买满金额)加入同时确定行rule_no:PM21906130001
                    sStopBranchDel += ("and convert(varchar(10),begin_date,121) = '" + SqlText(amt) + "'");
                }
                // The closing parenthesis ends the subquery, after whichever amt condition was
                // appended.
                sStopBranchDel += ")";
                //单品结束日志
                sInsStopLog = "insert into t_pub_plan_stop_log(plan_no,branch_no,item_no,row_id,detail_id,is_stopall,stop_date,stop_oper)";
                // Logs the stop with branch 'ALL' and is_stopall '1'. rowid is the caller's value
                // and detail_id is the row or group number found above.
                sInsStopLog += "values('" + SISString.Str2Str(plan_no) + "','ALL','" + SISString.Str2Str(itemNo) + "'" + "," + SISString.Str2Str(rowid.ToString()) + "," + SISString.Str2Str(nRule.ToString()) + ",'1',getdate(),'" + SISString.Str2Str(oper_id) + "')";
                //促销单标识用于更新时效
                sUpdMaster = "update t_pub_plan_master set oper_man=oper_man where plan_no='" + SqlText(plan_no) + "'";
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
            // The transaction opens only after every statement has been built. A parse failure in
            // SqlNumber is caught above, logged, and returns false without touching the database.
            IDbTransaction transaction = SpCont.SParam.dbHelper.BeginSQLTrans();
            try
            {
                // Run order: stop branches first (they need the flow ids), then flow, log,
                // detail_b, detail, and finally the master update.
                if (exitsStopTable) SpCont.SParam.dbHelper.ExecuteSql(sStopBranchDel, transaction);
                SpCont.SParam.dbHelper.ExecuteSql(sDetailDel, transaction);
                if (existsStopLogTable) SpCont.SParam.dbHelper.ExecuteSql(sInsStopLog, transaction);
                SpCont.SParam.dbHelper.ExecuteSql(sDetailbDel, transaction);
                SpCont.SParam.dbHelper.ExecuteSql(sDel, transaction);
                // Updates the master row without changing any value.
                SpCont.SParam.dbHelper.ExecuteSql(sUpdMaster, transaction);

                if (SpCont.SParam.IsSupportAI)
                {
                    GCommonDal dal = new GCommonDal(SpCont.SParam.dbHelper);
                    // The value passed on is 0 for PMI, because its amt is a date, or when amt is
                    // empty. Otherwise amt is parsed as a decimal.
                    decimal clsRowid = (ruleNo == "PMI" || amt.Length == 0) ? 0 : decimal.Parse(amt);
                    // If the send reports failure, every delete and insert above is rolled back
                    // and the method returns false.
                    if (!dal.sendStopAIToOL(itemNo, plan_no, "", SpCont.SParam.ProductId, clsRowid))
                    {
                        transaction.Rollback();
                        return false;
                    }
                }
                transaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                transaction.Rollback();
                LogWriter.WriteErrLog(e);
                return false;
            }
        }

        /// <summary>
        /// Ends one item for a single branch. It records a stop-branch row instead of deleting plan
        /// data, writes a log with is_stopall '0' when the log table exists, and touches the master
        /// row, all in one transaction. Any error is logged and gives false.
        /// </summary>
        public bool EndSheetBranchDetail(string plan_no, string branch, string itemNo, long rowid, long row_id, string amt, string oper_id = "1001")
        {
            string sIns = string.Empty;
            string sUpdMaster = string.Empty;
            string sInsStopLog = string.Empty;
            bool existsStopLogTable = SpCont.SParam.dbHelper.DbObjectExists("t_pub_plan_stop_log", "U");
            try
            {
                //门店结束
                sIns = "insert into t_pub_plan_stop_branch(plan_no,branch_no,item_no,row_id,detail_id)";
                sIns += "values('" + SISString.Str2Str(plan_no) + "','" + SISString.Str2Str(branch) + "','" + SISString.Str2Str(itemNo) + "'" + "," + SISString.Str2Str(rowid.ToString()) + "," + SISString.Str2Str(row_id.ToString()) + ")";
                //单品结束日志
                sInsStopLog = "insert into t_pub_plan_stop_log(plan_no,branch_no,item_no,row_id,detail_id,is_stopall,stop_date,stop_oper)";
                sInsStopLog += "values('" + SISString.Str2Str(plan_no) + "','" + SISString.Str2Str(branch) + "','" + SISString.Str2Str(itemNo) + "'" + "," + SISString.Str2Str(rowid.ToString()) + "," + SISString.Str2Str(row_id.ToString()) + ",'0',getdate(),'" + SISString.Str2Str(oper_id) + "')";
                //促销单标识用于更新时效
                sUpdMaster = "update t_pub_plan_master set oper_man=oper_man where plan_no='" + SqlText(plan_no) + "'";
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                return false;
            }
            IDbTransaction transaction = SpCont.SParam.dbHelper.BeginSQLTrans();
            try
            {
                // The log insert runs first and the stop-branch insert second. A failure in either
                // rolls back both.
                if (existsStopLogTable) SpCont.SParam.dbHelper.ExecuteSql(sInsStopLog, transaction);
                SpCont.SParam.dbHelper.ExecuteSql(sIns, transaction);
                SpCont.SParam.dbHelper.ExecuteSql(sUpdMaster, transaction);
                transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                transaction.Rollback();
                LogWriter.WriteErrLog(e);
                return false;
            }
        }

        /// <summary>
        /// Writes one operator log row stamped with the server time and this machine's name.
        /// Returns true when a row was inserted, and false after logging any error.
        /// </summary>
        public bool OperatorLog(string msg, string oper_id, string trans_no, string branch_no)
        {
            try
            {
                // The machine name comes from Windows Forms, not from a parameter.
                string computer_name = SystemInformation.ComputerName;
                string sql = "insert into t_pub_prom_operator_log(oper_date,oper_id,computer_name,trans_no,memo,branch_no)";
                sql += "values(getdate(),'" + SISString.Str2Str(oper_id) + "','" + SISString.Str2Str(computer_name) + "','" + SqlText(trans_no) + "','" + SqlText(msg) + "','" + SISString.Str2Str(branch_no) + "')";
                return SpCont.SParam.dbHelper.ExecuteSql(sql) > 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                return false;
            }
        }

        /// <summary>
        /// True only when every branch of the plan is in oper_GrantBranch. For plan branches 01 and
        /// 02 with a grant list of ('01'), branch 02 is counted, the count is 1, and the result is
        /// false.
        /// </summary>
        public bool CheckEndSheet(string plan_no, string oper_GrantBranch)
        {
            try
            {
                string sql = "select count(1) from t_pub_plan_branch a where a.plan_no = '" + SqlText(plan_no) + "' ";
                // oper_GrantBranch is placed after "in" as written, so it must already be a
                // complete parenthesised SQL list such as ('01','02').
                sql += "and not exists (select 1 from t_pub_plan_branch b where b.plan_no = a.plan_no and a.branch_no = b.branch_no and b.branch_no in " + oper_GrantBranch+ ")";
                return Convert.ToInt32(SpCont.SParam.dbHelper.GetSingle(sql))== 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                return false;
            }
        }

        /// <summary>
        /// Compares two plan/item/row combinations and returns true only when they still run in
        /// exactly the same set of branches. Errors are logged and give false.
        /// </summary>
        public bool CheckNotBranch(string plan_no1, string item_no1, long rowid1, string plan_no2, string item_no2, long rowid2)
        {
            try
            {
                
                // Each side is the set of the plan's branches minus those that have a stop-branch
                // row for that item and row_id.
                string sql = "select count(1) from (select b.branch_no from t_pub_plan_branch b where b.plan_no = '" + SqlText(plan_no1) + "' and not exists(select 1 from t_pub_plan_stop_branch s where s.plan_no = b.plan_no and s.branch_no = b.branch_no and s.item_no = '" + SqlText(item_no1) + "' and s.row_id = " + rowid1.ToString() + ")) a ";
                sql += " full OUTER JOIN (select b.branch_no from t_pub_plan_branch b where b.plan_no = '" + SqlText(plan_no2) + "' and not exists(select 1 from t_pub_plan_stop_branch s where s.plan_no = b.plan_no and s.branch_no = b.branch_no and s.item_no = '" + SqlText(item_no2) + "' and s.row_id = " + rowid2.ToString() + ")) b " ;
                // The full outer join keeps branches found on only one side. A count of zero means
                // the two sets are equal. Sets {01,02} and {01} leave 02 unmatched, the count is
                // 1, and the result is false. Two empty sets give true.
                sql += " on a.branch_no = b.branch_no where a.branch_no is null or b.branch_no is null ";
                return Convert.ToInt32(SpCont.SParam.dbHelper.GetSingle(sql)) == 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                return false;
            }
        }

        /// <summary>
        /// 促销单是否存在
        /// </summary>
        /// <returns></returns>
        public bool ExistsPromPlan()
        {
            // True as soon as the master table holds any plan at all.
            string sql = "select count(*) from t_pub_plan_master";
            return Convert.ToInt32(SpCont.SParam.dbHelper.GetSingle(sql)) > 0;
        }

        /// <summary>
        /// 取特价数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetRmSpecPrice(string branch_no)
        {
            try
            {
                // Reads current special-price rows for a branch. Characters 3-4 of other3 carry
                // the branch and end_date has not passed, or characters 3-4 are 'ZS', the first
                // two are the branch and gift_enddate has not passed. other3 values starting with
                // "PU" are extended with '^', special_type and item_no. sheet_flag is taken from
                // characters 3-4 for special_type '3' and from the first two characters otherwise.
                string sql = @"select  flow_no,item_no,branch_no,special_type,sort_no,old_price,spe_price,discount,sale_qty,limited_qty,
            start_date,end_date,begin_time,end_time,week,other1,
            (case when left(other3,2) ='PU' then rtrim(other3) +'^'+ ltrim(rtrim(special_type))+'^'+ltrim(rtrim(item_no)) else other3 end ) as other3,
            gift_item,gift_qty,gift_startdate,gift_enddate,
            (case when special_type ='3' then substring(other3,3,2) else left(other3,2) end) as sheet_flag from t_rm_spec_price where len(other3)> 4 and ((substring(other3,3,2)='" + SqlText(branch_no) + "' and end_date >= getdate()) or (substring(other3,3,2)='ZS' and left(other3,2)='" + SqlText(branch_no) + "' and gift_enddate >= getdate()))";
                return SpCont.SParam.dbHelper.GetData(sql);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 读取特价促销单各种信息
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public DataTable GetSheetOperInfo(string sheet_no)
        {
            string sql = "select oper_id,oper_date,confirm_man,work_date from t_pc_price_flow_master where sheet_no='" + SqlText(sheet_no) + "'";
            return SpCont.SParam.dbHelper.GetData(sql);
        }
        /// <summary>
        /// Lists active approved sheets of one kind for a branch, where characters 3-4 of sheet_no
        /// hold the branch. PM and PZ replace the default query with ones that filter by clsflag.
        /// </summary>
        public DataTable GetSpecSheet(string branch_no, string trans_no, string clsflag)
        {
            try
            {
                string sql = @"select  *,trans_no as sheet_flag from t_pc_price_flow_master
                  where trans_no='" + SqlText(trans_no) + "' and approve_flag='1' and end_date >= getdate() and  substring(sheet_no,3,2)='" + SqlText(branch_no) + "'";

                //优惠单等于PM && 门店需要根据类型屏蔽到一些不属于自己的促销
                if (trans_no == "PM")
                {
                    // PM joins the detail rows and keeps only sheets with a line whose other2
                    // equals clsflag. distinct stops one sheet appearing once per matching line.
                    sql = @"select distinct a.*,a.trans_no as sheet_flag,b.other2 as clsflag from t_pc_price_flow_master a,t_pc_price_flow_detail b
                  where a.trans_no='" + SqlText(trans_no) + "' and a.approve_flag='1' and a.end_date >= getdate() and  substring(a.sheet_no,3,2)='" + SqlText(branch_no) + "'\r\n                         and a.sheet_no = b.sheet_no and b.other2='" + SqlText(clsflag) + "'";
                }
                else if (trans_no == "PZ")
                {
                    sql = @"select distinct a.*,a.other3 as sheet_no,(case when b.item_cls='ALL' then 'ALL' else b.itype end) as clsflag from t_rm_spec_price a,t_pc_item_detail b where a.end_date >= getdate() and a.special_type in ('E','F','I') and a.branch_no='" + SqlText(branch_no) + "' and a.other3=b.sheet_no and a.other1 ='1'  ";
                    if (clsflag.ToUpper() == "ALL")
                    {
                        sql += " and b.item_cls='" + SqlText(clsflag) + "' order by a.other3 asc";
                    }
                    else
                    {//条件为不等于全部
                        sql += " and b.itype='" + SqlText(clsflag) + "' and b.item_cls<>'ALL' order by a.other3 asc";
                    }
                }
                return SpCont.SParam.dbHelper.GetData(sql);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Reads the lines of one sheet, choosing the table and filter from the first two
        /// characters of sheet_no, so sheet_no must have at least two characters. PH lines are
        /// limited to items present in t_rm_spec_price for that sheet. PM lines are filtered by
        /// other2 equal to clsflag. PZ lines come from t_pc_item_detail, using the same ALL rule as
        /// GetSpecSheet.
        /// </summary>
        public DataTable GetSpecSheetDetail(string sheet_no, string clsflag)
        {
            string sql = "select * from t_pc_price_flow_detail where sheet_no='" + SqlText(sheet_no) + "'";
            if (sheet_no.Substring(0, 2) == "PH")
                sql = sql + " and item_no in(select item_no from t_rm_spec_price where other3='" + SqlText(sheet_no) + "')";
            if(sheet_no.Substring(0, 2) == "PM")
               sql = "select * from t_pc_price_flow_detail where sheet_no='" + SqlText(sheet_no) + "' and other2 ='"+SqlText(clsflag)+"'";
            else if (sheet_no.Substring(0, 2) == "PZ")
            {
                if (clsflag.ToUpper() == "ALL")
                {
                    sql = "select * from t_pc_item_detail where sheet_no='" + SqlText(sheet_no) + "' and item_cls ='" + SqlText(clsflag) + "'";
                }
                else
                {//条件为不等于全部
                    sql = "select * from t_pc_item_detail where sheet_no='" + SqlText(sheet_no) + "' and itype='" + SqlText(clsflag) + "' and item_cls<>'ALL'";
                }
            }
            return SpCont.SParam.dbHelper.GetData(sql);
        }
        /// <summary>
        /// Deletes every plan of one branch from six plan tables in one batch without a
        /// transaction. A plan belongs to the branch when characters 3-4 of its plan_no equal
        /// branch_no.
        /// </summary>
        public void DeleteALLPromPlan(string branch_no)
        {
            branch_no = SqlText(branch_no);
            // len(plan_no) > 4 limits the deletes to plan numbers long enough to contain the two
            // branch characters after the two-letter prefix.
            string sql = @"delete from t_pub_plan_master where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';
                          delete from t_pub_plan_detail where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';
                          delete from t_pub_plan_detail_b where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';
                          delete from t_pub_plan_branch where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';
                          delete from t_pub_plan_flow where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';
                          delete from t_pub_plan_sendext where len(plan_no)> 4 and substring(plan_no,3,2)='" + branch_no + @"';";
            SpCont.SParam.dbHelper.ExecuteSql(sql);
        }
    }
}
