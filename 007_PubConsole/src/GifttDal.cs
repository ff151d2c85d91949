/*
 * Runs the SQL Server reads and writes for gift certificates, gift types, and the branch and item
 * lists attached to a type, all through the DBHelper held in _helper. Lookups build a SQL string,
 * usually with SqlParameter values, and pass it to GetData or GetSingle; certificate rows become
 * t_rm_gift_certificate objects through two mapping methods that match field by field. Save
 * methods pass an entity to GetInsertSql or GetUpdateSql and to GetInsertParamete, which agree on
 * parameter names of the form @column_N, and run the result inside a transaction from
 * BeginSQLTrans that is committed on success and rolled back on an exception. The three list saves
 * number each entity from 1 and send a batch once 1500 parameters have piled up. The query screens
 * call GetSqlWhereConditions before SetSheetWhereParams, because the second call trims and wraps
 * the very values the first one inspects.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace PubConsole
{
  /// <summary>
	/// 数据访问类:GifttDal
	/// </summary>
    public class GifttDal
	{
        /// <summary>
        /// Every query and transaction in this class goes through this helper, which the
        /// constructor stores as given; no other member here assigns it.
        /// </summary>
        private DBHelper _helper;
        public GifttDal(DBHelper helper) { _helper = helper; }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes 'a''b' once it is wrapped in quotes; null gives an empty string. It is used
        /// where this class builds IN lists from literals instead of parameters.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

		/// <summary>
		/// Counts gift type rows with this id and reports whether there are any; a null id is sent
		/// as an empty string. The count from GetSingle goes through SISString.TryInt, and only a
		/// result above zero means found.
		/// </summary>
		public bool ExistsGiftTypeId(string id)
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(gift_type_id) from t_pub_gift_type");
			strSql.Append(" where gift_type_id =@gift_type_id");
            SqlParameter[] parameters = { new SqlParameter("@gift_type_id", id ?? "") };
            object val = this._helper.GetSingle(strSql.ToString(), parameters);
            return SISString.TryInt(val) > 0;
		}

        /// <summary>
        /// Same count test as ExistsGiftTypeId for a certificate number, but the number is bound as
        /// a fixed-length Char(20) parameter and is passed without any null substitution.
        /// </summary>
        public bool ExistsGiftCertNo(string no)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(giftcert_no) from t_pub_gift_certificate");
            strSql.Append(" where giftcert_no =@giftcert_no");
            SqlParameter[] parameters = {
					new SqlParameter("@giftcert_no",SqlDbType.Char,20)			};
            parameters[0].Value = no;
            object val=_helper.GetSingle(strSql.ToString(), parameters);
            return SISString.TryInt(val) > 0;
        }

        /// <summary>
        /// True only when the certificate exists and currently has the given one-character status,
        /// so a false result alone does not tell a missing certificate from one in another state;
        /// ExistsGiftCertNo separates the two.
        /// </summary>
        public bool ExistsGiftCertNoByStatus(string giftcert_no, string status)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(giftcert_no) from t_pub_gift_certificate");
            strSql.Append(" where giftcert_no =@giftcert_no and status=@status");
            SqlParameter[] parameters = {
					new SqlParameter("@giftcert_no",SqlDbType.Char,20),	
                    new SqlParameter("@status",SqlDbType.Char,1)			};
            parameters[0].Value = giftcert_no;
            parameters[1].Value = status;
            object val = _helper.GetSingle(strSql.ToString(), parameters);
            return SISString.TryInt(val) > 0;
        }

        /// <summary>
        /// Loads the certificate with this number into a t_rm_gift_certificate, or returns null
        /// when GetData yields no table or no rows. TOP 1 without ORDER BY means that if the number
        /// occurred twice, the server would decide which row comes back.
        /// </summary>
        public t_rm_gift_certificate GetGiftCertNoModel(string giftcert_no)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  top 1 giftcert_no,gift_type,gift_money,oper_id,oper_date,status,begin_date,end_date,send_branch,flow_no,pay_oper,pay_date,pay_branch,card_id,vmplan_no,sale_flow_no,bag_no,Savelist_flowno,memo,memo1 from t_pub_gift_certificate ");
            strSql.Append(" where giftcert_no=@giftcert_no ");
            SqlParameter[] parameters = {
					new SqlParameter("@giftcert_no",SqlDbType.Char,20)			};
            parameters[0].Value = giftcert_no;

            DataTable ds = _helper.GetData(strSql.ToString(), parameters);
            if (ds != null && ds.Rows.Count > 0)
            {
                return DataRowToModel(ds.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetGiftCertNoModel but matching the given status as well, so null also
        /// covers a certificate that exists in another state.
        /// </summary>
        public t_rm_gift_certificate GetGiftCertNoByStatusModel(string giftcert_no, string status)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  top 1 giftcert_no,gift_type,gift_money,oper_id,oper_date,status,begin_date,end_date,send_branch,flow_no,pay_oper,pay_date,pay_branch,card_id,vmplan_no,sale_flow_no,bag_no,Savelist_flowno,memo,memo1 from t_pub_gift_certificate where giftcert_no =@giftcert_no and status=@status");
            SqlParameter[] parameters = {
					new SqlParameter("@giftcert_no",SqlDbType.Char,20),	
                    new SqlParameter("@status",SqlDbType.Char,1)			};
            parameters[0].Value = giftcert_no;
            parameters[1].Value = status;

            DataTable ds = _helper.GetData(strSql.ToString(), parameters);
            if (ds.Rows.Count > 0)
            {
                return DataRowToModel(ds.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// Copies one row into a new t_rm_gift_certificate; a null row gives an object with every
        /// field at its default. Each column is read by name, so the row's table must contain every
        /// mapped column or the indexer throws. Database NULLs arrive as DBNull.Value, which is not
        /// C# null, so string fields become an empty string, while money and date fields are
        /// skipped because the text of DBNull is empty.
        /// </summary>
        public t_rm_gift_certificate DataRowToModel(DataRow row)
        {
            t_rm_gift_certificate model = new t_rm_gift_certificate();
            if (row != null)
            {
                if (row["giftcert_no"] != null)
                {
                    model.giftcert_no = row["giftcert_no"].ToString();
                }
                if (row["gift_type"] != null)
                {
                    model.gift_type = row["gift_type"].ToString();
                }
                // Money and dates are rebuilt from their text with decimal.Parse and
                // DateTime.Parse, so the round trip depends on the current culture formatting and
                // then reading back the same text.
                if (row["gift_money"] != null && row["gift_money"].ToString() != "")
                {
                    model.gift_money = decimal.Parse(row["gift_money"].ToString());
                }
                if (row["oper_id"] != null)
                {
                    model.oper_id = row["oper_id"].ToString();
                }
                if (row["oper_date"] != null && row["oper_date"].ToString() != "")
                {
                    model.oper_date = DateTime.Parse(row["oper_date"].ToString());
                }
                if (row["status"] != null)
                {
                    model.status = row["status"].ToString();
                }
                if (row["begin_date"] != null && row["begin_date"].ToString() != "")
                {
                    model.begin_date = DateTime.Parse(row["begin_date"].ToString());
                }
                if (row["end_date"] != null && row["end_date"].ToString() != "")
                {
                    model.end_date = DateTime.Parse(row["end_date"].ToString());
                }
                if (row["send_branch"] != null)
                {
                    model.send_branch = row["send_branch"].ToString();
                }
                if (row["flow_no"] != null)
                {
                    model.flow_no = row["flow_no"].ToString();
                }
                if (row["pay_oper"] != null)
                {
                    model.pay_oper = row["pay_oper"].ToString();
                }
                if (row["pay_date"] != null && row["pay_date"].ToString() != "")
                {
                    model.pay_date = DateTime.Parse(row["pay_date"].ToString());
                }
                if (row["pay_branch"] != null)
                {
                    model.pay_branch = row["pay_branch"].ToString();
                }
                if (row["card_id"] != null)
                {
                    model.card_id = row["card_id"].ToString();
                }
                if (row["vmplan_no"] != null)
                {
                    model.vmplan_no = row["vmplan_no"].ToString();
                }
                if (row["sale_flow_no"] != null)
                {
                    model.sale_flow_no = row["sale_flow_no"].ToString();
                }
                if (row["bag_no"] != null)
                {
                    model.bag_no = row["bag_no"].ToString();
                }
                // Savelist_flowno is selected by the queries that feed this method but is not
                // copied to the model.
                if (row["memo"] != null)
                {
                    model.memo = row["memo"].ToString();
                }
                if (row["memo1"] != null)
                {
                    model.memo1 = row["memo1"].ToString();
                }
            }
            return model;
        }

        /// <summary>
        /// 获取礼券类型信息
        /// </summary>
        /// <param name="objWhere"></param>
        /// <returns></returns>
        public DataTable GetGiftType(SheetQueryParamsEntity objWhere)
        {
            // Lists gift types for the query screen, filling in the class name with a correlated
            // subquery, so a type whose class row is missing still appears with a null class name.
            // The fixed 1 = 1 lets each optional filter from GetSqlWhereConditions begin with AND.
            // The conditions are appended before SetSheetWhereParams runs in the return statement,
            // and that order matters because SetSheetWhereParams rewrites objWhere in place.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@" select gift_type_id,gift_type_name,type_flag,gift_range,Gift_cond,Gift_sum,not_giftflag,not_promotion_item,
                             gift_class_id,gift_class_name = (select gift_class_name from t_pub_gift_class 
                               where t_pub_gift_class.gift_class_id= t_pub_gift_type.gift_class_id),
                             gift_type,iorgi_flag ,double_use,not_spec_item,vipsale_ispv,keep_send_lqorgift,everyday_usernum
                             from t_pub_gift_type where 1 = 1 ");
            strSql.Append(GetSqlWhereConditions("t_pub_gift_type", objWhere));
            strSql.Append(" order by gift_type_id asc");

            return this._helper.GetData(strSql.ToString(), SetSheetWhereParams(objWhere));
        }

        /// <summary>
        /// 获取礼券信息
        /// </summary>
        /// <param name="objWhere"></param>
        /// <returns></returns>
        public DataTable GetGiftCert(SheetQueryParamsEntity objWhere)
        {
            // Lists certificates whose stored status is 1 or 5, joined to type, operator, branch
            // and member data. The displayed status turns a 1 whose END_DATE has passed into 5, so
            // the screen shows expiry without the table being updated. The left join keeps
            // certificates with no member row and shows an empty vip_name for them; the inner join
            // on t_pub_gift_type drops any certificate whose type row is gone.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@" SELECT t_pub_gift_certificate.giftcert_no,   
            t_pub_gift_certificate.gift_type,   
            (select gift_type_name from t_pub_gift_type where  t_pub_gift_type.gift_type_id = t_pub_gift_certificate.gift_type) as gift_type_name,
             t_pub_gift_certificate.gift_money,   
             t_pub_gift_certificate.oper_id,  
             (select oper_name from t_sys_operator where  t_sys_operator.oper_id = t_pub_gift_certificate.oper_id) as oper_name,
            t_pub_gift_certificate.oper_date,   
            status = (CASE WHEN STATUS = '1' AND GETDATE() > END_DATE THEN '5' ELSE STATUS END),
             t_pub_gift_certificate.begin_date,    
             t_pub_gift_certificate.end_date,   
             t_pub_gift_certificate.send_branch,
            (select branch_name from t_bd_branch_info where  t_bd_branch_info.branch_no = t_pub_gift_certificate.send_branch) as branch_name,   
             t_pub_gift_certificate.flow_no,   
             t_pub_gift_certificate.pay_oper,   
             t_pub_gift_certificate.pay_date,   
            t_pub_gift_certificate.pay_branch,
			t_pub_gift_certificate.memo,   
			t_pub_gift_certificate.memo1,
			t_pub_gift_certificate.card_id ,
			isnull(vip_name,'') as vip_name,
			t_pub_gift_certificate.vmplan_no,
			t_pub_gift_certificate.sale_flow_no,
			gift_type_flag = t_pub_gift_type.gift_type
             FROM t_pub_gift_certificate left join t_rm_vip_info on t_pub_gift_certificate.card_id  =   t_rm_vip_info.card_id
			inner join t_pub_gift_type on t_pub_gift_type.gift_type_id = t_pub_gift_certificate.gift_type
             WHERE (t_pub_gift_certificate.status in ('1','5')) ");
            // The filters are built from the raw objWhere values first. SetSheetWhereParams then
            // trims the class id and wraps the search text, so swapping these two calls would
            // change which branch GetSqlWhereConditions takes; for example, C001 would already be
            // 001 and would no longer start with C.
            strSql.Append(GetSqlWhereConditions("t_pub_gift_certificate", objWhere));
            strSql.Append(" order by giftcert_no asc");

            return this._helper.GetData(strSql.ToString(), SetSheetWhereParams(objWhere));
        }

        /// <summary>
        /// 获类型信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetPubGiftType(string id)
        {
            // Returns the gift_type flag and the name of one type id; an unknown id yields an
            // empty table, and a null id is sent as an empty string.
            string sqlWords = "select gift_type,gift_type_name from t_pub_gift_type where gift_type_id=@gift_type_id";
            return _helper.GetData(sqlWords, new SqlParameter[] { new SqlParameter("@gift_type_id", id ?? "") });
        }

        /// <summary>
        /// Lists the branches assigned to a type with their names; the left join leaves branch_name
        /// null for a code that is missing from t_bd_branch_info. The constant isNew column of '0'
        /// marks every returned row as already stored. A call to GetGiftTypeBranch with a single
        /// string binds to this overload rather than the params overload below, because C# prefers
        /// a method that fits without expanding params.
        /// </summary>
        public DataTable GetGiftTypeBranch(string id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select a.gift_type_id,a.use_branch,b.branch_name,'0' as isNew from t_pub_gift_type_branch a left join t_bd_branch_info b on a.use_branch = b.branch_no  where gift_type_id=@gift_type_id ");
            strSql.Append(" order by a.use_branch asc");
            SqlParameter[] paramArray ={
                                         new SqlParameter("@gift_type_id", SqlDbType.VarChar, 10)};
            paramArray[0].Value = id;
            return this._helper.GetData(strSql.ToString(), paramArray);
        }

        /// <summary>
        /// Same shape as GetGiftTypeBranch(string), applied to the extra item list of a type and
        /// ordered by item number; item_name is null when the item is not in t_bd_item_info.
        /// </summary>
        public DataTable GetGiftTypeItem(string id)
        {
           StringBuilder strSql = new StringBuilder();
            strSql.Append(" select a.gift_type_id,a.item_no,b.item_name,'0' as isNew from t_pub_gift_type_extitem a left join t_bd_item_info b on a.item_no = b.item_no  where  gift_type_id=@gift_type_id ");
            strSql.Append(" order by a.item_no asc");
            SqlParameter[] paramArray ={
                                         new SqlParameter("@gift_type_id", SqlDbType.VarChar, 10)};
            paramArray[0].Value = id;
            return this._helper.GetData(strSql.ToString(), paramArray);
        }

        /// <summary>
        /// 处理查询参数
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual SqlParameter[] SetSheetWhereParams(SheetQueryParamsEntity model)
        {
            // Builds the two parameters shared by both query screens. Both are supplied even when
            // GetSqlWhereConditions added no clause that uses them. model.Gift_class_id must not
            // be null, since its Length is read.
            SqlParameter[] pars = new SqlParameter[] { 
                new SqlParameter("@gift_class_id", SqlDbType.VarChar,10),
                new SqlParameter("@gift_type_cond", SqlDbType.VarChar,50)
            };

            // A class id of four or more characters loses its first character, e.g. C001 becomes
            // 001, and that value is what gets compared; shorter values such as 001 pass through
            // unchanged. The entity itself is changed, so if the same object is queried again, a
            // value that is still four or more characters long loses another character.
            if (model.Gift_class_id.Length >= 4)
            {
                model.Gift_class_id = model.Gift_class_id.Substring(1);
            }
            pars[0].Value = model.Gift_class_id;

            // Non-empty search text is wrapped for a contains match, e.g. 88 becomes %88%. This is
            // also written back into the entity, so reusing the same object adds another pair of %
            // signs.
            if (!string.IsNullOrEmpty(model.Gift_type_cond))
            {
                model.Gift_type_cond = "%" + model.Gift_type_cond + "%";
            }

            pars[1].Value = model.Gift_type_cond;
           

            return pars;
        }

        /// <summary>
        /// 获得数据表的条件语句
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="objWhere"></param>
        /// <returns></returns>
        protected virtual string GetSqlWhereConditions(string tableName, SheetQueryParamsEntity objWhere)
        {
            // Returns extra AND clauses for the given table name, and an empty string for any
            // other name. It only reads objWhere, and it must see the values before
            // SetSheetWhereParams alters them.
            StringBuilder strSql = new StringBuilder();
            if (tableName == "t_pub_gift_type")
            {
                // For types, the class filter is an equality on gift_class_id and the search text
                // is matched against the id or the name. Both use the bound values, e.g. C001 in
                // the class field filters on 001, and ab in the search field matches ids or names
                // that contain ab.
                if (!string.IsNullOrEmpty(objWhere.Gift_class_id))
                {
                    strSql.Append(" AND " + tableName + ".gift_class_id = @gift_class_id ");
                }
                if (!string.IsNullOrEmpty(objWhere.Gift_type_cond))
                {
                    strSql.Append(" AND (" + tableName + ".gift_type_id like @gift_type_cond or " + tableName + ".gift_type_name like @gift_type_cond) ");
                }
            }
            else if (tableName == "t_pub_gift_certificate")
            {
                if (!string.IsNullOrEmpty(objWhere.Gift_class_id))
                {
                    // For certificates, a class id that starts with C becomes a class filter on
                    // the joined type table, and any other value is compared with the
                    // certificate's gift_type code. The non-empty check above is what makes the
                    // one-character Substring valid.
                    if (objWhere.Gift_class_id.Substring(0, 1) == "C")
                    {
                        strSql.Append(" AND t_pub_gift_type.gift_class_id = @gift_class_id ");
                    }
                    else
                    {
                        strSql.Append(" AND " + tableName + ".gift_type = @gift_class_id ");
                    }
                } 
                
                if (!string.IsNullOrEmpty(objWhere.Gift_type_cond))
                {
                    // The text matches the voucher number or the member card.
                    strSql.Append(" AND (" + tableName + ".giftcert_no like @gift_type_cond or " + tableName + ".card_id like @gift_type_cond) ");
                }
                // A QValidGift of 1 keeps certificates whose end_date is not before the current
                // server time; this compares full date-times, not just the day.
                if (objWhere.QValidGift == "1")
                {
                    strSql.Append(" AND " + tableName + ".end_date >= getdate() ");
                }
                // A QSaleGift of 1 keeps certificates that carry a sale flow number. len ignores
                // trailing spaces, so a blank value is excluded, and a NULL makes the test
                // unknown, which excludes the row as well.
                if (objWhere.QSaleGift == "1")
                {
                    strSql.Append(" AND len(" + tableName + ".sale_flow_no) > 0 ");
                }
            }
            return strSql.ToString();
        }
        /// <summary>
        /// Returns branches for the type-branch picker. When DbObjectExists reports a procedure
        /// named pr_pub_gifttype_branch, that procedure is executed with the argument text from
        /// listParms.GetProcSentence and the parameters in listParms.SqlParms. Otherwise a query is
        /// built here from ListParms, whose first entry must hold the caller's branch number.
        /// </summary>
        public DataTable GetGiftTypeBranchList(ListParams listParms)
        {
            StringBuilder strSql = new StringBuilder();
            if (_helper.DbObjectExists("pr_pub_gifttype_branch", "P"))
            {
                strSql.Append(" exec pr_pub_gifttype_branch  ");
                // When GetProcSentence returns an empty text, the procedure is executed with no
                // arguments after its name.
                string prosent = listParms.GetProcSentence();
                if (prosent.Length > 0)
                    strSql.Append(prosent);
                return this._helper.GetData(strSql.ToString(), listParms.SqlParms, false);
            }
            else
            {
                List<SqlParameter> plist = new List<SqlParameter>();
                // ListParms[0].Value must not be null; its text is trimmed before the comparisons
                // below.
                string branch_no = listParms.ListParms[0].Value.ToString().Trim();
                // A branch number of 00, 000 or 0000 lists every branch. Any other value becomes a
                // prefix match on as many leading characters as it has, e.g. 01 selects branches
                // where left(branch_no,2)='01'. An empty value gets a width of 2.
                if (branch_no == "00" || branch_no == "000" || branch_no == "0000")
                {
                    strSql.Append("select branch_no,branch_name  from t_bd_branch_info");
                }
                else
                {
                    int level_size = Convert.ToInt16(branch_no.Length);
                    if (level_size <= 0)
                        level_size = 2;
                    strSql.Append("select branch_no,branch_name from t_bd_branch_info where left(branch_no," + level_size.ToString() + ")=@branch_no");
                    plist.Add(new SqlParameter("@branch_no", branch_no));
                }
                // An optional third entry narrows the list to one exact branch unless it is empty
                // or ALL. The joining word depends on whether the text already contains where:
                // with 00 and 0103 the query ends where branch_no = @q_branch_no, and with 01 it
                // ends where left(branch_no,2)=@branch_no and branch_no = @q_branch_no.
                if (listParms.ListParms.Count >= 3)
                {
                    string qBranch_no = listParms.ListParms[2].Value.ToString().Trim();
                    if (qBranch_no.Length > 0 && qBranch_no != "ALL")
                    {
                        strSql.Append((strSql.ToString().IndexOf("where") == -1 ? " where " : " and ") + "branch_no = @q_branch_no");
                        plist.Add(new SqlParameter("@q_branch_no", qBranch_no));
                    }
                }
                return this._helper.GetData(strSql.ToString(), plist.ToArray());
            }
        }

        /// <summary>
        /// Looks up one item's number and name, optionally narrowed by the extra condition in
        /// ItemStatusSQL, which is appended as raw SQL after and; ItemStatusSQL must not be null.
        /// The prefix t_bd_item_info. is removed from that condition when a lower-cased search
        /// finds it after the first character, and Replace then matches only that exact lower-case
        /// spelling.
        /// </summary>
        public DataTable GetGiftTypeItemInfo(string item_no,string ItemStatusSQL)
        {
            string strWhere;
            strWhere = "select item_no,item_name from t_bd_item_info where item_no=@item_no";
            if (ItemStatusSQL.Length > 0)
            {
                if (ItemStatusSQL.ToLower().IndexOf("t_bd_item_info.") > 0)
                    ItemStatusSQL = ItemStatusSQL.Replace("t_bd_item_info.", "");
                strWhere = strWhere + " and " + ItemStatusSQL;
            }
            return this._helper.GetData(strWhere, new SqlParameter[] { new SqlParameter("@item_no", item_no ?? "") });
        }

        /// <summary>
        /// Tells whether any certificate uses this gift type id. DelGiftType does not look at
        /// certificates, so a caller that needs this check has to make it separately.
        /// </summary>
        public bool ExistsGiftCert(string id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(giftcert_no) from t_pub_gift_certificate");
            strSql.Append(" where gift_type=@gift_type");
            SqlParameter[] parameters = { new SqlParameter("@gift_type", id ?? "") };
            object val = _helper.GetSingle(strSql.ToString(), parameters);
            return SISString.TryInt(val) > 0;
        }

        /// <summary>
        /// Deletes a gift type together with its branch and item rows as one three-statement batch
        /// under a single transaction, so all three tables lose the id or none of them do. Success
        /// commits and returns true, even if no rows were affected; an exception rolls back, puts
        /// its message in errMsg and returns false. The transaction is opened before the try block,
        /// so a failure in BeginSQLTrans itself reaches the caller rather than errMsg.
        /// </summary>
        public bool DelGiftType(string id, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = @"delete from t_pub_gift_type where gift_type_id=@gift_type_id;
                               delete from t_pub_gift_type_branch where gift_type_id=@gift_type_id;
                               delete from t_pub_gift_type_extitem where gift_type_id=@gift_type_id; ";

                List<SqlParameter> plist = new List<SqlParameter>();
                SqlParameter p1 = new SqlParameter("@gift_type_id", SqlDbType.VarChar, 20);
                p1.Value = id;
                plist.Add(p1);

                // The single @gift_type_id parameter serves all three statements in the batch.
                this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts a certificate when operType is A and updates it for any other value, inside one
        /// transaction, with index 0 so every parameter name ends in _0. The parameters always come
        /// from GetInsertParamete. The update text does not reference status, send_branch, card_id,
        /// memo or source_type, so those parameters are sent but have no effect.
        /// </summary>
        public bool SaveGiftCert(string operType, t_pub_gift_certificate cert, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = "";
                if (operType == "A")
                {
                    sqlWords = this.GetInsertSql(cert, 0);
                }
                else
                {
                    sqlWords = this.GetUpdateSql(cert, 0);
                }

                List<SqlParameter> plist = new List<SqlParameter>();
                foreach (var p in this.GetInsertParamete(cert, 0))
                {
                    plist.Add(p);
                }

                this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        public bool SaveGiftCertList(List<t_pub_gift_certificate> certList, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = "";
                List<SqlParameter> plist = new List<SqlParameter>();
                // index starts at 1 here, while the single-row saves use 0; cnt counts only the
                // parameters waiting in the current batch.
                int index = 1, cnt = 0;
                sqlWords = "";
                foreach (t_pub_gift_certificate cert in certList)
                {
                    // Statements are separated by a line break and sent together as one batch at
                    // each flush.
                    sqlWords += this.GetInsertSql(cert, index) + "\r\n";
                    foreach (var p in this.GetInsertParamete(cert, index))
                    {
                        plist.Add(p);
                        cnt++;
                    }
                    index++;

                    // A batch is sent once it holds 1500 or more parameters, which keeps each
                    // request under the SQL Server limit of 2100. Each certificate adds 13
                    // parameters, so the first flush comes after 116 certificates with 1508
                    // parameters. index is not reset, so parameter names stay unique across
                    // batches.
                    if (cnt >= 1500)
                    {
                        this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                        sqlWords = string.Empty;
                        plist.Clear();
                        cnt = 0;
                    }
                }

                // Whatever remains after the last flush is sent here; an empty list sends nothing
                // and the transaction commits with no change.
                if (!string.IsNullOrEmpty(sqlWords))
                {
                    this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                }

                // The commit comes only after every batch has run, so a failure in a later batch
                // also rolls back the earlier batches sent under the same transaction.
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts a gift type when operType is A and otherwise updates it by gift_type_id, in one
        /// transaction with suffix _0. The update sets every column except the id and uses the id
        /// in its WHERE clause, so it references all sixteen parameters from GetInsertParamete.
        /// </summary>
        public bool SaveGiftType(string operType, t_pub_gift_type gtype, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = "";
                if (operType == "A")
                {
                    sqlWords = this.GetInsertSql(gtype, 0);
                }
                else
                {
                    sqlWords = this.GetUpdateSql(gtype, 0);
                }

                List<SqlParameter> plist = new List<SqlParameter>();
                foreach (var p in this.GetInsertParamete(gtype, 0))
                {
                    plist.Add(p);
                }

                this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Replaces the branch list of a type: the delete by id and all of the inserts share one
        /// transaction, so a failure leaves the old list in place. The inserts use each entity's
        /// own gift_type_id rather than id, so the two must match for the new rows to land under
        /// the type that was cleared. An empty list simply clears the type.
        /// </summary>
        public bool SaveGiftTypeBranch(string id, List<t_pub_gift_type_branch> bList, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlDelete = "delete from t_pub_gift_type_branch " +
                     " where gift_type_id = @gift_type_id";
                string sqlWords = "";
                List<SqlParameter> dlist = new List<SqlParameter>();
                dlist.Add(new SqlParameter("@gift_type_id", id ?? ""));
                // The delete runs first, so the inserted list replaces the stored one instead of
                // adding to it.
                this._helper.ExecuteSqlEx(sqlDelete, dlist, trans);

                List<SqlParameter> plist = new List<SqlParameter>();
                int index = 1, cnt = 0;
                sqlWords = "";
                foreach (t_pub_gift_type_branch b in bList)
                {
                    sqlWords += this.GetInsertSql(b, index) + "\r\n";
                    foreach (var p in this.GetInsertParamete(b, index))
                    {
                        plist.Add(p);
                        cnt++;
                    }
                    index++;

                    // Each branch row adds two parameters, so the first flush comes after 750 rows
                    // with exactly 1500 parameters.
                    if (cnt >= 1500)
                    {
                        this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                        sqlWords = string.Empty;
                        plist.Clear();
                        cnt = 0;
                    }
                }

                if (!string.IsNullOrEmpty(sqlWords))
                {
                    this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                }

                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Follows the same replace-in-one-transaction steps as SaveGiftTypeBranch, applied to
        /// t_pub_gift_type_extitem. Each row adds two parameters, so items are sent in batches of
        /// 750.
        /// </summary>
        public bool SaveGiftTypeItem(string id, List<t_pub_gift_type_extitem> iList, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlDelete = "delete from t_pub_gift_type_extitem " +
                     " where gift_type_id = @gift_type_id";
                string sqlWords = "";
                List<SqlParameter> dlist = new List<SqlParameter>();
                dlist.Add(new SqlParameter("@gift_type_id", id ?? ""));
                this._helper.ExecuteSqlEx(sqlDelete, dlist, trans);

                List<SqlParameter> plist = new List<SqlParameter>();
                int index = 1, cnt = 0;
                sqlWords = "";
                foreach (t_pub_gift_type_extitem item in iList)
                {
                    sqlWords += this.GetInsertSql(item, index) + "\r\n";
                    foreach (var p in this.GetInsertParamete(item, index))
                    {
                        plist.Add(p);
                        cnt++;
                    }
                    index++;

                    if (cnt >= 1500)
                    {
                        this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                        sqlWords = string.Empty;
                        plist.Clear();
                        cnt = 0;
                    }
                }

                if (!string.IsNullOrEmpty(sqlWords))
                {
                    this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                }

                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        public string GetInsertSql(IEntity entity, int index)
        {
            Type type = entity.GetType();
            StringBuilder strSql = new StringBuilder();
            if (type.Name == "t_pub_gift_type_branch")
            {
                strSql.Append("insert into t_pub_gift_type_branch(gift_type_id,use_branch) values (");
                strSql.Append("@gift_type_id{0},@use_branch{0}) ");
                return string.Format(strSql.ToString(), "_" + index.ToString());
            }
            else if (type.Name == "t_pub_gift_type_extitem")
            {
                strSql.Append("insert into t_pub_gift_type_extitem(gift_type_id,item_no) values (");
                strSql.Append("@gift_type_id{0},@item_no{0}) ");
            }
            else if (type.Name == "t_pub_gift_type")
            {
                strSql.Append(@"insert into t_pub_gift_type(gift_type_id ,gift_type_name,type_flag ,gift_range ,Gift_cond,Gift_sum ,not_giftflag,
                                not_promotion_item,gift_class_id,gift_type ,iorgi_flag ,double_use ,not_spec_item ,
                                vipsale_ispv,keep_send_lqorgift,everyday_usernum) values (");
                strSql.Append(@"@gift_type_id{0} ,@gift_type_name{0},@type_flag{0} ,@gift_range{0} ,@Gift_cond{0},@Gift_sum{0} ,@not_giftflag{0},
                                @not_promotion_item{0},@gift_class_id{0},@gift_type{0} ,@iorgi_flag{0} ,@double_use{0} ,@not_spec_item{0} ,
                                @vipsale_ispv{0},@keep_send_lqorgift{0},@everyday_usernum{0}) ");
            }
            else if (type.Name == "t_pub_gift_certificate")
            {
                // The certificate insert writes thirteen columns; the flow, payment and sale
                // columns are not written here.
                strSql.Append(@"insert into t_pub_gift_certificate(giftcert_no,gift_type,gift_money,oper_id,oper_date,status,begin_date,end_date,send_branch,card_id,memo,memo1,source_type)
                               values (");
                strSql.Append("@giftcert_no{0},@gift_type{0},@gift_money{0},@oper_id{0},@oper_date{0},@status{0},@begin_date{0},@end_date{0},@send_branch{0},@card_id{0},@memo{0},@memo1{0},@source_type{0}) ");
            }

            // Format replaces every {0} in one pass, e.g. index 0 gives @giftcert_no_0 and
            // @status_0 throughout the certificate statement.
            return string.Format(strSql.ToString(),"_" + index.ToString());
        }

        /// <summary>
        /// Builds the update statement with the same _index suffix as GetInsertSql. Only
        /// t_pub_gift_type and t_pub_gift_certificate are handled, and any other class gives an
        /// empty string. The certificate update leaves status, send_branch, card_id, memo and
        /// source_type as they are.
        /// </summary>
        public string GetUpdateSql(IEntity entity, int index)
        {
            Type type = entity.GetType();
            StringBuilder strSql = new StringBuilder();
            if (type.Name == "t_pub_gift_type")
            {
                strSql.Append(@"update t_pub_gift_type set gift_type_name = @gift_type_name{0},type_flag = @type_flag{0} ,gift_range = @gift_range{0},
                                Gift_cond = @Gift_cond{0},Gift_sum = @Gift_sum{0} ,not_giftflag = @not_giftflag{0},
                                not_promotion_item = @not_promotion_item{0},gift_class_id = @gift_class_id{0},gift_type = @gift_type{0},
                                iorgi_flag = @iorgi_flag{0} ,double_use = @double_use{0} ,not_spec_item =@not_spec_item{0}  ,
                                vipsale_ispv = @vipsale_ispv{0},keep_send_lqorgift = @keep_send_lqorgift{0},everyday_usernum = @everyday_usernum{0} ");
                strSql.Append(" where gift_type_id = @gift_type_id{0}");
            }
            else if (type.Name == "t_pub_gift_certificate")
            {
                strSql.Append(@"update t_pub_gift_certificate set gift_type = @gift_type{0},gift_money = @gift_money{0} ,oper_id = @oper_id{0},
                                oper_date = @oper_date{0},begin_date = @begin_date{0} ,end_date = @end_date{0},memo1 = @memo1{0} ");
                strSql.Append(" where giftcert_no = @giftcert_no{0}");
            }
            return string.Format(strSql.ToString(), "_" + index.ToString());
        }

        /// <summary>
        /// Creates the typed parameters that match GetInsertSql and GetUpdateSql for the same
        /// entity and index, or returns null for a class that is not listed. Array positions must
        /// follow the declaration order, since the values are assigned by index.
        /// </summary>
        public SqlParameter[] GetInsertParamete(IEntity entity, int index)
        {
            Type type = entity.GetType();
            if (type.Name == "t_pub_gift_type_branch")
            {
                t_pub_gift_type_branch obj = entity as t_pub_gift_type_branch;
                SqlParameter[] parameters = {
					new SqlParameter("@gift_type_id_"+index.ToString(),SqlDbType.VarChar,20),
					new SqlParameter("@use_branch_"+index.ToString(),SqlDbType.VarChar,20)
                    };
                parameters[ 0] .Value = obj.gift_type_id;
                parameters[ 1] .Value = obj.use_branch;
                return parameters;
            }
            else if (type.Name == "t_pub_gift_type_extitem")
            {
                t_pub_gift_type_extitem obj = entity as t_pub_gift_type_extitem;
                SqlParameter[] parameters = {
					new SqlParameter("@gift_type_id_"+index.ToString(),SqlDbType.VarChar,20),
					new SqlParameter("@item_no_"+index.ToString(),SqlDbType.VarChar,20)
                    };
                parameters[ 0] .Value = obj.gift_type_id;
                parameters[ 1] .Value = obj.item_no;
                return parameters;
            }
            else if (type.Name == "t_pub_gift_type")
            {
                t_pub_gift_type obj = entity as t_pub_gift_type;
                SqlParameter[] parameters = {
					new SqlParameter("@gift_type_id_"+index.ToString(),SqlDbType.VarChar,4),
					new SqlParameter("@gift_type_name_"+index.ToString(),SqlDbType.VarChar,20),
					new SqlParameter("@type_flag_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@gift_range_"+index.ToString(),SqlDbType.VarChar,255),
					new SqlParameter("@Gift_cond_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@Gift_sum_"+index.ToString(),SqlDbType.Decimal),
					new SqlParameter("@not_giftflag_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@not_promotion_item_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@gift_class_id_"+index.ToString(),SqlDbType.VarChar,4),
					new SqlParameter("@gift_type_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@iorgi_flag_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@double_use_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@not_spec_item_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@vipsale_ispv_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@keep_send_lqorgift_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@everyday_usernum_"+index.ToString(),SqlDbType.Int)
					};
                parameters[ 0] .Value = obj.gift_type_id;
                parameters[ 1] .Value = obj.gift_type_name;
                parameters[ 2] .Value = obj.type_flag;
                parameters[ 3] .Value = obj.gift_range;
                parameters[ 4] .Value = obj.gift_cond;
                parameters[ 5] .Value = obj.gift_sum;
                parameters[ 6] .Value = obj.not_giftflag;
                parameters[ 7] .Value = obj.not_promotion_item;
                parameters[ 8] .Value = obj.gift_class_id;
                parameters[ 9] .Value = obj.gift_type;
                parameters[10] .Value = obj.iorgi_flag;
                parameters[11] .Value = obj.double_use;
                parameters[12] .Value = obj.not_spec_item;
                parameters[13] .Value = obj.vipsale_ispv;
                parameters[14] .Value = obj.keep_send_lqorgift;
                parameters[15] .Value = obj.everyday_usernum;
                return parameters;
            }
            else if (type.Name == "t_pub_gift_certificate")
            {
                t_pub_gift_certificate obj = entity as t_pub_gift_certificate;
                SqlParameter[] parameters = {
					new SqlParameter("@giftcert_no_"+index.ToString(),SqlDbType.VarChar,20),
					new SqlParameter("@gift_type_"+index.ToString(),SqlDbType.VarChar,4),
					new SqlParameter("@gift_money_"+index.ToString(),SqlDbType.Decimal),
					new SqlParameter("@oper_id_"+index.ToString(),SqlDbType.VarChar,10),
					new SqlParameter("@oper_date_"+index.ToString(),SqlDbType.DateTime),
					new SqlParameter("@status_"+index.ToString(),SqlDbType.Char,1),
					new SqlParameter("@begin_date_"+index.ToString(),SqlDbType.DateTime),
					new SqlParameter("@end_date_"+index.ToString(),SqlDbType.DateTime),
					new SqlParameter("@send_branch_"+index.ToString(),SqlDbType.VarChar,20),
					new SqlParameter("@card_id_"+index.ToString(),SqlDbType.VarChar,30),
					new SqlParameter("@memo_"+index.ToString(),SqlDbType.VarChar,255),
					new SqlParameter("@memo1_"+index.ToString(),SqlDbType.VarChar,255),
                    new SqlParameter("@source_type_"+index.ToString(),SqlDbType.Char,1)};
                parameters[0].Value = obj.giftcert_no;
                parameters[1].Value = obj.gift_type;
                parameters[2].Value = obj.gift_money;
                parameters[3].Value = obj.oper_id;
                // The three dates receive a value only when the property is not null; otherwise
                // the parameter is left without a value.
                if (obj.oper_date != null)
                {
                    parameters[4].Value = obj.oper_date;
                }
                parameters[5].Value = obj.status;
                if (obj.begin_date != null)
                {
                    parameters[6].Value = obj.begin_date;
                }
                if (obj.end_date != null)
                {
                    parameters[7].Value = obj.end_date;
                }
                
                parameters[8].Value = obj.send_branch;
                parameters[9].Value = obj.card_id;
                parameters[10].Value = obj.memo;
                parameters[11].Value = obj.memo1;
                parameters[12].Value = obj.source_type;
                return parameters;
            }
            return null;
        }

        public string GetRangeClassName(string range, string flag)
        {
            // The appended | only adds an empty trailing piece, which the length check then skips.
            range += "|";

            string str = "";
            string result = "";

            string[] rangeList = range.Split(new char[] { '|' });
            if (rangeList.Length > 0)
            {
                for (int i = 0; i < rangeList.Length; i++)
                {
                    if (SISString.Str2Str(rangeList[i]).Length > 0)
                    {
                        // The first code opens the list with a parenthesis and each later code
                        // adds a comma, so three codes give ('a','b','c') once the closing
                        // parenthesis is added.
                        if (str == "")
                        {
                            str = "('" + EscapeSql(SISString.Str2Str(rangeList[i])) + "'";
                        }
                        else
                        {
                            str = str + ",'" + EscapeSql(SISString.Str2Str(rangeList[i])) + "'";
                        }
                    }
                }
                if (str.Length > 0)
                {
                    str += ")";
                }
            }

            if (str.Length > 0)
            {
                string sqlWords = "";
                if (flag == "I")
                {
                    sqlWords = "select item_name as cName from t_bd_item_info where item_no in " + str;
                }
                else if (flag == "C")
                {
                    sqlWords = "select item_clsname as cName from t_bd_item_cls where item_clsno in " + str;
                }
                else
                {
                    if (_helper.DbObjectExists("t_bd_item_brand", "U"))
                    {
                        sqlWords = "select item_brandname as cName from t_bd_item_brand where item_brandno in " + str;
                    }
                    else
                    {
                        sqlWords = "select code_name as cName from t_bd_base_code where type_no='PP' and code_id in " + str;
                    }
                }
                // The query runs without parameters because the codes are embedded as literals.
                // Names come back in database order, and codes with no match are simply absent.
                DataTable dt = this._helper.GetData(sqlWords);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string tName;
                    // Each name is read with SISString.TryStr and joined with |, so rows named A
                    // and B give A|B.
                    foreach (DataRow row in dt.Rows)
                    {
                        tName = SISString.TryStr(row["cName"]);
                        if (result == "")
                        {
                            result = tName;
                        }
                        else
                        {
                            result = result + "|" + tName;
                        }
                    }
                    return result;
                }
            }
            return "";
        }
        /// <summary>
        /// Uses the same code parsing and table choice as GetRangeClassName, but returns the code
        /// and name columns as a DataTable. In the base-code fallback the columns are aliased
        /// item_brandno and item_brandname, so both brand sources return the same column names.
        /// </summary>
        public DataTable GetRangeDataList(string range, string flag)
        {
            range += "|";

            string str = "";

            string[] rangeList = range.Split(new char[] { '|' });
            // result starts as a new DataTable with no columns, so the method returns a table even
            // when no code survives parsing.
            DataTable result = new DataTable();
            if (rangeList.Length > 0)
            {
                for (int i = 0; i < rangeList.Length; i++)
                {
                    if (SISString.Str2Str(rangeList[i]).Length > 0)
                    {
                        if (str == "")
                        {
                            str = "('" + EscapeSql(SISString.Str2Str(rangeList[i])) + "'";
                        }
                        else
                        {
                            str = str + ",'" + EscapeSql(SISString.Str2Str(rangeList[i])) + "'";
                        }
                    }
                }
                if (str.Length > 0)
                {
                    str += ")";
                }
            }

            if (str.Length > 0)
            {
                string sqlWords = "";
                if (flag == "I")
                {
                    sqlWords = "select item_no,item_name  from t_bd_item_info where item_no in " + str;
                }
                else if (flag == "C")
                {
                    sqlWords = "select item_clsno,item_clsname  from t_bd_item_cls where item_clsno in " + str;
                }
                else
                {
                    if (_helper.DbObjectExists("t_bd_item_brand", "U"))
                    {
                        sqlWords = "select item_brandno,item_brandname  from t_bd_item_brand where item_brandno in " + str;
                    }
                    else
                    {
                        sqlWords = "select code_id as item_brandno,code_name as item_brandname from t_bd_base_code where type_no='PP' and code_id in " + str;
                    }
                }
                // When codes exist, result is replaced by whatever GetData returns.
                result = this._helper.GetData(sqlWords);
            }
            return result;
        }

        /// <summary>
        /// Returns the member name for a card, converted by SISString.TryStr from whatever
        /// GetSingle returns.
        /// </summary>
        public string GetVipName(string card_id)
        {
            string sqlWords = "select vip_name from t_rm_vip_info where card_id=@card_id";
            return SISString.TryStr(_helper.GetSingle(sqlWords, new SqlParameter[] { new SqlParameter("@card_id", card_id ?? "") }));
        }

        /// <summary>
        /// True when any member row has this card id, regardless of its status or dates.
        /// </summary>
        public bool ExistsCardInfo(string card_id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(card_id) from t_rm_vip_info");
            strSql.Append(" where card_id=@card_id");
            object val = _helper.GetSingle(strSql.ToString(), new SqlParameter[] { new SqlParameter("@card_id", card_id ?? "") });
            return SISString.TryInt(val) > 0;
        }


        /// <summary>
        /// Stricter than ExistsCardInfo: the card must also have card_status 0, and the current
        /// server time must lie between vip_start_date and vip_end_date, inclusive at both ends.
        /// </summary>
        public bool ExistsCardStatusDate(string card_id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(card_id) from t_rm_vip_info");
            strSql.Append(" where card_id=@card_id and card_status = '0' and (getdate() between vip_start_date and vip_end_date)");
            object val = _helper.GetSingle(strSql.ToString(), new SqlParameter[] { new SqlParameter("@card_id", card_id ?? "") });
            return SISString.TryInt(val) > 0;
        }

        /// <summary>
        /// Returns the operator name for an id via SISString.TryStr; a null id is sent as an empty
        /// string.
        /// </summary>
        public string GetOperName(string oper_id)
        {
            string sqlWords = "select oper_name from t_sys_operator where oper_id=@oper_id";
            return SISString.TryStr(_helper.GetSingle(sqlWords, new SqlParameter[] { new SqlParameter("@oper_id", oper_id ?? "") }));
        }

        /// <summary>
        /// Returns the branch name for a branch number in the same way as GetOperName.
        /// </summary>
        public string GetBranchName(string branch_no)
        {
            string sqlWords = "select branch_name from t_bd_branch_info where branch_no=@branch_no";
            return SISString.TryStr(_helper.GetSingle(sqlWords, new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") }));
        }

        /// <summary>
        /// Deletes a certificate only while its status is null, 1 or 5. When no row matches,
        /// because the number is unknown or the status has changed, the transaction is rolled back
        /// and a fixed message is returned in errMsg; otherwise the transaction commits.
        /// </summary>
        public bool DelGiftCert(string no, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = "delete from t_pub_gift_certificate where giftcert_no=@giftcert_no and (status is null or status in('1','5')) ;";
                List<SqlParameter> plist = new List<SqlParameter>();
                SqlParameter p1 = new SqlParameter("@giftcert_no", SqlDbType.VarChar, 20);
                p1.Value = no;
                plist.Add(p1);

                int retval = this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                // The return value of ExecuteSqlEx is treated as the affected row count, so 0
                // means the WHERE clause found no certificate it could delete.
                if (retval == 0)
                {
                    trans.Rollback();
                    errMsg = "可能礼券已被删除或状态已发生变化！";
                    return false;
                }
                else
                {
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets status 4 under the same status condition and with the same result handling as
        /// DelGiftCert, so the row is kept rather than removed.
        /// </summary>
        public bool CancelGiftCert(string no, out string errMsg)
        {
            errMsg = "";
            IDbTransaction trans = this._helper.BeginSQLTrans();
            try
            {
                string sqlWords = "update t_pub_gift_certificate set status='4' where giftcert_no=@giftcert_no and (status is null or status in('1','5')) ;";
                List<SqlParameter> plist = new List<SqlParameter>();
                SqlParameter p1 = new SqlParameter("@giftcert_no", SqlDbType.VarChar, 20);
                p1.Value = no;
                plist.Add(p1);

                int retval = this._helper.ExecuteSqlEx(sqlWords, plist, trans);
                if (retval == 0)
                {
                    trans.Rollback();
                    errMsg = "可能礼券已被删除或状态已发生变化！";
                    return false;
                }
                else
                {
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                trans.Rollback();
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 使用礼品券
        /// </summary>
        /// <param name="optType">0->收费使用,1->收费撤单,2->收费退货,3->销售删除</param>
        public bool GiftCertUse(string optType, string no, string flow_no, string pay_oper, string pay_branch, string memo, out string errMsg)
        {
            // Each optType selects one update statement, run through ExecuteSql without any
            // transaction opened here. Zero affected rows returns false with the fixed message,
            // and an exception returns false with its own message.
            errMsg = "";
            try
            {
                string sqlWords = string.Empty;
                SqlParameter[] parameters = null;
                if (optType == "0")
                {
                    // Type 0 marks the certificate as paid with status 2, storing the flow number,
                    // operator, branch and server time; the WHERE clause matches the number only,
                    // whatever the current status.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '2', flow_no = @flow_no, pay_oper = @pay_oper, pay_date = GETDATE(), pay_branch = @pay_branch,memo = @memo WHERE giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@pay_oper",SqlDbType.Char,6),
                        new SqlParameter("@pay_branch",SqlDbType.Char,6),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = flow_no;
                    parameters[2].Value = pay_oper;
                    parameters[3].Value = pay_branch;
                    parameters[4].Value = memo;
                }
                else if (optType == "1")
                {
                    // Type 1 sets status 4 on every status-1 certificate whose savelist_flowno
                    // equals flow_no, so one call can change several rows.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '4', memo = @memo
                        WHERE savelist_flowno = @flow_no AND status = '1'";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = flow_no;
                    parameters[1].Value = memo;
                }
                else if (optType == "2")
                {
                    // Type 2 puts a certificate back to status 1 and blanks the flow, operator and
                    // branch fields, with pay_date set to null.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '1', flow_no = '', pay_oper = '', pay_date = null, pay_branch = '',memo = @memo WHERE giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = memo;
                }
                else if (optType == "3")
                {
                    // Type 3 sets status 4 on one certificate, and only if it is still status 1
                    // and belongs to sale flow flow_no.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '4', memo = @memo WHERE sale_flow_no = @flow_no AND status = '1' and giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = flow_no;
                    parameters[2].Value = memo;
                }
                int retval = this._helper.ExecuteSql(sqlWords, parameters);
                if (retval == 0)
                {
                    errMsg = "可能礼券已被删除或状态已发生变化！";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Takes its fields from a GiftUseJson and runs the same four updates as the other
        /// GiftCertUse, with the same result handling, except for the pay_amt changes noted below.
        /// </summary>
        public bool GiftCertUse(Gift.GiftUseJson useJson, out string errMsg)
        {
            string optType = useJson.OptType;
            string no = useJson.GiftCertNo;
            string flow_no = useJson.FlowNo;
            string pay_oper = useJson.PayOper;
            string pay_branch = useJson.PayBranch;
            string memo = useJson.Memo;
            decimal payAmt = useJson.PayAmt;
            errMsg = "";
            try
            {
                string sqlWords = string.Empty;
                SqlParameter[] parameters = null;
                if (optType == "0")
                {
                    // Payment also stores PayAmt in pay_amt.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '2', flow_no = @flow_no, pay_oper = @pay_oper, pay_date = GETDATE(), pay_branch = @pay_branch,memo = @memo,pay_amt=@payAmt WHERE giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@pay_oper",SqlDbType.Char,6),
                        new SqlParameter("@pay_branch",SqlDbType.Char,6),
                        new SqlParameter("@memo",SqlDbType.VarChar,255),
                        new SqlParameter("@payAmt",SqlDbType.Decimal,9)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = flow_no;
                    parameters[2].Value = pay_oper;
                    parameters[3].Value = pay_branch;
                    parameters[4].Value = memo;
                    parameters[5].Value = payAmt;
                }
                else if (optType == "1")
                {
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '4', memo = @memo
                        WHERE savelist_flowno = @flow_no AND status = '1'";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = flow_no;
                    parameters[1].Value = memo;
                }
                else if (optType == "2")
                {
                    // Putting a certificate back to status 1 also resets pay_amt to 0.
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '1', flow_no = '', pay_oper = '', pay_date = null, pay_branch = '',memo = @memo,pay_amt=0 WHERE giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = memo;
                }
                else if (optType == "3")
                {
                    sqlWords = @"UPDATE t_pub_gift_certificate SET status = '4', memo = @memo WHERE sale_flow_no = @flow_no AND status = '1' and giftcert_no = @giftcert_no";
                    parameters = new SqlParameter[] { 
                        new SqlParameter("@giftcert_no",SqlDbType.Char,20),
                        new SqlParameter("@flow_no",SqlDbType.VarChar,30),
                        new SqlParameter("@memo",SqlDbType.VarChar,255)
                    };
                    parameters[0].Value = no;
                    parameters[1].Value = flow_no;
                    parameters[2].Value = memo;
                }
                int retval = this._helper.ExecuteSql(sqlWords, parameters);
                if (retval == 0)
                {
                    errMsg = "可能礼券已被删除或状态已发生变化！";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return false;
            }
        }

        public DataTable GetGiftType(string typeId)
        {
            string sql = "SELECT * FROM t_pub_gift_type ";
            if (!string.IsNullOrEmpty(typeId))
            {
                sql += "WHERE gift_type_id = @type_id";
            }
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@type_id", typeId) });
        }

        /// <summary>
        /// Returns the extra items of the given types with their names, using an IN list of escaped
        /// literals; 01 and 0'2 give IN ('01','0''2'). No ids means no WHERE clause and all rows.
        /// The inner join drops items that are missing from t_bd_item_info, and NOLOCK reads
        /// without waiting on writers, so uncommitted rows can appear.
        /// </summary>
        public DataTable GetGiftTypeExtItem(params string[] typeIds)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT a.gift_type_id, a.item_no, b.item_name
                FROM t_pub_gift_type_extitem a WITH(NOLOCK)
                INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no ");
            if (typeIds.Length > 0)
            {
                sql.Append("WHERE a.gift_type_id IN (");
                // The loop writes every id except the last with a trailing comma, and the last id
                // closes the list.
                for (int i = 0; i < typeIds.Length - 1; i++)
                {
                    sql.AppendFormat("'{0}',", EscapeSql(typeIds[i]));
                }
                sql.AppendFormat("'{0}')", EscapeSql(typeIds[typeIds.Length - 1]));
            }
            return _helper.GetData(sql.ToString());
        }

        /// <summary>
        /// Finds a certificate by number whose validity covers today, whatever its status. Style 23
        /// turns each date into yyyy-mm-dd text, so the comparison is by calendar day and inclusive
        /// at both ends: a certificate ending at any time on a day still matches for all of that
        /// day.
        /// </summary>
        public DataTable GetCertificateNoStatus(string giftNo)
        {
            string sql = @"SELECT * FROM t_pub_gift_certificate
                WHERE giftcert_no = @giftcert_no
                AND CONVERT(CHAR(10), GETDATE(), 23) BETWEEN CONVERT(CHAR(10), begin_date, 23) AND CONVERT(CHAR(10), end_date, 23)";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@giftcert_no", giftNo) });
        }

        /// <summary>
        /// Batch form of GetCertificateNoStatus using an IN list of escaped literals; an empty list
        /// returns null rather than an empty table.
        /// </summary>
        public DataTable GetBatchCertificateNoStatus(List<string> giftNos)
        {
            StringBuilder sql = new StringBuilder();
            if (giftNos.Count > 0)
            {
                sql.Append("SELECT * FROM t_pub_gift_certificate ");
                sql.Append("WHERE giftcert_no IN (");
                for (int i = 0; i < giftNos.Count - 1; i++)
                {
                    sql.AppendFormat("'{0}',", EscapeSql(giftNos[i]));
                }
                sql.AppendFormat("'{0}')", EscapeSql(giftNos[giftNos.Count - 1]));
                // The day window is appended after the IN list, so it applies to every listed
                // number.
                sql.Append(" AND CONVERT(CHAR(10), GETDATE(), 23) BETWEEN CONVERT(CHAR(10), begin_date, 23) AND CONVERT(CHAR(10), end_date, 23)");
                return _helper.GetData(sql.ToString());
            }
            return null;
        }

        /// <summary>
        /// Like GetCertificateNoStatus, but only a status-1 certificate matches.
        /// </summary>
        public DataTable GetCertificate(string giftNo)
        {
            string sql = @"SELECT * FROM t_pub_gift_certificate
                WHERE giftcert_no = @giftcert_no AND status = '1'
                AND CONVERT(CHAR(10), GETDATE(), 23) BETWEEN CONVERT(CHAR(10), begin_date, 23) AND CONVERT(CHAR(10), end_date, 23)";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@giftcert_no", giftNo) });
        }
        /// <summary>
        /// 主要用于原有单据信息中有显示旧券编号后面可用状态
        /// </summary>
        /// <param name="giftNo"></param>
        /// <returns></returns>
        public DataTable GetGiftinfo(string giftNo)
        {
            // Returns a status-1 certificate with display text: a type flag of 0 maps to one fixed
            // label and any other value to the second, and the operator and branch appear as
            // [code]name. Because of the left join, a missing type row takes the second label; a
            // missing operator or branch gives null in that column.
            string sqlStr = @" select   giftcert_no,
                                        (case when b.gift_type='0' then '代金券' else '折扣券'end)  gift_type,
                                        gift_money,
                                        (select '['+oper_id+']'+oper_name from  t_sys_operator where oper_id = a.oper_id) as oper_id,
                                        (case when status='1' then '可用' else '已用' end) status,
                                        begin_date,
                                        end_date,
                                        (select '['+send_branch+']'+branch_name from t_bd_branch_info where branch_no =a.send_branch) as send_branch
                                        from t_pub_gift_certificate a left join t_pub_gift_type b on a.gift_type = b.gift_type_id
                            where  giftcert_no = @giftNo and status='1'";
            SqlParameter[] parameters ={
                                          new SqlParameter("@giftNo",SqlDbType.VarChar)};
            parameters[0].Value = giftNo;

            DataTable dt = this._helper.GetData(sqlStr,parameters);
            return dt;
        }
        /// <summary>
        /// Runs the same day-based validity lookup as GetCertificateNoStatus, also with no status
        /// filter.
        /// </summary>
        public DataTable GetCertificateStatus(string giftNo)
        {
            string sql = @"SELECT * FROM t_pub_gift_certificate
                WHERE giftcert_no = @giftcert_no 
                AND CONVERT(CHAR(10), GETDATE(), 23) BETWEEN CONVERT(CHAR(10), begin_date, 23) AND CONVERT(CHAR(10), end_date, 23)";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@giftcert_no", giftNo) });
        }

        /// <summary>
        /// Counts status-2 certificates of one type and card that were paid on the server's current
        /// calendar day, since DATEDIFF in days is 0 only for the same day. The count comes back as
        /// a one-row, one-column DataTable rather than as a number.
        /// </summary>
        public DataTable GetTodayGiftTypeUseNum(string giftType, string cardID)
        {
            string sql = "SELECT COUNT(*) FROM t_pub_gift_certificate WHERE status = 2 AND DATEDIFF(dd, pay_date, GETDATE()) = 0 AND gift_type = @gift_type AND card_id = @card_id";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@gift_type", giftType ?? ""), new SqlParameter("@card_id", cardID ?? "") });
        }

        public DataTable GetGiftTypeInfoByGiftNo(params string[] giftNos)
        {
            SqlParameter[] parameters = new SqlParameter[giftNos.Length];
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT a.giftcert_no, b.not_giftflag
                    FROM t_pub_gift_certificate a
                    INNER JOIN t_pub_gift_type b ON a.gift_type = b.gift_type_id
                    WHERE a.giftcert_no IN (");
            // The last number closes the list, and each placeholder gets its own SqlParameter in
            // the same slot of parameters.
            for (int i = 0; i < giftNos.Length; i++)
            {
                if (i == giftNos.Length - 1)
                {
                    sql.AppendFormat("@gift_no{0})", i);
                }
                else
                {
                    sql.AppendFormat("@gift_no{0},", i);
                }
                parameters[i] = new SqlParameter(string.Format("@gift_no{0}", i), giftNos[i]);
            }
            return _helper.GetData(sql.ToString(), parameters);
        }

        /// <summary>
        /// Lists a member's status-1 certificates that are valid today by calendar day, with their
        /// type settings; gift_range_name is computed in the database by dbo.fn_get_giftrange from
        /// the type's range and flag.
        /// </summary>
        public DataTable GetVipValidGift(string cardId)
        {
            string sql = @"SELECT a.giftcert_no, a.gift_type, a.gift_money,
dbo.fn_get_giftrange(b.gift_range, b.type_flag) AS gift_range_name,
b.gift_type_name, b.gift_cond, b.gift_sum, b.not_giftflag, b.not_promotion_item,b.not_spec_item, b.gift_type AS gift_type_flag, 
b.iorgi_flag,b.vipsale_ispv,a.begin_date,a.end_date
FROM t_pub_gift_certificate a WITH(NOLOCK)
INNER JOIN t_pub_gift_type b WITH(NOLOCK) ON a.gift_type = b.gift_type_id
WHERE a.card_id = @card_id AND a.status = '1'
AND CONVERT(VARCHAR(10), GETDATE(), 23) BETWEEN CONVERT(VARCHAR(10), a.begin_date, 23) AND CONVERT(VARCHAR(10), a.end_date, 23)";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@card_id", cardId) });
        }

        /// <summary>
        /// Returns branch rows for several types through an IN list of escaped literals, or all
        /// rows when called with no ids. A single string argument binds to the other
        /// GetGiftTypeBranch overload instead.
        /// </summary>
        public DataTable GetGiftTypeBranch(params string[] typeIds)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT gift_type_id, use_branch FROM t_pub_gift_type_branch WITH(NOLOCK) ");
            if (typeIds.Length > 0)
            {
                sql.Append("WHERE gift_type_id IN (");
                for (int i = 0; i < typeIds.Length - 1; i++)
                {
                    sql.AppendFormat("'{0}',", EscapeSql(typeIds[i]));
                }
                sql.AppendFormat("'{0}')", EscapeSql(typeIds[typeIds.Length - 1]));
            }
            return _helper.GetData(sql.ToString());
        }

        /// <summary>
        /// Inserts a list of certificates through ExecuteSqlTran, one SqlTranParm per item. Every
        /// row starts with status 1 and the server time as oper_date, and the flow, payment,
        /// Savelist_flowno and memo1 columns are NULL. Returns whether ExecuteSqlTran reports more
        /// than zero; an exception is logged through LogWriter and its message is returned in
        /// errMsg.
        /// </summary>
        public bool GiftCertAdd(List<Gift.G_CertAdd> list, out string errMsg)
        {
            try
            {
                errMsg = "";
                List<SqlTranParm> sqlParms = new List<SqlTranParm>();
                int index = 0;
                foreach (var cert in list)
                {
                    // index is raised before it is used, so the first certificate gets the suffix
                    // _1 and each later one a new number, which keeps names unique across all
                    // items.
                    index++;
                    string sqlWords = @"INSERT INTO t_pub_gift_certificate
		                                   (giftcert_no,gift_type,gift_money,oper_id,oper_date,
		                                   status,begin_date,end_date,send_branch,flow_no,
		                                   pay_oper,pay_date,pay_branch,card_id,vmplan_no,
		                                   sale_flow_no,bag_no,Savelist_flowno,memo,memo1,source_type)
	                                 VALUES
		                                   (@giftcert_no{0},@gift_type{0},@gift_money{0},@oper_id{0},getdate(),
		                                   '1',@begin_date{0},@end_date{0},@send_branch{0},NULL,
		                                   NULL,NULL,NULL,@card_id{0},@vmplan_no{0},
		                                   @sale_flow_no{0},@bag_no{0},NULL,@memo{0},NULL,@source_type{0})";
                    // string.Format replaces {0} with _ and the index, so the third certificate's
                    // text uses @giftcert_no_3, which matches the names given to its parameters
                    // below.
                    sqlWords = string.Format(sqlWords, "_" + index.ToString());

                    SqlParameter[] parameters ={
				                    new SqlParameter("@giftcert_no_"+index.ToString(), SqlDbType.VarChar,20),
				                    new SqlParameter("@gift_type_"+index.ToString(), SqlDbType.Char,4),
				                    new SqlParameter("@gift_money_"+index.ToString(), SqlDbType.Decimal),
				                    new SqlParameter("@oper_id_"+index.ToString(), SqlDbType.Char,6),
				                    new SqlParameter("@begin_date_"+index.ToString(), SqlDbType.DateTime),
				                    new SqlParameter("@end_date_"+index.ToString(), SqlDbType.DateTime),
				                    new SqlParameter("@send_branch_"+index.ToString(), SqlDbType.VarChar,6),
				                    new SqlParameter("@card_id_"+index.ToString(), SqlDbType.VarChar,50),
				                    new SqlParameter("@vmplan_no_"+index.ToString(), SqlDbType.VarChar,20),
				                    new SqlParameter("@sale_flow_no_"+index.ToString(), SqlDbType.VarChar,30),
				                    new SqlParameter("@bag_no_"+index.ToString(), SqlDbType.VarChar,20),
				                    new SqlParameter("@memo_"+index.ToString(), SqlDbType.VarChar,255),
                                    new SqlParameter("@source_type_"+index.ToString(),SqlDbType.Char,1)
                        };
                    parameters[0].Value = cert.giftcert_no;
                    parameters[1].Value = cert.gift_type;
                    parameters[2].Value = cert.gift_money;
                    parameters[3].Value = cert.oper_id;
                    parameters[4].Value = cert.begin_date;
                    parameters[5].Value = cert.end_date;
                    parameters[6].Value = cert.send_branch;
                    // For SqlClient, a parameter value of plain null is not the same as
                    // DBNull.Value; DBNull.Value is what writes a database NULL, so each optional
                    // text field is mapped to it when absent.
                    if (cert.card_id == null)
                    {
                        parameters[7].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[7].Value = cert.card_id;
                    }
                    if (cert.vmplan_no == null)
                    {
                        parameters[8].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[8].Value = cert.vmplan_no;
                    }
                    if (cert.sale_flow_no == null)
                    {
                        parameters[9].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[9].Value = cert.sale_flow_no;
                    }
                    if (cert.bag_no == null)
                    {
                        parameters[10].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[10].Value = cert.bag_no;
                    }
                    if (cert.memo == null)
                    {
                        parameters[11].Value = DBNull.Value;
                    }
                    else
                    {
                        parameters[11].Value = cert.memo;
                    }

                    if (cert.source_type == null)
                    {
                        parameters[12].Value =DBNull.Value;
                    }
                    else
                    {
                        parameters[12].Value = cert.source_type;
                    }
                    

                    SqlTranParm sqlParm = new SqlTranParm();
                    sqlParm.CommandText = sqlWords;
                    sqlParm.Parameters = parameters;
                    sqlParms.Add(sqlParm);
                }
                // All items go to ExecuteSqlTran in one call, and its result must be above zero
                // for the method to return true.
                return _helper.ExecuteSqlTran(sqlParms) > 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteErrLog(e);
                errMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Single-row insert with the same defaults as the list form, except that memo1 and
        /// Savelist_flowno are not listed. It has no try block, so database errors reach the
        /// caller, and it returns true when at least one row was inserted.
        /// </summary>
        public bool GiftCertAdd(Gift.G_CertAdd certAdd)
        {
            string sqlWords = @"INSERT INTO t_pub_gift_certificate
		                                   (giftcert_no,gift_type,gift_money,oper_id,oper_date,
		                                   status,begin_date,end_date,send_branch,flow_no,
		                                   pay_oper,pay_date,pay_branch,card_id,vmplan_no,
		                                   sale_flow_no,bag_no,memo,source_type)
	                                 VALUES
		                                   (@giftcert_no,@gift_type,@gift_money,@oper_id,getdate(),
		                                   '1',@begin_date,@end_date,@send_branch,NULL,
		                                   NULL,NULL,NULL,@card_id,@vmplan_no,
		                                   @sale_flow_no,@bag_no,@memo,@source_type)";
            SqlParameter[] parameters ={
				                    new SqlParameter("@giftcert_no", SqlDbType.VarChar,20),
				                    new SqlParameter("@gift_type", SqlDbType.Char,4),
				                    new SqlParameter("@gift_money", SqlDbType.Decimal),
				                    new SqlParameter("@oper_id", SqlDbType.Char,6),
				                    new SqlParameter("@begin_date", SqlDbType.DateTime),
				                    new SqlParameter("@end_date", SqlDbType.DateTime),
				                    new SqlParameter("@send_branch", SqlDbType.VarChar,6),
				                    new SqlParameter("@card_id", SqlDbType.VarChar,50),
				                    new SqlParameter("@vmplan_no", SqlDbType.VarChar,20),
				                    new SqlParameter("@sale_flow_no", SqlDbType.VarChar,30),
				                    new SqlParameter("@bag_no", SqlDbType.VarChar,20),
				                    new SqlParameter("@memo", SqlDbType.VarChar,255),
                                    new SqlParameter("@source_type",SqlDbType.Char,1)
                        };
            parameters[0].Value = certAdd.giftcert_no;
            parameters[1].Value = certAdd.gift_type;
            parameters[2].Value = certAdd.gift_money;
            parameters[3].Value = certAdd.oper_id;
            parameters[4].Value = certAdd.begin_date;
            parameters[5].Value = certAdd.end_date;
            parameters[6].Value = certAdd.send_branch;
            if (certAdd.card_id == null)
            {
                parameters[7].Value = DBNull.Value;
            }
            else
            {
                parameters[7].Value = certAdd.card_id;
            }
            if (certAdd.vmplan_no == null)
            {
                parameters[8].Value = DBNull.Value;
            }
            else
            {
                parameters[8].Value = certAdd.vmplan_no;
            }
            if (certAdd.sale_flow_no == null)
            {
                parameters[9].Value = DBNull.Value;
            }
            else
            {
                parameters[9].Value = certAdd.sale_flow_no;
            }
            if (certAdd.bag_no == null)
            {
                parameters[10].Value = DBNull.Value;
            }
            else
            {
                parameters[10].Value = certAdd.bag_no;
            }
            if (certAdd.memo == null)
            {
                parameters[11].Value = DBNull.Value;
            }
            else
            {
                parameters[11].Value = certAdd.memo;
            }

            if (certAdd.source_type == null)
            {
                parameters[12].Value = DBNull.Value;
            }
            else
            {
                parameters[12].Value = certAdd.source_type;
            }

            int retval = _helper.ExecuteSql(sqlWords, parameters);
            return retval > 0;
        }

        /// <summary>
        /// Lists the numbers of the status-1 certificates recorded under one sale flow number.
        /// </summary>
        public DataTable GetFlowNoGift(string flowNo)
        {
            string sql = @"select giftcert_no from t_pub_gift_certificate where sale_flow_no = @flowNo and status = '1' ";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@flowNo", flowNo) });
        }

         /// <summary>
         /// Same sale flow lookup returning the status as well, with no status filter, so
         /// certificates in any status are included.
         /// </summary>
         public DataTable GetFlowNoGiftQueryDetails(string flowNo)
        {
            string sql = @"select giftcert_no,status from t_pub_gift_certificate where sale_flow_no = @flowNo";
            return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@flowNo", flowNo) });
        }
         /// <summary>
         /// Returns the detail columns of the status-1 certificates of one sale flow.
         /// </summary>
         public DataTable GetFlowNoGiftsByFlowNo(string flowNo)
         {
             string sql = @"select giftcert_no,begin_date,end_date,gift_money,memo,gift_type,sale_flow_no,flow_no from t_pub_gift_certificate where sale_flow_no = @flowNo and status = '1' ";
             return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@flowNo", flowNo) });
         }

         /// <summary>
         /// Returns a list holding at most one certificate, because of TOP 1, for a sale flow and
         /// issuing branch, or null rather than an empty list when nothing matches.
         /// </summary>
         public List<t_rm_gift_certificate> GetPubGiftCertificate(string sale_flow_no,string branchNo)
         {
             List<t_rm_gift_certificate> certList = new List<t_rm_gift_certificate>();
             StringBuilder strSql = new StringBuilder();
             strSql.Append("select  top 1 giftcert_no,gift_type,gift_money,oper_id,oper_date,status,begin_date,end_date,send_branch,flow_no,pay_oper,pay_date,pay_branch,card_id,vmplan_no,sale_flow_no,bag_no,Savelist_flowno,memo,memo1 from t_pub_gift_certificate ");
             strSql.Append(" where sale_flow_no=@sale_flow_no and send_branch=@branchNo");

             SqlParameter[] parameters = {
					new SqlParameter("@sale_flow_no",SqlDbType.VarChar,30),
					new SqlParameter("@branchNo",SqlDbType.Char,6)			};
             
             parameters[0].Value =sale_flow_no;
             parameters[1].Value = branchNo;

             DataTable ds = _helper.GetData(strSql.ToString(), parameters);
             if (ds != null && ds.Rows.Count > 0)
             {
                 certList.Add(GiftcertDataRowToModel(ds.Rows[0]));
                 return certList;
             }
             return null;
         }
         /// <summary>
         /// Returns all certificates of a sale flow and issuing branch, in any status, or null
         /// rather than an empty list when there are none.
         /// </summary>
         public List<t_rm_gift_certificate> GetPubGiftCertificateDetail(string sale_flow_no, string branchNo)
         {
             List<t_rm_gift_certificate> certList = new List<t_rm_gift_certificate>();
             StringBuilder strSql = new StringBuilder();
             strSql.Append("select giftcert_no,gift_type,gift_money,oper_id,oper_date,status,begin_date,end_date,send_branch,flow_no,pay_oper,pay_date,pay_branch,card_id,vmplan_no,sale_flow_no,bag_no,Savelist_flowno,memo,memo1 from t_pub_gift_certificate ");
             strSql.Append(" where sale_flow_no=@sale_flow_no and send_branch=@branchNo");

             SqlParameter[] parameters = {
					new SqlParameter("@sale_flow_no",SqlDbType.VarChar,30),
					new SqlParameter("@branchNo",SqlDbType.Char,6)			};
             
             parameters[0].Value =sale_flow_no;
             parameters[1].Value = branchNo;

             DataTable ds = _helper.GetData(strSql.ToString(), parameters);
             if (ds != null && ds.Rows.Count > 0)
             {
                 foreach (DataRow dr in ds.Rows)
                 {
                     certList.Add(GiftcertDataRowToModel(dr));
                 }
                
                 return certList;
             }
             return null;
         }
         /// <summary>
         /// Maps each field exactly as DataRowToModel does, with the same DBNull and culture
         /// behaviour.
         /// </summary>
         public t_rm_gift_certificate GiftcertDataRowToModel(DataRow row)
         {
             t_rm_gift_certificate model = new t_rm_gift_certificate();
             if (row != null)
             {
                 if (row["giftcert_no"] != null)
                 {
                     model.giftcert_no = row["giftcert_no"].ToString();
                 }
                 if (row["gift_type"] != null)
                 {
                     model.gift_type = row["gift_type"].ToString();
                 }
                 if (row["gift_money"] != null && row["gift_money"].ToString() != "")
                 {
                     model.gift_money = decimal.Parse(row["gift_money"].ToString());
                 }
                 if (row["oper_id"] != null)
                 {
                     model.oper_id = row["oper_id"].ToString();
                 }
                 if (row["oper_date"] != null && row["oper_date"].ToString() != "")
                 {
                     model.oper_date = DateTime.Parse(row["oper_date"].ToString());
                 }
                 if (row["status"] != null)
                 {
                     model.status = row["status"].ToString();
                 }
                 if (row["begin_date"] != null && row["begin_date"].ToString() != "")
                 {
                     model.begin_date = DateTime.Parse(row["begin_date"].ToString());
                 }
                 if (row["end_date"] != null && row["end_date"].ToString() != "")
                 {
                     model.end_date = DateTime.Parse(row["end_date"].ToString());
                 }
                 if (row["send_branch"] != null)
                 {
                     model.send_branch = row["send_branch"].ToString();
                 }
                 if (row["flow_no"] != null)
                 {
                     model.flow_no = row["flow_no"].ToString();
                 }
                 if (row["pay_oper"] != null)
                 {
                     model.pay_oper = row["pay_oper"].ToString();
                 }
                 if (row["pay_date"] != null && row["pay_date"].ToString() != "")
                 {
                     model.pay_date = DateTime.Parse(row["pay_date"].ToString());
                 }
                 if (row["pay_branch"] != null)
                 {
                     model.pay_branch = row["pay_branch"].ToString();
                 }
                 if (row["card_id"] != null)
                 {
                     model.card_id = row["card_id"].ToString();
                 }
                 if (row["vmplan_no"] != null)
                 {
                     model.vmplan_no = row["vmplan_no"].ToString();
                 }
                 if (row["sale_flow_no"] != null)
                 {
                     model.sale_flow_no = row["sale_flow_no"].ToString();
                 }
                 if (row["bag_no"] != null)
                 {
                     model.bag_no = row["bag_no"].ToString();
                 }
                 if (row["memo"] != null)
                 {
                     model.memo = row["memo"].ToString();
                 }
                 if (row["memo1"] != null)
                 {
                     model.memo1 = row["memo1"].ToString();
                 }
             }
             return model;
         }

         /// <summary>
         /// Lists a member's status-1 certificates that are valid today by calendar day, with type
         /// settings and the allowed branch from t_pub_gift_branch. A certificate passes when it
         /// has a branch row for branchNo or ALL, or no branch row at all, because the left join
         /// then gives NULL. double_use and keep_send_lqorgift fall back to 0 when the type has no
         /// value.
         /// </summary>
         public DataTable GetVipValidGift(string cardId, string branchNo, string giftType)
         {
             string sql = @"SELECT a.*, b.gift_type_name, b.type_flag, b.gift_range, b.gift_cond, b.gift_sum,
                dbo.fn_get_giftrange(b.gift_range, b.type_flag) AS gift_range_name,isnull(b.double_use,0) double_use,isnull(b.keep_send_lqorgift,0) as keep_send_lqorgift,
                b.not_giftflag, b.not_promotion_item,b.not_spec_item, b.gift_type AS gift_type_flag, b.iorgi_flag,b.vipsale_ispv, c.use_branch,b.everyday_usernum
                FROM t_pub_gift_certificate a WITH(NOLOCK)
                LEFT JOIN t_pub_gift_type b WITH(NOLOCK) ON a.gift_type = b.gift_type_id
                LEFT JOIN t_pub_gift_branch c WITH(NOLOCK) ON a.giftcert_no = c.gift_no
                WHERE a.card_id = @card_id AND a.status = '1'
                AND (c.use_branch = @branch_no OR c.use_branch = 'ALL' OR c.use_branch IS NULL)
                AND CONVERT(VARCHAR(10), GETDATE(), 23) BETWEEN CONVERT(VARCHAR(10), a.begin_date, 23) AND CONVERT(VARCHAR(10), a.end_date, 23) ";
             // A non-empty giftType adds a match on the type's gift_type flag, with a missing flag
             // treated as 0; @gift_type is passed either way.
             if (!string.IsNullOrEmpty(giftType))
             {
                 sql += "AND ISNULL(b.gift_type, '0') = @gift_type";
             }
             return _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@card_id", cardId),
                 new SqlParameter("@branch_no", branchNo), new SqlParameter("@gift_type", giftType) });
         }

         /// <summary>
         /// True when t_pub_gift_certificate has any rows at all; Convert.ToInt32 reads the count
         /// returned by GetSingle.
         /// </summary>
         public bool ExistsPubGiftCert()
         {
             string sql = "select count(*) from t_pub_gift_certificate";
             return Convert.ToInt32(_helper.GetSingle(sql)) > 0;
         }

         /// <summary>
         /// Selects the same rows that ConvetPubGiftCert copies: status-1 rows of
         /// t_rm_gift_certificate whose end day, compared as yyyy-mm-dd text from style 121, is
         /// today or later, and whose number is not yet in t_pub_gift_certificate.
         /// </summary>
         public DataTable GetValidGiftCert()
         {
             string sql = @"SELECT giftcert_no, '9999', gift_money, oper_id, oper_date, status, begin_date, end_date, send_branch, flow_no,
                                    pay_oper, pay_date, pay_branch, card_id, vmplan_no, sale_flow_no, bag_no, savelist_flowno, memo, memo1
                         from t_rm_gift_certificate
                        WHERE status = '1'
                        and CONVERT(char(10), getdate(), 121) <= CONVERT(char(10), end_date, 121)
                        and not exists(select 1 from t_pub_gift_certificate where giftcert_no = t_rm_gift_certificate.giftcert_no)";
             return _helper.GetData(sql.ToString());
         }

         /// <summary>
         /// Deletes every row of t_pub_gift_certificate in one statement with no condition, outside
         /// any transaction, and returns nothing.
         /// </summary>
         public void DeleteALLPubGiftCert()
         {
             string sql = "delete from t_pub_gift_certificate";
             _helper.ExecuteSql(sql);
         }

         /// <summary>
         /// Copies still-valid status-1 certificates from t_rm_gift_certificate into
         /// t_pub_gift_certificate under type 999, first creating class 999 and type 999 if they
         /// are missing. Each statement runs on its own, so a failure during the copy leaves the
         /// class and type rows behind. sheetNums receives the row count from the copy; an
         /// exception is caught and its message, after a fixed prefix, goes to errMsg.
         /// </summary>
         public void ConvetPubGiftCert(DataTable dt, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
         {
             sheetNums = 0;
             errMsg = "";
             try
             {
                 // Both seed checks read count(1) through SISString.TryInt, and a row is inserted
                 // only when that count reads as zero.
                 string sql = "select count(1) from t_pub_gift_class where gift_class_id = '999'";
                 if (SISString.TryInt(_helper.GetSingle(sql)) == 0)
                 {
                     sql = "insert into t_pub_gift_class(gift_class_id, gift_class_name) values ('999', '传统券')";
                     _helper.ExecuteSql(sql);
                 }

                 sql = "select count(1) from t_pub_gift_type where gift_type_id = '999'";
                 if (SISString.TryInt(_helper.GetSingle(sql)) == 0)
                 {
                     sql = @"insert into t_pub_gift_type 
                            (gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, not_giftflag, not_promotion_item, gift_class_id, gift_type,
                            iorgi_flag, double_use, not_spec_item, vipsale_ispv, keep_send_lqorgift, everyday_usernum)
                            values ('999', '传统礼券', '0', '', '1', 0.00, '0', '0', '999', '0', 
                            '0', '0', '0', '0', '0', 0)";
                     _helper.ExecuteSql(sql);
                 }

                 // The not exists test skips numbers that are already present, so running this
                 // again copies only rows not yet in the target table.
                 sql = @"INSERT INTO t_pub_gift_certificate (giftcert_no, gift_type, gift_money, oper_id, oper_date, status, begin_date, end_date, send_branch, flow_no,
                        pay_oper, pay_date, pay_branch, card_id, vmplan_no, sale_flow_no, bag_no, Savelist_flowno, memo, memo1)
                        SELECT giftcert_no, '999', gift_money, oper_id, oper_date, status, begin_date, end_date, send_branch, flow_no,
                            pay_oper, pay_date, pay_branch, card_id, vmplan_no, sale_flow_no, bag_no, savelist_flowno, memo, memo1
                            from t_rm_gift_certificate
                        WHERE status = '1'
                        and CONVERT(char(10), getdate(), 121) <= CONVERT(char(10), end_date, 121)
                        and not exists(select 1 from t_pub_gift_certificate where giftcert_no = t_rm_gift_certificate.giftcert_no)";

                 sheetNums = _helper.ExecuteSql(sql);
             }
             catch (Exception e)
             {
                 errMsg = "数据转换失败：" + e.Message;
             }
         }

        #region 操作流水日志
         /// <summary>
         /// 添加操作日志
         /// </summary>
         /// <param name="msg">日志信息</param>
         /// <param name="oper_id">操作员</param>
         /// <param name="trans_no">操作流水</param>
         /// <returns></returns>
         public bool OperatorLog(string msg,string oper_id,string trans_no, string branch_no)
         {
             // Writes one row to t_pub_prom_operator_log with the server time and the local
             // machine name from SystemInformation.ComputerName. A null trans_no or msg becomes an
             // empty string, and the other values pass through SISString.Str2Str. An exception is
             // logged with LogWriter and becomes false rather than propagating.
             try
             {
                 string computer_name = SystemInformation.ComputerName;
                 string sql = "insert into t_pub_prom_operator_log(oper_date,oper_id,computer_name,trans_no,memo,branch_no)";
                 sql += "values(getdate(),@oper_id,@computer_name,@trans_no,@memo,@branch_no)";
                 SqlParameter[] parameters = {
                     new SqlParameter("@oper_id", SISString.Str2Str(oper_id)),
                     new SqlParameter("@computer_name", SISString.Str2Str(computer_name)),
                     new SqlParameter("@trans_no", trans_no ?? ""),
                     new SqlParameter("@memo", msg ?? ""),
                     new SqlParameter("@branch_no", SISString.Str2Str(branch_no)) };

                 return this._helper.ExecuteSql(sql, parameters) > 0;
             }
             catch (Exception ex)
             {
                 LogWriter.WriteErrLog(ex);
                 return false;
             }
         }
        #endregion

         #region 将一下两个查询方法提到方法层
         /// <summary>
         /// 获得数据列表
         /// </summary>
         public List<t_pub_plan_rule> GetPlanRuleList(string strWhere)
         {
             // Returns the distinct rule number and description pairs from t_pub_plan_rule, with
             // strWhere appended as raw SQL after where when it is not blank; strWhere must not be
             // null. The result is an empty list, never null, when no rows come back.
             List<t_pub_plan_rule> orderList = new List<t_pub_plan_rule>();
             StringBuilder strSql = new StringBuilder();
             strSql.Append("select distinct rule_no,rule_describe ");
             strSql.Append(" FROM t_pub_plan_rule ");
             if (strWhere.Trim() != "")
             {
                 strSql.Append(" where " + strWhere);
             }
             DataTable ds = _helper.GetData(strSql.ToString());
             if (ds != null && ds.Rows.Count > 0)
             {
                 foreach (DataRow row in ds.Rows)
                 {
                     orderList.Add(DataRowToRuleModel(row));
                 }
             }
             return orderList;
         }

         /// <summary>
         /// Copies the two columns into a t_pub_plan_rule; database NULLs become empty strings for
         /// the same DBNull reason as in DataRowToModel.
         /// </summary>
         public t_pub_plan_rule DataRowToRuleModel(DataRow row)
         {
             t_pub_plan_rule model = new t_pub_plan_rule();
             if (row != null)
             {
                 if (row["rule_no"] != null)
                 {
                     model.rule_no = row["rule_no"].ToString();
                 }
                 if (row["rule_describe"] != null)
                 {
                     model.rule_describe = row["rule_describe"].ToString();
                 }
             }
             return model;
         }

         #endregion
	}
}
