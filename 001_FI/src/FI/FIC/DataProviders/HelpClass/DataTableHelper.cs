/*
 * Row-level helpers for DataTable filtering. Distinct and GetRepeatRows sort rows by one column
 * and walk them in order, comparing each value with a remembered earlier one through ColumnEqual.
 * Replace escapes text before it is embedded in a Select filter expression. Result tables come
 * from Clone, so they share the source schema but not its rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace FI.FIC.DataProviders.HelpClass
{
    public static class DataTableHelper
    {
        #region 实现Select Distinct

        /// <summary>
        /// 实现Select Distinct
        /// </summary>
        /// <param name="sourceTable">来源数据表</param>
        /// <param name="tableName">要返回的表名</param>
        /// <param name="fieldName">字段名</param>
        /// <returns></returns>
        public static DataTable Distinct(string tableName, DataTable sourceTable, string fieldName)
        {
            DataTable table = sourceTable.Clone();
            table.TableName = tableName;
            //去重数据
            object objLastValue = null;
            // An empty filter returns every row, sorted by fieldName, so equal values are adjacent
            // and only the first row of each run is copied.
            foreach (DataRow dr in sourceTable.Select("", fieldName))
            {
                // objLastValue is null only before the first row, because an empty cell reads as
                // DBNull.Value, not null.
                if (objLastValue == null || !(ColumnEqual(objLastValue, dr[fieldName])))
                {
                    objLastValue = dr[fieldName];
                    table.Rows.Add(dr.ItemArray);
                }
            }

            return table;
        }

        /// <summary>
        /// 获取表中重复的项
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DataTable GetRepeatRows(DataTable sourceTable, string fieldName)
        {
            var table = sourceTable.Clone();
            table.TableName = sourceTable.TableName;
            //获取表中重复的数据
            object objLastValue = null;
            // Each value is compared with the first row of its run, and every later row of that
            // run is copied. A value seen three times adds two rows, and a unique value adds none.
            var rows = sourceTable.Select("", fieldName);
            for (int i = 0; i < rows.Length; i++)
            {
                var dr = rows[i];
                if (i == 0)
                {
                    objLastValue = dr[fieldName];
                    continue;
                }
                if (ColumnEqual(objLastValue, dr[fieldName]))
                {
                    table.Rows.Add(dr.ItemArray);
                }
                else
                {
                    objLastValue = dr[fieldName];
                }
            }
            return table;
        }
        /// <summary>
        /// 实现Select Distinct,使用默认表名
        /// </summary>
        /// <param name="sourceTable">来源数据表</param>
        /// <param name="fieldName">对哪个列进行去重筛选</param>
        /// <returns></returns>
        public static DataTable Distinct(DataTable sourceTable, string fieldName)
        {
            return Distinct(sourceTable.TableName, sourceTable, fieldName);
        }
        /// <summary>
        /// 判断两个列的值或对象是否相等
        /// </summary>
        /// <param name="objectA">第一个值</param>
        /// <param name="objectB">第二个值</param>
        /// <returns>返回值，如果为true表示相等，反之不等</returns>
        private static bool ColumnEqual(object objectA, object objectB)
        {
            if (objectA == DBNull.Value && objectB == DBNull.Value) //  两个值都为NULL
                return true;
            if (objectA == DBNull.Value || objectB == DBNull.Value) //  只要有一个值为NULL（两个值不可能都为 NULL　否则不会进入此方法）
                return false;
            // Values match if Equals holds or their trimmed strings agree ignoring case, so " A"
            // and "a" count as the same value.
            return (objectA.Equals(objectB) || (objectA.ToString().Trim().Equals(objectB.ToString().Trim(), StringComparison.OrdinalIgnoreCase)));   //  两个对象比较
        }
        #endregion
        /// <summary>
        /// 替换特殊字符
        /// </summary>
        /// <param name="oldStr"></param>
        /// <returns></returns>
        public static string Replace(string oldStr)
        {
            if (string.IsNullOrEmpty(oldStr))
            {
                return "";
            }
            // Single quotes are doubled so the text stays inside a quoted filter literal, and
            // every other matched character is wrapped in square brackets. Inside the class, #-&
            // is a range that also covers $.
            var regexstr = @"[\[\+\\\|\(\)\^\*\""\]'%~#-&]";
            return Regex.Replace(oldStr, regexstr, match =>
            {
                if (match.Value == "'")
                {
                    return "''";
                }
                return string.Format("[{0}]", match.Value);
            });
        }
    }
}
