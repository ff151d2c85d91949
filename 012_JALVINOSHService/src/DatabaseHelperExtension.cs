/*
 * Runs a caller-supplied SELECT into a uniquely named global temporary table and numbers the rows
 * within each group. It then computes per-group sums and inserts them back as marked subtotal
 * rows. Finally it reads one page, ordered so that each subtotal row sits at the edge of its
 * group. The page, the total row count and the subtotal table are written back onto the query
 * model rather than returned. Every step of one query shares a single SqlConnection and command,
 * and the temporary table is dropped before post-processing. A separate helper drops ordinary work
 * tables by name.
 */
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Extensions;
using EVMETOR.SH.Trans.Contracts.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace JALVINO.SH.Service
{
    /// <summary>
    /// Extension methods on IDatabaseHelper. The grouped queries use only its ConnectionString and
    /// open their own SqlConnection. ClearTemporaryTable goes through its ExecuteNonQuery.
    /// </summary>
    public static class DatabaseHelperExtension
    {
        /// <summary>
        /// Name of the per-group row-number column. Detail rows are numbered from 1, and subtotal
        /// rows get a value outside that range, so sorting on this column places them first or last
        /// within their group.
        /// </summary>
        public static readonly string GroupIndexColumnName = "GroupIndex";

        [Obsolete("不在提供分组功能的维护,分组查询请使用第二个重载方法")]
        public static void GroupedPaginationQuery(this IDatabaseHelper dbHelper, PaginationQueryModel queryModel, bool showGroupRow)
        {
            // A fresh GUID in N format (32 hex digits, no hyphens) makes the ## table name unique
            // per call. Concurrent queries therefore do not share a table, even though global
            // temporary tables are visible to every session.
            string tmpTableName = String.Format("##temp_{0}", Guid.NewGuid().ToString("N"));

            using (var conn = new SqlConnection(dbHelper.ConnectionString))
            {
                conn.Open();
                var command = conn.CreateCommand();
                // The timeout here is fixed at 360 seconds. The newer overload takes it from the
                // caller.
                command.CommandTimeout = 360;
                command.CommandType = CommandType.Text;
                command.CommandText = string.Format("IF EXISTS(SELECT * FROM tempdb..sysobjects WHERE id = OBJECT_ID('tempdb..{0}')) BEGIN DROP TABLE {0} END", tmpTableName);
                command.ExecuteNonQuery();
                // With group rows, numbering restarts for each GroupField value, or each
                // OrderByField value when GroupField is empty. Without them, one running sequence
                // follows OrderByField. Every copied row gets IsSubtotalRow 0.
                if (showGroupRow)
                {
                    command.CommandText = string.Format(@"WITH temp AS ( {0} )
SELECT  ROW_NUMBER() OVER(PARTITION BY temp.{1} ORDER BY temp.{2}) AS {3}, 0 AS {4}, temp.* INTO {5} FROM temp",
queryModel.SelectSql,
string.IsNullOrEmpty(queryModel.GroupField) ? queryModel.OrderByField : queryModel.GroupField,
queryModel.OrderByField,
GroupIndexColumnName,
"IsSubtotalRow",
tmpTableName);
                }
                else
                {
                    command.CommandText = string.Format(@"WITH temp AS ( {0} )
SELECT  ROW_NUMBER() OVER(ORDER BY temp.{1}) AS {2}, 0 AS {3}, temp.* INTO {4} FROM temp",
queryModel.SelectSql, queryModel.OrderByField, GroupIndexColumnName, "IsSubtotalRow", tmpTableName);
                }
                command.Parameters.Clear();
                if (queryModel.Parameters != null && queryModel.Parameters.Count > 0)
                {
                    // The caller's parameter objects are attached as they are. They are cleared
                    // again right after this statement, because later statements take none.
                    command.Parameters.AddRange(queryModel.Parameters.ToArray());
                }
                // For SELECT INTO, ExecuteNonQuery returns the number of rows inserted. That is
                // the detail-row count before any subtotal rows are added.
                int totalRow = command.ExecuteNonQuery();

                // WHERE 1=2 returns no rows, so Fill loads only the temporary table's column names
                // and types into dsc. Later steps use dsc to find and type the columns that
                // subtotal rows must fill.
                command.CommandText = string.Format("SELECT * FROM {0} WHERE 1=2", tmpTableName);
                command.Parameters.Clear();
                var adapter = new SqlDataAdapter(command);
                DataTable dsc = new DataTable();
                adapter.Fill(dsc);
                // 分组统计
                DataTable subtotalDt = new DataTable();
                string sumString = string.Empty;
                if (queryModel.SubtotalFields != null
                    && queryModel.SubtotalFields.Count() > 0)
                {
                    // Builds "SUM(x) AS x, SUM(y) AS y", keeping each summed column under its own
                    // name so the result can be inserted back into the same columns.
                    sumString = queryModel.SubtotalFields.Select(f => string.Format("SUM({0}) AS {0}", f, f)).Aggregate((s1, s2) => s1 + ", " + s2);
                }
                if (showGroupRow)
                {
                    // Reads one row per group, holding the group's highest GroupIndex and its
                    // sums. UNION ALL adds a grand-total row labelled '合计' over the whole table,
                    // with GroupIndex set to 100000. For example, three groups give four rows in
                    // subtotalDt.
                    sumString = String.Format("SELECT {0}, MAX({1}) AS {1}, {2} FROM {3} GROUP BY {0} UNION ALL SELECT '合计' AS {0}, 100000 AS {1}, {2} FROM {3}",
                        queryModel.GroupField,
                        GroupIndexColumnName,
                        sumString,
                        tmpTableName);
                    command.CommandText = sumString;
                    command.Parameters.Clear();
                    adapter.Fill(subtotalDt);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(sumString))
                    {
                        // Without grouping, only the single '合计' row is read, and only when
                        // subtotal fields exist. It is returned in Subtotal but is never inserted
                        // into the temporary table.
                        sumString = String.Format(string.IsNullOrEmpty(queryModel.GroupField) ? "SELECT 100000 AS {1}, {2} FROM {3}" : "SELECT '合计' AS {0}, 100000 AS {1}, {2} FROM {3}",
                            queryModel.GroupField,
                            GroupIndexColumnName,
                            sumString,
                            tmpTableName);
                        command.CommandText = sumString;
                        command.Parameters.Clear();
                        adapter.Fill(subtotalDt);
                    }
                }

                // 未添加列
                var missingColumns = dsc.Columns.OfType<DataColumn>().Select(c => c.ColumnName.ToUpper())
                    .Except(subtotalDt.Columns.OfType<DataColumn>().Select(c => c.ColumnName.ToUpper()));

                // 添加小计行
                if (showGroupRow)
                {
                    string columnsString = String.Format("{0}, {1}", subtotalDt.Columns.OfType<DataColumn>().Select(c => c.ColumnName)
                                                                       .Aggregate((s1, s2) => s1 + ", " + s2)
                                                ,
                                               missingColumns.Aggregate((s1, s2) => s1 + ", " + s2));
                    // Placeholder values for the missing columns: '' for string columns or names
                    // not found, 1 for IsSubtotalRow, GETDATE() for DateTime and 0 for everything
                    // else. The upper-cased names still resolve, because DataColumnCollection
                    // falls back to a case-insensitive match.
                    string columnParams = String.Format("{0}, {1}", subtotalDt.Columns.OfType<DataColumn>().Select(c => string.Format("@{0}", c.ColumnName)).Aggregate((s1, s2) => s1 + ", " + s2)
                                                ,
                                               missingColumns.Select(c =>
                                               {
                                                   DataColumn column = dsc.Columns[c];
                                                   if (column == null || column.DataType == typeof(string))
                                                   {
                                                       return "''";
                                                   }
                                                   else if (column.ColumnName.Equals("IsSubtotalRow", StringComparison.CurrentCultureIgnoreCase))
                                                   {
                                                       return "1";
                                                   }
                                                   else if (column.DataType == typeof(DateTime))
                                                   {
                                                       return "GETDATE()";
                                                   }
                                                   else
                                                   {
                                                       return "0";
                                                   }
                                               }).Aggregate((s1, s2) => s1 + ", " + s2));

                    command.CommandText = string.Format("INSERT INTO {0}({1}) VALUES ({2})", tmpTableName, columnsString, columnParams);
                    foreach (DataRow gRow in subtotalDt.Rows)
                    {
                        // The '合计' row is skipped here; only per-group rows become subtotal rows
                        // in the table.
                        if (!gRow[queryModel.GroupField].ToString().Equals("合计"))
                        {
                            // GroupIndex is written as the group's maximum plus one, so the
                            // subtotal sorts right after the group's last detail row. For example,
                            // a group with 7 rows gets 8. The group column is sent as NVarChar and
                            // every other column as Decimal.
                            var pars = subtotalDt.Columns.OfType<DataColumn>().Select(c => new SqlParameter()
                            {
                                ParameterName = "@" + c.ColumnName,
                                Value = c.ColumnName.Equals(GroupIndexColumnName) ? (gRow[c].TryDecimal() + 1m) : gRow[c],
                                SqlDbType = c.ColumnName.Equals(queryModel.GroupField, StringComparison.CurrentCultureIgnoreCase) ?
                                SqlDbType.NVarChar : SqlDbType.Decimal
                            }).ToArray();
                            command.Parameters.Clear();
                            command.Parameters.AddRange(pars);
                            command.ExecuteNonQuery();
                        }
                    }
                }

                // 执行查询
                string orderByString = string.Empty;
                if (showGroupRow)
                {
                    // Grouped output orders by the group value and then by GroupIndex, which keeps
                    // each group together with its subtotal at the end.
                    orderByString = string.IsNullOrEmpty(queryModel.GroupField) ?
                        queryModel.OrderByField : String.Format("{0}, {1}", queryModel.GroupField, GroupIndexColumnName);

                }
                else
                {
                    orderByString = String.Format("{0}, {1}", queryModel.OrderByField, GroupIndexColumnName);
                }
                if (queryModel.EnablePagination)
                {
                    // BETWEEN takes 1-based bounds. PageIndex 2 with PageSize 30 gives rows 31 to
                    // 60. rn also counts subtotal rows, so a page can hold fewer than PageSize
                    // detail rows.
                    command.CommandText = String.Format(@"WITH data AS (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS rn, * FROM {1} ) SELECT * FROM data WHERE data.rn BETWEEN {2} AND {3}",
                         orderByString, tmpTableName, ((queryModel.PageIndex - 1) * queryModel.PageSize + 1).ToString(), (queryModel.PageIndex * queryModel.PageSize).ToString());
                }
                else
                {
                    command.CommandText = String.Format(@"WITH data AS (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS rn, * FROM {1} ) SELECT * FROM data ",
                        orderByString, tmpTableName);
                }
                DataTable pageData = new DataTable();
                adapter.Fill(pageData);
                // 删除表
                command.CommandText = String.Format("IF EXISTS(SELECT * FROM tempdb..sysobjects WHERE id = OBJECT_ID('tempdb..{0}')) BEGIN DROP TABLE {0} END", tmpTableName);
                command.Parameters.Clear();
                command.ExecuteNonQuery();

                if (showGroupRow)
                {
                    // Only subtotal rows on the fetched page are reshaped. The group value moves
                    // into GroupTitleField, the group column and the placeholder columns become
                    // DBNull, and IsSubtotalRow is set again after being cleared.
                    var subRows = pageData.Select(String.Format("{0}={1}", "IsSubtotalRow", "1"));
                    for (int i = 0; i < subRows.Length; i++)
                    {
                        var row = subRows[i];
                        object groupTitle = row[queryModel.GroupField];
                        row[queryModel.GroupField] = DBNull.Value;
                        missingColumns.ToList().ForEach(c => row[c] = DBNull.Value);
                        row[queryModel.GroupTitleField] = groupTitle;
                        row["IsSubtotalRow"] = true;
                    }
                }

                // Grouped counts add the subtotal rows but subtract the '合计' row, which was never
                // inserted. For example, 50 detail rows in 4 groups give 50 + 5 - 1 = 54.
                queryModel.TotalRowCount = showGroupRow ? (totalRow + subtotalDt.Rows.Count - 1) : totalRow;
                queryModel.PageData = pageData;
                queryModel.Subtotal = subtotalDt;
            }
        }

        /// <summary>
        /// 分组查询
        /// </summary>
        public static void GroupedPaginationQuery(this IDatabaseHelper dbHelper, GroupedPaginationQueryModel queryModel, int timeout = 60)
        {
            // Any timeout below 1 second falls back to 60.
            if (timeout < 1)
            {
                timeout = 60;
            }
            // Both group fields and sum fields are required, because the subtotal query and the
            // placeholder logic below rely on each.
            if (queryModel.GroupFields == null || queryModel.GroupFields.Length == 0)
            {
                throw new ArgumentException("请指定分组字段");
            }
            if (queryModel.SumFields == null || queryModel.SumFields.Count == 0)
            {
                throw new ArgumentException("请指定分组统计字段");
            }
            string tmpTableName = String.Format("##grouped_query_{0}", Guid.NewGuid().ToString("N"));
            using (var conn = new SqlConnection(dbHelper.ConnectionString))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandTimeout = timeout;
                command.CommandType = CommandType.Text;
                command.CommandText = string.Format("IF EXISTS(SELECT * FROM tempdb..sysobjects WHERE id = OBJECT_ID('tempdb..{0}')) BEGIN DROP TABLE {0} END", tmpTableName);
                command.ExecuteNonQuery();
                // Row numbers restart within each combination of group fields, ordered by Sort in
                // the direction given by Order (true means ASC). group_title joins the group
                // values with '-'. For example, shop A and category X give 'A-X', numbered 1..n.
                command.CommandText = string.Format(@"WITH temp AS ( {0} )
SELECT  ROW_NUMBER() OVER(PARTITION BY {1} ORDER BY temp.{2}) AS {3}, 0 AS {4}, temp.*, {5} AS {6} INTO {7} FROM temp",
                queryModel.SelectSql,
                String.Join(", ", queryModel.GroupFields.Select(f => "temp." + QuoteName(f))),
                QuoteName(queryModel.Sort) + " " + (queryModel.Order ? "ASC" : "DESC"),
                GroupIndexColumnName,
                "IsSubtotalRow",
                String.Join(" + '-' + ", queryModel.GroupFields.Select(f => "temp." + QuoteName(f))),
                "group_title",
                tmpTableName);
                command.Parameters.Clear();
                if (queryModel.Parameters != null && queryModel.Parameters.Count > 0)
                {
                    // Each input parameter is rebuilt as a new SqlParameter with its name,
                    // optional size and value. The SqlDbType is inferred from the value, and the
                    // caller's objects never join this command's collection.
                    var ps = new List<SqlParameter>();
                    foreach (var item in queryModel.Parameters)
                    {
                        SqlParameter pp = new SqlParameter();
                        pp.ParameterName = item.Name;
                        if (item.Size != null)
                        {
                            pp.Size = item.Size.Value;
                        }
                        pp.Value = item.Value;
                        ps.Add(pp);
                    }
                    command.Parameters.AddRange(ps.ToArray());
                }
                // ExecuteNonQuery returns the rows inserted by SELECT INTO, which is the
                // detail-row count.
                int totalRow = command.ExecuteNonQuery();

                command.CommandText = string.Format("SELECT * FROM {0} WHERE 1=2", tmpTableName);
                command.Parameters.Clear();
                var adapter = new SqlDataAdapter(command);
                DataTable dsc = new DataTable();
                adapter.Fill(dsc);
                // 分组统计
                DataTable subtotalDt = new DataTable();
                // Builds a query that returns one row per group combination. Each row holds the
                // group columns, the group's highest GroupIndex, each SUM under its own column
                // name and the same group_title expression. Unlike the older overload, there is no
                // grand-total row.
                string sumString = queryModel.SumFields.Select(f => string.Format("SUM({0}) AS {0}", QuoteName(f))).Aggregate((s1, s2) => s1 + ", " + s2);
                sumString = sumString + ", " + String.Join(" + '-' + ", queryModel.GroupFields.Select(f => QuoteName(f))) + " AS " + "group_title";
                sumString = String.Format("SELECT {0}, MAX({1}) AS {1}, {2} FROM {3} GROUP BY {0} ", String.Join(", ", queryModel.GroupFields.Select(f => QuoteName(f))),
                    GroupIndexColumnName,
                    sumString,
                    tmpTableName);

                command.CommandText = sumString;
                command.Parameters.Clear();
                adapter.Fill(subtotalDt);

                // 未添加列
                var missingColumns = dsc.Columns.OfType<DataColumn>().Select(c => c.ColumnName.ToUpper())
                    .Except(subtotalDt.Columns.OfType<DataColumn>().Select(c => c.ColumnName.ToUpper()));

                // 添加小计行

                string columnsString = String.Format("{0}, {1}", subtotalDt.Columns.OfType<DataColumn>().Select(c => QuoteName(c.ColumnName))
                                                                   .Aggregate((s1, s2) => s1 + ", " + s2)
                                            ,
                                           missingColumns.Select(c => QuoteName(c)).Aggregate((s1, s2) => s1 + ", " + s2));
                // Parameters are named by column position: @p0, @p1 and so on. The insert loop
                // builds its values in the same column order, so names and values line up without
                // using column names as parameter names.
                string columnParams = String.Format("{0}, {1}", subtotalDt.Columns.OfType<DataColumn>().Select((c, i) => string.Format("@p{0}", i)).Aggregate((s1, s2) => s1 + ", " + s2)
                                            ,
                                           missingColumns.Select(c =>
                                           {
                                               // Missing columns get literals: '' for strings or
                                               // names not found, 1 for IsSubtotalRow, GETDATE()
                                               // for DateTime and 0 otherwise.
                                               DataColumn column = dsc.Columns[c];
                                               if (column == null || column.DataType == typeof(string))
                                               {
                                                   return "''";
                                               }
                                               else if (column.ColumnName.Equals("IsSubtotalRow", StringComparison.CurrentCultureIgnoreCase))
                                               {
                                                   return "1";
                                               }
                                               else if (column.DataType == typeof(DateTime))
                                               {
                                                   return "GETDATE()";
                                               }
                                               else
                                               {
                                                   return "0";
                                               }
                                           }).Aggregate((s1, s2) => s1 + ", " + s2));

                command.CommandText = string.Format("INSERT INTO {0} ( {1} ) VALUES ( {2} )", tmpTableName, columnsString, columnParams);
                // Inserts one subtotal row per group.
                foreach (DataRow gRow in subtotalDt.Rows)
                {
                    var pars = subtotalDt.Columns.OfType<DataColumn>().Select((c, i) => new SqlParameter()
                    {
                        ParameterName = "@p" + i,
                        Value = c.ColumnName.Equals(GroupIndexColumnName) ? ((queryModel.FirstGroupIndex ? 0m : gRow[c].TryDecimal() + 1m)) : gRow[c],
                        SqlDbType = (queryModel.GroupFields.ToList().Exists(f => string.Equals(f, c.ColumnName, StringComparison.CurrentCultureIgnoreCase))
                        || String.Equals(c.ColumnName, "group_title", StringComparison.CurrentCultureIgnoreCase)) ? SqlDbType.NVarChar : SqlDbType.Decimal
                    }).ToArray();
                    command.Parameters.Clear();
                    command.Parameters.AddRange(pars);
                    command.ExecuteNonQuery();
                }

                // 执行查询
                string orderByString = String.Format("{0}, {1}",
                    "group_title" + " ASC", GroupIndexColumnName + " ASC");

                if (queryModel.EnablePagination)
                {
                    // Page bounds are 1-based and inclusive: PageIndex 3 with PageSize 20 selects
                    // rn 41 to 60, subtotal rows included.
                    command.CommandText = String.Format(@"WITH [data] AS (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS rn, * FROM {1} AS [temp]) SELECT * FROM [data] WHERE [data].rn BETWEEN {2} AND {3}",
                         orderByString, tmpTableName, ((queryModel.PageIndex - 1) * queryModel.PageSize + 1).ToString(), (queryModel.PageIndex * queryModel.PageSize).ToString());
                }
                else
                {
                    command.CommandText = String.Format(@"WITH [data] AS (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS rn, * FROM {1} AS [temp]) SELECT * FROM [data]",
                     orderByString, tmpTableName);
                }
                DataTable pageData = new DataTable();
                adapter.Fill(pageData);
                // 删除表
                command.CommandText = String.Format("IF EXISTS(SELECT * FROM tempdb..sysobjects WHERE id = OBJECT_ID('tempdb..{0}')) BEGIN DROP TABLE {0} END", tmpTableName);
                command.Parameters.Clear();
                command.ExecuteNonQuery();

                var subRows = pageData.Select(String.Format("{0}={1}", "IsSubtotalRow", "1"));
                var firstGroupField = queryModel.GroupFields.ElementAt(0);
                // On subtotal rows, every column except the sums, group_title, GroupIndex and rn
                // is cleared. IsSubtotalRow is then set back to true, and the first group column
                // to an empty string.
                var removeColumns = pageData.Columns.OfType<DataColumn>().ToList()
                .Where(c => !queryModel.SumFields.Exists(f => string.Equals(f, c.ColumnName, StringComparison.InvariantCultureIgnoreCase)))
                .Where(c => !string.Equals(c.ColumnName, "group_title", StringComparison.CurrentCultureIgnoreCase))
                .Where(c => !string.Equals(c.ColumnName, GroupIndexColumnName, StringComparison.CurrentCultureIgnoreCase))
                .Where(c => !string.Equals(c.ColumnName, "rn", StringComparison.CurrentCultureIgnoreCase)).ToList();
                foreach (var row in subRows)
                {
                    removeColumns.ForEach(c => row[c] = DBNull.Value);
                    row["group_title"] = "小计：" + row["group_title"].ToString();
                    row[firstGroupField] = "";
                    row["IsSubtotalRow"] = true;

                }

                // The count includes the inserted subtotal rows, so it matches the numbering used
                // for paging. For example, 50 detail rows in 4 groups give 54.
                queryModel.TotalRowCount = totalRow + subtotalDt.Rows.Count;
                queryModel.PageData = pageData;
                // Subtotal keeps the rows as read from the grouped query, with GroupIndex as the
                // group maximum rather than the adjusted value that was inserted.
                queryModel.Subtotal = subtotalDt;
            }
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so a]b becomes [a]]b].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Drops an ordinary table in the connected database whose name starts with "temp_". Other
        /// names, a null helper or a blank name return without doing anything.
        /// </summary>
        public static void ClearTemporaryTable(this IDatabaseHelper dbHelper, string tempTableName)
        {

            try
            {

                if (dbHelper == null || string.IsNullOrWhiteSpace(tempTableName))
                {
                    return;
                }

                // 只有临时表才删除,安全因素
                if (!tempTableName.StartsWith("temp_"))
                {
                    return;
                }

                // The table name travels as a parameter and goes into the dynamic DROP only
                // through QUOTENAME. The DROP runs only when INFORMATION_SCHEMA shows a base table
                // of that name, so an absent table is not an error.
                string dropTempTableSql =
                    "IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @table_name " +
                    "AND TABLE_TYPE = 'BASE TABLE') BEGIN " +
                    "DECLARE @drop_sql NVARCHAR(400) = N'DROP TABLE ' + QUOTENAME(@table_name); EXEC(@drop_sql) END";
                if (!string.IsNullOrWhiteSpace(dropTempTableSql))
                {
                    dbHelper.ExecuteNonQuery(dropTempTableSql, new SqlParameter("@table_name", tempTableName));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot tell whether the table
                // was dropped.
                Logger.Error(ex);
            }
        }
    }
}
