/*
 * Resolves pivot member values into concrete values or filter literals, where a value may contain
 * the system parameters @first, @last or @all. PivotFieldFilterCreator.GetPivotFieldCreator walks
 * the configured values in CurrentValue and sends each one through PivotValueCommon.GetFieldValue.
 * That method uses IsSystemParameter to spot a parameter and resolves it with GetSysparameterValue
 * and the PivotProcess lookups on the member table AllValues. The resolved list lands in
 * FinallyValue, where null stands for every member, while SelectValue keeps one entry for each
 * configured value. GetSinglePivotValue separately turns one value into a typed literal for a
 * filter expression.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.DataProviders.DataSource
{
    /// <summary>
    /// Static lookups of the first or last member in a member table; every method here reads the
    /// value from column 0.
    /// </summary>
    internal class PivotProcess
    {
        /// <summary>
        /// 根据系统参数获取实际的值。
        /// </summary>
        /// <param name="pivotPara">维度成员参数</param>
        /// <param name="pivotValues">维度成员的所有值</param>
        /// <returns></returns>
        public static string GetPivotValue(string pivotPara, DataTable pivotValues)
        {
            // The input comes back unchanged unless it is exactly @first or @last in any letter
            // case, with no trimming, and the table has at least one column and one row. For
            // example, "@LAST" over a three-row table yields row 2, column 0 as a string, while
            // "@last" over an empty table yields "@last" itself.
            string value = pivotPara;
            if (!string.IsNullOrEmpty(pivotPara) && pivotValues != null)
            {
                if (pivotPara.ToLower().Equals("@first",StringComparison.OrdinalIgnoreCase))
                {
                    if (pivotValues.Columns.Count > 0 && pivotValues.Rows.Count > 0)
                        value = pivotValues.Rows[0][0].ToString();
                }
                else if (pivotPara.ToLower().Equals("@last",StringComparison.OrdinalIgnoreCase))
                {
                    if (pivotValues.Columns.Count > 0 && pivotValues.Rows.Count > 0)
                        value = pivotValues.Rows[pivotValues.Rows.Count - 1][0].ToString();
                }
            }
            return value;
        }

        public static string GetFirstPivotValue(DataTable pivotValues)
        {
            string result = null;
            if (pivotValues != null)
            {
                // The row filter keeps only rows whose PID is null or empty, so the table needs a
                // PID column for this filter expression.
                DataView tView = new DataView(pivotValues, "PID is null or PID=''", "", DataViewRowState.CurrentRows);
                // The column check guards the [0] access; null comes back when the table is null
                // or no row passes the filter.
                if (pivotValues.Columns.Count > 0 && tView.Count > 0)
                {
                    result = tView[0][0].ToString();
                }
            }
            return result;
        }
        public static string GetLastPivotValue(DataTable pivotValues)
        {
            string result = null;
            if (pivotValues != null)
            {
                DataView tView = new DataView(pivotValues, "PID is null or PID=''", "", DataViewRowState.CurrentRows);
                // Uses the same filter as GetFirstPivotValue but takes the last filtered row, so
                // with filtered rows X, Y, Z the result is Z.
                if (pivotValues.Columns.Count > 0 && tView.Count > 0)
                    result = tView[tView.Count - 1][0].ToString();
            }
            return result;
        }
    }

    internal class PivotFieldBase
    {
        /// <summary>
        /// 维度成员字段名。
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 数据分析控件上配置的维度成员值。
        /// <remarks>维度成员值可能包含系统参数，例如：@first等。</remarks>
        /// </summary>
        public List<string> CurrentValue { get; set; }

        /// <summary>
        /// 最后创建的维度成员过滤数据。
        /// </summary>
        public List<string> SelectValue { get; set; }
    }

    /// <summary>
    /// Builds the final member filter for one pivot field. Callers set CurrentValue, AllValues and
    /// PivotStructure before calling GetPivotFieldCreator, which fills SelectValue and FinallyValue
    /// and returns this same instance.
    /// </summary>
    internal class PivotFieldFilterCreator : PivotFieldBase
    {
        /// <summary>
        /// 获取或设置维度成员的所有成员值数据
        /// </summary>
        public DataTable AllValues { get; set; }

        /// <summary>
        /// 最后创建的维度成员过滤数据
        /// </summary>
		public List<string> FinallyValue { get; set; }

        /// <summary>
        /// 获取或设置维度结构信息
        /// </summary>
		public ChartPivotStructure PivotStructure { get; set; }

        /// <summary>
        /// 获取或设置维度成员的数据类型
        /// </summary>
		public Contracts.DataObjects.Enumeration.DBDataType PivotCusDataType { get; set; }

        /// <summary>
        /// 配置方式。
        /// </summary>
		public EOptionMode OptionMode { get; set; }

        /// <summary>
        /// 数据分析控件ID。
        /// </summary>
		public Guid PluginIID { get; set; }

        /// <summary>
        /// 根据配置的维度成员值生成最终的过滤数据。
        /// </summary>
        /// <returns></returns>
        public PivotFieldFilterCreator GetPivotFieldCreator()
        {
            //SelectValue实际上是对userValue解析后的值。
            List<string> result = null;
            // SelectValue starts as a copy of CurrentValue, so entries that resolve to null, or
            // that come after an @all, keep their configured text.
            SelectValue = new List<string>();
            foreach (var item in CurrentValue)
            {
                SelectValue.Add(item);
            }

            for (int i = 0; i < CurrentValue.Count; i++)
            {
                string userValue = CurrentValue[i];
                //根据用户选择维度成员的值获取最终值。
                string value = PivotValueCommon.GetFieldValue(userValue, AllValues, ((ChartPivot)PivotStructure).NotShowALL);

                // Null here can come only from a parameter that resolved to nothing: either @all,
                // which GetSysparameterValue never resolves, or @first/@last when no member passes
                // the PID filter.
                if (value == null)
                {
                    //这里是因为维度成员中可以选择@ALL，选了@ALL就代表这个维度选择所有成员。
                    if (string.Compare(userValue.Trim(), "@all",StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // @all throws away whatever was collected and stops the loop, so
                        // FinallyValue ends null. For example, ["A", "@all"] with NotShowALL 0
                        // first adds A and then resets the result.
                        result = null;
                        break;
                    }
                    else
                        continue;
                }

                // The list is created lazily, so FinallyValue is also null when CurrentValue is
                // empty or every entry resolved to null without an @all.
                if (result == null)//把配置时设置的值赋成公共变量
                    result = new List<string>();

                result.Add(value);
                // Example: CurrentValue ["@first", "A", "@last"] with filtered members X, Y, Z
                // gives FinallyValue and SelectValue both equal to [X, A, Z].
                SelectValue[i] = value;
            }

            FinallyValue = result;
            return this;
        }
    }

    /// <summary>
    /// 数据分析控件维度成员值处理公共类。
    /// </summary>
    public static class PivotValueCommon
    {
        /// <summary>
        /// 根据传过来的值进行转换。
        /// </summary>
        public static string GetFieldValue(string currentValue, DataTable valuesTable, int NotShowALL)
        {
            // Plain input passes through untrimmed, while a recognised parameter is trimmed before
            // lookup, so " @first " still resolves; @all yields null.
            string result = currentValue;
            string compareValue = currentValue;
            if (IsSystemParameter(NotShowALL, compareValue))
            {
                result = GetSysparameterValue(compareValue.Trim(), valuesTable);
            }
            return result;
        }
        /// <summary>
        /// 判断是否使用系统参数。
        /// </summary>
        public static bool IsSystemParameter(int NotShowALL, string compareValue)
        {
            bool result = false;

            string trimValue = compareValue.Trim();

            //如果不显示All 就只检查 FIRST和Last
            if (NotShowALL == 1)
            {
                // Matching ignores case and surrounding blanks. With NotShowALL equal to 1 only
                // @first and @last count; any other NotShowALL value also accepts @all.
                if (string.Compare("@first", trimValue,StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare("@last", trimValue,StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = true;
                }
            }
            else//检查全部参数
            {
                if (string.Compare("@all", trimValue,StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare("@first", trimValue,StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare("@last", trimValue,StringComparison.OrdinalIgnoreCase) == 0
                    )
                {
                    result = true;
                }
            }

            return result;
        }
        /// <summary>
        /// 获取系统参数的值。
        /// </summary>
        public static string GetSysparameterValue(string parameter, DataTable valuesTable)
        {
            string value = null;

            // The parameter is expected to be trimmed already; anything other than @first or
            // @last, @all included, returns null.
            if (parameter.ToLower().Equals("@first",StringComparison.OrdinalIgnoreCase))
            {
                value = PivotProcess.GetFirstPivotValue(valuesTable);
            }
            else if (parameter.ToLower().Equals("@last",StringComparison.OrdinalIgnoreCase))
            {
                value = PivotProcess.GetLastPivotValue(valuesTable);
            }
            return value;
        }

        /// <summary>
        /// 设置维度
        /// </summary>
        /// <param name="pivotFieldType">schema里面当前字段指定的类型</param>
        /// <param name="pivotValue">当前字段配置的值</param>
        /// <returns></returns>
        public static string GetSinglePivotValue(Contracts.DataObjects.Enumeration.DBDataType pivotFieldType, string pivotValue)
        {
            string result;
            // Builds a literal in DataColumn expression syntax. In the BOOLEAN, DATETIME, NUMBER
            // and INTEGER cases a value that fails to parse gives null. Examples: INTEGER "42"
            // gives "42", INTEGER "4.5" gives null, and BOOLEAN "true" gives "True".
            switch (pivotFieldType)
            {
                case Contracts.DataObjects.Enumeration.DBDataType.BOOLEAN:
                    try
                    {
                        result = bool.Parse(pivotValue).ToString();
                    }
                    catch (Exception ex)
                    {
                        result = null;
                    }
                    break;
                case Contracts.DataObjects.Enumeration.DBDataType.DATETIME:
                    try
                    {
                        // The date is parsed with the current culture and written out in the fixed
                        // yyyy-MM-dd HH:mm:ss form inside Convert(..., 'System.DateTime').
                        result = string.Format("Convert('{0}', 'System.DateTime')", DateTime.Parse(pivotValue).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    catch (Exception ex)
                    {
                        result = null;
                    }
                    break;
                case Contracts.DataObjects.Enumeration.DBDataType.NUMBER:
                    try
                    {
                        result = decimal.Parse(pivotValue).ToString();
                    }
                    catch (Exception ex)
                    {
                        result = null;
                    }
                    break;
                case Contracts.DataObjects.Enumeration.DBDataType.INTEGER:
                    try
                    {
                        result = int.Parse(pivotValue).ToString();
                    }
                    catch (Exception ex)
                    {
                        result = null;
                    }
                    break;
                case Contracts.DataObjects.Enumeration.DBDataType.STRING:
                    // A null string gives null, while an empty string gives ''.
                    if (pivotValue == null)
                    {
                        result = null;
                    }
                    else
                    {
                        result = string.Format("'{0}'", DataTableProvider.DatabaseProcessor.InvaildCharReplaceInSQL(pivotValue));
                    }
                    break;
                case Contracts.DataObjects.Enumeration.DBDataType.Guid:
                    Guid tGuid;
                    try
                    {
                        tGuid = new Guid(pivotValue);
                    }
                    catch
                    {
                        // An unparsable or null Guid is replaced by a newly generated one, so this
                        // case always returns a Convert(..., 'System.Guid') literal and never
                        // null.
                        tGuid = Guid.NewGuid();
                    }
                    result = string.Format("Convert('{0}', 'System.Guid')", tGuid);
                    break;
                default:
                    // Any other data type gives an empty quoted string rather than null.
                    result = "''";
                    break;
            }
            return result;
        }
    }
}
