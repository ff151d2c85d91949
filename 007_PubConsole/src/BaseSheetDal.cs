/*
 * Base for sheet (document) data access. Subclasses supply the per-sheet query, the detail lookup
 * and the per-line insert SQL and parameters; this class builds the shared filter text and does
 * whole-sheet save, delete and approval. GetSqlWhereConditions emits AND clauses with placeholders
 * from a SheetQueryParamsEntity, and SetSheetWhereParams fills those placeholders from the same
 * entity. The master table name is the entity's class name, and the detail name swaps "master" for
 * "detail", with check-count sheets mapped to their own tables. InsertSheet and UpdateSheet delete
 * and reinsert all detail lines in batches inside one transaction. The public _helper and _comdal
 * fields must be set before any method runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
namespace PubConsole
{
    /// <summary>
    /// 数据访问类:BaseSheetDal
    /// </summary>
    public abstract class BaseSheetDal
    {
        public SpContext SpCont;
		/// <summary>
		/// _helper runs all SQL and opens transactions. _comdal reads a named field's value from an
		/// entity, which is how sheet_no, trans_no and confirm_man are obtained.
		/// </summary>
		public DBHelper _helper;
        public GCommonDal _comdal;
        public abstract DataTable GetData(SheetQueryParamsEntity objWhere);
        /// <summary>
        /// 得到sheetno表格需要的字段
        /// </summary>
        public abstract DataTable GetDetailsBySheetNo(string strSheetNo);


        /// <summary>
        /// Returns the SQL that inserts one detail line. index is the line's 1-based number within
        /// the sheet, and the same number is passed to GetInsertParamete for that line's values.
        /// </summary>
        public abstract string GetInsertSql(int index);
        public abstract SqlParameter[] GetInsertParamete(IEntity entity, int index);
        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="objWhere"></param>
        /// <returns></returns>
        protected virtual string GetSqlWhereConditions(string tableName, SheetQueryParamsEntity objWhere)
        {
            // Every clause starts with " AND " and is qualified by tableName, so the result must
            // follow an existing WHERE condition in a query that names that table. With no filters
            // set, the result is empty. t_pub_plan_master skips the branch flag, transaction type
            // and branch filters, and it matches plan_no and oper_man in place of sheet_no and
            // OPER_ID.
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            //计划表的操作机构和分支机构都取加盟商的
            if (tableName != "t_pub_plan_master")
            {
                if (!string.IsNullOrEmpty(objWhere.BranchFlag))
                {
                    strSql.Append(" AND " + tableName + ".BRANCH_FLAG = @BRANCH_FLAG ");
                }
                if (!string.IsNullOrEmpty(objWhere.TransNo))
                {
                    strSql.Append(" AND " + tableName + ".TRANS_NO = @TRANS_NO  ");
                }
            }           
            if (tableName == "t_pub_plan_master")
            {
                //当表名是t_pub_plan_master时，sheet_no改成plan_no
                if (!string.IsNullOrEmpty(objWhere.SheetNo))
                {
                    strSql.Append(" AND " + tableName + ".plan_no  =@SHEET_NO ");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(objWhere.SheetNo))
                {
                    strSql.Append(" AND " + tableName + ".sheet_no  =@SHEET_NO ");
                }
            }
            //单据审批标志
            if (!string.IsNullOrEmpty(objWhere.ApproveFlag))
            {
                strSql.Append(" AND " + tableName + ".APPROVE_FLAG = @APPROVE_FLAG ");
            }
            //改成同计划书时间有交集  update on 2012-5-7
            if (!string.IsNullOrEmpty(objWhere.BeginDate) && !string.IsNullOrEmpty(objWhere.EndDate))
            {
                if (tableName == "t_pub_plan_master")
                {
                    //判断是否需要区分日期类型
                    if (!string.IsNullOrEmpty(objWhere.IsCompareOperDate) && objWhere.IsCompareOperDate == "1")
                    {
                        strSql.Append(" AND " + tableName + ".OPER_DATE>=@Begindate ");
                        strSql.Append(" AND " + tableName + ".OPER_DATE<=@Enddate ");
                    }
                    else
                    {
                        // This is an overlap test of the plan's begin_date..end_date against the
                        // query range: the plan spans the whole range, starts inside it, or ends
                        // inside it. Example with day numbers: plan 5–12 and range 10–20 fail the
                        // first two tests but pass the third, since 12 lies between 10 and 20.
                        strSql.Append(@" AND (
                                          (t_pub_plan_master.begin_date<=@Begindate and t_pub_plan_master.end_date   >=@Enddate  ) or 
                                          (t_pub_plan_master.begin_date>=@Begindate and t_pub_plan_master.begin_date <=@Enddate  ) or 
                                          (t_pub_plan_master.end_date>=@Begindate and t_pub_plan_master.end_date   <=@Enddate  )
                                         ) ");
                    }
                }
                else
                {
                    // Other tables use an inclusive OPER_DATE range.
                    strSql.Append(" AND " + tableName + ".OPER_DATE >= @Begindate AND " + tableName + ".OPER_DATE <= @Enddate ");
                }
            }
            // When only one date is given, an open-ended OPER_DATE bound is applied to every
            // table, including the plan master.
            if ((!string.IsNullOrEmpty(objWhere.BeginDate)) && string.IsNullOrEmpty(objWhere.EndDate))
                strSql.Append(" AND " + tableName + ".OPER_DATE>=@Begindate ");
            if (string.IsNullOrEmpty(objWhere.BeginDate) && (!string.IsNullOrEmpty(objWhere.EndDate)))
                strSql.Append(" AND " + tableName + ".OPER_DATE<=@Enddate ");
            if (!string.IsNullOrEmpty(objWhere.CheckNo))
            {
                // This is a substring match, so the check number may appear anywhere in CHECK_NO.
                strSql.Append(" AND " + tableName + ".CHECK_NO like '%'+@check_no+'%' ");//新增盘点根号查询  update 12/5/29
            }
            if (objWhere.SheetAmt != null)
            {
                // SheetAmt acts as a minimum amount, not an exact match.
                strSql.Append(" AND " + tableName + ".SHEET_AMT>=@SHEET_AMT ");
            }
            if (tableName == "t_pub_plan_master")
            {
                //当表名是t_pub_plan_master时，operid栏位换成oper_man
                if (!string.IsNullOrEmpty(objWhere.OperID))
                {
                    strSql.Append(" AND " + tableName + ".oper_man=@OPER_ID ");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(objWhere.OperID))
                {
                    strSql.Append(" AND " + tableName + ".OPER_ID=@OPER_ID ");
                }
            }
            if (!string.IsNullOrEmpty(objWhere.SupcustNo))
            {
                strSql.Append(" AND " + tableName + ".SUPCUST_NO = @SUPCUST_NO ");
            }
            if (tableName != "t_pub_plan_master")
            {
                // BranchNo alone or D_branchNo alone is matched exactly. When both are given, each
                // is compared with LIKE, so wildcard patterns are honoured.
                if (!string.IsNullOrEmpty(objWhere.BranchNo) && string.IsNullOrEmpty(objWhere.D_branchNo))
                {
                    strSql.Append(" AND " + tableName + ".BRANCH_NO = @BRANCH_NO ");
                }
                else if (!string.IsNullOrEmpty(objWhere.BranchNo) && !string.IsNullOrEmpty(objWhere.D_branchNo))
                {
                    //增加一种情况MD单据，借入方和借出方交换
                    if (objWhere.TransNo == "MD")
                    {
                        // For MD sheets the D_branchNo value is not used. Rows with db_no '-'
                        // match branch_no against BranchNo, and rows with '+' match d_branch_no
                        // against BranchNo. The table name is fixed as t_im_sheet_master, so the
                        // outer query must include that table.
                        strSql.Append(" AND ((t_im_sheet_master.db_no='-' and t_im_sheet_master.branch_no = @BRANCH_NO) OR (t_im_sheet_master.db_no='+' and t_im_sheet_master.d_branch_no = @BRANCH_NO)) ");
                    }
                    else
                    {
                        strSql.Append(" AND (" + tableName + ".BRANCH_NO like @BRANCH_NO and " + tableName + ".D_BRANCH_NO like @D_BRANCH_NO) ");
                    }
                }
                else if (string.IsNullOrEmpty(objWhere.BranchNo) && !string.IsNullOrEmpty(objWhere.D_branchNo))
                {
                    strSql.Append(" AND " + tableName + ".D_BRANCH_NO = @D_BRANCH_NO ");
                }
            }
            //关于OrderStatus1 这个变量的场合，是判断ORDER_STATUS这个字段有哪个单据是不显示的
            //比如OrderStatus1=0011 就表示ORDER_STATUS=2,3这2个是需要显示的
            if (!string.IsNullOrEmpty(objWhere.OrderStatus1))
            {
                string status = objWhere.OrderStatus1;
                // Only a four-character value filters. Each position 0–3 holding '1' adds
                // ORDER_STATUS equal to that position, ORed inside a group that starts with the
                // always-false 1=2. Example: "1001" yields AND ( 1=2 OR ORDER_STATUS='0' OR
                // ORDER_STATUS='3' ). "0000", or any other length, adds nothing, so every status
                // shows.
                if (status.Length == 4)
                {
                    if (status.Substring(0, 1) == "1" || status.Substring(1, 1) == "1" || status.Substring(2, 1) == "1" || status.Substring(3, 1) == "1")
                    {
                        strSql.Append(" AND ( 1=2 ");
                        if (status.Substring(0, 1) == "1")
                        {
                            strSql.Append(" OR " + tableName + ".ORDER_STATUS='0' ");
                        }
                        if (status.Substring(1, 1) == "1")
                        {
                            strSql.Append(" OR " + tableName + ".ORDER_STATUS='1' ");
                        }
                        if (status.Substring(2, 1) == "1")
                        {
                            strSql.Append(" OR " + tableName + ".ORDER_STATUS='2' ");
                        }
                        if (status.Substring(3, 1) == "1")
                        {
                            strSql.Append(" OR " + tableName + ".ORDER_STATUS='3' ");
                        }
                        strSql.Append(" )");
                    }
                }

            }
            //会员编号
            if (!string.IsNullOrEmpty(objWhere.CardID))
            {
                strSql.Append(" AND " + tableName + ".card_id = @CARD_ID ");
            }
            //会员折扣方案
            //计划名称查询
            if (tableName == "t_pub_plan_master")
            {
                if (!string.IsNullOrEmpty(objWhere.PlanName))
                {
                    // The plan name uses LIKE with the value as given, so any wildcards come from
                    // the caller. vip_type is wrapped in '%' on both sides.
                    strSql.Append(" AND " + tableName + ".plan_name like @plan_name ");
                }
                if (!string.IsNullOrEmpty(objWhere.VipType))
                {
                    strSql.Append(" AND " + tableName + ".vip_type like '%'+@vip_type+'%' ");
  
                }
            }
            return strSql.ToString();
        }
        protected virtual SqlParameter[] SetSheetWhereParams(SheetQueryParamsEntity model)
        {
            // All seventeen parameters are created on every call, whatever clauses
            // GetSqlWhereConditions emitted. SQL Server accepts supplied parameters that the
            // statement never references.
            SqlParameter[] parameters = {
					new SqlParameter("@sheet_no", SqlDbType.VarChar,18),
					new SqlParameter("@approve_flag", SqlDbType.Char,1),
					new SqlParameter("@begindate ", SqlDbType.DateTime),
					new SqlParameter("@enddate  ", SqlDbType.DateTime),
					new SqlParameter("@oper_id", SqlDbType.Char,4),
					new SqlParameter("@supcust_no", SqlDbType.VarChar,8),
					new SqlParameter("@branch_flag", SqlDbType.VarChar,6),
					new SqlParameter("@sheet_amt", SqlDbType.Decimal),
					new SqlParameter("@trans_no", SqlDbType.VarChar,2),
					new SqlParameter("@branch_no", SqlDbType.VarChar,6),
                    new SqlParameter("@d_branch_no", SqlDbType.VarChar,6),
                    new SqlParameter("@other_appr_flag", SqlDbType.Char,1),
                    new SqlParameter("@branch_area", SqlDbType.VarChar,6),
                    new SqlParameter("@check_no", SqlDbType.VarChar,18),
                    new SqlParameter("@card_id",SqlDbType.VarChar,18),
                    //会员折扣方案
                    //计划名称查询
                    new SqlParameter("@vip_type",SqlDbType.VarChar,18),
                    new SqlParameter("@plan_name",SqlDbType.VarChar,30)
                    };
            // These index positions must match the array order above.
            parameters[0].Value = model.SheetNo;
            parameters[1].Value = model.ApproveFlag;
            // Empty date strings become null, so an empty string is never handed to a DateTime
            // parameter. Non-empty strings are passed as they are.
            if (string.IsNullOrEmpty(model.BeginDate))
            {
                parameters[2].Value = null;
            }
            else
            {
                parameters[2].Value = model.BeginDate;
            }
            if (string.IsNullOrEmpty(model.EndDate))
            {
                parameters[3].Value = null;
            }
            else
            {
                parameters[3].Value = model.EndDate;
            }
            parameters[4].Value = model.OperID;
            parameters[5].Value = model.SupcustNo;
            parameters[6].Value = model.BranchFlag;
            parameters[7].Value = model.SheetAmt;
            parameters[8].Value = model.TransNo;
            parameters[9].Value = model.BranchNo;
            parameters[10].Value = model.D_branchNo;
            parameters[11].Value = model.OtherApprFlag;
            parameters[12].Value = model.BranchArea;
            parameters[13].Value = model.CheckNo;
            parameters[14].Value = model.CardID;
            //计划名称查询
            parameters[15].Value = model.VipType; //会员折扣方案
            parameters[16].Value = model.PlanName;
            return parameters;
        }
        #region 通用的保存接口
        /// <summary>
        /// 得到对应的主类的DAL
        /// </summary>
        public IBaseDal GetMasterSheetDal(string transNo)
        {
            IBaseDal dal = null;
            return dal;
        }

        /// <summary>
        /// 得到对应的子类的DAL
        /// </summary>
        public IBaseDal GetDetailSheetDal(string transNo)
        {
            return null;
        }
        /// <summary>
        /// 插入单据
        /// </summary>
        /// <param name="masterEntity">主类实例</param>
        /// <param name="detailEntityCollection">详细类实例</param>
        public virtual void InsertSheet(IEntity masterEntity, List<IEntity> detailEntityCollection)
        {
            if (masterEntity == null)
            {
                throw new ArgumentNullException("masterEntity不能为空!");
            }

            // trans_no selects the master DAL, and sheet_no keys the detail DELETE and its
            // parameter.
            string transNo = _comdal.GetEntityFieldValue(masterEntity, "trans_no");
            string sheetNo = _comdal.GetEntityFieldValue(masterEntity, "sheet_no");

            IBaseDal masterDA = GetMasterSheetDal(transNo);

            // Every statement below runs on this transaction. Batches already flushed are undone
            // too if a later step fails.
            IDbTransaction tran = _helper.BeginSQLTrans();
            try
            {
                //得到主表的InsertSql,无参数
                string masterSql = masterDA.GetInsertSql();
                //得到主表参数
                SqlParameter[] masterParamet = masterDA.GetModelParamete(masterEntity);

                //得到删除明细类的SQL语句
                string detailDeleteSQL = GetDetailDeleteSql(masterEntity);
                // The detail batch starts as the DELETE of this sheet's old lines, with @sheet_no
                // as its first parameter.
                List<SqlParameter> detialParamete = new List<SqlParameter>();
                detialParamete.Add(GetSheetParamete(sheetNo)[0]);

                //逐行生成插入详细数据的SQL语句
                int lineIndex = 1;
                //记录参数的个数
                int paraCount = 0;
                foreach (IEntity itemEntity in detailEntityCollection)
                {
                    // Each line's INSERT is appended on a new line. lineIndex starts at 1 and
                    // keeps counting across flushes, so indexes stay distinct within the sheet.
                    detailDeleteSQL += GetInsertSql(lineIndex) + "\r\n";

                    //获取itemEntity参数
                    foreach (SqlParameter sp in GetInsertParamete(itemEntity, lineIndex))
                    {
                        detialParamete.Add(sp);
                        paraCount++;
                    }
                    lineIndex++;
                    if (paraCount >= 1500)
                    {
                        //先执行已有缓存的数据
                        if (!string.IsNullOrEmpty(masterSql))
                        {
                            // The master row is written once, with the first batch. After this
                            // flush masterSql is empty, and the DELETE belongs to the first batch
                            // only, so later batches hold inserts alone.
                            _helper.ExecuteSql(masterSql, masterParamet, tran);
                        }
                        _helper.ExecuteSqlEx(detailDeleteSQL, detialParamete, tran);

                        //清空。
                        masterSql = string.Empty;
                        detailDeleteSQL = string.Empty;
                        // After clearing, later batches carry only line parameters and no longer
                        // include @sheet_no.
                        detialParamete.Clear();
                        paraCount = 0;
                    }
                }

                //抛捕当参数的个数大于1500的时候又重新初始化

                //插入主表数据
                if (!string.IsNullOrEmpty(masterSql))
                {
                    // masterSql is empty here only if a flush already wrote it. With no detail
                    // lines at all, this still writes the master, and the DELETE below still
                    // clears the existing lines.
                    _helper.ExecuteSql(masterSql, masterParamet, tran);
                }
                //先删除，再插入明细数据
                if (!string.IsNullOrEmpty(detailDeleteSQL))
                {
                    // This runs the remaining lines, or the DELETE plus every line when no flush
                    // happened. It is skipped only when a flush emptied the batch right at the
                    // last line.
                    _helper.ExecuteSqlEx(detailDeleteSQL, detialParamete, tran);
                }

                // All batches become permanent together.
                tran.Commit();
            }
            catch (Exception e)
            {
                // Rollback undoes every batch, then a new Exception carrying only the original
                // message is thrown.
                tran.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                // The connection is closed whatever the outcome. The null check covers a
                // transaction that no longer reports its connection.
                if (tran.Connection != null && tran.Connection.State != ConnectionState.Closed)
                {
                    tran.Connection.Close();
                }
            }
        }

        /// <summary>
        /// 修改单据，整单覆盖
        /// </summary>
        /// <param name="masterEntity">主类实例</param>
        /// <param name="detailEntityCollection">详细类实例</param>
        public virtual void UpdateSheet(IEntity masterEntity, List<IEntity> detailEntityCollection)
        {
            if (masterEntity == null)
            {
                throw new ArgumentNullException("masterEntity不能为空!");
            }

            string transNo = _comdal.GetEntityFieldValue(masterEntity, "trans_no");
            string sheetNo = _comdal.GetEntityFieldValue(masterEntity, "sheet_no");

            IBaseDal masterDA = GetMasterSheetDal(transNo);
            IBaseDal detailDA = GetDetailSheetDal(transNo);
            IDbTransaction tran = _helper.BeginSQLTrans();
            try
            {
                //得到主表的UpdateSql,无参数
                string masterSql = masterDA.GetUpdateSql();
                //得到主表参数
                SqlParameter[] masterParamet = masterDA.GetModelParamete(masterEntity);
                //得到删除明细类的SQL语句
                string detailDeleteSQL = GetDetailDeleteSql(masterEntity);
                List<SqlParameter> detialParamete = new List<SqlParameter>();
                detialParamete.Add(GetSheetParamete(sheetNo)[0]);

                //逐行生成插入详细数据的SQL语句
                int lineIndex = 1;
                //记录参数的个数
                int paraCount = 0;

                foreach (IEntity itemEntity in detailEntityCollection)
                {
                    detailDeleteSQL += GetInsertSql(lineIndex) + "\r\n";

                    //获取itemEntity参数
                    foreach (SqlParameter sp in GetInsertParamete(itemEntity, lineIndex))
                    {
                        detialParamete.Add(sp);
                        paraCount++;
                    }
                    lineIndex++;
                    // This is the same 1500-parameter flush. The master update runs once, with the
                    // first batch.
                    if (paraCount >= 1500)
                    {
                        //先执行已有缓存的数据
                        if (!string.IsNullOrEmpty(masterSql))
                        {
                            _helper.ExecuteSql(masterSql, masterParamet, tran);
                        }
                        _helper.ExecuteSqlEx(detailDeleteSQL, detialParamete, tran);

                        //清空。
                        masterSql = string.Empty;
                        detailDeleteSQL = string.Empty;
                        detialParamete.Clear();
                        paraCount = 0;
                    }
                }

                //抛捕当参数的个数大于1500的时候又重新初始化

                //插入主表数据
                if (!string.IsNullOrEmpty(masterSql))
                {
                    _helper.ExecuteSql(masterSql, masterParamet, tran);
                }
                //先删除，再插入明细数据
                if (!string.IsNullOrEmpty(detailDeleteSQL))
                {
                    _helper.ExecuteSqlEx(detailDeleteSQL, detialParamete, tran);
                }

                tran.Commit();
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                if (tran.Connection != null && tran.Connection.State != ConnectionState.Closed)
                {
                    tran.Connection.Close();
                }
            }
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        public virtual bool DeleteSheet(IEntity entity)
        {
            string masterName = GetMasterName(entity);
            string detailName = GetDetailName(entity);
            List<string> otherList = GetOtherNameList(entity);
            string sheetNo = _comdal.GetEntityFieldValue(entity, "sheet_no");
            System.Text.StringBuilder deleteSql = new System.Text.StringBuilder();
            IDbTransaction tran = _helper.BeginSQLTrans();
            try
            {
                // All deletes go into one batch that shares @sheet_no: the detail table first,
                // then the master, then any extra tables from GetOtherNameList in list order.
                deleteSql.AppendFormat("delete from {0} where sheet_no=@sheet_no ", detailName);
                deleteSql.AppendFormat("delete from {0} where sheet_no=@sheet_no ", masterName);
                foreach (string otherItem in otherList)
                {
                    if (otherItem == "t_im_check_detail")
                    {
                        // t_im_check_detail rows are found through CR check masters whose check_no
                        // equals this sheet_no. They must go before t_im_check_master, and the
                        // list order ensures this.
                        deleteSql.AppendFormat("delete from {0} where sheet_no in(select sheet_no from t_im_check_master where trans_no = 'CR' and check_no = @sheet_no) ", otherItem);
                    }
                    else if (otherItem == "t_im_check_master")
                    {
                        deleteSql.AppendFormat("delete from {0} where check_no = @sheet_no ", otherItem);
                    }
                    else
                    {
                        deleteSql.AppendFormat("delete from {0} where sheet_no = @sheet_no ", otherItem);
                    }
                }
                // effectNum is the count that ExecuteSql reports for the whole batch.
                int effectNum = _helper.ExecuteSql(deleteSql.ToString(), GetSheetParamete(sheetNo), tran);
                // Commit happens before the count is checked, so a batch that removed nothing
                // still commits and then returns false.
                tran.Commit();
                if (effectNum <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                tran.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                if (tran.Connection != null && tran.Connection.State != ConnectionState.Closed)
                {
                    tran.Connection.Close();
                }
            }
        }

        /// <summary>
        /// 单据 终审,保存该单据的终审人代号和进行审核的工作站，并把单据标志 设置为'2';
        /// /// </summary>
        public virtual bool EndSheet(IEntity entity)
        {
            string masterName = GetMasterName(entity);
            // Final approval sets approve_flag to '2' whatever its current value, stamps
            // confirm_man and the server time into work_date, and runs outside any transaction. It
            // returns false when sheet_no matches no row.
            string endSql = string.Format(@"update {0} 
                                            set confirm_man = @confirm_man,
                                                work_date = getdate(), 
                                                approve_flag = '2' 
                                            where ( sheet_no = @sheet_no )", masterName);
            int effectNum = _helper.ExecuteSql(endSql, new SqlParameter[]{
                new SqlParameter("confirm_man",_comdal.GetEntityFieldValue(entity,"confirm_man")),
                new SqlParameter("sheet_no",_comdal.GetEntityFieldValue(entity,"sheet_no"))
            });

            return (effectNum > 0);
        }

        /// <summary>
        /// 单据 审核，保存该单据的审核人代号和进行审核的工作站，并把单据标志 设置为'1'
        /// </summary>
        public virtual bool Approve(IEntity entity)
        {
            string masterName = GetMasterName(entity);
            // Unlike EndSheet, rows already flagged '1' are left alone, so approving an approved
            // sheet returns false. The is null test is needed because approve_flag <> '1' is not
            // true for NULL.
            string approveSql = string.Format(@"update {0} 
                                            set confirm_man = @confirm_man,
                                                work_date = getdate(), 
                                                approve_flag = '1' 
                                            where ( sheet_no = @sheet_no ) and (approve_flag <> '1' or approve_flag is null)", masterName);
            int effectNum = _helper.ExecuteSql(approveSql, new SqlParameter[]{
                new SqlParameter("confirm_man",_comdal.GetEntityFieldValue(entity,"confirm_man")),
                new SqlParameter("sheet_no",_comdal.GetEntityFieldValue(entity,"sheet_no"))
            });
            return (effectNum > 0);
        }

        /// <summary>
        /// 判断该事务单是否已经被审核
        /// </summary>
        public virtual bool IsApprove(IEntity entity)
        {
            string masterName = GetMasterName(entity);
            string getApproveFlag = string.Format(@" select approve_flag from {0} where ( sheet_no = @sheet_no ) ", masterName);
            object objApproveFlag = _helper.GetSingle(getApproveFlag, new SqlParameter[]{
                new SqlParameter("sheet_no",_comdal.GetEntityFieldValue(entity,"sheet_no"))
            });

            // Only '1' counts as approved. Any other value, including '2' set by EndSheet, returns
            // false.
            if (SISString.TryStr(objApproveFlag) == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 得到主类的名字
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual string GetMasterName(IEntity entity)
        {
            if (entity == null)
            {
                throw new Exception("实体类参数不能为空！");
            }

            // The entity's class name serves as the master table name, so entity classes must be
            // named exactly after their tables.
            return SISString.TryStr(entity.GetType().Name);
        }

        /// <summary>
        /// 得到细类的名字
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual string GetDetailName(IEntity entity)
        {
            // t_im_check_init pairs with t_im_check_sum. Every other name has each "master"
            // replaced by "detail", so t_im_sheet_master becomes t_im_sheet_detail.
            if (GetMasterName(entity) == "t_im_check_init")
            {
                return "t_im_check_sum";
            }

            return GetMasterName(entity).Replace("master", "detail");
        }

        /// <summary>
        /// 删除时仅供盘点单次要删除的关联表
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>list名集合</returns>
        public virtual List<string> GetOtherNameList(IEntity entity)
        {
            // Only t_im_check_init gets extra tables. For every other sheet the list is empty, and
            // DeleteSheet removes just the detail and master rows.
            List<string> otherList = new List<string>();
            if (GetMasterName(entity) == "t_im_check_init")
            {
                otherList.Add("t_im_check_bak");
                otherList.Add("t_im_check_detail");
                otherList.Add("t_im_check_master");
            }

            return otherList;
        }

        /// <summary>
        /// 得到删除细类的SQL语句
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual string GetDetailDeleteSql(IEntity entity)
        {
            // The trailing line break lets per-line INSERT statements be appended directly, as
            // InsertSheet and UpdateSheet do.
            string sql = @"delete {0} where sheet_no = @sheet_no  
";
            return string.Format(sql, GetDetailName(entity));
        }

        public virtual SqlParameter[] GetSheetParamete(string sheet_no)
        {
            // Returns a one-element array. The save methods take its single parameter as @sheet_no
            // for the detail batch.
            SqlParameter[] parameters = {
					new SqlParameter("@sheet_no", SqlDbType.VarChar,18)};

            parameters[0].Value = sheet_no;

            return parameters;
        }
        #endregion
    }
}
