// Stand-in for EVMETOR.Core.Data.SqlCommandModel (outside library): one SQL statement with its
// parameters and timeout, run in a batch by IDatabaseHelper.ExecuteNonQuery(List<SqlCommandModel>).
using System.Collections.Generic;
using System.Data.Common;

namespace EVMETOR.Core.Data
{
    public class SqlCommandModel
    {
        public SqlCommandModel() : this(string.Empty) { }

        public SqlCommandModel(string sql) : this(sql, new List<DbParameter>()) { }

        public SqlCommandModel(string sql, List<DbParameter> parameters)
        {
            Sql = sql;
            Parameters = parameters ?? new List<DbParameter>();
            CommandTimeout = 30;
        }

        public string Sql { get; set; }
        public List<DbParameter> Parameters { get; set; }
        public int CommandTimeout { get; set; }
    }
}
