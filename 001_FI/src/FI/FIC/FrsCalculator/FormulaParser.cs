/*
 * Splits spreadsheet-style formula text into tokens, turns cell names such as "D12" into column
 * and row indexes, and evaluates or reduces formulas. Numeric evaluation goes through CalcFormula:
 * it first computes each brace block as an absolute value, then hands the remaining arithmetic to
 * DataTable.Compute. ConvertFormula instead reduces a formula to a flat list of signed, scaled
 * cell references and constants. Each parenthesised group is reduced on its own and parked in the
 * static _dic under a generated token, and GetPV picks it up again when the enclosing term is
 * parsed. Column letters follow a repeated-letter scheme: "A".."Z" are 1..26 and "AA" is 27.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace FI.FIC.FrsCalculator
{
    public static class FormulaParser
    {
        /// <summary>
        /// Works like SplitFormula, but ',' and '~' also become separate tokens, so "A1~A5,B2"
        /// gives "A1", "~", "A5", ",", "B2".
        /// </summary>
        public static string[] SplitFormula2(string formula1)
        {
            // Spaces are removed first, so the space case of IsOperaterSign never fires here.
            var formula = formula1.Replace(" ", "");
            var item = "";
            var formulaList = new List<string>();
            for (int i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (IsOperaterSign(c) || c == ',' || c == '~')
                {
                    if (item != "")
                    {
                        formulaList.Add(item);
                    }
                    item = "";
                    formulaList.Add(c.ToString());
                }
                else
                {
                    item += c.ToString();
                }
                // Flushes the last operand, because the loop emits an item only when it meets an
                // operator.
                if (i == formula.Length - 1 && item != "")
                {
                    formulaList.Add(item);
                }
            }
            return formulaList.ToArray();
        }


        /// <summary>
        /// 从公式中分离出各单个计算单元，不含逗号的情况和独立的公式
        /// </summary>
        /// <param name="formula1"> 公式 </param>
        /// <returns> 分离后单个计算单元 </returns>
        public static string[] SplitFormula(string formula1)
        {
            var formula = formula1.Replace(" ", "");
            var item = "";
            var formulaList = new List<string>();
            for (int i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (IsOperaterSign(c))
                {
                    if (item != "")
                    {
                        formulaList.Add(item);
                    }
                    item = "";
                    formulaList.Add(c.ToString());
                }
                else
                {
                    item += c.ToString();
                }
                if (i == formula.Length - 1 && item != "")
                {
                    formulaList.Add(item);
                }
            }
            return formulaList.ToArray();
        }

        /// <summary>
        /// 判断一个字符是不是运算符
        /// </summary>
        /// <param name="c"> 被判断的字符 </param>
        /// <returns> true:是运算符，false：不是运算符 </returns>
        private static bool IsOperaterSign(char c)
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
                case '{':
                case '}':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断字符是否为运算符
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
        /// convert rowItem to rowindex
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int ConvertRowFomulaRowIdxToInt(string s)
        {
            try
            {
                return Convert.ToInt32(s.Trim());
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 计算公式片段的数值
        /// </summary>
        /// <param name="fms">
        ///</param>
        /// <returns></returns>
        public static decimal GetFormulaValue(IEnumerable<string> fms)
        {
            var totalFormula = "";
            foreach (var fm in fms)
            {
                totalFormula += fm;
            }
            return CalcFormula(totalFormula, false);
        }

        /// <summary>
        /// 提取个计算元素的列标、行标和数值
        /// </summary>
        /// <param name="s"></param>
        /// <param name="colidx"></param>
        /// <param name="rowidx"></param>
        /// <param name="value"></param>
        public static void ExtractColFormulaParam(string s, out int colidx, out int rowidx, out decimal value)
        {
            var fpc = ExtractFormulaParam(s);
            colidx = fpc.ColumnIndex;
            rowidx = fpc.RowIndex;
            value = fpc.Value;
        }

        /// <summary>
        /// 判断一个字符是否是英文字母
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static bool IsLetter(char c)
        {
            try
            {
                byte code = Convert.ToByte(c);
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
        /// 判断一个字符串是否是英文字母
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool IsLetter(string c)
        {
            if (string.IsNullOrEmpty(c))
            {
                return false;
            }
            foreach (char cc in c)
            {
                if (!IsLetter(cc))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 以excel的方式将列标转换为idx
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static int LetterToIndex(string c)
        {
            if (!IsValidColLetterDefine(c))
            {
                return -1;
            }

            string firstchar = c.ToUpper().Substring(0, 1);
            for (byte i = 65; i < 91; i++)
            {
                if (firstchar == Convert.ToChar(i).ToString())
                {
                    return (i - 64 + (c.Length - 1) * 26);
                }
            }
            return -1;
        }

        /// <summary>
        /// 把一个单个计算单元分离出行标和列标两部分,excel中的方式
        /// </summary>
        /// <param name="fm"></param>
        /// <param name="colitem"></param>
        /// <param name="rowitem"></param>
        public static void ExtractFormulaItemColAndRowItem(string fm, out string colitem, out string rowitem)
        {
            if (string.IsNullOrEmpty(fm) || fm.Trim() == "")
            {
                colitem = "";
                rowitem = "";
                return;
            }

            var fmtmp = fm.Trim();
            if (!IsLetter(fmtmp[0]))
            {
                //自定义常数
                colitem = "";
                rowitem = "";
            }
            else
            {
                int findPos = 0;
                for (int i = 0; i < fmtmp.Length; i++)
                {
                    if (IsLetter(fmtmp[i]))
                    {
                        findPos = i + 1;
                        continue;
                    }
                    break;
                }

                colitem = fmtmp.Substring(0, findPos);
                rowitem = fmtmp.Substring(findPos);
            }
        }

        /// <summary>
        /// 将列index转化成列标
        /// </summary>
        /// <param name="idx">
        ///excel的idx定义（即字母定义）</param>
        /// <returns></returns>
        public static string IndexToLetter(int idx)
        {
            string slt = Convert.ToChar(Convert.ToByte((idx - 1) % 26 + 65)).ToString();
            return ReplicateStr((int)System.Math.Ceiling(Convert.ToDecimal(idx) / 26), slt);
        }
        private static string ReplicateStr(int n, string s)
        {
            string r = "";
            for (int i = 0; i < n; i++)
            {
                r = r + s;
            }
            return r;
        }

        /// <summary>
        /// Returns the column index of the first token whose column part is all letters, so
        /// "C5/100" gives 3. A blank expression, or one with no such token, gives 0. Null input
        /// throws at Trim.
        /// </summary>
        public static int GetRatioColIndex(string colratioformula)
        {
            if (colratioformula.Trim() == "")
            {
                return 0;
            }
            var fs = SplitFormula(colratioformula);
            foreach (var item in fs)
            {
                string sColItem;
                string sRowItem;
                ExtractFormulaItemColAndRowItem(item, out sColItem, out sRowItem);
                if (IsLetter(sColItem))
                {
                    return LetterToIndex(sColItem);
                }
            }
            return 0;
        }

        /// <summary>
        /// for the calc of a formula，use the datatable
        /// </summary>
        /// <param name="fm"></param>
        /// <param name="raiseexceptionwhenerror"></param>
        /// <returns></returns>
        private static decimal CalcFormula(string fm, bool raiseexceptionwhenerror)
        {
            if (string.IsNullOrEmpty(fm) || fm.Trim() == "")
            {
                return 0;
            }
            try
            {
                // The brace pass runs only when both a '{' and a '}' appear.
                if (fm.IndexOf('{') >= 0 && fm.IndexOf('}') >= 0)
                {
                    var dic = new Dictionary<string, decimal>();
                    var Stack = new Stack<int>();
                    for (int i = 0; i < fm.Length; i++)
                    {
                        if (fm[i] == '{')
                        {
                            Stack.Push(i);
                        }

                        if (fm[i] == '}')
                        {
                            // Each '}' closes the most recent unmatched '{', so inner blocks are
                            // popped and stored before the blocks that contain them. A '}' with no
                            // earlier '{' makes Pop throw, which lands in the catch.
                            int start = Stack.Pop();
                            string simifm = fm.Substring(start, i - start + 1);
                            // Swaps in the values of inner blocks already computed, so an outer
                            // block's key is the text it becomes once its inner blocks are
                            // replaced.
                            foreach (var done in dic)
                            {
                                simifm = simifm.Replace(done.Key, done.Value.ToString());
                            }
                            if (!dic.ContainsKey(simifm))
                            {
                                // Identical block texts are computed only once.
                                var bval = CalcUseDataTable(simifm.Replace("}", "").Replace("{", ""));
                                dic.Add(simifm, Math.Abs(bval));
                            }
                        }
                    }
                    // An outer key matches fm only after its inner blocks have been replaced
                    // there.
                    foreach (var item in dic)
                    {
                        fm = fm.Replace(item.Key, item.Value.ToString());
                    }
                }
                return CalcUseDataTable(fm);
            }
            catch (Exception ex)
            {
                if (!raiseexceptionwhenerror)
                {
                    return 0;
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
        }
        /// <summary>
        /// DataTable.Compute evaluates the text as a DataColumn expression with an empty row
        /// filter.
        /// </summary>
        private static decimal CalcUseDataTable(string fm)
        {
            DataTable dt = new DataTable();
            return Convert.ToDecimal(dt.Compute(fm, ""));
        }

        /// <summary>
        /// extract the param of formula ,only having one param
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static FormulaParamInfo_1 ExtractFormulaParam(string s)
        {
            var si = s.ToUpper().Trim();
            FormulaParamInfo_1 fpc = new FormulaParamInfo_1(-1, -1);
            if (si == "")
            {
                fpc.Value = 0;
                return fpc;
            }
            
            if (!IsLetter(si[0]))
            {
                //常数运算
                try
                {
                    fpc.Value = Convert.ToDecimal(si);
                }
                catch
                {
                    fpc.Value = 0;
                }
            }
            else
            {
                string colitem, rowitem;
                ExtractFormulaItemColAndRowItem(si, out colitem, out rowitem);
                fpc.ColumnIndex = LetterToIndex(colitem);

                // A missing or non-numeric row part sets RowIndex to -1 rather than the 0 that
                // TryParse writes.
                if (!int.TryParse(rowitem, out fpc.RowIndex))
                {
                    fpc.RowIndex = -1;
                }
                fpc.Value = 0;
            }
            return fpc;
        }

        /// <summary>
        /// True when the text is one character repeated, compared case-insensitively; it does not
        /// check that the character is a letter.
        /// </summary>
        private static bool IsValidColLetterDefine(string c)
        {
            if (string.IsNullOrEmpty(c) || c.Trim() == "")
            {
                return false;
            }
            var cu = c.ToUpper();
            string sa = cu.Substring(0, 1);
            for (int i = 1; i < cu.Length; i++)
            {
                if (sa != cu.Substring(i, 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 去掉括号
        /// </summary>
        /// <param name="strFormulas"></param>
        /// <returns></returns>
        public static string ConvertAddDecFormula(string strFormulas)
        {
            string strFormula = strFormulas.Replace(" ", "");
            int a = 0;
            // Each pass takes the first ')' and the last '(' before it, a pair with no parentheses
            // inside.
            while (strFormula.IndexOf(")") > 0)
            {
                int Start = 0;
                int End = strFormula.IndexOf(")");
                Start = GetChartLastPlace(strFormula, "(", End);
                // When the '(' sits at 0 or is missing, the first character of the whole formula
                // stands in as the preceding operator.
                string strOpr = Start <= 0 ? strFormula.Substring(0, 1) : strFormula.Substring(Start - 1, 1);
                string tmpStr = strFormula.Substring(Start + 1, End - 1 - Start);
                if (strOpr == "-")
                {
                    tmpStr = FormulaReplace(tmpStr);
                }

                // Start is -1 when no '(' comes before the ')'; then everything before the ')' is
                // kept as the content.
                if (Start < 0)
                {
                    strFormula = tmpStr + strFormula.Substring(End + 1);
                }
                else
                {
                    strFormula = strFormula.Substring(0, Start) + tmpStr + strFormula.Substring(End + 1);
                }
                a++;
                if (a > 500)
                {
                    return "";
                }
            }
            return strFormula;
        }

        /// <summary>
        /// Finds the last position of strC before intLast, or -1 if there is none. Each hit is
        /// overwritten with "a" so the next IndexOf moves past it.
        /// </summary>
        private static int GetChartLastPlace(string strFormula, string strC, int intLast)
        {
            int intPlace = -1;
            string tmpStr = strFormula;
            while (tmpStr.IndexOf(strC) >= 0)
            {
                if (tmpStr.IndexOf(strC) < intLast)
                {
                    intPlace = tmpStr.IndexOf(strC);
                }
                else
                {
                    return intPlace;
                }
                tmpStr = tmpStr.Substring(0, intPlace) + "a" + tmpStr.Substring(intPlace + 1);
            }
            return intPlace;
        }

        /// <summary>
        /// Negates a sum: each '-' becomes '+', and the '+' separators become '-', so "B-C+D" gives
        /// "B+C-D".
        /// </summary>
        private static string FormulaReplace(string strFormula)
        {
            string strReturn = "";
            string[] Formulas = strFormula.Split('+');
            foreach (string formula in Formulas)
            {
                if (strReturn == "")
                {
                    strReturn = formula.Replace("-", "+");
                }
                else
                {
                    strReturn = strReturn + "-" + formula.Replace("-", "+");
                }
            }
            return strReturn;
        }

        /// <summary>
        /// 公式分解成加减项
        /// </summary>
        /// <param name="strFormulas"></param>
        /// <returns></returns>
        public static List<FormulaParamInfo_1> ConvertFormula(string strFormulas)
        {
            var strFormula = strFormulas.Replace(" ", "");
            List<string> keys = new List<string>();
            //先处理最外层的括弧，如果括弧里面套括弧不予处理
            while (strFormula.IndexOf(")") > 0)
            {
                var i = 0;
                var intEnd = strFormula.IndexOf(")");
                i = GetChartLastPlace(strFormula, "(", intEnd);
                var lst = ExtractAddDecFormula(strFormula.Substring(i + 1,intEnd-1-i));
                // Dashes are stripped from the GUID so the token never splits at '-' in
                // SplitFormula_1; the token has no '*' or '/' either.
                var guid = Guid.NewGuid().ToString().Replace("-","");
                // _dic is static and shared across calls. The lock guards it, and the unique key
                // keeps concurrent calls apart.
                lock(_dicLock)
                {
                    _dic.Add(guid, lst);
                    keys.Add(guid);
                }
                if (i < 0)
                {
                    strFormula = "@" + guid + strFormula.Substring(intEnd + 1);
                }
                else
                {
                    strFormula = strFormula.Substring(0, i) + "@" + guid + strFormula.Substring(intEnd + 1);
                }
            }
            var result = ExtractAddDecFormula(strFormula);
            // Drops groups that GetPV never consumed, for example when a term was rejected early.
            lock (_dicLock)
            {
                foreach (var k in keys)
                {
                    _dic.Remove(k);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits s at '+' and '-' and reduces each term; one term that cannot be reduced makes the
        /// whole result empty. After a '-', every operand of the term is multiplied by the constant
        /// -1, so "-B3" becomes B3 with Value -1 and Opr Multiple.
        /// </summary>
        private static List<FormulaParamInfo_1> ExtractAddDecFormula(string s)
        {
            var fpcslist=new List<FormulaParamInfo_1>();
            var fs = SplitFormula_1(s.Replace(" ",""));
            var oprlast = "+";
            for (int i = 0; i < fs.Length; i++)
            {
                if (IsOperaterSign(fs[i]))
                {
                    oprlast = fs[i];
                    continue;
                }

                var mullist = ExtractMulDivFormula(fs[i]);
                if (mullist.Count ==0)
                {
                    return new List<FormulaParamInfo_1>();
                }
                else
                {
                    if (oprlast=="-")
                    {
                        FormulaParamInfo_1 f=new FormulaParamInfo_1(-1,-1);
                        f.Value = -1;
                        for (int i2 = 0; i2 < mullist.Count ; i2++)
                        {
                           mullist[i2]= FormulaParamInfo_1.Multiple(f, mullist[i2]);
                        }                       
                    }
                    fpcslist.AddRange(mullist);
                }
            }
            return fpcslist;
        }
        /// <summary>
        /// Like SplitFormula, but only '+' and '-' separate tokens; the caller strips spaces.
        /// </summary>
        private static string[] SplitFormula_1(string formula)
        {
            var item = "";
            var formulaList = new List<string>();
            for (int i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (c =='+' || c=='-')
                {
                    if (item != "")
                    {
                        formulaList.Add(item);
                    }
                    item = "";
                    formulaList.Add(c.ToString());
                }
                else
                {
                    item += c.ToString();
                }
                if (i == formula.Length - 1 && item != "")
                {
                    formulaList.Add(item);
                }
            }
            return formulaList.ToArray();
        }
        private static List<FormulaParamInfo_1> ExtractMulDivFormula(string s)
        {
            List<FormulaParamInfo_1> lst = new List<FormulaParamInfo_1>();
            var fs = SplitFormula_2(s.Replace(" ", ""));
            var oprlast = "";
            FormulaParamInfo_1 F1;
            for (int i = 0; i < fs.Length; i++)
            {
                if (i == 0)
                {
                    // A leading "@" marks a parenthesised group that ConvertFormula has parked in
                    // _dic.
                    if (fs[i].Substring(0, 1) == "@")
                    {
                        lst = GetPV(fs[i].Substring(1));
                    }
                    else
                    {
                        F1 = ExtractFormulaParam(fs[i]);
                        var ff1 = new FormulaParamInfo_1(-1, -1)
                        {
                            RowIndex = F1.RowIndex,
                            ColumnIndex = F1.ColumnIndex,
                            Value = F1.Value
                        };
                        lst.Add(ff1);
                    }
                }
                else
                {
                    if (string.Equals(fs[i], "*") || string.Equals(fs[i], "/"))
                    {
                        oprlast = fs[i];
                        continue;
                    }

                    var tmplst = new List<FormulaParamInfo_1>();
                    if (fs[i].Substring(0, 1) == "@")
                    {
                        tmplst = GetPV(fs[i].Substring(1));
                    }
                    else
                    {
                        F1 = ExtractFormulaParam(fs[i]);
                        var ff1 = new FormulaParamInfo_1(-1, -1)
                        {
                            RowIndex = F1.RowIndex,
                            ColumnIndex = F1.ColumnIndex,
                            Value = F1.Value
                        };
                        tmplst.Add(ff1);
                    }
                    // Two lists that both hold several operands cannot multiply into a flat sum,
                    // so the term is rejected.
                    if (lst.Count != 1 && tmplst.Count != 1)
                    {
                        return new List<FormulaParamInfo_1>();
                    }

                    if (string.Equals(oprlast, "*"))
                    {
                        if (lst.Count == 1)
                        {
                            var a = lst[0];
                            lst.Clear();
                            foreach (var fp in tmplst)
                            {
                                lst.Add(FormulaParamInfo_1.Multiple(a, fp));
                            }                           
                        }
                        else
                        {
                            var a = tmplst[0];
                            for (int j = 0; j < lst.Count; j++)
                            {
                                lst[j] = FormulaParamInfo_1.Multiple(lst[j], a);
                            }
                        }
                    }
                    else if (string.Equals(oprlast, "/"))
                    {
                        if (tmplst.Count != 1)
                        {
                            return new List<FormulaParamInfo_1>();
                        }
                        // Only a constant divisor keeps the result a sum of scaled references.
                        if (!FormulaParamInfo_1.IsConstant(tmplst[0]))
                        {
                            //非公式后面不能除以一个动态数
                            return new List<FormulaParamInfo_1>();
                        }
                        for (int j = 0; j < lst.Count ; j++)
                        {
                            lst[j] = FormulaParamInfo_1.Divide(lst[j], tmplst[0]);
                        }
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Takes the group out of _dic, so each token is consumed once. An unknown key gives an
        /// empty list.
        /// </summary>
        private static List<FormulaParamInfo_1> GetPV(string key)
        {
            List<FormulaParamInfo_1> lst = new List<FormulaParamInfo_1>();
            lock (_dicLock)
            {
                if (_dic.ContainsKey(key))
                {
                    lst = _dic[key];
                    _dic.Remove(key);
                }
            }
            return lst;
        }
        /// <summary>
        /// Like SplitFormula_1, but splits on '*' and '/'.
        /// </summary>
        private static string[] SplitFormula_2(string formula)
        {
            var item = "";
            var formulaList = new List<string>();
            for (int i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                if (c == '*' || c == '/')
                {
                    if (item != "")
                    {
                        formulaList.Add(item);
                    }
                    item = "";
                    formulaList.Add(c.ToString());
                }
                else
                {
                    item += c.ToString();
                }
                if (i == formula.Length - 1 && item != "")
                {
                    formulaList.Add(item);
                }
            }
            return formulaList.ToArray();
        }

        /// <summary>
        /// Extract the Columns and Rows of a custom formula
        /// </summary>
        /// <param name="fm">
        ///</param>
        /// <returns></returns>
        internal static IEnumerable<FormulaParamInfo> ParseFormulaCells(string fm)
        {
            var list = new List<FormulaParamInfo>();
            if (fm.Trim() == "")
            {
                return list;
            }
            var sList = SplitFormula(fm);

            foreach (var s in sList)
            {
                if (!IsOperaterSign(s))
                {
                    var exist = false;
                    var c = ExtractFormulaParam(s);
                    foreach (var p in list)
                    {
                        if (p.RowIndex == c.RowIndex && p.ColumnIndex == c.ColumnIndex && p.Value == c.Value)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Like SplitFormula, except the character right after '[' is never a separator, so
        /// "[-1]+A1" gives "[-1]", "+", "A1".
        /// </summary>
        public static string[] SplitFormulaForBudget(string formula)
        {
            formula = formula.Replace(" ", "");
            var item = "";
            var formulaList = new List<string>();
            for (int i = 0; i < formula.Length; i++)
            {
                var c = formula[i];
                bool b = i > 0 && formula[i - 1] == '[';
                if (IsOperaterSign(c) && !b)
                {
                    if (item != "")
                    {
                        formulaList.Add(item);
                    }
                    item = "";
                    formulaList.Add(c.ToString());
                }
                else
                {
                    item += c.ToString();
                }
                if (i == formula.Length - 1 && item != "")
                {
                    formulaList.Add(item);
                }
            }
            return formulaList.ToArray();
        }

        /// <summary>
        /// Holds the operand lists of parenthesised groups between ConvertFormula and GetPV, keyed
        /// by generated tokens. It is shared by all threads, so every access goes through _dicLock.
        /// </summary>
        private static readonly Dictionary<string, List<FormulaParamInfo_1>> _dic = new Dictionary<string, List<FormulaParamInfo_1>>();
        private static readonly object _dicLock = new object();
    }
}
