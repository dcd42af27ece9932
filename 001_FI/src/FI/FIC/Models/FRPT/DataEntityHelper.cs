/*
 * Maps DataRow objects to new instances of an entity type by copying each non-null column value
 * into the public property of the same name. Property writes go through compiled expression
 * delegates. Setter builds one delegate per PropertyInfo and keeps it in a static dictionary under
 * a lock, so later rows and later calls reuse it.
 */
using System.Data;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Text;

namespace FI.FIC.Models.FRPT
{
    public static class DataEntityHelper
    {
        /// <summary>
        /// The cache is shared across all entity types, keyed by PropertyInfo, and a lock guards
        /// its creation, lookups and Add.
        /// </summary>
        private static Dictionary<PropertyInfo, Action<object, object>> _propertySetters;
        private static readonly object _setterLock = new object();
        private static Action<object, object> Setter(PropertyInfo property)
        {
            lock (_setterLock)
            {
                Action<object, object> setter;
                // The dictionary is created on first use, and since a new one is empty the lookup
                // is skipped and a setter is built straight away.
                if (_propertySetters == null)
                {
                    _propertySetters = new Dictionary<PropertyInfo, Action<object, object>>();
                }
                else if (_propertySetters.TryGetValue(property, out setter))
                {
                    return setter;
                }

                ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
                ParameterExpression value = Expression.Parameter(typeof(object), "value");
                UnaryExpression instanceCast = Expression.Convert(instance, property.ReflectedType);
                // Converting object to a value type is an unboxing, so the column's runtime type
                // must match the property type. For example, an Int64 cell value for an Int32
                // property throws InvalidCastException when the delegate runs.
                UnaryExpression valueCast = Expression.Convert(value, property.PropertyType);
                setter = Expression.Lambda<Action<object, object>>(
                    Expression.Call(instanceCast, property.GetSetMethod(), valueCast),
                    new ParameterExpression[] { instance, value }).Compile();

                _propertySetters.Add(property, setter);
                return setter;
            }
        }

        public static T ToEntity<T>(this DataRow row) where T : new()
        {
            // Only public properties are read, and each one is matched by its name to a column
            // name.
            PropertyInfo[] pis = typeof(T).GetProperties();

            return ToEntity<T>(row, pis);
        }

        private static T ToEntity<T>(DataRow row, PropertyInfo[] pis) where T : new()
        {
            T entity = new T();

            for (int i = 0; i < pis.Length; i++)
            {
                PropertyInfo pi = pis[i];
                string colName = pi.Name;
                // Properties that have no matching column or no public setter are left as the
                // constructor set them.
                if (!string.IsNullOrEmpty(colName) && row.Table.Columns.Contains(colName) && pi.GetSetMethod() != null)
                {
                    object value = row[colName];
                    // Null and DBNull values are skipped, so the property keeps whatever value the
                    // parameterless constructor gave it.
                    if (value == null || value == DBNull.Value)
                    {
                        continue;
                    }

                    Action<object, object> setter = Setter(pi);
                    setter(entity, value);
                }
            }

            return entity;
        }

        public static List<T> ToEntityList<T>(this DataTable table) where T : new()
        {
            List<T> entities = new List<T>();
            // A null table or a table with no rows yields an empty list, not null. The property
            // array is read once and shared by every row.
            if (table != null && table.Rows.Count > 0)
            {
                PropertyInfo[] pis = typeof(T).GetProperties();

                foreach (DataRow row in table.Rows)
                {
                    entities.Add(ToEntity<T>(row, pis));
                }
            }

            return entities;
        }
    }
}
