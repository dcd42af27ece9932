/*
 * Provides the shared machinery for the initializers. It splits embedded or given SQL text into
 * batches at lines reading GO, optionally applies text replacements, and runs each batch over one
 * connection with retries. Subclasses supply the script version and how the stored version is read
 * and written, and ThisIsNewlyVersion compares the two to decide whether an upgrade runs.
 */
namespace FI.FIC.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    public abstract class FICoreDbInitializer
    {
        public abstract System.Version CurrentScriptVersion { get; }

        protected abstract System.Version GetCurrentDbVersion();

        protected abstract void UpdateDbVersion();

        /// <summary>
        /// Splits at each line whose trimmed text is GO in any case. The GO line is dropped and
        /// every other line is kept with a newline appended, so lines "A", "go", "B" give the
        /// blocks "A" and "B". A leading GO or two GO lines in a row yield empty blocks, which
        /// ExecuteSQLScripts skips, and trailing text is kept only if it is not blank.
        /// </summary>
        public static string[] SplitSQLBlock(Stream stream)
        {
            var rt = new List<string>();
            using (StreamReader r = new StreamReader(stream, Encoding.UTF8))
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    string line = r.ReadLine();
                    if (line == null)
                        break;
                    if (string.Compare("GO", line.Trim(), true) == 0)
                    {
                        rt.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                    else
                        sb.AppendLine(line);
                }
                if (!string.IsNullOrWhiteSpace(sb.ToString().Trim()))
                    rt.Add(sb.ToString());
            }
            return rt.ToArray();
        }

        /// <summary>
        /// Splits the same way as the stream overload, reading from a string instead.
        /// </summary>
        public static string[] SplitSQLBlock(string txt)
        {
            var rt = new List<string>();
            using (StringReader r = new StringReader(txt))
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    string line = r.ReadLine();
                    if (line == null)
                        break;
                    if (string.Compare("GO", line.Trim(), true) == 0)
                    {
                        rt.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                    else
                        sb.AppendLine(line);
                }
                if (!string.IsNullOrWhiteSpace(sb.ToString().Trim()))
                    rt.Add(sb.ToString());
            }
            return rt.ToArray();
        }

        /// <summary>
        /// Reads from the assembly containing this code, so scripts must be embedded there under
        /// their full resource name. A name that matches nothing gives a null stream, and building
        /// the reader then throws.
        /// </summary>
        protected string[] GetEmbeddedSQLBlock(string filepath)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream(filepath))
            {
                return SplitSQLBlock(s);
            }
        }

        public string DbConnectionString { get; private set; }

        public FICoreDbInitializer(string targetdbstring)
        {
            DbConnectionString = targetdbstring;
        }

        public void ExecuteSQLScripts(string sqltext, KeyValuePair<string, string>[] replaces)
        {
            if (string.IsNullOrWhiteSpace(sqltext))
                return;
            var blocks = SplitSQLBlock(sqltext);
            if (blocks == null || blocks.Length == 0)
                return;
            ExecuteSQLScripts(blocks, replaces);
        }

        /// <summary>
        /// Runs all batches in order on one open connection with a 200-second timeout. No
        /// transaction is opened here, so if a batch throws after its retries, earlier batches stay
        /// applied and later ones never run.
        /// </summary>
        private void ExecuteSQLScripts(string[] sqlblocks, KeyValuePair<string, string>[] replaces)
        {
            if (sqlblocks == null || sqlblocks.Length == 0)
                return;
            using (SqlConnection conn = new SqlConnection(DbConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandTimeout = 200;
                foreach (string txt in sqlblocks)
                {
                    if (string.IsNullOrWhiteSpace(txt))
                        continue;
                    if (replaces != null && replaces.Length > 0)
                        cmd.CommandText = ReplaceSQL(txt, replaces);
                    else
                        cmd.CommandText = txt;
                    ExecuteCommand(cmd, 5);
                }
            }
        }

        public void ExecuteEmbeddedSQLFile(string filepath, KeyValuePair<string, string>[] replaces)
        {
            string[] files = GetEmbeddedSQLBlock(filepath);
            if (files == null || files.Length == 0)
                return;
            ExecuteSQLScripts(files, replaces);
        }

        /// <summary>
        /// Replacements apply in array order, each to the previous result, so the pairs (A→B, B→C)
        /// turn A into C.
        /// </summary>
        private string ReplaceSQL(string sql, KeyValuePair<string, string>[] replaces)
        {
            string rt = sql;
            if (replaces != null && replaces.Length > 0)
            {
                foreach (var kvp in replaces)
                {
                    rt = rt.Replace(kvp.Key, kvp.Value);
                }
            }
            return rt;
        }

        /// <summary>
        /// Makes at most retrytimes attempts, sleeping 100 ms between them, then rethrows the last
        /// error. A value of 5 gives five attempts and four pauses, and 0 or 1 give a single
        /// attempt.
        /// </summary>
        protected void ExecuteCommand(SqlCommand cmd, int retrytimes)
        {
            int x = 0;
            while (true)
            {
                x++;
                try
                {
                    cmd.ExecuteNonQuery();
                    break;
                }
                catch
                {
                    if (x >= retrytimes)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// When the command has no connection, a connection is opened for this call only and
        /// disposed afterwards.
        /// </summary>
        public void ExecuteCommand(SqlCommand cmd)
        {
            if (cmd.Connection == null)
            {
                using (SqlConnection conn = new SqlConnection(DbConnectionString))
                {
                    conn.Open();
                    cmd.Connection = conn;
                    ExecuteCommand(cmd, 5);
                }
            }
            else
                ExecuteCommand(cmd, 5);
        }

        /// <summary>
        /// True when no version is stored (null) or the script version is strictly greater. For
        /// example, 5.23.1024 against 5.22.802 is true, and equal versions give false.
        /// </summary>
        protected bool ThisIsNewlyVersion
        {
            get
            {
                var version = GetCurrentDbVersion();
                if (version == null)
                    return true;
                return this.CurrentScriptVersion > version;
            }
        }
    }
}
