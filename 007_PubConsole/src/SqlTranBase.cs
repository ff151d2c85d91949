/*
 * Holds the parameters for SQL Server statements that run as part of a transaction. SqlTranParm
 * carries command text, its parameters and an EffentNextType value in public fields.
 * SqlServerParam carries command text, a stored-procedure flag, a parameter list and a primary key
 * name behind properties.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace PubConsole
{
    /// <summary>
    /// 事务执行参数
    /// </summary>
    public class SqlTranParm
    {
        public SqlTranParm()
        {
        }

        /// <summary>
        /// Leaves EffentNextType at its enum default, because only the three-argument constructor
        /// sets it.
        /// </summary>
        public SqlTranParm(string sqlText, SqlParameter[] para)
        {
            this.CommandText = sqlText;
            // The SqlParameter array is stored in a DbParameter[] field through array covariance,
            // so the field holds the caller's array itself.
            this.Parameters = para;
        }

        public SqlTranParm(string sqlText, SqlParameter[] para, EffentNextType type)
        {
            this.CommandText = sqlText;
            this.Parameters = para;
            this.EffentNextType = type;
        }

        public string CommandText;
        public DbParameter[] Parameters;
        public EffentNextType EffentNextType;
    }

    /// <summary>
    /// 事务操作参数类
    /// </summary>
    public class SqlServerParam
    {
        /// <summary>
        /// CommandText and PrimaryKey start as empty strings; SqlParam starts null until a list is
        /// assigned.
        /// </summary>
        private string _commandText = string.Empty;
        private bool _isStore;
        private List<SqlParameter> _sqlParam;
        private string _primaryKey = string.Empty;

        #region 属性
        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        public bool IsStore
        {
            get { return _isStore; }
            set { _isStore = value; }
        }

        public List<SqlParameter> SqlParam
        {
            get { return _sqlParam; }
            set { _sqlParam = value; }
        }

        public string PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }
        #endregion
    }

}
