// SQL Server stand-in: the store, one SQLite database file per database name in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    public sealed class SqliteEngine : ISqlEngine
    {
        readonly string _folder;
        readonly Dictionary<string, TransactionHold> _holds = new Dictionary<string, TransactionHold>(StringComparer.OrdinalIgnoreCase);

        public SqliteEngine(string dataFolder)
        {
            _folder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(_folder);
            SqlFunctions.Register();
            if (!File.Exists(PathOf("master"))) CreateDatabase("master");
        }

        public ISqlSession Open(string database)
        {
            if (string.IsNullOrEmpty(database)) database = "master";
            if (!Exists(database))
                throw new SqlServerError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
            return new SqlSession(this, CanonicalName(database));
        }

        public string PathOf(string database) { return Path.Combine(_folder, database.ToLowerInvariant() + ".db"); }

        public bool Exists(string database)
        {
            return !string.IsNullOrEmpty(database) && database.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(PathOf(database));
        }

        /// <summary>The name as the database was created.</summary>
        public string CanonicalName(string database)
        {
            return DatabaseNames().FirstOrDefault(n => string.Equals(n, database, StringComparison.OrdinalIgnoreCase)) ?? database;
        }

        public IList<string> DatabaseNames()
        {
            var names = new List<string> { "master" };
            var file = Path.Combine(_folder, "databases.txt");
            var known = File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToList() : new List<string>();
            foreach (var f in Directory.GetFiles(_folder, "*.db").OrderBy(f => f))
            {
                string n = Path.GetFileNameWithoutExtension(f);
                if (n == "master") continue;
                names.Add(known.FirstOrDefault(k => string.Equals(k, n, StringComparison.OrdinalIgnoreCase)) ?? n);
            }
            return names;
        }

        public int DatabaseId(string name)
        {
            if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase)) return 1;
            if (string.Equals(name, "tempdb", StringComparison.OrdinalIgnoreCase)) return 2;
            int i = DatabaseNames().Select(n => n.ToLowerInvariant()).ToList().IndexOf(name.ToLowerInvariant());
            // An unknown name gives 0 here, whereas in SQL Server a database that does not exist
            // has no id and DB_ID returns NULL.
            return i < 0 ? 0 : i + 4;
        }

        public void CreateDatabase(string name)
        {
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new SqlServerError(102, "Incorrect database name '" + name + "'.");
            if (File.Exists(PathOf(name)))
            {
                if (name == "master") return;
                throw new SqlServerError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            }
            using (var c = OpenConnection(name)) { }
            if (name != "master")
                lock (this) File.AppendAllText(Path.Combine(_folder, "databases.txt"), name + "\n");
        }

        public void DropDatabase(string name)
        {
            if (!Exists(name) || name.Equals("master", StringComparison.OrdinalIgnoreCase))
                throw new SqlServerError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
            // The files are deleted without checking for sessions that still use the database,
            // whereas SQL Server refuses such a drop with error 3702.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
                if (File.Exists(PathOf(name) + suffix)) File.Delete(PathOf(name) + suffix);
        }

        /// <summary>The open transaction on a database, or null.</summary>
        public TransactionHold HoldOf(string database)
        {
            TransactionHold h;
            lock (_holds) return _holds.TryGetValue(database, out h) ? h : null;
        }

        public void Hold(TransactionHold h) { lock (_holds) _holds[h.Database] = h; }

        public void Release(TransactionHold h)
        {
            lock (_holds)
            {
                if (HoldOf(h.Database) == h) _holds.Remove(h.Database);
                Monitor.PulseAll(_holds);
            }
        }

        /// <summary>Waits for a transaction's end, until the deadline (then error 1222, as a lock that times out).</summary>
        public void WaitForEnd(TransactionHold h, DateTime deadline)
        {
            lock (_holds)
                while (HoldOf(h.Database) == h)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) throw new SqlServerError(1222, "Lock request time out period exceeded.");
                    Monitor.Wait(_holds, left);
                }
        }

        /// <summary>A new connection to a database's file, in WAL mode with a busy timeout, with the catalog views.</summary>
        public SqliteConnection OpenConnection(string database)
        {
            var c = new SqliteConnection("Data Source=" + PathOf(database) + ";Pooling=False;Version=3;Journal Mode=Default");
            c.Open();
            Catalog.Exec(c, "pragma busy_timeout = 30000");
            for (int attempt = 0; ; attempt++)
            {
                try { Catalog.Exec(c, "pragma journal_mode = wal"); break; }
                catch (SqliteException) when (attempt < 50) { System.Threading.Thread.Sleep(100); }
            }
            Catalog.Prepare(c, database);
            return c;
        }
    }
}
