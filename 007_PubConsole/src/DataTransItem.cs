/*
 * Describes one table to be synchronized and turns its settings into SQL text: a row count, a
 * paged select, the highest breakpoint number, an incremental select joined to a breakpoint table,
 * an insert and a delete. Each generator reads the object's current state, so callers set
 * TableName, Columns, Condition, Keys, Index and Size first, and they can move Index between calls
 * to page through data. Column values become escaped quoted literals, while Condition is inserted
 * verbatim. The paged select and the insert use @Name parameters that the caller must bind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PubConsole
{
    /// <summary>
    /// 同步数据集合
    /// </summary>
    public class DataTransItem
    {
        /// <summary>
        /// 行数量
        /// </summary>
        public int RowCount { get; set; }
        /// <summary>
        /// 查询数量
        /// </summary>
        public int Size { get; set; }
        /// <summary>
        /// 查询开始点
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 最大断点
        /// </summary>
        public int MaxPoint { get; set; }
        public bool BreakPointExist { get; set; }
        public bool TimeStampExist { get; set; }
        /// <summary>
        /// 同步数据表名
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 同步数据表显示名
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 同步数据字段列表
        /// </summary>
        public List<ItemField> Columns { get; set; }
        /// <summary>
        /// 同步数据过滤条件
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// 同步数据关键字列表
        /// </summary>
        public List<ItemKeyValue> Keys { get; set; }
        /// <summary>
        /// 子项
        /// </summary>
        public List<DataTransItem> detailItemList = new List<DataTransItem>();
        
        /// <summary>
        /// 创建实例
        /// </summary>
        public DataTransItem()
        {
            // Columns starts non-null so the indexer and the generators can run at once, and Size
            // defaults to 2000, which serves as the TOP limit, the key window or the com_no range
            // width.
            Columns = new List<ItemField>();
            Size = 2000;
        }
        /// <summary>
        /// 创建实例
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="displayName">数据表显示名</param>
        public DataTransItem(string tableName, string displayName)
            : this()
        {
            TableName = tableName;
            DisplayName = displayName;
        }

        /// <summary>
        /// 获取字段
        /// </summary>
        public ItemField this[string name]
        {
            // SingleOrDefault returns null when no column matches, and it throws
            // InvalidOperationException if two columns share the name, so column names must be
            // unique.
            get { return Columns.SingleOrDefault(c => c.Name == name); }
        }

        /// <summary>
        /// 添加同步字段
        /// </summary>
        /// <param name="names">字段名</param>
        public void AddColumns(params string[] names)
        {
            // Each name becomes a field with only Name set, so it adds no filter. Duplicates are
            // added as given, and after that the indexer throws for that name.
            foreach (string columnName in names)
            {
                ItemField field = new ItemField(columnName);
                Columns.Add(field);
            }
        }

        private static string EscapeValue(string value)
        {
            // Doubling single quotes lets the value sit inside a '...' literal, so O'Neil becomes
            // O''Neil. Null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Decides whether a timestamp value can be written bare as a number or binary literal, or
        /// must be quoted as a string.
        /// </summary>
        private static string FormatTimestampValue(string value)
        {
            string digits = value;
            bool hex = false;
            // The prefix is stripped only when something follows it, so a lone "0x" keeps its 'x'
            // and ends up quoted.
            if (digits.Length > 2 && digits[0] == '0' && (digits[1] == 'x' || digits[1] == 'X'))
            {
                digits = digits.Substring(2);
                hex = true;
            }
            // An empty digit string counts as not literal, so it would be quoted as ''.
            bool literal = digits.Length > 0;
            foreach (char c in digits)
            {
                bool ok = (c >= '0' && c <= '9')
                    || (hex && ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')));
                if (!ok)
                {
                    literal = false;
                    break;
                }
            }
            // For example, "0x00FF" and "123" are returned bare, while "12ab" has no prefix, so
            // hex digits are refused and it becomes '12ab'.
            return literal ? value : "'" + EscapeValue(value) + "'";
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public string GetRowCountSql()
        {
            // 创建SQL语句
            StringBuilder sb = new StringBuilder();
            // WHERE 1 = 1 lets every later filter start with AND, whether or not a condition
            // precedes it. NOLOCK reads without shared locks, so uncommitted rows may be counted.
            sb.AppendFormat("SELECT COUNT(1) FROM {0} WITH(NOLOCK) WHERE 1 = 1 ", TableName);
            if (!string.IsNullOrEmpty(Condition))
            {
                sb.AppendFormat("AND {0} ", Condition);
            }
            foreach (ItemField f in this.Columns)
            {
                if (!string.IsNullOrEmpty(f.Value))
                {
                    // A timestamp column filters with >, which keeps rows stamped after the stored
                    // value. Every other column with a value must match it exactly.
                    if (f.TypeName == "timestamp")
                    {
                        sb.AppendFormat("AND {0} > {1} ", f.Name, FormatTimestampValue(f.Value));
                    }
                    else
                    {
                        sb.AppendFormat("AND {0} = '{1}' ", f.Name, EscapeValue(f.Value));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public string GetSelectSql()
        {
            SpContext.GetMcContext();
            
            // 创建SQL语句
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            if (Size > 0)
            {
                // TOP is used only without Keys; when Keys exist, the page is taken from the key
                // list instead.
                if (Keys == null
                    || Keys.Count == 0)
                {
                    sb.AppendFormat("TOP {0} ", Size);
                }
            }
            if (Columns.Count > 0)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.AppendFormat("{0} ", Columns[i].Name);
                    }
                    else
                    {
                        sb.AppendFormat(",{0} ", Columns[i].Name);
                    }
                }
            }
            else
            {
                sb.Append("* ");
            }
            sb.AppendFormat("FROM {0} WITH(NOLOCK) WHERE 1 = 1 ", TableName);
            if (!string.IsNullOrEmpty(Condition))
            {
                sb.AppendFormat("AND {0} ", Condition);
            }
            foreach (ItemField f in this.Columns)
            {
                if (!string.IsNullOrEmpty(f.Value))
                {
                    if (f.TypeName == "timestamp")
                    {
                        sb.AppendFormat("AND {0} > {1} ", f.Name, FormatTimestampValue(f.Value));
                    }
                    else
                    {
                        sb.AppendFormat("AND {0} = '{1}' ", f.Name, EscapeValue(f.Value));
                    }
                }
            }
            // Find returns the first column flagged TopSelect, or null.
            ItemField topSelectField = Columns.Find(c => c.TopSelect);
            if (Index > 0 && topSelectField != null)
            {
                // The parameter takes the column's name, so a column id yields "AND id > @id",
                // which the caller must bind. On the first page (Index 0) there is no lower bound.
                sb.AppendFormat("AND {0} > @{0} ", topSelectField.Name);
            }
            // 关键字
            if (Keys != null && Keys.Count > 0)
            {
                // Keys require a column marked FKey, whose name heads the IN list.
                ItemField fKeyField = Columns.Find(c => c.FKey);
                sb.AppendFormat("AND {0} IN (", fKeyField.Name);
                bool firstKey = true;
                // Index and Size pick a window of the key list: with 4500 keys and Size 2000,
                // Index 2000 covers keys 2000–3999 and Index 4000 covers keys 4000–4499. Deleted
                // keys are skipped but still use a slot in the window.
                for (int i = Index; i < Index + Size && i < Keys.Count; i++)
                {
                    if (!Keys[i].IsDelete)
                    {
                        if (firstKey)
                        {
                            sb.AppendFormat("'{0}'", EscapeValue(Keys[i].Value));
                            firstKey = false;
                        }
                        else
                        {
                            sb.AppendFormat(",'{0}'", EscapeValue(Keys[i].Value));
                        }
                    }
                }
                // When every key in the window is deleted, or the window lies past the end of the
                // list, IN (NULL) keeps the SQL valid and matches no rows.
                if (firstKey)
                {
                    sb.Append("NULL");
                }
                sb.Append(") ");
            }
            // Only the first column flagged OrderBy is used; when none is flagged, no ORDER BY is
            // written.
            ItemField obField = Columns.Find(c => c.OrderBy);
            if (obField != null)
            {
                sb.AppendFormat("ORDER BY {0}", obField.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 读取最大断点
        /// </summary>
        /// <returns></returns>
        public string GetMaxBreakPointSql()
        {
            // 创建SQL语句
            StringBuilder sb = new StringBuilder();
            // Reads from a companion table named after the source plus "_breakpoint" (for example
            // orders_breakpoint), whose com_no column numbers the changes.
            sb.AppendFormat("SELECT MAX(com_no) FROM {0}_breakpoint WITH(NOLOCK) WHERE 1 = 1 ", this.TableName);
            if (!string.IsNullOrEmpty(Condition))
            {
                sb.AppendFormat("AND {0} ", Condition);
            }
            foreach (ItemField f in this.Columns)
            {
                if (!string.IsNullOrEmpty(f.Value))
                {
                    sb.AppendFormat("AND {0} = '{1}' ", f.Name, EscapeValue(f.Value));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取增分数据
        /// </summary>
        /// <returns></returns>
        public string GetIncrementSelectSql()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbOn = new StringBuilder();
            // Each breakpoint row contributes its change number and change type, and then the
            // listed columns follow.
            sb.Append("SELECT a.com_no, a.change_type ");
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i].FKey)
                {
                    // Key columns come from both sides: id yields a.id and b.id AS id_. With the
                    // LEFT JOIN, the b-side values are null when no source row matches the key.
                    sb.AppendFormat(", a.{0}, b.{0} AS {0}_ ", Columns[i].Name);
                    if (sbOn.Length > 0)
                    {
                        sbOn.Append("AND ");
                    }
                    // The ON clause joins the key columns with AND, so at least one FKey column is
                    // needed for it to be non-empty.
                    sbOn.AppendFormat("a.{0} = b.{0} ", Columns[i].Name);
                }
                else
                {
                    sb.AppendFormat(", b.{0} ", Columns[i].Name);
                }
            }
            // Here Index and Size bound com_no values, not row offsets: Index 5000 and Size 2000
            // select changes 5001 through 7000.
            sb.AppendFormat("FROM {0}_breakpoint a WITH(NOLOCK)\r\nLEFT JOIN {0} b WITH(NOLOCK) ON {1}\r\nWHERE a.com_no > {2} AND a.com_no <= {3} ", TableName, sbOn.ToString(), Index, Index + Size);

            foreach (ItemField f in this.Columns)
            {
                if (!string.IsNullOrEmpty(f.Value))
                {
                    // Value filters apply to the breakpoint side, so rows whose source is gone
                    // still match.
                    sb.AppendFormat("AND a.{0} = '{1}' ", f.Name, EscapeValue(f.Value));
                }
            }
            sb.Append("ORDER BY a.com_no");
            return sb.ToString();
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public string GetInsertSql()
        {
            // Defaults to the INSERT OR IGNORE form.
            return GetInsertSql(true);
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public string GetInsertSql(bool ignore)
        {
            StringBuilder sb = new StringBuilder();
            if (ignore)
            {
                // INSERT OR IGNORE is SQLite syntax: rows that break a uniqueness constraint are
                // skipped instead of failing the statement.
                sb.AppendFormat("INSERT OR IGNORE INTO {0} (", TableName);
            }
            else
            {
                sb.AppendFormat("INSERT INTO {0} (", TableName);
            }
            bool firstColumn = true;
            for (int i = 0; i < Columns.Count; i++)
            {
                // Columns flagged InsertIgnore are left out. Both loops use the same test, so the
                // names and the @ parameters stay aligned one to one.
                if (!Columns[i].InsertIgnore)
                {
                    if (firstColumn)
                    {
                        sb.Append(Columns[i].Name);
                        firstColumn = false;
                    }
                    else
                    {
                        sb.AppendFormat(",{0}", Columns[i].Name);
                    }
                }
            }
            sb.Append(") VALUES (");
            bool firstValue = true;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!Columns[i].InsertIgnore)
                {
                    if (firstValue)
                    {
                        // Each value is a parameter named after its column, and the caller must
                        // supply one per included column.
                        sb.AppendFormat("@{0}", Columns[i].Name);
                        firstValue = false;
                    }
                    else
                    {
                        sb.AppendFormat(",@{0}", Columns[i].Name);
                    }
                }
            }
            sb.Append(")");
            return sb.ToString();
        } 
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public string GetDeleteSql()
        {
            // With no WHERE clause, the statement removes every row of the table.
            return string.Format("DELETE FROM {0} ", TableName);
        }
    }

    /// <summary>
    /// 字段
    /// </summary>
    public class ItemField
    {
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// FKey marks the column used for the key IN list and for the breakpoint join. TopSelect
        /// marks the paging column, and OrderBy marks the sort column.
        /// </summary>
        public bool FKey { get; set; }
        public bool TopSelect { get; set; }
        public bool OrderBy { get; set; }
        /// <summary>
        /// 主键
        /// </summary>
        public bool InsertIgnore { get; set; }
        /// <summary>
        /// 字段类型
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// 创建实例
        /// </summary>
        /// <param name="name">字段名</param>
        public ItemField(string name)
        {
            // Only the name is set: the flags start false and Value starts null, so the field adds
            // no filter until it is given a value.
            Name = name;
        }
    }
    /// <summary>
    /// 关键字键值对
    /// </summary>
    public class ItemKeyValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Keys flagged IsDelete are left out of the IN list but still take a slot in the paging
        /// window.
        /// </summary>
        public bool IsDelete { get; set; }
        public ItemKeyValue()
        {

        }
    }
}
