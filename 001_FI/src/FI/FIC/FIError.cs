/*
 * Builds FIException objects and lets a thread attach named string values to the next exception it
 * builds. Code sets values through Properties, which creates a store for the calling thread on
 * first use. The next Exception call on that thread copies every stored pair into the exception's
 * Data and then drops the store, so each set of values is used by exactly one exception. The
 * shorter overloads all pass through the three-argument form, with an empty message or a null
 * inner exception where none is given.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Zenlanix;

namespace FI.FIC
{
    /// <summary>
    /// Class FIProperties.
    /// </summary>
    public abstract class FIProperties
    {
        /// <summary>
        /// Gets or sets the <see cref="System.String"/> with the specified name.
        /// </summary>
        /// <value>The <see cref="System.String"/>.</value>
        /// <param name="name">The name.</param>
        /// <returns>System.String.</returns>
        public abstract string this[string name] { get; set; }
    }

    /// <summary>
    /// 异常封装工具类
    /// </summary>
    public class FIError
    {
        /// <summary>
        /// 当前线程级互斥属性集
        /// </summary>
        [ThreadStatic]
        private static FIPropertiesImpl _properties;

        /// <summary>
        /// 获取当前线程的互斥属性列表
        /// </summary>
        /// <value>The properties.</value>
        public static FIProperties Properties
        {
            // The field is ThreadStatic, so each thread gets its own store, and values set on one
            // thread never reach exceptions built on another.
            get { return _properties ?? (_properties = new FIPropertiesImpl()); }
        }

        /// <summary>
        /// 构造一个功能特定的异常
        /// </summary>
        /// <param name="errorcode">错误代码</param>
        /// <param name="ex">原始异常</param>
        /// <returns>Foresight.FIException.</returns>
        public static Zenlanix.FIException Exception(uint errorcode, Exception ex)
        {
            return Exception(errorcode, string.Empty, ex);
        }

        /// <summary>
        /// 构造一个功能特定的异常
        /// </summary>
        /// <param name="errorcode">错误代码</param>
        /// <returns>Foresight.FIException.</returns>
        public static Zenlanix.FIException Exception(uint errorcode)
        {
            return Exception(errorcode, string.Empty, null);
        }

        /// <summary>
        /// 构造一个功能特定的异常
        /// </summary>
        /// <param name="errorcode">错误代码</param>
        /// <param name="message">客户端错误信息</param>
        /// <returns>Foresight.FIException.</returns>
        public static Zenlanix.FIException Exception(uint errorcode, string message)
        {
            return Exception(errorcode, message, null);
        }

        /// <summary>
        /// 构造一个功能特定的异常
        /// </summary>
        /// <param name="errorcode">错误代码</param>
        /// <param name="message">客户端错误信息</param>
        /// <param name="ex">原始异常</param>
        /// <returns>Foresight.FIException.</returns>
        public static Zenlanix.FIException Exception(uint errorcode, string message, Exception ex)
        {
            Zenlanix.FIException e = new Zenlanix.FIException(errorcode, message, ex);
            // Nothing is copied when the thread has no store. After copying, the store is cleared,
            // so values set before one exception do not carry over into the next one on the same
            // thread.
            if (_properties != null)
            {
                InitErrorData(e);
                _properties = null;
            }

            return e;
        }

        private static void InitErrorData(Zenlanix.FIException err)
        {
            if (_properties._parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in _properties._parameters)
                {
                    // Keys arrive upper-cased: a value set under "name" appears in Data as "NAME".
                    err.Data.Add(pair.Key, pair.Value);
                }
            }
        }

        private class FIPropertiesImpl : FIProperties
        {
            internal Dictionary<string, string> _parameters;

            public override string this[string name]
            {
                get
                {
                    if (_parameters == null)
                    {
                        return null;
                    }

                    string result;
                    // Names are upper-cased on both read and write, so lookups ignore case:
                    // setting "Chart" and reading "CHART" give the same value. A null name throws
                    // as soon as any value is stored.
                    return _parameters.TryGetValue(name.ToUpper(), out result) ? result : null;
                }
                set
                {
                    // Assigning null removes the name rather than storing null. When the last
                    // entry goes, the dictionary is released, so InitErrorData sees null and
                    // copies nothing.
                    if (value == null)
                    {
                        if (_parameters != null)
                        {
                            if (_parameters.Remove(name.ToUpper()))
                            {
                                if (_parameters.Count == 0)
                                {
                                    _parameters = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (_parameters == null)
                        {
                            _parameters = new Dictionary<string, string>();
                        }

                        _parameters[name.ToUpper()] = value;
                    }
                }
            }
        }
    }
}
