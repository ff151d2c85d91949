// Stand-in for EVMETOR.Core.Data.Schema (outside library): a table's column definitions as read
// from INFORMATION_SCHEMA by MsSqlHelper.GetTableSchema.
using System;
using System.Collections.Generic;

namespace EVMETOR.Core.Data.Schema
{
    public class Table
    {
        public Table()
        {
            Columns = new List<Column>();
        }

        public string TableName { get; set; }
        public List<Column> Columns { get; set; }
    }

    public class Column
    {
        public string ColumnName { get; set; }
        /// <summary>SQL Server type name, e.g. varchar, numeric, datetime.</summary>
        public string DataType { get; set; }
        public string DefaultValue { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsPrimaryKey { get; set; }

        /// <summary>The .NET type that holds a value of this column.</summary>
        public Type GetCSharpType()
        {
            switch ((DataType ?? "").ToLowerInvariant())
            {
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp":
                case "rowversion": return typeof(byte[]);
                default: return typeof(string);
            }
        }
    }
}
