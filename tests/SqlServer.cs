using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using SqlServerStub;

namespace Tests
{
    // The SQL Server stand-in (stubs/SqlServer) in this process, on a free port of 127.0.0.1, with its
    // database files in a new temporary folder.
    static class SqlServer
    {
        static readonly Lazy<SqlServerHost> Host = new Lazy<SqlServerHost>(() =>
        {
            var dir = Path.Combine(Path.GetTempPath(), "weltavex_sql_" + Guid.NewGuid().ToString("N"));
            var host = new SqlServerHost(new SqlSettings { Port = 0, DataFolder = dir }, new SqlServerStub.Engine.SqliteEngine(dir));
            host.Start();
            return host;
        });

        public static string ConnectionString(string database)
        {
            return "Data Source=127.0.0.1," + Host.Value.Port + ";Initial Catalog=" + database + ";User ID=weltavex;Password=weltavex;Connect Timeout=5";
        }

        // Sets an appSetting of this process (the site's Web.config settings, such as DbConntionString).
        // Mono builds ConfigurationManager.AppSettings anew from the exe's appSettings section on each read;
        // once System.Web's configuration has taken over (a page ran), it keeps one collection.
        public static void SetAppSetting(string key, string value)
        {
            object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance);
            if (config != null)
            {
                var section = (AppSettingsSection)((Configuration)config.GetValue(system)).GetSection("appSettings");
                section.Settings.Remove(key);
                section.Settings.Add(key, value);
                return;
            }
            var settings = ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }

        // A new empty database named after prefix; its connection string.
        public static string NewDatabase(string prefix)
        {
            var name = prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var conn = new SqlConnection(ConnectionString("master")))
            {
                conn.Open();
                new SqlCommand("create database [" + name + "]", conn).ExecuteNonQuery();
            }
            return ConnectionString(name);
        }
    }
}
