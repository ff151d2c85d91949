/*
 * Wraps SQLite access behind one helper instance whose ConnectString is used for every connection
 * it opens. Queries return a filled DataTable, a single scalar or a live data reader; writes
 * return affected-row counts or a fixed 1 on success. Most methods open and close their own
 * connection per call. GetReader and BeginSQLTrans are the exceptions: they leave a connection
 * open for the caller to finish. Every write path first resets the attributes of the file at
 * LocalDbPath to Normal when it exists. Batch writes run in one transaction that is rolled back on
 * any failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace PubConsole
{
    public class SqliteHelper
    {


        /// <summary>
        /// Must be set before any query or write method is called, since each one builds its
        /// connection from this string.
        /// </summary>
        private string _connectString = string.Empty;
        /// <summary>
        /// Used only by the write methods. With an empty or missing path, File.Exists is false and
        /// the attribute reset is skipped.
        /// </summary>
        private string _localDbPath = string.Empty;

        /// <summary>
        /// One-shot timing switch read only by GetData(string, SQLiteParameter[]). The next call
        /// logs how long Fill took, then sets it back to false, so the caller must set it again to
        /// time another query.
        /// </summary>
        public bool _jltime=false;

        #region 属性
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectString
        {
            get { return _connectString; }
            set { _connectString = value; }
        }
        public string LocalDbPath
        {
            get { return _localDbPath; }
            set { _localDbPath = value; }
        }

        #endregion

        #region Test
        /// <summary>
        /// 测试SQLite连接
        /// </summary>
        /// <returns></returns>
        public static bool TestLite(string strConn)
        {
            // The connection is disposed when the test returns. A failed Open throws rather than
            // reaching the false branch.
            using (SQLiteConnection con = new SQLiteConnection(strConn))
            {
                con.Open();
                if (con.State != ConnectionState.Open)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetData(string strSql)
        {
            // Null means no parameters; the overload checks for null before adding any.
            return GetData(strSql, null);
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetData(string strSql, SQLiteParameter[] cmdParams)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    // The parameter objects are added straight to this command. Non-SQLite
                    // exceptions are not caught and pass out unchanged.
                    SQLiteCommand command = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter sqlparam in cmdParams)
                        {
                            command.Parameters.Add(sqlparam);
                        }
                    }
                    conn.Open();
                    DataTable dt = new DataTable();
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(command);
                    // Times only the Fill call, so opening the connection is not counted. For
                    // example, a query filling in 1.5 s logs 1.5 as TotalSeconds.
                    DateTime start = System.DateTime.Now;
                    sda.Fill(dt);

                    DateTime end = System.DateTime.Now;
                    if (_jltime)
                    {
                        _jltime = false;
                        TimeSpan ts = end - start;
                        LogWriter.WriteLog(string.Format("SQLiteDataAdapter.Fill()耗时{0}s \r\n 执行语句：{1}",ts.TotalSeconds,strSql),false);
                    }
                    return dt;
                }
                catch (SQLiteException e)
                {
                    // Rethrows as a plain Exception that carries only the SQLite message, so
                    // callers cannot catch SQLiteException from this method.
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// 根据Sql语句返回DataReader
        /// </summary>
        /// <returns></returns>
        public SQLiteDataReader GetReader(string strSql)
        {
            // The null is handled by the null check in the params overload, so no parameters are
            // bound.
            return GetReader(strSql, null);
        }

        /// <summary>
        /// 返回SQLiteDataReader
        /// </summary>
        /// <returns></returns>
        public SQLiteDataReader GetReader(string strSql,params SQLiteParameter[] cmdParms)
        {
            // The connection stays open for the returned reader and is closed when the caller
            // closes or disposes that reader.
            SQLiteConnection conn = new SQLiteConnection(_connectString);
            {
                // The connection is created outside any using block, because it must outlive this
                // method for as long as the reader is in use.
                try
                {
                    SQLiteCommand command = new SQLiteCommand(strSql, conn);
                    if (cmdParms != null)
                    {
                        foreach (SQLiteParameter parm in cmdParms)
                        {
                            command.Parameters.Add(parm);
                        }
                    }
                    conn.Open();
                    // CloseConnection ties the connection's lifetime to the reader, so closing the
                    // reader closes the connection.
                    SQLiteDataReader rd = command.ExecuteReader(CommandBehavior.CloseConnection);
                    // Empties the command's parameter collection once the reader has been
                    // obtained.
                    command.Parameters.Clear();
                    return rd;
                }
                catch (SQLiteException e)
                {
                    // No reader exists on this path to close the connection, so it is disposed
                    // here before rethrowing.
                    conn.Dispose();
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object GetSingle(string strSql)
        {
            return GetSingle(strSql, null);
        }

        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object GetSingle(string strSql, SQLiteParameter[] cmdParams)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    SQLiteCommand command = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter sqlparam in cmdParams)
                        {
                            command.Parameters.Add(sqlparam);
                        }
                    }
                    conn.Open();
                    // Returns the first column of the first row, or null when the query yields no
                    // rows.
                    return command.ExecuteScalar();
                }
                catch (SQLiteException e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetData(SqlLiteTranParm sqlParam)
        {
            // Null input returns null rather than an empty table, so callers must check the
            // result.
            DataTable reValue = null;
            if (sqlParam == null)
            {
                return reValue;
            }

            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connectString);
                // A freshly constructed connection is closed, so Open always runs here.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (SQLiteCommand command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    command.CommandText = sqlParam.CommandText;
                    if (sqlParam.SqlParam != null)
                    {
                        foreach (SQLiteParameter sqlparam in sqlParam.SqlParam)
                        {
                            command.Parameters.Add(sqlparam);
                        }
                    }
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter())
                    {
                        da.SelectCommand = command;
                        reValue = new DataTable();
                        // The command and adapter are disposed by their using blocks; the
                        // connection is closed in finally.
                        da.Fill(reValue);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                throw ex;
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs whether Fill succeeded or threw, so the connection is released on both
                // paths.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return reValue;
        }

        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="sqlParam"></param>
        /// <returns></returns>
        public object GetSingle(SqlLiteTranParm sqlParam)
        {
            // Null input returns null, the same value ExecuteScalar gives for an empty result.
            object reValue = null;
            if (sqlParam == null)
            {
                return reValue;
            }

            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connectString);
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (SQLiteCommand command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    command.CommandText = sqlParam.CommandText;
                    if (sqlParam.SqlParam != null)
                    {
                        foreach (SQLiteParameter sqlparam in sqlParam.SqlParam)
                        {
                            command.Parameters.Add(sqlparam);
                        }
                    }
                    // The scalar is captured before finally closes the connection and is returned
                    // after it.
                    reValue = command.ExecuteScalar();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw ex;
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return reValue;
        }
        #region ExecuteSql 执行Sql语句，返回影响的记录数
        /// <summary>
        ///  执行Sql语句，返回影响的记录数
        /// </summary>
        /// <param name="strSql">Sql语句</param>
        /// <returns>影响的记录数</returns>
        public int ExecuteSql(string strSql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    // Any attribute set other than exactly Normal, such as ReadOnly or ReadOnly
                    // plus Archive, is replaced with Normal so SQLite can write to the file.
                    if (File.Exists(LocalDbPath) && File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                    }

                    SQLiteCommand command = new SQLiteCommand(strSql, conn);
                    conn.Open();
                    // Returns the number of rows changed by an INSERT, UPDATE or DELETE.
                    return command.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// 执行Sql语句，返回影响的记录数
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public int ExecuteSql(string strSql, SQLiteParameter[] cmdParams)
        {
            // Same attribute reset and error wrapping as the single-argument overload, with
            // parameters bound first.
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    if (File.Exists(LocalDbPath) && File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                    }

                    SQLiteCommand command = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter param in cmdParams)
                        {
                            command.Parameters.Add(param);
                        }
                    }
                    conn.Open();

                    int result = command.ExecuteNonQuery();
                    // The count is read before the parameters are cleared, and clearing does not
                    // change it.
                    command.Parameters.Clear();
                    return result;
                }
                catch (SQLiteException e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// 打开SQLite连接并开启事务
        /// </summary>
        /// <returns></returns>
        public SQLiteTransaction BeginSQLTrans()
        {
            // The opened connection is not disposed here. The caller must commit or roll back and
            // then close trans.Connection.
            SQLiteConnection con = new SQLiteConnection(_connectString);
            con.Open();
            return con.BeginTransaction();
        }

        /// <summary>
        /// 执行Sql语句，返回影响的记录数
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParams"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public int ExecuteSql(string strSql, SQLiteParameter[] cmdParams, SQLiteTransaction trans)
        {
            int result = 0;
            // trans must not be null, because its Connection is read when the command is built.
            using (SQLiteCommand command = new SQLiteCommand(strSql, trans.Connection))
            {
                try
                {
                    if (File.Exists(LocalDbPath) && File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                    }

                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter parm in cmdParams)
                        {
                            command.Parameters.Add(parm);
                        }
                    }
                    if (trans != null)
                    {
                        command.Transaction = trans;
                    }
                    // Does not commit; the change stays pending in the caller's transaction until
                    // the caller commits it.
                    result = command.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    throw e;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return result;
            }
        }

        /// <summary>
        /// 事务执行sql语句
        /// </summary>
        /// <param name="lstSqliteParam"></param>
        /// <returns></returns>
        public int ExecuteSql(List<SqlLiteTranParm> lstSqliteParam)
        {
            // A null or empty list counts as success and returns 1 without opening the database.
            if (lstSqliteParam == null || lstSqliteParam.Count <= 0)
            {
                return 1;
            }

            SQLiteConnection conn = null;
            SQLiteTransaction transaction = null;
            try
            {
                if (File.Exists(LocalDbPath) && File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                {
                    File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                }
                conn = new SQLiteConnection(_connectString);
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // All statements in the list share this transaction, so they are applied together
                // or not at all.
                transaction = conn.BeginTransaction();

                using (SQLiteCommand command = new SQLiteCommand())
                {
                    // One command object is reused for every statement; only its text and
                    // parameters change between iterations.
                    command.Connection = conn;
                    foreach (SqlLiteTranParm parm in lstSqliteParam)
                    {
                        command.CommandText = parm.CommandText;
                        command.Transaction = transaction;
                        if (parm.SqlParam != null)
                        {
                            foreach (SQLiteParameter sqlparam in parm.SqlParam)
                            {
                                command.Parameters.Add(sqlparam);
                            }
                        }
                        command.ExecuteNonQuery();
                        // Clearing after each statement keeps the next statement from receiving
                        // the previous statement's parameters.
                        command.Parameters.Clear();
                    }
                }
                // Commit is reached only after every statement has run without throwing.
                transaction.Commit();
            }
            catch (InvalidOperationException ex)
            {
                // Any failure, including one on the first statement, undoes all earlier statements
                // in the list before the exception is rethrown.
                if (transaction != null && conn != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            catch (SQLiteException ex)
            {
                if (transaction != null && conn != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            catch (Exception ex)
            {
                if (transaction != null && conn != null)
                {
                    transaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // Success always returns 1, not a row count.
            return 1;
        }

        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="sqlParam">Sql语句</param>
        /// <returns>执行成功返回1</returns>
        public int ExecuteSql(SqlLiteTranParm sqlParam)
        {
            // Null input counts as success and returns 1 without touching the database.
            if (sqlParam == null)
            {
                return 1;
            }

            SQLiteConnection conn = null;
            try
            {
                if (File.Exists(LocalDbPath) && File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                {
                    File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                }

                // Unlike the list overload, this single statement runs without an explicit
                // transaction.
                conn = new SQLiteConnection(_connectString);
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (SQLiteCommand command = new SQLiteCommand())
                {
                    command.Connection = conn;
                    command.CommandText = sqlParam.CommandText;
                    if (sqlParam.SqlParam != null)
                    {
                        foreach (SQLiteParameter sqlparam in sqlParam.SqlParam)
                        {
                            command.Parameters.Add(sqlparam);
                        }
                    }
                    // The affected-row count is discarded; the method returns 1 whenever no
                    // exception is thrown.
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw ex;
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return 1;
        }

        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <returns>返回最后执行的sql语句</returns>
        public SqlLiteTranParm ExecuteNonQueryLite(List<SqlLiteTranParm> listSql,DataTransItem item,int index,int size)
        {
            // Stays null if the window below contains no statements, and in that case null is
            // returned after an empty commit.
            SqlLiteTranParm parm = null;

            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                //打开数据库连接
                conn.Open();
                // Opened before the try block, so the catch can always roll back this transaction.
                SQLiteTransaction ts = conn.BeginTransaction();
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        
                        command.Connection = conn;
                        //为预处理语句提供一个有效地连接
                        command.Transaction = ts;

                        // Runs a window of at most size statements starting at index, stopping at
                        // the list end. For example, index 100, size 50 and Count 120 runs items
                        // 100 to 119 and returns item 119.
                        for (int i = index; i < index + size&&i<listSql.Count; i++)
                        {
                            parm = listSql[i];
                            //预编译
                            command.CommandText = parm.CommandText;
                            // Cleared before binding, so each statement starts with only its own
                            // parameters.
                            command.Parameters.Clear();

                            if (parm.SqlParam != null && parm.SqlParam.Count>0)
                            {
                                // SqlParam is an IList, so LINQ's ToArray turns it into the array
                                // that AddRange takes.
                                command.Parameters.AddRange(parm.SqlParam.ToArray());
                            }
                            command.ExecuteNonQuery();
                        }
                        //提交事务
                        ts.Commit();
                        // Returns the last statement that was executed, which tells the caller
                        // where this batch ended.
                        return parm;
                    }
                }
                catch (Exception e)
                {
                    //回滚事务
                    ts.Rollback();
                    // A failure anywhere in the window rolls back every statement of this batch,
                    // including those already run.
                    throw e;
                }
                finally
                {
                    // Disposes the transaction after either commit or rollback, before the using
                    // block disposes the connection.
                    if (ts != null)
                    {
                        ts.Dispose();
                    }
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// SQLLite事务执行参数
    /// </summary>
    public class SqlLiteTranParm
    {
        /// <summary>
        /// Starts as an empty string, so an unset command text is empty rather than null.
        /// </summary>
        private string _commandText = string.Empty;

        public SqlLiteTranParm()
        {
            // Index starts at -1 unless the caller assigns one.
            Index = -1;
        }
        #region 属性(string类型，带Index排序)
        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        public int Index { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Null or empty means the statement runs with no parameters; every executor in this helper
        /// checks for null before binding.
        /// </summary>
        public IList<SQLiteParameter> SqlParam { get; set; }

        #endregion
    }
}
