// SQL Server stand-in: the SQL Server types of a select list's expressions (aliases, casts, aggregates, declared columns).
using System;
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class ResultTyper
    {
        public sealed class Item
        {
            public string Alias;
            public ColumnInfo Type;
            public bool IsExpression, Star;
        }

        static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "from", "into", "where", "group", "order", "union", "having", "option", "except", "intersect" };

        readonly List<Token> _t;
        readonly BatchInterpreter _interp;
        readonly ExecContext _ctx;
        List<List<ColumnInfo>> _tables;

        public ResultTyper(List<Token> tokens, BatchInterpreter interp, ExecContext ctx) { _t = tokens; _interp = interp; _ctx = ctx; }

        /// <summary>The items of the select list that starts at the select keyword at <paramref name="sel"/>.</summary>
        public List<Item> Items(int sel)
        {
            int i = sel + 1, n = _t.Count;
            if (i < n && (_t[i].Is("distinct") || _t[i].Is("all"))) i++;
            if (i < n && _t[i].Is("top"))
            {
                i++;
                if (i < n && _t[i].IsSymbol("(")) i = Close(i) + 1; else i++;
                if (i < n && _t[i].Is("percent")) i++;
                if (i + 1 < n && _t[i].Is("with") && _t[i + 1].Is("ties")) i += 2;
            }
            var items = new List<Item>();
            int depth = 0, from = i, end = n;
            for (int j = i; j < n; j++)
            {
                if (_t[j].IsSymbol("(")) depth++;
                else if (_t[j].IsSymbol(")")) { if (depth == 0) { end = j; break; } depth--; }
                else if (depth == 0 && _t[j].Kind == TokenKind.Word && ListEnd.Contains(_t[j].Text)) { end = j; break; }
                else if (depth == 0 && _t[j].IsSymbol(",")) { items.Add(MakeItem(from, j)); from = j + 1; }
            }
            if (end > from) items.Add(MakeItem(from, end));
            return items;
        }

        int Close(int open)
        {
            int depth = 0;
            for (int j = open; j < _t.Count; j++)
            {
                if (_t[j].IsSymbol("(")) depth++;
                else if (_t[j].IsSymbol(")") && --depth == 0) return j;
            }
            return _t.Count - 1;
        }

        Item MakeItem(int a, int b)
        {
            var it = new Item();
            if (b - a >= 1 && _t[b - 1].IsSymbol("*")) { it.Star = true; return it; }
            if (b - a >= 3 && _t[a + 1].IsSymbol("=") && _t[a].IsIdentifier) { it.Alias = _t[a].Text; a += 2; }
            else if (b - a >= 3 && _t[b - 2].Is("as")) { it.Alias = _t[b - 1].Text; b -= 2; }
            else if (b - a >= 2 && (_t[b - 1].IsIdentifier || _t[b - 1].Kind == TokenKind.String) && !_t[b - 1].Is("end") && !_t[b - 2].IsSymbol(".")
                     && (_t[b - 2].IsSymbol(")") || _t[b - 2].IsIdentifier || _t[b - 2].Kind == TokenKind.String || _t[b - 2].Kind == TokenKind.Number || _t[b - 2].Kind == TokenKind.Variable))
            { it.Alias = _t[b - 1].Text; b--; }
            bool plain = true;
            for (int k = a; k < b; k++) if (!(_t[k].IsIdentifier || _t[k].IsSymbol("."))) plain = false;
            it.IsExpression = !plain;
            it.Type = Infer(a, b);
            return it;
        }

        /// <summary>The type of the expression [a, b), or null.</summary>
        public ColumnInfo Infer(int a, int b)
        {
            if (b <= a) return null;
            var t = _t[a];
            if (b - a == 1)
            {
                if (t.Kind == TokenKind.String) return new ColumnInfo { Type = t.Unicode ? SqlTypeCode.NVarChar : SqlTypeCode.VarChar, Length = Math.Max(1, t.Text.Length) };
                // An integer literal gives null here, while SQL Server types it as int, and a
                // decimal literal always gets precision 38 rather than its own digit count.
                if (t.Kind == TokenKind.Number) return t.Text.Contains(".") ? new ColumnInfo { Type = SqlTypeCode.Decimal, Precision = 38, Scale = (byte)(t.Text.Length - t.Text.IndexOf('.') - 1) } : null;
                if (t.Kind == TokenKind.Variable)
                {
                    string low = t.Text.ToLowerInvariant();
                    if (low == "@@identity") return new ColumnInfo { Type = SqlTypeCode.Decimal, Precision = 38, Scale = 0 };
                    if (low == "@@rowcount" || low == "@@trancount" || low == "@@error") return new ColumnInfo { Type = SqlTypeCode.Int };
                    var v = _ctx.Find(t.Text);
                    return v == null ? null : v.Type;
                }
            }
            if (t.IsSymbol("(") && Close(a) == b - 1) return Infer(a + 1, b - 1);
            if (t.IsSymbol("-") && b - a == 2) return Infer(a + 1, b);
            // Only the first THEN branch sets the type, where SQL Server takes the
            // highest-precedence type among all branches.
            if (t.Is("case"))
            {
                int depth = 0;
                for (int k = a + 1; k < b; k++)
                {
                    if (_t[k].IsSymbol("(")) depth++;
                    else if (_t[k].IsSymbol(")")) depth--;
                    else if (depth == 0 && _t[k].Is("then"))
                    {
                        int e = k + 1, d2 = 0;
                        while (e < b && !(d2 == 0 && (_t[e].Is("when") || _t[e].Is("else") || _t[e].Is("end")))) { if (_t[e].IsSymbol("(")) d2++; else if (_t[e].IsSymbol(")")) d2--; e++; }
                        return Infer(k + 1, e);
                    }
                }
                return null;
            }
            // an identifier chain, maybe a call
            int j = a;
            while (j + 2 < b && _t[j + 1].IsSymbol(".") && _t[j + 2].IsIdentifier) j += 2;
            if (!_t[j].IsIdentifier) return null;
            // Any qualifier is dropped and the first table holding the name wins, where SQL Server
            // resolves the qualifier and reports an ambiguous unqualified column.
            if (j + 1 == b) return ColumnType(_t[j].Text);
            if (!_t[j + 1].IsSymbol("(")) return null;
            int open = j + 1, close = Close(j + 1);
            if (close != b - 1 && !(close + 1 < b && _t[close + 1].Is("over"))) return null;
            string f = _t[j].Text.ToLowerInvariant();
            if (j > a)
            {
                var mod = _interp.FindModule(_t[j].Text);
                return mod != null ? mod.ReturnType : null;
            }
            switch (f)
            {
                case "count": case "len": case "charindex": case "datediff": case "datepart": case "year": case "month": case "day": case "datalength":
                // sign gives int here, while SQL Server returns a type that follows its argument.
                case "isnumeric": case "patindex": case "object_id": case "db_id": case "isdate": case "sign":
                    return new ColumnInfo { Type = SqlTypeCode.Int };
                case "count_big": case "row_number": case "rank": case "dense_rank": case "ntile":
                    return new ColumnInfo { Type = SqlTypeCode.BigInt };
                case "scope_identity": case "ident_current":
                    return new ColumnInfo { Type = SqlTypeCode.Decimal, Precision = 38, Scale = 0 };
                // dateadd and sysdatetime both give datetime here; SQL Server returns the date
                // argument's type for dateadd and datetime2 for sysdatetime.
                case "getdate": case "getutcdate": case "dateadd": case "sysdatetime": case "sysutcdatetime":
                    return new ColumnInfo { Type = SqlTypeCode.DateTime };
                case "newid": return new ColumnInfo { Type = SqlTypeCode.UniqueIdentifier };
                case "left": case "right": case "substring": case "ltrim": case "rtrim": case "upper": case "lower": case "replace": case "replicate":
                case "space": case "str": case "stuff": case "reverse": case "quotename": case "db_name": case "object_name": case "datename": case "user_name": case "suser_sname":
                    {
                        var inner = f == "substring" || f == "left" || f == "right" || f == "ltrim" || f == "rtrim" || f == "upper" || f == "lower" || f == "replace" || f == "stuff" ? Infer(open + 1, FirstArgEnd(open, close)) : null;
                        if (inner != null && ValueConverter.IsText(inner.Type)) return new ColumnInfo { Type = inner.Type == SqlTypeCode.NText ? SqlTypeCode.NVarChar : inner.Type == SqlTypeCode.Text ? SqlTypeCode.VarChar : inner.Type, Length = inner.Length };
                        // space and str come out as nvarchar(4000) here, while SQL Server returns
                        // varchar for both.
                        return new ColumnInfo { Type = SqlTypeCode.NVarChar, Length = 4000 };
                    }
                case "sum": case "max": case "min": case "avg": case "isnull": case "coalesce": case "abs": case "ceiling": case "floor": case "round":
                    {
                        int s = open + 1;
                        if (s < close && (_t[s].Is("distinct") || _t[s].Is("all"))) s++;
                        var inner = Infer(s, FirstArgEnd(open, close));
                        // coalesce takes the first argument with a known type, while SQL Server
                        // uses the highest-precedence type of all its arguments.
                        if (inner == null && (f == "isnull" || f == "coalesce"))
                        {
                            int e1 = FirstArgEnd(open, close);
                            inner = Infer(e1 + 1, close);
                        }
                        if (inner != null && f == "sum" && (inner.Type == SqlTypeCode.TinyInt || inner.Type == SqlTypeCode.SmallInt)) return new ColumnInfo { Type = SqlTypeCode.Int };
                        if (inner != null && f == "sum" && inner.Type == SqlTypeCode.Decimal) return new ColumnInfo { Type = SqlTypeCode.Decimal, Precision = 38, Scale = inner.Scale };
                        // avg always takes scale 6 here; SQL Server keeps a larger input scale.
                        if (inner != null && f == "avg" && inner.Type == SqlTypeCode.Decimal) return new ColumnInfo { Type = SqlTypeCode.Decimal, Precision = 38, Scale = 6 };
                        return inner;
                    }
                case "convert":
                    return ValueConverter.ParseType(TypeText(open + 1, FirstArgEnd(open, close)));
                case "cast":
                    for (int k = close - 1; k > open; k--) if (_t[k].Is("as")) return ValueConverter.ParseType(TypeText(k + 1, close));
                    return null;
            }
            return null;
        }

        string TypeText(int s, int e)
        {
            var sb = new System.Text.StringBuilder();
            for (int k = s; k < e; k++) sb.Append(_t[k].Text);
            return sb.ToString();
        }

        int FirstArgEnd(int open, int close)
        {
            int depth = 0;
            for (int k = open + 1; k < close; k++)
            {
                if (_t[k].IsSymbol("(")) depth++;
                else if (_t[k].IsSymbol(")")) depth--;
                else if (depth == 0 && _t[k].IsSymbol(",")) return k;
            }
            return close;
        }

        ColumnInfo ColumnType(string column)
        {
            if (_tables == null)
            {
                _tables = new List<List<ColumnInfo>>();
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var tok in _t)
                {
                    if (!tok.IsIdentifier || !seen.Add(tok.Text)) continue;
                    var cols = _interp.TableColumns(tok.Text);
                    if (cols != null) _tables.Add(cols);
                }
            }
            foreach (var cols in _tables)
                foreach (var c in cols)
                    if (string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }
    }
}
