// Stand-in for the EVMETOR.Core data extensions (outside library): rows to objects and back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace EVMETOR.Core.Data.Flying
{
    public static class DataExtensions
    {
        /// <summary>Maps each row onto a new T, column to property by name (case ignored).</summary>
        public static List<T> ToList<T>(this IDataReader reader)
        {
            var list = new List<T>();
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToList();
            while (reader.Read())
            {
                var item = Activator.CreateInstance<T>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var prop = props.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    if (prop == null || reader.IsDBNull(i)) continue;
                    prop.SetValue(item, ChangeType(reader.GetValue(i), prop.PropertyType), null);
                }
                list.Add(item);
            }
            return list;
        }

        private static object ChangeType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return Enum.ToObject(target, value);
            return Convert.ChangeType(value, target);
        }

        /// <summary>Builds a table whose columns are T's public properties (for object lists: the
        /// properties of the items' own type, or the keys of dictionary items).</summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list)
        {
            var table = new DataTable(typeof(T).Name);
            var items = list == null ? new List<T>() : list.ToList();
            var first = items.Cast<object>().FirstOrDefault(o => o != null);
            if (first is IDictionary<string, object>)
            {
                foreach (var key in ((IDictionary<string, object>)first).Keys)
                    table.Columns.Add(key, typeof(object));
                foreach (IDictionary<string, object> item in items.Cast<object>())
                    table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => item.ContainsKey(c.ColumnName) ? item[c.ColumnName] ?? DBNull.Value : DBNull.Value).ToArray());
                return table;
            }
            var type = typeof(T) == typeof(object) && first != null ? first.GetType() : typeof(T);
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            foreach (var p in props)
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (var item in items)
                table.Rows.Add(props.Select(p => item == null ? DBNull.Value : p.GetValue(item, null) ?? DBNull.Value).ToArray());
            return table;
        }

        /// <summary>Turns each row into a dynamic object whose members are the columns. The key names the
        /// row shape (kept for callers that cache by it).</summary>
        public static List<object> ToObjectList(this DataTable table, string key)
        {
            var list = new List<object>();
            if (table == null) return list;
            foreach (DataRow row in table.Rows)
            {
                IDictionary<string, object> obj = new ExpandoObject();
                foreach (DataColumn c in table.Columns)
                    obj[c.ColumnName] = row[c] == DBNull.Value ? null : row[c];
                list.Add(obj);
            }
            return list;
        }

        /// <summary>Keeps the first item of each distinct key.</summary>
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Func<T, object> keySelector)
        {
            var seen = new HashSet<object>();
            foreach (var item in source)
                if (seen.Add(keySelector(item))) yield return item;
        }
    }
}
