/*
 * Wraps System.Data.SQLite calls so callers pass only SQL text and parameters: queries come back
 * as a DataTable, a live reader or a single scalar, and statements run singly, inside a caller's
 * transaction or as a batch in one transaction. Almost every instance method builds its own
 * connection from ConnectString, opens it and closes it before returning. GetReader hands its
 * connection to the returned reader, and BeginSQLTrans hands it to the caller through the
 * transaction. ConnectString must be set before any instance call. Every write method first resets
 * the file attributes of LocalDbPath to Normal when that file exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace MireTro
{
    public class SqliteHelper
    {
        #region 连接字符串
        /// <summary>
        /// Read by every instance method; while it is left empty, the Open calls in those methods
        /// have no database to reach.
        /// </summary>
        private string _connectString = string.Empty;
        public string ConnectString
        {
            get { return _connectString; }
            set { _connectString = value; }
        }
        /// <summary>
        /// File whose attributes the write methods reset; when it is empty or names no existing
        /// file, File.Exists is false and that step is skipped.
        /// </summary>
        private string _localDbPath = string.Empty;

        public string LocalDbPath
        {
            get { return _localDbPath; }
            set { _localDbPath = value; }
        }
        #endregion 

        #region 测试连接
        /// <summary>
        /// Uses its own argument rather than ConnectString. A failed Open throws instead of
        /// returning false, so callers must catch; the using block disposes the connection either
        /// way.
        /// </summary>
        public static bool TestLite(string strConn)
        {
            using (SQLiteConnection sqlliteConn = new SQLiteConnection(strConn))
            {
                sqlliteConn.Open();

                if (sqlliteConn.State != ConnectionState.Open)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion 


        #region GetData
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable GetData(string strSql)
        {
            // Passing null means the overload binds no parameters.
            return GetData(strSql, null);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public DataTable GetData(string strSql, SQLiteParameter[] cmdParams)
        {
            // The using block disposes the connection on return or throw, so the table is filled
            // fully in memory before the connection goes away.
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter parameter in cmdParams)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }

                    conn.Open();
                    DataTable data = new DataTable();
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    // Fill loads every row of the result into the table; an empty result gives a
                    // table with columns but no rows.
                    adapter.Fill(data);
                    return data;
                }
                catch (SQLiteException ex)
                {
                    // Only the message text is carried over, so callers catching SQLiteException
                    // will not catch this; any other exception type passes through unchanged.
                    throw new Exception(ex.Message);
                }
            }
        }
        #endregion GetData

        #region GetReader
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public SQLiteDataReader GetReader(string strSql)
        {
            // A null literal binds to the array parameter itself, so cmdParms arrives as null
            // rather than as an array holding null.
            return GetReader(strSql, null);
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public SQLiteDataReader GetReader(string strSql, params SQLiteParameter[] cmdParms)
        {
            // Not in a using block on purpose: after success the reader owns the connection.
            SQLiteConnection conn = new SQLiteConnection(_connectString);
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(strSql, conn);
                if (cmdParms != null)
                {
                    foreach (SQLiteParameter parameter in cmdParms)
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }

                conn.Open();
                // CloseConnection makes closing or disposing the reader also close conn, so the
                // caller must close the reader to release the connection.
                SQLiteDataReader data = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                // The parameters are already bound by ExecuteReader, so clearing them here does
                // not change the open reader.
                cmd.Parameters.Clear();
                return data;
            }
            catch (SQLiteException ex)
            {
                // On failure no reader exists to close the connection, so it is closed here before
                // the exception leaves.
                conn.Close();
                throw new Exception(ex.Message);
            }
            catch
            {
                // Any other exception is rethrown with its original stack after the connection is
                // closed.
                conn.Close();
                throw;
            }
        }
        #endregion GetReader

        #region GetSingle
        /// <summary>
        /// 取得单一对象（关联数据查询，不带参数）
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object GetSingle(string strSql)
        {
            // Null is taken by the overload as no parameters.
            return GetSingle(strSql, null);
        }

        /// <summary>
        /// 取得单一对象（关联数据查询，带参数）
        /// </summary>
        /// <param name="strSql">查询语句</param>
        /// <returns>返回第一行第一列</returns>
        public object GetSingle(string strSql, SQLiteParameter[] cmdParams)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter parameter in cmdParams)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }

                    conn.Open();
                    // ExecuteScalar gives the first column of the first row, null when there are
                    // no rows, and DBNull when that cell holds NULL.
                    object obj = cmd.ExecuteScalar();
                    return obj;
                }
                catch (SQLiteException ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        #endregion GetSingle


        #region GetData
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="sqlParam"></param>
        /// <returns></returns>
        public DataTable GetData(SqlLiteTranParm sqlParam)
        {
            // A null argument returns null, not an empty table, so callers must check for null
            // before reading rows.
            DataTable data = null;
            if (sqlParam == null)
            {
                return data;
            }
            SQLiteConnection conn = null;
            try
            {
                // A new connection starts Closed, so the state check below always leads to Open.
                conn = new SQLiteConnection(_connectString);

                //use the connection object to open the connection.
                if (conn.State != ConnectionState.Open)
                {
                    //open the database connecion. 
                    conn.Open();
                }
                //create new command object.
                SQLiteCommand cmd = new SQLiteCommand();
                //assign the connection to the command object.
                cmd.Connection = conn;
                //define the SQLite command text.
                cmd.CommandText = sqlParam.CommandText;
                //if parameter is not null
                if (sqlParam.SqlParam != null)
                {
                    //execute a loop for adding the parameters.
                    foreach (SQLiteParameter param in sqlParam.SqlParam)
                    {
                        cmd.Parameters.Add(param);
                    }
                }
                {
                    // The adapter gets an already open connection, so Fill leaves it open and the
                    // finally block does the closing.
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = cmd;
                    data = new DataTable();
                    adapter.Fill(data);
                }
            }
            catch (InvalidOperationException invaEx)
            {
                // Each catch rethrows the same exception object; in every case the finally block
                // still runs first.
                throw invaEx;
            }
            catch (SQLiteException sqliteEx)
            {
                throw sqliteEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // conn stays null if its constructor threw, so the null test keeps Close from
                // failing; after an exception thrown from Open, the state check skips closing a
                // connection that never opened.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }

            return data;
        }
        #endregion GetData
       
        #region GetSingle
        /// <summary>
        /// get signle result.
        /// </summary>
        /// <param name="sqlParam"></param>
        /// <returns></returns>
        public object GetSingle(SqlLiteTranParm sqlParam)
        {
            // A null argument returns null, the same value ExecuteScalar gives for no rows, so
            // callers cannot tell those apart.
            object result = null;
            if (sqlParam == null)
            {
                return result;
            }
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(_connectString);

                //use the connection object to open the connection.
                if (conn.State != ConnectionState.Open)
                {
                    //open the database connecion. 
                    conn.Open();
                }
                //create new command object.
                SQLiteCommand cmd = new SQLiteCommand();
                //assign the connection to the command object.
                cmd.Connection = conn;
                //define the SQLite command text.
                cmd.CommandText = sqlParam.CommandText;
                //if parameter is not null
                if (sqlParam.SqlParam != null)
                {
                    //execute a loop for adding the parameters.
                    foreach (SQLiteParameter param in sqlParam.SqlParam)
                    {
                        cmd.Parameters.Add(param);
                    }
                }

                result = cmd.ExecuteScalar();
            }
            catch (InvalidOperationException invaEx)
            {
                throw invaEx;
            }
            catch (SQLiteException sqliteEx)
            {
                throw sqliteEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the connection whether ExecuteScalar succeeded or threw.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }

            return result;
        }
        #endregion GetSingle

        #region ExecuteSql

        #region

        /// <summary>
        /// 执行SQL语句（删除、更新、插入）
        /// </summary>
        /// <param name="strSql">SQL语句</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteSql(string strSql)
        {
            // Takes no parameters, so any values must already be in strSql.
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    // If the file exists and its attributes are anything but exactly Normal, they
                    // are replaced by Normal. For example, ReadOnly plus Archive, or Archive
                    // alone, differs from Normal, so both are reset, which also clears ReadOnly
                    // before SQLite writes.
                    if (File.Exists(LocalDbPath))
                    {
                        if (File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                        {
                            File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                        }
                    }

                    SQLiteCommand cmd = new SQLiteCommand(strSql, conn);

                    conn.Open();
                    // ExecuteNonQuery returns how many rows the statement changed; for statements
                    // that change no rows this is 0.
                    return cmd.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        #endregion

        #region

        /// <summary>
        /// 执行SQL语句（删除、更新、插入）
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public int ExecuteSql(string strSql, SQLiteParameter[] cmdParams)
        {
            // Same as the one-argument overload, plus binding of the given parameters; null binds
            // none.
            using (SQLiteConnection conn = new SQLiteConnection(_connectString))
            {
                try
                {
                    if (File.Exists(LocalDbPath))
                    {
                        if (File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                        {
                            File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                        }
                    }

                    SQLiteCommand cmd = new SQLiteCommand(strSql, conn);
                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter parameter in cmdParams)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }
                    conn.Open();
                    int rows = cmd.ExecuteNonQuery();
                    // Detaches the parameters from this command once it has run.
                    cmd.Parameters.Clear();
                    return rows;
                }
                catch (SQLiteException ex)
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        #endregion

        #region

        /// <summary>
        /// 开启事务
        /// </summary>
        /// <returns></returns>
        public SQLiteTransaction BeginSQLTrans()
        {
            // The connection is neither disposed nor closed here; the caller owns it through the
            // returned transaction's Connection and must commit or roll back, then close it.
            SQLiteConnection _conn = new SQLiteConnection(_connectString);
            _conn.Open();
            // Opening before BeginTransaction is required, since a transaction can only start on
            // an open connection.
            return _conn.BeginTransaction();
        }

        /// <summary>
        /// 执行SQL语句（删除、更新、插入）
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public int ExecuteSql(string strSql, SQLiteParameter[] cmdParams, SQLiteTransaction trans)
        {
            // trans must not be null, because its Connection is read to build the command; that
            // connection must already be open, as this method never opens or closes it.
            int result = 0;
            using (SQLiteCommand cmd = new SQLiteCommand(strSql, trans.Connection))
            {
                try
                {
                    // The file attributes are reset here too, even though the transaction's
                    // connection is already open.
                    if (File.Exists(LocalDbPath))
                    {
                        if (File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                        {
                            File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                        }
                    }

                    if (cmdParams != null)
                    {
                        foreach (SQLiteParameter parameter in cmdParams)
                        {
                            cmd.Parameters.Add(parameter);
                        }
                    }

                    if (trans != null)
                    {
                        cmd.Transaction = trans;
                    }
                    // No commit happens here; changes stay pending in the caller's transaction
                    // until the caller commits, and a rollback undoes them.
                    result = cmd.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 批量执行SQL语句
        /// </summary>
        /// <param name="lstSqliteParam">语句集合</param>
        /// <returns></returns>
        public int ExecuteSql(List<SqlLiteTranParm> lstSqliteParam)
        {
            // A null or empty list touches no database and returns 1, the same value as a
            // successful batch.
            if (lstSqliteParam == null || lstSqliteParam.Count <= 0)
            {
                return 1;
            }
            SQLiteConnection conn = null;
            SQLiteTransaction transaction = null;
            try
            {
                // The attribute reset happens once, before the connection opens, and covers every
                // statement in the batch.
                if (File.Exists(LocalDbPath))
                {
                    if (File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                    }
                }
                conn = new SQLiteConnection(_connectString);

                //use the connection object to open the connection.
                if (conn.State != ConnectionState.Open)
                {
                    //open the database connecion. 
                    conn.Open();
                }

                //all statements run in one transaction, committed once at the end.
                transaction = conn.BeginTransaction();
                
                //create new command object.
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    //assign the connection to the command object.
                    cmd.Connection = conn;
                    // One command object is reused: each entry replaces CommandText, and every
                    // statement runs under the same transaction.
                    foreach (SqlLiteTranParm sqlParam in lstSqliteParam)
                    {
                        //define the SQLite command text.
                        cmd.CommandText = sqlParam.CommandText;
                        cmd.Transaction = transaction;
                        //if parameter is not null
                        if (sqlParam.SqlParam != null)
                        {
                            //execute a loop for adding the parameters.
                            foreach (SQLiteParameter param in sqlParam.SqlParam)
                            {
                                // Parameters are bound per entry, so each entry's list must match
                                // the placeholders in its own command text.
                                cmd.Parameters.Add(param);
                            }
                        }
                        //exeute SQLite command.
                        cmd.ExecuteNonQuery();
                        // Without this, the next entry would still carry this entry's parameters.
                        // For example, if entry A binds @id and entry B binds @name, B would run
                        // with both.
                        cmd.Parameters.Clear();
                    }
                }
                // Reached only if every entry ran without throwing. With three entries where the
                // second fails, the first is rolled back and the third never runs.
                transaction.Commit();
            }
            #region 异常处理
            catch (InvalidOperationException invaEx)
            {
                // transaction is non-null only after the connection opened and BeginTransaction
                // succeeded, so a failure in Open skips the rollback.
                if (transaction != null && conn != null)
                {
                    transaction.Rollback();
                }
                throw invaEx;
            }
            catch (SQLiteException sqliteEx)
            {
                if (transaction != null && conn != null)
                {
                    transaction.Rollback();
                }
                throw sqliteEx;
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
                // Closes the connection after a commit or a rollback alike.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            #endregion
            // Returns 1 regardless of how many rows the statements changed.
            return 1;
        }



        /// <summary>
        /// execuete sql
        /// </summary>
        /// <param name="sqlParam">parameter info</param>
        /// <returns></returns>
        public int ExecuteSql(SqlLiteTranParm sqlParam)
        {
            // A null argument returns 1, the same value as a successful run.
            if (sqlParam == null)
            {
                return 1;
            }
            SQLiteConnection conn = null;
            try
            {
                // No transaction is opened here, so the single statement is committed as soon as
                // it runs.
                if (File.Exists(LocalDbPath))
                {
                    if (File.GetAttributes(LocalDbPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(LocalDbPath, FileAttributes.Normal);
                    }
                }
                conn = new SQLiteConnection(_connectString);

                //use the connection object to open the connection.
                if (conn.State != ConnectionState.Open)
                {
                    //open the database connecion. 
                    conn.Open();
                }
                //create new command object.
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    //assign the connection to the command object.
                    cmd.Connection = conn;
                    {
                        //define the SQLite command text.
                        cmd.CommandText = sqlParam.CommandText;
                        //if parameter is not null
                        if (sqlParam.SqlParam != null)
                        {
                            //execute a loop for adding the parameters.
                            foreach (SQLiteParameter param in sqlParam.SqlParam)
                            {
                                cmd.Parameters.Add(param);
                            }
                        }
                        //exeute SQLite command.
                        cmd.ExecuteNonQuery();
                        // Clears the bound parameters once the statement has run.
                        cmd.Parameters.Clear();
                    }
                }
            }
            #region 异常处理
            catch (InvalidOperationException invaEx)
            {
                throw invaEx;
            }
            catch (SQLiteException sqliteEx)
            {
                throw sqliteEx;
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
            #endregion
            // Success always yields 1; the row count from ExecuteNonQuery is discarded, and
            // failures surface only as exceptions.
            return 1;
        }

        #endregion

    }
}
