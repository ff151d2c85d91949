/*
 * Reads and writes operator records in t_sys_operator, plus related grant, menu, branch and
 * savings tables, through one DBHelper passed to the constructor. Most queries bind values as
 * SqlParameter objects and return a DataTable, a bool or a scalar converted by SISString.
 * UpdateLastTime and SetOperPwd return whatever ExecuteSql returns. The GetInsertSql, GetUpdateSql
 * and GetDeleteSql methods only build statement text with named placeholders, which the caller
 * must bind. GetExistsSql instead embeds the id in the text itself.
 */
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System;

namespace PubConsole
{
    public class SYSOperatorDal : IBaseDal
    {
        /// <summary>
        /// Every query goes through this helper, and only the constructor sets it, so a null helper
        /// makes each later call throw.
        /// </summary>
        private DBHelper _helper = null;

        public SYSOperatorDal(DBHelper helper)
        {
            _helper = helper;
        }

        #region  成员方法

        public bool Exists(string oper_id)
        {
            // The helper receives the count(1) text from GetExistsSql, and its Exists result
            // decides true or false.
            return _helper.Exists(GetExistsSql(oper_id));
        }

        public bool Exists(IEntity modelInterface)
        {
            // The cast throws InvalidCastException when the entity is not a t_sys_operator.
            t_sys_operator model = (t_sys_operator)modelInterface;
            return this.Exists(model.oper_id);
        }

        public string GetExistsSql(string oper_id)
        {
            // The id is placed inside the literal instead of being bound, so a null id becomes ''
            // and each single quote is doubled, e.g. O'Neil becomes 'O''Neil'.
            return "select count(1) from t_sys_operator where oper_id='" + (oper_id ?? "").Replace("'", "''") + "' ";
        }

        public int Insert(IEntity modelInterface)
        {
            return 0;
        }

        public string GetInsertSql()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into t_sys_operator(");
            // This list has 20 columns, matched by position with the 20 placeholders below, so a
            // column added or removed here must be added or removed there in the same position.
            strSql.Append("oper_id,oper_name,oper_pw,oper_status,oper_type,last_time,output_rate,branch_no,data_grant,confirm_pw,cash_grant,limit_discount,save_discount,contral_center,price_grant,group_id,oper_flag,charge,area_manager,grant_type");
            strSql.Append(") values (");
            strSql.Append("@oper_id,@oper_name,@oper_pw,@oper_status,@oper_type,@last_time,@output_rate,@branch_no,@data_grant,@confirm_pw,@cash_grant,@limit_discount,@save_discount,@contral_center,@price_grant,@group_id,@oper_flag,@charge,@area_manager,@grant_type");
            strSql.Append(") ");


            return strSql.ToString();
        }

        public int Update(IEntity modelInterface)
        {
            t_sys_operator model = (t_sys_operator)modelInterface;
            return 0;
        }

        public string GetUpdateSql()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update t_sys_operator set ");
            // oper_id is assigned from the same @oper_id used in the WHERE clause, so this
            // statement writes the key back unchanged and cannot rename an operator.
            strSql.Append(" oper_id = @oper_id , ");
            strSql.Append(" oper_name = @oper_name , ");
            strSql.Append(" oper_pw = @oper_pw , ");
            strSql.Append(" oper_status = @oper_status , ");
            strSql.Append(" oper_type = @oper_type , ");
            strSql.Append(" last_time = @last_time , ");
            strSql.Append(" output_rate = @output_rate , ");
            strSql.Append(" branch_no = @branch_no , ");
            strSql.Append(" data_grant = @data_grant , ");
            strSql.Append(" confirm_pw = @confirm_pw , ");
            strSql.Append(" cash_grant = @cash_grant , ");
            strSql.Append(" limit_discount = @limit_discount , ");
            strSql.Append(" save_discount = @save_discount , ");
            strSql.Append(" contral_center = @contral_center , ");
            strSql.Append(" price_grant = @price_grant , ");
            strSql.Append(" group_id = @group_id , ");
            strSql.Append(" oper_flag = @oper_flag , ");
            strSql.Append(" charge = @charge , ");
            strSql.Append(" area_manager = @area_manager , ");
            // As the final assignment, this line has no trailing comma, so a column appended after
            // it needs one added here.
            strSql.Append(" grant_type = @grant_type  ");
            strSql.Append(" where oper_id=@oper_id  ");

            return strSql.ToString();
        }

        public int Delete(IEntity modelInterface)
        {
            t_sys_operator model = (t_sys_operator)modelInterface;
            // Only the key is taken from the entity, and the work is left to the string overload.
            return this.Delete(model.oper_id);
        }
        public int Delete(string oper_id)
        {
            return 0;
        }

        public string GetDeleteSql()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from t_sys_operator ");
            // The caller binds @oper_id, and the statement deletes every row with that id.
            strSql.Append(" where oper_id=@oper_id ");

            return strSql.ToString();
        }

        public DataTable Select()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM t_sys_operator ");
            // There is no filter, so every column of every operator row is returned.
            return _helper.GetData(strSql.ToString());
        }

        public DataTable Select(ListParams listParms)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * ");
            strSql.Append(" FROM t_sys_operator ");
            // A null listParms, or one with an empty WHERE clause, reads every row.
            if (listParms != null)
            {
                string strWhere = listParms.GetWhereSentence(); //where关键字 
                // These parameters are passed on only when the WHERE text is non-empty; otherwise
                // they are dropped.
                SqlParameter[] parms = listParms.SqlParms;
                if (strWhere.Length > 0)
                {
                    // The WHERE text follows the trailing space of the FROM clause, so it needs no
                    // leading space of its own.
                    strSql.Append(strWhere);
                    return _helper.GetData(strSql.ToString(), parms);
                }
            }
            else
            {
                return _helper.GetData(strSql.ToString());
            }

            return _helper.GetData(strSql.ToString());
        }

        public DataTable GetOperInfo(string oper_id)
        {
            // The scalar subquery adds a grant_type_data column holding one grant_type from
            // t_sys_data_grant for the same operator, or NULL if none exists. Because top 1 has no
            // ORDER BY, which row supplies the value is not fixed. One @oper_id parameter feeds
            // both references.
            string strSql = " select *,grant_type_data = (select top 1 grant_type from t_sys_data_grant where oper_id = @oper_id) from t_sys_operator where oper_id = @oper_id ";

            return _helper.GetData(strSql.ToString(), new SqlParameter("@oper_id", oper_id));
        }

        public bool CheckBranch(string branch_clsno, string branch_no)
        {
            string strSql = " select count(1) from t_bd_branch_info where branch_no = @branch_no and branch_clsno = @branch_clsno ";

            object obj = _helper.GetSingle(strSql.ToString(),
                                new SqlParameter("@branch_clsno", branch_clsno),
                                new SqlParameter("@branch_no", branch_no));

            // A count above zero means some branch matches both the number and the class code.
            return SISString.TryInt(obj) > 0;
        }

        public DataTable GetDataGrant(string oper_id, string grant_type)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select item_clsno from dbo.t_sys_data_grant    ");
            sb.Append(" where data_grant = '1' and grant_type = @grant_type and oper_id = @oper_id ");
            // Both parameters are typed as Char and get their values after construction; only rows
            // with data_grant = '1' are returned.
            SqlParameter[] parameters = {
                        new SqlParameter("@oper_id", SqlDbType.Char),
                        new SqlParameter("@grant_type", SqlDbType.Char)};
            parameters[0].Value = oper_id;
            parameters[1].Value = grant_type;

            return _helper.GetData(sb.ToString(), parameters);
        }

        public int UpdateLastTime(string oper_id)
        {
            // getdate() takes the time from the database server's clock, not the local machine's.
            string strSql = " update t_sys_operator set last_time = getdate() where oper_id = @oper_id  ";
            return _helper.ExecuteSql(strSql.ToString(),
                                                new SqlParameter("@oper_id", oper_id));
        }

        /// <summary>
        /// 获取对应菜单权限
        /// </summary>
        /// <param name="oper_id">操作员编码</param>
        /// <returns></returns>
        public DataTable GetMenuData(string oper_id)
        {
            // The WHERE test on t_sys_menu.net_flag discards grant rows with no matching menu, so
            // the LEFT JOIN returns only grants whose menu has net_flag '1'.
            string strSql = @" select t_sys_oper_grant.* from t_sys_oper_grant left join t_sys_menu on t_sys_oper_grant.func_id = t_sys_menu.menu_id
                                where t_sys_menu.net_flag = '1' and oper_id = @oper_id  ";
            return _helper.GetData(strSql.ToString(),
                                    new SqlParameter("@oper_id", oper_id));
        }

        /// <summary>
        /// 得到收银员记录
        /// </summary>
        /// <param name="branchNo">机构编号</param>
        /// <returns></returns>
        public DataTable GetCash(string branchNo)
        {
            StringBuilder strSql = new StringBuilder();
            // isnull maps a NULL charge to '', so only charge '1' qualifies. A row also needs
            // oper_status '正常' and a branch_no equal to the argument or to '全部'. Operator '1001'
            // passes the branch test whatever its branch. Columns are renamed to casher_id and
            // casher_name.
            strSql.Append("select oper_id as casher_id,oper_name as casher_name from t_sys_operator where isnull(charge,'')='1' and oper_status='正常' and (branch_no=@branch_no or branch_no='全部' or oper_id='1001')");

            SqlParameter[] param = {
                        new SqlParameter("@branch_no", branchNo)
                                   };
            return _helper.GetData(strSql.ToString(), param);

        }

        /// <summary>
        /// 得到收银员记录
        /// </summary>
        /// <param name="branchNo">机构编号</param>
        /// <param name="oper_id">收银员</param>
        /// <returns></returns>
        public DataTable GetCash(string branchNo, string oper_id)
        {
            // Unlike the one-argument overload, this version applies no oper_status filter,
            // returns all columns, and narrows the result to one operator id.
            string strSql = @"select * from t_sys_operator where isnull(charge,'')='1' and (branch_no=@branch_no or branch_no='全部'  or oper_id='1001')  and oper_id=@oper_id ";
            SqlParameter[] param = {
                        new SqlParameter("@branch_no", branchNo),
                        new SqlParameter("@oper_id", oper_id)
                                   };
            return _helper.GetData(strSql.ToString(), param);
        }

        /// <summary>
        /// 获得用户对应的机构信息
        /// </summary>
        /// <param name="oper_id">操作员</param>
        /// <returns></returns>
        public DataTable GetOperInfo(string branchNo, string oper_id)
        {
            // The branch rule is the same as in GetCash, but there is no charge filter, so any
            // matching operator is returned.
            string strSql = @" select * from t_sys_operator where  oper_id = @oper_id  and (branch_no = @branch_no or branch_no='全部' or oper_id='1001' )";

            SqlParameter[] param = {
                        new SqlParameter("@branch_no", branchNo),
                        new SqlParameter("@oper_id", oper_id)
                                   };
            return _helper.GetData(strSql, param);
        }

        /// <summary>
        /// 修改默认密码  oper_pw 和 confirm_pw 全都修改
        /// </summary>
        /// <param name="operId">操作员编码</param>
        /// <param name="operPw">操作员密码</param>
        public int SetOperPwd(string operId, string operPw)
        {
            // The comparison runs before oper_pw is overwritten; if the order were reversed, the
            // new password would be compared instead. Example: oper_pw 'abc' and confirm_pw 'abc'
            // leave confirm_pw NULL and oper_pw set to the new value. If either column is NULL,
            // the equality is not true, and confirm_pw is left as it is.
            string strSql = @" if (select oper_pw from t_sys_operator where oper_id = @oper_id) = (select confirm_pw from t_sys_operator where oper_id = @oper_id)
                                begin
                                    update t_sys_operator 
                                    set confirm_pw = null
                                    where  oper_id = @oper_id
                                end
                                update t_sys_operator 
                                set oper_pw = @oper_pw where  oper_id = @oper_id ";
            SqlParameter[] param = {
                                        new SqlParameter("@oper_id", operId),
                                        new SqlParameter("@oper_pw", operPw)
                                };
            return _helper.ExecuteSql(strSql, param);
        }

        /// <summary>
        /// 获得操作员今日充值金额总数
        /// </summary>
        /// <param name="operID">操作员编码</param>
        /// <returns></returns>
        public decimal GetOperTodayRecharged(string operID)
        {
            // The window runs from today's local midnight to tomorrow's, both exclusive, so a row
            // stamped exactly 00:00:00 today is not counted. Rows count when the operator is
            // either oper_id or grant_id, and isnull turns an empty sum into 0.
            string strSql = string.Format(@" select isnull(SUM(consum_amt),0) as abc from t_rm_vip_savelist 
where  (oper_id = @oper_id OR grant_id = @oper_id) AND ope_date>'{0}' AND ope_date<'{1}'", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 00:00:00"));
            SqlParameter[] param = {
                                        new SqlParameter("@oper_id", operID)
                                };
            // The scalar is converted to decimal by SISString.TryDec before it is returned.
            return SISString.TryDec(_helper.GetSingle(strSql, param));
        }

        #endregion

        #region 参数化



        public SqlParameter[] GetModelParamete(IEntity entity)
        {
            return null;
        }


        public SqlParameter[] GetRowParamete(DataRow row)
        {
            return null;
        }

        #endregion
    }
}
