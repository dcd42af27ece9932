/*
 * Evaluates short text expressions against a date context, and converts year, month and period
 * filter values by a fiscal month offset. Eval(string) walks the text with CharReader one
 * character at a time. A name becomes a reflective member call on this object, or on the value
 * before a '.'; [name] goes through the indexer and the caller's GetValue delegate; quoted text
 * becomes a string. Every other character is copied into an arithmetic string that
 * DataTable.Compute evaluates. One Now value, taken at construction, feeds every date property,
 * and reading All makes the public Eval return "@All"; the Conv_ methods share the "@all" and
 * "@null" list markers and the month formula (y*12 + m - 1 + offset) used by CFY and CFP.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class ExpressionContext
    {
        #region member
        /// <summary>
        /// 获取对象属性的委托
        /// </summary>
        private readonly Func<ExpressionContext, string, object> _GetValue;
        /// <summary>
        /// Used only as an arithmetic engine: Eval hands it the collected expression text through
        /// Compute.
        /// </summary>
        private readonly DataTable _dt = new DataTable();
        /// <summary>
        /// Captured once in the constructor; Today, MonthStart and the C* properties all derive
        /// from it, so they agree however long the context lives.
        /// </summary>
        private readonly DateTime _now;
        #endregion member

        #region Constructor
        public ExpressionContext(Func<ExpressionContext, string, object> GetValue)
        {
            this._GetValue = GetValue;
            this._now = DateTime.Now;
        }
        #endregion Constructor

        #region property
        /// <summary>
        /// Set to a non-null value only by the All getter and cleared at the start of the public
        /// Eval, so it records whether the current expression read All.
        /// </summary>
        private object _All;
        public object All
        {
            // Returns 1.0 and, as a side effect, flags the current evaluation so that the public
            // Eval returns "@All".
            get { return _All = 1d; }
        }
        public DateTime Today
        {
            get { return new DateTime(Now.Year, Now.Month, Now.Day); }
        }
        public DateTime MonthStart
        {
            get { return new DateTime(Now.Year, Now.Month, 1); }
        }
        public DateTime Now
        {
            get { return _now; }
        }

        public int CY
        {
            get { return this.Now.Year; }
        }
        public int CM
        {
            get { return this.Now.Month; }
        }
        public int CD
        {
            get { return this.Now.Day; }
        }
        /// <summary>
        /// Quarter 1 to 4: months 1 to 3 give 1, and November gives (11 - 1) / 3 + 1 = 4.
        /// </summary>
        public int CQ
        {
            get { return (this.Now.Month - 1) / 3 + 1; }
        }
        /// <summary>
        /// Period as yyyymm, for example November 2024 gives 202411.
        /// </summary>
        public int CP
        {
            get { return CY * 100 + CM; }
        }

        /// <summary>
        /// Read from AnalyzeDateOrder on every access rather than stored.
        /// </summary>
        public int Offset
        {
            get { return AnalyzeDateOrder.PeriodOffset; }
        }
        /// <summary>
        /// Fiscal year is the month count shifted by Offset and divided by 12: with Offset 3 in
        /// November 2024, (2024*12 + 11 - 1 + 3) / 12 = 24301 / 12 = 2025.
        /// </summary>
        public int CFY
        {
            get { return (CY * 12 + CM - 1 + Offset) / 12; }
        }
        /// <summary>
        /// Fiscal month 1 to 12; the double modulo keeps a negative shift in range. With Offset 3
        /// in November, ((10 + 3) % 12 + 12) % 12 + 1 = 2; with Offset -3 in January, (-3 % 12 +
        /// 12) % 12 + 1 = 10.
        /// </summary>
        public int CFP
        {
            get { return ((CM - 1 + Offset) % 12 + 12) % 12 + 1; }
        }

        /// <summary>
        /// Exposes the Convert type so an expression such as convert.ToInt32(...) reaches its
        /// static methods; InvokeMember treats a Type target as the class to call on.
        /// </summary>
        public Type convert
        {
            get { return typeof(Convert); }
        }

        /// <summary>
        /// Lets an expression name Null to get a null value, for example as a call argument.
        /// </summary>
        public object Null
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the context itself, so an expression can name it explicitly before a '.'.
        /// </summary>
        public object This
        {
            get { return this; }
        }
        #endregion property

        /// <summary>
        /// Backs the [name] syntax in Eval. The caller's delegate is asked first. Only when the
        /// delegate is absent or yields null is the name read as a public instance property of this
        /// class, matched without regard to case, and a name matching neither makes reflection
        /// throw. Reading [All] this way also sets the All flag.
        /// </summary>
        public object this[string name]
        {
            get
            {
                if (_GetValue != null)
                {
                    object value = _GetValue(this, name);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return this.GetType().InvokeMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.GetProperty, null, this, null);
            }
        }


        #region method
        /// <summary>
        /// Takes the year from any string that parses as a date; anything else goes through
        /// Convert.ToInt32, which throws on text that is neither, and a null argument throws on
        /// ToString.
        /// </summary>
        private int Conv_Year2(object year)
        {
            DateTime a;
            return DateTime.TryParse(year.ToString(), out a) ? a.Year : Convert.ToInt32(year);
        }
        /// <summary>
        /// Accepts a List&lt;string&gt; or a single value and always returns a List&lt;int&gt;; the
        /// public overload relies on that for its cast.
        /// </summary>
        private object Conv_Year(object yearlist)
        {
            List<int> years = new List<int>();

            List<string> list = yearlist as List<string>;
            if (list != null)
            {
                years.AddRange(list.Cast<object>().Select(it => Conv_Year2(it)));
            }
            else
            {
                years.Add(Conv_Year2(yearlist));
            }
            return years;
        }
        public object Conv_Year(object yearList, object momthList, object offset)
        {
            if (yearList == null)
            {
                return new List<string>();
            }
            // A single value is wrapped as a one-item list so both forms take the same path.
            var list = yearList as List<string> ?? new List<string> { yearList.ToString() };

            if (HasAll(list))
            {
                return new List<string> { "@all" };
            }
            var hasNull = HasNull(list);
            // Year markers are matched trimmed and case-insensitively, so " @NULL " is also
            // removed here.
            var l = hasNull ? list.Where(it => !"@null".Equals(it.Trim(), StringComparison.OrdinalIgnoreCase)).ToList() : list;
            var years = Conv_Year(l) as List<int>;
            var rs = new List<int>();

            var ml = momthList as List<string>;
            // Without months there is nothing to shift: the plain years come back as strings, the
            // offset is not used and no "@null" marker is appended.
            if (momthList == null && years != null)
            {
                return years.Select(r => r.ToString()).ToList();
            }
            if (ml == null && momthList != null)
            {
                ml = new List<string> { momthList.ToString() };
            }

            // "@all" among the months expands to "1" through "12".
            var momthList2 = HasAll(ml)
                ? Enumerable.Range(1, 12).Select(_ => _.ToString()).ToList()
                : ml;
            var hasNulll = HasNull(momthList2);
            if (hasNulll && momthList2 != null)
            {
                // When a List<string> was passed this removes from the caller's own list; a marker
                // spelled differently fails the integer parse below and is dropped there too.
                momthList2.Remove("@null");
            }
            if (momthList2 != null)
            {
                foreach (var t in momthList2)
                {
                    if (int.TryParse(t.ToString(), out var res)) { rs.Add(res); }
                }
            }

            // Convert.ToInt32 turns a null offset into 0 and throws on values it cannot convert.
            var dm = Convert.ToInt32(offset);
            var r2 = new List<int>();
            if (years != null)
            {
                foreach (var y in years)
                {
                    // Each year-month pair maps to its fiscal year by the CFY formula: year 2024,
                    // month 10, offset 3 gives (24288 + 9 + 3) / 12 = 2025, while month 9 gives
                    // 24299 / 12 = 2024.
                    r2.AddRange(rs.Select(t => (y * 12 + t - 1 + dm) / 12));
                }
            }

            // Several months usually map to one fiscal year, so duplicates are dropped.
            var r3 = r2.Select(r => r.ToString()).Distinct().ToList();
            if (hasNull || hasNulll)
            {
                r3.Add("@null");
            }
            return r3;
        }

        /// <summary>
        /// Exact, case-insensitive match of the whole entry; a null list counts as having no
        /// marker.
        /// </summary>
        private bool HasAll(IEnumerable<string> list)
        {
            if (list == null) { return false; }

            return list.Cast<object>().Any(obj => obj != null && string.Equals(obj.ToString(), "@all", StringComparison.OrdinalIgnoreCase));
        }
        private bool HasNull(IEnumerable<string> list)
        {
            if (list == null) { return false; }

            return list.Cast<object>().Any(obj => obj != null && string.Equals(obj.ToString(), "@null", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Month from a date string, else the number folded into 1 to 12: 14 gives (13 % 12 + 12) %
        /// 12 + 1 = 2, and 0 gives 12.
        /// </summary>
        public int Conv_Month2(object month)
        {
            DateTime a;
            return DateTime.TryParse(month.ToString(), out a) ? a.Month : ((Convert.ToInt32(month) - 1) % 12 + 12) % 12 + 1;
        }
        public object Conv_Month(object month, object offset)
        {
            if (month == null)
            {
                return new List<string>();
            }

            var list = month as List<string> ?? new List<string> { month.ToString() };

            if (HasAll(list))
            {
                return new List<string> { "@all" };
            }

            var rs = new List<int>();
            var hasNull = false;
            foreach (var m in list)
            {
                // Unlike the year path, this marker is matched without trimming.
                if (string.Equals(m, "@null", StringComparison.OrdinalIgnoreCase))
                {
                    hasNull = true;
                    continue;
                }
                rs.Add(Conv_Month2(m));
            }

            var dm = Convert.ToInt32(offset);
            var r2 = rs.Select(r => ((r - 1 + dm) % 12 + 12) % 12 + 1).Select(r => r.ToString()).Distinct().ToList();
            if (hasNull)
            {
                r2.Add("@null");
            }
            return r2;
        }

        /// <summary>
        /// Shifts yyyymm periods by offset months across year boundaries. List entries may be date
        /// strings or integers, and entries that are neither are dropped silently. A single value
        /// may be a DateTime or anything Convert.ToInt32 accepts, otherwise it throws.
        /// </summary>
        public object Conv_Period(object period, object offset)
        {
            var periodList = period as List<string>;

            // A non-list argument gives a null periodList, which HasAll reports as having no
            // marker.
            if (HasAll(periodList))
            {
                return new List<string> { "@all" };
            }

            var rs = new List<int>();

            if (periodList != null)
            {
                foreach (var s in periodList)
                {
                    if (DateTime.TryParse(s, out var d))
                    {
                        rs.Add(d.Year * 100 + d.Month);
                    }
                    else if (int.TryParse(s, out var p))
                    {
                        rs.Add(p);
                    }
                }
            }
            else
            {
                int p;
                if (period is DateTime dt)
                {
                    p = dt.Year * 100 + dt.Month;
                }
                else
                {
                    p = Convert.ToInt32(period);
                }
                rs.Add(p);
            }

            var dm = Convert.ToInt32(offset);
            var r2 = new List<object>();
            foreach (var t in rs)
            {
                // Split yyyymm and shift: 202411 with offset 3 gives year (24288 + 10 + 3) / 12 =
                // 2025 and month 2, so 202502.
                var y = t / 100;
                var m = t % 100;

                y = (y * 12 + m - 1 + dm) / 12;
                m = ((m - 1 + dm) % 12 + 12) % 12 + 1;
                r2.Add(y * 100 + m);
            }

            return r2.Select(r => r.ToString()).Distinct().ToList();
        }


        /// <summary>
        /// A Type target means static access on that type; any other object means its own members.
        /// Methods, properties and fields are all tried, case-insensitively, with null parameters
        /// for a plain property read. A name spelled GetType in any case is refused with
        /// MissingMethodException before reflection runs.
        /// </summary>
        private object InvokeMember(object target, string name, params object[] parameters)
        {
            Type type = target as Type ?? target.GetType();
            if (string.Equals(name, "GetType", StringComparison.OrdinalIgnoreCase))
            {
                throw new MissingMethodException(type.FullName, name);
            }
            return type.InvokeMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.GetField, null, target, parameters);
        }
        #endregion method

        #region class CharReader
        /// <summary>
        /// Cursor over the expression text: reads past the end return '\0' instead of throwing, and
        /// a null code behaves as empty.
        /// </summary>
        private class CharReader
        {
            private readonly int _len;
            private int _pos;
            private readonly string _code;
            private const char EndChar = '\0';

            public CharReader(string code)
            {
                this._code = code;
                this._pos = 0;
                this._len = ((this._code == null) ? 0 : this._code.Length);
            }

            public string Code => this._code;

            public int Pos => this._pos;

            public int Len => this._len;

            public char Read()
            {
                return (this._pos >= this._len) ? '\0' : this._code[this._pos++];
            }

            public char Peek()
            {
                return (this._pos >= this._len) ? '\0' : this._code[this._pos];
            }

            /// <summary>
            /// Runs the action and then restores the position, so reads inside it are look-ahead
            /// only.
            /// </summary>
            public void DoPeek(Action action)
            {
                int num = this._pos;
                action.Invoke();
                this._pos = num;
            }

            public void Seek(int offset, System.IO.SeekOrigin origin)
            {
                switch (origin)
                {
                    case System.IO.SeekOrigin.Begin:
                        this._pos = offset;
                        break;
                    case System.IO.SeekOrigin.Current:
                        this._pos += offset;
                        break;
                    case System.IO.SeekOrigin.End:
                        this._pos = this._len + offset;
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Consumes characters while the predicate returns true; the first rejected character
            /// is stepped back over, so it is left for the next Read or Peek.
            /// </summary>
            public void DoRead(Func<char, bool> reader)
            {
                while (this._pos < this._len)
                {
                    if (!reader.Invoke(_code[_pos++]))
                    {
                        _pos--;
                        break;
                    }
                }
            }
        }
        #endregion class CharReader

        #region Eval
        /// <summary>
        /// ASCII letters and underscore only; the identifier loop in Eval also allows digits after
        /// the first character.
        /// </summary>
        private bool IsName(char c)
        {
            return c == '_' || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }
        private bool IsNumeric(char c)
        {
            return c >= '0' && c <= '9';
        }
        private bool IsBlank(char c)
        {
            switch (c)
            {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Parses one expression up to the end of the text, or until fun rejects a character, which
        /// stays unread for the caller; argument parsing uses this to stop at ',' or ')'. Member
        /// and literal values are appended to code as text, and nCount counts them. Any other
        /// non-blank, non-operator character, such as a digit or parenthesis, forces nCount to 2,
        /// so a raw value keeps its type only when it is the sole item.
        /// </summary>
        private object Eval(CharReader reader, Func<char, bool> fun)
        {
            reader.DoRead(IsBlank);
            StringBuilder code = new StringBuilder();
            // target is the object the next name or indexer applies to; it falls back to this
            // after each value is consumed.
            object target = this, result = null;

            #region reader.DoRead
            var hasOperator = false;
            var isToday = false;
            var isMonthStart = false;
            var isYear = false;
            var isMonth = false;
            var nCount = 0;
            reader.DoRead(c =>
            {
                // fun only sees top-level characters; text inside quotes is read by the inner
                // loops, so a comma in a string literal does not end an argument.
                if (fun != null && !fun.Invoke(c)) return false;

                var isLiteral = true;
                switch (c)
                {
                    case '"':
                        {
                            // b is true when the previous character is not an unpaired backslash;
                            // a quote then ends the literal, so a backslash-escaped quote stays
                            // inside it. The raw text, backslashes included, goes through
                            // string.Format with no arguments, which turns {{ into { and throws on
                            // a placeholder.
                            var startPos = reader.Pos; var b = true;
                            reader.DoRead(cc =>
                            {
                                switch (cc)
                                {
                                    case '"':
                                        {
                                            if (b) return false;
                                            b = true;
                                            break;
                                        }
                                    case '\\':
                                        {
                                            b = !b;
                                            break;
                                        }
                                    default:
                                        {
                                            b = true;
                                            break;
                                        }
                                }
                                return true;
                            });
                            if (reader.Read() != '"') throw new Exception("Missing '\"'.");
                            target = string.Format(reader.Code.Substring(startPos,
                                reader.Pos - startPos - 1));
                        }
                        break;
                    case '@':
                        {
                            // @"..." is a verbatim literal that ends at the next quote with no
                            // escapes. For @name the name is read with the @ dropped, because
                            // startPos below points at the name's first letter.
                            if ((c = reader.Read()) == '"')
                            {
                                var startPos = reader.Pos;
                                reader.DoRead(cc => cc != '"');
                                if (reader.Read() != '"') throw new Exception("Missing '\"'.");
                                target = reader.Code.Substring(startPos, reader.Pos - startPos - 1);
                            }
                            else if (IsName(c))
                            {
                                isLiteral = false;
                            }
                            else
                            {
                                throw new Exception("Missing symbol or '\"'.");
                            }
                        }
                        break;
                    case '[':
                        {
                            var startPos = reader.Pos;
                            reader.DoRead(cc => cc != ']');
                            // An empty [] or a missing ']' throws; the bracketed text is passed to
                            // the current target's indexer, which on this context asks the
                            // GetValue delegate first.
                            if (reader.Pos <= startPos || reader.Read() != ']') throw new Exception("missing ']'.");
                            var name = reader.Code.Substring(startPos, reader.Pos - startPos - 1);
                            target = InvokeMember(target, "get_item", name);
                        }
                        break;
                    default:
                        isLiteral = false;
                        break;
                }

                if (!isLiteral)
                {
                    if (IsName(c))
                    {
                        #region GetProperty
                        var startPos = reader.Pos - 1;
                        reader.DoRead(cc => IsName(cc) || IsNumeric(cc));
                        var name = reader.Code.Substring(startPos, reader.Pos - startPos);
                        #region reader.IsBlank();
                        reader.DoRead(IsBlank);
                        #endregion reader.IsBlank();

                        object[] parameters = null;
                        // Each argument is a nested Eval that stops before ',' or ')'; the loop
                        // consumes that separator and ends on ')', and reaching the end of the
                        // text first throws.
                        if (reader.Peek() == '(')
                        {
                            reader.Read();
                            #region reader.IsBlank();
                            reader.DoRead(IsBlank);
                            #endregion reader.IsBlank();

                            if (reader.Peek() == ')')
                            {
                                reader.Read();
                            }
                            else
                            {
                                var error = true;
                                var args = new List<object>();
                                while (reader.Pos < reader.Len)
                                {
                                    args.Add(Eval(reader, cc => !(cc == ',' || cc == ')')));
                                    if (reader.Read() == ')')
                                    {
                                        error = false;
                                        break;
                                    }
                                }
                                if (error) throw new Exception("Missing ')'.");

                                parameters = args.ToArray();
                            }
                        }
                        // A name containing today or monthstart in any case becomes text with that
                        // word replaced by 0, later used as a day count. Today - 7 collects "0-
                        // 7", Compute gives -7, and the result is Today.AddDays(-7). Arguments
                        // given to such a name are not used.
                        if (name.ToLower().Contains("today"))
                        {
                            isToday = true;
                            target = name.ToLower().Replace("today", "0");
                        }
                        else if (name.ToLower().Contains("monthstart"))
                        {
                            isMonthStart = true;
                            target = name.ToLower().Replace("monthstart", "0");
                        }
                        else
                        {
                            // The name alone decides the adjustment applied after Compute: cm and
                            // cfp mark the result as a month, cy and cfy as a year.
                            if (string.Equals(name, "cm", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(name, "cfp", StringComparison.OrdinalIgnoreCase))
                            {
                                isMonth = true;
                            }
                            if (string.Equals(name, "cy", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(name, "cfy", StringComparison.OrdinalIgnoreCase))
                            {
                                isYear = true;
                            }
                            target = InvokeMember(target, name, parameters);
                        }
                        #endregion GetProperty
                    }
                    else
                    {
                        // An operator sends the collected text to Compute later; the character is
                        // copied into code either way.
                        switch (c)
                        {
                            case '+':
                            case '-':
                            case '*':
                            case '/':
                                hasOperator = true;
                                break;
                            default:
                                if (!IsBlank(c)) nCount = 2;
                                break;
                        }

                        code.Append(c);
                        target = this;
                        return true;
                    }
                }

                // After a value, '.' keeps it as the target for the next name and '[' keeps it for
                // an indexer; anything else ends the chain and copies its string form into code.
                reader.DoRead(IsBlank);
                switch (reader.Peek())
                {
                    case '.':
                        {
                            reader.Read();
                            if ((c = reader.Peek()) == '@')
                            {
                                // For .@name, the two characters are only peeked, so the '@'
                                // branch reads them on the next pass.
                                reader.DoPeek(() =>
                                {
                                    reader.Read();
                                    c = reader.Read();
                                });
                            }

                            if (!IsName(c))
                            {
                                throw new Exception("Missing symbol.");
                            }
                        }
                        break;
                    case '[':
                        break;
                    default:
                        code.Append(target);

                        ++nCount;
                        result = target;
                        target = this;
                        break;
                }

                return true;
            });
            #endregion reader.DoRead


            // Date names take precedence over every other result: the computed number is a day
            // offset from Today or MonthStart, and without an operator the date itself is
            // returned.
            if (isToday)
            {
                if (hasOperator)
                {
                    var d = Convert.ToInt32(this._dt.Compute(code.ToString(), null));
                    return Today.AddDays(d);
                }
                else
                {
                    return Today;
                }
            }
            if (isMonthStart)
            {
                if (hasOperator)
                {
                    var d = Convert.ToInt32(this._dt.Compute(code.ToString(), null));
                    return MonthStart.AddDays(d);
                }
                else
                {
                    return MonthStart;
                }
            }

            object r;
            if (hasOperator)
            {
                r = this._dt.Compute(code.ToString(), null);
                int v;
                // A year result is clamped: 0 or less becomes 1900 and above 9999 becomes 9999, so
                // CY - 3000 in 2024 gives 1900.
                if (isYear && int.TryParse(r.ToString(), out v))
                {
                    if (v <= 0) v = 1900;
                    else if (v > 9999) v = 9999;
                    r = v;
                }
                // A month result is wrapped into 1 to 12 in steps of 12: CM + 3 in November
                // computes 14, then 2; CM - 12 in January computes -11, then 1.
                if (isMonth && int.TryParse(r.ToString(), out v))
                {
                    if (v <= 0)
                    {
                        for (; v <= 0; v += 12)
                        {
                        }
                    }
                    else if (v > 12)
                    {
                        for (; v > 12; v -= 12)
                        {
                        }
                    }
                    r = v;
                }
            }
            else
            {
                // Without an operator a lone value keeps its type, so CY gives the int 2024, while
                // several pieces return the concatenated text.
                r = nCount == 1 ? result : code.ToString();
            }
            return r;
        }

        public object Eval(string code)
        {
            _All = null;
            CharReader reader = new CharReader(code);
            object v = Eval(reader, null);
            return _All != null ? "@All" : v;
        }
        #endregion Eval
    }
}
