/*
 * Turns chart filter lists into SQL WHERE text, either with values inlined as quoted or typed
 * literals or as a condition string with numbered {n} placeholders plus a matching value list. A
 * column's data type comes from the TableField rows of the data table, or from a caller-supplied
 * map, and falls back to String. Filter values are first expanded through SystemParamDateProcess
 * formulas and then converted per type. Conversion failures surface as FIError exceptions with
 * type-specific codes. The file also holds helpers for escaping quotes, bracketing names, parsing
 * booleans and evaluating DataTable arithmetic expressions.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 数据库处理
    /// </summary>
    public class DatabaseProcessor
    {
        #region 通用SQL处理

        /// <summary>
        /// 处理参数中存在的公式
        /// </summary>
        /// <param name="DT">数据表定义</param>
        /// <param name="Params">查询参数</param>
        /// <returns></returns>
        public static string ParseParamStatement(Contracts.DataObjects.BLObject.DataTableStructure DT, List<ChartFilter> Params)
        {
            string result = "";
            // Field types for the whole table are loaded once up front and searched by
            // GetColumnDataType for each filter.
            TableField[] dcs = ManagerBase.FICDbAccess.GetObjectsBySQL<TableField>("select * from  TableField where DataTableID={0}", DT.IID);
            if (Params != null)
            {
                for (int i = 0; i < Params.Count; i++)
                {
                    var item = Params[i];
                    // Only the '(' characters of LeftChar and the ')' characters of RightChar
                    // survive KeepChars, so other text in these grouping fields is dropped.
                    var left = item.LeftChar ?? "";
                    var right = item.RightChar ?? "";
                    string onestr;
                    if (item.OperationString.Equals("in", StringComparison.OrdinalIgnoreCase))
                    {
                        string value = AnalyseInValue(item.FilterValue, GetColumnDataType(dcs, item.ColumnName));
                        onestr = string.Format("{0} in ({1})", GetDbObjectName(item.ColumnName), value);
                    }
                    else if (item.OperationString.Trim().Equals("not in", StringComparison.OrdinalIgnoreCase))
                    {
                        string value = AnalyseInValue(item.FilterValue, GetColumnDataType(dcs, item.ColumnName));
                        onestr = string.Format("{0} not in ({1})", GetDbObjectName(item.ColumnName), value);
                    }
                    else if (item.OperationString.Trim().Equals("between", StringComparison.OrdinalIgnoreCase))
                    {
                        onestr = string.Empty;
                        var fieldValue = AnalyseFilterFieldValue(dcs, item);
                        if (fieldValue != null)
                        {
                            // A trailing comma is appended so a value with no comma still yields
                            // two elements. For example, "1,5" becomes "1,5," and splits to
                            // ["1","5",""], giving ([Col]>=1 and [Col]<=5).
                            string[] temp = (fieldValue + ",").Split(',');
                            onestr = string.Format(@"({0}>={1} and {0}<={2})", GetDbObjectName(item.ColumnName), temp[0], temp[1]);
                        }
                    }
                    else if (item.OperationString.TrimStart(' ', '\t').StartsWith("Is ", StringComparison.OrdinalIgnoreCase))
                    {
                        // FilterValue is kept only when AnalyseIsValue accepts it, so the operator
                        // text itself (such as "Is ") must carry most of the predicate.
                        onestr = string.Format("{0} {1}{2}", GetDbObjectName(item.ColumnName), item.OperationString, AnalyseIsValue(item.FilterValue));
                    }
                    else
                    {
                        onestr = string.Format("{0} {1}{2}", GetDbObjectName(item.ColumnName), item.OperationString, AnalyseFilterFieldValue(dcs, item));
                    }

                    onestr = string.Format("{0} {1} {2}", KeepChars(left, '('), onestr, KeepChars(right, ')'));
                    // The connector follows each filter except the last, and it is taken from that
                    // filter's own JoinChar. "or" is matched after trimming and ignoring case;
                    // anything else becomes "and".
                    if (i < Params.Count - 1) onestr = string.Format("{0} {1}", onestr, item.JoinChar != null && item.JoinChar.Trim().Equals("or", StringComparison.OrdinalIgnoreCase) ? " or " : " and ");
                    result += onestr;
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                // With no filters, an always-true predicate is returned so the caller can splice
                // it after WHERE unchanged.
                result = "1 = 1";
            }
            return result;
        }

        private static string GetDbObjectName(string p)
        {
            // Existing brackets are stripped before wrapping to avoid doubling; for example,
            // "[a]b" becomes "[ab]".
            p = p.Replace("[", "").Replace("]", "");
            return string.Format("[{0}]", p);
        }

        private static string KeepChars(string s, char c)
        {
            return new string((s ?? "").Where(x => x == c).ToArray());
        }

        private static string AnalyseIsValue(string value)
        {
            if (value == null) return null;
            // Runs of spaces and tabs are collapsed before comparing. For example, "  not   null"
            // compares as "not null", and the original text is returned. Any other value yields an
            // empty string.
            var v = string.Join(" ", value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            if (v.Length == 0 || v.Equals("null", StringComparison.OrdinalIgnoreCase) || v.Equals("not null", StringComparison.OrdinalIgnoreCase))
                return value;
            return "";
        }

        /// <summary>
        /// 处理参数中存在的公式
        /// </summary>
        /// <param name="Params">查询参数</param>
        /// <param name="fs">字段数据类型</param>
        /// <returns></returns>
        public static string ParseParamStatement(List<ChartFilter> Params, Dictionary<string, DBDataType> fs)
        {
            string result = "";
            if (Params == null || Params.Count == 0)
            {
                return "";
            }
            foreach (ChartFilter item in Params)
            {
                string onestr;
                if (item.OperationString.Equals("in", StringComparison.OrdinalIgnoreCase))
                {
                    // Column names are used as given, without brackets. Each ColumnName must be a
                    // key in fs, otherwise the indexer throws KeyNotFoundException.
                    string value = AnalyseInValue(item.FilterValue, fs[item.ColumnName]);
                    onestr = string.Format("{0} in ({1})", item.ColumnName, value);
                }
                else if (item.OperationString.Equals("not in", StringComparison.OrdinalIgnoreCase))
                {
                    string value = AnalyseInValue(item.FilterValue, fs[item.ColumnName]);
                    onestr = string.Format("{0} not in ({1})", item.ColumnName, value);
                }
                else if (item.OperationString.Trim().Equals("between", StringComparison.OrdinalIgnoreCase))
                {
                    var fieldValue = AnalyseFilterFieldValue(item, fs[item.ColumnName]);
                    onestr = string.Empty;
                    if (fieldValue != null)
                    {
                        string[] temp = (fieldValue + ",").Split(',');
                        onestr = string.Format(@"({0}>={1} and {0}<={2})", item.ColumnName, temp[0], temp[1]);
                    }
                }
                else if (item.OperationString.TrimStart(' ', '\t').StartsWith("Is ", StringComparison.OrdinalIgnoreCase))
                {
                    onestr = string.Format("{0} {1}{2}", item.ColumnName, item.OperationString, AnalyseIsValue(item.FilterValue));
                }
                else
                {
                    onestr = string.Format("{0} {1}{2}", item.ColumnName, item.OperationString, AnalyseFilterFieldValue(item, fs[item.ColumnName]));
                }

                if (string.IsNullOrEmpty(result))
                {
                    result = onestr;
                }
                else
                {
                    // Unlike the TableField overload, every filter is joined with "and", and an
                    // empty list gives "" rather than "1 = 1".
                    result += string.Format("{0}{1}", " and ", onestr);
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                return "";
            }
            return result;
        }

        public static string ParseParamStatementMutiLevel(List<ChartFilter> Params)
        {
            string result = "";
            if (Params != null)
            {
                foreach (ChartFilter item in Params)
                {
                    string onestr;
                    if (item.OperationString.Equals("in", StringComparison.OrdinalIgnoreCase))
                    {
                        // Every column is treated as String here, so all values are quoted and
                        // escaped.
                        string value = AnalyseInValue(item.FilterValue, DBDataType.String);
                        onestr = string.Format("{0} in ({1})", item.ColumnName, value);
                    }
                    else if (item.OperationString.Trim().Equals("not in", StringComparison.OrdinalIgnoreCase))
                    {
                        string value = AnalyseInValue(item.FilterValue, DBDataType.String);
                        onestr = string.Format("{0} not in ({1})", item.ColumnName, value);
                    }
                    else if (item.OperationString.Trim().Equals("between", StringComparison.OrdinalIgnoreCase))
                    {
                        var fieldValue = AnalyseFilterFieldValue(item, DBDataType.String);
                        onestr = string.Empty;
                        if (fieldValue != null)
                        {
                            string[] temp = (fieldValue + ",").Split(',');
                            onestr = string.Format(@"({0}>={1} and {0}<={2})", item.ColumnName, temp[0], temp[1]);
                        }
                    }
                    else if (item.OperationString.TrimStart(' ', '\t').StartsWith("Is ", StringComparison.OrdinalIgnoreCase))
                    {
                        onestr = string.Format("{0} {1}{2}", item.ColumnName, item.OperationString, AnalyseIsValue(item.FilterValue));
                    }
                    else
                    {
                        onestr = string.Format("{0} {1}{2}", item.ColumnName, item.OperationString, AnalyseFilterFieldValue(item, DBDataType.String));
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        result = onestr;
                    }
                    else
                    {
                        result = result + " and " + onestr;
                    }
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                result = "";
            }
            return result;
        }


        public static TResult DoFilter<TResult>(
            Contracts.DataObjects.BLObject.DataTableStructure DT,
            List<ChartFilter> Params,
            Func<string, List<object>, TResult> fun)
        {
            List<string> lstC = new List<string>();
            List<object> lstP = new List<object>();
            // GetFilter adds one condition per filter in order, which lets lstC[i] line up with
            // Params[i] below.
            GetFilter(DT, Params, lstC, lstP);

            string query = "";
            if (Params != null)
            {
                for (int i = 0; i < Params.Count; i++)
                {
                    var tmpJoin = " and ";
                    // Here the connector placed before condition i comes from Params[i].JoinChar,
                    // and it is matched as exactly "or" after trimming (case-sensitive).
                    if (!string.IsNullOrEmpty(Params[i].JoinChar) && Params[i].JoinChar.Trim() == "or")
                    {
                        tmpJoin = " or  ";
                    }
                    query = query + tmpJoin + lstC[i];
                }
            }

            // Both " and " and " or  " are five characters long, so removing the first five
            // characters drops the leading connector whichever one it was.
            if (query != "") query = query.Substring(5);
            return fun(query, lstP);
        }

        public static void DoFilter(
            Contracts.DataObjects.BLObject.DataTableStructure DT,
            List<ChartFilter> Params,
            Action<string, List<object>> action)
        {
            // Adapts the Action form onto the generic overload with a dummy int result.
            DoFilter<int>(DT, Params, (sql, lstP) => { action(sql, lstP); return 0; });
        }

        public static void GetFilter(Contracts.DataObjects.BLObject.DataTableStructure DT,
            List<ChartFilter> Params,
            List<string> lstC, List<object> lstP)
        {
            if (Params != null && Params.Count > 0)
            {
                Dictionary<string, DBDataType> map = null;
                // The table's field types are loaded lazily on the first lookup and keyed by
                // lower-cased name, so the lookup is case-insensitive. Unknown columns fall back
                // to String.
                Func<string, DBDataType> titleType = (fname) =>
                {
                    if (map == null)
                    {
                        map = ManagerBase.FICDbAccess.GetObjectsBySQL<TableField>("select * from  TableField where DataTableID={0}", DT.IID)
                            .ToDictionary(f => f.FieldName.ToLower(), f => f.FieldDataType);
                    }
                    if (!map.TryGetValue(fname.ToLower(), out var type)) return DBDataType.String;
                    return type;
                };

                foreach (var item in Params)
                {
                    var left = KeepChars(item.LeftChar, '(');
                    var right = KeepChars(item.RightChar, ')');

                    var opc = item.OperationString.Trim(' ', '\t');
                    if (opc.Equals("in", StringComparison.OrdinalIgnoreCase) || opc.Equals("not in", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] arry = item.FilterValue.Split(',');
                        if (arry.Length == 0)
                        {
                            continue;
                        }
                        // Placeholder numbers continue from the current lstP.Count. For example,
                        // after two earlier values, "a,b" gives "[Col] in ({2}, {3})" and appends
                        // two values.
                        lstC.Add(string.Format("{0}{1} {2} ({3}){4}",
                            left,
                            DatabaseProcessor.GetDbObjectName(item.ColumnName),
                            item.OperationString,
                            String.Join(", ", arry.Select((v, i) => "{" + (lstP.Count + i).ToString() + "}").ToArray()),
                            right));

                        var type = titleType(item.ColumnName);
                        // In-list values skip formula expansion (false), unlike between and scalar
                        // comparisons.
                        lstP.AddRange(arry.Select(v => AnalyseFieldValue(type, v, false)));
                    }
                    else if (opc.Equals("between", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] temp = (item.FilterValue + ",").Split(',');
                        // The tripled braces in the format string produce literal "{n}"
                        // placeholders; both bounds are added to lstP in the same order.
                        lstC.Add(string.Format(@"{0} ({1} >= {{{2}}} and {1} <= {{{3}}}) {4}", left,
                            DatabaseProcessor.GetDbObjectName(item.ColumnName),
                            lstP.Count, lstP.Count + 1, right));
                        lstP.Add(AnalyseFieldValue(titleType(item.ColumnName), temp[0], true));
                        lstP.Add(AnalyseFieldValue(titleType(item.ColumnName), temp[1], true));
                    }
                    else if (opc.StartsWith("Is ", StringComparison.OrdinalIgnoreCase))
                    {
                        // "Is" conditions add no parameter and ignore FilterValue entirely.
                        lstC.Add(string.Format("{0}{1} {2}{3}",
                            left,
                            DatabaseProcessor.GetDbObjectName(item.ColumnName),
                            item.OperationString,
                            right));
                    }
                    else
                    {
                        lstC.Add(string.Format("{0}{1} {2} {{{3}}}{4}",
                            left,
                            DatabaseProcessor.GetDbObjectName(item.ColumnName),
                            item.OperationString,
                            lstP.Count,
                            right));
                        lstP.Add(AnalyseFieldValue(titleType(item.ColumnName), item.FilterValue, true));
                    }
                }
            }
        }

        public static string AnalyseInValue(string value, DBDataType dbType)
        {
            if (value == null)
                return null;
            Func<string, string> strAna;
            switch (dbType)
            {
                case DBDataType.String:
                    // Values are split on commas, with no quoting support, and each part is
                    // converted separately. Strings are quoted with embedded single quotes
                    // doubled.
                    strAna = (s) => string.Format("'{0}'", DatabaseProcessor.InvaildCharReplaceInSQL(s));
                    break;
                case DBDataType.Integer:
                case DBDataType.Decimal:
                    // Parsing uses the invariant culture; a part that is not a number is emitted
                    // as a quoted string. For example, "1,x" becomes "1,'x'".
                    strAna = (s) => decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)
                        ? number.ToString(CultureInfo.InvariantCulture)
                        : string.Format("'{0}'", DatabaseProcessor.InvaildCharReplaceInSQL(s));
                    break;
                case DBDataType.DateTime:
                    // Dates and Guids are written in the DataColumn expression Convert syntax, not
                    // as plain SQL literals.
                    strAna = (s) => string.Format("Convert('{0}', 'System.DateTime')", DatabaseProcessor.InvaildCharReplaceInSQL(s.Trim()));
                    break;
                case DBDataType.Boolean:
                    strAna = (s) => ToBoolean(s) ? "1" : "0";
                    break;
                case DBDataType.Guid:
                    strAna = (s) =>
                    {
                        if (!Guid.TryParse(s.Trim(), out var guid))
                            guid = Guid.NewGuid();
                        return string.Format("Convert('{0}', 'System.Guid')", guid);
                    };
                    break;
                default:
                    strAna = (s) => s;
                    break;
            }
            return string.Join(",", value.Split(',').Select(strAna).ToArray());
        }

        public static DBDataType GetColumnDataType(TableField[] dcs, string columnName)
        {
            // The first case-insensitive name match wins; a column with no match is treated as
            // String.
            foreach (TableField item in dcs)
            {
                if (item.FieldName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return item.FieldDataType;
                }
            }
            return DBDataType.String;
        }

        public static string AnalyseFilterFieldValue(TableField[] dcs, ChartFilter parameter)
        {
            return AnalyseFilterFieldValue(parameter, GetColumnDataType(dcs, parameter.ColumnName));
        }

        /// <summary>
        /// 分析过滤中存在的公式
        /// </summary>
        /// <param name="parameter">过滤条件</param>
        /// <param name="dType">字段数据类型</param>
        /// <returns></returns>
        public static string AnalyseFilterFieldValue(ChartFilter parameter, DBDataType dType)
        {
            string result = "";
            try
            {
                // A null FilterValue gives an empty result without raising an error.
                if (parameter.FilterValue != null)
                {
                    if (parameter.OperationString.Equals("in", StringComparison.OrdinalIgnoreCase))
                    {
                        result = AnalyseInValue(parameter.FilterValue, dType);
                    }
                    else if (parameter.OperationString.Equals("between", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] temp = (parameter.FilterValue + ",").Split(',');
                        // Each between bound is formula-expanded and converted separately, then
                        // the two are rejoined with a comma for the caller to split again.
                        string fValue = SystemParamDateProcess.ProcessSysparamFormula(temp[0], "");
                        fValue = AnalyseFieldValueToSQLWherePattern(dType, fValue);
                        result = fValue;
                        fValue = SystemParamDateProcess.ProcessSysparamFormula(temp[1], "");
                        fValue = AnalyseFieldValueToSQLWherePattern(dType, fValue);
                        result = string.Format("{0},{1}", result, fValue);
                    }
                    else
                    {
                        result = SystemParamDateProcess.ProcessSysparamFormula(parameter.FilterValue.ToString(), "");
                        result = AnalyseFieldValueToSQLWherePattern(dType, result);
                    }

                }
            }
            catch (Exception ex)
            {
                uint code = ObjectCommon.GetExceptionCode(ex);
                // Codes 1694646294 through 1694646296 are the ones
                // AnalyseFieldValueToSQLWherePattern throws for date, integer and decimal parsing.
                // These are rethrown with their message kept; any other failure becomes the
                // general code 1694646293.
                if (code >= 1694646294u && code <= 1694646296u)
                {
                    throw new Exception(ex.Message, ex);
                }
                throw FIError.Exception(1694646293u);
            }

            return result;
        }


        public static bool ToBoolean(string val)
        {

            // The value is checked in three steps: a .NET boolean, then an integer where any
            // nonzero value is true, then "true", "y" or "yes" ignoring case. For example, "2"
            // gives true and "no" gives false.
            if (bool.TryParse(val, out var result))
                return result;
            if (int.TryParse(val, out var result1))
                return result1 != 0;

            return string.Compare(val, "true", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(val, "y", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(val, "yes", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// 分析过滤中存在的公式
        /// </summary>
        /// <param name="dbType">字段数据类型</param>
        /// <param name="fieldValue">字段值</param>
        /// <returns></returns>
        public static string AnalyseFieldValueToSQLWherePattern(DBDataType dbType, string fieldValue)
        {
            if (fieldValue == null) return null;
            string result = fieldValue;

            switch (dbType)
            {
                case DBDataType.Boolean:
                    result = ToBoolean(result) ? "1" : "0";
                    break;
                case DBDataType.String:
                case DBDataType.Guid:
                    // Guids are quoted like strings and are not validated here.
                    result = string.Format("'{0}'", DatabaseProcessor.InvaildCharReplaceInSQL(result));
                    break;
                case DBDataType.DateTime:
                    try
                    {
                        // Dates are normalized to a sortable text form and quoted. Parsing uses
                        // the current culture, so accepted input formats depend on it.
                        result = string.Format("'{0}'", DateTime.Parse(result).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    catch (Exception ex)
                    {
                        throw FIError.Exception(1694646294u, ex);
                    }
                    break;
                case DBDataType.Integer:
                    try
                    {
                        // Integer and decimal text is reparsed and reformatted with the current
                        // culture. Types not listed pass through unchanged.
                        result = int.Parse(result).ToString();
                    }
                    catch (Exception ex)
                    {
                        throw FIError.Exception(1694646295u, ex);
                    }
                    break;
                case DBDataType.Decimal:
                    try
                    {
                        result = decimal.Parse(result).ToString();
                    }
                    catch (Exception ex)
                    {
                        throw FIError.Exception(1694646296u, ex);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// This variant returns typed parameter values for the placeholder queries rather than SQL
        /// literal text. Formula expansion runs only when AnalyseFormula is true.
        /// </summary>
        public static object AnalyseFieldValue(DBDataType dbType, string fieldValue, bool AnalyseFormula)
        {
            if (fieldValue == null) return null;
            if (AnalyseFormula)
                fieldValue = SystemParamDateProcess.ProcessSysparamFormula(fieldValue, "");

            switch (dbType)
            {
                case DBDataType.Boolean:
                    // Booleans become the integers 1 or 0, and dates become formatted strings;
                    // String, Guid and any other type return the text as is.
                    return ToBoolean(fieldValue) ? 1 : 0;
                case DBDataType.DateTime:
                    {
                        try
                        {
                            return DateTime.Parse(fieldValue).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch (Exception ex)
                        {
                            throw FIError.Exception(1694646294u, ex);
                        }
                    }
                case DBDataType.Integer:
                    try
                    {
                        return int.Parse(fieldValue);
                    }
                    catch (Exception ex)
                    {
                        throw FIError.Exception(1694646295u, ex);
                    }
                case DBDataType.Decimal:
                    try
                    {
                        return decimal.Parse(fieldValue);
                    }
                    catch (Exception ex)
                    {
                        throw FIError.Exception(1694646296u, ex);
                    }
                default:
                    return fieldValue;
            }
        }

        #endregion

        #region SQL处理通用函数

        public static string InvaildCharReplaceInSQL(string valueStr)
        {
            if (valueStr != null)
            {
                // Single quotes are doubled so the value can sit inside a quoted SQL literal; null
                // stays null.
                return valueStr.Replace("'", "''");
            }
            return null;
        }

        public static IEnumerable<string> InvaildCharReplaceInSQL(IEnumerable<string> valueStr)
        {
            // The sequence is escaped lazily, and a null input yields an empty sequence.
            if (valueStr != null)
            {
                foreach (var item in valueStr)
                {
                    yield return InvaildCharReplaceInSQL(item);
                }
            }
        }
        #endregion

        /// 计算传入的表达式的结果(新方法 2008-04-14)
        public static decimal GetExpressResultNew(string express)
        {
            decimal result;
            try
            {
                // DataTable.Compute evaluates the arithmetic expression, for example "1+2*3" gives
                // 7. Any failure, including a non-numeric result, yields 0.
                var t = new DataTable();
                result = Decimal.Parse(t.Compute(express, "").ToString());
            }
            catch (Exception)
            {
                result = 0M;
            }
            return result;
        }
    }
}
