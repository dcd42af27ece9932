// SQL Server stand-in: translates the tokens of one T-SQL statement or expression into SQLite text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStub.Engine
{
    public sealed class TSqlTranslator
    {
        static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "nolock", "readuncommitted", "readcommitted", "updlock", "rowlock", "holdlock", "tablock", "tablockx", "readpast", "paglock", "xlock", "index", "serializable", "repeatableread", "noexpand", "forceseek" };

        static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "left", "right", "substring", "ltrim", "rtrim", "upper", "lower", "replace", "newid", "db_name", "object_name", "char", "nchar", "space", "replicate", "str", "stuff", "reverse", "quotename", "format", "trim", "concat", "user_name", "suser_sname", "host_name", "app_name" };

        readonly BatchInterpreter _interp;
        readonly ExecContext _ctx;
        List<Token> _t;
        HashSet<string> _textColumns;
        /// <summary>Variables that stand for SQL text (parameters of an inline table function).</summary>
        public Dictionary<string, string> Substitutions;
        /// <summary>Local variables the text refers to (bound as SQLite parameters).</summary>
        public readonly HashSet<string> UsedVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TSqlTranslator(BatchInterpreter interp, ExecContext ctx) { _interp = interp; _ctx = ctx; }

        public string Translate(List<Token> tokens) { return Translate(tokens, 0, tokens.Count); }

        public string Translate(List<Token> tokens, int start, int end)
        {
            _t = tokens;
            _textColumns = null;
            return Join(Range(start, end));
        }

        static string Join(List<Piece> pieces)
        {
            var sb = new StringBuilder();
            foreach (var p in pieces)
            {
                if (sb.Length > 0 && p.Text != "," && p.Text != ")" && p.Text != "." && !(sb[sb.Length - 1] == '(' || sb[sb.Length - 1] == '.')) sb.Append(' ');
                sb.Append(p.Text);
            }
            return sb.ToString();
        }

        int Match(int i, int end)
        {
            int depth = 0;
            for (int j = i; j < end; j++)
            {
                if (_t[j].IsSymbol("(")) depth++;
                else if (_t[j].IsSymbol(")") && --depth == 0) return j;
            }
            throw new SqlServerError(102, "Incorrect syntax near '('.");
        }

        /// <summary>Top-level comma-separated ranges of [s, e).</summary>
        List<int[]> SplitArgs(int s, int e)
        {
            var list = new List<int[]>();
            int depth = 0, from = s;
            for (int j = s; j < e; j++)
            {
                if (_t[j].IsSymbol("(")) depth++;
                else if (_t[j].IsSymbol(")")) depth--;
                else if (_t[j].IsSymbol(",") && depth == 0) { list.Add(new[] { from, j }); from = j + 1; }
            }
            if (e > s) list.Add(new[] { from, e });
            return list;
        }

        bool Ident(int i, int end) { return i < end && _t[i].IsIdentifier; }

        List<Piece> Range(int s, int e)
        {
            var o = new List<Piece>();
            string limit = null;
            int i = s, lastSelect = -1;
            bool compound = false;
            Dictionary<string, int[]> orderNames = null;
            while (i < e)
            {
                var t = _t[i];
                // an ORDER BY item that is a bare name of a select-list column binds to that column, as in SQL Server
                if (orderNames != null && t.IsIdentifier && (_t[i - 1].Is("by") || _t[i - 1].IsSymbol(","))
                    && (i + 1 == e || _t[i + 1].IsSymbol(",") || _t[i + 1].Is("asc") || _t[i + 1].Is("desc")) && orderNames.TryGetValue(t.Text, out var item))
                {
                    o.AddRange(Range(item[0], item[1]));
                    i++;
                    continue;
                }
                if (t.Kind == TokenKind.Symbol)
                {
                    if (t.Text == "(")
                    {
                        int m = Match(i, e);
                        if (i + 1 < m && _t[i + 1].Kind == TokenKind.Word && TableHints.Contains(_t[i + 1].Text) && o.Count > 0 && !IsOperatorEnd(o))
                        {
                            // Table hints such as NOLOCK or INDEX(...) are dropped and have no
                            // effect, while SQL Server applies them as locking or access
                            // directives.
                            i = m + 1;
                            continue;
                        }
                        var inner = Range(i + 1, m);
                        bool text = (inner.Count == 1 && inner[0].IsText) || inner.Any(p => p.Text == "||");
                        o.Add(new Piece("("));
                        o.AddRange(inner);
                        o.Add(new Piece(")", text));
                        i = m + 1;
                        continue;
                    }
                    if (t.Text == "+" && o.Count > 0 && !IsOperatorEnd(o))
                    {
                        // A + becomes string concatenation when either side looks like text, so
                        // '1' + 2 gives '12' here, while SQL Server converts by type precedence
                        // and returns 3.
                        bool text = o[o.Count - 1].IsText || RightIsText(i + 1, e);
                        o.Add(new Piece(text ? "||" : "+"));
                        i++;
                        continue;
                    }
                    if (t.Text == "!<") { o.Add(new Piece(">=")); i++; continue; }
                    if (t.Text == "!>") { o.Add(new Piece("<=")); i++; continue; }
                    o.Add(new Piece(t.Text));
                    i++;
                    continue;
                }
                if (t.Kind == TokenKind.String) { o.Add(new Piece(t.ToSqlite(), true)); i++; continue; }
                if (t.Kind == TokenKind.Binary) { o.Add(new Piece("x'" + (t.Text.Length % 2 == 1 ? "0" : "") + t.Text + "'")); i++; continue; }
                if (t.Kind == TokenKind.Number) { o.Add(new Piece(t.Text)); i++; continue; }
                if (t.Kind == TokenKind.Variable) { o.Add(Variable(t)); i++; continue; }

                // words and names
                if (t.Kind == TokenKind.Word)
                {
                    string w = t.Text.ToLowerInvariant();
                    if (w == "select")
                    {
                        o.Add(new Piece("select"));
                        lastSelect = i;
                        i++;
                        if (i < e && (_t[i].Is("distinct") || _t[i].Is("all"))) { o.Add(new Piece(_t[i].Text)); i++; }
                        if (i < e && _t[i].Is("top"))
                        {
                            i++;
                            string n;
                            if (_t[i].IsSymbol("(")) { int m = Match(i, e); n = Join(Range(i + 1, m)); i = m + 1; }
                            else { n = _t[i].Kind == TokenKind.Variable ? Variable(_t[i]).Text : _t[i].Text; i++; }
                            bool percent = i < e && _t[i].Is("percent");
                            if (percent) i++;
                            if (i + 1 < e && _t[i].Is("with") && _t[i + 1].Is("ties")) i += 2;
                            // TOP ... PERCENT adds no limit at all, so every row comes back, and
                            // WITH TIES is dropped, while SQL Server returns the given share of
                            // rows plus any ties.
                            if (!percent) limit = n;
                        }
                        continue;
                    }
                    if (w == "with" && i + 1 < e && _t[i + 1].IsSymbol("("))
                    {
                        int m = Match(i + 1, e);
                        if (i + 2 < m && _t[i + 2].Kind == TokenKind.Word && TableHints.Contains(_t[i + 2].Text)) { i = m + 1; continue; }
                    }
                    if (w == "union" || w == "except" || w == "intersect") compound = true;
                    if (w == "order" && i + 1 < e && _t[i + 1].Is("by") && lastSelect >= 0 && !compound)
                    {
                        o.Add(new Piece(t.Text));
                        o.Add(new Piece(_t[i + 1].Text));
                        orderNames = QualifiedSelectColumns(lastSelect + 1, i);
                        i += 2;
                        continue;
                    }
                    if (w == "current_timestamp") { o.Add(new Piece("getdate()")); i++; continue; }
                    // These give the fixed text 'dbo', while SQL Server returns the current login
                    // or user name.
                    if (w == "system_user" || w == "current_user" || w == "session_user") { o.Add(new Piece("'dbo'", true)); i++; continue; }
                    // COLLATE and its collation name are dropped, so the named collation is not
                    // applied as it would be in SQL Server.
                    if (w == "collate" && i + 1 < e) { i += 2; continue; }
                }
                // a name, maybe qualified, maybe a function call
                var parts = new List<Token> { t };
                int j = i + 1;
                while (j + 1 < e && _t[j].IsSymbol("."))
                {
                    if (_t[j + 1].IsSymbol(".")) { parts.Add(null); j++; continue; }
                    if (!_t[j + 1].IsIdentifier && !_t[j + 1].IsSymbol("*")) break;
                    parts.Add(_t[j + 1]);
                    j += 2;
                }
                if (j < e && _t[j].IsSymbol("(") && parts[parts.Count - 1] != null && parts[parts.Count - 1].Kind != TokenKind.Symbol)
                {
                    int m = Match(j, e);
                    string fname = parts[parts.Count - 1].Text;
                    bool qualified = parts.Count > 1;
                    var call = Function(fname, qualified, j, m);
                    if (call != null)
                    {
                        o.AddRange(call);
                        i = m + 1;
                        continue;
                    }
                    if (parts.Count == 1 && t.Kind == TokenKind.Word)
                    {
                        o.Add(new Piece(t.Text));
                        i = j;
                        continue;
                    }
                }
                o.Add(Name(parts));
                i = j;
            }
            if (limit != null) o.Add(new Piece("limit " + limit));
            return o;
        }

        /// <summary>The select list's qualified columns without an alias (x.NAME), by NAME: where each one's tokens are.</summary>
        Dictionary<string, int[]> QualifiedSelectColumns(int s, int e)
        {
            int depth = 0, end = e;
            if (s < e && (_t[s].Is("distinct") || _t[s].Is("all"))) s++;
            for (int j = s; j < e; j++)
            {
                if (_t[j].IsSymbol("(")) depth++;
                else if (_t[j].IsSymbol(")")) depth--;
                else if (depth == 0 && (_t[j].Is("from") || _t[j].Is("into"))) { end = j; break; }
            }
            var res = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in SplitArgs(s, end))
                if (r[1] - r[0] == 3 && _t[r[0]].IsIdentifier && _t[r[0] + 1].IsSymbol(".") && _t[r[0] + 2].IsIdentifier && !res.ContainsKey(_t[r[0] + 2].Text))
                    res[_t[r[0] + 2].Text] = r;
            return res;
        }

        static bool IsOperatorEnd(List<Piece> o)
        {
            var last = o[o.Count - 1].Text.ToLowerInvariant();
            return last == "(" || last == "," || last == "=" || last == "<" || last == ">" || last == "<=" || last == ">=" || last == "<>" || last == "!="
                || last == "+" || last == "-" || last == "*" || last == "/" || last == "||" || last == "select" || last == "where" || last == "and" || last == "or"
                || last == "not" || last == "then" || last == "else" || last == "when" || last == "return" || last == "in" || last == "like" || last == "case" || last == "%";
        }

        Piece Variable(Token t)
        {
            string n = t.Text.ToLowerInvariant();
            switch (n)
            {
                case "@@identity": return new Piece(_interp.LastIdentity.ToString());
                case "@@rowcount": return new Piece(_interp.LastRowCount.ToString());
                case "@@trancount": return new Piece(_interp.Session.TransactionCount.ToString());
                case "@@error": return new Piece(_interp.LastError.ToString());
                // @@FETCH_STATUS is always -1, so a WHILE @@FETCH_STATUS = 0 cursor loop never
                // runs, and @@SPID is fixed at 51 rather than the session's own id.
                case "@@fetch_status": return new Piece("-1");
                case "@@spid": return new Piece("51");
                case "@@version": return new Piece("'Microsoft SQL Server 2008 R2 (SQLite stand-in)'", true);
                case "@@servername": return new Piece("'localhost'", true);
                case "@@language": return new Piece("'us_english'", true);
                case "@@datefirst": return new Piece("7");
            }
            string sub;
            if (Substitutions != null && Substitutions.TryGetValue(n, out sub)) return new Piece("(" + sub + ")");
            var v = _ctx.Find(n);
            if (v != null && v.Table != null) return new Piece("[" + v.Table + "]");
            UsedVariables.Add(n);
            bool text = v != null ? (v.Type != null && ValueConverter.IsText(v.Type.Type)) || (v.Type == null && v.Value is string) : false;
            return new Piece("@" + Sanitize(n), text);
        }

        /// <summary>SQLite's parameter name for a variable (without the '@').</summary>
        public static string Sanitize(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in name.TrimStart('@')) sb.Append(char.IsLetterOrDigit(c) && c < 128 || c == '_' ? c : '_');
            return "v_" + sb;
        }

        Piece Name(List<Token> parts)
        {
            // [db].[schema].[obj], [db]..[obj], [schema].[obj], [alias].[col], name
            var names = parts.Select(p => p == null ? null : p.Text).ToList();
            string last = names[names.Count - 1];
            if (last != null && (last.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase) || (last.Equals("databases", StringComparison.OrdinalIgnoreCase) && names.Count > 1)))
                return new Piece(_interp.DatabasesSubquery());
            if (names.Count >= 3)
            {
                string db = names[names.Count - 3], obj = names[names.Count - 1];
                if (db != null && !IsSchema(db) && _interp.IsDatabase(db))
                {
                    string schema = _interp.Attach(db);
                    return new Piece((schema == null ? "" : "[" + schema + "].") + Special(parts[parts.Count - 1], null));
                }
                names.RemoveRange(0, names.Count - 2);
                parts.RemoveRange(0, parts.Count - 2);
            }
            if (names.Count == 2)
            {
                if (names[0] != null && names[0].Equals("sys", StringComparison.OrdinalIgnoreCase)) return new Piece(SysView(names[1]));
                if (names[0] != null && names[0].Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) return new Piece("INFORMATION_SCHEMA_" + names[1].ToUpperInvariant());
                if (names[0] == null || IsSchema(names[0])) return Special(parts[1], null);
                string col = names[1];
                return new Piece(parts[0].ToSqlite() + "." + (parts[1].Kind == TokenKind.Symbol ? "*" : parts[1].ToSqlite()), IsTextColumn(col));
            }
            return Special(parts[0], null);
        }

        static bool IsSchema(string s)
        {
            // Only dbo counts as a schema, so any other first part of a two-part name passes
            // through as a qualifier, unlike SQL Server, which allows user schemas.
            return s.Equals("dbo", StringComparison.OrdinalIgnoreCase);
        }

        static string SysView(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "objects": case "tables": case "views": case "procedures": case "indexes": case "columns": case "all_objects":
                    return "sys_" + name.ToLowerInvariant().Replace("all_", "");
                case "sysobjects": return "sysobjects";
                case "databases": case "sysdatabases": return null;
                default: return "sys_" + name.ToLowerInvariant();
            }
        }

        Piece Special(Token t, string dummy)
        {
            if (t.Kind == TokenKind.Word)
            {
                string w = t.Text.ToLowerInvariant();
                if (w.StartsWith("#")) return new Piece("[" + t.Text + "]");
                if (w == "sysdatabases") return new Piece(_interp.DatabasesSubquery());
                return new Piece(t.Text, IsTextColumn(t.Text));
            }
            if (t.Kind == TokenKind.Name) return new Piece(t.ToSqlite(), IsTextColumn(t.Text));
            return new Piece(t.ToSqlite());
        }

        bool IsTextColumn(string name)
        {
            if (_textColumns == null)
            {
                _textColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var tok in _t)
                {
                    if (!tok.IsIdentifier) continue;
                    var cols = _interp.TableColumns(tok.Text);
                    if (cols == null) continue;
                    foreach (var c in cols) if (ValueConverter.IsText(c.Type) || c.Type == SqlTypeCode.UniqueIdentifier) _textColumns.Add(c.Name);
                }
            }
            return _textColumns.Contains(name);
        }

        bool RightIsText(int i, int e)
        {
            if (i >= e) return false;
            var t = _t[i];
            if (t.Kind == TokenKind.String) return true;
            if (t.Kind == TokenKind.Variable)
            {
                if (Substitutions != null && Substitutions.ContainsKey(t.Text.ToLowerInvariant())) return false;
                var v = _ctx.Find(t.Text);
                return v != null && ((v.Type != null && ValueConverter.IsText(v.Type.Type)) || (v.Type == null && v.Value is string));
            }
            if (t.IsSymbol("(")) return RightIsText(i + 1, e);
            if (!t.IsIdentifier) return false;
            int j = i;
            while (j + 2 < e && _t[j + 1].IsSymbol(".") && _t[j + 2].IsIdentifier) j += 2;
            if (j + 1 < e && _t[j + 1].IsSymbol("("))
            {
                string f = _t[j].Text;
                if (TextFunctions.Contains(f)) return true;
                if (f.Equals("isnull", StringComparison.OrdinalIgnoreCase) || f.Equals("coalesce", StringComparison.OrdinalIgnoreCase)) return RightIsText(j + 2, e);
                if (f.Equals("convert", StringComparison.OrdinalIgnoreCase)) return j + 2 < e && IsTextTypeName(_t[j + 2].Text);
                if (f.Equals("cast", StringComparison.OrdinalIgnoreCase))
                {
                    int m = Match(j + 1, e);
                    for (int k = j + 2; k < m; k++) if (_t[k].Is("as")) return k + 1 < m && IsTextTypeName(_t[k + 1].Text);
                }
                return false;
            }
            return IsTextColumn(_t[j].Text);
        }

        static bool IsTextTypeName(string s)
        {
            var ci = ValueConverter.ParseType(s);
            return ci != null && (ValueConverter.IsText(ci.Type) || ci.Type == SqlTypeCode.UniqueIdentifier);
        }

        string Arg(int[] r) { return Join(Range(r[0], r[1])); }

        List<string> Args(int open, int close) { return SplitArgs(open + 1, close).Select(Arg).ToList(); }

        static List<Piece> Call(string name, IEnumerable<string> args, bool text = false)
        {
            return new List<Piece> { new Piece(name + "(" + string.Join(", ", args) + ")", text) };
        }

        string TypeText(int s, int e)
        {
            var sb = new StringBuilder();
            for (int k = s; k < e; k++) sb.Append(_t[k].Kind == TokenKind.Name ? _t[k].Text : _t[k].Text);
            return "'" + sb.ToString().ToLowerInvariant().Replace("'", "") + "'";
        }

        /// <summary>A function call [open, close] translated, or null to keep it as written.</summary>
        List<Piece> Function(string name, bool qualified, int open, int close)
        {
            string n = name.ToLowerInvariant();
            if (qualified)
            {
                var mod = _interp.FindModule(name);
                if (mod != null)
                {
                    var args = SplitArgs(open + 1, close).Select(Arg).ToList();
                    if (mod.Kind == "FN") return Call("__udf", new[] { "'" + mod.Name.Replace("'", "''") + "'" }.Concat(args), mod.ReturnType != null && ValueConverter.IsText(mod.ReturnType.Type));
                    return new List<Piece> { new Piece(_interp.TableFunctionSql(mod, args, _ctx)) };
                }
            }
            switch (n)
            {
                case "isnull": return Call("ifnull", Args(open, close), RightIsText(open + 1, close));
                case "getdate": case "getutcdate": case "sysdatetime": case "sysutcdatetime": case "newid": case "len": case "charindex": case "year": case "month": case "day":
                case "datalength": case "isnumeric": case "replicate": case "space": case "str": case "stuff": case "reverse": case "patindex": case "ceiling": case "floor": case "power": case "sqrt": case "square": case "sign": case "quotename": case "isdate":
                    return Call(n == "ceiling" ? "__ceiling" : n == "floor" ? "__floor" : n == "power" ? "__power" : n == "sqrt" ? "__sqrt" : n, Args(open, close), TextFunctions.Contains(n));
                case "left": case "right": return Call("__" + n, Args(open, close), true);
                case "substring": return Call("substr", Args(open, close), true);
                case "ltrim": case "rtrim": case "upper": case "lower": case "replace": return Call(n, Args(open, close), true);
                case "count_big": return Call("count", Args(open, close));
                case "dateadd": case "datediff": case "datepart": case "datename":
                    {
                        var r = SplitArgs(open + 1, close);
                        var args = new List<string> { "'" + _t[r[0][0]].Text.ToLowerInvariant() + "'" };
                        args.AddRange(r.Skip(1).Select(Arg));
                        return Call(n, args);
                    }
                case "convert":
                    {
                        var r = SplitArgs(open + 1, close);
                        var args = new List<string> { TypeText(r[0][0], r[0][1]), Arg(r[1]) };
                        if (r.Count > 2) args.Add(Arg(r[2]));
                        return Call("__convert", args, IsTextTypeName(_t[r[0][0]].Text));
                    }
                case "cast":
                    {
                        for (int k = close - 1; k > open; k--)
                            if (_t[k].Is("as"))
                                return Call("__convert", new[] { TypeText(k + 1, close), Join(Range(open + 1, k)) }, IsTextTypeName(_t[k + 1].Text));
                        return null;
                    }
                case "object_id":
                    {
                        var a = Args(open, close);
                        return new List<Piece> { new Piece("(select id from sysobjects where name = __objname(" + a[0] + ") union all select __objid(name) from temp.sqlite_master where type = 'table' and name = __objname(" + a[0] + ") limit 1)") };
                    }
                case "object_name":
                    return new List<Piece> { new Piece("(select name from sysobjects where id = " + Args(open, close)[0] + ")", true) };
                case "objectproperty":
                    {
                        // Only the five listed property names are checked, and any other gives 0
                        // here.
                        var a = Args(open, close);
                        return new List<Piece> { new Piece("(select count(*) from sysobjects where id = " + a[0] + " and xtype = (case lower(" + a[1] + ") when 'isusertable' then 'U' when 'isprocedure' then 'P' when 'isview' then 'V' when 'isscalarfunction' then 'FN' when 'istablefunction' then 'TF' else '?' end))") };
                    }
                case "col_length":
                    {
                        var a = Args(open, close);
                        return new List<Piece> { new Piece("(select ifnull(__typelen(type), 4) from pragma_table_info(__objname(" + a[0] + ")) where name = " + a[1] + " collate nocase)") };
                    }
                case "db_name":
                    return new List<Piece> { new Piece("'" + _interp.Session.Database.Replace("'", "''") + "'", true) };
                case "db_id":
                    {
                        var a = Args(open, close);
                        return new List<Piece> { new Piece(a.Count == 0 ? _interp.DatabaseId(_interp.Session.Database).ToString() : "(select database_id from " + _interp.DatabasesSubquery() + " where name = " + a[0] + " collate nocase)") };
                    }
                case "user_name": case "suser_sname": case "suser_name": case "host_name": case "app_name": case "schema_name":
                    // Any argument is ignored and fixed text comes back, while SQL Server looks up
                    // the given id or reports the actual login, user, host or application.
                    return new List<Piece> { new Piece(n == "host_name" ? "'localhost'" : "'dbo'", true) };
                case "serverproperty":
                    // Only these four property names give a value, and any other gives null, while
                    // SQL Server answers many more.
                    return new List<Piece> { new Piece("(case lower(" + Args(open, close)[0] + ") when 'productversion' then '10.50.1600.1' when 'edition' then 'Express Edition' when 'servername' then 'localhost' when 'machinename' then 'localhost' else null end)", true) };
                // This gives the same value as @@IDENTITY, while SQL Server limits SCOPE_IDENTITY
                // to the current scope, so an insert made by a trigger changes @@IDENTITY but not
                // SCOPE_IDENTITY.
                case "scope_identity": return new List<Piece> { new Piece(_interp.LastIdentity.ToString()) };
                case "ident_current":
                    return new List<Piece> { new Piece("(select seq from sqlite_sequence where name = __objname(" + Args(open, close)[0] + "))") };
                // These give values even outside a CATCH block, where SQL Server returns null, and
                // severity is always 16 while state and line are always 1.
                case "error_message": return new List<Piece> { new Piece("'" + (_interp.LastErrorMessage ?? "").Replace("'", "''") + "'", true) };
                case "error_number": return new List<Piece> { new Piece(_interp.LastError.ToString()) };
                case "error_severity": return new List<Piece> { new Piece("16") };
                case "error_state": case "error_line": return new List<Piece> { new Piece("1") };
            }
            return null;
        }
    }
}
