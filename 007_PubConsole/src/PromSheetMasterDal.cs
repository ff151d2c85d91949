/*
 * Copies promotion plans between the local database and a head-office database reached through a
 * connection built from the caller's settings, in either direction. PromTrans pulls approved plans
 * meant for this branch from head office; it hands off to PromUpload, which pushes the branch's
 * own approved plans the other way, when DUFlag is "U". Both methods replace the shared
 * SpCont.SParam.hqDbHelper. They read a time-stamp watermark and gather every plan's deletes and
 * inserts for seven plan tables into one list. They then run that list in a single transaction and
 * afterwards save the newest plan time stamp seen as the next watermark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.SQLite;
using System.Windows.Forms;
using System.IO;

namespace PubConsole
{
    public partial class PromSheetMasterDal : BaseSheetDal
    {
        /// <summary>
        /// Builds the context, helper and common data layer in that order, because each one is
        /// created from the one before it.
        /// </summary>
        public PromSheetMasterDal(InterfaceFlag iFlag)
        {
            this.SpCont = SpContext.GetMcContext();
            this._helper = GPubClass.GetHelper(this.SpCont, iFlag);
            this._comdal = new GCommonDal(this._helper);
        }
        /// <summary>
        /// Pulls approved plans from head office into the local database, unless the flag asks for
        /// an upload. Plans newer than the locally stored watermark are fetched one by one. For
        /// each, any existing local copy is deleted and the master and child rows are queued for
        /// insert. Everything is then committed in one local transaction before the watermark is
        /// moved forward.
        /// </summary>
        public void PromTrans(PromTransClass param,string branch_no)
        {
            // Set only when a plan master row is found at head office, so the watermark is saved
            // only if at least one plan was queued.
            bool is_updatetimestamp = false;
            // The flag is compared after ToUpper, so both "u" and "U" send the call to PromUpload
            // and nothing below runs.
            if (param.DUFlag.ToUpper() == "U")
            {
                PromUpload(param, branch_no);
                return;
            }

            // Built on the local helper; it generates the insert statements and parameters from
            // each head-office row and stores the local watermark.
            GCommonDal gcomdal2 = new GCommonDal(this.SpCont.SParam.dbHelper);
            // Stays null until a transaction is started, so the catch block rolls back only an
            // open transaction.
            SqlTransaction cmt = null;
            try
            {
                // The ini file sits in the configured application directory, or in the
                // executable's folder when AppDir is empty.
                string str = SISString.TryStr(this.SpCont.SParam.AppDir, "");
                if (str == "")
                {
                    str = Application.StartupPath;
                }
                string inifile = Path.Combine(str, "pubProm.ini");
                // DbPkSize is read from the app_env section and passed into the head-office
                // connection string; it defaults to an empty string.
                string DB_PK_SIZE = SIIniFile.GetLocalSysParam("app_env", "DbPkSize", "", inifile);
                // Replaces the helper on the shared SParam, so any other code that reads
                // hqDbHelper afterwards uses this connection.
                this.SpCont.SParam.hqDbHelper = new DBHelper();
                this.SpCont.SParam.hqDbHelper.ConnectString = this.SpCont.SParam.hqDbHelper.GetConnectString(param.ServerName, "", param.Database, param.LogId, param.LogPass, GFunc.AppId, DB_PK_SIZE);
                this.SpCont.SParam.hqDbHelper.SetSqlConn();

                GCommonBll gcom = new GCommonBll(this.SpCont.SParam.dbHelper);
                // Adds the start_day column to the head-office sendext table when it is missing,
                // because both sendext queries below select start_day.
                string sql2 = "if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'start_day' )\r\n\t                                    alter table t_pub_plan_sendext add start_day int null DEFAULT 0;";
                SpCont.SParam.hqDbHelper.ExecuteSql(sql2);
                // The watermark is stored locally under the master table's name. An empty value
                // means no filter on time_stamp, so every approved plan matching the branch filter
                // is fetched.
                string sql_last_time_stamp = SISString.Str2Str(SISString.TryStr(gcom.GetLocalTimeStamp("t_pub_plan_master")));
                string plan_no = "";
                // Only plans with approve_flag 1 or 2 are copied; flag 2 is also handled specially
                // for plans that already exist locally.
                string mSql = "select plan_no from t_pub_plan_master where (approve_flag ='1' or approve_flag='2') ";
                if (sql_last_time_stamp.Length > 0)
                {
                    // The watermark is a hex literal such as 0x0000000000012A3F, so the comparison
                    // is against the raw rowversion value.
                    mSql += " and time_stamp > " + sql_last_time_stamp;
                }
                // Keeps plans assigned to at least one branch whose number starts with branch_no.
                // For example, with branch_no "0102", a plan_branch row "010205" matches because
                // left("010205",4) = "0102".
                mSql += " and exists(select 1 from t_pub_plan_branch b where t_pub_plan_master.plan_no = b.plan_no and left(b.branch_no," + branch_no.Length + ") = '" + branch_no.Replace("'", "''") + "') ";
                // Drops plans whose number carries this branch's code from the third character on.
                // For example, with branch_no "0102", plan "XX0102001" is skipped because
                // substring(plan_no,3,4) = "0102".
                mSql += " and substring(plan_no,3," + branch_no.Length + ") <> '" + branch_no.Replace("'", "''") + "'";
                // Ascending order makes the last processed plan the one with the highest time
                // stamp, and that value becomes the new watermark.
                mSql += " order by time_stamp asc";
                DataTable dtPlans = this.SpCont.SParam.hqDbHelper.GetData(mSql);

                // With nothing new, the method returns before opening a transaction or touching
                // the watermark.
                if (dtPlans == null || dtPlans.Rows.Count == 0)
                {
                    return;
                }
                DataTable dtMaster = null;
                DataTable dtDetail = null;
                DataTable dtDetailB = null;
                DataTable dtSendExt = null;
                DataTable dtBranch = null;
                DataTable dtFlow = null;
                DataTable dtStopBranch = null;
                // Holds the statements for all plans together, so the whole batch is applied or
                // rolled back as one unit.
                List<SqlServerParam> list_sql = new List<SqlServerParam>();
                // time_stamp is left out of the master insert; the other tables never select it.
                List<string> except_fields = new List<string>();
                except_fields.Add("time_stamp");
                // Overwritten by each plan that has a master row, so after the loop it holds the
                // time stamp of the last one.
                string time_stamp = "";
                foreach (DataRow dr in dtPlans.Rows)
                {
                    plan_no = SISString.Str2Str(SISString.TryStr(dr["plan_no"]));
                    LogWriter.WriteLog("下传促销单:" + plan_no);
                    // Quotes are doubled after logging, so the log shows the plain plan number
                    // while the SQL gets the escaped one.
                    plan_no = plan_no.Replace("'", "''");
                    if (plan_no.Length > 0)
                    {
                        mSql = "select 1 from t_pub_plan_master where plan_no='" + plan_no + "'";

                        // Checks the local database; if the plan is already there, its local rows
                        // are replaced or only its flag is updated.
                        bool removeMaster = (SISString.TryInt(this.SpCont.SParam.dbHelper.GetSingle(mSql)) == 1 ? true : false);

                        // other5 is always sent as '0' on download, whatever head office holds.
                        mSql = "select plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,"
                             + "confirm_date,confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag,oper_branch,"
                             + "multiple_flag,amt,ex_amt,is_time,time_begin,time_end,card_limit,cross_flag,sale_price,ex_amt1,"
                             + "notacc_flag,gift_type,sect_dis,over_nodis,et_give_qty,orgi_cond,orgi_compute,pub_flag,other1,other2,"
                             + "other3,other4,'0' as other5,time_stamp,vipnew_flag,vipnew_inqty";
                        // When the optional column is missing, an empty string is selected under
                        // the same name, so the generated insert still carries the column.
                        if (this._helper.ColumnExists("t_pub_plan_master", "mutex_plan")){
                            mSql += " ,mutex_plan as mutex_plan";
                        }else{
                            mSql += " ,'' as mutex_plan";
                        }
                        if (this._helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
                        {
                            mSql += " ,no_paywaylist as no_paywaylist";
                        }
                        else
                        {
                            mSql += " ,'' as no_paywaylist";
                        }
                        mSql += " from t_pub_plan_master where plan_no='" + plan_no + "'";
                        // The master row is re-read from head office; if it is gone, the plan is
                        // skipped and neither time_stamp nor the statement list changes.
                        dtMaster = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                        if (dtMaster != null && dtMaster.Rows.Count != 0)
                        {
                            // The rowversion can arrive either as bytes or as a Base64 string, so
                            // both forms are turned into a byte array.
                            byte[] lsTimeStamp = null;
                            if (dtMaster.Rows[0]["time_stamp"] is byte[])
                            {
                                lsTimeStamp = (byte[])dtMaster.Rows[0]["time_stamp"];
                            }
                            else
                            {
                                lsTimeStamp = Convert.FromBase64String(dtMaster.Rows[0]["time_stamp"].ToString());
                            }
                            // For example, bytes 00 00 00 00 00 01 2A 3F become
                            // "00-00-00-00-00-01-2A-3F" from BitConverter, and
                            // "0x0000000000012A3F" once the dashes are removed.
                            time_stamp = "0x" + BitConverter.ToString(lsTimeStamp).Replace("-", string.Empty);

                            // This is set before the flag-2 shortcut, so a plan that only gets a
                            // flag update still moves the watermark.
                            is_updatetimestamp = true;
                            if (removeMaster)
                            {
                                // For a plan already held locally whose head-office flag is 2,
                                // only the local flag is set to 2. Its detail rows stay as they
                                // are, and continue skips the delete and re-insert.
                                if (SISString.Str2Str(SISString.TryStr(dtMaster.Rows[0]["approve_flag"])) == "2")
                                {
                                    SqlServerParam bsql = new SqlServerParam();
                                    bsql.CommandText = "update t_pub_plan_master set approve_flag ='2' where plan_no ='" + plan_no + "'";
                                    bsql.SqlParam = null;
                                    list_sql.Add(bsql); 
                                    continue;
                                }

                                // The deletes for all seven plan tables are queued before the
                                // inserts for the same plan. Run in list order, the fresh rows
                                // therefore replace the old ones instead of colliding with them.
                                SqlServerParam bsql2 = new SqlServerParam();
                                bsql2.CommandText = "delete t_pub_plan_master  where plan_no ='" + plan_no + "'";
                                bsql2.SqlParam = null;
                                list_sql.Add(bsql2);
                                SqlServerParam bsql3 = new SqlServerParam();
                                bsql3.CommandText = "delete t_pub_plan_flow  where plan_no ='" + plan_no + "'";
                                bsql3.SqlParam = null;
                                list_sql.Add(bsql3);
                                SqlServerParam bsql4 = new SqlServerParam();
                                bsql4.CommandText = "delete t_pub_plan_branch  where plan_no ='" + plan_no + "'";
                                bsql4.SqlParam = null;
                                list_sql.Add(bsql4);
                                SqlServerParam bsql5 = new SqlServerParam();
                                bsql5.CommandText = "delete t_pub_plan_detail  where plan_no ='" + plan_no + "'";
                                bsql5.SqlParam = null;
                                list_sql.Add(bsql5);
                                SqlServerParam bsql6 = new SqlServerParam();
                                bsql6.CommandText = "delete t_pub_plan_detail_b  where plan_no ='" + plan_no + "'";
                                bsql6.SqlParam = null;
                                list_sql.Add(bsql6);
                                SqlServerParam bsql7 = new SqlServerParam();
                                bsql7.CommandText = "delete t_pub_plan_sendext  where plan_no ='" + plan_no + "'";
                                bsql7.SqlParam = null;
                                list_sql.Add(bsql7);
                                SqlServerParam bsql10 = new SqlServerParam();
                                bsql10.CommandText = "delete t_pub_plan_stop_branch  where plan_no ='" + plan_no + "'";
                                bsql10.SqlParam = null;
                                list_sql.Add(bsql10);
                            }

                            // Each column of the head-office row except time_stamp becomes an
                            // insert parameter, and the local database then assigns its own
                            // rowversion.
                            foreach (DataRow dr1 in dtMaster.Rows)
                            {
                                SqlServerParam asp = new SqlServerParam();
                                asp.CommandText = gcomdal2.GetInsrtSql(dr1, "t_pub_plan_master", except_fields);
                                asp.SqlParam = gcomdal2.GetParameterSql(dr1, except_fields);
                                list_sql.Add(asp);
                            }

                            // Child tables are copied with every selected column, including
                            // plan_no; an empty or null result queues nothing for that table.
                            mSql = "select plan_no, row_id, rule_para, rule_val from t_pub_plan_detail where plan_no='" + plan_no + "'";
                            dtDetail = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtDetail != null && dtDetail.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtDetail.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_detail");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }

                            mSql = "select plan_no, row_id, range_flag, item_no, value, extvalue, limit_qty, group_id,begin_time, end_time, num1, num2, num3, other1, other2, other3 from t_pub_plan_detail_b where plan_no='" + plan_no + "'";
                            dtDetailB = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtDetailB != null && dtDetailB.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtDetailB.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_detail_b");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            // The longer sendext column list is used when the lower-cased
                            // ProductId appears anywhere inside the fixed marker string. An empty
                            // ProductId also matches, since IndexOf of an empty string returns 0.
                            if ("/issabmyv7/62/isszmv10/48/".IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                            {
                                mSql = "select plan_no,row_id,item_flag,item_no,qty,amt,valid_day_mode,valid_day,valid_begin_date,valid_end_date,start_day,is_Specsav,send_Specsav,check_cls,pay_rate from t_pub_plan_sendext where plan_no='" + plan_no + "'";
                            }
                            else
                            {
                                mSql = "select plan_no,row_id,item_flag,item_no,qty,amt,valid_day_mode,valid_day,valid_begin_date,valid_end_date,start_day from t_pub_plan_sendext where plan_no='" + plan_no + "'";
                            }
                            dtSendExt = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtSendExt != null && dtSendExt.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtSendExt.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_sendext");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            // These branch rows are the assignments that decided whether the plan
                            // was selected by the filter above.
                            mSql = "select plan_no, branch_no from t_pub_plan_branch where plan_no='" + plan_no + "'";
                            dtBranch = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtBranch != null && dtBranch.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtBranch.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_branch");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            // Flow rows are copied with the same generic insert as the other child
                            // tables.
                            mSql = "select plan_no , plan_name, plan_desc ,rule_no ,vip_type ,begin_date ,end_date ,week,"
                                + "begin_time,end_time,group_no,item_clsno,item_brandno ,item_no,branch_no,"
                                + "amt,ex_amt,rate ,sale_price,price ,limit,limit_vip ,ex_amt1 ,gift_type from t_pub_plan_flow where plan_no='" + plan_no + "'";
                            dtFlow = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtFlow != null && dtFlow.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtFlow.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_flow");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            // Stop-branch rows complete the seven tables that are deleted above
                            // when a plan is replaced.
                            mSql = "select plan_no,row_id,branch_no,item_no,memo,detail_id from t_pub_plan_stop_branch where plan_no = '" + plan_no + "'";
                            dtStopBranch = this.SpCont.SParam.hqDbHelper.GetData(mSql);
                            if (dtStopBranch != null && dtStopBranch.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtStopBranch.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal2.GetInsrtSql(dr2, "t_pub_plan_stop_branch");
                                    asp.SqlParam = gcomdal2.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }

                        }
                    }

                }

                // All queued statements run in one local transaction in list order, so the deletes
                // always come before the inserts for the same plan.
                if (list_sql.Count > 0)
                {
                    LogWriter.WriteLog("提交本地促销数据,记录数(" + list_sql.Count + ") 开始 ");
                    cmt = this.SpCont.SParam.dbHelper.BeginSQLTrans();

                    foreach (SqlServerParam sp in list_sql)
                    {
                        object objVal = null;
                        // objVal is a required output argument and is not read afterwards.
                        this.SpCont.SParam.dbHelper.ExecuteSql(sp, cmt, ref objVal);
                    }
                    cmt.Commit();
                    // cmt is cleared after Commit, so a later failure in the watermark update does
                    // not try to roll back a committed transaction.
                    cmt = null;
                    LogWriter.WriteLog("提交本地促销数据 结束");
                }
                // The watermark moves only after a successful commit; if anything above throws,
                // the old watermark stays and the same plans are fetched again next time.
                if (is_updatetimestamp)
                {
                    gcomdal2.UpdateLocalTimeStamp("t_pub_plan_master", time_stamp);
                }
            }
            catch (Exception ex)
            {
                // Any open transaction is rolled back, so a partly applied batch is never left
                // behind. The error is then logged and passed on to the caller.
                if (cmt != null)
                    cmt.Rollback();

                LogWriter.WriteErrLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads a plan's rule_no from the local database.
        /// </summary>
        public string GetPlanRuleNo(string plan_no)
        {
            try
            {
                // A null plan number is treated as empty, and quotes are doubled before being
                // placed in the literal.
                string mSql = "select rule_no from t_pub_plan_master where plan_no='" + (plan_no ?? "").Replace("'", "''") + "'";
               return SISString.TryStr(this.SpCont.SParam.dbHelper.GetSingle(mSql),"") ;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing plan, gives an empty string instead of an
                // exception.
                return "";
            }
        }

        /// <summary>
        /// Mirrors PromTrans in the other direction. It reads approved plans created by this branch
        /// from the local database, replaces or flags them at head office in one head-office
        /// transaction, and keeps its own local watermark.
        /// </summary>
        public void  PromUpload(PromTransClass param,string branch_no)
        {
            SqlTransaction cmt = null;
            try
            {
                string str = SISString.TryStr(this.SpCont.SParam.AppDir, "");
                if (str == "")
                {
                    str = Application.StartupPath;
                }
                string inifile = Path.Combine(str, "pubProm.ini");
                string DB_PK_SIZE = SIIniFile.GetLocalSysParam("app_env", "DbPkSize", "", inifile);

                GCommonDal gcomdal1 = new GCommonDal(this.SpCont.SParam.dbHelper);
                bool is_updatetimestamp = false;
                // Read from the shared parameters and upper-cased.
                string onlyBranchNo = this.SpCont.SParam.zbBranchNo.ToUpper();

                this.SpCont.SParam.hqDbHelper = new DBHelper();
                this.SpCont.SParam.hqDbHelper.ConnectString = this.SpCont.SParam.hqDbHelper.GetConnectString(param.ServerName, "", param.Database, param.LogId, param.LogPass, GFunc.AppId, DB_PK_SIZE);
                this.SpCont.SParam.hqDbHelper.SetSqlConn();
                string sql2 = "if not exists (select * from syscolumns where id = object_id ('t_pub_plan_sendext') and name = 'start_day' )\r\n\t                                    alter table t_pub_plan_sendext add start_day int null DEFAULT 0;";
                SpCont.SParam.hqDbHelper.ExecuteSql(sql2);

                // The upload watermark is kept under a separate key, so uploads and downloads
                // track their progress independently.
                string sql_last_time_stamp = SISString.Str2Str(SISString.TryStr(gcomdal1.GetLocalTimeStamp("t_pub_plan_master_u")));
                string plan_no = "";
                string mSql = "select plan_no from t_pub_plan_master where (approve_flag ='1' or approve_flag='2') ";
                if (sql_last_time_stamp.Length > 0)
                {
                    mSql += " and time_stamp > " + sql_last_time_stamp;
                }
                if (onlyBranchNo.Length > 0)
                {
                    // Only plans whose number carries branch_no from the third character on are
                    // selected, which are the ones this branch created.
                    mSql += " and substring(plan_no,3," + branch_no.Length + ") = '" + branch_no.Replace("'", "''") + "'";
                }
                else
                {
                    mSql += " and substring(plan_no,3," + branch_no.Length + ") = '" + branch_no.Replace("'", "''") + "'";
                }
                mSql += " order by time_stamp asc";
                // The candidate plans come from the local database, the reverse of PromTrans.
                DataTable dtPlans = this.SpCont.SParam.dbHelper.GetData(mSql);

                if (dtPlans == null || dtPlans.Rows.Count == 0)
                {
                    return;
                }
                DataTable dtMaster = null;
                DataTable dtDetail = null;
                DataTable dtDetailB = null;
                DataTable dtSendExt = null;
                DataTable dtBranch = null;
                DataTable dtFlow = null;
                DataTable dtStopBranch = null;
                List<SqlServerParam> list_sql = new List<SqlServerParam>();
                List<string> except_fields = new List<string>();
                except_fields.Add("time_stamp");
                string time_stamp = "";
                foreach (DataRow dr in dtPlans.Rows)
                {
                    plan_no = SISString.Str2Str(SISString.TryStr(dr["plan_no"]));
                    LogWriter.WriteLog("上传促销单:" + plan_no);
                    plan_no = plan_no.Replace("'", "''");
                    if (plan_no.Length > 0)
                    {
                        mSql = "select 1 from t_pub_plan_master where plan_no='" + plan_no + "'";
                        // The existence check runs against head office, because that is where rows
                        // are replaced here.
                        bool removeMaster = (SISString.TryInt(this.SpCont.SParam.hqDbHelper.GetSingle(mSql)) == 1 ? true : false);
                        // Unlike the download, other5 is read from the real column.
                        mSql = "select plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,"
                             + "confirm_date,confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag,oper_branch,"
                             + "multiple_flag,amt,ex_amt,is_time,time_begin,time_end,card_limit,cross_flag,sale_price,ex_amt1,"
                             + "notacc_flag,gift_type,sect_dis,over_nodis,et_give_qty,orgi_cond,orgi_compute,pub_flag,other1,other2,"
                             + "other3,other4,other5,time_stamp,vipnew_flag,vipnew_inqty";
                        if (this._helper.ColumnExists("t_pub_plan_master", "mutex_plan"))
                        {
                            mSql += " ,mutex_plan as mutex_plan";
                        }
                        else
                        {
                            mSql += " ,'' as mutex_plan";
                        }
                        if (this._helper.ColumnExists("t_pub_plan_master", "no_paywaylist"))
                        {
                            mSql += " ,no_paywaylist as no_paywaylist";
                        }
                        else
                        {
                            mSql += " ,'' as no_paywaylist";
                        }
                        mSql += " from t_pub_plan_master where plan_no='" + plan_no + "'";
                        // The master and child rows come from the local database and are inserted
                        // at head office.
                        dtMaster = this.SpCont.SParam.dbHelper.GetData(mSql);
                        if (dtMaster != null && dtMaster.Rows.Count != 0)
                        {
                            byte[] lsTimeStamp = null;
                            if (dtMaster.Rows[0]["time_stamp"] is byte[])
                            {
                                lsTimeStamp = (byte[])dtMaster.Rows[0]["time_stamp"];
                            }
                            else
                            {
                                lsTimeStamp = Convert.FromBase64String(dtMaster.Rows[0]["time_stamp"].ToString());
                            }
                            // The same rowversion-to-hex conversion as in PromTrans gives the
                            // value saved as the upload watermark.
                            time_stamp = "0x" + BitConverter.ToString(lsTimeStamp).Replace("-", string.Empty);

                            is_updatetimestamp = true;
                            if (removeMaster)
                            {
                                // Applies the same flag-2 rule as the download: a plan already at
                                // head office whose local flag is 2 only has its head-office flag
                                // updated.
                                if (SISString.Str2Str(SISString.TryStr(dtMaster.Rows[0]["approve_flag"])) == "2")
                                {
                                    SqlServerParam bsql = new SqlServerParam();
                                    bsql.CommandText = "update t_pub_plan_master set approve_flag ='2' where plan_no ='" + plan_no + "'";
                                    bsql.SqlParam = null;
                                    list_sql.Add(bsql);
                                    continue;
                                }

                                SqlServerParam bsql2 = new SqlServerParam();
                                bsql2.CommandText = "delete t_pub_plan_master  where plan_no ='" + plan_no + "'";
                                bsql2.SqlParam = null;
                                list_sql.Add(bsql2);
                                SqlServerParam bsql3 = new SqlServerParam();
                                bsql3.CommandText = "delete t_pub_plan_flow  where plan_no ='" + plan_no + "'";
                                bsql3.SqlParam = null;
                                list_sql.Add(bsql3);
                                SqlServerParam bsql4 = new SqlServerParam();
                                bsql4.CommandText = "delete t_pub_plan_branch  where plan_no ='" + plan_no + "'";
                                bsql4.SqlParam = null;
                                list_sql.Add(bsql4);
                                SqlServerParam bsql5 = new SqlServerParam();
                                bsql5.CommandText = "delete t_pub_plan_detail  where plan_no ='" + plan_no + "'";
                                bsql5.SqlParam = null;
                                list_sql.Add(bsql5);
                                SqlServerParam bsql6 = new SqlServerParam();
                                bsql6.CommandText = "delete t_pub_plan_detail_b  where plan_no ='" + plan_no + "'";
                                bsql6.SqlParam = null;
                                list_sql.Add(bsql6);
                                SqlServerParam bsql7 = new SqlServerParam();
                                bsql7.CommandText = "delete t_pub_plan_sendext  where plan_no ='" + plan_no + "'";
                                bsql7.SqlParam = null;
                                list_sql.Add(bsql7);
                                SqlServerParam bsql11 = new SqlServerParam();
                                bsql11.CommandText = "delete t_pub_plan_stop_branch  where plan_no ='" + plan_no + "'";
                                bsql11.SqlParam = null;
                                list_sql.Add(bsql11);
                            }

                            // The insert text is built by the local data layer but runs on the
                            // head-office connection.
                            foreach (DataRow dr1 in dtMaster.Rows)
                            {
                                SqlServerParam asp = new SqlServerParam();
                                asp.CommandText = gcomdal1.GetInsrtSql(dr1, "t_pub_plan_master", except_fields);
                                asp.SqlParam = gcomdal1.GetParameterSql(dr1, except_fields);
                                list_sql.Add(asp);
                            }

                            mSql = "select plan_no, row_id, rule_para, rule_val from t_pub_plan_detail where plan_no='" + plan_no + "'";
                            dtDetail = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtDetail != null && dtDetail.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtDetail.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_detail");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }

                            mSql = "select plan_no, row_id, range_flag, item_no, value, extvalue, limit_qty, group_id,begin_time, end_time, num1, num2, num3, other1, other2, other3 from t_pub_plan_detail_b where plan_no='" + plan_no + "'";
                            dtDetailB = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtDetailB != null && dtDetailB.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtDetailB.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_detail_b");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }

                            // The same ProductId check picks the wider sendext column list for the
                            // upload.
                            if ("/issabmyv7/62/isszmv10/48/".IndexOf(SpCont.SParam.ProductId.ToLower()) >= 0)
                            {
                                mSql = "select plan_no,row_id,item_flag,item_no,qty,amt,valid_day_mode,valid_day,valid_begin_date,valid_end_date,start_day,is_Specsav,send_Specsav,check_cls,pay_rate from t_pub_plan_sendext where plan_no='" + plan_no + "'";
                            }
                            else
                            {
                                mSql = "select plan_no,row_id,item_flag,item_no,qty,amt,valid_day_mode,valid_day,valid_begin_date,valid_end_date,start_day from t_pub_plan_sendext where plan_no='" + plan_no + "'";
                            }
                            dtSendExt = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtSendExt != null && dtSendExt.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtSendExt.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_sendext");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }

                            mSql = "select plan_no, branch_no from t_pub_plan_branch where plan_no='" + plan_no + "'";
                            dtBranch = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtBranch != null && dtBranch.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtBranch.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_branch");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            mSql = "select plan_no , plan_name, plan_desc ,rule_no ,vip_type ,begin_date ,end_date ,week,"
                                + "begin_time,end_time,group_no,item_clsno,item_brandno ,item_no,branch_no,"
                                + "amt,ex_amt,rate ,sale_price,price ,limit,limit_vip ,ex_amt1 ,gift_type from t_pub_plan_flow where plan_no='" + plan_no + "'";
                            dtFlow = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtFlow != null && dtFlow.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtFlow.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_flow");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                            mSql = "select plan_no,row_id,branch_no,item_no,memo,detail_id from t_pub_plan_stop_branch where plan_no = '" + plan_no + "'";
                            dtStopBranch = this.SpCont.SParam.dbHelper.GetData(mSql);
                            if (dtStopBranch != null && dtStopBranch.Rows.Count > 0)
                            {
                                foreach (DataRow dr2 in dtStopBranch.Rows)
                                {
                                    SqlServerParam asp = new SqlServerParam();
                                    asp.CommandText = gcomdal1.GetInsrtSql(dr2, "t_pub_plan_stop_branch");
                                    asp.SqlParam = gcomdal1.GetParameterSql(dr2);
                                    list_sql.Add(asp);
                                }
                            }
                        }
                    }

                }

                if (list_sql.Count > 0)
                {
                    // The batch commits on head office, so a failure rolls back only the
                    // head-office changes.
                    cmt = this.SpCont.SParam.hqDbHelper.BeginSQLTrans();

                    foreach (SqlServerParam sp in list_sql)
                    {
                        object objVal = null;
                        this.SpCont.SParam.hqDbHelper.ExecuteSql(sp, cmt, ref objVal);
                    }
                    cmt.Commit();
                    cmt = null;
                }
                if (is_updatetimestamp)
                {
                    // Saved locally under the upload key after the head-office commit; on an
                    // exception it is not reached, so the same plans are sent again next time.
                    gcomdal1.UpdateLocalTimeStamp("t_pub_plan_master_u", time_stamp);
               }
            }
            catch (Exception ex)
            {
                // Rolls back an uncommitted head-office transaction, then logs the error and
                // passes it on.
                if (cmt != null)
                    cmt.Rollback();

                LogWriter.WriteErrLog(ex);
                throw ex;
            }
        }
    }
}
