/*
 * Unpivots rows from another data table provider and turns filter trees into SQL condition text.
 * The constructor creates the source provider from the transformation's selected table IID. It
 * builds one schema from the configured transformation columns plus every source column that no
 * transformation row reads. LoadDataTable passes parameters to the source and streams its rows
 * through a DbDataReader or a loaded DataTable. TransforRow expands each source row into one
 * output row per transformation row. SQLFilterConvertor walks an FDataTableProviderFilter tree
 * recursively and returns a parenthesised condition string, or "(1=0)" when a value cannot be
 * rendered.
 */
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider.DailySales;
using FI.FIC.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Builds its rows by reading a source provider and expanding each source row into one row per
    /// configured transformation row, keeping the untouched source columns as grouping values.
    /// </summary>
    internal sealed class TransformationDataTableProvider : FDataTableProvider
    {
        /// <summary>
        /// Created in the constructor and owned by this instance; Dispose disposes it and sets it
        /// to null.
        /// </summary>
        private FDataTableProvider SourceProvider;
        /// <summary>
        /// Schema template built once in the constructor; each load clones it, so the structure is
        /// copied and no rows are shared between loads.
        /// </summary>
        private readonly DataTable SchemaTable;
        /// <summary>
        /// Adds two values, treating null or DBNull as zero, so Plus(null, 3) returns 3.
        /// </summary>
        private static decimal Plus(object v1, object v2)
        {
            decimal d1;
            if (v1 == null || Convert.IsDBNull(v1))
                d1 = 0;
            else
                d1 = Convert.ToDecimal(v1);

            decimal d2;
            if (v2 == null || Convert.IsDBNull(v2))
                d2 = 0;
            else
                d2 = Convert.ToDecimal(v2);

            return d1 + d2;
        }

        /// <summary>
        /// Maps a DBDataType to the matching CLR column type; any type not listed becomes a string
        /// column.
        /// </summary>
        private static DataColumn CreateDataColumn(string colName, DBDataType dataType)
        {
            DataColumn column = new DataColumn() { ColumnName = colName };
            switch (dataType)
            {
                case DBDataType.Boolean:
                    column.DataType = typeof(bool);
                    break;
                case DBDataType.DateTime:
                    column.DataType = typeof(DateTime);
                    break;
                case DBDataType.Decimal:
                    column.DataType = typeof(decimal);
                    break;
                case DBDataType.Int32:
                    column.DataType = typeof(int);
                    break;
                case DBDataType.String:
                    column.DataType = typeof(string);
                    break;
                case DBDataType.Guid:
                    column.DataType = typeof(Guid);
                    break;
                default:
                    column.DataType = typeof(string);
                    break;
            }
            return column;
        }

        /// <summary>
        /// Source columns that no transformation row reads; they are copied unchanged into every
        /// expanded row.
        /// </summary>
        private readonly List<string> FieldsToGroup = new List<string>();
        /// <summary>
        /// Source columns that some transformation row reads as its OriginalFieldName; these are
        /// not added to the output schema.
        /// </summary>
        private readonly List<string> FieldsNeedTransfor = new List<string>();
        /// <summary>
        /// Set at the start of each load; when empty, both IsValid overrides accept every row
        /// without calling the base check.
        /// </summary>
        private string FilterConditionSQLString = "";
        /// <summary>
        /// Column order in the schema is fixed here: order index, primary column, the
        /// transformation columns, then the kept source columns in source order.
        /// </summary>
        internal TransformationDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt, Guid userid) : base(dt, userid)
        {
            SourceProvider = FDataTableProvider.Create(new Guid(dt.TransformationTable.SelectedDataTableIID), userid);

            SchemaTable = new DataTable();
            SchemaTable.Columns.Add(DTStructure.TransformationTable.OrderIndexColumnName, typeof(int));
            SchemaTable.Columns.Add(DTStructure.TransformationTable.PrimaryColumnName, typeof(string));
            foreach (var col in DTStructure.TransformationTable.TransformationColumns)
            {
                SchemaTable.Columns.Add(CreateDataColumn(col.ColumnName, col.DataType));
            }

            // A source column is kept as a grouping column only when no transformation row names
            // it as OriginalFieldName; the name match ignores case.
            foreach (var col in SourceProvider.GetSchemaTable())
            {
                bool isNeedtransfor = true;
                if (DTStructure.TransformationTable.TransformationRows.Any(row => string.Compare(col.ColumnName, row.OriginalFieldName, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    isNeedtransfor = false;
                    FieldsNeedTransfor.Add(col.ColumnName);
                }
                if (isNeedtransfor)
                {
                    SchemaTable.Columns.Add(col.ColumnName, (col.DataType));
                    FieldsToGroup.Add(col.ColumnName);
                }
            }
        }

        /// <summary>
        /// The filter string must be computed before any row is expanded, because IsValid reads it
        /// for every new row.
        /// </summary>
        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            FilterConditionSQLString = GetFilterConditionSQLString(FilterConditionType.Both);
            // Copies each parameter value to the source provider's parameter with the same ID, so
            // the source loads with the same arguments.
            foreach(FParameter p in this.Parameters)
            {
                this.SourceProvider[p.ID].Value = p.Value;
            }
            // Chooses streaming through a reader when the source supports it; otherwise the whole
            // source table is loaded first.
            if (SourceProvider.CanGetDataFromDataReader())
                return GetTransferTableByDataReader();
            else
                return GetTransferTableByDataTable();
        }

        /// <summary>
        /// Loads the full source table, then expands rows until the row limit is reached.
        /// </summary>
        private DataTable GetTransferTableByDataTable()
        {
            // A MaxRecordsToLoad of zero or less means no limit.
            int rowCount = (MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad);
            DataTableResult src = null;
            // Each of the four provider types listed below gets a fresh LoadDataOtherArgs with
            // empty filter, field and pivot lists. The login user ID is set only when UserManager
            // finds the user.
            if (SourceProvider is ExtendedDataTableProvider)
            {
                (SourceProvider as ExtendedDataTableProvider).OtherArgs = new LoadDataOtherArgs();
                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    (SourceProvider as ExtendedDataTableProvider).OtherArgs.LoginUserID = user.UserID;
                }
                (SourceProvider as ExtendedDataTableProvider).OtherArgs.FixedFilter = new List<ChartFilter>();
                (SourceProvider as ExtendedDataTableProvider).OtherArgs.UsedFields = new List<string>();
                (SourceProvider as ExtendedDataTableProvider).OtherArgs.Pivots = new List<FI.FIC.Contracts.DataObjects.BLObject.ChartPivotStructure>();
                (SourceProvider as ExtendedDataTableProvider).OtherArgs.DTFilter = new List<ChartFilter>();
            }
            if (SourceProvider is FIFRSDataTableProvider)
            {
                (SourceProvider as FIFRSDataTableProvider).OtherArgs = new LoadDataOtherArgs();
                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    (SourceProvider as FIFRSDataTableProvider).OtherArgs.LoginUserID = user.UserID;
                }
                (SourceProvider as FIFRSDataTableProvider).OtherArgs.FixedFilter = new List<ChartFilter>();
                (SourceProvider as FIFRSDataTableProvider).OtherArgs.UsedFields = new List<string>();
                (SourceProvider as FIFRSDataTableProvider).OtherArgs.Pivots = new List<FI.FIC.Contracts.DataObjects.BLObject.ChartPivotStructure>();
                (SourceProvider as FIFRSDataTableProvider).OtherArgs.DTFilter = new List<ChartFilter>();
            }
            if (SourceProvider is FRPTDataTableProvider)
            {
                (SourceProvider as FRPTDataTableProvider).OtherArgs = new LoadDataOtherArgs();
                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    (SourceProvider as FRPTDataTableProvider).OtherArgs.LoginUserID = user.UserID;
                }
                (SourceProvider as FRPTDataTableProvider).OtherArgs.FixedFilter = new List<ChartFilter>();
                (SourceProvider as FRPTDataTableProvider).OtherArgs.UsedFields = new List<string>();
                (SourceProvider as FRPTDataTableProvider).OtherArgs.Pivots = new List<FI.FIC.Contracts.DataObjects.BLObject.ChartPivotStructure>();
                (SourceProvider as FRPTDataTableProvider).OtherArgs.DTFilter = new List<ChartFilter>();
            }
            if (SourceProvider is DailySalesDataTableProvider)
            {
                (SourceProvider as DailySalesDataTableProvider).OtherArgs = new LoadDataOtherArgs();
                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    (SourceProvider as DailySalesDataTableProvider).OtherArgs.LoginUserID = user.UserID;
                }
                (SourceProvider as DailySalesDataTableProvider).OtherArgs.FixedFilter = new List<ChartFilter>();
                (SourceProvider as DailySalesDataTableProvider).OtherArgs.UsedFields = new List<string>();
                (SourceProvider as DailySalesDataTableProvider).OtherArgs.Pivots = new List<FI.FIC.Contracts.DataObjects.BLObject.ChartPivotStructure>();
                (SourceProvider as DailySalesDataTableProvider).OtherArgs.DTFilter = new List<ChartFilter>();
            }
            // Loads the source data and keeps its refresh time for the step below.
            src = SourceProvider.LoadData(true, -1, false);

            // Only extended sources pass on their refresh time; it is converted to UTC when the
            // embedded table is an Excel table.
            if (SourceProvider is ExtendedDataTableProvider)
            {
                //如果是Excel则转化UTC
                bool isExcel = SourceProvider.DTStructure.EmbedDataTable != null && FICUtility.IsExcelExtendDataTable(SourceProvider.DTStructure.EmbedDataTable.IID);
                SourceRefreshTime = isExcel ? src.RefreshTime.ToUniversalTime() : src.RefreshTime;
            }
            // The limit is checked after a whole source row is expanded. With MaxRecordsToLoad 10
            // and 3 transformation rows whose rows all pass, the loop stops after the 4th source
            // row, leaving 12 rows.
            DataTable dest = SchemaTable.Clone();
            foreach (DataRow dr in src.Data.Rows)
            {
                TransforRow(dr, dest);
                if (dest.Rows.Count >= rowCount)
                    break;
            }

            return dest;
        }

        /// <summary>
        /// Streaming version of the load: rows are expanded as they are read, and the using block
        /// disposes the reader even when the limit stops the loop early.
        /// </summary>
        private DataTable GetTransferTableByDataReader()
        {
            int rowCount = (MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad);
            DataTable dest = SchemaTable.Clone();
            using (DbDataReader rd = SourceProvider.LoadDataFromDataReader())
            {
                while (rd.Read())
                {
                    TransforRow(rd, dest);
                    if (dest.Rows.Count >= rowCount)
                        break;
                }
            }
            return dest;
        }

        /// <summary>
        /// Reports the unpivoted schema built in the constructor, not the source schema.
        /// </summary>
        public override List<FICDataColumn> GetSchemaTable()
        {
            return FICUtility.ColumnsConvertToFICDataColumns(SchemaTable);
        }

        /// <summary>
        /// Expands every row of a given table into dest, applying the same row limit as the load
        /// methods.
        /// </summary>
        private void TransforDataTable(DataTable src, DataTable dest)
        {
            int rowCount = (MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad);
            foreach (DataRow dr in src.Rows)
            {
                TransforRow(dr, dest);
                if (dest.Rows.Count >= rowCount)
                    break;
            }
        }

        /// <summary>
        /// For source {Region=East, Q1=5, Q2=7} and transformation rows (Q1, RowValue "Q1", column
        /// Amount) and (Q2, "Q2", Amount), this adds (0, "Q1", Amount=5, East) and (1, "Q2",
        /// Amount=7, East).
        /// </summary>
        private void TransforRow(DataRow src, DataTable dest)
        {
            // The order index restarts at 0 for each source row, so it gives the position of the
            // transformation row within that group.
            int orderIndex = 0;
            foreach (var info in DTStructure.TransformationTable.TransformationRows)
            {
                DataRow nr = dest.NewRow();

                nr[DTStructure.TransformationTable.PrimaryColumnName] = info.RowValue;
                // Only the column named by this transformation row receives a value; the other
                // transformation columns stay DBNull in this row.
                nr[info.ColumnName] = src[info.OriginalFieldName];
                nr[DTStructure.TransformationTable.OrderIndexColumnName] = orderIndex++;
                foreach (var filed in FieldsToGroup)
                {
                    nr[filed] = src[filed];
                }

                // Each expanded row is filtered on its own, so a source row may add anything from
                // none to all of its expanded rows.
                if (IsValid(nr))
                    dest.Rows.Add(nr);
            }
        }

        /// <summary>
        /// Same as the DataRow overload but reads fields from the current reader record; field
        /// names are looked up by name on each access.
        /// </summary>
        private void TransforRow(DbDataReader rd, DataTable dest)
        {
            int orderIndex = 0;
            foreach (var info in DTStructure.TransformationTable.TransformationRows)
            {
                DataRow nr = dest.NewRow();

                nr[DTStructure.TransformationTable.PrimaryColumnName] = info.RowValue;
                nr[info.ColumnName] = rd[info.OriginalFieldName];
                nr[DTStructure.TransformationTable.OrderIndexColumnName] = orderIndex++;
                foreach (var filed in FieldsToGroup)
                {
                    nr[filed] = rd[filed];
                }

                if (IsValid(nr))
                    dest.Rows.Add(nr);
            }
        }

        /// <summary>
        /// Skips the base filter check when there is no filter condition.
        /// </summary>
        protected override bool IsValid(DbDataReader rd)
        {
            if (string.IsNullOrEmpty(this.FilterConditionSQLString))
                return true;
            return base.IsValid(rd);
        }

        protected override bool IsValid(DataRow dr)
        {
            if (string.IsNullOrEmpty(this.FilterConditionSQLString))
                return true;
            return base.IsValid(dr);
        }


        /// <summary>
        /// Calls base cleanup first, then releases the source provider. Setting it to null makes a
        /// second Dispose call skip the source.
        /// </summary>
        protected override void Dispose(bool dispos)
        {
            base.Dispose(dispos);
            if (SourceProvider != null)
            {
                SourceProvider.Dispose();
                SourceProvider = null;
            }
        }
    }

    /// <summary>
    /// Renders an FDataTableProviderFilter tree as SQL condition text, quoting strings and
    /// formatting numbers and dates invariantly.
    /// </summary>
    internal class SQLFilterConvertor
    {
        /// <summary>
        /// A condition that matches nothing. Value converters also return it as a marker for a
        /// value that cannot be rendered, and callers compare against it.
        /// </summary>
        protected const string FALSE_CONDITION = "(1=0)";
        protected FDataTableProviderFilter Filter { get; private set; }
        public SQLFilterConvertor(FDataTableProviderFilter filter)
        {
            this.Filter = filter;
        }
        /// <summary>
        /// Returns an empty string when no filter was given, meaning no condition.
        /// </summary>
        public string ToSQLCondition()
        {
            if (this.Filter == null)
                return "";

            return this.GetFilterSQLCondition(this.Filter);
        }

        /// <summary>
        /// Joins two conditions with "and" or "or", dropping blank ones. ("a", "b", true) gives "a
        /// and b"; ("  ", "b", false) gives "b"; two blanks give "". When both are present they are
        /// joined without trimming.
        /// </summary>
        protected internal static string ConcatSQLCondition(string condition, string addcondition, bool isand)
        {
            string logic = isand ? " and " : " or ";
            if (condition.Trim() != "" && addcondition.Trim() != "")
            {
                return condition + logic + addcondition;
            }
            else if (condition.Trim() == "" && addcondition.Trim() == "")
            {
                return "";
            }
            else if (condition.Trim() != "")
            {
                return condition.Trim();
            }
            else
            {
                return addcondition.Trim();
            }
        }

        /// <summary>
        /// A node with no child items is a leaf condition. Otherwise its children are rendered
        /// recursively and joined with the node's logic, and blank results are skipped.
        /// </summary>
        private string GetFilterSQLCondition(FDataTableProviderFilter filter)
        {
            if (filter == null)
                return "";
            if (filter.Items.Count == 0)
            {
                return this.ConvertToSQLString(filter);
            }
            else
            {
                string str = "";
                int cnt = 0;
                foreach (FDataTableProviderFilter item in filter.Items)
                {
                    string itemString = GetFilterSQLCondition(item);
                    if (!string.IsNullOrEmpty(itemString))
                    {
                        str = ConcatSQLCondition(str, itemString, filter.IsAndLogical);
                        cnt++;
                    }
                }

                // Parentheses are added only when more than one child contributed. Children "(x =
                // 1)" and "(y = 2)" joined with or give "((x = 1) or (y = 2))"; a single child is
                // returned as it is.
                if (!string.IsNullOrEmpty(str) && cnt > 1)
                    str = string.Format("({0})", str);
                return str;
            }
        }

        /// <summary>
        /// A missing field name gives no condition at all. The reserved field name
        /// "[CannotAccessDTOrGlobalFilter]" forces the no-match condition.
        /// </summary>
        protected string ConvertToSQLString(FDataTableProviderFilter filter)
        {
            if (filter == null)
                return "";
            if (string.IsNullOrEmpty(filter.FieldName))
                return "";
            if (string.CompareOrdinal(filter.FieldName, "[CannotAccessDTOrGlobalFilter]") == 0)
                return SQLFilterConvertor.FALSE_CONDITION;
            switch (filter.Operator)
            {
                case FilterOperator.IsNull:
                    return string.Format("({0} is null)", filter.FieldName);
                case FilterOperator.IsNotNull:
                    return string.Format("({0} is not null)", filter.FieldName);
                case FilterOperator.In:
                    return ConvertToInSQLString(filter);
                case FilterOperator.Between:
                    return ConvertToBetweenSQLString(filter);
                default:
                    return ConvertToSingleOpertorSQLString(filter);
            }
        }

        /// <summary>
        /// Null values and values that cannot be rendered are dropped. For String values ["a",
        /// null, "O'Neil"] on field F this gives "(F in ('a','O''Neil'))"; if nothing is left, the
        /// no-match condition is returned.
        /// </summary>
        private string ConvertToInSQLString(FDataTableProviderFilter filter)
        {
            var fValue = filter.Values.Where(obj => obj != null).Select(obj => this.ConvertToFieldValueString(filter.DataType, obj)).Where(s => string.Compare(s, SQLFilterConvertor.FALSE_CONDITION, StringComparison.OrdinalIgnoreCase) != 0).ToList();
            if (fValue.Count == 0)
                return SQLFilterConvertor.FALSE_CONDITION;
            StringBuilder str = new StringBuilder();
            foreach (var s in fValue)
            {
                if (str.Length == 0)
                {
                    str.Append(s);
                }
                else
                {
                    str.Append(",");
                    str.Append(s);
                }
            }

            return string.Format("({0} in ({1}))", filter.FieldName, str.ToString());
        }
        /// <summary>
        /// Needs at least two non-null values and uses only the first two; if either cannot be
        /// rendered, the whole condition becomes the no-match condition.
        /// </summary>
        private string ConvertToBetweenSQLString(FDataTableProviderFilter filter)
        {
            if (filter.Values.Count < 2)
                return SQLFilterConvertor.FALSE_CONDITION;
            if (filter.Values[0] == null || filter.Values[1] == null)
                return SQLFilterConvertor.FALSE_CONDITION;
            string v1 = this.ConvertToFieldValueString(filter.DataType, filter.Values[0]);
            string v2 = this.ConvertToFieldValueString(filter.DataType, filter.Values[1]);
            if (string.Compare(v1, SQLFilterConvertor.FALSE_CONDITION, StringComparison.OrdinalIgnoreCase) == 0 || string.CompareOrdinal(v2, SQLFilterConvertor.FALSE_CONDITION) == 0)
                return SQLFilterConvertor.FALSE_CONDITION;
            return string.Format("({0} between {1} and {2})", filter.FieldName, v1, v2);
        }

        /// <summary>
        /// A null value or an unrenderable value yields the no-match condition. Otherwise the
        /// operator is mapped to its SQL symbol, giving for example "(Qty &gt;= 5)".
        /// </summary>
        private string ConvertToSingleOpertorSQLString(FDataTableProviderFilter filter)
        {
            if (filter.Value == null)
                return SQLFilterConvertor.FALSE_CONDITION;
            string v = this.ConvertToFieldValueString(filter.DataType, filter.Value);
            if (string.CompareOrdinal(v, SQLFilterConvertor.FALSE_CONDITION) == 0)
                return v;
            string str = "";
            switch (filter.Operator)
            {
                case FilterOperator.Equal:
                    str = "=";
                    break;
                case FilterOperator.GreaterThan:
                    str = ">";
                    break;
                case FilterOperator.LessThan:
                    str = "<";
                    break;
                case FilterOperator.NotEqual:
                    str = "<>";
                    break;
                case FilterOperator.EqualOrGreaterThan:
                    str = ">=";
                    break;
                case FilterOperator.EqualOrLesseThan:
                    str = "<=";
                    break;
            }
            return string.Format("({0} {1} {2})", filter.FieldName, str, v);
        }

        /// <summary>
        /// Guid, String and unknown types are quoted with single quotes doubled, so O'Neil becomes
        /// 'O''Neil'. Numbers are reparsed with the invariant culture, so 42 gives 42 and "abc"
        /// gives the no-match condition.
        /// </summary>
        private string ConvertToFieldValueString(DBDataType datatype, object v)
        {
            switch (datatype)
            {
                case DBDataType.Guid:
                case DBDataType.String:
                    if (v != null)
                        return string.Format("'{0}'", v.ToString().Replace("'", "''"));
                    return SQLFilterConvertor.FALSE_CONDITION;
                case DBDataType.Int32:
                case DBDataType.Decimal:
                    if (v != null)
                    {
                        decimal number;
                        if (decimal.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                            return number.ToString(CultureInfo.InvariantCulture);
                    }
                    return SQLFilterConvertor.FALSE_CONDITION;
                case DBDataType.DateTime:
                    return this.ConvertToDateValueString(v);
                case DBDataType.Boolean:
                    return this.ConvertToBoolValueString(v);
                default:
                    if (v != null)
                        return string.Format("'{0}'", v.ToString().Replace("'", "''"));
                    return SQLFilterConvertor.FALSE_CONDITION;
            }
        }

        /// <summary>
        /// Virtual so derived converters can change the date literal. The default quotes the value
        /// as yyyy-MM-dd HH:mm:ss.fff and returns the no-match condition when Convert.ToDateTime
        /// throws.
        /// </summary>
        protected virtual string ConvertToDateValueString(object v)
        {

            try
            {

                DateTime dt = Convert.ToDateTime(v);
                return string.Format("'{0}'", dt.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            catch
            {
                return SQLFilterConvertor.FALSE_CONDITION;
            }
        }

        /// <summary>
        /// Compares the value's text ignoring case: "true", "yes" and "1" become 1, and anything
        /// else becomes 0. A bool true, whose text is "True", therefore gives 1.
        /// </summary>
        private string ConvertToBoolValueString(object v)
        {
            string s = v.ToString();
            if (string.Compare("true", s, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare("yes", s, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare("1", s, StringComparison.OrdinalIgnoreCase) == 0)
                return "1";
            return "0";
        }

    }

}
