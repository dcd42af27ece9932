/*
 * Validates chart filter rows, pivot values and period values typed by users, and reports the
 * first problem as a localized message or as false. AdditionalFilterValidate normalizes the rows
 * and checks required fields, join words and bracket balance. It then passes each value to
 * ValidateFilterValue, which branches on the column's data type. Numeric and date checks replace
 * @-tokens with fixed numbers and evaluate the text with DataTable.Compute, so a value is valid
 * when it evaluates to a result of the right kind. ValidatePivotValue and ValidatePeriod reuse the
 * same helpers. No state is shared between calls: each call builds its own Regex and DataTable
 * objects.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Data;
using System.Linq;

namespace FI.FIC.Models
{
    /// <summary>
    /// All members are static and the only fields are constants, so the methods can be called in
    /// any order.
    /// </summary>
    public class ChartFilterHandle
    {
        #region Constant
        /// <summary>
        /// Operator strings compared against ChartFilter.OperationString, mostly with
        /// OrdinalIgnoreCase.
        /// </summary>
        private const string Equal = "=";
        private const string Greater = ">";
        private const string GreaterEqual = ">=";
        private const string Less = "<";
        private const string LessEqual = "<=";
        private const string NotEqual = "<>";
        private const string IsNull = "Is Null";
        private const string IsNotNull = "Is Not Null";
        private const string In = "In";
        private const string Between = "Between";

        /// <summary>
        /// Regex patterns for @-tokens, with each letter accepted in either case.
        /// ReplaceSystemString swaps matches for 123 so the text can be evaluated, and
        /// IsInvalidSysExpress flags tokens that stand next to '*' or '/'.
        /// </summary>
        private const string CM = "@[Cc][Mm]";
        private const string CY = "@[Cc][Yy]";
        private const string CD = "@[Cc][Dd]";
        private const string CQ = "@[Cc][Qq]";
        private const string CP = "@[Cc][Pp]";
        private const string CFY = "@[Cc][Ff][Yy]";
        private const string CFP = "@[Cc][Ff][Pp]";

        #endregion

        /// <summary>
        /// Returns an empty string when every row passes, otherwise the message for the first
        /// failing row. Checks run in passes so that structural errors (missing parts, join words,
        /// brackets) are reported before any value error.
        /// </summary>
        public static string AdditionalFilterValidate(FI.FIC.Contracts.DataObjects.BLObject.ChartUserSelfInfo chartUserSelfInfo, string languageCode)
        {
            // The empty string is the success result; every failure path returns a message
            // instead.
            string feedBack = "";
            string tempLeftChar = "";
            // A null info object or a null filter list counts as valid and yields the empty
            // string.
            if (chartUserSelfInfo == null || chartUserSelfInfo.UserChartFilter == null)
            {
                return feedBack;
            }
            Regex re;
            Contracts.DataObjects.BaseObject.ChartFilter[] filters = (chartUserSelfInfo.UserChartFilter.ToArray());

            #region Set IsNull/IsNotNull value as empty
            // Normalizes values before validation. A null FilterValue becomes a single space, and
            // Is Null / Is Not Null rows get an empty value because those operators take no
            // operand. An exception on a row, such as one thrown for a null entry, is swallowed
            // and the row is left as it is.
            for (int i = 0; i < filters.Length; i++)
            {
                try
                {
                    if (filters[i].FilterValue == null)
                    {
                        filters[i].FilterValue = " ";
                    }
                    if (string.Equals(filters[i].OperationString, IsNull, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(filters[i].OperationString, IsNotNull, StringComparison.OrdinalIgnoreCase))
                    {
                        filters[i].FilterValue = "";
                    }
                }
                catch
                {
                }
            }
            #endregion
            #region Validate the integrity of additional filter's expression

            // First pass, per row in this order: column, operator, join word, left brackets, right
            // brackets. The first failure returns its resource message.
            for (int i = 0; i < filters.Length; i++)
            {
                if (string.IsNullOrEmpty(filters[i].ColumnName))
                {
                    feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A217");
                    return feedBack;
                }

                if (string.IsNullOrEmpty(filters[i].OperationString))
                {
                    feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A218");
                    return feedBack;
                }

                // Every row except the last needs a join word. The last row may leave it empty.
                if (string.IsNullOrEmpty(filters[i].JoinChar) && (i < (filters.Length - 1)))
                {
                    feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A219");
                    return feedBack;
                }

                // A join word that is given must be "and" or "or" in any case, on the last row
                // too.
                if (!string.IsNullOrEmpty(filters[i].JoinChar) && !string.Equals(filters[i].JoinChar, "and", StringComparison.OrdinalIgnoreCase) && !string.Equals(filters[i].JoinChar, "or", StringComparison.OrdinalIgnoreCase))
                {
                    feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A220");
                    return feedBack;

                }

                if (!string.IsNullOrEmpty(filters[i].LeftChar))
                {
                    // Removes every '(' so that any leftover non-whitespace means LeftChar holds
                    // other characters. For example, '( (' passes and '(a' fails.
                    re = new Regex("[\\(]*");

                    tempLeftChar = re.Replace(filters[i].LeftChar, "");
                    if (!string.IsNullOrEmpty(tempLeftChar.Trim()))
                    {
                        feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A221");
                        return feedBack;
                    }
                }

                if (!string.IsNullOrEmpty(filters[i].RightChar))
                {

                    // Same rule for RightChar with ')'. The tempLeftChar variable is reused here
                    // only as scratch space.
                    re = new Regex("[\\)]*");
                    tempLeftChar = re.Replace(filters[i].RightChar, "");
                    if (!string.IsNullOrEmpty(tempLeftChar.Trim()))
                    {
                        feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A222");
                        return feedBack;
                    }
                }
            }

            // Joins every row's brackets in row order. For example, row one with LeftChar '((' and
            // row two with RightChar '))' give '(())'.
            tempLeftChar = "";
            for (int i = 0; i < filters.Length; i++)
            {
                tempLeftChar += (filters[i].LeftChar + filters[i].RightChar);
            }

            // Repeatedly removes innermost '()' pairs, with spaces allowed between them, until
            // none remain: '(())' becomes '()' and then ''. A leftover '(' means an unclosed
            // bracket and a leftover ')' an extra closing one. For example, '(()' reduces to '('
            // and returns the first message.
            re = new Regex("\\(\\s*\\)");
            while (re.Matches(tempLeftChar).Count > 0)
            {
                tempLeftChar = re.Replace(tempLeftChar, "");
            }
            if (tempLeftChar.Contains("("))
            {
                feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A223");
                return feedBack;
            }

            if (tempLeftChar.Contains(")"))
            {
                feedBack = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A224");
                return feedBack;
            }

            // flag holds the result for the first or only value, and flag2 the result for the
            // second Between value. flag2 is set to true for each row, so rows without a second
            // value never fail on it.
            bool flag = false;
            bool flag2 = false;

            for (int i = 0; i < filters.Length; i++)
            {
                // Third pass checks values and skips Is Null / Is Not Null rows, whose values were
                // emptied above.
                if (!string.Equals(filters[i].OperationString, IsNull, StringComparison.OrdinalIgnoreCase) && !string.Equals(filters[i].OperationString, IsNotNull, StringComparison.OrdinalIgnoreCase))
                {
                    string tempString = "";

                    flag2 = true;
                    string value1 = filters[i].FilterValue;
                    string value2 = "";

                    try
                    {
                        // Message template whose placeholders are {0} value, {1} type name, {2}
                        // column and {3} operator. If the lookup returns empty or throws,
                        // tempString stays empty and the English fallback below is used.
                        tempString = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_WIZARD_CHARTWIZARDHELPER_A225");
                        if (string.Equals(filters[i].OperationString, Between, StringComparison.OrdinalIgnoreCase))
                        {
                            // Between values arrive as 'low,high' and only the first two parts are
                            // used: '1,5' checks 1 and then 5. A value with no comma is checked as
                            // the low value only, with value2 left empty.
                            string[] value = filters[i].FilterValue.Split(',');
                            if (value != null && value.Length > 1)
                            {
                                value1 = value[0];
                                value2 = value[1];
                            }
                        }
                        string stringValue = value1;
                        // For every operator except In, commas become '&#44;' so that
                        // ValidateFilterValue's split sees one piece. Only In lists are split into
                        // several values.
                        if (!string.Equals(filters[i].OperationString, In, StringComparison.OrdinalIgnoreCase))
                        {
                            stringValue = stringValue.Replace(",", "&#44;");
                        }

                        // The stored int column type is cast to DBDataType. The text checked is
                        // either the low Between value or the whole value.
                        flag = ValidateFilterValue(stringValue, filters[i].OperationString, (Contracts.DataObjects.Enumeration.DBDataType)filters[i].ColumnType);


                        // The second Between value is checked only if the first one passed, using
                        // the same operator and type.
                        if (flag)
                        {
                            if (string.Equals(filters[i].OperationString, Between, StringComparison.OrdinalIgnoreCase))
                            {
                                stringValue = value2.Replace(",", "&#44;");
                                flag2 = ValidateFilterValue(stringValue, filters[i].OperationString, (Contracts.DataObjects.Enumeration.DBDataType)filters[i].ColumnType);
                            }
                        }
                    }
                    catch
                    {
                    }

                    // When the first value fails, the message names value1, and Date columns get a
                    // format hint appended.
                    if (!flag)
                    {
                        if (string.IsNullOrEmpty(tempString))
                        {
                            feedBack = string.Format("The filter's value '{0}' is not consistent with the type '{1}' and OperationString '{3}' of the field '{2}'.", value1, GetFriendlyName(filters[i].ColumnType), filters[i].ColumnName, filters[i].OperationString);
                            if (filters[i].ColumnType == (int)Contracts.DataObjects.Enumeration.DBDataType.Date)
                            {
                                feedBack += " Date format must be 'MM/dd/yyyy' or 'yyyy-MM-dd'";
                            }
                        }
                        else
                        {
                            feedBack = string.Format(tempString, value1, GetFriendlyName(filters[i].ColumnType), filters[i].ColumnName, filters[i].OperationString);
                            if (filters[i].ColumnType == (int)Contracts.DataObjects.Enumeration.DBDataType.Date)
                            {
                                feedBack += " Date format must be 'MM/dd/yyyy' or 'yyyy-MM-dd'";
                            }
                        }
                        return feedBack;
                    }

                    // A failure on the second Between value uses the same template with value2 and
                    // adds no date hint.
                    if (!flag2)
                    {
                        if (string.IsNullOrEmpty(tempString))
                        {
                            feedBack = string.Format("The filter's value '{0}' is not consistent with the type '{1}' and OperationString '{3}' of the field '{2}'.", value2, GetFriendlyName(filters[i].ColumnType), filters[i].ColumnName, filters[i].OperationString);
                        }
                        else
                        {
                            feedBack = string.Format(tempString, value2, GetFriendlyName(filters[i].ColumnType), filters[i].ColumnName, filters[i].OperationString);
                        }
                        return feedBack;
                    }
                }
            }
            #endregion
            // Reached only when every row passes, so the empty string is returned.
            return feedBack;


        }

        /// <summary>
        /// Checks one value, or an In list, against the column type. It returns true for Is Null /
        /// Is Not Null, for String columns and for any type without a case in the switch.
        /// </summary>
        private static bool ValidateFilterValue(string filterValue, string oprtor, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType fieldType)
        {
            bool flag = true;
            string[] valueArr = null;

            // A null operator becomes empty so the comparisons below see a string; an empty
            // operator is then handled like a single-value operator.
            if (string.IsNullOrEmpty(oprtor))
            {
                oprtor = "";
            }

            if (string.Equals(oprtor, IsNull, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(oprtor, IsNotNull, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (fieldType == Contracts.DataObjects.Enumeration.DBDataType.String)
            {
                return true;
            }

            try
            {
                // Boolean columns accept only single-value operators, so In and Between are
                // rejected before any parsing.
                if (fieldType == Contracts.DataObjects.Enumeration.DBDataType.Boolean)
                {
                    if (string.Equals(oprtor, In, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(oprtor, Between, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                // Split yields several parts only for In. Any other operator with a comma is
                // rejected, for example '=' with '1,2'. A null filterValue makes Split throw, and
                // the catch returns false.
                valueArr = filterValue.Split(',');

                if (!(string.Equals(oprtor, In, StringComparison.OrdinalIgnoreCase)) && valueArr.Length > 1)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            switch (fieldType)
            {
                // Convert.ToBoolean accepts only 'true' or 'false' in any case. Any other part
                // throws, and the whole value becomes false.
                case Contracts.DataObjects.Enumeration.DBDataType.Boolean:

                    try
                    {
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            Convert.ToBoolean(valueArr[i]);
                        }
                    }
                    catch
                    {
                        flag = false;
                    }

                    break;

                // Every part must pass ComputeDateExpression. The AND keeps flag false once any
                // part has failed.
                case Contracts.DataObjects.Enumeration.DBDataType.Date:
                    try
                    {
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            flag = flag && ComputeDateExpression(valueArr[i]);
                        }
                    }
                    catch
                    {
                        flag = false;
                    }
                    break;
                // For each part: reject a bracket-wrapped literal, limit token use, replace
                // tokens, then evaluate. The value passes only if every part evaluates to a
                // number.
                case Contracts.DataObjects.Enumeration.DBDataType.Decimal:

                    try
                    {
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            string str = valueArr[i];
                            if (str != null && !string.IsNullOrEmpty(str.Trim()))
                            {

                                // A plain number wrapped in brackets, such as '(12.5)', is
                                // rejected. A bracketed expression such as '(2+3)' is still not a
                                // number after stripping, so it goes on to evaluation.
                                if (str.Contains('(') || str.Contains(')'))
                                {
                                    double dNumber;
                                    if (double.TryParse(str.Replace("(", "").Replace(")", ""), out dNumber))
                                    {
                                        return false;
                                    }
                                }
                            }
                            // Counts tokens while replacing them. More than one counted token in a
                            // part is rejected, for example '@cm+@cy'.
                            int replacedCount = 0;
                            str = ReplaceSystemString(str, out replacedCount);

                            if (replacedCount > 1)
                            {
                                return false;
                            }
                            // A second replacement covers what the counting pattern leaves out,
                            // which includes @CP.
                            str = ReplaceSystemString(str);
                            // DataTable.Compute evaluates the text as a data expression. The
                            // result must convert to double, and any failure throws into the
                            // catch. For example, '@CM+2' becomes '123+2' and gives 125.
                            DataTable evaluateTable = new DataTable();
                            var value = evaluateTable.Compute(str, null);

                            if (value == null)
                            {
                                return false;
                            }
                            else
                            {
                                Convert.ToDouble(value);
                            }
                            // Each part that reaches this point sets flag to true; a failing part
                            // leaves the loop through a return or the catch.
                            flag = true;
                        }
                    }
                    catch
                    {
                        flag = false;
                    }
                    break;

                // Blank parts are skipped. Every other part must be accepted by the Guid
                // constructor, or the value fails.
                case Contracts.DataObjects.Enumeration.DBDataType.Guid:

                    try
                    {
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(valueArr[i]) && !string.IsNullOrEmpty(valueArr[i].Trim()))
                            {
                                Guid temp = new Guid(valueArr[i]);
                            }
                        }
                    }
                    catch
                    {
                        flag = false;
                    }
                    break;
                // Integer columns follow the Decimal steps, but the evaluated result must be a
                // whole number with no '.' in the text.
                case Contracts.DataObjects.Enumeration.DBDataType.Integer:
                    try
                    {
                        for (int i = 0; i < valueArr.Length; i++)
                        {
                            string str = valueArr[i];
                            int replacedCount = -1;
                            if (str != null && !string.IsNullOrEmpty(str.Trim()))
                            {

                                // A literal wrapped in brackets, such as '(42)', is rejected. A
                                // comma is checked too, although after the earlier split a part
                                // holds a comma only if it came through unsplit.
                                if (str.Contains('(') || str.Contains(')') || str.Contains(','))
                                {
                                    int iNumber;
                                    if (int.TryParse(str.Replace("(", "").Replace(")", "").Replace(",", ""), out iNumber))
                                    {
                                        return false;
                                    }
                                }
                            }

                            str = ReplaceSystemString(str, out replacedCount);

                            if (replacedCount > 1)
                            {
                                return false;
                            }
                            str = ReplaceSystemString(str);
                            // Stops at the first part that is not a whole number.
                            flag = ComputeIntegerExpression(str);
                            if (flag == false)
                            {
                                return flag;
                            }
                        }
                    }
                    catch
                    {
                        flag = false;
                    }
                    break;
            }
            return flag;
        }

        /// <summary>
        /// Rejects any '.' outright, so '1.0' fails even though it is whole, then requires the
        /// evaluated value to be a whole number.
        /// </summary>
        private static bool ComputeIntegerExpression(string tranExp)
        {
            if (tranExp.IndexOf(".") >= 0)
            {
                return false;
            }
            else
            {
                try
                {
                    int? dValue = ComputeInteger(tranExp);
                    return dValue.HasValue;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Strict form in which a fractional result gives null.
        /// </summary>
        private static int? ComputeInteger(string tranExp)
        {
            return ComputeInteger(tranExp, false);
        }

        /// <summary>
        /// Results above or below the int range are clamped to int.MaxValue or int.MinValue, so
        /// '3000000000' still counts as an integer. When explicitConvert is false, a fractional
        /// result such as '7/2' = 3.5 gives null; when it is true, Convert.ToInt32 rounds the
        /// result.
        /// </summary>
        private static int? ComputeInteger(string tranExp, bool explicitConvert)
        {
            int? intResult = null;
            try
            {
                // A NaN from ComputeNumeric fails both range tests and reaches Convert.ToInt32,
                // which throws, so the catch returns null.
                double dValue = ComputeNumeric(tranExp);
                if (dValue != double.NaN)
                {
                    if (dValue > int.MaxValue)
                    {
                        intResult = int.MaxValue;
                    }
                    else if (dValue < int.MinValue)
                    {
                        intResult = int.MinValue;
                    }
                    else
                    {
                        intResult = Convert.ToInt32(dValue);
                        if (!explicitConvert)
                        {
                            if (dValue % 1 != 0)
                            {
                                intResult = null;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                intResult = null;
            }

            return intResult;
        }

        /// <summary>
        /// Evaluates the text with DataTable.Compute and converts the result to double. Any parse,
        /// evaluation or conversion error yields NaN instead of an exception.
        /// </summary>
        private static double ComputeNumeric(string tranExp)
        {
            double dResult = double.NaN;
            try
            {
                DataTable dataTable = new DataTable();
                dResult = Convert.ToDouble(dataTable.Compute(tranExp, null));
            }
            catch (Exception)
            {
                dResult = double.NaN;
            }
            return dResult;
        }

        private static bool ComputeDateExpression(string exp)
        {

            bool result = false;
            try
            {
                // Maps @usertoday and @usermonthstart onto @today and @monthstart so that both
                // spellings go through the same checks.
                exp = FICUtility.Replace(exp, "@usertoday", "@today");
                exp = FICUtility.Replace(exp, "@usermonthstart", "@monthstart");
                // This branch runs unless @today or @monthstart appears exactly once, and it
                // treats the text as a literal date.
                if (Regex.Matches(exp, "@today", RegexOptions.IgnoreCase).Count != 1 &&
                    Regex.Matches(exp, "@monthstart", RegexOptions.IgnoreCase).Count != 1)
                {
                    DateTime date = DateTime.Now;
                    try
                    {
                        // A new DateTimeFormatInfo is culture-independent, so the text is parsed
                        // by invariant month-first rules. If parsing fails, date keeps
                        // DateTime.Now.
                        DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                        date = DateTime.Parse(exp, dtFormat);
                    }
                    catch
                    {
                    }

                    // After '.' and '/' become '-', the text must start with the parsed date
                    // written in one of eight month-day-year or year-month-day forms. For example,
                    // '3/5/2024' parses as March 5 and matches 'M-d-yyyy'. Only the start is
                    // compared, so '2024-03-05 10:00' matches 'yyyy-MM-dd'. Text that failed to
                    // parse is compared against today's date, and a mismatch throws.
                    string tempExectlyDate = exp.Replace(".", "-").Replace("/", "-");
                    if (!tempExectlyDate.StartsWith(date.ToString("MM-dd-yyyy")) &&
                        !tempExectlyDate.StartsWith(date.ToString("MM-d-yyyy")) &&
                        !tempExectlyDate.StartsWith(date.ToString("M-dd-yyyy")) &&
                        !tempExectlyDate.StartsWith(date.ToString("M-d-yyyy")) &&
                        !tempExectlyDate.StartsWith(date.ToString("yyyy-MM-dd")) &&
                        !tempExectlyDate.StartsWith(date.ToString("yyyy-MM-d")) &&
                        !tempExectlyDate.StartsWith(date.ToString("yyyy-M-dd")) &&
                        !tempExectlyDate.StartsWith(date.ToString("yyyy-M-d")))
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    // If both tokens appear once each, @today is chosen and @monthstart stays in
                    // the text.
                    string dynamicDate = Regex.Matches(exp, "@today", RegexOptions.IgnoreCase).Count == 1 ? "@today" : "@monthstart";
                    var tempExp = exp.Replace(" ", "");
                    // With spaces removed, a token directly next to '*' or '/' is rejected, while
                    // offsets such as '@today-7' go on.
                    if (tempExp.IndexOf(dynamicDate + "*", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tempExp.IndexOf(dynamicDate + "/", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tempExp.IndexOf("*" + dynamicDate, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tempExp.IndexOf("/" + dynamicDate, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return false;
                    }
                    // The token becomes 0 so the rest evaluates as an offset: '@today+5' becomes
                    // '0+5'. A result that is a bare integer other than '0', such as '05' from
                    // '@today5', is rejected as a number attached to the token.
                    tempExp = Regex.Replace(exp, dynamicDate, "0", RegexOptions.IgnoreCase);

                    int numResult;
                    if (tempExp != "0" && int.TryParse(tempExp, out numResult))
                    {
                        return false;
                    }
                    DataTable evaluateTable = new DataTable();
                    // The offset expression must evaluate to something Convert.ToInt32 accepts;
                    // otherwise the error goes to the catch.
                    var value = evaluateTable.Compute(ReplaceInvalidChar(tempExp), string.Empty);
                    if (value == null)
                    {
                        return false;
                    }
                    else
                    {
                        Convert.ToInt32(value);
                    }
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        private static string ReplaceSystemString(string filterValue)
        {
            bool invaidSysExp = IsInvalidSysExpress(filterValue);
            if (invaidSysExp)
            {
                return filterValue;
            }

            string sysParamStr = CD + "|" + CM + "|" + CQ + "|" + CY + "|" + CP;
            // @CFP and @CFY are recognized only when FICParams.AllowPeriodSet is true.
            if (FICParams.AllowPeriodSet)
            {
                sysParamStr = sysParamStr + "|" + CFP + "|" + CFY + "";
            }
            Regex reg = new Regex(sysParamStr);

            //we need to replace the system string in input string to compute the last expression.
            string temp = reg.Replace(filterValue, "123");

            return temp;
        }

        private static string ReplaceSystemString(string filterValue, out int count)
        {
            bool invaidSysExp = IsInvalidSysExpress(filterValue);
            if (invaidSysExp)
            {
                // Text flagged for '*' or '/' reports zero matches and comes back unchanged, so
                // the count limit never rejects it.
                count = 0;
                return filterValue;
            }
            string sysParamStr = CD + "|" + CM + "|" + CQ + "|" + CY + "";
            if (FICParams.AllowPeriodSet)
            {
                sysParamStr = sysParamStr + "|" + CFP + "|" + CFY + "";
            }
            Regex reg = new Regex(sysParamStr);

            //we need to replace the system string in input string to compute the last expression.
            MatchCollection matchs = reg.Matches(filterValue);
            // count is taken before replacement, from the original text.
            count = matchs.Count;
            string temp = reg.Replace(filterValue, "123");

            return temp;
        }

        private static bool IsInvalidSysExpress(string exp)
        {
            string sysParamStr = CD + "|" + CM + "|" + CQ + "|" + CY + "|" + CP + "";
            return Regex.IsMatch(exp.Replace(" ", ""), "[\\*\\/](" + sysParamStr + ")", RegexOptions.IgnoreCase)
                || Regex.IsMatch(exp.Replace(" ", ""), "(" + sysParamStr + ")[\\*\\/]", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Maps the stored int column type to the name used in messages. A value outside the six
        /// cases gives an empty string.
        /// </summary>
        public static string GetFriendlyName(int typeInt)
        {
            string friendlyName = string.Empty;

            switch ((Contracts.DataObjects.Enumeration.DBDataType)typeInt)
            {
                case Contracts.DataObjects.Enumeration.DBDataType.Boolean:
                    friendlyName = "Bool";
                    break;

                case Contracts.DataObjects.Enumeration.DBDataType.Date:
                    friendlyName = "DateTime";
                    break;

                case Contracts.DataObjects.Enumeration.DBDataType.Decimal:
                    friendlyName = "Numeric";
                    break;

                case Contracts.DataObjects.Enumeration.DBDataType.Guid:
                    friendlyName = "Guid";
                    break;

                case Contracts.DataObjects.Enumeration.DBDataType.Integer:
                    friendlyName = "Integer";
                    break;

                case Contracts.DataObjects.Enumeration.DBDataType.String:
                    friendlyName = "String";
                    break;
            }
            return friendlyName;
        }

        /// <summary>
        /// Returns false for blank non-string input and for types with no branch below, such as
        /// Guid.
        /// </summary>
        public static bool ValidatePivotValue(string expression, FI.FIC.Contracts.DataObjects.Enumeration.DBDataType fieldType, bool isParameter, bool isInputPivot)
        {
            bool resValue = false;
            FI.FIC.Contracts.DataObjects.Enumeration.DBDataType finalFieldType = fieldType;
            // '@all' is accepted only when the value is neither a parameter nor an input pivot.
            if (string.Equals(expression, "@all", StringComparison.OrdinalIgnoreCase))
            {
                if (isParameter | isInputPivot)
                {
                    return false;
                }
                return true;
            }

            // Any mention of @first or @last is accepted as it is, except for input pivots; a null
            // expression is checked as empty here.
            if ((expression ?? "").IndexOf("@first", 0, StringComparison.OrdinalIgnoreCase) >= 0 || (expression ?? "").IndexOf("@last", 0, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (isInputPivot)
                {
                    return false;
                }
                return true;
            }

            string tempExp = expression == null ? string.Empty : expression.Trim();
            if ((tempExp.StartsWith("@first", StringComparison.OrdinalIgnoreCase) && tempExp.IndexOf("@last", StringComparison.OrdinalIgnoreCase) < 0) ||
                 (tempExp.StartsWith("@last", StringComparison.OrdinalIgnoreCase) && tempExp.IndexOf("@first", StringComparison.OrdinalIgnoreCase) < 0))
            {
                expression = Regex.Replace(expression, "@first", "0", RegexOptions.IgnoreCase);
                expression = Regex.Replace(expression, "@last", "10000", RegexOptions.IgnoreCase);
                finalFieldType = FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Integer;
            }

            // String accepts anything, including null, and passes through the type chain
            // unchanged. Every other type rejects null or blank text at this point.
            if (finalFieldType == FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.String)
            {
                resValue = true;
            }
            else if (expression == null || string.IsNullOrEmpty(expression.Trim()))
            {
                return false;
            }

            // Integer follows the same steps as the filter check: reject a wrapped literal, check
            // the token count, replace tokens, then require a whole number.
            if (finalFieldType == FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Integer)
            {

                int replacedCount = -1;
                if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                {

                    // Pivot values are never split, so '(5)' and '1,000' both strip to a plain
                    // integer and are rejected.
                    if (expression.Contains('(') || expression.Contains(')') || expression.Contains(','))
                    {
                        int iNumber;
                        if (int.TryParse(expression.Replace("(", "").Replace(")", "").Replace(",", ""), out iNumber))
                        {
                            return false;
                        }
                    }
                }
                tempExp = ReplaceSystemString(expression, out replacedCount);
                if (replacedCount > 1)
                {
                    return false;
                }

                tempExp = ReplaceSystemString(tempExp);
                return ComputeIntegerExpression(tempExp);
            }
            else if (finalFieldType == Contracts.DataObjects.Enumeration.DBDataType.Boolean)
            {
                try
                {
                    if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                    {
                        // A literal wrapped in brackets, such as '(true)', is rejected.
                        if (expression.Contains('(') || expression.Contains(')'))
                        {
                            bool bNumber;
                            if (bool.TryParse(expression.Replace("(", "").Replace(")", ""), out bNumber))
                            {
                                return false;
                            }
                        }
                    }
                    bool bValue;
                    // bool.TryParse accepts 'true' or 'false' in any case. Anything else is
                    // evaluated, for example '1=1' gives True, and the result's text must parse as
                    // a bool or the catch returns false.
                    if (bool.TryParse(expression, out bValue))
                    {
                        resValue = true;
                    }
                    else
                    {
                        DataTable evaluateTable = new DataTable();
                        var value = evaluateTable.Compute(ReplaceInvalidChar(expression), string.Empty);
                        bValue = bool.Parse(value.ToString());
                        resValue = true;
                    }
                }
                catch (Exception)
                {
                    resValue = false;
                }
            }
            else if (finalFieldType == Contracts.DataObjects.Enumeration.DBDataType.Date)
            {
                // Dates follow the same literal-or-token rules as filter values.
                return ComputeDateExpression(expression);
            }
            else if (finalFieldType == Contracts.DataObjects.Enumeration.DBDataType.Decimal)
            {
                try
                {
                    if (expression != null && !string.IsNullOrEmpty(expression.Trim()))
                    {
                        // Commas are checked because pivot values are not split, so '1,5' strips
                        // to 15 and is rejected.
                        if (expression.Contains('(') || expression.Contains(')') || expression.Contains(','))
                        {
                            double dNumber;
                            if (double.TryParse(expression.Replace("(", "").Replace(")", "").Replace(",", ""), out dNumber))
                            {
                                return false;
                            }
                        }
                    }
                    int replacedCount = 0;
                    expression = ReplaceSystemString(expression, out replacedCount);

                    if (replacedCount > 1)
                    {
                        return false;
                    }
                    expression = ReplaceSystemString(expression);
                    DataTable evaluateTable = new DataTable();
                    // Unlike the filter path, ';' is mapped before evaluation here.
                    var value = evaluateTable.Compute(ReplaceInvalidChar(expression), string.Empty);

                    if (value == null)
                    {
                        return false;
                    }
                    else
                    {
                        Convert.ToDouble(value);
                    }
                    resValue = true;
                }
                catch (Exception)
                {
                    resValue = false;
                }
            }
            return resValue;

        }

        /// <summary>
        /// Replace the invalid charactor which maybe cause the expression compute failed.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ReplaceInvalidChar(string input)
        {
            // Only ';' is changed, to a letter, and the rest of the text passes through unchanged.
            return input.Replace(";", "a");
        }

        /// <summary>
        /// True only when every filter passes. An empty array gives true, and checking stops at the
        /// first failure.
        /// </summary>
        public static bool ValidatePeriod(Contracts.DataObjects.BaseObject.ChartFilter[] filters)
        {
            for (int i = 0; i < filters.Length; i++)
            {
                if (!ValidatePeriod(filters[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ValidatePeriod(Contracts.DataObjects.BaseObject.ChartFilter filter)
        {
            bool ret = true;
            // Rows with no operator or with a null test carry no period value, so they pass.
            if (string.IsNullOrEmpty(filter.OperationString) ||
                    string.Equals(IsNull, filter.OperationString, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(IsNotNull, filter.OperationString, StringComparison.OrdinalIgnoreCase))
            {
                return ret;
            }
            //1000-3999/1-12
            string vpReg = "^[1-3][\\d]{3}(0[1-9]|1[0-2])$";
            // A period is a year from 1000 to 3999 followed by a two-digit month from 01 to 12.
            // '202403' passes, while '202413' and '20243' fail.
            Regex reg = new Regex(vpReg);
            bool isCp = false;
            // Checks one value. A token expression decides on its own, and a value without a token
            // must match the period pattern. isCp is captured and overwritten on each call.
            Func<string, bool> f = (value =>
            {
                bool flag = ValidatePeriodCP(value, out isCp);
                if (!isCp)
                {
                    if (reg.Matches(value).Count != 1)
                    {
                        flag = false;
                    }
                }
                return flag;
            });
            //In needs to validate all values in the expression, 
            if (string.Equals(In, filter.OperationString, StringComparison.OrdinalIgnoreCase))
            {
                // Every comma-separated value in an In list must pass, and the loop stops at the
                // first failure.
                foreach (var kvp in filter.FilterValue.Split(','))
                {
                    if (!f(kvp))
                    {
                        ret = false;
                        break;
                    }
                }
            }
                //Between needs to validate the first value and the second Value.
            else if (ret && (filter.OperationString == Between))
            {
                // The first value goes through the full check, and the second is checked only if
                // the first passed. A value with no comma is checked as the first value only.
                var kvps = filter.FilterValue.Split(',');
                if (kvps.Length > 0)
                {
                    ret = f(kvps[0]);
                }
                if (ret && kvps.Length > 1)
                {
                    // The second value repeats the same checks inline: a token expression decides
                    // on its own, otherwise the period pattern applies.
                    bool newIsCp = ValidatePeriodCP(kvps[1], out isCp);
                    if (isCp)
                    {
                        ret = newIsCp;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(filter.OperationString) && reg.Matches(kvps[1]).Count != 1)
                        {
                            ret = false;
                        }
                    }
                }
            }
            else
            {
                // Any other operator checks the whole value as one period, so a comma makes it
                // fail the pattern.
                ret = f(filter.FilterValue);
            }
            return ret;
        }

        private static bool ValidatePeriodCP(string input, out bool isCP)
        {
            Regex reg = new Regex("@cp|@cfp|@cfy|@cy");
            var matches = reg.Matches(input);
            isCP = true;
            // Two or more tokens are rejected with isCP left true, so the caller does not fall
            // back to the pattern.
            if (matches.Count > 1)
            {
                return false;
            }
            else if (matches.Count == 1)
            {
                // The single token becomes 333 and the result must be a whole number. For example,
                // '@cp-1' gives 332 and passes, while '@cp/2' gives 166.5 and fails.
                bool returnValue = ComputeIntegerExpression(reg.Replace(input, "333"));
                if (returnValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // No token was found: isCP false tells the caller to apply the period pattern.
            isCP = false;
            return true;
        }
    }
}
