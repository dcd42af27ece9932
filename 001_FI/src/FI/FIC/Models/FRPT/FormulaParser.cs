/*
 * Parses, rewrites and evaluates report formulas built from cell tokens (column letters then a row
 * number, as B12), bare row numbers, decimal constants and + - * / ( ). The tokenisers break text
 * into operands and operators. The ReConstruct methods shift the indexes inside those tokens when
 * a row or column is inserted or deleted, then join the tokens back. FormulaIsValid and
 * GetFormulaValue evaluate arithmetic text with DataTable.Compute. ConvertFormula turns a formula
 * into a flat list of FormulaParamInfo_1 items; it parks each bracket's parsed items in a
 * lock-guarded static dictionary under an @key placeholder until ExtractMulDivFormula takes them
 * back through GetPV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Models.FRPT;

namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public static class FormulaParser
    {
        /// <summary>
        /// Removes spaces, then emits each of + - * / ( ) as its own token and each run of other
        /// characters as one operand. For example, "A1 + (B2*3)" gives A1, +, (, B2, *, 3, ). An
        /// empty formula gives an empty array.
        /// </summary>
        public static string[] SplitFormula(string formula1)
        {
            var formula = formula1.Replace(" ", "");

            var sb = "";
            List<string> Items = new List<string>();
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (IsOperaterSign(c))
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                    sb = "";
                    Items.Add(c.ToString());
                }
                else
                {
                    sb += c.ToString();
                }
                if (i == formula.Length - 1)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                }
            }
            return Items.ToArray();
        }
        /// <summary>
        /// Same tokenising as SplitFormula, except that ',' and '~' are also split out as
        /// single-character tokens.
        /// </summary>
        public static string[] SplitFormula2(string formula1)
        {
            var formula = formula1.Replace(" ", "");

            var sb = "";
            List<string> Items = new List<string>();
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if(IsOperaterSign(c) || (c == ',') || (c=='~'))
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                    sb = "";
                    Items.Add(c.ToString());
                }
                else
                {
                    sb += c.ToString();
                }
                if (i == formula.Length - 1)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                }
            }
            return Items.ToArray();
        }
        public static string[] SplitFormulaForBudget(string formula)
        {
            formula = formula.Replace(" ", "");

            var sb = "";
            List<string> Items = new List<string>();
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                // An operator right after '[' stays inside the operand, so "[-1]+A" splits into
                // [-1], + and A instead of breaking at the minus.
                var isnumber = (i > 0 && formula[i - 1] == '[');
                if (IsOperaterSign(c) && !isnumber)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                    sb = "";
                    Items.Add(c.ToString());
                }
                else
                {
                    sb += c.ToString();
                }
                if (i == formula.Length - 1)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                }
            }
            return Items.ToArray();
        }
        /// <summary>
        /// Splits only on + and - and keeps spaces, so "A1*2-B1/3" gives A1*2, -, B1/3.
        /// ExtractAddDecFormula uses it to find the terms of a sum.
        /// </summary>
        public static string[] SplitFormula_1(string formula)
        {
            var sb = "";
            List<string> Items = new List<string>();
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if ((c == '+' || c == '-'))
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                    sb = "";
                    Items.Add(c.ToString());
                }
                else
                {
                    sb += c.ToString();
                }
                if (i == formula.Length - 1)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                }
            }
            return Items.ToArray();
        }
        /// <summary>
        /// Splits only on * and /, so each term from SplitFormula_1 breaks into factors: "A1*2/4"
        /// gives A1, *, 2, /, 4.
        /// </summary>
        public static string[] SplitFormula_2(string formula)
        {
            var sb = "";
            List<string> Items = new List<string>();
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (c == '*' || c == '/')
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                    sb = "";
                    Items.Add(c.ToString());
                }
                else
                {
                    sb += c.ToString();
                }
                if (i == formula.Length - 1)
                {
                    if (sb != "")
                    {
                        Items.Add(sb);
                    }
                }
            }
            return Items.ToArray();
        }

        /// <summary>
        /// A count of zero or below gives "".
        /// </summary>
        private static string ReplicateStr(int n, string s)
        {
            var result = "";
            for (var i = 0; i < n; i++)
            {
                result += s;
            }
            return result;
        }

        /// <summary>
        /// Puts the leading run of ASCII letters in colitem and the rest in rowitem: " ab12 " gives
        /// "ab" and "12", and "A" gives "A" and "". A blank item, or one starting with a digit or
        /// operator, gives "" for both.
        /// </summary>
        public static void ExtractFormulaItemColAndRowItem(string fm, out string colitem, out string rowitem)
        {
            if (string.IsNullOrEmpty(fm) || fm.Trim() == "")
            {
                colitem = "";
                rowitem = "";
                return;
            }
            var item = fm.Trim();
            if (!IsLetter(item[0]))
            {
                colitem = "";
                rowitem = "";
                return;
            }
            var letterCount = 0;
            for (var i = 0; i < item.Length; i++)
            {
                if (!IsLetter(item[i]))
                {
                    break;
                }
                letterCount = i + 1;
            }
            colitem = item.Substring(0, letterCount);
            rowitem = item.Substring(letterCount);
            if (rowitem == null)
            {
                rowitem = "";
            }
        }

        /// <summary>
        /// Produces a repeated-letter label, not a base-26 one. The letter is (idx-1) mod 26
        /// counted from 'A', and it repeats ceil(idx/26) times, so 1 gives A, 26 gives Z, 27 gives
        /// AA and 28 gives BB. The only caller here passes values above zero.
        /// </summary>
        public static string IndexToLetter(int idx)
        {
            var letter = Convert.ToChar(Convert.ToByte((idx - 1) % 26 + 65)).ToString();
            return ReplicateStr((int)Math.Ceiling(Convert.ToDecimal(idx) / 26m), letter);
        }

        /// <summary>
        /// A label is valid only when it is non-blank and every character equals the first,
        /// ignoring case: "AA" passes and "AB" fails. The character itself is not checked to be a
        /// letter.
        /// </summary>
        private static bool IsValidColLetterDefine(string c)
        {
            if (string.IsNullOrEmpty(c) || c.Trim() == "")
            {
                return false;
            }
            var upper = c.ToUpper();
            var first = upper.Substring(0, 1);
            for (var i = 1; i < upper.Length; i++)
            {
                if (first != upper.Substring(i, 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inverse of IndexToLetter: the letter's position plus 26 for each extra repeat, so "C"
        /// gives 3 and "cc" gives 3 + 26 = 29. A mixed label such as "AB", a blank one, or one
        /// whose repeated character is not A-Z gives -1.
        /// </summary>
        public static int LetterToIndex(string c)
        {
            if (!IsValidColLetterDefine(c))
            {
                return -1;
            }
            var first = c.ToUpper().Substring(0, 1);
            for (var code = 65; code < 91; code++)
            {
                if (first == Convert.ToChar(code).ToString())
                {
                    return code - 64 + (c.Length - 1) * 26;
                }
            }
            return -1;
        }

        /// <summary>
        /// Accepts only ASCII A-Z and a-z. Convert.ToByte throws for characters above 255, and the
        /// catch turns that into false.
        /// </summary>
        public static bool IsLetter(char c)
        {
            try
            {
                var code = Convert.ToByte(c);
                if ((code >= 65 && code <= 90) || (code >= 97 && code <= 122))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only for a non-empty string made entirely of ASCII letters; "" gives false.
        /// </summary>
        public static bool IsLetter(string c)
        {
            if (string.IsNullOrEmpty(c))
            {
                return false;
            }
            for (var i = 0; i < c.Length; i++)
            {
                if (!IsLetter(c[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns one operand into indexes and a constant. A token starting with a letter is a cell
        /// with Value 0: "b12" gives column 2 and row 12, "A" gives row -1, and "AB3" gives column
        /// -1 because mixed letters are not a valid label. Any other token is read as a decimal,
        /// with 0 when it does not parse; an empty token gives Value 0.
        /// </summary>
        private static FormulaParamInfo ExtractFormulaParam(string s)
        {
            var item = s.ToUpper().Trim();
            FormulaParamInfo param = new FormulaParamInfo(-1, -1);
            if (item == "")
            {
                param.Value = 0;
                return param;
            }
            if (!IsLetter(item[0]))
            {
                try
                {
                    param.Value = Convert.ToDecimal(item);
                }
                catch (Exception)
                {
                    param.Value = 0;
                }
            }
            else
            {
                string colitem, rowitem;
                ExtractFormulaItemColAndRowItem(item, out colitem, out rowitem);
                param.ColumnIndex = LetterToIndex(colitem);
                if (string.IsNullOrEmpty(rowitem))
                {
                    param.RowIndex = -1;
                }
                else
                {
                    try
                    {
                        param.RowIndex = Convert.ToInt32(rowitem);
                    }
                    catch (Exception)
                    {
                        param.RowIndex = -1;
                    }
                }
                param.Value = 0;
            }
            return param;
        }

        /// <summary>
        /// Unpacks ExtractFormulaParam into out values, so "C7" yields column 3, row 7 and value 0,
        /// while "12.5" yields value 12.5.
        /// </summary>
        public static void ExtractColFormulaParam(string s, out int colidx, out int rowidx, out decimal value)
        {
            var param = ExtractFormulaParam(s);
            colidx = param.ColumnIndex;
            rowidx = param.RowIndex;
            value = param.Value;
        }

        /// <summary>
        /// Evaluates arithmetic text with DataTable.Compute on an empty table. Blank text gives 0.
        /// On an evaluation error, the flag chooses between returning 0 and throwing a new
        /// exception with the same message.
        /// </summary>
        private static decimal CalcFormula(string fm, bool raiseexceptionwhenerror)
        {
            if (string.IsNullOrEmpty(fm) || fm.Trim() == "")
            {
                return 0;
            }
            try
            {
                DataTable dt = new DataTable();
                return Convert.ToDecimal(dt.Compute(fm, ""));
            }
            catch (Exception ex)
            {
                if (!raiseexceptionwhenerror)
                {
                    return 0;
                }
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Joins the tokens back into one string and evaluates it, mapping errors to 0: 2, *, (, 3,
        /// +, 1, ) gives 8. Cell references are not resolved here, so a token such as A1 makes
        /// evaluation fail and yields 0.
        /// </summary>
        public static decimal GetFormulaValue(string[] fms)
        {
            var formula = "";
            foreach (var item in fms)
            {
                formula += item;
            }
            return CalcFormula(formula, false);
        }

        public static bool IsOperaterSign(char c)
        {
            switch (c)
            {
                case '+':
                case '-':
                case '*':
                case '/':
                case '(':
                case ')':
                case ' ':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Judges a token by its first character only, so "+" and "(A" both count as operators; an
        /// empty string does not.
        /// </summary>
        public static bool IsOperaterSign(string c)
        {
            if (c == "")
            {
                return false;
            }
            return IsOperaterSign(c[0]);
        }

        /// <summary>
        /// Text that is not an integer becomes 0, which ReCalcFormulaIndex then treats as index 0.
        /// </summary>
        private static int ConvertParamToInt(string s)
        {
            try
            {
                return Convert.ToInt32(s);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static int ReCalcFormulaIndex(int idx, string oldidx, bool isInsert)
        {
            var old = ConvertParamToInt(oldidx);
            return ReCalcFormulaIndex(idx, old, isInsert);
        }

        /// <summary>
        /// Maps an old 1-based index across an insert or delete at idx. Insert at 3: 2 stays 2 and
        /// 3 becomes 4. Delete at 3: 3 becomes 0, which marks a reference to the removed row or
        /// column, and 5 becomes 4.
        /// </summary>
        private static int ReCalcFormulaIndex(int idx, int oldidx, bool isInsert)
        {
            if (isInsert)
            {
                if (oldidx >= idx)
                {
                    return oldidx + 1;
                }
                return oldidx;
            }
            if (oldidx == idx)
            {
                return 0;
            }
            if (oldidx > idx)
            {
                return oldidx - 1;
            }
            return oldidx;
        }

        /// <summary>
        /// Every operand token is parsed as a row number and shifted, so inserting at 2 turns
        /// "1+(2*3)" into "1+(3*4)". A token that is not an integer comes back as 0. An index of
        /// zero or below, or a blank formula, returns the text unchanged; otherwise the result has
        /// no spaces.
        /// </summary>
        public static string ReConstructRowRormula(int rowidx, bool isInsert, string oldformula)
        {
            if (rowidx <= 0)
            {
                return oldformula;
            }
            if (oldformula.Trim() == "")
            {
                return oldformula;
            }
            var items = SplitFormula(oldformula);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i].Trim();
                if (item != "" && !IsOperaterSign(item[0]))
                {
                    var newidx = ReCalcFormulaIndex(rowidx, item, isInsert);
                    items[i] = newidx.ToString();
                }
            }
            var result = "";
            foreach (var item in items)
            {
                result += item;
            }
            return result;
        }

        /// <summary>
        /// Trims and parses the text, giving 0 when it is not an integer.
        /// </summary>
        public static int ConvertRowFomulaRowIdxToInt(string s)
        {
            try
            {
                return Convert.ToInt32(s.Trim());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Shifts only the row part of cell tokens; constants and letter-only tokens such as "B"
        /// are left alone. When the reference points at a deleted row the whole token becomes 0, so
        /// deleting row 4 turns "B4+C6" into "0+C5".
        /// </summary>
        public static string ReConstructColRormulaByRow(int rowidx, bool isInsert, string oldformula)
        {
            if (rowidx <= 0)
            {
                return oldformula;
            }
            if (oldformula.Trim() == "")
            {
                return oldformula;
            }
            var items = SplitFormula(oldformula);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i].Trim();
                if (item != "" && !IsOperaterSign(item[0]) && IsLetter(item[0]))
                {
                    string colitem, rowitem;
                    ExtractFormulaItemColAndRowItem(item, out colitem, out rowitem);
                    if (rowitem != "")
                    {
                        var newidx = ReCalcFormulaIndex(rowidx, rowitem, isInsert);
                        if (newidx <= 0)
                        {
                            items[i] = "0";
                        }
                        else
                        {
                            items[i] = colitem + newidx.ToString();
                        }
                    }
                }
            }
            var result = "";
            foreach (var item in items)
            {
                result += item;
            }
            return result;
        }

        /// <summary>
        /// Shifts the column letters of each cell token by the same rule. Inserting column 2 turns
        /// "A1+B1" into "A1+C1", and deleting it turns "A1+B1+C1" into "A1+0+B1". A mixed label
        /// such as "AB" gives index -1, so it is always written as 0.
        /// </summary>
        public static string ReConstructColRormulaByCol(int colidx, bool isInsert, string oldformula)
        {
            if (colidx <= 0)
            {
                return oldformula;
            }
            if (oldformula.Trim() == "")
            {
                return oldformula;
            }
            var items = SplitFormula(oldformula);
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i].Trim();
                if (item != "" && !IsOperaterSign(item[0]) && IsLetter(item[0]))
                {
                    string colitem, rowitem;
                    ExtractFormulaItemColAndRowItem(item, out colitem, out rowitem);
                    var oldidx = LetterToIndex(colitem);
                    var newidx = ReCalcFormulaIndex(colidx, oldidx, isInsert);
                    if (newidx <= 0)
                    {
                        items[i] = "0";
                    }
                    else
                    {
                        items[i] = IndexToLetter(newidx) + rowitem;
                    }
                }
            }
            var result = "";
            foreach (var item in items)
            {
                result += item;
            }
            return result;
        }

        /// <summary>
        /// isColIdx chooses whether idx is a column position, where letters shift, or a row
        /// position, where row numbers inside cell tokens shift.
        /// </summary>
        public static string ReConstructColRormula(int idx, bool isInsert, bool isColIdx, string oldformula)
        {
            if (isColIdx)
            {
                return ReConstructColRormulaByCol(idx, isInsert, oldformula);
            }
            return ReConstructColRormulaByRow(idx, isInsert, oldformula);
        }

        /// <summary>
        /// First checks characters: char.IsLetterOrDigit, '.', and + - * / ( ) are allowed. Then
        /// every operand is replaced with 1 and DataTable.Compute judges the structure. "A1+(B2"
        /// becomes "1+(1", which fails, so it is invalid; "A1/0" becomes "1/1" and passes, so only
        /// shape is tested, not values. A blank formula counts as valid.
        /// </summary>
        public static bool FormulaIsValid(string fm)
        {
            if (fm.Trim() == "")
            {
                return true;
            }
            var formula = fm.Replace(" ", "");
            for (var i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (!char.IsLetterOrDigit(c) && c != '.' && c != '+' && c != '-' && c != '*' && c != '/' && c != '(' && c != ')')
                {
                    return false;
                }
            }
            var items = SplitFormula(fm);
            for (var i = 0; i < items.Length; i++)
            {
                if (!IsOperaterSign(items[i]))
                {
                    items[i] = "1";
                }
            }
            var test = "";
            foreach (var item in items)
            {
                test += item;
            }
            try
            {
                CalcFormula(test, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the column index of the first token that starts with letters, so "2*C5" gives 3.
        /// Operators and numbers have no letter part and are passed over. A blank formula, or one
        /// with no such token, gives 0, and a mixed label gives -1.
        /// </summary>
        public static int GetRatioColIndex(string colratioformula)
        {
            if (colratioformula.Trim() == "")
            {
                return 0;
            }
            foreach (var item in SplitFormula(colratioformula))
            {
                string colitem, rowitem;
                ExtractFormulaItemColAndRowItem(item, out colitem, out rowitem);
                if (IsLetter(colitem))
                {
                    return LetterToIndex(colitem);
                }
            }
            return 0;
        }

        /// <summary>
        /// Collects each distinct operand once, in order of first appearance, comparing row, column
        /// and Value together. "A1+A1*2" yields the cell A1 and the constant 2. Operators are
        /// skipped, and a blank formula gives an empty list.
        /// </summary>
        internal static List<FormulaParamInfo> ParseFormulaCells(string fm)
        {
            List<FormulaParamInfo> ret = new List<FormulaParamInfo>();
            if (fm.Trim() == "")
            {
                return ret;
            }
            foreach (var item in SplitFormula(fm))
            {
                if (IsOperaterSign(item))
                {
                    continue;
                }
                var exists = false;
                var param = ExtractFormulaParam(item);
                foreach (var p in ret)
                {
                    if (p.RowIndex == param.RowIndex && p.ColumnIndex == param.ColumnIndex && p.Value == param.Value)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    ret.Add(param);
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes brackets innermost first while keeping the meaning of a +/- expression. Each
        /// pass takes the first ')' and the nearest '(' before it; when a '-' stands in front of
        /// that '(', the signs inside are flipped. "A-(B-C)" becomes "A-B+C" and "A+(B-C)" becomes
        /// "A+B-C". After 500 passes it returns "".
        /// </summary>
        public static string ConvertAddDecFormula(string strFormulas)
        {
            string formula = strFormulas.Replace(" ", "");
            var loopCount = 0;
            // The loop ends when no ')' remains or when the first one sits at position 0.
            while (formula.IndexOf(")") > 0)
            {
                var pos = 0;
                var right = formula.IndexOf(")");
                pos = GetChartLastPlace(formula, "(", right);
                string sign;
                // With '(' at the very start, the sign read is the '(' itself, so nothing is
                // flipped. With no '(' before the ')', pos is -1, the whole prefix is the inner
                // part, and only that ')' is dropped.
                if (pos <= 0)
                {
                    sign = formula.Substring(0, 1);
                }
                else
                {
                    sign = formula.Substring(pos - 1, 1);
                }
                var inner = formula.Substring(pos + 1, right - 1 - pos);
                if (sign == "-")
                {
                    inner = FormulaReplace(inner);
                }
                if (pos < 0)
                    formula = inner + formula.Substring(right + 1);
                else
                    formula = formula.Substring(0, pos) + inner + formula.Substring(right + 1);

                loopCount++;
                if (loopCount > 500)
                {
                    return "";
                }
            }
            return formula;
        }
        #region Variables
        private static Dictionary<string, List<FormulaParamInfo_1>> _dic = new Dictionary<string, List<FormulaParamInfo_1>>();
        private static object _dicLock = new Object();
        #endregion

        // 提取乘除法公式
        private static List<FormulaParamInfo_1> ExtractMulDivFormula(string s)
        {
            // Parses one product term such as "2*A1/4" or "A1*@key". A factor written @key takes
            // the item list stored for that bracket; any other factor becomes one
            // FormulaParamInfo_1. Multiplying needs one side to hold a single item, which Multiple
            // combines with each item of the other side. Dividing needs a single constant divisor,
            // applied to each item. If either rule fails the result is an empty list, which
            // ExtractAddDecFormula treats as failure.
            List<FormulaParamInfo_1> ret = new List<FormulaParamInfo_1>();
            var items = SplitFormula_2(s.Replace(" ", ""));
            string tmpOP = "";
            for (int i = 0; i < items.Length; i++)
            {
                if (i == 0)
                {
                    if (items[i].Substring(0,1) == "@")
                    {
                        ret = GetPV(items[i].Substring(1));
                    }
                    else
                    {
                    var tmpItem = ExtractFormulaParam(items[i]);
                        FormulaParamInfo_1 v = new FormulaParamInfo_1(-1, -1);
                        v.RowIndex = tmpItem.RowIndex;
                        v.ColumnIndex = tmpItem.ColumnIndex;
                        v.Value = tmpItem.Value;
                        ret.Add(v);
                    }
                    continue;
                }

                // An operator is only remembered here; it is applied when the next operand
                // arrives.
                if (items[i] == "*" || items[i] == "/")
                {
                    tmpOP = items[i];
                    continue;
                }

                List<FormulaParamInfo_1> retfm = new List<FormulaParamInfo_1>();
                if (items[i].Substring(0, 1) == "@")
                {
                    retfm = GetPV(items[i].Substring(1));
                }
                else
                {
                    var tmpItem = ExtractFormulaParam(items[i]);
                    FormulaParamInfo_1 v = new FormulaParamInfo_1(-1, -1);
                    v.RowIndex = tmpItem.RowIndex;
                    v.ColumnIndex = tmpItem.ColumnIndex;
                    v.Value = tmpItem.Value;
                    retfm.Add(v);
                }

                // "(A1+B1)*(C1+D1)" reaches this point with two items on each side and yields an
                // empty list.
                if (ret.Count != 1 && retfm.Count != 1)
                {
                    return new List<FormulaParamInfo_1>();
                }
                if (tmpOP == "*")
                {
                    if (ret.Count == 1)
                    {
                        var a = ret[0];
                        ret.Clear();
                        foreach (var j in retfm)
                        {
                            ret.Add(FormulaParamInfo_1.Multiple(a, j));
                        }
                    }
                    else
                    {
                        var a = retfm[0];
                        for (int j = 0; j < ret.Count; j++)
                        {
                            ret[j] = FormulaParamInfo_1.Multiple(ret[j], a);
                        }
                    }
                }
                else if (tmpOP == "/")
                {
                    if (retfm.Count != 1)
                    {
                        return new List<FormulaParamInfo_1>();
                    }
                    if (!FormulaParamInfo_1.IsConstant(retfm[0]))
                    {
                        return new List<FormulaParamInfo_1>();
                    }
                    for (int j = 0; j < ret.Count; j++)
                    {
                        ret[j] = FormulaParamInfo_1.Divide(ret[j], retfm[0]);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Parses a bracket-free sum: each term between + and - goes through ExtractMulDivFormula,
        /// and its items are appended in order. After a '-', each item of the term is multiplied by
        /// a constant item of Value -1. If any term fails, the whole result is empty.
        /// </summary>
        private static List<FormulaParamInfo_1> ExtractAddDecFormula(string s)
        {
            List<FormulaParamInfo_1> ret = new List<FormulaParamInfo_1>();
            var items = SplitFormula_1(s.Replace(" ", ""));
            var tmpOP = "+";
            for (var i = 0; i < items.Length; i++)
            {
                if (IsOperaterSign(items[i]))
                {
                    tmpOP = items[i];
                    continue;
                }
                var tmpPV = ExtractMulDivFormula(items[i]);
                if (tmpPV.Count == 0)
                {
                    return new List<FormulaParamInfo_1>();
                }
                if (tmpOP == "-")
                {
                    var v = new FormulaParamInfo_1(-1, -1);
                    v.Value = -1;
                    for (int j = 0; j < tmpPV.Count; j++)
                    {
                        tmpPV[j] = FormulaParamInfo_1.Multiple(v, tmpPV[j]);
                    }
                }
                ret.AddRange(tmpPV);
            }
            return ret;
        }
        //公式解析分为两部分，
        //第一部分是提取括号，用@对应
        //第二部分是提取公式项
        public static List<FormulaParamInfo_1> ConvertFormula(string strFormulas)
        {
            // Each pass parses the text between the first ')' and its nearest '(' into items,
            // stores them under a fresh key and replaces the bracket with @key. So "A1*(B1+C1)"
            // becomes "A1*@k", and the final parse multiplies A1 into both stored items, giving
            // two items.
            string formula = strFormulas.Replace(" ", "");
            List<string> keys = new List<string>();
            
            while (formula.IndexOf(")") > 0)
            {
                var pos = 0;
                var right = formula.IndexOf(")");

                pos = GetChartLastPlace(formula, "(", right);
                // Nested brackets work because an inner bracket has already become an @key by the
                // time the bracket around it is parsed.
                var tmpFormula = ExtractAddDecFormula(formula.Substring(pos + 1, right - 1 - pos));
                var sname = Guid.NewGuid().ToString().Replace("-", "");
                lock (_dicLock)
                {
                    _dic.Add(sname, tmpFormula);
                    keys.Add(sname);
                }
                if (pos < 0)
                    formula = "@" + sname + formula.Substring(right + 1);
                else
                    formula = formula.Substring(0,pos) + "@" + sname + formula.Substring(right + 1);
                
            }
            var result = ExtractAddDecFormula(formula);
            // GetPV removes each key it reads. This sweep drops entries that were never read, such
            // as those in a term that failed before reaching its placeholder, so the static
            // dictionary does not keep them.
            lock (_dicLock)
            {
                foreach (var k in keys)
                {
                    _dic.Remove(k);
                }
            }
            return result;

        }

        // 获取“（”的最后位置
        private static int GetChartLastPlace(string strFormula,string strC,int intLast)
        {
            // Returns the position of the last strC before intLast, or -1 when there is none. Each
            // occurrence found is overwritten with 'a', so IndexOf moves to the next one while
            // positions stay aligned. In the sample, with intLast 14 (the first ')'), the '(' at 3
            // and then at 7 are seen, and 7 is returned.
            int intAnswer = -1;
            string strTmp = strFormula;                                 //G2+(G3+(S12+G4))
            while (strTmp.IndexOf(strC) >= 0)
            {
                if(strTmp.IndexOf(strC) < intLast)
                {
                    intAnswer = strTmp.IndexOf(strC);
                }else
                {
                    return intAnswer;
                }

                strTmp = strTmp.Substring(0, intAnswer) + "a" + strTmp.Substring(intAnswer + 1);    //排除已经判断的括号
            }

            return intAnswer;
        }

        // 是否调整加减分项的位置
        //A+(B-C)
        //A+(B-C-E)
        //A-(B-C+E)
        private static string FormulaReplace(string strFormula)
        {
            // Negates a bracket body that follows a minus: it splits on '+', turns each '-' inside
            // a part into '+', and joins the parts with '-'. "B-C+E" splits into "B-C" and "E" and
            // becomes "B+C-E", so "A-(B-C+E)" ends as "A-B+C-E". Only + and - are changed.
            string strAnswer = "";
            var tmps = strFormula.Split('+');
            foreach (var s in tmps)
            {
                if (strAnswer == "")
                {
                    strAnswer = s.Replace("-", "+");
                }
                else
                {
                    strAnswer = strAnswer + "-" + s.Replace("-", "+");
                }
            }
            return strAnswer;
        }

        /// <summary>
        /// Reads the stored list for a key and removes the entry in the same locked step, so each
        /// placeholder is consumed once; an unknown key gives an empty list. The stored list object
        /// itself is returned, not a copy.
        /// </summary>
        private static List<FormulaParamInfo_1> GetPV(string key)
        {
            List<FormulaParamInfo_1> ret = new List<FormulaParamInfo_1>();
            lock (_dicLock)
            {
                if (_dic.ContainsKey(key))
                {
                    ret = _dic[key];
                    _dic.Remove(key);
                }
            }
            return ret;
        }
    }
}
