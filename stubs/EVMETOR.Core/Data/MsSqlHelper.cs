// Stand-in for EVMETOR.Core.Data.MsSqlHelper (outside library): IDatabaseHelper over System.Data.SqlClient.
// A transaction begun with BeginTransaction carries every later command of this helper until it is
// committed or rolled back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Data.Schema;

namespace EVMETOR.Core.Data
{
    public class MsSqlHelper : IDatabaseHelper
    {
        private SqlTransaction _transaction;

        public MsSqlHelper(string connectionString)
        {
            ConnectionString = connectionString;
            CommandTimeout = 30;
        }

        public string ConnectionString { get; private set; }
        public int CommandTimeout { get; set; }

        public DbTransaction BeginTransaction(IsolationLevel level)
        {
            var conn = new SqlConnection(ConnectionString);
            conn.Open();
            _transaction = conn.BeginTransaction(level);
            return _transaction;
        }

        private T Run<T>(string sql, CommandType commandType, DbParameter[] parameters, Func<SqlCommand, T> action)
        {
            // Committed or rolled-back transactions lose their connection.
            bool inTransaction = _transaction != null && _transaction.Connection != null;
            var conn = inTransaction ? _transaction.Connection : new SqlConnection(ConnectionString);
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandType = commandType;
                    cmd.CommandTimeout = CommandTimeout;
                    if (inTransaction) cmd.Transaction = _transaction;
                    if (parameters != null) cmd.Parameters.AddRange(parameters.Where(p => p != null).ToArray());
                    var result = action(cmd);
                    cmd.Parameters.Clear();
                    return result;
                }
            }
            finally
            {
                if (!inTransaction) conn.Dispose();
            }
        }

        public int ExecuteNonQuery(string sql, params DbParameter[] parameters)
        {
            return ExecuteNonQuery(sql, CommandType.Text, parameters);
        }

        public int ExecuteNonQuery(string sql, CommandType commandType, params DbParameter[] parameters)
        {
            return Run(sql, commandType, parameters, cmd => DbCommandRunner.NonQuery(cmd));
        }

        public bool ExecuteNonQuery(List<SqlCommandModel> commands, IsolationLevel level = IsolationLevel.ReadCommitted)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction(level))
                {
                    foreach (var model in commands)
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tran;
                            cmd.CommandText = model.Sql;
                            cmd.CommandTimeout = model.CommandTimeout;
                            if (model.Parameters != null) cmd.Parameters.AddRange(model.Parameters.ToArray());
                            DbCommandRunner.NonQuery(cmd);
                            cmd.Parameters.Clear();
                        }
                    }
                    tran.Commit();
                }
            }
            return true;
        }

        public object ExecuteQueryAsSingle(string sql, params DbParameter[] parameters)
        {
            return ExecuteQueryAsSingle(sql, CommandType.Text, parameters);
        }

        public object ExecuteQueryAsSingle(string sql, CommandType commandType, params DbParameter[] parameters)
        {
            return Run(sql, commandType, parameters, cmd => DbCommandRunner.Scalar(cmd));
        }

        public DataTable ExecuteQueryAsDataTable(string sql, CommandType commandType, params DbParameter[] parameters)
        {
            var ds = ExecuteQueryAsDataSet(sql, commandType, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public DataSet ExecuteQueryAsDataSet(string sql, CommandType commandType, params DbParameter[] parameters)
        {
            return Run(sql, commandType, parameters, cmd =>
            {
                var ds = new DataSet();
                using (var reader = DbCommandRunner.Reader(cmd))
                {
                    do
                    {
                        var table = new DataTable();
                        table.Load(reader);
                        ds.Tables.Add(table);
                    } while (!reader.IsClosed); // Load moves the reader on to the next result set
                }
                return ds;
            });
        }

        public List<T> ExecuteQueryAsList<T>(string sql, CommandType commandType, params DbParameter[] parameters) where T : new()
        {
            return Run(sql, commandType, parameters, cmd =>
            {
                using (var reader = DbCommandRunner.Reader(cmd))
                    return reader.ToList<T>();
            });
        }

        /// <summary>The table's columns, or null when there is no such table.</summary>
        public Table GetTableSchema(string tableName)
        {
            const string sql = @"SELECT c.COLUMN_NAME, c.DATA_TYPE, c.COLUMN_DEFAULT, c.IS_NULLABLE,
    COLUMNPROPERTY(OBJECT_ID(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS IS_IDENTITY,
    CASE WHEN EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS t JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k
        ON t.CONSTRAINT_NAME = k.CONSTRAINT_NAME AND t.TABLE_NAME = k.TABLE_NAME
        WHERE t.CONSTRAINT_TYPE = 'PRIMARY KEY' AND k.TABLE_NAME = c.TABLE_NAME AND k.COLUMN_NAME = c.COLUMN_NAME) THEN 1 ELSE 0 END AS IS_PK
FROM INFORMATION_SCHEMA.COLUMNS c WHERE c.TABLE_NAME = @table ORDER BY c.ORDINAL_POSITION";
            var dt = ExecuteQueryAsDataTable(sql, CommandType.Text, new SqlParameter("@table", tableName));
            if (dt.Rows.Count == 0) return null;
            var table = new Table { TableName = tableName };
            foreach (DataRow r in dt.Rows)
            {
                table.Columns.Add(new Column
                {
                    ColumnName = r["COLUMN_NAME"].ToString(),
                    DataType = r["DATA_TYPE"].ToString(),
                    DefaultValue = r["COLUMN_DEFAULT"] == DBNull.Value ? null : r["COLUMN_DEFAULT"].ToString(),
                    IsNullable = string.Equals(r["IS_NULLABLE"].ToString(), "YES", StringComparison.OrdinalIgnoreCase),
                    IsIdentity = r["IS_IDENTITY"] != DBNull.Value && Convert.ToInt32(r["IS_IDENTITY"]) == 1,
                    IsPrimaryKey = Convert.ToInt32(r["IS_PK"]) == 1
                });
            }
            return table;
        }

        public void BulkWriteData(DataTable data, int batchSize = 0, int timeout = 0, SqlBulkCopyOptions options = SqlBulkCopyOptions.Default)
        {
            using (var bulk = new SqlBulkCopy(ConnectionString, options))
            {
                bulk.DestinationTableName = data.TableName;
                bulk.BatchSize = batchSize;
                bulk.BulkCopyTimeout = timeout > 0 ? timeout : CommandTimeout;
                // Only the columns the destination table holds are copied (names compared without case).
                var target = ExecuteQueryAsDataTable("SELECT TOP 0 * FROM " + data.TableName, CommandType.Text);
                foreach (DataColumn c in data.Columns)
                {
                    var dest = target.Columns.Cast<DataColumn>().FirstOrDefault(t => string.Equals(t.ColumnName, c.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (dest != null) bulk.ColumnMappings.Add(c.ColumnName, dest.ColumnName);
                }
                bulk.WriteToServer(data);
            }
        }
    }
}
