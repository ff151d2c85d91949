// Stand-in for EVMETOR.Core.Data.IDatabaseHelper (outside library): ADO.NET access to one database.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using EVMETOR.Core.Data.Schema;

namespace EVMETOR.Core.Data
{
    public interface IDatabaseHelper
    {
        string ConnectionString { get; }
        int CommandTimeout { get; set; }
        DbTransaction BeginTransaction(IsolationLevel level);
        int ExecuteNonQuery(string sql, params DbParameter[] parameters);
        int ExecuteNonQuery(string sql, CommandType commandType, params DbParameter[] parameters);
        bool ExecuteNonQuery(List<SqlCommandModel> commands, IsolationLevel level = IsolationLevel.ReadCommitted);
        object ExecuteQueryAsSingle(string sql, params DbParameter[] parameters);
        object ExecuteQueryAsSingle(string sql, CommandType commandType, params DbParameter[] parameters);
        DataTable ExecuteQueryAsDataTable(string sql, CommandType commandType, params DbParameter[] parameters);
        DataSet ExecuteQueryAsDataSet(string sql, CommandType commandType, params DbParameter[] parameters);
        List<T> ExecuteQueryAsList<T>(string sql, CommandType commandType, params DbParameter[] parameters) where T : new();
        Table GetTableSchema(string tableName);
        void BulkWriteData(DataTable data, int batchSize = 0, int timeout = 0, System.Data.SqlClient.SqlBulkCopyOptions options = System.Data.SqlClient.SqlBulkCopyOptions.Default);
    }
}
