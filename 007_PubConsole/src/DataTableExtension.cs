/*
 * Reshapes DataTables in two ways. GroupBy returns a sorted copy with a subtotal row after each
 * group at every grouping level, and blanks repeated merge-column values. The reflection helpers
 * map rows to objects by matching column names to property names, and map objects back to rows.
 * GroupBy sorts first so each group is contiguous, then MakeGroup recurses one group column per
 * level, inserting subtotals and setting the two bool flag columns that GroupBy reads afterwards.
 * ToDataRow and ToDataTable take their columns from GetTableSchemaOfModel, which makes one column
 * per public property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PubConsole
{
    public static class DataTableExtension
    {
        /// <summary>
        /// Name of the bool column GroupBy adds; true marks an inserted subtotal row.
        /// </summary>
        public const string DGV_SUMMARY_COLUMN_NAME = "IsSummaryRow";
     
        /// <summary>
        /// Name of the bool column GroupBy adds; true marks a row whose merge-column values are
        /// cleared at the end.
        /// </summary>
        public const string DGV_MERGE_COLUMN_NAME = "NeedMerge";

        public static DataTable GroupBy(this DataTable data, string[] groupColumns, string[] summaryColumns, string[] mergeColumns)
        {
            // Returning before the copy matters because CopyToDataTable throws on an empty row
            // source.
            if (data == null || data.Rows.Count <= 0) return data;
            if (groupColumns == null || groupColumns.Length <= 0) return data;
            // Names absent from the table are dropped from each list, so later indexing by name
            // cannot miss.
            groupColumns = groupColumns.Where(name => { return data.Columns.Contains(name); }).ToArray();

            if (summaryColumns != null && summaryColumns.Length > 0)
                summaryColumns = summaryColumns.Where(name => { return data.Columns.Contains(name); }).ToArray();

            if (mergeColumns != null && mergeColumns.Length > 0)
                mergeColumns = mergeColumns.Where(name => { return data.Columns.Contains(name); }).ToArray();

            if (summaryColumns == null) summaryColumns = new string[0];
            if (mergeColumns == null) mergeColumns = new string[0];

            string sort = string.Empty;
            // Builds the sort expression, e.g. {"Dept","Team"} gives "Dept,Team", so rows sharing
            // an outer key are adjacent; MakeGroup needs this because it inserts each subtotal
            // right after its group's last row.
            groupColumns.ToList().ForEach(g => { sort += string.Format("{0},", g); });
            if (sort.EndsWith(",")) sort = sort.Substring(0, sort.Length - 1);

            // An empty filter keeps every row; CopyToDataTable builds a new table, so the added
            // columns and inserted rows leave the caller's table unchanged.
            data = data.Select("", sort).CopyToDataTable<DataRow>();

            // DefaultValue false means existing rows and new subtotal rows start unflagged.
            data.Columns.Add(new DataColumn(DGV_SUMMARY_COLUMN_NAME, typeof(bool)) { DefaultValue = false });
            data.Columns.Add(new DataColumn(DGV_MERGE_COLUMN_NAME, typeof(bool)) { DefaultValue = false });
            MakeGroup(data.Rows.OfType<DataRow>().ToArray(), groupColumns, summaryColumns, mergeColumns);
            // Runs only after every level has set its flags, and clears every merge column on each
            // flagged row, not just the column of the level that flagged it.
            if (mergeColumns.Length > 0)
                data.Rows.OfType<DataRow>().Where(r => { return Convert.ToBoolean(r[DGV_MERGE_COLUMN_NAME]); }).ToList().ForEach(r =>
                {
                    mergeColumns.ToList().ForEach(name => { r[name] = DBNull.Value; });
                });
            return data;
        }

        /// <summary>
        /// seed indexes groupColumns; recursion stops when there are no rows or seed runs past the
        /// last group column. Grouping by A then B over rows r1(a1,b1), r2(a1,b2) gives r1, r2,
        /// subA; then r1, subB1, r2, subA; then r1, subB1, r2, subB2, subA.
        /// </summary>
        private static void MakeGroup(DataRow[] rows, string[] groupColumns, string[] summaryColumns, string[] mergeColumns, int seed = 0)
        {
            if ((rows == null || rows.Length == 0)) return;
            DataTable table = rows.FirstOrDefault().Table;
            if ((table == null)) return;
            string groupColumn = groupColumns.Skip(seed).Take(1).SingleOrDefault();
            if (string.IsNullOrEmpty(groupColumn)) return;
            (from r in (from r in rows select r) group r by r[groupColumn] into g
             select new
             {
                 @group = g.Key.ToString(),
                 data = g,
                 index = table.Rows.IndexOf(g.LastOrDefault()) + 1
             }).ToList().ForEach(m =>
             {
                 DataRow newRow = table.NewRow();
                 Type groupType = table.Columns[groupColumn].DataType;
                 // Only string or object group columns get the fixed label; other types keep the
                 // new row's default value in that cell.
                 if (groupType == typeof(string) || groupType == typeof(object))
                     newRow[groupColumn] = "小计:";
                 newRow[DGV_SUMMARY_COLUMN_NAME] = true;
                 foreach (string name in summaryColumns)
                 {
                     // A summary column that is also a merge column takes the group's first value
                     // instead of a sum.
                     if (mergeColumns.Contains(name))
                         newRow[name] = m.data.FirstOrDefault()[name];
                     else
                         newRow[name] = m.data.Where(r => !Convert.ToBoolean(r[DGV_SUMMARY_COLUMN_NAME])).Sum(x => Convert.ToDecimal(x[name].Equals(DBNull.Value) ? 0 : x[name]));
                 }
                 seed = groupColumns.ToList().IndexOf(groupColumn);
                 // The position is looked up now, after earlier groups' subtotals were inserted,
                 // so it lands just past this group's last row.
                 int index = table.Rows.IndexOf(m.data.LastOrDefault()) + 1;
                 table.Rows.InsertAt(newRow, index);
                 // For a merge column the flag is reset first, then set on all but the first row of the group. The
                 // first row keeps its values and the rest are blanked later, so cells can merge.
                 if (mergeColumns.Contains(groupColumn))
                     m.data.ToList().ForEach(r => { r[DGV_MERGE_COLUMN_NAME] = false; });
                 // When a deeper level's group column is a merge column, its reset unflags the
                 // first row of each subgroup, so that row shows all merge columns again.
                 if (mergeColumns.Length > 0 && mergeColumns.Contains(groupColumn))
                     m.data.Skip(1).ToList().ForEach(r => { r[DGV_MERGE_COLUMN_NAME] = true; });
                 // Deeper subtotals go after each subgroup's last row, which sits before this
                 // group's subtotal, so inner subtotals come before outer ones.
                 MakeGroup(m.data.ToArray(), groupColumns, summaryColumns, mergeColumns, seed += 1);
             });
        }

        #region Model to List

        /// <summary>
        /// DataTable转换为有类型的List。
        /// 注意：请确保DataTable的字段名与Model类型的属性名完全一致
        /// </summary>
        /// <typeparam name="T">目标类型，必须是class且必须是可以新建等的</typeparam>
        /// <param name="table">源数据表</param>
        public static IList<T> ToList<T>(this DataTable table) where T : class, new()
        {
            // One object per row, in table order, built by ToModel.
            IList<T> list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var model = row.ToModel<T>();
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// DataRow对象转换为类型对象。
        /// 注意：请确保DataTable的字段名与Model类型的属性名完全一致
        /// </summary>
        /// <typeparam name="T">目标类型，必须是class且必须是可以新建等的</typeparam>
        /// <param name="row">源数据行</param>
        public static T ToModel<T>(this DataRow row) where T : class
        {
            T model = row.ToModel(typeof(T)) as T;
            return model;
        }

        /// <summary>
        /// Activator needs a parameterless constructor. A writable property is filled when the row
        /// has a column of the same name, or, for a non-generic type IsCustomType accepts, from a
        /// nested object built recursively from the same row; each value passes through TryConvert
        /// for the property type before the setter runs.
        /// </summary>
        public static object ToModel(this DataRow row, Type type)
        {
            object model = Activator.CreateInstance(type);

            type.GetProperties().Where(o => { if (!o.CanWrite) return false; bool cc = o.PropertyType.IsCustomType() && !o.PropertyType.IsGenericType; bool bb = row.Table.Columns.Contains(o.Name) ? true : cc; return bb; }).ToList().ForEach(prop =>
            {
                object tmpModel = null;
                bool isCustomType = prop.PropertyType.IsCustomType() && !prop.PropertyType.IsGenericType;
                if (isCustomType)
                    tmpModel = row.ToModel(prop.PropertyType);
                else
                    tmpModel = row[prop.Name];
                object val = tmpModel.TryConvert(prop.PropertyType);
                prop.GetSetMethod().Invoke(model, new object[] { val });
            });
            return model;
        }
        #endregion

        #region Mode to DataTable

        /// <summary>
        /// Schema tables keyed by the type's full name; created on first use in
        /// GetTableSchemaOfModel.
        /// </summary>
        private static Hashtable _allModelTableSchema;

        /// <summary>
        /// 实体对象转换为DataRow
        /// </summary>
        public static DataRow ToDataRow(this object model)
        {
            if (model == null) return null;

            Type modelType = model.GetType();
            DataTable schema = modelType.GetTableSchemaOfModel();

            // NewRow does not add the row to the table, so the result is a detached row.
            DataRow row = schema.NewRow();
            System.Reflection.PropertyInfo[] props = modelType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.PropertyInfo p in props)
            {
                try
                {
                    row[p.Name] = p.GetValue(model, null);
                }
                catch (Exception ex)
                {
                    PubConsole.LogWriter.WriteErrLog(ex);
                    // A property whose read or assignment fails is logged and left as DBNull, so
                    // the remaining properties are still copied.
                    row[p.Name] = DBNull.Value;
                }
            }

            return row;
        }

        /// <summary>
        /// 泛型集合转换为DataTable。
        /// 注意：请确保List&lt;T&gt;的T类型属性名与DataTable的字段名完全一致
        /// </summary>
        /// <typeparam name="T">T类型</typeparam>
        /// <param name="list">list对象</param>
        public static DataTable ToDataTable<T>(this IList<T> list)
        {
            // An empty list gives a table with columns and no rows.
            if (list == null) return null;
            DataTable table = typeof(T).GetTableSchemaOfModel();
            foreach (T item in list)
            {
                DataRow row = item.ToDataRow();
                // The row belongs to another table instance, so only its values are copied; the
                // copy is positional and relies on the item's runtime type yielding the same
                // column order as T.
                table.Rows.Add(row.ItemArray);
            }
            return table;
        }
        #endregion

        #region Helper

        /// <summary>
        /// 获取Model的表结构，以便转换为相应的DataRow
        /// </summary>
        /// <param name="modelType">实体类型</param>
        public static DataTable GetTableSchemaOfModel(this Type modelType)
        {
            DataTable schema = null;
            if (_allModelTableSchema == null)
                _allModelTableSchema = new Hashtable();
            var props = modelType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (_allModelTableSchema.ContainsKey(modelType.FullName))
            {
                schema = _allModelTableSchema[modelType.FullName] as DataTable;

                #region 实施FX分级管理后的特殊处理
                // For a cached schema, properties with no matching column get one added, and the
                // entry is stored again.
                var columns = props.Where(p => { return !schema.Columns.Contains(p.Name); }).ToList();

                if (columns.Count > 0)
                {
                    foreach (var c in columns)
                        schema.Columns.Add(c.Name, Nullable.GetUnderlyingType(c.PropertyType) ?? c.PropertyType);
                    _allModelTableSchema.Remove(modelType.FullName);
                    _allModelTableSchema.Add(modelType.FullName, schema);
                }

                #endregion
            }
            else
            {
                schema = new DataTable(modelType.Name);
                foreach (var p in props)
                {
                    schema.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                }
            }
            // Clone copies the columns without rows, so callers add rows to their own copy rather
            // than to a cached table.
            return schema.Clone();
        }
        #endregion
    }
}
