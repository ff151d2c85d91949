/*
 * Reads and rewrites the recommendation tables: the items that are only linked and never
 * recommended, the hot-item ranking, the day-sum jobs and the stored QR-code images. Every
 * statement goes through the one DBHelper held in _helper. Write methods open a transaction with
 * BeginSQLTrans, commit on success and roll back on any exception. The save methods and the job
 * method report failure through a false result and errMsg, while the day-sum methods rethrow. The
 * two save methods empty their table and then insert the list in batches, and GetInsertSql and
 * GetInsertParamete must get the same index for each row so that the placeholders and parameter
 * names match. Text values placed straight into SQL go through SqlText, and serial numbers go
 * through SqlNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;
using System.IO;

namespace PubConsole
{
    public class RecoDal
    {
        /// <summary>
        /// The helper that every query and command in this class runs through; it is set only by
        /// the constructor and is never replaced.
        /// </summary>
        private DBHelper _helper;

        public RecoDal(DBHelper helper)
        {
            _helper = helper;
        }


        #region 仅联系不推荐商品整理，热门推荐商品整理相关


        /// <summary>
        /// 获取仅联系不推荐的商品列表
        ///</summary>
        /// <param name="objWhere">查询对象实体</param>     
        public DataTable GetNotRecoItem(SheetQueryParamsEntity objWhere)
        {

            // The inner join on item_no drops any exclusion row whose item is not in
            // t_bd_item_info, and the result is sorted by item_no.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@" SELECT a.item_no,b.item_subno,b.item_name,b.unit_no,b.item_size,b.sale_price,a.memo from t_rm_like_ext a,t_bd_item_info b 
               where a.item_no = b.item_no");
            strSql.Append(" order by a.item_no asc");


            return _helper.GetData(strSql.ToString());
        }


        /// <summary>
        /// 获取热门推荐商品列表
        ///</summary>
        /// <param name="objWhere">查询对象实体</param>     
        public DataTable GetRecoHotItem(SheetQueryParamsEntity objWhere)
        {

            // Same join as above for the hot table; sorting by order_no returns the items in their
            // stored ranking order.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@" SELECT a.order_no,a.item_no,b.item_subno,b.item_name,b.unit_no,b.item_size,b.sale_price,a.memo from t_rm_item_hot a,t_bd_item_info b 
               where a.item_no = b.item_no");
            strSql.Append(" order by a.order_no asc");


            return _helper.GetData(strSql.ToString());
        }


        /// <summary>
        /// 删除不推荐商品
        ///</summary>
        public bool DeleteNotRecoItem(string item_no, out string errMsg)
        {
            errMsg = "";

            // A single delete still runs in its own transaction: on failure the row stays, the
            // method returns false and errMsg holds the exception message.
            IDbTransaction tr = _helper.BeginSQLTrans();
            try
            {
                string delSql = "delete from t_rm_like_ext where item_no=@item_no ;";

                List<SqlParameter> parList = new List<SqlParameter>();
                SqlParameter par1 = new SqlParameter("@item_no", SqlDbType.VarChar, 20);

                par1.Value = item_no;

                parList.Add(par1);

                _helper.ExecuteSqlEx(delSql, parList, tr);

                tr.Commit();
                return true;
            }
            catch (Exception ex)
            {
                tr.Rollback();
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取商品信息
        ///</summary>
        /// <param name="item_no">商品编号或商品自编码</param>     
        public DataTable GetItemInfo(string item_no, string statusSql)
        {

            // The first lookup treats the input as item_no; SqlText doubles each single quote, so
            // an input of O'K is sent as 'O''K'.
            string sql = @"select item_no,item_name,item_subno,unit_no,item_size,sale_price from t_bd_item_info where item_no='" + SqlText(item_no) + "'";
            // statusSql is appended as one more AND condition and an empty string adds nothing; it
            // must not be null, because .Length is read first.
            if (statusSql.Length > 0)
            {
                // The query has no table alias, so a condition written as t_bd_item_info.column
                // has the prefix removed and refers to the bare column.
                if (statusSql.ToLower().IndexOf("t_bd_item_info.") > 0)
                {
                    statusSql = statusSql.Replace("t_bd_item_info.", "");
                }
                sql = sql + " and " + statusSql;
            }


            DataTable objDataTable = _helper.GetData(sql);
            // The item_subno lookup runs only when the item_no lookup returns null or no rows, so
            // an input that matches both finds the item_no match.
            if (objDataTable != null && objDataTable.Rows.Count > 0)
            {
                return objDataTable;
            }
            else
            {
                // Fallback by item_subno with the same condition; its result is returned as is,
                // even when it is empty.
                sql = @"select item_no,item_name,item_subno,unit_no,item_size,sale_price from t_bd_item_info where item_subno='" + SqlText(item_no) + "'";
                if (statusSql.Length > 0)
                {
                    if (statusSql.ToLower().IndexOf("t_bd_item_info.") > 0)
                    {
                        statusSql = statusSql.Replace("t_bd_item_info.", "");
                    }
                    sql = sql + " and " + statusSql;
                }

                return  _helper.GetData(sql);
            }

        }


        /// <summary>
        /// 仅联系不推荐商品表数据入库
        ///</summary>
        public bool SaveLikeExtItem(List<t_rm_like_ext> iList, out string errMsg)
        {
            errMsg = "";

            // The truncate and every insert share one transaction, so a rollback also undoes the
            // emptying and leaves the old rows in place.
            IDbTransaction tr = _helper.BeginSQLTrans();

            try
            {
                string truncateSql = @"truncate table t_rm_like_ext";
                string insertSqlAll = "";


                _helper.ExecuteSql(truncateSql, tr);

                List<SqlParameter> parList = new List<SqlParameter>();
                // i numbers the rows from 1 and gives each one unique parameter names; j counts
                // the parameters in the batch now being built.
                int i = 1, j = 0;
                insertSqlAll = "";
                foreach (t_rm_like_ext entity in iList)
                {
                    // All insert statements of a batch are joined by line breaks and sent as one
                    // command together with all their parameters.
                    insertSqlAll = insertSqlAll + GetInsertSql(entity, i) + "\r\n";
                    foreach (SqlParameter par in GetInsertParamete(entity, i))
                    {
                        parList.Add(par);
                        j++;
                    }

                    i++;
                    //累计1500个参数insert提交一次数据库保存
                    if (j >= 1500)
                    {
                        _helper.ExecuteSqlEx(insertSqlAll, parList, tr);
                        // i is not reset, so parameter names stay unique across batches as well.
                        insertSqlAll = string.Empty;
                        parList.Clear();
                        j = 0;
                    }
                }
                //最后不够一批
                if (!string.IsNullOrEmpty(insertSqlAll))
                {
                    _helper.ExecuteSqlEx(insertSqlAll, parList, tr);
                }



                tr.Commit();

                return true;

            }
            catch (Exception ex)
            {
                tr.Rollback();
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 热门推荐商品表数据入库
        ///</summary>
        public bool SaveRecoHotItem(List<t_rm_item_hot> iList, out string errMsg)
        {
            errMsg = "";
            IDbTransaction tr = _helper.BeginSQLTrans();

            try
            {
                string truncateSql = @"truncate table t_rm_item_hot";
                string insertSqlAll = "";


                _helper.ExecuteSql(truncateSql, tr);

                List<SqlParameter> parList = new List<SqlParameter>();
                // Each hot row adds 3 parameters (item_no, order_no, memo), so the 1500 threshold
                // sends a batch every 500 rows.
                int i = 1, j = 0;
                insertSqlAll = "";
                foreach (t_rm_item_hot entity in iList)
                {
                    insertSqlAll = insertSqlAll + GetInsertSql(entity, i) + "\r\n";
                    foreach (SqlParameter par in GetInsertParamete(entity, i))
                    {
                        parList.Add(par);
                        j++;
                    }

                    i++;
                    //批量500行insert提交一次数据库保存
                    if (j >= 1500)
                    {
                        _helper.ExecuteSqlEx(insertSqlAll, parList, tr);
                        insertSqlAll = string.Empty;
                        parList.Clear();
                        j = 0;
                    }
                }
                //最后不够500行
                if (!string.IsNullOrEmpty(insertSqlAll))
                {
                    _helper.ExecuteSqlEx(insertSqlAll, parList, tr);
                }



                tr.Commit();

                return true;

            }
            catch (Exception ex)
            {
                tr.Rollback();
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 生成批量Insert的Sql
        /// </summary>
        public string GetInsertSql(IEntity entity, int index)
        {
            // The template is chosen by the runtime type name; for any other type the template
            // stays empty and the method returns an empty string.
            Type type = entity.GetType();

            StringBuilder sb = new StringBuilder();

            if (type.Name == "t_rm_like_ext")
            {
                sb.Append("insert into t_rm_like_ext(item_no,memo) values (");
                sb.Append("@item_no{0},@memo{0}) ");
            }
            else if (type.Name == "t_rm_item_hot")
            {
                sb.Append("insert into t_rm_item_hot(item_no,order_no,memo) values (");
                sb.Append("@item_no{0},@order_no{0},@memo{0}) ");
            }


            // {0} becomes "_" plus the index, so index 3 gives "insert into
            // t_rm_like_ext(item_no,memo) values (@item_no_3,@memo_3)".
            return string.Format(sb.ToString(), "_" + index.ToString());

        }

        /// <summary>
        /// 批量Insert的参数值
        /// </summary>
        public SqlParameter[] GetInsertParamete(IEntity entity, int index)
        {
            // Builds parameters named exactly like the GetInsertSql placeholders for the same
            // index, for example @item_no_3 and @memo_3; any other type returns null.
            Type type = entity.GetType();

            if (type.Name == "t_rm_like_ext")
            {
                t_rm_like_ext iriMali = entity as t_rm_like_ext;

                SqlParameter[] parameters = {
					        new SqlParameter("@item_no_" + index.ToString(), SqlDbType.VarChar,20),  
							new SqlParameter("@memo_" + index.ToString(), SqlDbType.VarChar,50)};

                parameters[0].Value = iriMali.item_no;
                parameters[1].Value = iriMali.memo;

                return parameters;
            }
            else if (type.Name == "t_rm_item_hot")
            {
                t_rm_item_hot iriMali = entity as t_rm_item_hot;

                SqlParameter[] parameters = {
					        new SqlParameter("@item_no_" + index.ToString(), SqlDbType.VarChar,20),  
							new SqlParameter("@order_no_" + index.ToString(), SqlDbType.Int,4),
							new SqlParameter("@memo_" + index.ToString(), SqlDbType.VarChar,50)};

                parameters[0].Value = iriMali.item_no;
                // A missing order_no is sent as DBNull.Value, so the column is stored as NULL; a
                // C# null Value would leave the parameter without a value.
                if (iriMali.order_no != null)
                {
                    parameters[1].Value = iriMali.order_no;
                }
                else
                {
                    parameters[1].Value = DBNull.Value;
                }
                parameters[2].Value = iriMali.memo;

                return parameters;
            }

            return null;
        }

        /// <summary>
        /// 获取下次取销售流水数据的门店时间
        /// </summary>
        public string GetFlowDateTime(string com_no)
        {
            // SqlNumber throws ArgumentException for a non-numeric com_no before any query runs.
            string sql = "select oper_date from t_rm_saleflow where com_no = " + SqlNumber(com_no);

            object obj = _helper.GetSingle(sql);

            // No row or a NULL oper_date gives an empty string, which callers get instead of a
            // time.
            if (obj == null || obj == DBNull.Value)
            {
                return "";
            }
            DateTime  operDate = DateTime.Now;
            // Parses the value with the current culture and rewrites it in a fixed 24-hour form; a
            // value that does not parse also gives an empty string.
            if (DateTime.TryParse(obj.ToString(), out operDate))
            {
                return operDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return "";
        }


        /// <summary>
        /// 生成商品联系度日结数据
        /// </summary>
        public void RecoItemDaySum()
        {
            // Runs the item day-sum procedure inside a transaction; unlike the save methods, a
            // failure is rolled back and then rethrown to the caller.
            IDbTransaction tr = _helper.BeginSQLTrans();
            try
            {
                string sql = " exec pr_gen_item_like ";
                _helper.ExecuteSql(sql, tr);
                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// 生成会员联系度日结数据
        /// </summary>
        public void RecoVipDaySum()
        {
            // Same pattern as RecoItemDaySum, but for the member purchase-history procedure.
            IDbTransaction tr = _helper.BeginSQLTrans();
            try
            {
                string sql = " exec pr_gen_vip_buy_his ";
                _helper.ExecuteSql(sql, tr);
                tr.Commit();
            }
            catch (Exception ex)
            {
                tr.Rollback();
                throw ex;
            }
        }


        /// <summary>
        /// 获取联系商品推荐记录
        /// </summary>
        public DataTable GetRelaItemRecord(Reco.GetRelaItemParamJson param)
        {
            // Values are written into the exec text: strings are quote-escaped, and the "#0"
            // format writes the numbers as plain digits with no group separators, for example 20
            // becomes "20".
            string sql = "exec pr_get_rela_item '" + SqlText(param.ItemNo) + "','" + SqlText(param.BranchNo) + "'," + param.QtyPerBat.ToString("#0")
                + "," + param.Batch.ToString("#0");

            return _helper.GetData(sql);
        }

        /// <summary>
        /// 获取联系会员推荐记录
        /// </summary>
        public DataTable GetVipRelaItemRecord(Reco.GetVipRelaItemParamJson param)
        {
            string sql = "exec pr_get_vip_rela_item '" + SqlText(param.CardId) + "','" + SqlText(param.BranchNo) + "'," + param.QtyPerBat.ToString("#0")
                + "," + param.Batch.ToString("#0");

            return _helper.GetData(sql);
        }

        /// <summary>
        /// 获取热销商品推荐记录
        /// </summary>
        public DataTable GetHotRecoItemRecord(Reco.GetHotRecoItemParamJson param)
        {
            string sql = "exec pr_get_hot_reco_item '" + SqlText(param.BranchNo) + "'," + param.QtyPerBat.ToString("#0") + ","
                + param.Batch.ToString("#0");

            return _helper.GetData(sql);
        }


        public bool HaveRecoDaysumData(bool iDaySum, string item_com, bool vDaySum, string vip_com)
        {
            string sql = "";
            int svr_count = 0;
            bool daySum = false;
            // An enabled item day-sum with no stored serial counts as needing a run, so true is
            // returned without querying.
            if (iDaySum == true && string.IsNullOrEmpty(item_com))
            {
                return true;
            }
            if (vDaySum == true && string.IsNullOrEmpty(vip_com))
            {
                return true;
            }
            // 继续检查商品日结，大于此流水表的单据的处理
            if (iDaySum == true && !string.IsNullOrEmpty(item_com) && item_com.Length > 0)
            {
                // Counts the sale-flow rows after the stored serial; for example, with item_com
                // "100" and any row having com_no 101, daySum becomes true.
                sql = "select count(*) from t_rm_saleflow where com_no >" + SqlNumber(item_com);
                object obj = _helper.GetSingle(sql);
                svr_count = SISString.TryInt(obj);
                if (svr_count > 0)
                {
                    daySum = true;
                }

            }
            // The member check runs only when the item check found nothing new; with both flags
            // false the method returns false.
            if (daySum == false && vDaySum == true && !string.IsNullOrEmpty(vip_com) && vip_com.Length > 0)
            {
                svr_count = 0;
                sql = "select count(*) from t_rm_saleflow where com_no >" + SqlNumber(vip_com);
                object obj = _helper.GetSingle(sql);
                svr_count = SISString.TryInt(obj);
                if (svr_count > 0)
                {
                    daySum = true;
                }
            }

            return daySum;

        }




        /// <summary>
        /// 增量更新自动做推荐数据
        /// </summary>
        public bool CreaAutoDaysumJob(bool cFlag, string time,
            string jobName, out string errMsg)
        {
            string sql = "";
            errMsg = "";
            // With cFlag false the job is only removed if it exists; a missing job is not an
            // error.
            if (cFlag == false)
            {
                try
                {
                    sql = @"IF EXISTS(SELECT * FROM msdb.dbo.sysjobs WHERE name='" + SqlText(jobName) + @"') EXEC msdb.dbo.sp_delete_job @job_name = '" + SqlText(jobName) + @"'";
                    _helper.ExecuteSql(sql);
                    return true;
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return false;
                }
            }
            // Deleting an existing job of the same name first lets a rerun replace the job instead
            // of failing on the name. The job has one T-SQL step that runs both day-sum procedures
            // in the current database and is scheduled daily at time, read as HHMMSS, so "023000"
            // casts to 23000 and runs at 02:30:00. A non-numeric time makes the CAST fail, so the
            // method returns false with errMsg set.
            sql = @"DECLARE @run_time_int INT
	    DECLARE @jobid uniqueidentifier, @jobname sysname
	    DECLARE @ls_command NVARCHAR(200)
	    SET @jobname = '" + SqlText(jobName) + @"'
	    SET @run_time_int = CAST('" + SqlText(time) + @"' AS INT)
	    IF EXISTS(SELECT * FROM msdb.dbo.sysjobs WHERE name=@jobname)
	       EXEC msdb.dbo.sp_delete_job @job_name=@jobname
	    EXEC msdb.dbo.sp_add_job
	    @job_name = @jobname,
	    @job_id = @jobid OUTPUT
	    --定义作业步骤
	    DECLARE @sql nvarchar(4000),@dbname sysname
	    SET @ls_command = 'exec pr_gen_item_like;exec pr_gen_vip_buy_his; '
	    SELECT @dbname=DB_NAME()--,  --作业步骤在当前数据库中执行	
	    EXEC msdb.dbo.sp_add_jobstep
	    @job_id = @jobid,
	    @step_name = N'step1',
	    @subsystem = 'TSQL', --步骤的类型,一般为TSQL
	    @database_name=@dbname,
	    @command = @ls_command--@sql
	    --创建调度(使用后面专门定义的几种作业调度模板)
	    EXEC msdb..sp_add_jobschedule
	    @job_id = @jobid,
	    @name = N'第一个调度',
	    @freq_type=4,                --执行的频率 4-每天执行
	    @freq_interval=1,            --执行一次
	    @freq_subday_type=0x1,       --重复方式,0x1=在指定的时间,0x4=多少分钟,0x8=多少小时执行一次。0x1和@active_start_time一起使用，@active_start_time指定开始执行的时间，代表在@freq_type指定的频率间隔内只执行一次
								     --若是0x4或0x8，只要指定@freq_subday_interval， @freq_subday_interval代表每多少分钟（当@freq_subday_type=0x4）或小时（当@freq_subday_type=0x8）执行的次数
	    --@freq_subday_interval=0,     --重复周期数,这里每小时执行一次
	    @active_start_date = NULL,   --作业执行的开始日期,为NULL时表示当前日期,格式为YYYYMMDD
	    @active_end_date = 99991231, --作业执行的停止日期,默认为99991231,格式为YYYYMMDD
	    @active_start_time = @run_time_int  --作业执行的开始时间,格式为HHMMSS
	    --@active_end_time = 230000,    --作业执行的停止时间,格式为HHMMSS
	    --@freq_recurrence_factor = 2   --执行间隔 两周
	    -- 添加目标服务器
	    EXEC msdb.dbo.sp_add_jobserver 
	    @job_id = @jobid,
	    @server_name = N'(local)'";

            try
            {
                _helper.ExecuteSql(sql);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 保存二维码图片到数据库
        /// </summary>
        public void SaveQRCodeToDBDemo(string fileName, string qrCode_type, out string ret)
        {
            ret = "";
            // The file is read before the transaction starts, so an unreadable file throws to the
            // caller instead of being reported in ret.
            byte[] buffer = System.IO.File.ReadAllBytes(fileName);
            IDbTransaction tr = _helper.BeginSQLTrans();
            try
            {

                string sql = @"exec pr_save_wxd_qrcode_image @image,@is_qrcode_print,@qrcode_type";

                List<SqlParameter> parList = new List<SqlParameter>();

                // The image bytes go to the stored procedure together with the print flag "1" and
                // the given type; any error is written to ret and the transaction is rolled back.
                SqlParameter par1 = new SqlParameter("@image", SqlDbType.Binary);
                par1.Value = buffer;
                parList.Add(par1);

                SqlParameter para2 = new SqlParameter("@is_qrcode_print", SqlDbType.Char);
                SqlParameter para3 = new SqlParameter("@qrcode_type", SqlDbType.Char);
                para2.Value = "1";
                para3.Value = qrCode_type;

                parList.Add(para2);
                parList.Add(para3);

                _helper.ExecuteSqlEx(sql, parList, tr);

                tr.Commit();

            }
            catch (Exception ex)
            {
                ret = ex.Message;
                tr.Rollback();
            }
        }

        /// <summary>
        /// 下载图片
        /// </summary>
        public void DownLoadQRCodeToDBDemo( string fileName, string qrCode_type,out string ret)
        {

            ret = "";
            try
            {
                // Any existing file is deleted first, so an old image is not left in place under
                // that name.
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                // Selects the image marked for printing with the given type; isnull maps a NULL
                // type to 0, so such rows match when qrCode_type is "0".
                string sql = @"select pic_data from t_wxd_qrcode_image where is_qrcode_print ='1' and isnull(qrCode_type,0)='"+SqlText(qrCode_type)+"'";
                _helper.DownLoadFile(fileName, sql, 0);
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }

        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside its quoted literal; null is
            // returned as null, and concatenating it into SQL gives an empty literal such as
            // item_no=''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 将流水号转换为SQL数字文本
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            // Parses with the invariant culture and integer style, which allows surrounding spaces
            // and a leading sign; " 0042 " gives "42", and null, empty or non-numeric input throws
            // with the value in the message.
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException("流水号必须为数字: " + value, "value");
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }


        #endregion
    }
}
