using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 动态赋值类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DynamicHelper<T>
    {
        private Action<T, object> m_setter;
        private string m_mapping;

        /// <summary>
        /// 映射
        /// </summary>
        public string Mapping
        {
            get
            {
                return m_mapping;
            }
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="method"></param>
        /// <param name="mapping"></param>
        public DynamicHelper(string method, string mapping)
            : this(typeof(T).GetMethod(method), mapping)
        {
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="mi"></param>
        /// <param name="mapping"></param>
        public DynamicHelper(MethodInfo mi, string mapping)
        {
            m_mapping = mapping;

            // The compiled delegate takes the value as object and casts it to the setter's first
            // parameter type, so the value passed must be that exact type or a type that can be
            // cast to it.
            ParameterExpression instance = Expression.Parameter(typeof(T), "instance");
            ParameterExpression parameters = Expression.Parameter(typeof(object), "parameters");
            // mi must take at least one parameter; a property setter has exactly one.
            Type type = mi.GetParameters()[0].ParameterType;

            // convert the incoming object into the actual type expected
            UnaryExpression converted = Expression.Convert(parameters, type);
            // Compiling once here lets each later SetValue skip reflection; the cost is paid when
            // the helper is built.
            var setValue = Expression.Lambda<Action<T, object>>(
                  Expression.Call(
                       Expression.Convert(instance, mi.ReflectedType),
                       mi,
                       converted
                   ), instance, parameters);
            m_setter = setValue.Compile();
        }

        /// <summary>
        /// SetValue
        /// </summary>
        /// <param name="o"></param>
        /// <param name="val"></param>
        /// <param name="valuetype"></param>
        public void SetValue(T o, object val, Type valuetype)
        {
            // DBNull becomes the type's default for Int32, decimal, DateTime and Boolean; for any
            // other value type it becomes that type's default, and otherwise null.
            if (Convert.IsDBNull(val))
            {
                if (valuetype == typeof(Int32))
                {
                    val = 0;
                }
                else if (valuetype == typeof(decimal))
                {
                    val = 0m;
                }
                else if (valuetype == typeof(DateTime))
                {
                    val = default(DateTime);
                }
                else if (valuetype == typeof(Boolean))
                {
                    val = false;
                }
                else
                {
                    val = valuetype != null && valuetype.IsValueType ? Activator.CreateInstance(valuetype) : null;
                }
            }
            // A Guid is passed as its string, so the target property must accept a string when the
            // value is a Guid.
            m_setter(o, val is Guid ? val.ToString() : val);
        }
    }

    /// <summary>
    /// DynamicHelperCache<T>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DynamicHelperCache<T>
    {
        private object _mutex = new object();
        /// <summary>
        /// The outer key is always typeof(T), so each instance holds a single inner map keyed by
        /// property name.
        /// </summary>
        private Dictionary<Type, Dictionary<string, DynamicHelper<T>>> _cache =
            new Dictionary<Type, Dictionary<string, DynamicHelper<T>>>();

        /// <summary>
        ///TryGetHelper
        /// </summary>
        /// <param name="property"></param>
        /// <param name="helper"></param>
        /// <returns></returns>
        public bool TryGetHelper(string property, out DynamicHelper<T> helper)
        {
            Type type = typeof(T);
            Dictionary<string, DynamicHelper<T>> helpers;
            // This read takes the same lock as GetHelper, so it never runs during a write.
            lock (_mutex)
            {
                if (_cache.TryGetValue(type, out helpers))
                {
                    return helpers.TryGetValue(property, out helper);
                }

                helper = null;
                return false;
            }
        }

        /// <summary>
        /// GetHelper
        /// </summary>
        /// <param name="property"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public DynamicHelper<T> GetHelper(string property, string mapping)
        {
            DynamicHelper<T> helper = null;
            Type type = typeof(T);
            lock (_mutex)
            {
                if (!_cache.ContainsKey(type))
                {
                    _cache[type] = new Dictionary<string, DynamicHelper<T>>();
                }
                // A new helper is compiled on every call and replaces any cached one; callers
                // should try TryGetHelper first.
                helper = new DynamicHelper<T>("set_" + property, mapping);
                _cache[type][property] = helper;

                return helper;
            }
        }
    }
}
