/*
 * Keeps a process-wide cache of named global variables loaded from the GlobalVariable table. It
 * also provides helpers that turn raw field values into strings, ints or decimals, with null and
 * DBNull mapped to empty or zero. Each row's value comes either from running its own SQL against
 * the data connection it names or from its stored default. The static constructor fills the cache
 * once; Items hands out a copy and reloads after the day rolls over, and ReLoadGlobalVariable
 * clears and refills the cache on demand. Every touch of the shared dictionary goes through
 * SycObj, so a reload and a copy never overlap.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class DTGlobalVariable : ManagerBase
    {
        #region  Static - 
        private static readonly object SycObj = new object();
        private static readonly Dictionary<string, string> Varibles = new Dictionary<string, string>();

        //最后加载的时间
        private static DateTime LastUpdateTime;
        #endregion

        internal static string GetFieldStringValue(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return string.Empty;
            }
            else
            {
                return obj.ToString();
            }

        }


        /// <summary>
        /// Any value Convert.ToInt32 cannot handle, such as the string "abc", returns 0, the same
        /// as null or DBNull, so callers cannot tell a bad value from a missing one.
        /// </summary>
        internal static int GetFieldIntValue(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return 0;
            }
            else
            {
                try
                {
                    return Convert.ToInt32(obj);
                }
                catch (Exception)
                {
                    return 0;
                }
            }

        }

        internal static decimal GetFieldDecimalValue(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return decimal.Zero;
            }
            else
            {
                try
                {
                    return Convert.ToDecimal(obj);
                }
                catch (Exception)
                {
                    return decimal.Zero;
                }
            }

        }
        #region Cache Function
        private static void LoadVariableTable()
        {
            // An error from this query is not caught here and reaches the caller; only
            // per-variable value loading is caught below.
            DataTable tb = ManagerBase.FICDbAccess.GetDataTableBySQL(
                "select Name,SqlStatement,DCIID,DefaultValue from GlobalVariable order by Name");
            foreach (DataRow r in tb.Rows)
            {
                string key = r["Name"].ToString();

                //加载数据:SqlStatement不为空;DCIID不为空
                if ((!Convert.IsDBNull(r["SqlStatement"])) && (r["SqlStatement"] != null) &&
                    (!Convert.IsDBNull(r["DCIID"])) && (r["DCIID"] != null) && (r["DCIID"].ToString() != Guid.Empty.ToString()))
                {
                    string sql = r["SqlStatement"].ToString();
                    Guid dicid = new Guid(r["DCIID"].ToString());
                    // A variable whose query fails still goes into the cache with an empty string.
                    // This includes a variable on an OLE connection, which LoadVariableValue
                    // rejects.
                    try
                    {
                        string value = LoadVariableValue(sql, dicid.ToString());
                        Varibles.Add(key, value);
                    }
                    catch
                    {
                        Varibles.Add(key, "");
                    }
                }
                //使用默认值
                else
                {
                    string value = GetFieldStringValue(r["DefaultValue"]);
                    Varibles.Add(key, value);
                }
            }

            // This is set only after all rows are added, and Items compares against it to decide
            // when to reload.
            LastUpdateTime = DateTime.Now;
        }

        private static string LoadVariableValue(string sql, string dciid)
        {
            FI.FIC.Contracts.DataObjects.BaseObject.FDataConnection dconnect =
                FI.FIC.Models.DataConnectionManager.GetDataConnecionStructrue(dciid.ToString(), false);

            // A decryption failure is ignored, and the connection is used as stored.
            try
            {
                FI.FIC.Models.DataTableSecurity.DecryptDataConnection(dconnect);//解密
            }
            catch
            {
            }
            IFIDbAccess dbAccess;
            // Unrecognised connection types fall back to FISqlConnection, the same as SQL.
            switch (dconnect.ConnectionType)
            {
                case DataConnectionType.SQL:
                    dbAccess = new FISqlConnection(dconnect.ConnectionString); break;
                case DataConnectionType.OLE:
                    throw new NotSupportedException();
                case DataConnectionType.ODBC:
                    dbAccess = new FIOdbcConnection(dconnect.ConnectionString); 
                    break;
                default:
                    dbAccess = new FISqlConnection(dconnect.ConnectionString);
                    break;
            }
            // A null or DBNull result becomes an empty string through GetFieldStringValue.
            return GetFieldStringValue(dbAccess.GetRC1BySQL(sql));
        }
        #endregion

        static DTGlobalVariable()
        {
            lock (SycObj)
            {
                if (Varibles.Count == 0)
                {
                    // If loading fails here, the cache stays empty and LastUpdateTime keeps
                    // DateTime.MinValue, so the next Items read finds the day check true and tries
                    // the load again.
                    try
                    {
                        LoadVariableTable();
                    }
                    catch
                    {//没建库就打开管理器会报错						
                    }
                }
            }
        }


        #region 接口 - 取得全局变量


        public static Dictionary<string, string> Items
        {
            // The reload fires once now is past midnight following the last load: after a load at
            // 15:00 one day, the first read after 00:00 the next day reloads, and reads before
            // then return the cached copy.
            get
            {
                // 1.每天首次使用系统都实时更新(凌晨12点以后首次使用)
                if ((LastUpdateTime - DateTime.Now).TotalDays >= 1 || DateTime.Now >
                    DateTime.Parse(LastUpdateTime.AddDays(1).ToShortDateString() + " 00:00:00"))
                {
                    // The date check runs outside the lock, so concurrent readers can each trigger
                    // a reload; callers receive a copy taken under the lock.
                    ReLoadGlobalVariable();
                }
                lock (SycObj)
                {
                    return new Dictionary<string, string>(Varibles);
                }
            }
        }

        /// <summary>
        /// 手工更新
        /// </summary>
        public static void ReLoadGlobalVariable()
        {
            lock (SycObj)
            {
                // Clear and load run under one lock, so Items never copies a half-built
                // dictionary; if loading throws, the exception reaches the caller and the cache
                // keeps whatever rows were added before the failure.
                Varibles.Clear();
                LoadVariableTable();
            }
        }

        #endregion
    }
}
