/*
 * Validates and formats chart and data-table wizard input: Y expressions, pivot default and bound
 * values, and display format strings. It also turns raw cell values into lower-cased display text.
 * ValidateYPivotExpression, ValidateXYZPivotFormat and ValidateYExpression walk the YData, XData
 * and PivotData arrays in order and stop at the first problem. They return a localized message
 * from ResManager, with a built-in English fallback, or an empty string when everything passes.
 * Most expressions are checked by putting numbers in place of field references and system tokens
 * and evaluating the result with DataTable.Compute; any exception counts as invalid. No state is
 * kept between calls; the shared inputs read are FICParams.AllowPeriodSet and
 * DTGlobalVariable.Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FI.FIC.DataProviders.DataTableProvider;
using System.Linq;
using System.Globalization;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.DataProviders
{
    /// <summary>
    /// Static helpers only; each method works from its arguments plus the localized text,
    /// global-variable list and period setting it reads, so callers can use them in any order.
    /// </summary>
    class CommonOperation
    {
        /// <summary>
        /// Builds the display text for one value. Missing values and the special tokens are
        /// returned untouched, and the special "MMM-yyyy" layout goes to FICUtility. Every other
        /// result is lower-cased. Example: typ Integer, format "{0:N2}", val "1234.5" parses as
        /// decimal 1234.5 and is formatted by string.Format under the current culture before
        /// lower-casing.
        /// </summary>
        public static string FormatedVal(object val, string format, DBDataType typ)
        {
            string strReturn = "";

            // For every type except String, a null value, DBNull or the literal "@null" all become
            // the marker "@null". A String value of null falls through to the next check and
            // yields an empty string instead.
            if (typ != DBDataType.String)
            {
                if (val == null || val is System.DBNull || val.ToString().Equals("@null"))
                {
                    strReturn = "@null";
                    return strReturn;
                }
            }

            if (val == null)
            {
                return strReturn;
            }

            strReturn = val.ToString().TrimEnd();

            // The selector tokens @all, @first, @last and @* keep their own casing and skip
            // formatting, because they are not data values.
            if (strReturn.Equals("@all", StringComparison.OrdinalIgnoreCase) || strReturn.Equals("@first", StringComparison.OrdinalIgnoreCase)
                 || strReturn.Equals("@last", StringComparison.OrdinalIgnoreCase) || strReturn.Equals("@*", StringComparison.OrdinalIgnoreCase))
            {
                return strReturn;
            }

            // SplitSpecialFormat yields at least two parts, since element [1] is read without a
            // length check. Only a second part equal to "{0:MMM-yyyy}", ignoring spaces and case,
            // on a String or Integer column is handed to GetFormatedIntergerAndStringValue. That
            // result is not lower-cased here.
            string[] strValue = FICUtility.SplitSpecialFormat(format);
            if (strValue[1] != null && strValue[1].Replace(" ", "").Equals("{0:MMM-yyyy}", StringComparison.OrdinalIgnoreCase) && (typ == DBDataType.String || typ == DBDataType.Integer))
            {
                return FICUtility.GetFormatedIntergerAndStringValue(val, strValue);
            }

            // An exception anywhere in this block is swallowed. strReturn then still holds the
            // trimmed ToString text set above, which is lower-cased and returned. For example, a
            // Date value that Convert.ToDateTime rejects comes back as its own text.
            try
            {
                // An empty format or a plain "{0}" uses a fixed default. Strings are trimmed,
                // dates use the sortable "yyyy-MM-dd HH:mm:ss" layout, and other types use
                // ToString.
                if (string.IsNullOrEmpty(format) || format.Equals("{0}", StringComparison.OrdinalIgnoreCase))
                {
                    if (typ == DBDataType.String)
                    {
                        strReturn = val.ToString().TrimEnd();
                    }
                    else if (typ == DBDataType.Date)
                    {
                        // A real DateTime is formatted directly. Anything else goes through
                        // Convert.ToDateTime, which can throw into the catch below.
                        if (val is DateTime)
                        {
                            strReturn = string.Format("{0:yyyy-MM-dd HH:mm:ss}", val);
                        }
                        else
                        {
                            strReturn = Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    else
                    {
                        strReturn = val.ToString();
                    }

                    // Lower-casing also applies to the date text, so month or day names from
                    // custom formats come out in lower case too.
                    return strReturn.ToLower();
                }

                switch (typ)
                {
                    case DBDataType.Boolean:
                        // A Boolean format holds "trueText;falseText". With one part, that text is
                        // shown whatever the value. With two parts, "Yes;No" and val "True" give
                        // "yes". A value bool.TryParse cannot read leaves b false and picks the
                        // second part.
                        string[] str = format.Split(new char[] { ';' });
                        bool b = false;
                        bool.TryParse(val.ToString(), out b);
                        if (str.Length == 1)
                        {
                            strReturn = str[0];
                        }
                        else if (str.Length >= 2)
                        {
                            strReturn = b ? str[0] : str[1];
                        }
                        else
                        {
                            strReturn = val.ToString();
                        }
                        break;
                    case DBDataType.String:
                    case DBDataType.Char:
                        strReturn = System.Convert.ToString(val).TrimEnd();
                        break;
                    case DBDataType.Integer:
                    case DBDataType.Number:
                        decimal iValue;
                        // Integer and Number both parse as decimal, so a format such as "{0:N0}"
                        // works for either. Text that is not numeric is shown as-is.
                        if (decimal.TryParse(val.ToString(), out iValue))
                        {
                            strReturn = string.Format(format, iValue);
                        }
                        else
                        {
                            strReturn = val.ToString();
                        }
                        break;
                    case DBDataType.Date:
                        DateTime dt;
                        // The value is parsed from its string form and then formatted with the
                        // user format. Unparseable text is shown unchanged.
                        if (DateTime.TryParse(val.ToString(), out dt))
                        {
                            strReturn = string.Format(format, dt);
                        }
                        else
                        {
                            strReturn = val.ToString();
                        }
                        break;
                }
            }
            catch { }

            // All formatted results are lower-cased, so a format like "{0:MMM}" gives "jan" rather
            // than "Jan".
            return strReturn.ToLower();
        }

        /// <summary>
        /// Returns every bracketed token, brackets included, in order of appearance with duplicates
        /// kept. Example: "[A]+[B]*[A]" gives "[A]", "[B]", "[A]". Brackets cannot nest: "[a[b]"
        /// yields the single token "[a[b]".
        /// </summary>
        public static ObservableCollection<string> GetYExpressionFields(string expression)
        {
            ObservableCollection<string> strColl = new ObservableCollection<string>();

            string strPattern = @"\[[^\]]+\]";
            MatchCollection matches = Regex.Matches(expression, strPattern);
            foreach (object match in matches)
            {
                strColl.Add(match.ToString());
            }

            return strColl;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure's message, or "" when all
        /// pass. For each Expression Y it checks the X-field clash, then membership in fieldColl,
        /// then whether the expression evaluates. Then each pivot's default value and, for Date
        /// pivots, its min/max bounds are checked. Last, a system token repeated across all pivot
        /// defaults is rejected.
        /// </summary>
        public static string ValidateYPivotExpression(YData[] ys, PivotData[] pivots, string xFieldName, string[] fieldColl, bool isColAndLine, string languageCode)
        {
            // The generic message is prepared first, so a null ys or pivots array returns this
            // non-empty text rather than "".
            var error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_DATATABLEWIZARD_A105");

            if (string.IsNullOrEmpty(error))
            {
                error = "Validation failed";
            }

            if (ys == null)
            {
                return error;
            }
            for (int i = 0; i < ys.Length; i++)
            {
                // Only Y entries whose ColumnType is exactly "Expression" are checked. Plain
                // columns and target data are skipped.
                if (ys[i].ColumnType != "Expression")
                {
                    continue;
                }
                // A Y expression may not reference the X field itself. For example, X "Month" with
                // expression "[month]*2" fails, because the comparison ignores case.
                if (!ValidateYStringInX(ys[i].Expression, xFieldName))
                {
                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A083");
                    if (string.IsNullOrEmpty(error))
                    {
                        error = "Y's Expression's field is same as the X's field.";
                    }

                    return error;
                }

                // Every bracketed name must be a known field. When isColAndLine is set, numeric
                // references like [2] point at other Ys and are checked in ValidateYString
                // instead.
                if (!ValidateYStringInExpressionDataSource(ys[i].Expression, fieldColl, isColAndLine))
                {
                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A043");
                    if (string.IsNullOrEmpty(error))
                    {
                        error = "Y's field is not in the Y's field set.";
                    }
                    return error;
                }
                string errMsg;
                // errMsg carries a detail from ValidateYString, such as a bad Y number. It is
                // appended to the general message, and the expression text then fills the {0}
                // placeholder.
                if (!ValidateYString(ys[i].Expression, i, ys, out errMsg, isColAndLine, languageCode))
                {
                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A044");
                    if (string.IsNullOrEmpty(error))
                    {
                        error = "Y's expression '{0}' is not correct.";
                    }
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        error = error + " " + errMsg;
                    }

                    return string.Format(error, ys[i].Expression);
                }
            }

            if (pivots == null)
            {
                return error;
            }

            for (int i = 0; i < pivots.Length; i++)
            {
                // The stored FieldType is used as the pivot's data type. The next step can
                // override it.
                DBDataType pivotType = (DBDataType)pivots[i].FieldType;

                // A pivot that takes its values from a data source by Name holds names, so its
                // default is validated as text whatever the column type.
                if (pivots[i].UseDataSource && string.Equals(pivots[i].IDOrName, "Name", StringComparison.OrdinalIgnoreCase))
                {
                    pivotType = DBDataType.String;
                }

                // The parameter flag comes from the column caption suffix. The input-pivot flag
                // compares the stored PivotType with the localized render text of InputPivot, so
                // both use the same languageCode.
                if (!ValidatePivotValue(pivots[i].Default, pivotType, IsParameterCaption(pivots[i].Column), pivots[i].PivotType == PivotTypeValues.ConvertToRender(ChartPivotValueMode.InputPivot, languageCode)))
                {
                    error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A045");
                    if (string.IsNullOrEmpty(error))
                    {
                        error = "Pivot's Expression is not valid.";
                    }

                    // Date pivots get a second message that spells out the accepted date layouts.
                    if (pivotType == DBDataType.Date)
                    {
                        string error2 = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A286");
                        if (string.IsNullOrEmpty(error2))
                        {
                            error2 = "Date format must be 'MM/dd/yyyy' or 'yyyy-MM-dd'";
                        }
                        error = error + " " + error2;
                    }

                    return error;
                }

                // Bounds are looked at only when at least one of max or min is filled. Only Date
                // pivots have them validated and compared; other types skip this block.
                if (!(string.IsNullOrEmpty(pivots[i].MaxPivotValue) && string.IsNullOrEmpty(pivots[i].MinPivotValue)))
                {
                    if (pivotType == DBDataType.Date)
                    {
                        // MinValue marks a bound that is missing or that
                        // FiltersHelper.ProcessSystemParam did not turn into a parseable date.
                        // Either way the order check below is disabled.
                        DateTime maxTime = DateTime.MinValue;
                        DateTime minTime = DateTime.MinValue;
                        if (!string.IsNullOrEmpty(pivots[i].MaxPivotValue))
                        {
                            if (!ValidatePivotValue(pivots[i].MaxPivotValue, pivotType, IsParameterCaption(pivots[i].Column), pivots[i].PivotType == PivotTypeValues.ConvertToRender(ChartPivotValueMode.InputPivot, languageCode)))
                            {
                                error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A045");
                                if (string.IsNullOrEmpty(error))
                                {
                                    error = "The Pivot's max/min is not valid.";
                                }

                                if (pivotType == DBDataType.Date)
                                {
                                    string error2 = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A286");
                                    if (string.IsNullOrEmpty(error2))
                                    {
                                        error2 = "Date format must be 'MM/dd/yyyy' or 'yyyy-MM-dd'";
                                    }
                                    error = error + " " + error2;
                                }

                                return error;
                            }
                            else
                            {
                                // The max text first passes through
                                // FiltersHelper.ProcessSystemParam, so tokens it resolves can be
                                // compared as real dates.
                                string filter = FiltersHelper.ProcessSystemParam(pivots[i].MaxPivotValue, "");
                                if (!DateTime.TryParse(filter, out maxTime))
                                {
                                    maxTime = DateTime.MinValue;
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(pivots[i].MinPivotValue))
                        {
                            if (!ValidatePivotValue(pivots[i].MinPivotValue, pivotType, IsParameterCaption(pivots[i].Column), pivots[i].PivotType == PivotTypeValues.ConvertToRender(ChartPivotValueMode.InputPivot, languageCode)))
                            {
                                error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A370");
                                if (string.IsNullOrEmpty(error))
                                {
                                    error = "The Pivot's max/min is not valid.";
                                }

                                if (pivotType == DBDataType.Date)
                                {
                                    string error2 = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A286");
                                    if (string.IsNullOrEmpty(error2))
                                    {
                                        error2 = "Date format must be 'MM/dd/yyyy' or 'yyyy-MM-dd'";
                                    }
                                    error = error + " " + error2;
                                }

                                return error;
                            }
                            else
                            {
                                string filter = FiltersHelper.ProcessSystemParam(pivots[i].MinPivotValue, "");
                                if (!DateTime.TryParse(filter, out minTime))
                                {
                                    minTime = DateTime.MinValue;
                                }
                            }
                        }

                        // Max and min are compared only when both were parsed. A range whose max
                        // falls before its min is rejected; a single bound is never compared.
                        if (maxTime < minTime && maxTime != DateTime.MinValue && minTime != DateTime.MinValue)
                        {
                            error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A370");
                            if (string.IsNullOrEmpty(error))
                            {
                                error = "The Pivot's max/min is not valid.";
                            }
                            return error;
                        }
                    }
                }
            }

            // The defaults are joined with three spaces between them. This keeps tokens from
            // neighbouring pivots from running together before the counts are taken.
            string strTmp = "";
            for (int i = 0; i < pivots.Length; i++)
            {
                strTmp = strTmp + pivots[i].Default + "   ";
            }

            // For example, defaults "@cd-1" and "@cd" give two @cd matches in the joined text, so
            // the chart is rejected.
            if (ValidateAllPivotsHaveMultiSM(strTmp))
            {
                error = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A144");
                if (string.IsNullOrEmpty(error))
                {
                    error = "Each of the parameters, @cfy, @cfp, @cy, @cm, @cq and @cd, can only be used once in a chart.";
                }
                return error;
            }

            return "";
        }

        /// <summary>
        /// Returns false only when the expression references the X field, ignoring case and
        /// trimming. A null expression or a null X name counts as no clash.
        /// </summary>
        internal static bool ValidateYStringInX(string exp, string xFieldName)
        {
            if (exp == null || xFieldName == null)
            {
                return true;
            }
            bool isSucc = false;
            if (exp == null || exp.Trim() == "")
            {
                return isSucc;
            }

            ObservableCollection<string> strColl = new ObservableCollection<string>();

            string strPattern = @"\[[^\]]+\]";
            MatchCollection matches = Regex.Matches(exp, strPattern);
            foreach (object match in matches)
            {
                strColl.Add(match.ToString());
            }

            for (int i = 0; i < strColl.Count; i++)
            {
                // The X name is wrapped in brackets before the comparison, so "[Month]" matches X
                // "month". A token like "[Month2]" does not match.
                if (strColl[i].ToLower().Trim() == ("[" + xFieldName.ToLower() + "]").Trim())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every bracketed reference names a field in fieldColl, ignoring
        /// case. An expression with no references passes. A null expression, a blank expression or
        /// a null fieldColl fails.
        /// </summary>
        internal static bool ValidateYStringInExpressionDataSource(string exp, string[] fieldColl, bool isColAndLine)
        {
            bool isSucc = false;
            if (exp == null || exp.Trim() == "" || fieldColl == null)
            {
                return isSucc;
            }
            ObservableCollection<string> strColl = new ObservableCollection<string>();

            string strPattern = @"\[([^\]]+)\]";
            MatchCollection matches = Regex.Matches(exp, strPattern);

            foreach (Match match in matches)
            {
                int dimension;
                // With isColAndLine, a reference whose inner text is an integer, such as [3], is a
                // Y position rather than a field name. It is left out of this check.
                if (isColAndLine && int.TryParse(match.Groups[1].Value, out dimension))
                {
                    continue;
                }

                strColl.Add(match.Value);
            }

            // The inner loop leaves i equal to fieldColl.Length only when no field matched.
            // Example: fieldColl {"Sales"} and token "[Cost]" run off the end and fail, while
            // "[SALES]" breaks early and passes.
            for (int s = 0; s < strColl.Count; s++)
            {
                int i = -1;
                for (i = 0; i < fieldColl.Length; i++)
                {
                    if (fieldColl[i] != null && strColl[s].ToLower() == "[" + fieldColl[i].ToLower() + "]")
                    {
                        break;
                    }
                }

                if (i == fieldColl.Length)
                {
                    return isSucc;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that a Y expression is syntactically computable. Each bracketed reference is
        /// replaced by a random number and the result is evaluated with DataTable.Compute. errMsg
        /// is set only for the numeric Y-reference errors; other failures return false with errMsg
        /// null.
        /// </summary>
        internal static bool ValidateYString(string exp, int index, YData[] ys, out string errMsg, bool isColAndLine, string languageCode)
        {
            errMsg = null;
            if (string.IsNullOrEmpty(exp))
            {
                return false;
            }
            string strPattern = @"\[([^\]]+)\]";
            MatchCollection bytes = System.Text.RegularExpressions.Regex.Matches(exp, strPattern);
            // The random values only need to be plain numbers for the syntax check. Their size
            // does not matter.
            Random rand = new Random();
            if (bytes.Count > 0)
            {
                foreach (Match bMatch in bytes)
                {
                    int dimension;
                    // Numeric references are 1-based Y positions. Example: with four Ys and index
                    // 2, "[5]" is out of range (A295), "[3]" points at itself (A300), and "[1]"
                    // must be a "Column" Y (A301).
                    if (isColAndLine && int.TryParse(bMatch.Groups[1].Value, out dimension))
                    {
                        if (dimension < 1 || dimension > ys.Length)
                        {
                            errMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A295");
                            if (string.IsNullOrEmpty(errMsg))
                            {
                                errMsg = "Y '{0}' does not exist.";
                            }

                            errMsg = string.Format(errMsg, dimension);

                            return false;
                        }

                        if (dimension == index + 1)
                        {
                            errMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A300");
                            if (string.IsNullOrEmpty(errMsg))
                            {
                                errMsg = "Expression can not reference itself";
                            }

                            return false;
                        }

                        if (ys[dimension - 1].ColumnType != "Column")
                        {
                            errMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A301");
                            if (string.IsNullOrEmpty(errMsg))
                            {
                                errMsg = "Expression can not reference an Expression or Target Y '{0}'.";
                            }

                            errMsg = string.Format(errMsg, dimension);

                            return false;
                        }
                    }

                    // The match text is escaped so that regex characters inside a field name are
                    // matched literally in the replacement below.
                    string strT = Regex.Escape(bMatch.Value);
                    // Every occurrence of this reference is replaced with a space and a number
                    // from 0 to 999. Example: "[Sales]/[Qty]" becomes something like " 412/ 87".
                    // The space keeps the number apart from a neighbouring token.
                    exp = System.Text.RegularExpressions.Regex.Replace(exp, strT, " " + Math.Abs(rand.Next(1000)));
                }
            }

            try
            {
                // DataTable.Compute with an empty filter evaluates the text as a DataTable
                // expression. Syntax errors and unknown names throw and are caught below as
                // invalid.
                object v = new DataTable().Compute(ReplaceInvalidChar(exp), string.Empty);

                if (v == null)
                {
                    return false;
                }

                double d = Convert.ToDouble(v);

                // A result that is not finite, such as from a division by zero, is treated as
                // invalid.
                if (Double.IsInfinity(d) || Double.IsNaN(d) || Double.IsNegativeInfinity(d) || Double.IsPositiveInfinity(d))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every ';' becomes the letter 'a' before any expression reaches DataTable.Compute in this
        /// class.
        /// </summary>
        private static string ReplaceInvalidChar(string input)
        {
            return input.Replace(";", "a");
        }

        /// <summary>
        /// A column caption ending in " - Parameter" marks a pivot bound to a parameter. Null or
        /// empty captions are not parameters.
        /// </summary>
        public static bool IsParameterCaption(string pRenderName)
        {
            if (string.IsNullOrEmpty(pRenderName))
            {
                return false;
            }

            return pRenderName.EndsWith(" - Parameter");
        }

        public static bool ValidatePivotValue(string expression, DBDataType fieldType, bool isParameter, bool isInputPivot)
        {
            bool isSucc = false;

            DBDataType fieldTypeVal = fieldType;
            //==========The specail system param cannot be specified in pivot===========\\

            if (string.Equals(expression, "@all", StringComparison.OrdinalIgnoreCase))
            {
                // "@all" is allowed only on a pivot that is neither parameter-bound nor an input
                // pivot. The non-short-circuit | has the same result here.
                if (isParameter | isInputPivot)
                {
                    return false;
                }

                return true;
            }

            // Any text containing @first or @last anywhere, ignoring case, is accepted unless it
            // is an input pivot. The rest of the expression is not examined.
            if ((expression ?? "").IndexOf("@first", 0, StringComparison.OrdinalIgnoreCase) >= 0 || (expression ?? "").IndexOf("@last", 0, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (isInputPivot)
                {
                    return false;
                }

                return true;
            }

            string pivot = (expression == null ? string.Empty : expression.Trim());
            if ((pivot.StartsWith("@first", StringComparison.OrdinalIgnoreCase) && pivot.IndexOf("@last", StringComparison.OrdinalIgnoreCase) < 0)
                || (pivot.StartsWith("@last", StringComparison.OrdinalIgnoreCase) && pivot.IndexOf("@first", StringComparison.OrdinalIgnoreCase) < 0))
            {
                expression = System.Text.RegularExpressions.Regex.Replace(expression, "@first", "0", RegexOptions.IgnoreCase);
                expression = System.Text.RegularExpressions.Regex.Replace(expression, "@last", "10000", RegexOptions.IgnoreCase);

                fieldTypeVal = DBDataType.Integer;
            }
            // String pivots start as valid. They still pass through the "@@" check below, so an
            // unknown global variable name is rejected for them too.
            if (fieldTypeVal == DBDataType.String)
            {
                isSucc = true;
            }
            else
            {
                // Every non-string type needs some non-blank text.
                if (expression == null || string.IsNullOrEmpty(expression.Trim()))
                {
                    return false;
                }
            }
            // Global variable
            if (expression != null && expression.StartsWith("@@"))
            {
                // A "@@" value must equal one of the global variable keys exactly. The comparison
                // is ordinal, so case matters: "@@Region" does not match the key "@@region".
                List<KeyValuePair<string, string>> gvarList = DTGlobalVariable.Items.ToList();
                bool isGvar = false;
                foreach (KeyValuePair<string, string> kv in gvarList)
                {
                    if (expression.Equals(kv.Key, StringComparison.Ordinal))
                    {
                        isGvar = true;
                        break;
                    }
                }

                if (isGvar)
                {
                    return true;
                }
                return false;
            }
            if (fieldTypeVal == DBDataType.Integer)
            {
                int count = -1;
                bool judge = false;
                if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                {
                    // A bare number dressed up with parentheses or commas is rejected. For
                    // example, "(5)" or "1,000" strip down to an int and return false, while
                    // "(@cd-1)" is left to the expression check.
                    if (expression.Contains('(') || expression.Contains(')') || expression.Contains(','))
                    {
                        int va;
                        if (int.TryParse(expression.Replace("(", "").Replace(")", "").Replace(",", ""), out va))
                        {
                            return false;
                        }
                    }
                }

                // The first pass counts the system tokens. More than one, as in "@cd-@cm", rejects
                // the value before any computing.
                string exp = ReplaceSystemString(expression, out count);
                if (count > 1)
                {
                    return false;
                }

                // The second pass also replaces @cp, which the counting overload does not count.
                // Example: "@cd-1" becomes "123-1", which computes to 122 and is a valid integer.
                exp = ReplaceSystemString(exp);
                judge = ComputeIntegerExpression(exp);

                return judge;
            }
            else if (fieldTypeVal == DBDataType.Boolean)
            {
                try
                {
                    bool v;
                    if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                    {
                        // A literal wrapped in parentheses, such as "(true)", is rejected. A plain
                        // "true" or "False" passes through bool.TryParse.
                        if (expression.Contains('(') || expression.Contains(')'))
                        {
                            bool va;
                            if (bool.TryParse(expression.Replace("(", "").Replace(")", ""), out va))
                            {
                                return false;
                            }
                        }
                    }

                    if (bool.TryParse(expression, out v))
                    {
                        isSucc = true;
                    }
                    else
                    {
                        // Anything else must compute to a Boolean. For example, "1=1" yields True
                        // and passes, while "1+1" yields 2, which bool.Parse rejects and the catch
                        // marks invalid.
                        DataTable _Table = new DataTable();
                        bool.Parse(_Table.Compute(ReplaceInvalidChar(expression), string.Empty).ToString());
                        isSucc = true;
                    }
                }
                catch (Exception)
                {
                    isSucc = false;
                }
            }
            else if (fieldTypeVal == DBDataType.Date)
            {
                // Date values go through ComputeDateExpression: either a literal date or one
                // @today or @monthstart offset.
                return ComputeDateExpression(expression);
            }
            else if (fieldTypeVal == DBDataType.Number)
            {
                try
                {
                    if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                    {
                        // As with integers, a bare number only dressed with parentheses or commas,
                        // such as "(2.5)", is rejected.
                        if (expression.Contains('(') || expression.Contains(')') || expression.Contains(','))
                        {
                            double va;
                            if (double.TryParse(expression.Replace("(", "").Replace(")", "").Replace(",", ""), out va))
                            {
                                return false;
                            }
                        }
                    }

                    int count = 0;
                    expression = ReplaceSystemString(expression, out count);

                    if (count > 1)
                    {
                        return false;
                    }

                    expression = ReplaceSystemString(expression);
                    // After token replacement, the expression must compute to something
                    // convertible to double. For example, "@cy*0.5" is first kept as-is because of
                    // the '*', so Compute sees an unknown name and throws, and the value is
                    // invalid.
                    object o = new DataTable().Compute(ReplaceInvalidChar(expression), string.Empty);

                    if (o == null)
                    {
                        return false;
                    }

                    Convert.ToDouble(o);

                    isSucc = true;
                }
                catch (Exception)
                {
                    isSucc = false;
                }
            }

            return isSucc;
        }

        public static string ReplaceSystemString(string filterValue, out int count)
        {
            // When a token sits next to '*' or '/', the text is returned unchanged with count 0.
            // The leftover token then makes the later Compute throw, so the value fails.
            if (IsInvalidSysExpress(filterValue))
            {
                count = 0;
                return filterValue;
            }

            string pattern = @"@[Cc][Dd]|@[Cc][Mm]|@[Cc][Qq]|@[Cc][Yy]";

            if (FICParams.AllowPeriodSet)
            {
                pattern += @"|@[Cc][Ff][Pp]|@[Cc][Ff][Yy]";
            }

            Regex rg = new Regex(pattern);
            MatchCollection matches = rg.Matches(filterValue);
            count = matches.Count;
            // Example: "@CM + 2" yields count 1 and "123 + 2".
            string strTmp = rg.Replace(filterValue, "123");

            string.Equals(strTmp, filterValue, StringComparison.OrdinalIgnoreCase);

            return strTmp;
        }

        public static string ReplaceSystemString(string filterValue)
        {
            if (IsInvalidSysExpress(filterValue))
            {
                return filterValue;
            }

            string pattern = @"@[Cc][Dd]|@[Cc][Mm]|@[Cc][Qq]|@[Cc][Yy]|@[Cc][Pp]";
            if (FICParams.AllowPeriodSet)
            {
                pattern += @"|@[Cc][Ff][Pp]|@[Cc][Ff][Yy]";
            }

            Regex rg = new Regex(pattern);
            string strTmp = rg.Replace(filterValue, "123");

            string.Equals(strTmp, filterValue, StringComparison.OrdinalIgnoreCase);

            return strTmp;
        }

        public static bool IsInvalidSysExpress(string exp)
        {
            string pattern = @"@[Cc][Dd]|@[Cc][Mm]|@[Cc][Qq]|@[Cc][Yy]|@[Cc][Pp]";
            return System.Text.RegularExpressions.Regex.IsMatch(exp.Replace(" ", ""), @"[\*\/](" + pattern + ")", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                    || System.Text.RegularExpressions.Regex.IsMatch(exp.Replace(" ", ""), @"(" + pattern + @")[\*\/]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Any '.' fails at once, so "1.5", or even "2.0", is never an integer value. Otherwise the
        /// expression must compute to a whole number.
        /// </summary>
        public static bool ComputeIntegerExpression(string tranExp)
        {
            if (tranExp.IndexOf(".") >= 0)
            {
                return false;
            }
            try
            {
                int? v = ComputeInteger(tranExp);

                return v != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static int? ComputeInteger(string tranExp)
        {
            return ComputeInteger(tranExp, false);
        }

        /// <summary>
        /// Evaluates the expression and converts it to int. NaN gives null, and values beyond the
        /// Int32 range clamp to MaxValue or MinValue. A fraction such as "2.5" gives null unless
        /// explicitConvert is true. In that case Convert.ToInt32 rounds half to even, so 2.5
        /// becomes 2.
        /// </summary>
        public static int? ComputeInteger(string tranExp, bool explicitConvert)
        {
            int? v = null;
            try
            {
                double d = ComputeNumeric(tranExp);
                // double.Equals, unlike ==, treats NaN as equal to NaN, so this check does detect
                // the NaN that ComputeNumeric returns on failure.
                if (!double.NaN.Equals(d))
                {
                    if (d > Int32.MaxValue)
                    {
                        v = Int32.MaxValue;
                    }
                    else if (d < Int32.MinValue)
                    {
                        v = Int32.MinValue;
                    }
                    else
                    {
                        v = Convert.ToInt32(d);
                        if (!explicitConvert && d % 1 != 0)
                        {
                            v = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                v = null;
            }

            return v;
        }

        /// <summary>
        /// Any failure, whether a syntax error, a null result or a non-numeric result, becomes NaN
        /// instead of an exception. Callers test for NaN rather than catching.
        /// </summary>
        public static double ComputeNumeric(string tranExp)
        {
            double d = double.NaN;
            try
            {
                DataTable _Table = new DataTable();
                object v = _Table.Compute(ReplaceInvalidChar(tranExp), string.Empty);

                if (v == null)
                {
                    return double.NaN;
                }

                d = Convert.ToDouble(v);
            }
            catch (Exception)
            {
                d = double.NaN;
            }

            return d;
        }

        public static bool ComputeDateExpression(string exp)
        {
            bool isSucc = false;
            try
            {
                // The "user" variants are rewritten to their base tokens so both spellings are
                // validated the same way.
                exp = FICUtility.Replace(exp, "@usertoday", "@today");
                exp = FICUtility.Replace(exp, "@usermonthstart", "@monthstart");

                MatchCollection matches = Regex.Matches(exp, @"@today", RegexOptions.IgnoreCase);
                MatchCollection matchesMonthStart = Regex.Matches(exp, @"@monthstart", RegexOptions.IgnoreCase);

                // Exactly one @today takes the @today branch further down. Otherwise exactly one
                // @monthstart takes its branch. Any other count, including zero or two, is treated
                // as a literal date.
                if (matches.Count != 1)
                {
                    if (matchesMonthStart.Count != 1)
                    {
                        DateTime dtTmp = DateTime.Now;
                        try
                        {
                            // new DateTimeFormatInfo() is culture-invariant, so month-first text
                            // parses. If parsing fails, dtTmp stays at the current time, and the
                            // prefix test below then almost surely fails.
                            dtTmp = DateTime.Parse(exp, new DateTimeFormatInfo());
                        }
                        catch
                        {
                        }

                        // Dots and slashes are turned into dashes so that one set of dash patterns
                        // covers all three separators.
                        string strTmp = exp.Replace(".", "-").Replace("/", "-");

                        // The normalized text must begin with the parsed date written in one of
                        // eight layouts, with or without leading zeros. A time part after the date
                        // is allowed. Text whose digits do not match the parsed date fails.
                        if (!(strTmp.StartsWith(dtTmp.ToString("MM-dd-yyyy"))
                                || strTmp.StartsWith(dtTmp.ToString("MM-d-yyyy"))
                                || strTmp.StartsWith(dtTmp.ToString("M-dd-yyyy"))
                                || strTmp.StartsWith(dtTmp.ToString("M-d-yyyy"))
                                || strTmp.StartsWith(dtTmp.ToString("yyyy-MM-dd"))
                                || strTmp.StartsWith(dtTmp.ToString("yyyy-MM-d"))
                                || strTmp.StartsWith(dtTmp.ToString("yyyy-M-dd"))
                                || strTmp.StartsWith(dtTmp.ToString("yyyy-M-d"))
                            ))
                        {
                            throw new Exception();
                        }

                        return true;
                    }
                    else
                    {
                        // Spaces are removed so that "@monthstart * 2" is caught just like
                        // "@monthstart*2". Only additive offsets are allowed.
                        string strMonthStart = exp.Replace(" ", "");
                        if (strMonthStart.IndexOf("@monthstart*", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            strMonthStart.IndexOf("@monthstart/", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            strMonthStart.IndexOf("*@monthstart", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            strMonthStart.IndexOf("/@monthstart", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return false;
                        }

                        // The token becomes 0, so "@monthstart+3" turns into "0+3", which computes
                        // to 3 and passes.
                        string expMonthStart = Regex.Replace(exp, @"@monthstart", "0", RegexOptions.IgnoreCase);

                        // A result that still parses as a plain integer, such as "05" from
                        // "@monthstart5" or "-0" from "-@monthstart", means the token was glued to
                        // a number. It is rejected.
                        if (!expMonthStart.Equals("0"))
                        {
                            int iTmp;
                            if (int.TryParse(expMonthStart, out iTmp))
                            {
                                return false;
                            }
                        }

                        object v = new DataTable().Compute(ReplaceInvalidChar(expMonthStart), string.Empty);

                        if (v == null)
                        {
                            return false;
                        }

                        // The result must convert to Int32. A non-numeric result throws into the
                        // catch and yields false.
                        Convert.ToInt32(v);
                        return true;
                    }
                }

                // Same rule as for @monthstart: @today may only be shifted by adding or
                // subtracting. Example: "@today-7" becomes "0-7" and passes.
                string expTmp = exp.Replace(" ", "");
                if (expTmp.IndexOf("@today*", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    expTmp.IndexOf("@today/", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    expTmp.IndexOf("*@today", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    expTmp.IndexOf("/@today", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return false;
                }

                expTmp = Regex.Replace(exp, @"@today", "0", RegexOptions.IgnoreCase);

                // A glued number such as "@today1" becomes "01", parses as an int and is rejected.
                if (!expTmp.Equals("0"))
                {
                    int iTmp;
                    if (int.TryParse(expTmp, out iTmp))
                    {
                        return false;
                    }
                }

                // Only @today is replaced on this path. A second token such as @monthstart stays
                // in the text, makes Compute throw, and the value fails.
                object v2 = new DataTable().Compute(ReplaceInvalidChar(expTmp), string.Empty);

                if (v2 == null)
                {
                    return false;
                }

                Convert.ToInt32(v2);
                return true;
            }
            catch (Exception)
            {
                isSucc = false;
            }

            return isSucc;

        }

        public static bool ValidateAllPivotsHaveMultiSM(string expression)
        {
            #region Validation

            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            bool reslut = false;

            // Each token is counted on its own, case-insensitively. "@cfy" does not count as
            // "@cy", because the 'f' sits between '@c' and 'y'.
            reslut = GetNumbersSMInString(@"@[Cc][Dd]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }
            reslut = GetNumbersSMInString(@"@[Cc][Ff][Pp]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }
            reslut = GetNumbersSMInString(@"@[Cc][Ff][Yy]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }
            reslut = GetNumbersSMInString(@"@[Cc][Mm]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }
            reslut = GetNumbersSMInString(@"@[Cc][Qq]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }
            reslut = GetNumbersSMInString(@"@[Cc][Yy]", expression) > 1;
            if (reslut)
            {
                return reslut;
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Counts non-overlapping matches of the pattern in sm.
        /// </summary>
        private static int GetNumbersSMInString(string pattern, string sm)
        {
            Regex rg = new Regex(pattern);
            return rg.Matches(sm).Count;
        }

        /// <summary>
        /// Checks that every format string can be applied to its field type, in the order X, Y,
        /// then pivots. It returns at the first failure with "X ", "Y " or "Pivot " in front of the
        /// shared message, or "" when all pass. Null arrays are skipped.
        /// </summary>
        public static string ValidateXYZPivotFormat(XData[] xs, YData[] ys, XData z, PivotData[] pivots, string languageCode)
        {
            // parameter validation
            // x
            string strErrMsg = "";
            string errMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A159");
            if (string.IsNullOrEmpty(errMsg))
            {
                errMsg = "The input string was not in a correct format.";
            }

            if (xs != null)
            {
                for (int i = 0; i < xs.Length; i++)
                {
                    if (!CommonOperation.CheckFormat(xs[i].FieldFormat, (DBDataType)(xs[i].DBType)))
                    {
                        strErrMsg = "X " + errMsg;
                        return strErrMsg;
                    }
                }
            }

            if (ys != null)
            {
                // y
                for (int i = 0; i < ys.Length; i++)
                {
                    // Each Y is checked by ColumnType. A "Column" uses its own DBType. An
                    // "Expression" must first contain at least one bracketed reference. Other
                    // column types are not checked here.
                    if (ys[i].ColumnType == "Column")
                    {
                        if (!CommonOperation.CheckFormat(ys[i].FieldFormat, (DBDataType)(ys[i].DBType)))
                        {
                            strErrMsg = "Y " + errMsg;
                            return strErrMsg;
                        }
                    }
                    else if (ys[i].ColumnType == "Expression")
                    {
                        ObservableCollection<string> strColl = GetYExpressionFields(ys[i].Expression);

                        if (strColl.Count <= 0)
                        {
                            strErrMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A044");
                            if (string.IsNullOrEmpty(strErrMsg))
                            {
                                strErrMsg = "Y's expression '{0}' is not correct.";
                            }
                            strErrMsg = string.Format(strErrMsg, ys[i].Expression);

                            return strErrMsg;
                        }

                        if (!CommonOperation.CheckFormat(ys[i].FieldFormat, (DBDataType)(ys[i].DBType)))
                        {
                            strErrMsg = "Y " + errMsg;
                            return strErrMsg;
                        }
                    }
                    else if (ys[i].ColumnType == "Target Data")
                    {
                        // A "Target Data" Y is checked as a Number format only when no z data is
                        // supplied. With z present, its format is not checked here.
                        if (z == null)
                        {
                            if (!CommonOperation.CheckFormat(ys[i].FieldFormat, DBDataType.Number))
                            {
                                strErrMsg = "Y " + errMsg;
                                return strErrMsg;
                            }
                        }
                    }
                }
            }

            if (pivots != null)
            {
                for (int i = 0; i < pivots.Length; i++)
                {
                    if (!CommonOperation.CheckFormat(pivots[i].FieldFormat, (DBDataType)(pivots[i].DBType)))
                    {
                        strErrMsg = "Pivot " + errMsg;
                        return strErrMsg;
                    }
                }
            }

            strErrMsg = "";

            return strErrMsg;
        }

        /// <summary>
        /// Every reference in an Expression Y must name another Y whose Expression text equals the
        /// bracket contents and whose type is Number or Integer. Example: "[Sales]*2" needs a Y
        /// with Expression "Sales" typed Number. Returns "" when all pass or ys is null.
        /// </summary>
        public static string ValidateYExpression(YData[] ys, string languageCode)
        {
            string strErrMsg = "";

            if (ys == null)
            {
                return strErrMsg;
            }

            Regex regex = new Regex(@"\[[^\]]+\]");
            DBDataType type;
            Regex regex2 = new Regex(@"\[|\]");

            for (int i = 0; i < ys.Length; i++)
            {
                if (ys[i].ColumnType != "Expression")
                {
                    continue;
                }

                MatchCollection matches = regex.Matches(ys[i].Expression);

                for (int j = 0; j < matches.Count; j++)
                {
                    try
                    {
                        // Strips every '[' and ']' from the match to get the bare name compared
                        // below.
                        string field = regex2.Replace(matches[j].Value, "");

                        // First throws when no Y matches the name. The catch below then reports
                        // the same type message, so an unknown reference and a wrong type look
                        // alike.
                        type = (DBDataType)(ys.First(y => y.Expression == (field)).DBType);

                        if (!(type == DBDataType.Number || type == DBDataType.Integer))
                        {
                            strErrMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A153");
                            if (string.IsNullOrEmpty(strErrMsg))
                            {
                                strErrMsg = "The field type must be float or integer  in the '{0}'";
                            }
                            strErrMsg = string.Format(strErrMsg, ys[i].Expression);
                            return strErrMsg;
                        }
                    }
                    catch
                    {
                        strErrMsg = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A153");
                        if (string.IsNullOrEmpty(strErrMsg))
                        {
                            strErrMsg = "The field type must be float or integer  in the '{0}'";
                        }
                        strErrMsg = string.Format(strErrMsg, ys[i].Expression);
                        return strErrMsg;
                    }
                }
            }

            return strErrMsg;
        }

        /// <summary>
        /// Returns false only when a non-empty format cannot be applied to a sample value of the
        /// given type. Null or blank formats are accepted. Each numeric, date or text case tries
        /// string.Format and catches the FormatException.
        /// </summary>
        internal static bool CheckFormat(string format, DBDataType typ)
        {
            bool strReult = true;
            if (format == null)
            {
                format = "";
            }

            if (string.IsNullOrEmpty(format.Trim()))
            {
                return strReult;
            }

            switch (typ)
            {
                // Apart from "{0}", a Boolean format must split on ';' into exactly two parts,
                // like "Yes;No". A single "Yes" fails here, although FormatedVal could display it.
                case (DBDataType.Boolean):
                    string[] str = format.Split(new char[] { ';' });
                    if (format.Trim() != "{0}")
                    {
                        if (str == null || str.Length != 2)
                        {
                            strReult = false;
                        }
                    }
                    break;
                case (DBDataType.Date):
                    // A sample DateTime is formatted. A bad placeholder such as "{1}" or an
                    // unclosed "{0" throws and fails the check.
                    try
                    {
                        string.Format(format, System.DateTime.Now);
                    }
                    catch
                    {
                        strReult = false;
                    }
                    break;
                case (DBDataType.Number):
                    try
                    {
                        // Number and Integer both try a negative fractional sample, so formats
                        // that only suit whole numbers still pass as long as string.Format does
                        // not throw.
                        string.Format(format, -12346.6789);
                    }
                    catch
                    {
                        strReult = false;
                    }
                    break;
                case (DBDataType.Integer):
                    try
                    {
                        string.Format(format, -12345.6789);
                    }
                    catch
                    {
                        strReult = false;
                    }
                    break;
                default:
                    try
                    {
                        string realFormat = "";
                        // Formats recognized as special by ResolveSpecialStringFormat skip the
                        // trial format. Any other text format must accept the sample string "xxx".
                        bool isS = ResolveSpecialStringFormat(format, ref realFormat);

                        if (!isS)
                        {
                            string.Format(format, "xxx");
                        }
                    }
                    catch
                    {
                        strReult = false;
                    }
                    break;
            }

            return strReult;
        }

        /// <summary>
        /// Sets realFormat to the format, with null read as empty. Returns true only when one of
        /// the FormatPattern regexes matches; in that case realFormat becomes the first match's
        /// text.
        /// </summary>
        public static bool ResolveSpecialStringFormat(string format, ref string realFormat)
        {
            if (format == null)
            {
                format = "";
            }
            realFormat = format;
            MatchCollection match = null;
            List<string> FormatPattern = new List<string>();
            bool stat = false;

            if (!string.IsNullOrEmpty(format.Trim()))
            {
                for (int i = 0; i < FormatPattern.Count; i++)
                {
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(FormatPattern[i], RegexOptions.IgnoreCase);
                    match = rg.Matches(format);
                    if (match.Count > 0)
                    {
                        realFormat =match[0].Value;
                        stat = true;
                        break;
                    }
                }
            }

            return stat;

        }
    }
}
