// SQL Server stand-in: splits a batch's tokens into statements and control flow (T-SQL needs no semicolons).
using System;
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class StatementParser
    {
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "insert", "update", "delete", "if", "else", "begin", "end", "declare", "set", "exec", "execute",
            "create", "alter", "drop", "truncate", "while", "return", "print", "use", "raiserror", "throw", "commit",
            "rollback", "save", "break", "continue", "with", "merge", "go", "waitfor"
        };

        readonly List<Token> _t;
        readonly string _text;
        int _p;

        StatementParser(List<Token> tokens, string text) { _t = tokens; _text = text; }

        public static List<Statement> Parse(string sql)
        {
            var p = new StatementParser(TSqlLexer.Tokenize(sql), sql);
            var list = new List<Statement>();
            while (true)
            {
                p.SkipSemicolons();
                if (p._p >= p._t.Count) break;
                list.Add(p.ParseStatement());
            }
            return list;
        }

        void SkipSemicolons() { while (_p < _t.Count && _t[_p].IsSymbol(";")) _p++; }

        bool At(int i, string word) { return i < _t.Count && _t[i].Is(word); }

        Statement ParseStatement()
        {
            SkipSemicolons();
            if (_p >= _t.Count) throw new SqlServerError(102, "Incorrect syntax near the end of the batch.");
            var t = _t[_p];
            if (t.Is("begin") && !(At(_p + 1, "tran") || At(_p + 1, "transaction") || At(_p + 1, "distributed")))
            {
                if (At(_p + 1, "try"))
                {
                    _p += 2;
                    var body = ParseUntilEnd("try");
                    if (!(At(_p, "begin") && At(_p + 1, "catch"))) throw new SqlServerError(102, "Incorrect syntax near 'END TRY'.");
                    _p += 2;
                    var c = ParseUntilEnd("catch");
                    return new Statement { Kind = StatementKind.TryCatch, Body = body, Catch = c };
                }
                _p++;
                return new Statement { Kind = StatementKind.Block, Body = ParseUntilEnd(null) };
            }
            if (t.Is("if") || t.Is("while"))
            {
                _p++;
                int end = FindEnd(_p, "if");
                var cond = _t.GetRange(_p, end - _p);
                _p = end;
                var st = new Statement { Kind = t.Is("if") ? StatementKind.If : StatementKind.While, Tokens = cond };
                st.Then = ParseStatement();
                if (st.Kind == StatementKind.If)
                {
                    int save = _p;
                    SkipSemicolons();
                    if (At(_p, "else")) { _p++; st.Else = ParseStatement(); }
                    else _p = save;
                }
                return st;
            }
            if (t.Is("else") || t.Is("end")) throw new SqlServerError(156, "Incorrect syntax near the keyword '" + t.Text + "'.");
            // A CREATE or ALTER of a procedure, function, view or trigger takes the rest of the
            // batch as its body, wherever it stands. SQL Server also requires it to be the first
            // statement of the batch (error 111), and that is not checked here.
            if ((t.Is("create") || t.Is("alter")) && IsModule(_p + 1))
            {
                var st = new Statement { Kind = StatementKind.Simple, Tokens = _t.GetRange(_p, _t.Count - _p), Source = _text.Substring(t.Start) };
                _p = _t.Count;
                return st;
            }
            int e = FindEnd(_p + 1, t.Text.ToLowerInvariant());
            var simple = new Statement { Kind = StatementKind.Simple, Tokens = _t.GetRange(_p, e - _p) };
            _p = e;
            return simple;
        }

        bool IsModule(int i)
        {
            if (At(i, "or") && At(i + 1, "alter")) i += 2;
            return At(i, "procedure") || At(i, "proc") || At(i, "function") || At(i, "view") || At(i, "trigger");
        }

        List<Statement> ParseUntilEnd(string suffix)
        {
            var list = new List<Statement>();
            while (true)
            {
                SkipSemicolons();
                if (_p >= _t.Count) throw new SqlServerError(102, "Incorrect syntax near the end of the batch: END expected.");
                if (_t[_p].Is("end"))
                {
                    _p++;
                    if (suffix != null && At(_p, suffix)) _p++;
                    return list;
                }
                list.Add(ParseStatement());
            }
        }

        /// <summary>Where a statement that began before <paramref name="i"/> ends.</summary>
        int FindEnd(int i, string verb)
        {
            // SQL Server finds statement ends from its full grammar, but here a statement ends at
            // a top-level semicolon or at the next word from Starts found outside parentheses and
            // CASE, less the exceptions below. In "insert t select 1 select 2" the verb is insert,
            // so the first select only sets seenSelect and the statement ends at the second
            // select.
            int depth = 0, caseDepth = 0;
            bool seenSelect = false, seenSet = false, seenDml = false;
            for (; i < _t.Count; i++)
            {
                var t = _t[i];
                if (t.Kind == TokenKind.Symbol)
                {
                    if (t.Text == "(") depth++;
                    else if (t.Text == ")") depth--;
                    else if (t.Text == ";" && depth == 0) return i;
                    continue;
                }
                if (depth > 0 || t.Kind != TokenKind.Word) continue;
                string w = t.Text.ToLowerInvariant();
                if (w == "case") { caseDepth++; continue; }
                if (caseDepth > 0)
                {
                    if (w == "end") caseDepth--;
                    continue;
                }
                if (!Starts.Contains(w)) continue;
                var prev = i > 0 ? _t[i - 1] : null;
                if (prev != null && prev.Kind == TokenKind.Word)
                {
                    string pw = prev.Text.ToLowerInvariant();
                    if (pw == "on" && (w == "delete" || w == "update")) continue;
                    if (w == "if" && (pw == "table" || pw == "procedure" || pw == "proc" || pw == "view" || pw == "function" || pw == "index" || pw == "database")) continue;
                }
                switch (w)
                {
                    case "select":
                        if (prev != null && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))) continue;
                        if ((verb == "insert" || verb == "with") && !seenSelect) { seenSelect = true; continue; }
                        break;
                    case "set":
                        if ((verb == "update" || seenDml) && !seenSet) { seenSet = true; continue; }
                        break;
                    case "with":
                        if (i + 1 < _t.Count && _t[i + 1].IsSymbol("(")) continue;
                        if (prev != null && (prev.IsSymbol(")") || prev.Is("check") || prev.Is("option"))) continue;
                        break;
                    case "exec":
                    case "execute":
                        if (verb == "insert" && !seenSelect) { seenSelect = true; continue; }
                        break;
                    case "insert":
                    case "update":
                    case "delete":
                    case "merge":
                        if (verb == "with" && !seenDml && !seenSelect) { seenDml = true; if (w == "update") verb = "update"; continue; }
                        break;
                }
                return i;
            }
            return _t.Count;
        }
    }
}
