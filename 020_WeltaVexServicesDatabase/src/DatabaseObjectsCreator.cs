/*
 * Runs versioned schema scripts against a SQL Server database. Create reads the stored version,
 * stops if it is at least ScriptVersion, and otherwise loads each SqlFiles name as an embedded
 * resource. Each script is split into batches at GO lines, optional text replacements are applied,
 * and every batch is executed with retries. ScriptVersion is written through SetParams only after
 * every file succeeds, so a failure leaves the old version and the next Create runs all files
 * again. Subclasses supply the file list and version and may override where the version is stored.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace WeltaVex.Services.Database
{
    public abstract class DatabaseObjectsCreator
    {
        public abstract Version ScriptVersion { get; }
        protected abstract String[] SqlFiles { get; }

        /// <summary>
        /// A line whose trimmed text is GO, in any case, ends the current batch and is not sent;
        /// other lines are kept with a newline. For example, the lines A, GO, GO, B yield A, an
        /// empty batch and B, and ExecuteSQLFile skips the empty one. Text after the last GO is
        /// kept only if it is not blank. The stream is read as UTF-8 and is closed with the reader.
        /// </summary>
        public static String[] SplitSQLBlock(Stream stream)
        {
            var list = new List<String>();
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    String line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // A line such as GO 2 does not match, so it stays inside the batch.
                    if (String.Compare("GO", line.Trim(), true) == 0)
                    {
                        list.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }

                if (!String.IsNullOrWhiteSpace(sb.ToString().Trim()))
                {
                    list.Add(sb.ToString());
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Same splitting as the Stream overload, for script text already in memory.
        /// </summary>
        public static String[] SplitSQLBlock(String txt)
        {
            var list = new List<String>();
            using (var sr = new StringReader(txt))
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    String line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    if (String.Compare("GO", line.Trim(), true) == 0)
                    {
                        list.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }

                if (!String.IsNullOrWhiteSpace(sb.ToString().Trim()))
                {
                    list.Add(sb.ToString());
                }
            }

            return list.ToArray();
        }

        protected String[] GetEmbeddedSQLBlock(String filepath)
        {
            // Looks the name up in the assembly holding this base class, not the subclass's, and
            // the name must match case-sensitively.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filepath))
            {
                return DatabaseObjectsCreator.SplitSQLBlock(stream);
            }
        }

        public String DbConnectionString { get; private set; }

        public DatabaseObjectsCreator(String targetdbstring)
        {
            DbConnectionString = targetdbstring;
        }

        /// <summary>
        /// When alwaysupdate is true, an existing value is overwritten or a new row is inserted.
        /// When it is false, a row is inserted only if the name is absent, and any existing value
        /// is left untouched. BINCONTENT is always cleared, and the command gets up to five
        /// attempts.
        /// </summary>
        public virtual void SetParams(String paramname, String paramvalue, Boolean alwaysupdate)
        {
            using (var conn = new SqlConnection(this.DbConnectionString))
            {
                conn.Open();
                var cmd =
                    new SqlCommand(
                        alwaysupdate
                            ? "if exists(select 1 from SYSPARAMS where PARAMNAME=@pname) update SYSPARAMS set PARAMVALUE=@pval,BINCONTENT=null where PARAMNAME=@pname    else insert into SYSPARAMS(PARAMNAME,PARAMVALUE,BINCONTENT) values(@pname,@pval,null) "
                            : "if not exists(select 1 from SYSPARAMS where PARAMNAME=@pname)    insert into SYSPARAMS(PARAMNAME,PARAMVALUE,BINCONTENT) values(@pname,@pval,null) ", conn);
                cmd.Parameters.Add("@pname", System.Data.SqlDbType.NVarChar).Value = paramname;
                cmd.Parameters.Add("@pval", System.Data.SqlDbType.NVarChar).Value = paramvalue;
                this.ExecSQL(cmd, 5);
            }
        }

        /// <summary>
        /// Returns null when the row is missing, NULL, blank or unparsable, or when any error
        /// occurs, such as a failed connection or an absent table. Create treats null as a database
        /// needing every file.
        /// </summary>
        protected virtual Version GetCurrentDbVersion()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(DbConnectionString))
                {
                    conn.Open();
                    var cmd = new SqlCommand("select PARAMVALUE from SYSPARAMS where PARAMNAME='WELTAVEX_DB_VERSION'",
                        conn);
                    Object val = cmd.ExecuteScalar();
                    if (val == null || Convert.IsDBNull(val))
                    {
                        return null;
                    }
                    else
                    {
                        String ver = val.ToString();
                        if (String.IsNullOrWhiteSpace(ver))
                        {
                            return null;
                        }
                        else
                        {
                            return new Version(ver);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public void Create()
        {
            Create(null);
        }

        public void Create(KeyValuePair<String, String>[] replaces)
        {
            Version currentver = this.GetCurrentDbVersion();
            // Versions compare field by field as numbers, so a stored 2.21.99 is lower than
            // 2.21.126 and the scripts run.
            if (currentver != null && currentver >= this.ScriptVersion)
            {
                return;
            }

            if (this.SqlFiles == null || this.SqlFiles.Length == 0)
            {
                return;
            }

            foreach (String sqlfile in this.SqlFiles)
            {
                this.ExecuteSQLFile(sqlfile, replaces);
            }

            // Reached only if no file threw, so a partly applied set of scripts keeps the old
            // version.
            this.UpdateDbVersion();
        }

        protected virtual void UpdateDbVersion()
        {
            this.SetParams("WELTAVEX_DB_VERSION", this.ScriptVersion.ToString(), true);
        }

        protected void ExecuteSQLFile(String filepath, KeyValuePair<String, String>[] replaces)
        {
            String[] sqlblock = GetEmbeddedSQLBlock(filepath);
            if (sqlblock == null || sqlblock.Length == 0)
            {
                return;
            }

            using (var conn = new SqlConnection(this.DbConnectionString))
            {
                conn.Open();

                var cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandTimeout = 200;
                foreach (var sqlstr in sqlblock)
                {
                    if (String.IsNullOrWhiteSpace(sqlstr))
                    {
                        continue;
                    }

                    // Replacements are applied after splitting, so a replacement value containing
                    // a GO line does not start a new batch.
                    cmd.CommandText = ReplaceSQL(sqlstr, replaces);
                    this.ExecSQL(cmd, 5);
                }
            }
        }

        /// <summary>
        /// Applies each pair in array order, using an ordinal, case-sensitive Replace on the
        /// previous result, so a later key can match text inserted by an earlier value. A null or
        /// empty replaces array returns the SQL unchanged.
        /// </summary>
        private String ReplaceSQL(String sql, KeyValuePair<String, String>[] replaces)
        {
            String str = sql;
            if (replaces != null && replaces.Length > 0)
            {
                foreach (var replace in replaces)
                {
                    str = str.Replace(replace.Key, replace.Value);
                }
            }

            return str;
        }

        /// <summary>
        /// Retries on any exception, pausing 100 ms between attempts. With 5, a persistent error is
        /// rethrown after the fifth attempt and four pauses; with 0 or 1, there is a single
        /// attempt.
        /// </summary>
        protected void ExecSQL(SqlCommand cmd, int retrytimes)
        {
            var attempts = 0;
            while (true)
            {
                attempts++;

                try
                {
                    cmd.ExecuteNonQuery();
                    break;
                }
                catch
                {
                    if (attempts >= retrytimes)
                    {
                        throw;
                    }
                }

                Thread.Sleep(100);
            }
        }
    }
}
