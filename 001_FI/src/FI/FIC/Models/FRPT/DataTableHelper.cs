/*
 * Filters DataTable rows by the value of one column, either keeping one row per distinct value or
 * keeping only the rows whose value repeats. Each method first sorts the rows ascending on that
 * column with Select, so equal values sit next to each other. It then walks the sorted rows once,
 * comparing each value with the last one kept by means of ColumnEqual. Each result is a new table
 * with the source schema and copies of the chosen rows' values, and the source table is not
 * changed.
 */
using System;
using System.Data;
using System.Linq;

namespace FI.FIC.Models.FRPT
{
    public class DataTableHelper
    {
        /// <summary>
        /// Distinct 获取进行Distinct后的表，
        /// 主要调用AsEnumerable().Distinct()方法在.Net4的环境内就不可用了，故进行了改造
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="sourceTable">原数据表</param>
        /// <param name="fieldName">需要Distinct的字段名</param>
        /// <returns></returns>
        public static DataTable Distinct(string tableName, DataTable sourceTable, string fieldName)
        {
            // Clone copies the schema but none of the rows.
            DataTable distinctTable = sourceTable.Clone();
            distinctTable.TableName = tableName;

            object objectLast = null;
            //根据指定字段进行排序（升序）
            foreach (DataRow dataRow in sourceTable.Select("", fieldName))                 //对字段名进行排序
            {
                //对全部字段值进行比较
                if (!(objectLast != null && ColumnEqual(objectLast, dataRow[fieldName])))  //字段进行Distinct
                {
                    objectLast = dataRow[fieldName];
                    // ItemArray copies every column, so the row kept for each value is the first
                    // one in sort order, together with all of its other columns.
                    distinctTable.Rows.Add(dataRow.ItemArray);
                }
            }

            return distinctTable;
        }

        /// <summary>
        /// 仅获取重复值
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DataTable GetRepeatRows(DataTable sourceTable, string fieldName)
        {
            DataTable distinctTable = sourceTable.Clone();
            distinctTable.TableName = sourceTable.TableName;

            object objectLast = null;
            // For example, sorted values A, A, A, B give the second and third A rows. The first
            // row of each group only sets objectLast and is never copied, so a value that occurs
            // once adds nothing.
            DataRow[] drs = sourceTable.Select("", fieldName);
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dataRow = drs[i];
                //根据指定字段进行排序（升序）     
                if (i == 0)
                {
                    objectLast = dataRow[fieldName];
                }
                //对全部字段值进行比较
                else
                {
                    if (!(objectLast != null && ColumnEqual(objectLast, dataRow[fieldName])))  //字段进行Distinct
                    {
                        // A value that differs from the previous one starts a new group, and that
                        // row is not copied.
                        objectLast = dataRow[fieldName];
                    }
                    else
                    {
                        distinctTable.Rows.Add(dataRow.ItemArray);
                    }
                }
            }

            return distinctTable;
        }

        /// <summary>
        /// Distinct 获取进行Distinct后的表，
        /// 主要调用AsEnumerable().Distinct()方法在.Net4的环境内就不可用了，故进行了改造
        /// </summary>
        /// <param name="sourceTable">原数据表</param>
        /// <param name="fieldName">需要Distinct的字段名</param>
        /// <returns></returns>
        public static DataTable Distinct(DataTable sourceTable, string fieldName)
        {
            // Works the same as the overload above, except the result keeps the table name that
            // Clone copied from the source.
            DataTable distinctTable = sourceTable.Clone();

            object objectLast = null;
            //根据指定字段进行排序（升序）
            foreach (DataRow dataRow in sourceTable.Select("", fieldName))                 //对字段名进行排序
            {
                //对全部字段值进行比较
                if (!(objectLast != null && ColumnEqual(objectLast, dataRow[fieldName])))  //字段进行Distinct
                {
                    objectLast = dataRow[fieldName];
                    distinctTable.Rows.Add(dataRow.ItemArray);
                }
            }

            return distinctTable;
        }

        private static bool ColumnEqual(object objectA, object objectB)
        {
            //Compares two values to see if they are equal Also compares DATANULL.VALUE
            if (objectA == DBNull.Value && objectB == DBNull.Value)
            {
                return true;
            }
            else if (objectA == DBNull.Value || objectB == DBNull.Value)
            {
                return false; // one is DBNull.VALUE but not both
            }
            else // both are not DBNull.VALUE
            {
                // Values that are not Equals still match when their trimmed strings agree ignoring
                // case. So "abc " matches "ABC", and the int 1 matches the string "1".
                return objectA.Equals(objectB) || objectA.ToString().Trim().Equals(objectB.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
