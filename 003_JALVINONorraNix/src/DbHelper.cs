/*
 * Gives ADO.NET access to one SQL Server database through a connection string that the constructor
 * sets or that dbConnect rebuilds. Most methods open their own SqlConnection, run one command and
 * dispose the connection when they return. The overloads that take an IDbTransaction, such as one
 * from BeginSQLTrans, instead use that transaction's connection and leave commit, rollback and
 * closing to the caller. PrepareCommand is the shared step that attaches the connection, text,
 * transaction and parameters. Errors go to Logger; the query methods then return null or zero,
 * while the transaction and paging methods rethrow.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JALVINO.NorraNix
{
    /// <summary>
    /// Keeps no open connection between calls, only the connection string and the last server
    /// version, so Dispose has nothing to release and readers or transactions it hands out stay
    /// owned by the caller.
    /// </summary>
    public class DbHelper : IDisposable
    {
        public DbHelper(string connctionString)
        {
            this.ConnectionString = connctionString;
        }

        /// <summary>
        /// Read afresh by every method, so replacing it, as dbConnect does, redirects all later
        /// calls.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Set only after a successful open in dbConnect; it keeps its previous value otherwise.
        /// </summary>
        public string SqlConnServerVersion = "";//数据库版本

        public void Dispose()
        {
        }

        /// <summary>
        /// 数据库连接 用户密码
        /// </summary>
        /// <param name="ServerName"></param>
        ///<param name="ServerPort"></param>
        /// <param name="DbName"></param>
        /// <param name="DbUser"></param>
        /// <param name="DbPass"></param>
        /// <param name="AppId"></param>
        /// <returns></returns>
        public bool dbConnect(string ServerName, string ServerPort, string DbName, string DbUser, string DbPass, string AppId)
        {
            try
            {
                // Port 1433 is the SQL Server default, so only the server name is used; any other
                // port is appended as "server,port", e.g. server "srv" and port "1500" give Data
                // Source=srv,1500.
                if (ServerPort.Trim().Equals("1433"))
                {
                    // Connect Timeout=5 limits the open to five seconds; Workstation ID carries
                    // the local host name and Application Name carries AppId. The string is stored
                    // before the test open, so it is kept even when the open fails.
                    ConnectionString = new SqlConnectionStringBuilder { DataSource = ServerName.Trim(), InitialCatalog = DbName.Trim(), UserID = DbUser.Trim(), Password = DbPass.Trim(), ConnectTimeout = 5, WorkstationID = System.Net.Dns.GetHostName().Trim(), ApplicationName = AppId ?? string.Empty }.ConnectionString;
                }
                else
                {
                    ConnectionString = new SqlConnectionStringBuilder { DataSource = ServerName.Trim() + "," + ServerPort.Trim(), InitialCatalog = DbName.Trim(), UserID = DbUser.Trim(), Password = DbPass.Trim(), ConnectTimeout = 5, WorkstationID = System.Net.Dns.GetHostName().Trim(), ApplicationName = AppId ?? string.Empty }.ConnectionString;
                }

                using (SqlConnection Dbconn = new SqlConnection(ConnectionString))
                {
                    // The open is the actual connectivity test; ServerVersion can only be read
                    // while the connection is open.
                    Dbconn.Open();
                    SqlConnServerVersion = Dbconn.ServerVersion;
                    
                    return true;
                }
            }
            catch (System.Exception E)
            {
                // Only server, port and database are logged, not the user or password.
                Logger.Error("Data Source=" + ServerName + "," + ServerPort + ";Initial Catalog=" + DbName, E);
                return false;
            }
        }
        /// <summary>
        /// 测试积分规则数据库连接,用于定时尝试初始化积分规则
        /// </summary>
        /// <returns>成功:TRUE,失败:FALSE</returns>
        public bool TestConnect()
        {
            try
            {
                // Uses the stored ConnectionString unchanged, so the constructor or dbConnect must
                // have set it first.
                using (SqlConnection Dbconn = new SqlConnection(ConnectionString))
                {
                    Dbconn.Open();
                    
                    // 发送一个保持连接的命令
                    using (SqlCommand dbcmd = new SqlCommand("SELECT @@SPID",Dbconn) )
                    {
                        // Running a query proves a round trip to the server rather than only a
                        // successful open.
                        dbcmd.ExecuteScalar();
                    };

                    return true;
                }
            }
            catch (System.Exception E)
            {
                // Any failure, including a missing connection string, is logged and reported as
                // false.
                Logger.Error("积分规则初始化网络检测异常！", E);
            }
            return false;
        }
        /// <summary>
        /// 检查数据表是否存在
        /// </summary>
        /// <param name="tableName">表名称</param>
        public bool TabExists(string tableName)
        {
            // The name is sent as a parameter and wrapped in brackets inside object_id, so a plain
            // table name is resolved in the default schema; the IsUserTable test excludes views
            // and system objects.
            string strsql = "select count(1) from sysobjects where id = object_id(N'[' + @tableName + N']') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            // A null name is sent as an empty string rather than as DBNull.
            object obj = GetSingle(strsql, new SqlParameter("@tableName", (object)tableName ?? string.Empty));
            int cmdresult = 0;
            // GetSingle already turns no row, SQL NULL and query errors into null, and all of them
            // count as 0 here.
            if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
            {
                cmdresult = 0;
            }
            else
            {
                cmdresult = int.Parse(obj.ToString());
            }
            if (cmdresult == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查记录是否存在
        /// </summary>
        /// <param name="querySql">SQL命令</param>
        /// <param name="queryParams">SQL命令参数</param>
        /// <returns>存在:true，不存在:false</returns>
        public bool Exists(string querySql, params SqlParameter[] queryParams)
        {
            // querySql must put an integer in the first column of its first row; any non-zero
            // value means true, e.g. 3 gives true, while 0, NULL, no row or a failed query give
            // false.
            object obj = GetSingle(querySql, queryParams);
            int cmdresult = 0;
            if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
            {
                cmdresult = 0;
            }
            else
            {
                // A non-numeric first column makes int.Parse throw, and that exception reaches the
                // caller, unlike query errors.
                cmdresult = int.Parse(obj.ToString());
            }
            if (cmdresult == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 选择单个记录
        /// </summary>
        /// <param name="querySql">查询SQL</param>
        /// <param name="queryParams">SQL参数</param>
        /// <returns>选择到的记录，如果多条，取第一行第一列</returns>
        public Object GetSingle(string querySql, params SqlParameter[] queryParams)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(querySql, connection);
                    // A null or empty array runs the text without parameters.
                    if (queryParams != null && queryParams.Length > 0)
                    {
                        cmd.Parameters.AddRange(queryParams);
                    }

                    // ExecuteScalar reads only the first column of the first row and yields null
                    // when there are no rows.
                    object obj = cmd.ExecuteScalar();
                    // Null and DBNull both come back as null, and so do logged errors, so callers
                    // cannot tell these cases apart.
                    if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(querySql, e);
                    return null;
                }
            }
        }

        /// <summary>
        /// 返回SqlDataReader
        /// </summary>
        /// <param name="querySql">SQL命令</param>
        /// <param name="queryParams">参数</param>
        /// <returns></returns>
        public SqlDataReader ExecuteReader(string querySql, params SqlParameter[] queryParams)
        {
            // Not in a using block because the returned reader owns the connection:
            // CommandBehavior.CloseConnection closes it when the caller closes or disposes the
            // reader, so callers must always do one of these.
            SqlConnection connection = new SqlConnection(ConnectionString);
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    // PrepareCommand opens the connection here.
                    PrepareCommand(cmd, connection, null, querySql, queryParams);
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // Detaches the caller's parameter objects from this command so they can be
                    // added to another command later.
                    cmd.Parameters.Clear();
                    return reader;
                }
                catch (System.Exception e)
                {
                    Logger.Error(querySql, e);
                    connection.Dispose();
                    // Callers must check for null before reading.
                    return null;
                }
            }
        }
        /// <summary>
        /// 开启数据库事物
        /// </summary>
        /// <returns></returns>
        public SqlTransaction BeginSQLTrans()
        {
            // The connection is handed out inside the transaction: callers reach it through its
            // Connection property, pass the transaction to the IDbTransaction overloads, and must
            // commit or roll back and then close that connection themselves.
            SqlConnection dbConnection = new SqlConnection(ConnectionString);
            dbConnection.Open();
            // ReadUncommitted lets statements in this transaction read rows that other sessions
            // have not yet committed.
            return dbConnection.BeginTransaction(IsolationLevel.ReadUncommitted);
        }

        /// <summary>
        /// 执行T-SQL语句
        /// </summary>
        /// <param name="CommandText">要执行的T-SQL语句</param>
        /// <param name="CommandParams">T-SQL语句所需参数,参数数组</param>
        /// <returns></returns>
        public int ExecuteSql(string commandText, params SqlParameter[] commandParams)
        {
            using (SqlConnection dbConnection = new SqlConnection(ConnectionString))
            {
                try
                {
                    dbConnection.Open();
                    // The connection is already open, so PrepareCommand skips its own Open.
                    SqlCommand dbCommand = new SqlCommand();

                    PrepareCommand(dbCommand, dbConnection, null, commandText, commandParams);
                    // Rows affected as reported by the server; statements other than INSERT,
                    // UPDATE and DELETE report -1.
                    int rows = dbCommand.ExecuteNonQuery();
                    dbCommand.Parameters.Clear();
                    return rows;
                }
                catch (System.Exception e)
                {
                    Logger.Error(commandText, e);
                    // An error also gives 0, the same value as an update that matched no rows.
                    return 0;
                }
            }
        }

        /// <summary>
        /// 执行一条多表关联查询修改SQL语句
        /// </summary>
        /// <param name="commandText">要执行的SQL语句</param>
        /// <param name="commandParams">SQL语句所需参数,参数数组</param>
        /// <param name="ownTrans">外部事物处理事件</param>
        /// <returns></returns>
        public int ExecuteSql(string commandText, SqlParameter[] commandParams, IDbTransaction ownTrans)
        {
            using (SqlCommand dbCommand = new SqlCommand())
            {
                try
                {
                    // Uses the transaction's own connection, which must still be open; commit,
                    // rollback and closing remain with the caller.
                    PrepareCommand(dbCommand, (SqlConnection)ownTrans.Connection, (SqlTransaction)ownTrans, commandText, commandParams);
                    int rows = dbCommand.ExecuteNonQuery();
                    dbCommand.Parameters.Clear();
                    return rows;
                }
                catch (Exception e)
                {
                    Logger.Error(commandText, e);
                    // Unlike the overload without a transaction, errors are rethrown so the caller
                    // can roll back.
                    throw e;
                }
            }
        }

        /// <summary>
        /// 运用事务 执行语句
        /// </summary>
        /// <param name="commandTable"></param>
        public void ExecuteSqlTran(Hashtable commandTable)
        {
            // Declared outside the loop so the catch can log the statement that was running when
            // it failed.
            string commandText = string.Empty;
            using (SqlConnection dbConnection = new SqlConnection(ConnectionString))
            {
                dbConnection.Open();
                // All entries share one connection and one transaction, so either all of them
                // commit or the first error rolls all of them back.
                using (SqlTransaction dbTransaction = dbConnection.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    SqlCommand dbCommand = new SqlCommand();
                    try
                    {
                        // Each key is the SQL text and each value its SqlParameter array, so the
                        // same text cannot appear twice in one call. Hashtable order is not
                        // insertion order, so the statements must not depend on running in a given
                        // sequence.
                        foreach (DictionaryEntry commandObj in commandTable)
                        {
                            commandText = commandObj.Key.ToString();
                            // A null value is accepted and runs without parameters; any value of
                            // another type throws here and rolls everything back.
                            SqlParameter[] commandParams = (SqlParameter[])commandObj.Value;

                            PrepareCommand(dbCommand, dbConnection, dbTransaction, commandText, commandParams);
                            dbCommand.ExecuteNonQuery();
                            // Required because the same command object is reused for the next
                            // entry and would otherwise still hold these parameters.
                            dbCommand.Parameters.Clear();
                        }
                        dbTransaction.Commit();
                    }
                    catch (System.Exception e)
                    {
                        Logger.Error(commandText, e);
                        dbTransaction.Rollback();
                        // The new exception carries only the message; the full exception and stack
                        // trace are in the log.
                        throw new Exception(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 运用事务 执行语句
        /// </summary>
        /// <param name="sqlList">要执行的语句数组</param>
        /// <returns></returns>
        public int ExecuteSqlTran(IList<string> sqlList)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = connection.CreateCommand();
                SqlTransaction transaction = null;
                try
                {
                    connection.Open();
                    // Every statement runs in this transaction, so the count is committed only
                    // when all of them succeed.
                    transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);
                    command.Transaction = transaction;
                    // 执行语句
                    int count = 0;
                    foreach (string sql in sqlList)
                    {
                        // Null and empty entries are skipped rather than sent.
                        if (!string.IsNullOrEmpty(sql))
                        {
                            command.CommandText = sql;
                            // Sums the reported row counts, including -1 values, e.g. two one-row
                            // updates plus one DDL statement give 1 + 1 - 1 = 1.
                            count += command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    return count;
                }
                catch (Exception e)
                {
                    // CommandText is the statement that failed, or empty if the open or
                    // BeginTransaction failed.
                    Logger.Error(command.CommandText, e);
                    // transaction is still null when the failure came before BeginTransaction, so
                    // there is nothing to roll back.
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                    throw e;
                }
            }
        }

        /// <summary>
        /// 执行SQL语句，返回DataSet中数据
        /// </summary>
        /// <param name="CommandText">SQL命令</param>
        /// <param name="CommandParams">参数</param>
        /// <returns>DataSet</returns>
        public DataSet Query(string querySql, params SqlParameter[] cmdParms)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand();
                    DataSet resultSet = new DataSet();
                    PrepareCommand(cmd, connection, null, querySql, cmdParms);
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                    // The first result set becomes table "ds"; any further result sets in the
                    // batch become "ds1", "ds2" and so on.
                    dataAdapter.Fill(resultSet, "ds");
                    cmd.Parameters.Clear();
                    return resultSet;
                }
                catch (System.Exception e)
                {
                    Logger.Error(querySql, e);
                    // Errors give null rather than an empty DataSet.
                    return null;
                }
            }
        }
        /// <summary>
        /// 执行SQL语句，返回DataTable中数据
        /// </summary>
        /// <param name="querySql">SQL命令</param>
        /// <param name="cmdParms">参数</param>
        /// <returns>DataTable</returns>
        public DataTable QueryDataTable(string querySql, params SqlParameter[] cmdParms)
        {
            // Only the first result set is returned; null covers both an error in Query and a
            // batch that returned no result set.
            DataSet ds = Query(querySql, cmdParms);
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// 执行SQL语句前的准备工作
        /// </summary>
        /// <param name="cmd">SQLCommand</param>
        /// <param name="conn">sqlConnection</param>
        /// <param name="trans">sqlTransaction</param>
        /// <param name="cmdText">sql语句</param>
        /// <param name="cmdParms">sql参数</param>
        public static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParms)
        {
            // Callers may pass a closed connection; it is opened here, and the caller still owns
            // closing it.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            // Always plain text; the RunProcedure methods set StoredProcedure themselves instead
            // of calling this.
            cmd.CommandType = CommandType.Text;//语句
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                {
                    // A parameter whose Value is null is left out of the call entirely, so input
                    // values are changed to DBNull to send SQL NULL; this changes the caller's
                    // parameter objects in place.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
                    {
                        parm.Value = DBNull.Value;
                    }
                    // A null element in the array throws here, whereas the RunProcedure methods
                    // skip null elements.
                    cmd.Parameters.Add(parm);
                }
            }
        }

        /// <summary>
        /// 在指定的事物中执行存储过程
        /// </summary>
        /// <param name="objTrans">指定的数据库事物</param>
        /// <param name="storedProcName">存储过程名称</param>
        /// <param name="parameters">存储过程参数数组</param>
        /// <returns>返回SqlDataReader</returns>
        public SqlDataReader RunProcedure(IDbTransaction objTrans, string storedProcName, IDataParameter[] parameters)
        {
            SqlDataReader returnReader;
            try
            {
                SqlCommand cmd = new SqlCommand();
                // Runs on the transaction's connection, which the returned reader does not close.
                // Unless multiple active result sets are enabled, the caller must close the reader
                // before running another command on that connection, and must still end the
                // transaction.
                cmd.Transaction = objTrans as SqlTransaction;
                cmd.Connection = objTrans.Connection as SqlConnection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = storedProcName;
                if (parameters != null)
                {
                    // foreach casts each IDataParameter to SqlParameter, so other parameter types
                    // throw an InvalidCastException that is not caught here.
                    foreach (SqlParameter parameter in parameters)
                    {
                        if (parameter != null)
                        {
                            // check for derived output value with no value assigned 
                            if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                            {
                                parameter.Value = DBNull.Value;
                            }
                            cmd.Parameters.Add(parameter);
                        }
                    }
                }
                // SingleResult returns only the first result set; output parameter values become
                // readable only after the reader is closed.
                returnReader = cmd.ExecuteReader(CommandBehavior.SingleResult);
            }
            catch (SqlException se)
            {
                Logger.Error(storedProcName, se);
                // Only SqlException is logged and rewrapped, keeping the message alone; other
                // exceptions pass through without being logged.
                throw new Exception(se.Message);
            }
            return returnReader;
        }

        /// <summary>
        /// 执行存储过程，返回DataSet
        /// </summary>
        /// <param name="storedProcName">存储过程名</param>
        /// <param name="parms">参数</param>
        /// <returns>DataSet</returns>
        public DataSet RunProcedure(string storedProcName, SqlParameter[] parameters)
        {
            using (SqlConnection dbConnection = new SqlConnection(this.ConnectionString))
            {
                try
                {
                    dbConnection.Open();

                    // Unlike the transactional overload, this one opens and closes its own
                    // connection and keeps every result set the procedure returns.
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = dbConnection;
                    cmd.CommandText = storedProcName;

                    if (parameters != null)
                    {
                        foreach (SqlParameter parameter in parameters)
                        {
                            if (parameter != null)
                            {
                                // check for derived output value with no value assigned 
                                if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                                {
                                    parameter.Value = DBNull.Value;
                                }

                                cmd.Parameters.Add(parameter);
                            }
                        }
                    }
                    DataSet resultSet = new DataSet();
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                    dataAdapter.Fill(resultSet, "ds");
                    // Output values stay on the caller's parameter objects after they are detached
                    // here.
                    cmd.Parameters.Clear();
                    return resultSet;
                }
                catch (System.Exception e)
                {
                    Logger.Error(storedProcName, e);
                    return null;
                }
            }
        }

        /// <summary>
        /// 执行存储过程，返回执行后的输出参数列表
        /// </summary>
        /// <param name="storedProcName">存储过程名称</param>
        /// <param name="parms">参数</param>
        /// <returns>HashTable</returns>
        public Hashtable RunProcedureOutPut(string storedProcName, SqlParameter[] parameters)
        {
            using (SqlConnection dbConnection = new SqlConnection(this.ConnectionString))
            {
                try
                {
                    dbConnection.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = dbConnection;
                    cmd.CommandText = storedProcName;

                    if (parameters != null)
                    {
                        foreach (SqlParameter parameter in parameters)
                        {
                            if (parameter != null)
                            {
                                // check for derived output value with no value assigned 
                                if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && (parameter.Value == null))
                                {
                                    parameter.Value = DBNull.Value;
                                }

                                cmd.Parameters.Add(parameter);
                            }
                        }
                    }
                    // Any rows the procedure selects are discarded; only the parameter values are
                    // gathered afterwards.
                    int retset = cmd.ExecuteNonQuery();
                    Hashtable result = new Hashtable();
                    foreach (SqlParameter parameter in cmd.Parameters)
                    {
                        // Only Output parameters are collected; InputOutput and ReturnValue
                        // parameters are left out of the table.
                        if (parameter.Direction == ParameterDirection.Output)
                        {
                            // Keys are the parameter names as given, e.g. "@total"; Hashtable.Add
                            // throws on a repeated name, which the catch turns into a null result.
                            result.Add(parameter.ParameterName, parameter.Value);
                        }
                    }
                    return result;
                }
                catch (System.Exception e)
                {
                    Logger.Error(storedProcName, e);
                    return null;
                }
            }
        }

        /*******************************以下内容存粹是不想改原来的方法名而添加的******************************/
        /// <summary>
        /// 作用事务‘ 检查数据
        /// </summary>
        /// <param name="iTrans"></param>
        /// <param name="SQLString">Sql命令</param> 
        /// <param name="cmdParms">Sql参数</param> 
        /// <returns></returns>
        public SqlDataReader GetData(IDbTransaction iTrans, string SQLString, params SqlParameter[] cmdParms)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    cmd.Transaction = iTrans as SqlTransaction;
                    cmd.Connection = iTrans.Connection as SqlConnection;

                    PrepareCommand(cmd, (SqlConnection)iTrans.Connection, (SqlTransaction)iTrans, SQLString, cmdParms);

                    SqlDataReader myReader = null;
                    // The reader runs on the transaction's connection and does not close it; the
                    // caller closes the reader and then ends the transaction.
                    myReader = cmd.ExecuteReader();
                    return myReader;
                }
                catch (System.Exception e)
                {
                    Logger.Error(SQLString, e);
                    // On error the transaction stays open so that the caller can roll it back.
                    return null;
                }
            }
        }

        /// <summary>
        /// 分页获取数据记录集
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <param name="cmdParms"></param>
        /// <param name="orderStr"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="dicSum"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public DataTable GetPagingDataTable(
            string sqlStr, 
            SqlParameter[] cmdParms, 
            string orderStr, 
            int start, int limit, 
            Dictionary<string, decimal> dicSum, 
            out int total)
        {

            // Same paging as ExcutePagingDataTable, with no extra select-list expressions.
            return this.ExcutePagingDataTable(
                sqlStr, null, cmdParms, orderStr, start, limit, dicSum,
                out total);
        }

        /// <summary>
        /// Pages any query in one batch: it copies the full result into a temp table with a row
        /// number, then returns the count, the requested page and optional column sums.
        /// </summary>
        public DataTable ExcutePagingDataTable(
            string sqlStr,
            ArrayList arrUserFunctions,
            SqlParameter[] cmdParms,
            string orderStr, 
            int start, int limit, 
            Dictionary<string, decimal> dicSum, 
            out int total)
        {
            DataTable dtResult = new DataTable();
            total = 0;
            // An empty query returns an empty table with total 0 and leaves dicSum unchanged.
            if (string.IsNullOrEmpty(sqlStr))
            {
                return dtResult;
            }

            StringBuilder strSqlTemp = new StringBuilder();

            // Guid
            string strGuid = System.Guid.NewGuid().ToString().Replace( "-", "" );

            strSqlTemp.Append(
                " if object_id(N'tempdb.dbo.#tmpPagingDataTable"+
                strGuid +
                "',N'U') is not null " );
            strSqlTemp.Append(" drop table #tmpPagingDataTable" + strGuid);

            // row_number() numbers the copied rows from 1 in orderStr order. Because sqlStr becomes a derived
            // table, each of its columns needs a unique name and none may be called rownum.
            strSqlTemp.Append(" select cast(row_number() over(order by " + (string.IsNullOrEmpty(orderStr) ? "(select null)" : orderStr) + ") as int) as rownum,t.* into #tmpPagingDataTable" + strGuid );
            strSqlTemp.Append(" from(");
            strSqlTemp.Append(sqlStr);
            strSqlTemp.Append(" ) t ");

            if (!string.IsNullOrEmpty(orderStr))
            {
                strSqlTemp.Append(" order by " + orderStr);
            }

            // The result sets come back as the count, then the page rows, then the sums when
            // dicSum is given; the code below reads them by these positions.
            strSqlTemp.Append(" select count(1) from #tmpPagingDataTable" + strGuid );

            // select
            strSqlTemp.Append(" select * ");
            if (arrUserFunctions != null
                && arrUserFunctions.Count > 0)
            {
                for (int i = 0; i < arrUserFunctions.Count; i++)
                {
                    // Each entry is appended as raw select-list text, e.g. an expression with an
                    // alias, and is evaluated only for the page rows.
                    strSqlTemp.Append("," + arrUserFunctions[i]);
                }
            }

            // @start and @end are inclusive row numbers; their values are set below.
            strSqlTemp.Append(
                " from #tmpPagingDataTable" + strGuid + " where rownum between @start and @end ");

            if (dicSum != null)
            {
                strSqlTemp.Append(" select ");
                foreach (string currentKey in dicSum.Keys)
                {
                    // Each key must be a column of sqlStr and is used both inside sum() and as its
                    // alias; an empty dicSum leaves "select from" and the batch fails.
                    strSqlTemp.Append(" sum(" + currentKey + ") as " + currentKey + ",");
                }
                // Removes the comma after the last sum.
                strSqlTemp.Remove(strSqlTemp.Length - 1, 1);
                strSqlTemp.Append(" from #tmpPagingDataTable" + strGuid);
            }

            strSqlTemp.Append(" if object_id(N'tempdb.dbo.#tmpPagingDataTable"+strGuid+"',N'U') is not null " );
            strSqlTemp.Append("  drop table #tmpPagingDataTable" + strGuid);

            using (SqlConnection dbConnection = new SqlConnection(this.ConnectionString))
            {
                SqlCommand dbCommand = new SqlCommand(strSqlTemp.ToString(), dbConnection);
                // PrepareCommand opens the connection and adds the caller's parameters, which
                // sqlStr can reference anywhere in the batch.
                PrepareCommand(dbCommand, dbConnection, null, strSqlTemp.ToString(), cmdParms);

                // start is zero-based: start 20 with limit 10 gives @start 21 and @end 30, which
                // is the third page of ten rows.
                dbCommand.Parameters.Add(new SqlParameter("@start", start + 1));
                dbCommand.Parameters.Add(new SqlParameter("@end", start + limit));
                DataSet resultSet = new DataSet();

                try
                {
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    // Without a table name, the tables are named Table, Table1 and Table2 in batch
                    // order.
                    dataAdapter.Fill(resultSet);
                    // With fewer than two tables, the result stays empty and total stays 0.
                    if (resultSet != null && resultSet.Tables.Count > 1)
                    {
                        dtResult = resultSet.Tables[1];
                        DataTable dtCount = resultSet.Tables[0];
                        if (!string.IsNullOrEmpty(dtCount.Rows[0][0].ToString()))
                        {
                            total = Convert.ToInt32(dtCount.Rows[0][0].ToString());
                        }

                        if (dicSum != null)
                        {
                            // Sums overwrite the dictionary values, so any values passed in are
                            // ignored; a NULL sum, from no rows or only NULLs, becomes 0.
                            DataRow rowSum = resultSet.Tables[2].Rows[0];

                            foreach (DataColumn dc in resultSet.Tables[2].Columns)
                            {
                                if (rowSum[dc.ColumnName] == null
                                    || rowSum[dc.ColumnName] == DBNull.Value)
                                {
                                    dicSum[dc.ColumnName] = 0;
                                }
                                else
                                {
                                    dicSum[dc.ColumnName] = Convert.ToDecimal(rowSum[dc.ColumnName]);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(strSqlTemp.ToString() , e);
                    // Logged with the whole batch text and then rethrown.
                    throw e;
                }
            }



            return dtResult;
        }


        /// <summary>
        /// 分页获取数据记录集
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <param name="cmdParms"></param>
        /// <param name="orderStr"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public DataTable GetPagingDataTableHv(string sqlStr, SqlParameter[] cmdParms, string orderStr, int start, int limit, out int total)
        {
            total = 0;
            // ROW_NUMBER needs an ORDER BY, so a missing orderStr returns null, not an empty
            // table.
            if (string.IsNullOrEmpty(sqlStr) || string.IsNullOrEmpty(orderStr))
            {
                return null;
            }

            DataTable dtResult = new DataTable();

            StringBuilder strSqlTemp = new StringBuilder();
            // A fresh GUID-based name for the common table expression.
            string strTemp = "t_" + System.Guid.NewGuid().ToString().Replace("-", "");
            strSqlTemp.Append("WITH ");
            strSqlTemp.Append(strTemp);
            strSqlTemp.Append(" AS ( SELECT ROW_NUMBER() OVER(ORDER BY ");
            strSqlTemp.Append(orderStr);
            strSqlTemp.Append(" ) AS sql_rownum,");
            // Cuts off everything up to and including the first "select" (case-insensitive) and
            // puts sql_rownum in front of the rest, e.g. "SELECT id, name FROM t" continues as
            // "sql_rownum, id, name FROM t".
            strSqlTemp.Append(sqlStr.Substring(sqlStr.ToLower().IndexOf("select") + 6));
            strSqlTemp.Append(") SELECT * FROM ");
            strSqlTemp.Append(strTemp);
            strSqlTemp.Append(" WHERE ");
            strSqlTemp.Append(strTemp);
            // @start is inclusive and @end exclusive, compared with the 1-based sql_rownum; e.g.
            // start 1 with limit 10 returns rows 1 to 10.
            strSqlTemp.Append(".sql_rownum >= @start AND ");
            strSqlTemp.Append(strTemp);
            strSqlTemp.Append(".sql_rownum < @end ; ");

            strSqlTemp.Append("SELECT count(1) as total ");
            // Reuses the text from the first "from" (case-insensitive) onward, so the count
            // applies the same filters; this requires that the first "from" belongs to the outer
            // query.
            strSqlTemp.Append(sqlStr.Substring(sqlStr.ToLower().IndexOf("from")));
            strSqlTemp.Append(" ; ");

            using (SqlConnection dbConnection = new SqlConnection(this.ConnectionString))
            {
                using (SqlCommand dbCommand = new SqlCommand(strSqlTemp.ToString(), dbConnection))
                {
                    dbCommand.CommandType = CommandType.Text;

                    dbCommand.Parameters.Clear();
                    if (cmdParms != null)
                    {
                        // The caller's parameters are shared by both statements in the batch.
                        dbCommand.Parameters.AddRange(cmdParms);
                    }

                    // Unlike ExcutePagingDataTable, start is passed without adding 1.
                    dbCommand.Parameters.Add(new SqlParameter("@start", start));
                    dbCommand.Parameters.Add(new SqlParameter("@end", (start + limit)));

                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    if (dbConnection.State != ConnectionState.Open)
                    {
                        dbConnection.Open();
                    }

                    using (DataSet ds = new DataSet())
                    {
                        dataAdapter.Fill(ds);
                        // Detaches the caller's parameter objects so they can be reused in later
                        // commands.
                        dbCommand.Parameters.Clear();

                        dtResult = ds.Tables[0];
                        // Tables[0] is the page and Tables[1] holds the single count row.
                        total = ds.Tables[1].Rows[0]["total"] == DBNull.Value ? 0 : Convert.ToInt32(ds.Tables[1].Rows[0]["total"]);
                    }
                }
            }
            // Removes the helper column so that callers see only the columns of sqlStr.
            if (dtResult.Columns.Contains("sql_rownum"))
            {
                dtResult.Columns.Remove("sql_rownum");
            }
            return dtResult;
        }
    }
}
