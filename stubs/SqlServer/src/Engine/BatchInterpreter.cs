// SQL Server stand-in: runs parsed T-SQL statements (control flow, variables, procedures, DDL) against a session's SQLite connection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    public sealed class BatchInterpreter
    {
        [ThreadStatic] public static BatchInterpreter Current;

        public readonly SqlSession Session;
        public IResultSink Sink;
        public int LastRowCount, LastError;
        /// <summary>@@identity: the rowid of this session's last insert (kept here, as its statements may run on another session's connection).</summary>
        public long LastIdentity;
        public string LastErrorMessage;
        public bool NoCount, FmtOnly;
        int _tempCounter;
        readonly List<string> _functionTables = new List<string>();

        /// <summary>Drops the temporary tables that table functions and table variables filled during a batch.</summary>
        public void DropBatchTables()
        {
            foreach (var t in _functionTables)
                try { Catalog.Exec(Conn, "drop table if exists temp.[" + t + "]"); } catch (SqliteException) { }
            _functionTables.Clear();
        }

        readonly Dictionary<string, ModuleDef> _modules = new Dictionary<string, ModuleDef>();
        Dictionary<string, List<ColumnInfo>> _columns;
        HashSet<string> _tableNames;

        public BatchInterpreter(SqlSession session) { Session = session; }

        SqliteConnection Conn { get { return Session.Connection; } }

        /// <summary>Forgets cached table shapes (after DDL, and at each batch).</summary>
        public void InvalidateSchema() { _columns = null; _tableNames = null; }

        // ---------------------------------------------------------------- batches

        public void RunBatch(string sql, ExecContext ctx)
        {
            var statements = StatementParser.Parse(sql);
            RunList(statements, ctx);
        }

        public void RunList(List<Statement> list, ExecContext ctx)
        {
            foreach (var s in list)
            {
                Run(s, ctx);
                if (ctx.Stopped) return;
            }
        }

        void Run(Statement s, ExecContext ctx)
        {
            switch (s.Kind)
            {
                case StatementKind.Block: RunList(s.Body, ctx); break;
                case StatementKind.If:
                    if (Beside(s.Tokens, true, ctx, () => Condition(s.Tokens, ctx))) Run(s.Then, ctx);
                    else if (s.Else != null) Run(s.Else, ctx);
                    break;
                case StatementKind.While:
                    for (int guard = 0; Beside(s.Tokens, true, ctx, () => Condition(s.Tokens, ctx)); guard++)
                    {
                        // A loop that passes a million rounds fails here with error 50000. SQL
                        // Server sets no such limit and runs a WHILE until its condition fails or
                        // a BREAK or RETURN ends it.
                        if (guard > 1000000) throw new SqlServerError(50000, "WHILE loop ran too long.");
                        Run(s.Then, ctx);
                        ctx.Continuing = false;
                        if (ctx.Breaking) { ctx.Breaking = false; break; }
                        if (ctx.Returned) break;
                    }
                    break;
                case StatementKind.TryCatch:
                    // Every exception from the TRY list reaches the CATCH list here, whatever its
                    // severity. In SQL Server, an error of severity 20 or more ends the session's
                    // work instead of being caught.
                    try { RunList(s.Body, ctx); }
                    catch (Exception e)
                    {
                        var err = SqlSession.MapError(e);
                        LastError = err.Number;
                        LastErrorMessage = err.Message;
                        RunList(s.Catch, ctx);
                    }
                    break;
                default:
                    Beside(s.Tokens, false, ctx, () => { RunSimple(s, ctx); return 0; });
                    break;
            }
        }

        /// <summary>
        /// Runs a statement (or an if/while condition) beside another session's open transaction on the
        /// database, as SQL Server's READ COMMITTED with table locks would: one that names a table the
        /// transaction wrote (or a view over one) waits for its end, but for a plain insert of values; a plain
        /// insert, update or delete, and a
        /// read of the tables such writes named, runs on the transaction's connection (the file's one
        /// writer) and stays when it rolls back; any other runs on this session's connection as it is. In
        /// this session's own transaction, the tables that its writes name become the transaction's.
        /// </summary>
        T Beside<T>(List<Token> t, bool condition, ExecContext ctx, Func<T> body)
        {
            if (Session.Routed != null) return body();
            string verb = condition ? "if" : t[0].Text.ToLowerInvariant();
            int main = verb == "with" ? MainVerb(t) : 0;
            bool dml = main >= 0 && (t[main].Is("insert") || t[main].Is("update") || t[main].Is("delete"));
            // A plain insert touches no row that the transaction holds: it runs even into a table it wrote.
            bool newRows = dml && t[main].Is("insert") && !t.Any(k => k.Is("select"));
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                var hold = Session.Engine.HoldOf(Session.Database);
                if (hold == null) return body();
                if (hold.Owner == Session)
                    lock (hold)
                    {
                        if (dml || verb == "merge" || verb == "truncate" || verb == "alter" || verb == "drop" || t.Any(k => k.Is("into")))
                            hold.Written.UnionWith(Tables(t, false, new HashSet<string>(StringComparer.OrdinalIgnoreCase)));
                        return body();
                    }
                var tables = Tables(t, true, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                bool routable = (condition || verb == "select" || verb == "with" || verb == "set" || dml) && Routable(t, ctx);
                lock (hold)
                {
                    if (!hold.Ended && (!tables.Overlaps(hold.Written) || newRows && routable))
                    {
                        if (!routable || !(dml || tables.Overlaps(hold.OthersWrote))) break;
                        Session.Routed = hold;
                        try { return body(); }
                        finally
                        {
                            Session.Routed = null;
                            InvalidateSchema();
                            if (dml) hold.OthersWrote.UnionWith(tables);
                        }
                    }
                }
                Session.Engine.WaitForEnd(hold, deadline);
            }
            return body();
        }

        /// <summary>The tables and views that tokens name (temporary ones aside), with those under the views when asked.</summary>
        HashSet<string> Tables(List<Token> t, bool underViews, HashSet<string> set)
        {
            foreach (var k in t)
            {
                if (!k.IsIdentifier || k.Text.StartsWith("#") || set.Contains(k.Text) || TableColumns(k.Text) == null) continue;
                set.Add(k.Text);
                if (!underViews) continue;
                using (var cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = "select sql from sqlite_master where type = 'view' and name = @n";
                    cmd.Parameters.Add(new SqliteParameter("@n", k.Text));
                    var view = cmd.ExecuteScalar() as string;
                    if (view != null) Tables(TSqlLexer.Tokenize(view), true, set);
                }
            }
            return set;
        }

        /// <summary>Whether a statement can run on another session's connection: it names no temporary table, table variable, table-valued function, other database or new table.</summary>
        bool Routable(List<Token> t, ExecContext ctx)
        {
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.IsIdentifier && k.Text.StartsWith("#")) return false;
                if (k.Is("into") && !(i > 0 && t[i - 1].Is("insert"))) return false;
                if (k.Kind == TokenKind.Variable && ctx.Find(k.Text) != null && ctx.Find(k.Text).Table != null) return false;
                if (k.IsSymbol(".") && i + 2 < t.Count && (t[i + 1].IsSymbol(".") || t[i + 2].IsSymbol("."))) return false;
                if (k.IsIdentifier && i + 1 < t.Count && t[i + 1].IsSymbol("("))
                {
                    var m = FindModule(k.Text);
                    if (m != null && m.Kind == "TF") return false;
                }
            }
            return true;
        }

        bool Condition(List<Token> cond, ExecContext ctx)
        {
            var tr = new TSqlTranslator(this, ctx);
            var v = Scalar("select case when " + tr.Translate(cond) + " then 1 else 0 end", tr, ctx);
            return v != null && !(v is DBNull) && Convert.ToInt64(v) == 1;
        }

        void RunSimple(Statement s, ExecContext ctx)
        {
            var t = s.Tokens;
            LastError = 0;
            switch (s.Verb)
            {
                case "select": RunSelect(t, ctx); break;
                case "with":
                    {
                        int k = MainVerb(t);
                        if (k >= 0 && t[k].Is("select")) RunSelect(t, ctx); else RunDml(t, ctx);
                        break;
                    }
                case "insert": case "update": case "delete": case "merge": RunDml(t, ctx); break;
                case "declare": Declare(t, ctx); break;
                case "set": Set(t, ctx); break;
                case "exec": case "execute": Exec(t, ctx); break;
                case "create": case "alter": Create(s, ctx); InvalidateSchema(); break;
                case "drop": Drop(t, ctx); InvalidateSchema(); break;
                case "truncate":
                    {
                        string name = LastName(t, 2);
                        NonQuery("delete from " + new TSqlTranslator(this, ctx).Translate(t, 2, t.Count), null, ctx);
                        try { Catalog.Exec(Conn, "delete from sqlite_sequence where name = '" + name.Replace("'", "''") + "'"); } catch (SqliteException) { }
                        break;
                    }
                case "return":
                    if (t.Count > 1)
                    {
                        var v = Eval(t, 1, t.Count, ctx);
                        ctx.Result = v;
                        if (!(v is DBNull) && !(v is string) && !(v is byte[])) ctx.ReturnValue = Convert.ToInt32(v, CultureInfo.InvariantCulture);
                    }
                    ctx.Returned = true;
                    break;
                case "print":
                    Sink.Message(ValueConverter.ToText(Eval(t, 1, t.Count, ctx)) ?? "");
                    break;
                case "use":
                    Session.Use(t[1].Text);
                    InvalidateSchema();
                    break;
                case "begin": Session.BeginTransaction(); break;
                case "commit":
                    if (Session.TransactionCount == 0) throw new SqlServerError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    Session.CommitTransaction();
                    break;
                case "rollback":
                    if (Session.TransactionCount == 0) throw new SqlServerError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    Session.RollbackTransaction();
                    break;
                // SAVE TRANSACTION and WAITFOR do nothing here. No savepoint is set and no delay
                // is made, unlike SQL Server, where SAVE marks a point that ROLLBACK can return to
                // and WAITFOR pauses the batch.
                case "save": case "go": case "waitfor": break;
                case "break": ctx.Breaking = true; break;
                case "continue": ctx.Continuing = true; break;
                case "raiserror": RaisError(t, ctx); break;
                case "throw":
                    {
                        // A bare THROW rethrows the last caught error, or error 50000 with an
                        // empty message, wherever it stands. SQL Server accepts a THROW without
                        // arguments only inside a CATCH block.
                        if (t.Count == 1) throw new SqlServerError(LastError == 0 ? 50000 : LastError, LastErrorMessage ?? "");
                        var args = SplitTop(t, 1, t.Count);
                        int num = Convert.ToInt32(Eval(t, args[0][0], args[0][1], ctx), CultureInfo.InvariantCulture);
                        throw new SqlServerError(num, ValueConverter.ToText(Eval(t, args[1][0], args[1][1], ctx)));
                    }
                default:
                    throw new SqlServerError(102, "Incorrect syntax near '" + t[0].Text + "'.");
            }
        }

        /// <summary>After a CTE: the index of the select/insert/update/delete that uses it.</summary>
        static int MainVerb(List<Token> t)
        {
            int depth = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")")) depth--;
                else if (depth == 0 && (t[i].Is("select") || t[i].Is("insert") || t[i].Is("update") || t[i].Is("delete"))) return i;
            }
            return -1;
        }

        void RaisError(List<Token> t, ExecContext ctx)
        {
            int open = 1, close = t.Count - 1;
            if (!t[open].IsSymbol("(")) throw new SqlServerError(102, "Incorrect syntax near 'raiserror'.");
            while (close > open && !t[close].IsSymbol(")")) close--;
            var args = SplitTop(t, open + 1, close);
            var msgv = Eval(t, args[0][0], args[0][1], ctx);
            int sev = args.Count > 1 ? Convert.ToInt32(Eval(t, args[1][0], args[1][1], ctx), CultureInfo.InvariantCulture) : 16;
            string msg;
            int number = 50000;
            if (msgv is long) { number = (int)(long)msgv; msg = "Error " + number; }
            else msg = ValueConverter.ToText(msgv) ?? "";
            var subs = args.Skip(3).Select(a => Eval(t, a[0], a[1], ctx)).ToList();
            int si = 0;
            // Flags and width in a format specification are matched but not applied, so %5d gives
            // the bare value where SQL Server pads it to five places. The third argument, the
            // state, is skipped and not kept with the error.
            msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*[dislux]", m => si < subs.Count ? ValueConverter.ToText(subs[si++]) ?? "(null)" : m.Value);
            if (sev <= 10) { Sink.Message(msg); return; }
            throw new SqlServerError(number, msg, (byte)Math.Min(sev, 25));
        }

        // ---------------------------------------------------------------- helpers

        static Token W(string w) { return new Token(TokenKind.Word, w); }

        public static List<int[]> SplitTop(List<Token> t, int s, int e)
        {
            var list = new List<int[]>();
            int depth = 0, from = s;
            for (int j = s; j < e; j++)
            {
                if (t[j].IsSymbol("(")) depth++;
                else if (t[j].IsSymbol(")")) depth--;
                else if (depth == 0 && t[j].IsSymbol(",")) { list.Add(new[] { from, j }); from = j + 1; }
            }
            if (e > from) list.Add(new[] { from, e });
            return list;
        }

        static int Close(List<Token> t, int open)
        {
            int depth = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].IsSymbol("(")) depth++;
                else if (t[j].IsSymbol(")") && --depth == 0) return j;
            }
            throw new SqlServerError(102, "Incorrect syntax near '('.");
        }

        /// <summary>The last part of a (qualified) name starting at i.</summary>
        static string LastName(List<Token> t, int i)
        {
            string name = t[i].Text;
            while (i + 1 < t.Count && t[i + 1].IsSymbol("."))
            {
                i++;
                if (i + 1 < t.Count && t[i + 1].IsIdentifier) { i++; name = t[i].Text; }
            }
            return name;
        }

        /// <summary>Index just past a (qualified) name starting at i.</summary>
        static int SkipName(List<Token> t, int i)
        {
            i++;
            while (i < t.Count && t[i].IsSymbol("."))
            {
                i++;
                if (i < t.Count && t[i].IsIdentifier) i++;
            }
            return i;
        }

        SqliteCommand Command(string sql, TSqlTranslator tr, ExecContext ctx)
        {
            var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = 60;
            if (tr != null)
                foreach (var name in tr.UsedVariables)
                {
                    var v = ctx.Find(name);
                    cmd.Parameters.Add(new SqliteParameter("@" + TSqlTranslator.Sanitize(name), v == null ? DBNull.Value : ValueConverter.ToStorage(v.Value)));
                }
            return cmd;
        }

        public object Scalar(string sql, TSqlTranslator tr, ExecContext ctx)
        {
            using (var cmd = Command(sql, tr, ctx))
            using (var r = cmd.ExecuteReader())
                return r.Read() ? Raw(r, 0) : DBNull.Value;
        }

        public int NonQuery(string sql, TSqlTranslator tr, ExecContext ctx)
        {
            using (var cmd = Command(sql, tr, ctx))
            {
                int n = cmd.ExecuteNonQuery();
                if (Session.Routed != null) Session.Routed.OtherWrote(cmd);
                return n;
            }
        }

        static object Raw(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (Exception)
            {
                try { return r.GetString(i); } catch (Exception) { return DBNull.Value; }
            }
        }

        /// <summary>The value of the expression t[s..e).</summary>
        public object Eval(List<Token> t, int s, int e, ExecContext ctx)
        {
            if (e - s == 1)
            {
                var k = t[s];
                if (k.Kind == TokenKind.String) return k.Text;
                if (k.Is("null")) return DBNull.Value;
                if (k.Kind == TokenKind.Variable && !k.Text.StartsWith("@@")) { var v = ctx.Find(k.Text); return v == null ? DBNull.Value : ValueConverter.ToStorage(v.Value); }
            }
            var tr = new TSqlTranslator(this, ctx);
            return Scalar("select " + tr.Translate(t, s, e), tr, ctx);
        }

        void Assign(ExecContext ctx, string name, object raw)
        {
            var v = ctx.Find(name);
            if (v == null) throw new SqlServerError(137, "Must declare the scalar variable \"" + name + "\".");
            v.Value = v.Type == null ? (raw ?? DBNull.Value) : ValueConverter.FromStorage(raw, v.Type);
        }

        // ---------------------------------------------------------------- select

        void RunSelect(List<Token> t, ExecContext ctx)
        {
            int sel = 0;
            if (t[0].Is("with")) sel = MainVerb(t);
            int i = sel + 1;
            if (i < t.Count && (t[i].Is("distinct") || t[i].Is("all"))) i++;
            if (i < t.Count && t[i].Is("top")) { i++; i = t[i].IsSymbol("(") ? Close(t, i) + 1 : i + 1; }
            // select @v = expr, ... [from ...]
            if (i + 1 < t.Count && t[i].Kind == TokenKind.Variable && !t[i].Text.StartsWith("@@") && (t[i + 1].IsSymbol("=") || t[i + 1].IsSymbol("+=")))
            {
                SelectAssign(t, sel, i, ctx);
                return;
            }
            // select ... into X from ...
            int depth = 0;
            for (int j = i; j < t.Count; j++)
            {
                if (t[j].IsSymbol("(")) depth++;
                else if (t[j].IsSymbol(")")) depth--;
                else if (depth == 0 && t[j].Is("from")) break;
                else if (depth == 0 && t[j].Is("into"))
                {
                    int after = SkipName(t, j + 1);
                    string target = LastName(t, j + 1);
                    var rest = new List<Token>(t.GetRange(0, j));
                    rest.AddRange(t.GetRange(after, t.Count - after));
                    var tr0 = new TSqlTranslator(this, ctx);
                    bool temp = target.StartsWith("#");
                    int n0 = NonQuery("create " + (temp ? "temp " : "") + "table [" + target + "] as " + tr0.Translate(rest), tr0, ctx);
                    InvalidateSchema();
                    LastRowCount = Convert.ToInt32(Scalar("select count(*) from [" + target + "]", null, ctx));
                    if (!NoCount) Sink.RowCount(LastRowCount);
                    return;
                }
            }
            var tr = new TSqlTranslator(this, ctx);
            string sql = tr.Translate(t);
            var items = new ResultTyper(t, this, ctx).Items(sel);
            var result = Query(sql, tr, ctx, items);
            LastRowCount = result.Value.Count;
            Sink.ResultSet(result.Key, FmtOnly ? new List<object[]>() : result.Value);
        }

        void SelectAssign(List<Token> t, int sel, int i, ExecContext ctx)
        {
            var targets = new List<string>();
            var compound = new List<bool>();
            var list = new List<Token>(t.GetRange(0, i));
            int depth = 0, from = i, end = t.Count;
            for (int j = i; j <= t.Count; j++)
            {
                bool stop = j == t.Count;
                if (!stop)
                {
                    if (t[j].IsSymbol("(")) depth++;
                    else if (t[j].IsSymbol(")")) depth--;
                    if (depth == 0 && t[j].Kind == TokenKind.Word && (t[j].Is("from") || t[j].Is("where") || t[j].Is("order") || t[j].Is("group") || t[j].Is("union") || t[j].Is("having"))) { end = j; stop = true; }
                }
                if (stop || (depth == 0 && t[j].IsSymbol(",")))
                {
                    targets.Add(t[from].Text);
                    compound.Add(t[from + 1].IsSymbol("+="));
                    if (targets.Count > 1) list.Add(new Token(TokenKind.Symbol, ","));
                    if (compound[compound.Count - 1]) { list.Add(t[from]); list.Add(new Token(TokenKind.Symbol, "+")); list.Add(new Token(TokenKind.Symbol, "(")); }
                    list.AddRange(t.GetRange(from + 2, j - from - 2));
                    if (compound[compound.Count - 1]) list.Add(new Token(TokenKind.Symbol, ")"));
                    from = j + 1;
                    if (stop) break;
                }
            }
            list.AddRange(t.GetRange(end, t.Count - end));
            var tr = new TSqlTranslator(this, ctx);
            int rows = 0;
            using (var cmd = Command(tr.Translate(list), tr, ctx))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    rows++;
                    for (int k = 0; k < targets.Count; k++) Assign(ctx, targets[k], Raw(r, k));
                }
            LastRowCount = rows;
        }

        /// <summary>Runs a query: its result columns (with SQL Server types) and rows (CLR values).</summary>
        public KeyValuePair<List<ColumnInfo>, List<object[]>> Query(string sql, TSqlTranslator tr, ExecContext ctx, List<ResultTyper.Item> items)
        {
            var rows = new List<object[]>();
            var cols = new List<ColumnInfo>();
            bool star = items == null || items.Any(x => x.Star);
            using (var cmd = Command(sql, tr, ctx))
            using (var r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                var declared = new ColumnInfo[n];
                var names = new string[n];
                for (int i = 0; i < n; i++)
                {
                    names[i] = r.GetName(i);
                    string decl = null;
                    try { decl = r.GetDataTypeName(i); } catch (Exception) { }
                    declared[i] = ValueConverter.ParseType(decl);
                    ResultTyper.Item item = null;
                    if (!star && items.Count == n) item = items[i];
                    else if (items != null) item = items.FirstOrDefault(x => x.Alias != null && string.Equals(x.Alias, names[i], StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        if (item.IsExpression && item.Alias == null) names[i] = "";
                        if (item.Type != null && (declared[i] == null || item.IsExpression)) declared[i] = item.Type;
                    }
                }
                while (r.Read())
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++) row[i] = Raw(r, i);
                    rows.Add(row);
                }
                for (int i = 0; i < n; i++)
                {
                    ColumnInfo ci;
                    if (declared[i] != null)
                    {
                        var d = declared[i];
                        ci = new ColumnInfo { Name = names[i], Type = d.Type, Length = d.Length, Precision = d.Precision, Scale = d.Scale };
                        if ((ValueConverter.IsText(ci.Type) || ValueConverter.IsBinary(ci.Type)) && ci.Length > 0)
                            foreach (var row in rows)
                            {
                                var s = row[i] as string;
                                if (s != null && s.Length > ci.Length) ci.Length = s.Length > 4000 ? -1 : 4000;
                                var b = row[i] as byte[];
                                if (b != null && b.Length > ci.Length) ci.Length = b.Length > 8000 ? -1 : 8000;
                            }
                    }
                    else ci = ValueConverter.InferFromValues(names[i], rows, i);
                    cols.Add(ci);
                    foreach (var row in rows) row[i] = ValueConverter.FromStorage(row[i], ci);
                }
            }
            return new KeyValuePair<List<ColumnInfo>, List<object[]>>(cols, rows);
        }

        // ---------------------------------------------------------------- insert, update, delete

        void RunDml(List<Token> t, ExecContext ctx)
        {
            if (FmtOnly) return;
            t = new List<Token>(t);
            int v = t[0].Is("with") ? MainVerb(t) : 0;
            string sql = null;
            TSqlTranslator tr = new TSqlTranslator(this, ctx);
            if (t[v].Is("insert") && !t[v + 1].Is("into")) t.Insert(v + 1, W("into"));
            if (t[v].Is("insert"))
            {
                // insert into T select/values without a column list: SQL Server skips the identity column
                int after = SkipName(t, v + 2);
                if (after < t.Count && !t[after].IsSymbol("(") && !t[after].Is("default"))
                {
                    var cols = TableColumns(LastName(t, v + 2));
                    string identity = cols == null ? null : IdentityColumn(LastName(t, v + 2));
                    if (identity != null)
                    {
                        var list = new List<Token> { new Token(TokenKind.Symbol, "(") };
                        foreach (var c in cols.Where(c => !string.Equals(c.Name, identity, StringComparison.OrdinalIgnoreCase)))
                        {
                            if (list.Count > 1) list.Add(new Token(TokenKind.Symbol, ","));
                            list.Add(new Token(TokenKind.Name, c.Name));
                        }
                        list.Add(new Token(TokenKind.Symbol, ")"));
                        t.InsertRange(after, list);
                    }
                }
            }
            if (t[v].Is("delete"))
            {
                if (!t[v + 1].Is("from") && (v + 2 < t.Count && t[v + 2].Is("from") || (v + 4 < t.Count && t[v + 2].IsSymbol(".") && t[v + 4].Is("from"))))
                    sql = DeleteJoin(t, v, tr);
                else if (!t[v + 1].Is("from")) t.Insert(v + 1, W("from"));
            }
            if (t[v].Is("update")) sql = UpdateFrom(t, v, tr);
            if (sql == null) sql = tr.Translate(t);
            int n = NonQuery(sql, tr, ctx);
            // @@identity takes SQLite's last rowid after any insert that added rows. It therefore
            // holds a value even after an insert into a table without an identity column, where
            // SQL Server sets it to NULL.
            if (t[v].Is("insert") && n > 0) LastIdentity = Convert.ToInt64(Scalar("select last_insert_rowid()", null, ctx));
            LastRowCount = n;
            if (!NoCount) Sink.RowCount(n);
        }

        /// <summary>Where the table with alias <paramref name="alias"/> is named in t[from..): its name tokens' range.</summary>
        static int[] FindAliased(List<Token> t, int from, string alias)
        {
            for (int j = from; j < t.Count; j++)
            {
                if (!t[j].IsIdentifier) continue;
                int end = SkipName(t, j);
                int a = end;
                if (a < t.Count && t[a].Is("as")) a++;
                if (a < t.Count && t[a].IsIdentifier && string.Equals(t[a].Text, alias, StringComparison.OrdinalIgnoreCase)) return new[] { j, end };
                if (string.Equals(t[end - 1].Text, alias, StringComparison.OrdinalIgnoreCase) && (j == from || t[j - 1].Is("from") || t[j - 1].Is("join"))) return new[] { j, end };
            }
            return null;
        }

        /// <summary>delete a from T a join ... where ... → delete from T where rowid in (select a.rowid from ...).</summary>
        string DeleteJoin(List<Token> t, int v, TSqlTranslator tr)
        {
            string alias = LastName(t, v + 1);
            int from = SkipName(t, v + 1);
            var range = FindAliased(t, from + 1, alias);
            string table = tr.Translate(t, range[0], range[1]);
            string tail = tr.Translate(t, from + 1, t.Count);
            string head = v > 0 ? tr.Translate(t, 0, v) + " " : "";
            return head + "delete from " + table + " where rowid in (select [" + alias + "].rowid from " + tail + ")";
        }

        /// <summary>update a set c = x from T a join ... where ... → correlated subqueries per column.</summary>
        string UpdateFrom(List<Token> t, int v, TSqlTranslator tr)
        {
            int setAt = -1, fromAt = -1, whereAt = t.Count, depth = 0;
            for (int j = v + 1; j < t.Count; j++)
            {
                if (t[j].IsSymbol("(")) depth++;
                else if (t[j].IsSymbol(")")) depth--;
                else if (depth == 0 && setAt < 0 && t[j].Is("set")) setAt = j;
                else if (depth == 0 && setAt > 0 && fromAt < 0 && t[j].Is("from")) fromAt = j;
                else if (depth == 0 && fromAt > 0 && t[j].Is("where")) { whereAt = j; break; }
            }
            if (fromAt < 0) return null;
            string alias = LastName(t, v + 1);
            var range = FindAliased(t, fromAt + 1, alias);
            if (range == null) return null;
            string table = tr.Translate(t, range[0], range[1]);
            string fromSql = tr.Translate(t, fromAt + 1, whereAt);
            string whereSql = whereAt < t.Count ? tr.Translate(t, whereAt + 1, t.Count) : "1 = 1";
            var sets = new List<string>();
            foreach (var a in SplitTop(t, setAt + 1, fromAt))
            {
                int eq = a[0];
                while (!t[eq].IsSymbol("=")) eq++;
                string col = t[eq - 1].ToSqlite();
                sets.Add(col + " = (select " + tr.Translate(t, eq + 1, a[1]) + " from " + fromSql + " where (" + whereSql + ") and [" + alias + "].rowid = __u.rowid limit 1)");
            }
            string head = v > 0 ? tr.Translate(t, 0, v) + " " : "";
            return head + "update " + table + " as __u set " + string.Join(", ", sets) + " where __u.rowid in (select [" + alias + "].rowid from " + fromSql + " where " + whereSql + ")";
        }

        // ---------------------------------------------------------------- declare, set

        void Declare(List<Token> t, ExecContext ctx)
        {
            foreach (var a in SplitTop(t, 1, t.Count))
            {
                int i = a[0];
                string name = t[i].Text;
                i++;
                if (i < a[1] && t[i].Is("as")) i++;
                if (i < a[1] && t[i].Is("table"))
                {
                    var v = ctx.Declare(name, null);
                    v.Table = "#__tv_" + name.TrimStart('@') + "_" + (++_tempCounter);
                    _functionTables.Add(v.Table);
                    int open = i + 1, close = Close(t, open);
                    NonQuery(TableSql(v.Table, true, t.GetRange(open + 1, close - open - 1), ctx), null, ctx);
                    InvalidateSchema();
                    continue;
                }
                // Declaring a cursor fails here with error 50000, where SQL Server declares the
                // cursor.
                if (i < a[1] && t[i].Is("cursor")) throw new SqlServerError(50000, "Cursors are not supported by this SQL Server stand-in.");
                int ts = i;
                i++;
                if (i < a[1] && t[i].IsSymbol("(")) i = Close(t, i) + 1;
                var type = ValueConverter.ParseType(string.Concat(t.GetRange(ts, i - ts).Select(x => x.Text)));
                ctx.Declare(name, type);
                if (i < a[1] && t[i].IsSymbol("=")) Assign(ctx, name, Eval(t, i + 1, a[1], ctx));
            }
        }

        void Set(List<Token> t, ExecContext ctx)
        {
            if (t.Count > 1 && t[1].Kind == TokenKind.Variable)
            {
                if (t[2].IsSymbol("+=") || t[2].IsSymbol("-=") || t[2].IsSymbol("*=") || t[2].IsSymbol("/="))
                {
                    var expr = new List<Token> { t[1], new Token(TokenKind.Symbol, t[2].Text.Substring(0, 1)), new Token(TokenKind.Symbol, "(") };
                    expr.AddRange(t.GetRange(3, t.Count - 3));
                    expr.Add(new Token(TokenKind.Symbol, ")"));
                    Assign(ctx, t[1].Text, Eval(expr, 0, expr.Count, ctx));
                }
                else Assign(ctx, t[1].Text, Eval(t, 3, t.Count, ctx));
                return;
            }
            // Every other option is ignored: SET XACT_ABORT ON has no effect. An insert that lists
            // the identity column succeeds whether IDENTITY_INSERT is on or off, where SQL Server
            // refuses it while the option is off.
            string opt = t.Count > 1 ? t[1].Text.ToLowerInvariant() : "";
            bool on = t.Count > 2 && t[t.Count - 1].Is("on");
            if (opt == "nocount") NoCount = on;
            else if (opt == "fmtonly") FmtOnly = on;
            // identity_insert, ansi_nulls, quoted_identifier, transaction isolation level, xact_abort, dateformat, ... : nothing to do
        }

        // ---------------------------------------------------------------- exec

        void Exec(List<Token> t, ExecContext ctx)
        {
            int i = 1;
            if (t[i].IsSymbol("("))
            {
                int close = Close(t, i);
                var sql = ValueConverter.ToText(Eval(t, i + 1, close, ctx));
                RunBatch(sql, new ExecContext());
                return;
            }
            string retVar = null;
            if (t[i].Kind == TokenKind.Variable && i + 1 < t.Count && t[i + 1].IsSymbol("=")) { retVar = t[i].Text; i += 2; }
            string db = null, name;
            if (t[i].Kind == TokenKind.Variable) { name = ValueConverter.ToText(ctx.Find(t[i].Text).Value); i++; }
            else
            {
                var parts = new List<string> { t[i].Text };
                int j = i + 1;
                while (j < t.Count && t[j].IsSymbol("."))
                {
                    if (j + 1 < t.Count && t[j + 1].IsIdentifier && !(j + 2 < t.Count && t[j + 2].IsSymbol("=") && false)) { parts.Add(t[j + 1].Text); j += 2; }
                    else { parts.Add(null); j++; }
                }
                name = parts[parts.Count - 1];
                if (parts.Count >= 3) db = parts[parts.Count - 3];
                i = j;
            }
            var args = new List<ProcArg>();
            foreach (var a in SplitTop(t, i, t.Count))
            {
                int s = a[0], e = a[1];
                var pa = new ProcArg();
                if (e - s >= 2 && t[s].Kind == TokenKind.Variable && t[s + 1].IsSymbol("=")) { pa.Name = t[s].Text; s += 2; }
                if (e - 1 > s && (t[e - 1].Is("output") || t[e - 1].Is("out"))) { pa.Output = true; e--; }
                if (e - s == 1 && t[s].Is("default")) pa.IsDefault = true;
                else
                {
                    if (t[s].Kind == TokenKind.Variable) { pa.CallerVariable = t[s].Text; var cv = ctx.Find(t[s].Text); if (cv != null) pa.Type = cv.Type; }
                    if (e - s == 1 && t[s].Kind == TokenKind.Word && !t[s].Is("null")) pa.Value = t[s].Text;
                    else
                    {
                        var raw = Eval(t, s, e, ctx);
                        pa.Value = pa.Type != null ? ValueConverter.FromStorage(raw, pa.Type) : raw;
                    }
                }
                args.Add(pa);
            }
            int rc;
            if (db != null && !string.Equals(db, Session.Database, StringComparison.OrdinalIgnoreCase))
            {
                string saved = Session.Database;
                Session.Use(db);
                InvalidateSchema();
                try { rc = CallProcedure(name, args, ctx); }
                finally { Session.Use(saved); InvalidateSchema(); }
            }
            else rc = CallProcedure(name, args, ctx);
            foreach (var pa in args)
                if (pa.Output && pa.CallerVariable != null && ctx.Find(pa.CallerVariable) != null)
                    Assign(ctx, pa.CallerVariable, ValueConverter.ToStorage(pa.Value));
            if (retVar != null) Assign(ctx, retVar, (long)rc);
        }

        /// <summary>Runs a stored procedure (or a system procedure) with its arguments; output arguments get their values.</summary>
        public int CallProcedure(string name, List<ProcArg> args, ExecContext caller)
        {
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql":
                    {
                        var ctx = new ExecContext();
                        string sql = ValueConverter.ToText(args[0].Value);
                        var pdefs = args.Count > 1 && !(args[1].Value is DBNull) ? ParseParamDefs(ValueConverter.ToText(args[1].Value)) : new List<ParamDef>();
                        BindParams(name, pdefs, args.Skip(2).ToList(), ctx);
                        RunBatch(sql, ctx);
                        WriteBack(pdefs, args.Skip(2).ToList(), ctx);
                        return 0;
                    }
                case "sp_rename":
                    {
                        string from = ValueConverter.ToText(args[0].Value), to = ValueConverter.ToText(args[1].Value);
                        // This renames a column, given a third argument of 'column', or a table
                        // with a one-part name (dbo stripped). An index rename, a name in another
                        // schema or any other object type does nothing and returns 0, where SQL
                        // Server renames the object or raises an error.
                        var parts = from.Split('.').Select(x => x.Trim('[', ']')).Where(x => !x.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
                        if (args.Count > 2 && string.Equals(ValueConverter.ToText(args[2].Value), "column", StringComparison.OrdinalIgnoreCase))
                            Catalog.Exec(Conn, "alter table [" + parts[0] + "] rename column [" + parts[1] + "] to [" + to + "]");
                        else if (parts.Count == 1) Catalog.Exec(Conn, "alter table [" + parts[0] + "] rename to [" + to + "]");
                        InvalidateSchema();
                        return 0;
                    }
                // These system procedures return 0 and change nothing: no extended property is
                // stored, no statistics are updated and no setting is changed, as each would be in
                // SQL Server.
                case "sp_addextendedproperty": case "sp_updateextendedproperty": case "sp_dropextendedproperty": case "sp_updatestats": case "sp_recompile":
                case "sp_refreshview": case "sp_configure": case "sp_dboption":
                    return 0;
            }
            var m = FindModule(name);
            if (m == null || m.Kind != "P") throw new SqlServerError(2812, "Could not find stored procedure '" + name + "'.");
            var pctx = new ExecContext();
            BindParams(name, m.Params, args, pctx);
            bool savedNoCount = NoCount;
            try { RunList(m.Body, pctx); }
            finally { NoCount = savedNoCount; }
            WriteBack(m.Params, args, pctx);
            return pctx.ReturnValue;
        }

        static List<ParamDef> ParseParamDefs(string text)
        {
            var m = Catalog.ParseModule("create procedure __p " + text + " as return");
            return m.Params;
        }

        void BindParams(string name, List<ParamDef> pdefs, List<ProcArg> args, ExecContext ctx)
        {
            var given = new Dictionary<string, ProcArg>(StringComparer.OrdinalIgnoreCase);
            int pos = 0;
            foreach (var a in args)
            {
                if (a.Name != null) given[a.Name.StartsWith("@") ? a.Name : "@" + a.Name] = a;
                else if (pos < pdefs.Count) given[pdefs[pos++].Name] = a;
                else throw new SqlServerError(8144, "Procedure or function " + name + " has too many arguments specified.");
            }
            foreach (var p in pdefs)
            {
                var v = ctx.Declare(p.Name, p.Type);
                ProcArg a;
                if (given.TryGetValue(p.Name, out a) && !a.IsDefault) v.Value = p.Type == null ? a.Value : ValueConverter.FromStorage(ValueConverter.ToStorage(a.Value), p.Type);
                else if (p.Default != null) v.Value = p.Type == null ? Eval(p.Default, 0, p.Default.Count, ctx) : ValueConverter.FromStorage(Eval(p.Default, 0, p.Default.Count, ctx), p.Type);
                else if (!p.Output || a == null)
                    throw new SqlServerError(201, "Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.");
            }
        }

        static void WriteBack(List<ParamDef> pdefs, List<ProcArg> args, ExecContext ctx)
        {
            int pos = 0;
            foreach (var a in args)
            {
                string pname = a.Name ?? (pos < pdefs.Count ? pdefs[pos].Name : null);
                if (a.Name == null) pos++;
                if (!a.Output || pname == null) continue;
                var v = ctx.Find(pname);
                if (v != null) a.Value = a.Type != null ? ValueConverter.FromStorage(ValueConverter.ToStorage(v.Value), a.Type) : v.Value;
            }
        }

        // ---------------------------------------------------------------- modules and functions

        public ModuleDef FindModule(string name)
        {
            string text;
            try { text = Catalog.LoadModule(Conn, null, name); }
            catch (SqliteException) { return null; }
            if (text == null) return null;
            ModuleDef m;
            if (!_modules.TryGetValue(text, out m))
            {
                m = Catalog.ParseModule(text);
                _modules[text] = m;
            }
            return m;
        }

        /// <summary>A call of a table-valued function in FROM as SQLite text.</summary>
        public string TableFunctionSql(ModuleDef m, List<string> args, ExecContext ctx)
        {
            if (m.Kind == "IF")
            {
                var tr = new TSqlTranslator(this, ctx) { Substitutions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
                for (int i = 0; i < m.Params.Count; i++) tr.Substitutions[m.Params[i].Name.ToLowerInvariant()] = i < args.Count && args[i] != "default" ? args[i] : "null";
                return "(" + tr.Translate(m.InlineSelect) + ")";
            }
            if (m.Kind == "TF")
            {
                var fctx = new ExecContext();
                var argVals = new List<ProcArg>();
                foreach (var a in args) argVals.Add(new ProcArg { Value = a == "default" ? DBNull.Value : Scalar("select " + a, null, ctx) });
                BindParams(m.Name, m.Params, argVals, fctx);
                var tv = fctx.Declare(m.ReturnTable, null);
                tv.Table = "#__tf_" + m.Name + "_" + (++_tempCounter);
                NonQuery(TableSql(tv.Table, true, m.ReturnColumns, fctx), null, fctx);
                _functionTables.Add(tv.Table);
                InvalidateSchema();
                var savedSink = Sink;
                int savedRows = LastRowCount;
                Sink = new NullSink();
                try { RunList(m.Body, fctx); }
                finally { Sink = savedSink; LastRowCount = savedRows; }
                return "[" + tv.Table + "]";
            }
            throw new SqlServerError(208, "Invalid object name '" + m.Name + "'.");
        }

        /// <summary>Runs a scalar user function (called back by SQLite through __udf).</summary>
        public object CallScalarFunction(string name, object[] args)
        {
            var m = FindModule(name);
            if (m == null || m.Kind != "FN") throw new SqlServerError(4121, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
            var fctx = new ExecContext();
            BindParams(name, m.Params, args.Select(a => new ProcArg { Value = a }).ToList(), fctx);
            var savedSink = Sink;
            int savedRows = LastRowCount;
            Sink = new NullSink();
            try { RunList(m.Body, fctx); }
            finally { Sink = savedSink; LastRowCount = savedRows; }
            var r = fctx.Result;
            if (m.ReturnType != null && !(r is DBNull)) r = ValueConverter.ToStorage(ValueConverter.FromStorage(r, m.ReturnType));
            return r;
        }

        // ---------------------------------------------------------------- catalog look-ups for the translator

        /// <summary>The columns of a table or view in the current database (or a temp table), or null.</summary>
        public List<ColumnInfo> TableColumns(string name)
        {
            if (_tableNames == null)
            {
                _tableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                _columns = new Dictionary<string, List<ColumnInfo>>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = Conn.CreateCommand())
                {
                    cmd.CommandText = "select name from sqlite_master where type in ('table','view') union all select name from sqlite_temp_master where type in ('table','view')";
                    using (var r = cmd.ExecuteReader()) while (r.Read()) _tableNames.Add(r.GetString(0));
                }
            }
            if (!_tableNames.Contains(name)) return null;
            List<ColumnInfo> cols;
            if (_columns.TryGetValue(name, out cols)) return cols;
            cols = new List<ColumnInfo>();
            bool temp = name.StartsWith("#");
            using (var cmd = Conn.CreateCommand())
            {
                cmd.CommandText = "select name, type, \"notnull\" from pragma_table_info(@n" + (temp ? ", 'temp'" : "") + ")";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var ci = ValueConverter.ParseType(r.IsDBNull(1) ? null : r.GetString(1)) ?? new ColumnInfo { Type = SqlTypeCode.NVarChar, Length = 4000 };
                        ci.Name = r.GetString(0);
                        ci.Nullable = r.GetInt64(2) == 0;
                        cols.Add(ci);
                    }
            }
            _columns[name] = cols;
            return cols;
        }

        /// <summary>The identity column of a table (its INTEGER PRIMARY KEY AUTOINCREMENT), or null.</summary>
        public string IdentityColumn(string table)
        {
            using (var cmd = Conn.CreateCommand())
            {
                cmd.CommandText = "select name from pragma_table_info(@n" + (table.StartsWith("#") ? ", 'temp'" : "") + ") where pk = 1 and upper(type) = 'INTEGER' and (select count(*) from pragma_table_info(@n" + (table.StartsWith("#") ? ", 'temp'" : "") + ") where pk > 0) = 1";
                cmd.Parameters.Add(new SqliteParameter("@n", table));
                return cmd.ExecuteScalar() as string;
            }
        }

        public bool IsDatabase(string name) { return Session.Engine.Exists(name); }

        /// <summary>Attaches another database's file; its schema name (null for the current database).</summary>
        public string Attach(string db) { return Session.Attach(db); }

        public int DatabaseId(string name) { return Session.Engine.DatabaseId(name); }

        public string DatabasesSubquery()
        {
            var sb = new StringBuilder("(select name, database_id, 0 as state, 'ONLINE' as state_desc from (select null as name, null as database_id");
            foreach (var n in Session.Engine.DatabaseNames())
                sb.Append(" union all select '").Append(n.Replace("'", "''")).Append("', ").Append(DatabaseId(n));
            sb.Append(") where name is not null)");
            return sb.ToString();
        }

        // ---------------------------------------------------------------- create, alter, drop

        void Create(Statement s, ExecContext ctx)
        {
            var t = s.Tokens;
            bool alter = t[0].Is("alter");
            int i = 1;
            if (t[i].Is("or") && t[i + 1].Is("alter")) { i += 2; alter = true; }
            string what = t[i].Text.ToLowerInvariant();
            switch (what)
            {
                case "table":
                    if (alter) AlterTable(t, ctx);
                    else
                    {
                        string name = LastName(t, i + 1);
                        int open = SkipName(t, i + 1);
                        string db = NamePrefixDb(t, i + 1);
                        int close = Close(t, open);
                        string schema = db != null ? Attach(db) : null;
                        NonQuery(TableSql(name, name.StartsWith("#"), t.GetRange(open + 1, close - open - 1), ctx, schema), null, ctx);
                    }
                    return;
                case "unique": case "clustered": case "nonclustered": case "index":
                    // ALTER INDEX is ignored here, so REBUILD, DISABLE and the like leave the
                    // index as it is; SQL Server applies them.
                    if (!alter) CreateIndex(t, i, ctx);
                    return;
                case "procedure": case "proc": case "function": case "trigger":
                    {
                        var m = Catalog.ParseModule(s.Source);
                        if (!alter && FindModule(m.Name) != null) throw new SqlServerError(2714, "There is already an object named '" + m.Name + "' in the database.");
                        string text = s.Source;
                        if (alter) text = "create " + s.Source.Substring(t[i].Start - t[0].Start);
                        Catalog.SaveModule(Conn, m.Name, m.Kind, text);
                        return;
                    }
                case "view":
                    {
                        string name = LastName(t, i + 1);
                        int k = SkipName(t, i + 1);
                        string cols = "";
                        if (t[k].IsSymbol("(")) { int c = Close(t, k); cols = " (" + string.Join(", ", t.GetRange(k + 1, c - k - 1).Where(x => x.IsIdentifier).Select(x => x.ToSqlite())) + ")"; k = c + 1; }
                        while (!t[k].Is("as")) k++;
                        var tr = new TSqlTranslator(this, ctx);
                        string body = tr.Translate(t, k + 1, t.Count);
                        if (alter) Catalog.Exec(Conn, "drop view if exists [" + name + "]");
                        Catalog.Exec(Conn, "create view [" + name + "]" + cols + " as " + body);
                        return;
                    }
                case "database":
                    // ALTER DATABASE does nothing here, where SQL Server changes the database's
                    // options.
                    if (!alter) Session.Engine.CreateDatabase(t[i + 1].Text);
                    return;
                // CREATE of a schema, statistics, login, user or role is accepted but creates
                // nothing, where SQL Server creates the object.
                case "schema": case "statistics": case "login": case "user": case "role":
                    return;
            }
            throw new SqlServerError(102, "Incorrect syntax near '" + t[i].Text + "'.");
        }

        string NamePrefixDb(List<Token> t, int i)
        {
            var parts = new List<string> { t[i].Text };
            i++;
            while (i < t.Count && t[i].IsSymbol("."))
            {
                i++;
                if (i < t.Count && t[i].IsIdentifier) { parts.Add(t[i].Text); i++; } else parts.Add(null);
            }
            return parts.Count >= 3 ? parts[parts.Count - 3] : null;
        }

        /// <summary>create table text for SQLite from the column and constraint definitions inside the parentheses.</summary>
        public string TableSql(string name, bool temp, List<Token> defs, ExecContext ctx, string schema = null)
        {
            var columns = new List<string>();
            var constraints = new List<string>();
            string identity = null;
            List<string> pk = null;
            string pkName = null;
            var colDefs = new List<KeyValuePair<string, List<string>>>();
            var tr = new TSqlTranslator(this, ctx);
            foreach (var a in SplitTop(defs, 0, defs.Count))
            {
                int i = a[0], e = a[1];
                string cname = null;
                if (defs[i].Is("constraint")) { cname = defs[i + 1].Text; i += 2; }
                if (defs[i].Is("primary") || defs[i].Is("unique") || defs[i].Is("foreign") || defs[i].Is("check") || defs[i].Is("index"))
                {
                    // An inline INDEX definition is dropped, so the table gets no such index,
                    // where SQL Server creates it with the table.
                    if (defs[i].Is("index")) continue;
                    int open = i;
                    while (open < e && !defs[open].IsSymbol("(")) open++;
                    int close = Close(defs, open);
                    var cols = defs.GetRange(open + 1, close - open - 1).Where(x => x.IsIdentifier && !x.Is("asc") && !x.Is("desc")).Select(x => x.Text).ToList();
                    // A FOREIGN KEY constraint is read for its columns and then dropped, as is a
                    // column's REFERENCES clause below. No reference is ever checked, unlike SQL
                    // Server, which rejects a row whose key has no match.
                    if (defs[i].Is("primary")) { pk = cols; pkName = cname; }
                    else if (defs[i].Is("unique")) constraints.Add("unique (" + string.Join(", ", cols.Select(c => "[" + c + "]")) + ")");
                    else if (defs[i].Is("check")) constraints.Add("check " + tr.Translate(defs, open, close + 1));
                    continue;
                }
                var parts = new List<string>();
                string col = defs[i].Text;
                i++;
                int ts = i;
                string decl;
                if (defs[i].Is("as")) { decl = ""; i = e; }
                else
                {
                    i++;
                    if (i < e && defs[i].IsSymbol("(")) i = Close(defs, i) + 1;
                    decl = string.Concat(defs.GetRange(ts, i - ts).Select(x => x.Text)).ToLowerInvariant().Replace("(max)", "(-1)");
                }
                var ci = ValueConverter.ParseType(decl);
                bool text = ci != null && (ValueConverter.IsText(ci.Type) || ci.Type == SqlTypeCode.UniqueIdentifier);
                bool isIdentity = false, isPk = false, notNull = false, unique = false;
                string dflt = null;
                while (i < e)
                {
                    var k = defs[i];
                    // The seed and increment of IDENTITY are skipped: the column becomes SQLite's
                    // autoincrementing rowid. With IDENTITY(100, 5), the first rows get 1 and 2
                    // here, where SQL Server gives 100 and 105.
                    if (k.Is("identity")) { isIdentity = true; i++; if (i < e && defs[i].IsSymbol("(")) i = Close(defs, i) + 1; }
                    else if (k.Is("not") && i + 1 < e && defs[i + 1].Is("null")) { notNull = true; i += 2; }
                    else if (k.Is("not") && i + 2 < e && defs[i + 1].Is("for")) i += 3;
                    else if (k.Is("null")) i++;
                    else if (k.Is("constraint")) i += 2;
                    else if (k.Is("primary")) { isPk = true; i += 2; }
                    else if (k.Is("unique")) { unique = true; i++; }
                    else if (k.Is("clustered") || k.Is("nonclustered") || k.Is("rowguidcol") || k.Is("sparse") || k.Is("asc") || k.Is("desc")) i++;
                    else if (k.Is("collate")) i += 2;
                    else if (k.Is("default"))
                    {
                        int s = i + 1, j = s;
                        if (defs[j].IsSymbol("(")) j = Close(defs, j) + 1;
                        else
                        {
                            if (defs[j].IsSymbol("-") || defs[j].IsSymbol("+")) j++;
                            j++;
                            if (j < e && defs[j].IsSymbol("(")) j = Close(defs, j) + 1;
                        }
                        dflt = tr.Translate(defs, s, j);
                        i = j;
                    }
                    else if (k.Is("check")) { int c = Close(defs, i + 1); parts.Add("check " + tr.Translate(defs, i + 1, c + 1)); i = c + 1; }
                    else if (k.Is("references"))
                    {
                        int j = SkipName(defs, i + 1);
                        if (j < e && defs[j].IsSymbol("(")) j = Close(defs, j) + 1;
                        while (j < e && defs[j].Is("on")) j += defs[j + 2].Is("no") || defs[j + 2].Is("set") ? 4 : 3;
                        i = j;
                    }
                    else i++;
                }
                // IDENTITY on a tinyint column, or on a second column, is not honoured, and such a
                // column gets no generated values. SQL Server fills a tinyint identity column and
                // refuses a table with two identity columns.
                if (isIdentity && identity == null && ci != null && (ci.Type == SqlTypeCode.Int || ci.Type == SqlTypeCode.BigInt || ci.Type == SqlTypeCode.SmallInt || ci.Type == SqlTypeCode.Decimal))
                {
                    identity = col;
                    decl = "INTEGER";
                }
                if (isPk) pk = new List<string> { col };
                if (notNull) parts.Add("not null");
                if (unique) parts.Add("unique");
                if (dflt != null) parts.Add("default (" + dflt + ")");
                if (text) parts.Add("collate nocase");
                colDefs.Add(new KeyValuePair<string, List<string>>(col, new List<string> { "[" + col + "] " + decl }.Concat(parts).ToList()));
            }
            foreach (var cd in colDefs)
            {
                var p = cd.Value;
                if (identity != null && string.Equals(cd.Key, identity, StringComparison.OrdinalIgnoreCase)) p.Insert(1, "primary key autoincrement");
                columns.Add(string.Join(" ", p));
            }
            if (pk != null)
            {
                bool pkIsIdentity = identity != null && pk.Count == 1 && string.Equals(pk[0], identity, StringComparison.OrdinalIgnoreCase);
                if (!pkIsIdentity)
                    constraints.Insert(0, (identity != null ? "unique (" : (pkName != null ? "constraint [" + pkName + "] " : "") + "primary key (") + string.Join(", ", pk.Select(c => "[" + c + "]")) + ")");
            }
            return "create " + (temp ? "temp " : "") + "table " + (schema != null ? "[" + schema + "]." : "") + "[" + name + "] (" + string.Join(", ", columns.Concat(constraints)) + ")";
        }

        void AlterTable(List<Token> t, ExecContext ctx)
        {
            int i = 2;
            string name = LastName(t, i);
            i = SkipName(t, i);
            if (i < t.Count && t[i].Is("with")) i += 2;
            if (i >= t.Count) return;
            if (t[i].Is("add"))
            {
                i++;
                if (t[i].Is("column")) i++;
                foreach (var a in SplitTop(t, i, t.Count))
                {
                    var k = t[a[0]];
                    // ADD of a constraint, default or index is skipped, so ALTER TABLE ... ADD
                    // CONSTRAINT leaves the table as it was; SQL Server adds the key, check or
                    // default.
                    if (k.Is("constraint") || k.Is("primary") || k.Is("unique") || k.Is("foreign") || k.Is("check") || k.Is("default") || k.Is("index")) continue;
                    var def = t.GetRange(a[0], a[1] - a[0]);
                    string sql = TableSql(name, false, def, ctx);
                    // the column part of "create table [T] (col ...)"
                    int open = sql.IndexOf("] (", StringComparison.Ordinal) + 3;
                    string colSql = sql.Substring(open, sql.Length - open - 1);
                    string dflt = null;
                    var m = System.Text.RegularExpressions.Regex.Match(colSql, @" default \((.*)\)( collate nocase)?$");
                    if (m.Success && !System.Text.RegularExpressions.Regex.IsMatch(m.Groups[1].Value, @"^[\s()0-9.'\-+]*$|^\(*'[^']*'\)*$|^\(*null\)*$"))
                    {
                        dflt = m.Groups[1].Value;
                        colSql = colSql.Remove(m.Index, m.Groups[1].Index + m.Groups[1].Length + 1 - m.Index);
                    }
                    // The new column loses PRIMARY KEY and UNIQUE. It also loses NOT NULL unless
                    // it has a constant default, so it accepts duplicates and, in those cases,
                    // nulls. SQL Server keeps these constraints on the added column or refuses the
                    // change.
                    colSql = colSql.Replace(" primary key autoincrement", "").Replace(" unique", "");
                    if (colSql.Contains(" not null") && (dflt != null || !colSql.Contains(" default ("))) colSql = colSql.Replace(" not null", "");
                    NonQuery("alter table [" + name + "] add column " + colSql, null, ctx);
                    if (dflt != null)
                    {
                        string col = def[0].Text;
                        // A default that is not a constant is written into the existing rows once
                        // and is not kept as the column's default. Later inserts that omit the
                        // column get null, where SQL Server applies the default to them as well.
                        NonQuery("update [" + name + "] set [" + col + "] = " + dflt, null, ctx);
                    }
                }
                return;
            }
            if (t[i].Is("drop") && i + 1 < t.Count && t[i + 1].Is("column"))
            {
                foreach (var a in SplitTop(t, i + 2, t.Count)) NonQuery("alter table [" + name + "] drop column " + t[a[1] - 1].ToSqlite(), null, ctx);
                return;
            }
            // drop/add constraint, alter column, check/nocheck constraint: nothing SQLite can do
        }

        void CreateIndex(List<Token> t, int i, ExecContext ctx)
        {
            bool unique = false;
            while (!t[i].Is("index")) { if (t[i].Is("unique")) unique = true; i++; }
            string ix = t[i + 1].Text;
            int on = i + 2;
            string table = LastName(t, on + 1);
            int open = SkipName(t, on + 1);
            int close = Close(t, open);
            var cols = SplitTop(t, open + 1, close).Select(a => string.Join(" ", t.GetRange(a[0], a[1] - a[0]).Select(x => x.ToSqlite()))).ToList();
            bool temp = table.StartsWith("#");
            using (var cmd = Conn.CreateCommand())
            {
                cmd.CommandText = "select tbl_name from " + (temp ? "sqlite_temp_master" : "sqlite_master") + " where type = 'index' and name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", ix));
                var owner = cmd.ExecuteScalar() as string;
                if (owner != null && string.Equals(owner, table, StringComparison.OrdinalIgnoreCase))
                    throw new SqlServerError(1913, "The operation failed because an index or statistics with name '" + ix + "' already exists on table '" + table + "'.");
                if (owner != null) ix = table + "_" + ix;
            }
            NonQuery("create " + (unique ? "unique " : "") + "index " + (temp ? "temp." : "") + "[" + ix + "] on [" + table + "] (" + string.Join(", ", cols) + ")", null, ctx);
        }

        void Drop(List<Token> t, ExecContext ctx)
        {
            string what = t[1].Text.ToLowerInvariant();
            int i = 2;
            bool ifExists = false;
            if (i + 1 < t.Count && t[i].Is("if") && t[i + 1].Is("exists")) { ifExists = true; i += 2; }
            foreach (var a in SplitTop(t, i, t.Count))
            {
                string name = LastName(t, a[0]);
                switch (what)
                {
                    case "table":
                        {
                            string db = NamePrefixDb(t, a[0]);
                            string schema = name.StartsWith("#") ? "temp" : db != null ? Attach(db) : null;
                            if (!ifExists && TableColumns(name) == null && schema == null) throw new SqlServerError(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission.");
                            NonQuery("drop table if exists " + (schema != null ? "[" + schema + "]." : "") + "[" + name + "]", null, ctx);
                            Catalog.Exec(Conn, "delete from sqlite_sequence where name = '" + name.Replace("'", "''") + "'");
                            break;
                        }
                    case "view":
                        NonQuery("drop view " + (ifExists ? "if exists " : "") + "[" + name + "]", null, ctx);
                        break;
                    case "procedure": case "proc": case "function": case "trigger":
                        if (!Catalog.DropModule(Conn, name) && !ifExists)
                            throw new SqlServerError(3701, "Cannot drop the " + what + " '" + name + "', because it does not exist or you do not have permission.");
                        break;
                    case "index":
                        {
                            int k = a[0];
                            string ix = t[k].Text;
                            if (k + 2 < a[1] && t[k + 1].IsSymbol(".")) ix = LastName(t, k);
                            NonQuery("drop index " + (ifExists ? "if exists " : "") + "[" + ix + "]", null, ctx);
                            break;
                        }
                    case "database":
                        Session.Engine.DropDatabase(name);
                        break;
                    // DROP of any other object kind, such as a schema, user or login, does nothing
                    // and raises no error even when the object does not exist, unlike in SQL
                    // Server.
                    default:
                        break;
                }
            }
        }
    }
}
