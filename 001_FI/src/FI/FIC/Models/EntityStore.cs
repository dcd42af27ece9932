using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// Writes data objects to their tables through the column mapping the readers use
    /// (FIDatatableColumnMapping), so a row written here reads back through GetObjectsBySQL.
    /// Values go in as command parameters.
    /// </summary>
    internal static class EntityStore
    {
        /// <summary>
        /// Inserts one row built from the entity's mapped columns; the given column values are
        /// added or take the place of the mapped ones (matched without regard to case).
        /// </summary>
        public static void Insert(FIDbAccess db, string tableName, object entity, params KeyValuePair<string, object>[] columns)
        {
            var values = new List<KeyValuePair<string, object>>();
            foreach (var map in DataHelper.GetObjectMapping(entity.GetType()))
            {
                object v = map.Item2 != null ? map.Item2.GetValue(entity, null) : map.Item3.GetValue(entity);
                values.Add(new KeyValuePair<string, object>(map.Item1, v));
            }
            foreach (var col in columns)
            {
                values.RemoveAll(m => string.Equals(m.Key, col.Key, StringComparison.OrdinalIgnoreCase));
                values.Add(col);
            }
            Insert(db, tableName, values);
        }

        /// <summary>
        /// Inserts one row from the entity's public properties of simple types (text, numbers,
        /// dates, Guid, bool, enums) whose names the table has as columns, for data objects read
        /// back by property name (DataEntityHelper). The given column values are added or take the
        /// place of the properties'.
        /// </summary>
        public static void InsertByProperties(FIDbAccess db, string tableName, object entity, params KeyValuePair<string, object>[] columns)
        {
            HashSet<string> tableColumns = GetTableColumns(db, tableName);
            var values = new List<KeyValuePair<string, object>>();
            foreach (var pi in entity.GetType().GetProperties())
            {
                if (pi.CanRead && pi.GetIndexParameters().Length == 0 && IsSimple(pi.PropertyType) && tableColumns.Contains(pi.Name))
                {
                    values.Add(new KeyValuePair<string, object>(pi.Name, pi.GetValue(entity, null)));
                }
            }
            foreach (var col in columns)
            {
                values.RemoveAll(m => string.Equals(m.Key, col.Key, StringComparison.OrdinalIgnoreCase));
                values.Add(col);
            }
            Insert(db, tableName, values);
        }

        private static readonly Dictionary<string, HashSet<string>> _TableColumns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The table's column names, read once per database and table from an empty select.
        /// </summary>
        private static HashSet<string> GetTableColumns(FIDbAccess db, string tableName)
        {
            lock (_TableColumns)
            {
                HashSet<string> result;
                string key = db.ConnectionString + "|" + tableName;
                if (!_TableColumns.TryGetValue(key, out result))
                {
                    result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (System.Data.DataColumn column in db.GetDataTableBySQL("select top 0 * from [" + tableName + "]").Columns)
                    {
                        result.Add(column.ColumnName);
                    }
                    _TableColumns.Add(key, result);
                }
                return result;
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static void Insert(FIDbAccess db, string tableName, List<KeyValuePair<string, object>> values)
        {
            if (values.Count == 0)
            {
                throw new InvalidOperationException("No column to write into " + tableName + ".");
            }
            string sql = "insert into [" + tableName + "](" + string.Join(",", values.Select(m => "[" + m.Key + "]").ToArray())
                + ") values(" + string.Join(",", values.Select((m, i) => "{" + i + "}").ToArray()) + ")";
            db.ExecSQL(sql, values.Select(m => ToDbValue(m.Value)).ToArray());
        }

        /// <summary>
        /// Sets the entity's mapped members (FIDatatableColumnMapping) from the row's columns of the
        /// same name; a type with no mapped member has its public settable properties of simple
        /// types set by name instead. Members whose column the row lacks keep their values.
        /// </summary>
        public static void Fill(System.Data.DataRow row, object entity)
        {
            var mapping = DataHelper.GetObjectMapping(entity.GetType());
            if (mapping.Length == 0)
            {
                foreach (var pi in entity.GetType().GetProperties())
                {
                    if (pi.CanWrite && pi.GetIndexParameters().Length == 0 && IsSimple(pi.PropertyType) && row.Table.Columns.Contains(pi.Name))
                    {
                        pi.SetValue(entity, ToMemberValue(pi.PropertyType, row[pi.Name]), null);
                    }
                }
                return;
            }
            foreach (var map in mapping)
            {
                if (!row.Table.Columns.Contains(map.Item1))
                {
                    continue;
                }
                if (map.Item2 != null)
                {
                    map.Item2.SetValue(entity, ToMemberValue(map.Item2.PropertyType, row[map.Item1]), null);
                }
                else
                {
                    map.Item3.SetValue(entity, ToMemberValue(map.Item3.FieldType, row[map.Item1]));
                }
            }
        }

        /// <summary>
        /// A column value as the member's type: as DataHelper.GetTypedValue gives it, with enums
        /// from their numbers, Guids from their text and nullable members null for DBNull.
        /// </summary>
        private static object ToMemberValue(Type type, object value)
        {
            Type inner = Nullable.GetUnderlyingType(type);
            if (inner != null)
            {
                if (value == null || Convert.IsDBNull(value))
                {
                    return null;
                }
                type = inner;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, FIDbAccess.GetFieldInt(value, 0));
            }
            if (type == typeof(Guid))
            {
                if (value is Guid)
                {
                    return value;
                }
                Guid g;
                return Guid.TryParse(FIDbAccess.GetFieldString(value), out g) ? g : Guid.Empty;
            }
            return DataHelper.GetTypedValue(type, value);
        }

        public static KeyValuePair<string, object> Column(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        /// <summary>
        /// Enums are stored as their numbers and null as DBNull.
        /// </summary>
        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            return value;
        }
    }
}
