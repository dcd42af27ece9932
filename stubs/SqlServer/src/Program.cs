// SQL Server stand-in: the console program. Reads its settings from SqlServer.exe.config (App.config),
// takes --port N and --data DIR, prints "SQL Server stand-in listening on 127.0.0.1:<port>" once it
// listens, and runs until it is stopped (SIGTERM/SIGINT; a closed stdin does not stop it).
//   mono stubs/SqlServer/bin/Debug/SqlServer.exe --port 1433 --data /tmp/weltavex-sql
using System;
using System.Configuration;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = SqlSettings.From(ConfigurationManager.AppSettings);
            if (!settings.Apply(args))
            {
                Console.Error.WriteLine("usage: SqlServer.exe [--port N] [--data DIR]");
                return 2;
            }
            var host = new SqlServerHost(settings, new Engine.SqliteEngine(settings.DataFolder)) { Log = Console.WriteLine };
            try { host.Start(); }
            catch (Exception e)
            {
                Console.Error.WriteLine("The SQL Server stand-in could not listen on 127.0.0.1:" + settings.Port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + host.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
