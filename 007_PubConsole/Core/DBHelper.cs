using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using PubConsole.WebApi;

namespace PubConsole
{
    /// <summary>
    /// SQL Server 数据库访问. 每次调用按 ConnectString 打开自己的连接, 用完关闭;
    /// 带 IDbTransaction 的重载用事务自己的连接, 提交/回滚由调用方负责.
    /// webApiHelper 只保存主机传来的 WebApiUrl, 语句仍直接发往数据库.
    /// </summary>
    public class DBHelper
    {
        private string _connectString = string.Empty;
        private SqlConnection _sqlConn;

        public WebApiHelper webApiHelper = new WebApiHelper();

        #region 属性
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectString
        {
            get { return _connectString; }
            set { _connectString = value == null ? string.Empty : value; }
        }
        #endregion

        #region 连接
        /// <summary>
        /// 生成连接字符串 (端口为空或1433时只用服务器名; packetSize 为空时用默认包大小)
        /// </summary>
        public string GetConnectString(string serverName, string serverPort, string dbName, string dbUser, string dbPass, string appId, string packetSize)
        {
            string server = SISString.Str2Str(serverName);
            string port = SISString.Str2Str(serverPort);
            if (port.Length > 0 && port != "1433")
                server = server + "," + port;
            StringBuilder sb = new StringBuilder();
            sb.Append(new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = SISString.Str2Str(dbName), UserID = SISString.Str2Str(dbUser), Password = SISString.TryStr(dbPass), ConnectTimeout = 15, ApplicationName = appId ?? string.Empty }.ConnectionString);
            if (SISString.TryInt(packetSize) > 0)
                sb.Append(";Packet Size=" + SISString.TryInt(packetSize));
            return sb.ToString();
        }

        /// <summary>
        /// 按当前连接字符串建立连接对象
        /// </summary>
        public void SetSqlConn()
        {
            _sqlConn = new SqlConnection(ConnectString);
        }

        /// <summary>
        /// 连接数据库 (打开后关闭), 成功返回true
        /// </summary>
        public bool DbConnect()
        {
            try
            {
                if (_sqlConn == null || _sqlConn.ConnectionString != ConnectString)
                    SetSqlConn();
                if (_sqlConn.State != ConnectionState.Open)
                    _sqlConn.Open();
                _sqlConn.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        public bool TestConnect()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT 1", conn))
                    {
                        cmd.ExecuteScalar();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }
        #endregion

        #region 查询
        /// <summary>
        /// 返回DataTable
        /// </summary>
        public DataTable GetData(string strSql, params SqlParameter[] cmdParams)
        {
            return GetData(strSql, cmdParams, false);
        }

        /// <summary>
        /// 返回DataTable, isProc为true时按存储过程执行
        /// </summary>
        public DataTable GetData(string strSql, SqlParameter[] cmdParams, bool isProc)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, conn, null, strSql, cmdParams, isProc);
                    DataTable dt = new DataTable();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                    cmd.Parameters.Clear();
                    return dt;
                }
            }
        }

        /// <summary>
        /// 在指定连接上返回DataTable
        /// </summary>
        public DataTable GetDataTable(string strSql, SqlConnection conn, SqlParameter[] cmdParams)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, conn, null, strSql, cmdParams, false);
                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                cmd.Parameters.Clear();
                return dt;
            }
        }

        /// <summary>
        /// 返回DataSet
        /// </summary>
        public DataSet GetDataSet(string strSql, SqlParameter[] cmdParams, bool isProc)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, conn, null, strSql, cmdParams, isProc);
                    DataSet ds = new DataSet();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds);
                    }
                    cmd.Parameters.Clear();
                    return ds;
                }
            }
        }

        /// <summary>
        /// 返回第一行第一列, 无记录或NULL时返回null
        /// </summary>
        public object GetSingle(string strSql, params SqlParameter[] cmdParams)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, conn, null, strSql, cmdParams, false);
                    object obj = cmd.ExecuteScalar();
                    cmd.Parameters.Clear();
                    if (obj == null || obj == DBNull.Value)
                        return null;
                    return obj;
                }
            }
        }

        /// <summary>
        /// 在指定连接上返回第一行第一列
        /// </summary>
        public object ExecuteScalar(string strSql, SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, conn, null, strSql, null, false);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 返回读取大字段的SqlDataReader, 关闭reader时关闭连接
        /// </summary>
        public SqlDataReader GetBlobReader(string strSql)
        {
            SqlConnection conn = new SqlConnection(ConnectString);
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(cmd, conn, null, strSql, null, false);
                return cmd.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 将查询结果第一行的第columnIndex列(二进制)保存为文件
        /// </summary>
        public void DownLoadFile(string fileName, string strSql, int columnIndex)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, conn, null, strSql, null, false);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() && !reader.IsDBNull(columnIndex))
                        {
                            byte[] data = (byte[])reader.GetValue(columnIndex);
                            File.WriteAllBytes(fileName, data);
                        }
                    }
                }
            }
        }
        #endregion

        #region 存在检查
        /// <summary>
        /// 记录是否存在 (第一行第一列非0)
        /// </summary>
        public bool Exists(string strSql, params SqlParameter[] cmdParams)
        {
            object obj = GetSingle(strSql, cmdParams);
            return SISString.TryInt(obj) != 0;
        }

        /// <summary>
        /// 数据库对象是否存在, xtype: U表 P存储过程 FN函数 V视图
        /// </summary>
        public bool DbObjectExists(string objName, string xtype)
        {
            return Exists("select count(1) from sysobjects where name = @name and xtype = @xtype",
                new SqlParameter("@name", objName), new SqlParameter("@xtype", xtype));
        }

        /// <summary>
        /// 表(或存储过程)是否有该列(或参数)
        /// </summary>
        public bool ColumnExists(string tableName, string columnName)
        {
            return Exists("select count(1) from syscolumns where id = object_id(@table) and name = @column",
                new SqlParameter("@table", tableName), new SqlParameter("@column", columnName));
        }

        /// <summary>
        /// 表是否存在
        /// </summary>
        public bool TabExists(string tableName)
        {
            return DbObjectExists(tableName, "U");
        }
        #endregion

        #region 执行
        /// <summary>
        /// 执行SQL语句, 返回影响行数
        /// </summary>
        public int ExecuteSql(string strSql)
        {
            return ExecuteSql(strSql, (SqlParameter[])null);
        }

        public int ExecuteSql(string strSql, params SqlParameter[] cmdParams)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    PrepareCommand(cmd, conn, null, strSql, cmdParams, false);
                    int rows = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    return rows;
                }
            }
        }

        public int ExecuteSql(string strSql, IDbTransaction trans)
        {
            return ExecuteSql(strSql, null, trans);
        }

        /// <summary>
        /// 在外部事务中执行
        /// </summary>
        public int ExecuteSql(string strSql, SqlParameter[] cmdParams, IDbTransaction trans)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                PrepareCommand(cmd, (SqlConnection)trans.Connection, (SqlTransaction)trans, strSql, cmdParams, false);
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>
        /// 在外部事务中执行; 有PrimaryKey时objVal取回第一行第一列, 否则为影响行数
        /// </summary>
        public int ExecuteSql(SqlServerParam sqlParam, IDbTransaction trans, ref object objVal)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                SqlParameter[] cmdParams = sqlParam.SqlParam == null ? null : sqlParam.SqlParam.ToArray();
                PrepareCommand(cmd, (SqlConnection)trans.Connection, (SqlTransaction)trans, sqlParam.CommandText, cmdParams, sqlParam.IsStore);
                int rows;
                if (!string.IsNullOrEmpty(sqlParam.PrimaryKey))
                {
                    objVal = cmd.ExecuteScalar();
                    rows = objVal == null ? 0 : 1;
                }
                else
                {
                    rows = cmd.ExecuteNonQuery();
                    objVal = rows;
                }
                cmd.Parameters.Clear();
                return rows;
            }
        }

        public int ExecuteSqlEx(string strSql, IList<SqlParameter> cmdParams, IDbTransaction trans)
        {
            return ExecuteSql(strSql, cmdParams == null ? null : cmdParams.ToArray(), trans);
        }

        public int ExecuteSqlEx(string strSql, SqlParameter[] cmdParams, IDbTransaction trans)
        {
            return ExecuteSql(strSql, cmdParams, trans);
        }

        /// <summary>
        /// 开启事务 (连接随事务返回, 调用方提交或回滚)
        /// </summary>
        public SqlTransaction BeginSQLTrans()
        {
            SqlConnection conn = new SqlConnection(ConnectString);
            conn.Open();
            return conn.BeginTransaction();
        }

        /// <summary>
        /// 在一个事务中执行多条语句, 返回影响总行数; 出错回滚并抛出
        /// </summary>
        public int ExecuteSqlTran(List<string> sqlList)
        {
            List<SqlTranParm> list = new List<SqlTranParm>();
            foreach (string sql in sqlList)
                list.Add(new SqlTranParm(sql, null));
            return ExecuteSqlTran(list);
        }

        /// <summary>
        /// 在一个事务中执行多条语句, 按EffentNextType决定是否继续, 返回影响总行数
        /// </summary>
        public int ExecuteSqlTran(List<SqlTranParm> sqlList)
        {
            using (SqlConnection conn = new SqlConnection(ConnectString))
            {
                conn.Open();
                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    int count = 0;
                    try
                    {
                        foreach (SqlTranParm parm in sqlList)
                        {
                            if (string.IsNullOrEmpty(parm.CommandText))
                                continue;
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                SqlParameter[] cmdParams = parm.Parameters == null ? null : parm.Parameters.Cast<SqlParameter>().ToArray();
                                PrepareCommand(cmd, conn, trans, parm.CommandText, cmdParams, false);
                                if (parm.EffentNextType == EffentNextType.WhenHaveContine || parm.EffentNextType == EffentNextType.WhenNoHaveContine)
                                {
                                    bool have = SISString.TryInt(cmd.ExecuteScalar()) > 0;
                                    cmd.Parameters.Clear();
                                    if (have != (parm.EffentNextType == EffentNextType.WhenHaveContine))
                                    {
                                        trans.Rollback();
                                        return 0;
                                    }
                                    continue;
                                }
                                int rows = cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                                if (parm.EffentNextType == EffentNextType.ExcuteEffectRows && rows == 0)
                                {
                                    trans.Rollback();
                                    return 0;
                                }
                                count += rows;
                            }
                        }
                        trans.Commit();
                        return count;
                    }
                    catch
                    {
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }
        #endregion

        #region 分页
        /// <summary>
        /// 分页查询: 取第start行之后的size行, total为总行数; dicSum的键为列名(或"名称:表达式"), 值为合计
        /// </summary>
        public DataTable GetPagingDataTable(string strSql, SqlParameter[] cmdParams, string orderBy, int start, int size, Dictionary<string, decimal> dicSum, out int total)
        {
            string pageSql = "select * from (select row_number() over(order by " + orderBy + ") as pub_row_no, pub_t.* from (" + strSql + ") pub_t) pub_p where pub_row_no > " + start + " and pub_row_no <= " + (start + size) + " order by pub_row_no";
            DataTable dt = GetPageData(strSql, pageSql, cmdParams, dicSum, out total);
            if (dt.Columns.Contains("pub_row_no"))
                dt.Columns.Remove("pub_row_no");
            return dt;
        }

        /// <summary>
        /// 分页查询 (OFFSET/FETCH)
        /// </summary>
        public DataTable GetPagingDataTableNew(string strSql, SqlParameter[] cmdParams, string orderBy, int start, int size, Dictionary<string, decimal> dicSum, out int total)
        {
            string pageSql = "select * from (" + strSql + ") pub_t order by " + orderBy + " offset " + start + " rows fetch next " + size + " rows only";
            return GetPageData(strSql, pageSql, cmdParams, dicSum, out total);
        }

        /// <summary>
        /// 取全部数据并排序; trans不为空时在该事务中执行
        /// </summary>
        public DataTable GetAllDataTable(string strSql, IDbTransaction trans, SqlParameter[] cmdParams, string orderBy, Dictionary<string, decimal> dicSum, string sumMode, out int total)
        {
            string allSql = "select * from (" + strSql + ") pub_t" + (string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy);
            DataTable dt = trans == null ? GetData(allSql, CloneParams(cmdParams)) : GetDataTable(allSql, (SqlConnection)trans.Connection, CloneParams(cmdParams));
            total = dt.Rows.Count;
            SumRows(dt, dicSum);
            return dt;
        }

        public DataTable GetAllDataTableNew(string strSql, IDbTransaction trans, SqlParameter[] cmdParams, string orderBy, Dictionary<string, decimal> dicSum, string sumMode, out int total)
        {
            return GetAllDataTable(strSql, trans, cmdParams, orderBy, dicSum, sumMode, out total);
        }

        private DataTable GetPageData(string strSql, string pageSql, SqlParameter[] cmdParams, Dictionary<string, decimal> dicSum, out int total)
        {
            total = SISString.TryInt(GetSingle("select count(1) from (" + strSql + ") pub_t", CloneParams(cmdParams)));
            if (dicSum != null && dicSum.Count > 0)
            {
                foreach (string key in dicSum.Keys.ToList())
                {
                    string name = key;
                    string expr = "sum(" + key + ")";
                    int pos = key.IndexOf(':');
                    if (pos > 0)
                    {
                        name = key.Substring(0, pos);
                        expr = key.Substring(pos + 1);
                        dicSum.Remove(key);
                    }
                    dicSum[name] = SISString.TryDec(GetSingle("select " + expr + " from (" + strSql + ") pub_t", CloneParams(cmdParams)));
                }
            }
            return GetData(pageSql, CloneParams(cmdParams));
        }

        private void SumRows(DataTable dt, Dictionary<string, decimal> dicSum)
        {
            if (dicSum == null || dicSum.Count == 0)
                return;
            foreach (string key in dicSum.Keys.ToList())
            {
                string name = key;
                string expr = "sum(" + key + ")";
                int pos = key.IndexOf(':');
                if (pos > 0)
                {
                    name = key.Substring(0, pos);
                    expr = key.Substring(pos + 1);
                    dicSum.Remove(key);
                }
                dicSum[name] = dt.Rows.Count == 0 ? 0 : SISString.TryDec(dt.Compute(expr, ""));
            }
        }

        /// <summary>
        /// 同一组参数用于多条命令, 每次复制一份
        /// </summary>
        private static SqlParameter[] CloneParams(SqlParameter[] cmdParams)
        {
            if (cmdParams == null)
                return null;
            return cmdParams.Select(p => (SqlParameter)((ICloneable)p).Clone()).ToArray();
        }
        #endregion

        private void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParams, bool isProc)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandTimeout = 600;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = isProc ? CommandType.StoredProcedure : CommandType.Text;
            if (cmdParams != null)
            {
                foreach (SqlParameter parm in cmdParams)
                {
                    if (parm == null) continue;
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && parm.Value == null)
                        parm.Value = DBNull.Value;
                    cmd.Parameters.Add(parm);
                }
            }
        }
    }
}
