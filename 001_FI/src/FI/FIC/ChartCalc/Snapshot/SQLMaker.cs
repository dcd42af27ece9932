using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Data;
using System.Text;

namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// Builds the SQL and parameter lists of the snapshot jobs.
    /// </summary>
    public static class SQLMaker
    {
        /// <summary>
        /// Values of one job log row in the order DataBaseOperator.WriteSnapshotLog binds them;
        /// nulls become DBNull.
        /// </summary>
        public static object[] JobLogBuildSqlParams(JobLog log)
        {
            return new object[]
            {
                (object)log.SnapshotID ?? DBNull.Value,
                (object)log.SnapshotName ?? DBNull.Value,
                (object)log.JobID ?? DBNull.Value,
                (object)log.JobName ?? DBNull.Value,
                (object)log.JobTime ?? DBNull.Value,
                (object)log.ActualTime ?? DBNull.Value,
                log.IsAutoExecute,
                log.Succed,
                (object)log.ErrorMsg ?? DBNull.Value,
            };
        }

        /// <summary>
        /// A create statement for a table with the columns of the given schema.
        /// </summary>
        public static string CreateTableBuildSqlStr(DataTable schema, string tableName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("create table [{0}](", DataBaseOperator.EscapeIdentifier(tableName)));
            for (int i = 0; i < schema.Columns.Count; i++)
            {
                sb.Append(FICUtility.GetColumn(schema.Columns[i]));
                sb.AppendLine(i == schema.Columns.Count - 1 ? "" : ",");
            }
            sb.AppendLine(")");
            return sb.ToString();
        }

        /// <summary>
        /// A query that returns no rows, only the columns of the table.
        /// </summary>
        public static string GetSqlOfTableSchema(string tableName)
        {
            return string.Format("select top 0 * from [{0}]", DataBaseOperator.EscapeIdentifier(tableName));
        }
    }
}
