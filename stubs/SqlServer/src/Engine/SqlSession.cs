// SQL Server stand-in: one client connection's session over SQLite (current database, transactions, temp tables).
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    public sealed class SqlSession : ISqlSession
    {
        public readonly SqliteEngine Engine;
        readonly string _loginDatabase;
        readonly Dictionary<string, SqliteConnection> _connections = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<SqliteConnection, HashSet<string>> _attached = new Dictionary<SqliteConnection, HashSet<string>>();
        readonly BatchInterpreter _interp;
        int _tranCount;
        TransactionHold _hold;

        /// <summary>While a statement of this session runs on another session's open transaction: that transaction.</summary>
        public TransactionHold Routed;

        public SqlSession(SqliteEngine engine, string database)
        {
            Engine = engine;
            _loginDatabase = database;
            Database = database;
            _interp = new BatchInterpreter(this);
            var c = Connection;
        }

        public string Database { get; private set; }

        /// <summary>The connection to the current database's file (opened on first use), or the one a statement is routed to.</summary>
        public SqliteConnection Connection
        {
            get
            {
                if (Routed != null) return Routed.Connection;
                SqliteConnection c;
                if (!_connections.TryGetValue(Database, out c))
                {
                    c = Engine.OpenConnection(Database);
                    _connections[Database] = c;
                    _attached[c] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                return c;
            }
        }

        public void Use(string database)
        {
            if (!Engine.Exists(database))
                throw new SqlServerError(911, "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            Database = Engine.CanonicalName(database);
            var c = Connection;
        }

        /// <summary>Attaches another database to the current connection; its schema name, or null for the current database.</summary>
        public string Attach(string db)
        {
            if (string.Equals(db, Database, StringComparison.OrdinalIgnoreCase)) return null;
            if (!Engine.Exists(db)) throw new SqlServerError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            var c = Connection;
            string schema = db.ToLowerInvariant();
            if (_attached[c].Add(schema))
                Catalog.Exec(c, "attach database '" + Engine.PathOf(db).Replace("'", "''") + "' as [" + schema + "]");
            return schema;
        }

        public void Execute(string sql, IList<ParameterValue> parameters, IResultSink sink)
        {
            Guard(sink, () =>
            {
                var ctx = new ExecContext();
                if (parameters != null)
                    foreach (var p in parameters)
                    {
                        var v = ctx.Declare(p.Name, p);
                        v.Value = p.Value ?? DBNull.Value;
                    }
                _interp.RunBatch(sql, ctx);
                if (parameters != null)
                    foreach (var p in parameters)
                        if (p.IsOutput) p.Value = ctx.Find(p.Name).Value;
                return 0;
            });
        }

        public int ExecuteProcedure(string name, IList<ParameterValue> parameters, IResultSink sink)
        {
            return Guard(sink, () =>
            {
                var args = (parameters ?? new List<ParameterValue>()).Select(p => new ProcArg
                {
                    Name = string.IsNullOrEmpty(p.Name) ? null : p.Name,
                    Value = p.Value ?? DBNull.Value,
                    Output = p.IsOutput,
                    Type = p
                }).ToList();
                var toks = TSqlLexer.Tokenize(name).Where(x => x.IsIdentifier).ToList();
                string proc = toks.Count > 0 ? toks[toks.Count - 1].Text : name;
                int rc = _interp.CallProcedure(proc, args, new ExecContext());
                for (int i = 0; i < args.Count; i++)
                    if (args[i].Output) parameters[i].Value = args[i].Value;
                return rc;
            });
        }

        int Guard(IResultSink sink, Func<int> body)
        {
            // In its own transaction, a session's requests use the transaction's connection, which other
            // sessions' statements may use between them (see BatchInterpreter.Beside).
            var h = _hold;
            if (h != null) lock (h) return Guarded(sink, body);
            return Guarded(sink, body);
        }

        int Guarded(IResultSink sink, Func<int> body)
        {
            var saved = BatchInterpreter.Current;
            BatchInterpreter.Current = _interp;
            _interp.Sink = sink ?? new NullSink();
            _interp.InvalidateSchema();
            try { return body(); }
            catch (Exception e)
            {
                var err = MapError(e);
                _interp.LastError = err.Number;
                _interp.LastErrorMessage = err.Message;
                if (err != e) throw err;
                throw;
            }
            finally
            {
                if (saved == null) lock ((object)_hold ?? this) _interp.DropBatchTables();
                BatchInterpreter.Current = saved;
                _interp.NoCount = false;
            }
        }

        /// <summary>An exception as the SQL Server error the client sees.</summary>
        public static SqlServerError MapError(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var se = e as SqlServerError;
            if (se != null) return se;
            if (e is SqliteException)
            {
                string msg = e.Message;
                int nl = msg.IndexOf('\n');
                if (nl >= 0) msg = msg.Substring(nl + 1).Trim();
                // an error thrown inside a function callback comes back as text
                var inner = System.Text.RegularExpressions.Regex.Match(msg, @"^SqlServerStub\.SqlServerError: (.*)$", System.Text.RegularExpressions.RegexOptions.Multiline);
                if (inner.Success) return new SqlServerError(50000, inner.Groups[1].Value.Trim());
                // Every SQLite UNIQUE failure becomes error 2627 on a primary key named 'PK_' plus
                // the table, and the failing table.column names stand where the key values go. SQL
                // Server names the actual constraint, lists the duplicate values, and reports a
                // violation of a unique index as error 2601.
                if (msg.StartsWith("UNIQUE constraint failed: "))
                {
                    string what = msg.Substring(26);
                    string table = what.Split('.')[0];
                    return new SqlServerError(2627, "Violation of PRIMARY KEY constraint 'PK_" + table + "'. Cannot insert duplicate key in object 'dbo." + table + "'. The duplicate key is (" + what + ").", 14);
                }
                if (msg.StartsWith("no such table: ")) return new SqlServerError(208, "Invalid object name '" + Strip(msg.Substring(15)) + "'.");
                if (msg.StartsWith("no such view: ")) return new SqlServerError(208, "Invalid object name '" + Strip(msg.Substring(14)) + "'.");
                if (msg.StartsWith("no such column: ")) return new SqlServerError(207, "Invalid column name '" + Strip(msg.Substring(16)) + "'.");
                // This message always says INSERT fails and gives the bare table name. SQL Server
                // says UPDATE fails for an update and qualifies the table with its database and
                // schema.
                if (msg.StartsWith("NOT NULL constraint failed: "))
                {
                    var parts = msg.Substring(28).Split('.');
                    return new SqlServerError(515, "Cannot insert the value NULL into column '" + parts.Last() + "', table '" + parts[0] + "'; column does not allow nulls. INSERT fails.");
                }
                // FOREIGN KEY and CHECK failures share one 547 message with the SQLite text
                // appended. SQL Server's 547 messages name the statement kind, the constraint, the
                // database, the table and the column.
                if (msg.Contains("FOREIGN KEY constraint failed") || msg.StartsWith("CHECK constraint failed"))
                    return new SqlServerError(547, "The statement conflicted with a constraint. " + msg);
                if (msg.StartsWith("table ") && msg.EndsWith(" already exists"))
                    return new SqlServerError(2714, "There is already an object named '" + Strip(msg.Substring(6, msg.Length - 6 - 15)) + "' in the database.");
                if (msg.StartsWith("index ") && msg.EndsWith(" already exists"))
                    return new SqlServerError(1913, "The operation failed because an index or statistics with name '" + Strip(msg.Substring(6, msg.Length - 6 - 15)) + "' already exists.");
                if (msg.StartsWith("no such function: ")) return new SqlServerError(195, "'" + msg.Substring(18) + "' is not a recognized built-in function name.");
                if (msg.Contains("syntax error")) return new SqlServerError(102, "Incorrect syntax: " + msg);
                if (msg.Contains("database is locked") || msg.Contains("busy")) return new SqlServerError(1222, "Lock request time out period exceeded.");
                return new SqlServerError(50000, msg);
            }
            return new SqlServerError(50000, e.Message);
        }

        static string Strip(string s) { return s.Trim().Trim('[', ']', '"'); }

        public int TransactionCount { get { return _tranCount; } }

        public void BeginTransaction()
        {
            if (_tranCount == 0)
            {
                var c = Connection;
                Catalog.Exec(c, "begin immediate");
                _hold = new TransactionHold(this, Database, c);
                Engine.Hold(_hold);
            }
            _tranCount++;
        }

        public void CommitTransaction()
        {
            // A COMMIT with no open transaction returns here with no effect, whereas SQL Server
            // raises error 3902 (the COMMIT TRANSACTION request has no corresponding BEGIN
            // TRANSACTION).
            if (_tranCount == 0) return;
            _tranCount--;
            if (_tranCount == 0) End(false);
        }

        public void RollbackTransaction()
        {
            // A ROLLBACK with no open transaction is likewise ignored here, whereas SQL Server
            // raises error 3903 for a ROLLBACK TRANSACTION request that has no corresponding BEGIN
            // TRANSACTION.
            if (_tranCount == 0) return;
            _tranCount = 0;
            End(true);
        }

        /// <summary>Commits, or rolls back and runs again the other sessions' writes that ran on the transaction's connection; lets waiting sessions on.</summary>
        void End(bool rollback)
        {
            var h = _hold;
            _hold = null;
            try
            {
                lock (h)
                {
                    h.Ended = true;
                    if (!rollback) Catalog.Exec(h.Connection, "commit");
                    else
                    {
                        try { Catalog.Exec(h.Connection, "rollback"); } catch (SqliteException) { }
                        h.RunOthersWrites();
                    }
                }
            }
            finally { Engine.Release(h); }
        }

        public IList<ColumnInfo> GetTableColumns(string table)
        {
            lock ((object)_hold ?? this) return Columns(table);
        }

        IList<ColumnInfo> Columns(string table)
        {
            var saved = BatchInterpreter.Current;
            BatchInterpreter.Current = _interp;
            try
            {
                _interp.InvalidateSchema();
                var toks = TSqlLexer.Tokenize(table).Where(x => x.IsIdentifier).ToList();
                string name = toks.Count > 0 ? toks[toks.Count - 1].Text : table;
                var cols = _interp.TableColumns(name);
                if (cols == null) throw new SqlServerError(208, "Invalid object name '" + table + "'.");
                return cols.Select(c => new ColumnInfo { Name = c.Name, Type = c.Type, Length = c.Length, Precision = c.Precision, Scale = c.Scale, Nullable = c.Nullable }).ToList();
            }
            finally { BatchInterpreter.Current = saved; }
        }

        public void BulkInsert(string table, IList<ColumnInfo> columns, IEnumerable<object[]> rows)
        {
            var toks = TSqlLexer.Tokenize(table).Where(x => x.IsIdentifier).ToList();
            string name = toks.Count > 0 ? toks[toks.Count - 1].Text : table;
            bool own = _tranCount == 0;
            if (own) BeginTransaction();
            try
            {
                lock (_hold)
                using (var cmd = Connection.CreateCommand())
                {
                    _hold.Written.Add(name);
                    cmd.CommandText = "insert into [" + name + "] (" + string.Join(", ", columns.Select(c => "[" + c.Name + "]")) + ") values ("
                        + string.Join(", ", columns.Select((c, i) => "@b" + i)) + ")";
                    var ps = columns.Select((c, i) => { var p = new SqliteParameter("@b" + i); cmd.Parameters.Add(p); return p; }).ToList();
                    foreach (var row in rows)
                    {
                        for (int i = 0; i < ps.Count; i++) ps[i].Value = ValueConverter.ToStorage(i < row.Length ? row[i] : null);
                        cmd.ExecuteNonQuery();
                    }
                }
                if (own) CommitTransaction();
            }
            catch (Exception e)
            {
                if (own) RollbackTransaction();
                var err = MapError(e);
                if (err != e) throw err;
                throw;
            }
        }

        public void Reset()
        {
            RollbackTransaction();
            CloseAll();
            Database = _loginDatabase;
            _interp.NoCount = false;
            _interp.FmtOnly = false;
            _interp.LastIdentity = 0;
        }

        void CloseAll()
        {
            foreach (var c in _connections.Values) { try { c.Close(); c.Dispose(); } catch (Exception) { } }
            _connections.Clear();
            _attached.Clear();
        }

        public void Dispose()
        {
            RollbackTransaction();
            CloseAll();
        }
    }
}
