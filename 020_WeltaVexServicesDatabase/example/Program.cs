using System;
using System.Data.SqlClient;
using System.IO;
using WeltaVex.Services.Database;
using WeltaVex.Services.Database.AdminDb;
using WeltaVex.Services.Database.AuditDb;
using WeltaVex.Services.Database.Contractor;
using WeltaVex.Services.Database.MasterDb;
using WeltaVex.Services.Database.ReportDb;

namespace WeltaVex.Services.Database.Example
{
    /// <summary>
    /// CreateDatabase &lt;Contractor|Admin|Master|Audit|Report|Empty&gt; "&lt;connection string&gt;" [PARAM=value ...]
    /// Creates the database named in the connection string when it is missing, creates or upgrades
    /// its objects, then writes each PARAM=value into its parameters table. Empty only creates the
    /// database (the FIC database, whose objects the site's start creates).
    /// CreateDatabase Script "&lt;connection string&gt;" &lt;file.sql&gt; ... creates the database when it is
    /// missing and runs each script file's batches (split at GO lines) in it.
    /// </summary>
    class Program
    {
        static int Main(String[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CreateDatabase <Contractor|Admin|Master|Audit|Report|Empty> \"<connection string>\" [PARAM=value ...] | Script \"<connection string>\" <file.sql> ...");
                return 2;
            }

            DatabaseObjectsCreator creator = CreateCreator(args[0], args[1]);
            bool script = String.Compare(args[0], "Script", true) == 0;
            if (creator == null && !script && String.Compare(args[0], "Empty", true) != 0)
            {
                Console.Error.WriteLine("unknown database kind: " + args[0]);
                return 2;
            }

            try
            {
                CreateDatabaseIfMissing(args[1]);
                if (script)
                {
                    for (int i = 2; i < args.Length; i++)
                    {
                        RunScript(args[1], args[i]);
                    }
                }
                if (creator == null)
                {
                    return 0;
                }
                creator.Create();
                for (int i = 2; i < args.Length; i++)
                {
                    int idx = args[i].IndexOf('=');
                    if (idx <= 0)
                    {
                        Console.Error.WriteLine("not PARAM=value: " + args[i]);
                        return 2;
                    }
                    creator.SetParams(args[i].Substring(0, idx), args[i].Substring(idx + 1), true);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.ToString());
                return 1;
            }

            Console.WriteLine(args[0] + " database is at version " + creator.ScriptVersion);
            return 0;
        }

        static DatabaseObjectsCreator CreateCreator(String kind, String dbstr)
        {
            switch (kind.ToLower())
            {
                case "contractor":
                    return new ContractorDbCreator(dbstr);
                case "admin":
                    return new AdminDbObjectsCreator(dbstr);
                case "master":
                    return new MasterDbObjectsCreator(dbstr);
                case "audit":
                    return new AuditDbCreator(dbstr);
                case "report":
                    return new ReportDbCreator(dbstr);
                default:
                    return null;
            }
        }

        static void RunScript(String dbstr, String file)
        {
            using (var conn = new SqlConnection(dbstr))
            {
                conn.Open();
                foreach (String sql in DatabaseObjectsCreator.SplitSQLBlock(File.ReadAllText(file)))
                {
                    if (!String.IsNullOrWhiteSpace(sql))
                    {
                        new SqlCommand(sql, conn).ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The creators expect the database to exist, so it is made first through the server's master
        /// database. A database name cannot be a parameter in "create database"; it is quoted with [].
        /// </summary>
        static void CreateDatabaseIfMissing(String dbstr)
        {
            var builder = new SqlConnectionStringBuilder(dbstr);
            String dbname = builder.InitialCatalog;
            if (String.IsNullOrWhiteSpace(dbname))
            {
                return;
            }

            builder.InitialCatalog = "master";
            using (var conn = new SqlConnection(builder.ToString()))
            {
                conn.Open();
                var cmd = new SqlCommand("if db_id(@dbname) is null create database [" + dbname.Replace("]", "]]") + "]", conn);
                cmd.Parameters.Add("@dbname", System.Data.SqlDbType.NVarChar).Value = dbname;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
