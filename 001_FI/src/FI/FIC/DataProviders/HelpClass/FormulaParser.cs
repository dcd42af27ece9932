/*
 * Parses spreadsheet-style formulas such as A1*(B2+3). SplitFormula cuts a formula into operand
 * and operator tokens, and the other methods work on those tokens: cell references like B3 become
 * zero-based column and row indices, constants become decimals, and column letters convert to
 * numbers and back. FormulaParamInfo carries one parsed operand, with both indices -1 marking a
 * plain number. ParseFormulaCells lists a formula's distinct operands, ReBuildFormula substitutes
 * one operand, and FormulaIsValid tests the operator structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FI.FIC.DataProviders.HelpClass
{
    /// <summary>
    /// 公式信息
    /// </summary>
    public class FormulaParamInfo
    {
        public string OriginalString;
        public int RowIndex;
        public int ColumnIndex;
        public decimal Value;

        public FormulaParamInfo(int row, int col)
        {
            this.RowIndex = row;
            this.ColumnIndex = col;
        }

        /// <summary>
        /// 检查是否公式
        /// </summary>
        /// <returns></returns>
        public bool IsFormula
        {
            get
            {
                // Only a constant has both indices negative. A reference whose row failed to
                // parse, such as "AB", still has a column index and counts as a formula.
                if (RowIndex < 0 && ColumnIndex < 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }

    public class FormulaParser
    {
        /// <summary>
        /// 分解公式
        /// </summary>
        public string[] SplitFormula(string formula)
        {
            string tempString = "";
            List<string> resultList = new List<string>();
            // + - * / ( ) end the current operand and become one-character tokens, while
            // everything else, spaces included, accumulates. "A1*(B2+3)" gives A1, *, (, B2, +, 3,
            // ), and an empty formula gives an empty array.
            for (int i = 0; i < formula.Length; i++)
            {
                char item = formula[i];
                if (IsOperaterSign(item))
                {
                    if (tempString != "") resultList.Add(tempString);
                    tempString = "";
                    resultList.Add(item.ToString());
                }
                else
                {
                    tempString += item.ToString();
                }

                // The last operand has no operator after it, so it is flushed at the final
                // character.
                if (i == formula.Length - 1)
                {
                    if (tempString != "")
                    {
                        resultList.Add(tempString);
                    }
                }
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// 将数字转成excel列表示形式，如28转成AB
        /// </summary>
        /// <param name="n">大于1的整数</param>
        public string IndexToLetter(int n)
        {
            string strReturn = string.Empty;
            int intTemp;
            // This is base 26 with no zero digit, where a remainder of 0 stands for Z. For 28,
            // remainder 2 gives B and n becomes (28 - 2) / 26 = 1, giving A, so the result is
            // "AB". 26 gives "Z", and n of 0 or less gives an empty string.
            while (n > 0)
            {
                intTemp = n % 26;
                if (intTemp == 0) { intTemp = 26; };
                strReturn = ((char)(intTemp + 64)).ToString() + strReturn;
                n = (n - intTemp) / 26;
            }
            return strReturn;
        }

        public string ReplicateStr(int n, string s)
        {
            string outstr = "";
            for (int i = 0; i < n; i++)
            {
                outstr += s;
            }
            return outstr;
        }

        /// <summary>
        /// 将excel列表示形式转成数字，如AB转成28
        /// </summary>
        public int LetterToIndex(string s)
        {
            var s2 = s;
            if (String.IsNullOrEmpty(s2)) return 0;
            int result = 0;
            // 首先计算位数
            int i = s2.Length - 1;
            // 默认为1的基数
            int jishu = 1;
            // Reads from the rightmost letter, with a place value that grows by 26 each step and
            // ignores case: "AB" is 2 * 1 + 1 * 26 = 28. Any character outside A-Z makes the whole
            // result 0.
            while (i >= 0)
            {
                char tmp = Char.ToUpper(s2[i]);
                // 用于计算本字符实际代表的数值
                if (tmp > 'Z' || tmp < 'A')
                {
                    // 如果不是英文
                    return 0;
                }
                else
                {
                    result += ((tmp - 'A') + 1) * jishu;
                }
                i--;
                jishu *= 26;
            }
            return result;
        }

        /// <summary>
        /// 从公式项中提取列项和行项
        /// </summary>
        /// <param name="fm">产品总价=单价*数量</param>
        /// <param name="rowitem">1、2等行坐标</param>
        /// <param name="colitem">A、B等列坐标</param>
        public void ExtractFormulaItemColAndRowItem(string fm, out string colitem, out string rowitem)
        {
            //获取公式中的变量
            if (string.IsNullOrEmpty(fm) || fm.Trim() == "")
            {
                colitem = "";
                rowitem = "";
                return;
            }
            var value = fm.Trim();
            int n = 0;
            // The column part is the run of leading ASCII letters and the row part is the rest:
            // "AB12" gives "AB" and "12", while "12" gives an empty column and "12".
            for (int i = 0; i < value.Length; i++)
            {
                if (IsLetter(value[i]))
                {
                    n = i + 1;
                }
                else
                {
                    break;
                }
            }
            colitem = value.Substring(0, n);
            rowitem = value.Substring(n);
        }

        /// <summary>
        /// 判断是否为字母(注：A-Z 或 a-z 时为字母)
        /// </summary>
        public bool IsLetter(char c)
        {
            try
            {
                // Convert.ToByte throws OverflowException above 255, and the catch turns that into
                // false, so only ASCII A-Z and a-z count.
                byte b = Convert.ToByte(c);
                if ((b >= 65 && b <= 90) || (b >= 97 && b <= 122)) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool IsLetter(string c)
        {
            if (string.IsNullOrEmpty(c)) return false;
            if (c.Length != 1) return false;
            return IsLetter(c[0]);
        }

        /// <summary>
        /// 提取公式中每一部分：包含行列或数值或公式
        /// </summary>
        private FormulaParamInfo ExtractFormulaParam(string s)
        {
            string stemp = s.ToUpper().Trim();
            FormulaParamInfo fp = new FormulaParamInfo(-1, -1);
            fp.OriginalString = s;
            string strcol, strrow;

            // Blank text gives value 0 with both indices -1. Text not starting with a letter is
            // read as a decimal, with unparseable text becoming 0. Text starting with a letter is
            // treated as a cell reference.
            if (stemp == "")
            {
                fp.Value = 0;
                return fp;
            }
            else if (!IsLetter(stemp[0]))
            {
                try
                {
                    fp.Value = Convert.ToDecimal(stemp);
                }
                catch (System.Exception)
                {
                    fp.Value = 0;
                }

            }
            else
            {
                ExtractFormulaItemColAndRowItem(stemp, out strcol, out strrow);
                // Indices become zero-based, so "B3" gives column 1 and row 2. A non-letter in the
                // column part yields -1, and an empty or non-integer row part, as in "A1B", yields
                // row -1.
                fp.ColumnIndex = LetterToIndex(strcol) - 1;
                try
                {
                    fp.RowIndex = Convert.ToInt32(strrow) - 1;
                }
                catch (System.Exception)
                {
                    fp.RowIndex = -1;
                }
                fp.Value = 0;
            }
            return fp;
        }

        /// <summary>
        /// 提取公式中每一部分：包含行列
        /// </summary>
        public void ExtractColFormulaParam(string s, out int colidx, out int rowidx, out decimal value)
        {
            FormulaParamInfo fp = ExtractFormulaParam(s);
            colidx = fp.ColumnIndex;
            rowidx = fp.RowIndex;
            value = fp.Value;
        }

        /// <summary>
        /// 判断当前字符 是否完成运算符判断
        /// </summary>
        /// <param name="c">当前字符</param>
        /// <returns></returns>
        public bool IsOperaterSign(char c)
        {
            if (c == '+' || c == '-' || c == '*' || c == '/' || c == '(' || c == ')') return true;

            return false;
        }

        public bool IsOperaterSign(string c)
        {
            if (c == "") return false;
            return IsOperaterSign(c[0]);
        }

        //把name项替换成data
        public string ReBuildFormula(string name, string oldFormula, string data)
        {
            if (oldFormula.Trim() == "") return oldFormula;
            string[] items = SplitFormula(oldFormula);
            for (int i = 0; i < items.Length; i++)
            {
                // Operands are compared trimmed and ignoring case, and all tokens are rejoined
                // otherwise unchanged: replacing "a1" with "10" in "A1+b1*A1" gives "10+b1*10".
                if (items[i].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    items[i] = data;
                }
            }
            StringBuilder newformula = new StringBuilder();
            foreach (var item in items)
            {
                newformula.Append(item);
            }
            return newformula.ToString();
        }
        /// <summary>
        /// 得到公式指定的行列信息
        /// </summary>
        public List<FormulaParamInfo> ParseFormulaCells(string fm)
        {
            List<FormulaParamInfo> l = new List<FormulaParamInfo>();
            if (fm.Trim() == "") return l;
            string[] items = SplitFormula(fm);
            foreach (string item in items)
            {
                if (!IsOperaterSign(item))
                {
                    FormulaParamInfo fp = ExtractFormulaParam(item);
                    // An operand is added only if no earlier one has the same row, column and
                    // value, so "A1+A1*2" yields A1 and the constant 2.
                    if (!l.Any(c => c.RowIndex == fp.RowIndex && c.ColumnIndex == fp.ColumnIndex && c.Value == fp.Value))
                    {
                        l.Add(fp);
                    }
                }
            }
            return l;
        }


        public bool FormulaIsValid(string fm)
        {
            if (fm.Trim() == "") return true;



            //数字化公式
            string[] items = SplitFormula(fm);
            // Every operand becomes 1, so only the arrangement of operators and parentheses
            // matters: "A1*(B2+" becomes "1*(1+". The formula is valid exactly when
            // ArithmeticClass can be built and evaluated without throwing.
            for (int i = 0; i < items.Length; i++)
            {
                if (!IsOperaterSign(items[i]))
                {
                    items[i] = "1";
                }
            }
            string formula = items.Aggregate("", (current, s1) => current + s1);
            try
            {
                ArithmeticClass arithmetic = new ArithmeticClass(formula);
                decimal result = arithmetic.ExpValue();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
