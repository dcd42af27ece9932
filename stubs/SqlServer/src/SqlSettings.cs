// SQL Server stand-in: its settings (App.config appSettings, the command line, or set by a test):
//   Port        where it listens on 127.0.0.1 (0: a free port)          --port N
//   DataFolder  folder of the SQLite files, one per database (<name>.db)  --data DIR
//   Login       the one SQL login it takes, and its Password
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace SqlServerStub
{
    public sealed class SqlSettings
    {
        public int Port = 1433;
        public string DataFolder = "/tmp/weltavex-sql";
        public string Login = "weltavex";
        public string Password = "weltavex";

        public static SqlSettings From(NameValueCollection s)
        {
            var res = new SqlSettings();
            if (int.TryParse(s["Port"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int port)) res.Port = port;
            res.DataFolder = s["DataFolder"] ?? res.DataFolder;
            res.Login = s["Login"] ?? res.Login;
            res.Password = s["Password"] ?? res.Password;
            return res;
        }

        /// <summary>Takes --port N and --data DIR; false on anything else.</summary>
        public bool Apply(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int port))
                {
                    Port = port;
                    i++;
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                    DataFolder = args[++i];
                else
                    return false;
            }
            return true;
        }
    }
}
