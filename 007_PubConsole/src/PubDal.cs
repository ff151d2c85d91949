/*
 * Reads and writes configuration tables through a shared DBHelper: system parameters
 * (t_sys_system), item unit mappings (t_rm_invoice_item_unit), screen layout descriptions
 * (t_sys_vardescription), run flags (t_sys_reco_flag) and POS host records. The three bulk saves
 * work the same way. They open one transaction, build a T-SQL statement for each DataTable row,
 * and give each row's parameters a numeric suffix so many rows can share one command. They send
 * the batch whenever the next row would pass MaxBatchParameters, and commit only after the last
 * batch. The small query methods each run one parameterized statement and return a DataTable, a
 * bool or a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace PubConsole
{
    public class PubDal
    {
        /// <summary>
        /// Every method except SetWorkingFlag sends its commands through this helper;
        /// SetWorkingFlag uses the DBHelper passed to it.
        /// </summary>
        private DBHelper _helper;

        // Kept below the server's limit of 2100 parameters per request.
        private const int MaxBatchParameters = 2000;

        public PubDal(DBHelper helper)
        {
            this._helper = helper;
        }

        /// <summary>
        /// 获取系统参数表数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetSystemData(String sql)
        {
            // The caller supplies the complete query text, which runs with no parameters.
            return _helper.GetData(sql);
        }

        /// <summary>
        /// 判断电脑是否存在
        /// </summary>
        /// <returns></returns>
        public DataTable GetMachinePosId(string machineIp)
        {
            string sql = @"SELECT posid,status,hostip FROM t_sys_pos_status WHERE hostname = @hostname";
            // An empty table means no t_sys_pos_status row has a hostname equal to the argument.
            DataTable result = _helper.GetData(sql, new SqlParameter("@hostname", machineIp));

            return result;

        }

        /// <summary>
        /// 保存系统参数表数据
        /// </summary>
        /// <returns></returns>
        public bool SaveSystemData(DataTable dt)
        {
            //检查表是否有这个字段
            bool saveBranch = this.ExistsColumns("t_sys_system", "branch_no");
            // The column check runs before the transaction opens. Its result fixes, for every row
            // of this save, whether statements match and insert on branch_no as well as
            // sys_var_id.
            IDbTransaction trans = _helper.BeginSQLTrans();
            try
            {
                // Rows are concatenated into batches kept below the parameter limit, all sent in
                // one transaction. A failure on any row rolls back the whole save, so no settings
                // are half-written.
                string sqlInsertOrUpDate = string.Empty;
                List<SqlParameter> paraList = new List<SqlParameter>();
                // The suffix starts at 1 and keeps counting across batches, so each row in a batch
                // gets its own names such as @sys_var_id_1 and @sys_var_id_2.
                int index = 1;
                foreach (DataRow row in dt.Rows)
                {
                    // Each row adds four parameters, so a batch is sent before it would pass the
                    // limit SQL Server puts on the parameters of one request.
                    if (paraList.Count + 4 > MaxBatchParameters)
                    {
                        // With four parameters per row a batch holds 500 rows. After row 500 the
                        // list has 2000 entries, and for row 501 the test 2000 + 4 > 2000 sends
                        // the batch first.
                        _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);
                        sqlInsertOrUpDate = string.Empty;
                        paraList = new List<SqlParameter>();
                    }
                    // Statements are joined with CRLF into one multi-statement command, and their
                    // parameters build up in paraList in the same order.
                    sqlInsertOrUpDate = sqlInsertOrUpDate + this.GetInsertSqlForSYSSystem(index, saveBranch) + "\r\n";
                    //获取参数
                    foreach (SqlParameter sqlPara in GetParameteForSYSSystem(row, index))
                    {
                        paraList.Add(sqlPara);
                    }
                    index++;
                }
                // The last call sends the rows added since the most recent flush. For example,
                // 1203 rows go out as batches of 500, 500 and 203.
                _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);//此处调用的是带in参数的方法
                trans.Commit();
            }
            catch (Exception ex)
            {
                // After the rollback the caller receives a new Exception that carries only the
                // original message, not its type or stack trace.
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            // A failure throws rather than returning, so a call that returns always returns true.
            return true;
        }

        /// <summary>
        /// 返回生产sql
        /// </summary>
        /// <param name="index">参数下标</param>
        /// <returns>生成的sql</returns>
        private string GetInsertSqlForSYSSystem(int index, bool existsBranch)
        {
            // Builds a template where {0} stands for the row suffix. The statement updates the row
            // when the key already exists and inserts it otherwise.
            StringBuilder strSql = new StringBuilder();
            if (existsBranch)
            {
                // With branch_no present, a row is identified by branch_no and sys_var_id
                // together. Without it, the update touches every row carrying that sys_var_id.
                strSql.Append("if exists(SELECT sys_var_id FROM t_sys_system where branch_no = @branch_no{0} and sys_var_id =@sys_var_id{0}) ");                        
            }
            else
            {
                strSql.Append("if exists(SELECT sys_var_id FROM t_sys_system where  sys_var_id =@sys_var_id{0}) ");                       
            }
            strSql.Append(" begin ");
            if (existsBranch)
            {
                strSql.Append("Update t_sys_system set sys_var_value = @sys_var_value{0} where sys_var_id = @sys_var_id{0} and branch_no = @branch_no{0}");
            }
            else
            {
                strSql.Append("Update t_sys_system set sys_var_value = @sys_var_value{0} where sys_var_id = @sys_var_id{0}");
            }
            strSql.Append(" end ");
            strSql.Append("else ");
            strSql.Append(" begin ");
            if (existsBranch)
            {
                strSql.Append("insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value,branch_no");
                strSql.Append(") values (");
                strSql.Append("@sys_var_id{0},@sys_var_name{0},@sys_var_value{0},@branch_no{0}");
            }
            else
            {
                strSql.Append("insert into t_sys_system(sys_var_id,sys_var_name,sys_var_value");
                strSql.Append(") values (");
                strSql.Append("@sys_var_id{0},@sys_var_name{0},@sys_var_value{0}");
            }
            strSql.Append(") ");
            strSql.Append(" end ");

            // string.Format puts the suffix into each {0}, so index 7 gives names such as
            // @sys_var_id_7 and @branch_no_7.
            return string.Format(strSql.ToString(), "_" + index.ToString());
        }

        /// <summary>
        /// 生产集合参数
        /// </summary>
        /// <param name="row">Row值</param>
        /// <param name="index">参数下标</param>
        /// <returns>参数组</returns>
        private SqlParameter[] GetParameteForSYSSystem(DataRow row, int index)
        {
            // Always four parameters, even when the SQL has no branch_no, so the batch arithmetic
            // counts four per row. VarChar sizes 30, 40, 80 and 10 are the most SqlParameter sends
            // for each value.
            SqlParameter[] parameters = {
					new SqlParameter("@sys_var_id_"+index.ToString(), SqlDbType.VarChar,30),
					new SqlParameter("@sys_var_name_"+index.ToString(), SqlDbType.VarChar,40),
					new SqlParameter("@sys_var_value_"+index.ToString(), SqlDbType.VarChar,80),
					new SqlParameter("@branch_no_"+index.ToString(), SqlDbType.VarChar,10)};
            parameters[0].Value = SISString.TryStr(row["sys_var_id"]).Trim();
            parameters[1].Value = SISString.TryStr(row["sys_var_name"]).Trim();
            parameters[2].Value = SISString.TryStr(row["sys_var_value"]).Trim();
            // The DataTable needs a branch_no column even when the database table lacks it,
            // because DataRow throws for an unknown column name.
            parameters[3].Value = SISString.TryStr(row["branch_no"]).Trim();

            return parameters;
        }

        /// <summary>
        /// 保存货号计量单位数据
        /// </summary>
        /// <returns></returns>
        public bool SaveItem_Unit(DataTable dt)
        {
            // The save replaces the table contents. The leading delete runs in the same
            // transaction as the inserts, so a failure restores the old rows.
            IDbTransaction trans = _helper.BeginSQLTrans();
            try
            {
                // The delete travels only with the first batch, because the text is reset after
                // each flush.
                string sqlInsertOrUpDate = string.Empty;
                // After the delete empties the table, the exists-check in each row's upsert only
                // finds rows added earlier in this same save. A duplicate item_no therefore
                // updates in place, and the last row for that item wins.
                sqlInsertOrUpDate = "delete from t_rm_invoice_item_unit  \r\n";
                List<SqlParameter> paraList = new List<SqlParameter>();
                int index = 1;
                foreach (DataRow row in dt.Rows)
                {
                    // As in SaveSystemData, four parameters per row allow 500 rows per batch.
                    if (paraList.Count + 4 > MaxBatchParameters)
                    {
                        _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);
                        sqlInsertOrUpDate = string.Empty;
                        paraList = new List<SqlParameter>();
                    }
                    sqlInsertOrUpDate = sqlInsertOrUpDate + this.GetInsertSqlForItem_Unit(index) + "\r\n";
                    //获取参数
                    foreach (SqlParameter sqlPara in GetParameteFortem_Unit(row, index))
                    {
                        paraList.Add(sqlPara);
                    }
                    index++;
                }
                // With an empty table only the delete runs, so the save leaves
                // t_rm_invoice_item_unit empty.
                _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);//此处调用的是带in参数的方法
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Removes the seven fixed invoice_api_* settings in every branch, since the statement has
        /// no branch filter.
        /// </summary>
        public bool deleteSystem() {
            IDbTransaction trans = _helper.BeginSQLTrans();
            try
            {
                string sqlInsertOrUpDate = string.Empty;
                sqlInsertOrUpDate = "delete from t_sys_system where sys_var_id in('invoice_api_url','invoice_api_identity','invoice_api_appsecret','invoice_api_taxno','invoice_api_phone','invoice_api_address','invoice_api_account') ";
                // A null parameter list is passed because the statement contains only literals.
                _helper.ExecuteSqlEx(sqlInsertOrUpDate, null, trans);//此处调用的是带in参数的方法
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Empties the whole unit mapping table in its own transaction.
        /// </summary>
        public bool deleteItemUnit()
        {
            IDbTransaction trans = _helper.BeginSQLTrans();
            try
            {
                string sqlInsertOrUpDate = string.Empty;
                sqlInsertOrUpDate = "delete from t_rm_invoice_item_unit  \r\n";
                _helper.ExecuteSqlEx(sqlInsertOrUpDate, null, trans);//此处调用的是带in参数的方法
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 返回生产sql
        /// </summary>
        /// <param name="index">参数下标</param>
        /// <returns>生成的sql</returns>
        private string GetInsertSqlForItem_Unit(int index)
        {
            // Upserts a row keyed on item_no alone. The template uses the same {0} suffix scheme
            // as GetInsertSqlForSYSSystem.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("if exists(SELECT item_no FROM t_rm_invoice_item_unit where  item_no =@item_no{0}) " +
                               " begin " +
                               "Update t_rm_invoice_item_unit set unit_no = @unit_no{0},zunit_no=@zunit_no{0},zqty=@zqty{0} where item_no = @item_no{0}" +
                               " end " +
                               "else " +
                               " begin " +
                               "insert into t_rm_invoice_item_unit(item_no,unit_no,zunit_no,zqty");
            strSql.Append(") values (");
            strSql.Append("@item_no{0},@unit_no{0},@zunit_no{0},@zqty{0}");
            strSql.Append(") ");
            strSql.Append(" end ");

            // Index 12 gives @item_no_12, @unit_no_12, @zunit_no_12 and @zqty_12.
            return string.Format(strSql.ToString(), "_" + index.ToString());
        }

        /// <summary>
        /// 生产集合参数
        /// </summary>
        /// <param name="row">Row值</param>
        /// <param name="index">参数下标</param>
        /// <returns>参数组</returns>
        private SqlParameter[] GetParameteFortem_Unit(DataRow row, int index)
        {
            // The four names here must match the template from GetInsertSqlForItem_Unit for the
            // same index.
            SqlParameter[] parameters = {
					new SqlParameter("@item_no_"+index.ToString(), SqlDbType.VarChar,50),
					new SqlParameter("@unit_no_"+index.ToString(), SqlDbType.VarChar,50),
					new SqlParameter("@zunit_no_"+index.ToString(), SqlDbType.VarChar,50),
					new SqlParameter("@zqty_"+index.ToString(), SqlDbType.Decimal,9)};
            parameters[0].Value = SISString.TryStr(row["item_no"]).Trim();
            parameters[1].Value = SISString.TryStr(row["unit_no"]).Trim();
            parameters[2].Value = SISString.TryStr(row["zunit_no"]).Trim();
            // zqty goes through SISString.TryDec into a Decimal parameter, while the three code
            // columns go in as trimmed strings.
            parameters[3].Value = SISString.TryDec(row["zqty"]);

            return parameters;
        }


        public DataTable GetDefaultBranch(string branchNo)
        {          

            // Counts the t_sys_system rows of each branch whose code is six characters after
            // left-trim. It leaves out '000' and the given branch, and takes the display name from
            // dbo.fn_get_branch_name.
            string sql = @" select count(1) as num ,dbo.fn_get_branch_name(branch_no) as branch_name,branch_no
                               from t_sys_system where branch_no <>'000' and branch_no <>@branch_no and len(ltrim(branch_no)) = 6 group by branch_no ";
            return _helper.GetData(sql, new SqlParameter("@branch_no", branchNo));
        }

        public DataTable GetDefaultPOS( string posId)
        {
            // Same count for four-character codes, matched to t_sys_pos_status where posid equals
            // branch_no. Because of the left join, branch_name is NULL when no POS row matches,
            // and the given posId is the one code left out.
            string sql = @" select count(1) as num ,t_sys_pos_status.hostname as branch_name,t_sys_system.branch_no
                               from t_sys_system left join t_sys_pos_status on(t_sys_pos_status.posid = t_sys_system.branch_no) 
                               where t_sys_system.branch_no <>'000' and t_sys_system.branch_no <>@branch_no and len(ltrim(t_sys_system.branch_no)) = 4 
                               group by t_sys_pos_status.hostname,t_sys_system.branch_no  ";
            return _helper.GetData(sql, new SqlParameter("@branch_no", posId));
        }

        /// <summary>
        /// 是否存在某表是否存在某字段
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="column">字段名</param>
        /// <returns></returns>
        public bool ExistsColumns(string table, string column)
        {
            object val = null;
            int count = 0;

            // Looks in the syscolumns catalog for a column of that name in an object of that name.
            // Null arguments become empty strings, which match nothing.
            string strSql = "select 1 from syscolumns where object_name(id) = @table and [name] = @column";
            DataTable dt = _helper.GetData(strSql, new SqlParameter[] {
                new SqlParameter("@table", table ?? string.Empty),
                new SqlParameter("@column", column ?? string.Empty) });
            // No result table, no rows or no columns leave val null, and the method returns false.
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0)
            {
                val = dt.Rows[0][0];
            }

            if ((val == null) || (val == DBNull.Value))
            {
                return false;
            }

            // The query selects the literal 1, so any match parses to 1 and returns true. Any
            // other value leaves the result false.
            int.TryParse(val.ToString(), out count);
            if (count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <param name="var_id">T_SYS_RECO_FLAG表里的sys_var_id</param>
        /// <returns></returns>
        public string GetWorkingFlag(string var_id)
        {
            // Reads the first sys_var_value for the id, with an empty default passed to
            // SISString.TryStr for the case where no row came back.
            string sql = "select sys_var_value from t_sys_reco_flag where sys_var_id = @var_id";
            DataTable dt = _helper.GetData(sql, new SqlParameter[] { new SqlParameter("@var_id", var_id ?? string.Empty) });
            Object obj = null;
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0)
            {
                obj = dt.Rows[0][0];
            }
            return SISString.TryStr(obj, "");
        }

        public IDbTransaction SetWorkingFlag(string var_id,DBHelper helper)
        {
            // The transaction belongs to the given helper, not to _helper, so the caller must
            // commit or roll it back on that same connection.
            IDbTransaction trans = helper.BeginSQLTrans();
            try
            {

                // Sets the flag to '1', creating the row with the id as its name when it does not
                // exist yet.
                string sql = @"if exists(select 1 from  t_sys_reco_flag where sys_var_id = @var_id) 
                               update t_sys_reco_flag set sys_var_value='1' where sys_var_id=@var_id
                            else 
                               insert into t_sys_reco_flag(sys_var_id,sys_var_name,sys_var_value)
                                values(@var_id,@var_id,'1')";
                List<SqlParameter> paraList = new List<SqlParameter>();
                paraList.Add(new SqlParameter("@var_id", var_id ?? string.Empty));
                helper.ExecuteSqlEx(sql, paraList, trans);
                // The upsert stays uncommitted inside the returned transaction until the caller
                // finishes it.
                return trans;
            }
            catch (Exception ex)
            {
                // A failure rolls back and returns null without rethrowing, so null is the only
                // sign that the flag was not set.
                trans.Rollback();               
                return null;
            }
        }


        /// <summary>
        /// 返回生产sql
        /// </summary>
        /// <param name="index">参数下标</param>
        /// <returns>生成的sql</returns>
        private string GetInsertSqlForSYSDescription(int index)
        {
            // Unlike the other savers this is a plain insert, so saving rows whose keys already
            // exist adds further rows.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into t_sys_vardescription(type_no,parentname,objectname,x,y,width,height,visible,enabled,description,needupdate");
            strSql.Append(") values (");
            strSql.Append("@type_no{0},@parentname{0},@objectname{0},@x{0},@y{0},@width{0},@height{0},@visible{0},@enabled{0},@description{0},@needupdate{0}");
            strSql.Append(") ");

            return string.Format(strSql.ToString(), "_" + index.ToString());
        }

        /// <summary>
        /// 生产集合参数
        /// </summary>
        /// <param name="row">Row值</param>
        /// <param name="index">参数下标</param>
        /// <returns>参数组</returns>
        private SqlParameter[] GetParameteForSYSDescription(DataRow row, int index)
        {
            // Eleven parameters per row, in the same order as the template's columns.
            SqlParameter[] parameters = {
					new SqlParameter("@type_no_"+index.ToString(), SqlDbType.VarChar,2),
					new SqlParameter("@parentname_"+index.ToString(), SqlDbType.VarChar,255),
					new SqlParameter("@objectname_"+index.ToString(), SqlDbType.VarChar,255),
					new SqlParameter("@x_"+index.ToString(), SqlDbType.Int),
					new SqlParameter("@y_"+index.ToString(), SqlDbType.Int),
					new SqlParameter("@width_"+index.ToString(), SqlDbType.Int),
					new SqlParameter("@height_"+index.ToString(), SqlDbType.Int),
					new SqlParameter("@visible_"+index.ToString(), SqlDbType.VarChar,5),
					new SqlParameter("@enabled_"+index.ToString(), SqlDbType.VarChar,5),
					new SqlParameter("@description_"+index.ToString(), SqlDbType.VarChar,255),
					new SqlParameter("@needupdate_"+index.ToString(), SqlDbType.Char,1)};
            parameters[0].Value = SISString.TryStr(row["type_no"]).Trim();
            parameters[1].Value = SISString.TryStr(row["parentname"]).Trim();
            parameters[2].Value = SISString.TryStr(row["objectname"]).Trim();
            // x, y, width and height are sent as strings into Int parameters. A non-numeric value
            // makes the parameter conversion fail, which rolls back the whole save.
            parameters[3].Value = SISString.TryStr(row["x"]).Trim();
            parameters[4].Value = SISString.TryStr(row["y"]).Trim();
            parameters[5].Value = SISString.TryStr(row["width"]).Trim();
            parameters[6].Value = SISString.TryStr(row["height"]).Trim();
            parameters[7].Value = SISString.TryStr(row["visible"]).Trim();
            parameters[8].Value = SISString.TryStr(row["enabled"]).Trim();
            parameters[9].Value = SISString.TryStr(row["description"]).Trim();
            parameters[10].Value = SISString.TryStr(row["needupdate"]).Trim();

            return parameters;
        }

        /// <summary>
        /// 保存系统参数描述数据
        /// </summary>
        /// <returns></returns>
        public bool SaveSystemDescription(DataTable dt)
        {
            IDbTransaction trans = _helper.BeginSQLTrans();
            try
            {
                string sqlInsertOrUpDate = string.Empty;
                List<SqlParameter> paraList = new List<SqlParameter>();
                int index = 1;
                foreach (DataRow row in dt.Rows)
                {
                    // With eleven parameters per row a batch holds 181 rows. After 181 rows the
                    // list has 1991, and 1991 + 11 = 2002 sends the batch first.
                    if (paraList.Count + 11 > MaxBatchParameters)
                    {
                        _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);
                        sqlInsertOrUpDate = string.Empty;
                        paraList = new List<SqlParameter>();
                    }
                    sqlInsertOrUpDate = sqlInsertOrUpDate + this.GetInsertSqlForSYSDescription(index) + "\r\n";
                    //获取参数
                    foreach (SqlParameter sqlPara in GetParameteForSYSDescription(row, index))
                    {
                        paraList.Add(sqlPara);
                    }
                    index++;
                }
                _helper.ExecuteSqlEx(sqlInsertOrUpDate, paraList, trans);//此处调用的是带in参数的方法
                // Commit happens only after every batch has run, so the inserts are all kept or
                // all rolled back.
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw new Exception(ex.Message);
            }
            return true;
        }

        public DataTable GetSysDescription(string parentname, string type_no)
        {
            try
            {
                // The read uses NOLOCK, so it does not wait on locks held by concurrent writers.
                string sql = "select type_no,parentname,objectname,x,y,width,height,visible,enabled,description,sys_var_id,sys_var_name,sys_var_value,needupdate ";
                sql += " from t_sys_vardescription with(nolock) where parentname = @parentname and type_no = @type_no ";
                return _helper.GetData(sql, new SqlParameter[] {
                    new SqlParameter("@parentname", parentname ?? string.Empty),
                    new SqlParameter("@type_no", type_no ?? string.Empty) });
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so callers must check for null before
                // using the table.
                LogWriter.WriteErrLog(ex);
                return null;
            }
        }

        public bool DelSysDescription(string parentname, string type_no)
        {
            string sql = "delete from t_sys_vardescription where parentname = @parentname and type_no = @type_no ";
            // Returns true only when at least one row was deleted; no matching rows gives false.
            return _helper.ExecuteSql(sql, new SqlParameter[] {
                new SqlParameter("@parentname", parentname ?? string.Empty),
                new SqlParameter("@type_no", type_no ?? string.Empty) }) > 0;
        }

        public void RunProcedureupdateTysVarDescription(String type_No,String parentName)
        {
            SqlParameter sqlpa = new SqlParameter("@posid", SqlDbType.Char, 4);
            sqlpa.Direction = ParameterDirection.Output;
            // Runs the named procedure with the type number and parent name, passing true as
            // GetData's third argument. The returned table is discarded.
            _helper.GetData("pr_pub_update_sys_vardescription", new SqlParameter[] { new SqlParameter("@type_no", SqlDbType.VarChar,2){ SqlValue = type_No }, new SqlParameter("@parentname", SqlDbType.VarChar,255) { SqlValue = parentName } }, true);
        }
    }

}
