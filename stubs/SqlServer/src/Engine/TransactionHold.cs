// SQL Server stand-in: an open transaction's hold on its database, as the other sessions meet it.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    /// <summary>
    /// An open transaction: the SQLite connection that holds the database file's write lock for it, the
    /// tables its writes named (other sessions' statements that name them wait for its end), and the other
    /// sessions' writes that ran on its connection meanwhile (run again after a rollback, so they stay).
    /// Lock it to use the connection.
    /// </summary>
    public sealed class TransactionHold
    {
        public readonly SqlSession Owner;
        public readonly string Database;
        public readonly SqliteConnection Connection;
        public readonly HashSet<string> Written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The tables that other sessions' writes on this connection named (their reads run here too).</summary>
        public readonly HashSet<string> OthersWrote = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly List<KeyValuePair<string, SqliteParameter[]>> _othersWrites = new List<KeyValuePair<string, SqliteParameter[]>>();
        public bool Ended;

        public TransactionHold(SqlSession owner, string database, SqliteConnection connection)
        {
            Owner = owner;
            Database = database;
            Connection = connection;
        }

        /// <summary>Keeps a write of another session that ran on this connection.</summary>
        public void OtherWrote(SqliteCommand cmd)
        {
            _othersWrites.Add(new KeyValuePair<string, SqliteParameter[]>(cmd.CommandText,
                cmd.Parameters.Cast<SqliteParameter>().Select(p => new SqliteParameter(p.ParameterName, p.Value)).ToArray()));
        }

        /// <summary>After the rollback: the other sessions' writes again, in their order, on what they found then.</summary>
        public void RunOthersWrites()
        {
            foreach (var w in _othersWrites)
                using (var cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = w.Key;
                    cmd.Parameters.AddRange(w.Value);
                    cmd.ExecuteNonQuery();
                }
        }
    }
}
