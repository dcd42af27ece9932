// SQL Server stand-in: one client connection in TDS 7.4: pre-login, login, SQL batches, RPCs
// (sp_executesql and stored procedures), transaction manager requests, attention and bulk load,
// answered from the engine's session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub.Tds
{
    sealed class TdsConnection
    {
        const string ServerName = "SQLSTANDIN";
        const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;

        static readonly Regex BulkMetadataQuery = new Regex(
            @"^\s*select @@trancount; SET FMTONLY ON select \* from (?<t>.+?) SET FMTONLY OFF exec .*sp_tablecollations_\d+ N'.*'\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex InsertBulk = new Regex(@"^\s*insert\s+bulk\s+", RegexOptions.IgnoreCase);

        readonly Stream stream;
        readonly ISqlEngine engine;
        readonly string login, password;
        readonly ushort spid;
        readonly Action<string> log;
        readonly TdsWriter w = new TdsWriter();
        int packetSize = 4096;
        ISqlSession session;
        long transaction, lastTransaction;
        string bulkTable;

        public TdsConnection(Stream stream, ISqlEngine engine, string login, string password, ushort spid, Action<string> log)
        {
            this.stream = stream;
            this.engine = engine;
            this.login = login;
            this.password = password;
            this.spid = spid;
            this.log = log;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var m = TdsMessage.Read(stream);
                    if (m == null) return;
                    if (session == null)
                    {
                        if (m.Type == 0x12) PreLogin();
                        else if (m.Type != 0x10 || !Login(m)) return;
                        continue;
                    }
                    if (m.ResetConnection && m.Type != 6) ResetSession();
                    switch (m.Type)
                    {
                        case 1: Batch(m); break;
                        case 3: Rpc(m); break;
                        // Attention is only acknowledged. Each request has already run to its end
                        // before the next message is read, so nothing is cancelled, unlike SQL
                        // Server, which stops the running request.
                        case 6: Done(DoneToken, DoneAttn, 0, 0); break;
                        case 7: BulkLoad(m); break;
                        case 14: TransactionRequest(m); break;
                        default:
                            Error(50000, 16, "TDS message type " + m.Type + " is not supported by the stand-in.");
                            Done(DoneToken, DoneError, 0, 0);
                            break;
                    }
                    Send();
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { log?.Invoke("connection " + spid + " failed: " + e); }
            finally
            {
                try { session?.Dispose(); } catch { }
                try { stream.Close(); } catch { }
            }
        }

        void Send()
        {
            if (w.Length == 0) return;
            TdsMessage.Send(stream, 4, w.ToArray(), packetSize, spid);
            w.Clear();
        }

        // ---- pre-login and login ----

        void PreLogin()
        {
            // VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID (empty), MARS off.
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(options[i].Length >> 8)); w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (var o in options) w.Bytes(o);
            Send();
        }

        static string LoginString(byte[] d, int at, bool password = false)
        {
            int offset = d[at] | d[at + 1] << 8, chars = d[at + 2] | d[at + 3] << 8;
            if (chars == 0 || offset + chars * 2 > d.Length) return "";
            var b = new byte[chars * 2];
            Buffer.BlockCopy(d, offset, b, 0, b.Length);
            if (password)
                for (int i = 0; i < b.Length; i++)
                {
                    int x = b[i] ^ 0xA5;
                    b[i] = (byte)((x << 4 | x >> 4) & 0xFF);
                }
            return Encoding.Unicode.GetString(b);
        }

        bool Login(TdsMessage m)
        {
            var d = m.Data;
            int requested = BitConverter.ToInt32(d, 8);
            string user = LoginString(d, 40), pwd = LoginString(d, 44, true), db = LoginString(d, 68);
            if (!string.Equals(user, login, StringComparison.OrdinalIgnoreCase) || pwd != password)
            {
                Error(18456, 14, "Login failed for user '" + user + "'.");
                Done(DoneToken, DoneError, 0, 0);
                Send();
                return false;
            }
            try { session = engine.Open(db); }
            catch (Exception e)
            {
                var se = e as SqlServerError;
                Error(se?.Number ?? 4060, se?.Severity ?? 11, e.Message);
                Done(DoneToken, DoneError, 0, 0);
                Send();
                return false;
            }
            EnvChange(1, session.Database, "master");
            w.Byte(0xE3); int at = w.LengthPlaceholder();
            w.Byte(7); w.Byte(5); w.Bytes(TdsType.DefaultCollation); w.Byte(0);
            w.PatchLength(at);
            EnvChange(2, "us_english", "");
            int size = requested <= 0 ? 4096 : Math.Max(512, Math.Min(32767, requested));
            EnvChange(4, size.ToString(), "4096");
            // LOGINACK: SQL interface, TDS 7.4, program name and version.
            w.Byte(0xAD); at = w.LengthPlaceholder();
            w.Byte(1); w.Bytes(new byte[] { 0x74, 0, 0, 0x04 }); w.BVarChar("Microsoft SQL Server"); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.PatchLength(at);
            Done(DoneToken, 0, 0, 0);
            Send();
            packetSize = size;
            return true;
        }

        void ResetSession()
        {
            string db = session.Database;
            session.Reset();
            transaction = 0;
            bulkTable = null;
            w.Byte(0xE3); w.UShort(3); w.Byte(18); w.Byte(0); w.Byte(0); // reset acknowledged
            if (!string.Equals(db, session.Database, StringComparison.OrdinalIgnoreCase))
                EnvChange(1, session.Database, db);
        }

        // ---- tokens ----

        void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Byte(0xE3); int at = w.LengthPlaceholder();
            w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue);
            w.PatchLength(at);
        }

        void EnvChangeTransaction(byte type, long newValue, long oldValue)
        {
            w.Byte(0xE3); int at = w.LengthPlaceholder();
            w.Byte(type);
            if (newValue != 0) { w.Byte(8); w.Long(newValue); } else w.Byte(0);
            if (oldValue != 0) { w.Byte(8); w.Long(oldValue); } else w.Byte(0);
            w.PatchLength(at);
        }

        void Error(int number, byte severity, string message, byte token = 0xAA)
        {
            w.Byte(token); int at = w.LengthPlaceholder();
            w.Int(number); w.Byte(1); w.Byte(severity);
            // The line number is always 1 and the procedure name is empty, while SQL Server
            // reports the real line and procedure.
            w.USVarChar(message); w.BVarChar(ServerName); w.BVarChar(""); w.Int(1);
            w.PatchLength(at);
        }

        void Done(byte token, int status, int curCmd, long count)
        {
            Done(w, token, status, curCmd, count);
        }

        static void Done(TdsWriter w, byte token, int status, int curCmd, long count)
        {
            w.Byte(token); w.UShort(status); w.UShort(curCmd); w.Long(count);
        }

        /// <summary>Writes the engine's outcomes as tokens (DONE or DONEINPROC after each).</summary>
        sealed class TokenSink : IResultSink
        {
            readonly TdsConnection c;
            readonly byte doneToken;

            public TokenSink(TdsConnection c, bool inProc) { this.c = c; doneToken = inProc ? DoneInProc : DoneToken; }

            public void ResultSet(IList<ColumnInfo> columns, IEnumerable<object[]> rows)
            {
                var cols = columns.ToList();
                var list = (rows ?? Enumerable.Empty<object[]>()).ToList();
                var t = new TdsWriter(); // whole result set first: a value that fails to convert leaves no half token
                WriteResultSet(t, cols, list);
                Done(t, doneToken, DoneMore | DoneCount, 0xC1, list.Count);
                c.w.Bytes(t.ToArray());
            }

            /// <summary>
            /// Every row count carries the same command code 0xC3, whatever statement produced it,
            /// while SQL Server sends the code of the statement that ran.
            /// </summary>
            public void RowCount(int count) { Done(c.w, doneToken, DoneMore | DoneCount, 0xC3, count); }

            public void Message(string text) { c.Error(0, 0, text ?? "", 0xAB); }
        }

        static void WriteResultSet(TdsWriter t, List<ColumnInfo> cols, List<object[]> rows)
        {
            if (cols.Count == 0) return;
            var enc = cols.Select((col, i) => new ColumnEncoder(col, rows.Select(r => r != null && i < r.Length ? r[i] : null))).ToArray();
            t.Byte(0x81); t.UShort(cols.Count);
            foreach (var e in enc) e.WriteColumn(t);
            foreach (var r in rows)
            {
                t.Byte(0xD1);
                for (int i = 0; i < enc.Length; i++) enc[i].WriteValue(t, r != null && i < r.Length ? r[i] : null);
            }
        }

        /// <summary>Runs an engine call; an error becomes an ERROR token. Returns false when it failed.</summary>
        bool Run(Action<IResultSink> action, bool inProc)
        {
            string db = session.Database;
            int trancount = SafeTranCount();
            bool ok = true;
            try { action(new TokenSink(this, inProc)); }
            catch (SqlServerError e)
            {
                Error(e.Number, e.Severity == 0 ? (byte)16 : e.Severity, e.Message);
                ok = false;
            }
            catch (Exception e)
            {
                log?.Invoke("connection " + spid + ": " + e);
                Error(50000, 16, e.Message);
                ok = false;
            }
            if (!string.Equals(db, session.Database, StringComparison.OrdinalIgnoreCase))
                EnvChange(1, session.Database, db);
            int now = SafeTranCount();
            if (trancount == 0 && now > 0)
                EnvChangeTransaction(8, transaction = ++lastTransaction, 0);
            else if (trancount > 0 && now == 0 && transaction != 0)
            {
                EnvChangeTransaction(9, 0, transaction);
                transaction = 0;
            }
            return ok;
        }

        int SafeTranCount()
        {
            try { return session.TransactionCount; } catch { return 0; }
        }

        static int SkipAllHeaders(TdsReader r)
        {
            int total = r.Int();
            if (total >= 4 && total - 4 <= r.Remaining) r.Skip(total - 4);
            else r.Pos = 0;
            return total;
        }

        // ---- SQL batch ----

        void Batch(TdsMessage m)
        {
            var r = new TdsReader(m.Data);
            SkipAllHeaders(r);
            string sql = r.Unicode(r.Remaining / 2);
            var bm = BulkMetadataQuery.Match(sql);
            if (bm.Success)
            {
                BulkMetadata(bm.Groups["t"].Value.Trim());
                return;
            }
            if (InsertBulk.IsMatch(sql))
            {
                bulkTable = Quote(LastNamePart(sql.Substring(InsertBulk.Match(sql).Length)));
                Done(DoneToken, 0, 0, 0);
                return;
            }
            bool ok = Run(sink => session.Execute(sql, null, sink), false);
            Done(DoneToken, ok ? 0 : DoneError, 0, 0);
        }

        static string Quote(string name) { return "[" + name.Replace("]", "]]") + "]"; }

        /// <summary>The last part of a multi-part name at the start of s ([dbo].[T], dbo.T, "T"), unquoted.</summary>
        internal static string LastNamePart(string s)
        {
            int i = 0;
            string part = "";
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                var sb = new StringBuilder();
                if (i < s.Length && (s[i] == '[' || s[i] == '"'))
                {
                    char close = s[i] == '[' ? ']' : '"';
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i++; }
                            else { i++; break; }
                        }
                        else sb.Append(s[i]);
                    }
                }
                else
                    for (; i < s.Length && s[i] != '.' && s[i] != '(' && !char.IsWhiteSpace(s[i]); i++) sb.Append(s[i]);
                part = sb.ToString();
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i < s.Length && s[i] == '.') { i++; continue; }
                return part;
            }
        }

        // ---- bulk copy ----

        /// <summary>SqlBulkCopy's first query: @@trancount, the table's columns (no rows), their collations.</summary>
        void BulkMetadata(string tableText)
        {
            string table = Quote(LastNamePart(tableText));
            IList<ColumnInfo> columns;
            try { columns = session.GetTableColumns(table); }
            catch (Exception e)
            {
                var se = e as SqlServerError;
                Error(se?.Number ?? 208, se?.Severity ?? 16, se != null ? e.Message : "Invalid object name '" + tableText + "'.");
                Done(DoneToken, DoneError, 0, 0);
                return;
            }
            var t = new TdsWriter();
            WriteResultSet(t, new List<ColumnInfo> { new ColumnInfo { Type = SqlTypeCode.Int } },
                new List<object[]> { new object[] { SafeTranCount() } });
            Done(t, DoneToken, DoneMore | DoneCount, 0xC1, 1);
            var cols = columns.ToList();
            WriteResultSet(t, cols, new List<object[]>());
            Done(t, DoneToken, DoneMore, 0xC1, 0);
            var collations = new List<ColumnInfo>
            {
                new ColumnInfo { Name = "colid", Type = SqlTypeCode.Int },
                new ColumnInfo { Name = "name", Type = SqlTypeCode.NVarChar, Length = 128 },
                new ColumnInfo { Name = "tds_collation", Type = SqlTypeCode.VarBinary, Length = 5 },
                new ColumnInfo { Name = "collation", Type = SqlTypeCode.NVarChar, Length = 128 },
            };
            // The collation columns are null for every column here, while SQL Server's
            // sp_tablecollations gives the collation of each character column.
            WriteResultSet(t, collations, cols.Select((c, i) => new object[] { i + 1, c.Name, DBNull.Value, DBNull.Value }).ToList());
            Done(t, DoneInProc, DoneMore | DoneCount, 0xC1, cols.Count);
            Done(t, DoneProc, DoneMore, 0, 0);
            Done(t, DoneToken, 0, 0, 0);
            w.Bytes(t.ToArray());
        }

        void BulkLoad(TdsMessage m)
        {
            var r = new TdsReader(m.Data);
            var types = new List<TdsType>();
            var columns = new List<ColumnInfo>();
            var rows = new List<object[]>();
            bool ok;
            try
            {
                while (!r.AtEnd)
                {
                    byte token = r.Byte();
                    if (token == 0x81)
                    {
                        int n = r.UShort();
                        if (n == 0xFFFF) n = 0;
                        for (int i = 0; i < n; i++)
                        {
                            r.Int(); r.UShort(); // user type, flags
                            var t = TdsType.Read(r, true);
                            var c = new ColumnInfo();
                            t.Describe(c);
                            c.Name = r.BVarChar();
                            types.Add(t);
                            columns.Add(c);
                        }
                    }
                    else if (token == 0xD1)
                        rows.Add(types.Select(t => t.ReadValue(r, true)).ToArray());
                    else if (token == 0xFD)
                        break;
                    else
                        throw new InvalidDataException("Unexpected token 0x" + token.ToString("X2") + " in a bulk load");
                }
                if (bulkTable == null) throw new SqlServerError(4804, "insert bulk was not sent before the bulk load.");
                ok = Run(sink => session.BulkInsert(bulkTable, columns, rows), false);
            }
            catch (Exception e)
            {
                Error(50000, 16, e.Message);
                ok = false;
            }
            Done(DoneToken, ok ? DoneCount : DoneError, 0, ok ? rows.Count : 0);
        }

        // ---- RPC ----

        void Rpc(TdsMessage m)
        {
            var r = new TdsReader(m.Data);
            SkipAllHeaders(r);
            while (!r.AtEnd)
            {
                string name = null;
                int nameLen = r.UShort(), procId = 0;
                if (nameLen == 0xFFFF) procId = r.UShort();
                else name = r.Unicode(nameLen);
                r.UShort(); // option flags
                var ps = new List<ParameterValue>();
                bool ok = true;
                try
                {
                    while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0xFE)
                    {
                        var p = new ParameterValue { Name = r.BVarChar() };
                        p.IsOutput = (r.Byte() & 0x01) != 0;
                        var t = TdsType.Read(r, false);
                        t.Describe(p);
                        p.Value = t.ReadValue(r, false);
                        ps.Add(p);
                    }
                }
                catch (NotSupportedException e)
                {
                    Error(50000, 16, e.Message);
                    ok = false;
                    r.Pos = r.Data.Length;
                }
                bool more = !r.AtEnd;
                if (!r.AtEnd) r.Byte(); // batch separator
                if (ok) ok = Call(name, procId, ps);
                Done(DoneProc, (ok ? 0 : DoneError) | (more ? DoneMore : 0), 0, 0);
            }
        }

        static bool Is(string name, string proc)
        {
            if (name == null) return false;
            name = name.Replace("[", "").Replace("]", "");
            return string.Equals(name, proc, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "sys." + proc, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "master..." + proc, StringComparison.OrdinalIgnoreCase);
        }

        bool Call(string name, int procId, List<ParameterValue> ps)
        {
            if (procId == 10 || Is(name, "sp_executesql"))
            {
                string sql = ps.Count > 0 ? TdsValues.ToText(ps[0].Value) : "";
                // The second parameter, which declares the statement's parameters, is skipped
                // unread. Each value keeps the type from its own TDS type info, while SQL Server
                // uses the declared types.
                var values = ps.Skip(2).ToList();
                bool ok = Run(sink => session.Execute(sql, values, sink), true);
                if (ok)
                {
                    w.Byte(0x79); w.Int(0);
                    ReturnValues(ps, 0);
                }
                return ok;
            }
            if (Is(name, "sp_reset_connection"))
            {
                ResetSession();
                return true;
            }
            // Any procedure id other than 10 fails here, including sp_prepare, sp_execute and
            // sp_prepexec, which SQL Server serves by id.
            if (name == null)
            {
                Error(2812, 16, "The stand-in does not support system procedure " + procId + ".");
                return false;
            }
            int status = 0;
            bool done = Run(sink => status = session.ExecuteProcedure(name, ps, sink), true);
            if (done)
            {
                w.Byte(0x79); w.Int(status);
                ReturnValues(ps, 0);
            }
            return done;
        }

        void ReturnValues(List<ParameterValue> ps, int first)
        {
            for (int i = first; i < ps.Count; i++)
            {
                var p = ps[i];
                if (!p.IsOutput) continue;
                var enc = new ColumnEncoder(p, new[] { p.Value });
                w.Byte(0xAC); w.UShort(i); w.BVarChar(p.Name); w.Byte(0x01);
                w.Int(0); w.UShort(0x0001);
                enc.WriteTypeInfo(w);
                enc.WriteValue(w, p.Value);
            }
        }

        // ---- transaction manager ----

        void TransactionRequest(TdsMessage m)
        {
            var r = new TdsReader(m.Data);
            SkipAllHeaders(r);
            int request = r.UShort();
            bool ok = true;
            try
            {
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT
                        // The isolation level and transaction name that follow the request are not
                        // read, while SQL Server applies the requested isolation level.
                        session.BeginTransaction();
                        if (transaction == 0) EnvChangeTransaction(8, transaction = ++lastTransaction, 0);
                        break;
                    case 7: // TM_COMMIT_XACT
                    case 8: // TM_ROLLBACK_XACT
                        {
                            // The transaction or savepoint name is read and dropped, so a rollback
                            // that names a savepoint still calls RollbackTransaction with no name,
                            // while SQL Server rolls back only to that savepoint.
                            if (!r.AtEnd) r.BVarChar();
                            bool begin = !r.AtEnd && (r.Byte() & 0x01) != 0;
                            if (request == 7) session.CommitTransaction();
                            else session.RollbackTransaction();
                            if (transaction != 0 && SafeTranCount() == 0)
                            {
                                EnvChangeTransaction((byte)(request == 7 ? 9 : 10), 0, transaction);
                                transaction = 0;
                            }
                            if (begin)
                            {
                                session.BeginTransaction();
                                if (transaction == 0) EnvChangeTransaction(8, transaction = ++lastTransaction, 0);
                            }
                            break;
                        }
                    case 9: // TM_SAVE_XACT: savepoints are not kept
                        break;
                    default:
                        // Every other request fails here, including the DTC address, propagate and
                        // promote requests, which SQL Server serves.
                        throw new SqlServerError(8525, "Distributed transactions are not supported by the stand-in.");
                }
            }
            catch (Exception e)
            {
                var se = e as SqlServerError;
                Error(se?.Number ?? 50000, se?.Severity ?? 16, e.Message);
                ok = false;
            }
            Done(DoneToken, ok ? 0 : DoneError, 0, 0);
        }
    }
}
