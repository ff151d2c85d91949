/*
 * Pairs one SQL command text with an optional list of SQLite parameters, for SqliteHelper to run
 * alone or as one entry of a batch.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace MireTro
{
    public class SqlLiteTranParm
    {
        private string _commandText = string.Empty;
        /// <summary>
        /// SQL command text
        /// </summary>
        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        /// <summary>
        /// Null by default; every SqliteHelper method that reads it skips parameter binding when it
        /// is null.
        /// </summary>
        private List<SQLiteParameter> _sqlParam;
        public List<SQLiteParameter> SqlParam
        {
            get { return _sqlParam; }
            set { _sqlParam = value; }
        }
    }
}
