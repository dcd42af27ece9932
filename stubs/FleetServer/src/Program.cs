// Fleet server stand-in: the console program. Reads its settings from FleetServer.exe.config
// (App.config), takes --url <address> (repeatable; replaces the configured Urls),
// --contractor-db <connection string> (replaces the setting ContractorDb) and --require-session,
// prints "Fleet server listening at <urls>" once it listens, and runs until it is stopped (SIGTERM/SIGINT).
//   mono stubs/FleetServer/bin/Debug/FleetServer.exe --url http://127.0.0.1:8090/fleet/
using System;
using System.Configuration;
using System.Threading;

namespace FleetStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = FleetSettings.From(ConfigurationManager.AppSettings);
            bool urlGiven = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--url" && i + 1 < args.Length)
                {
                    if (!urlGiven) settings.Urls.Clear();
                    urlGiven = true;
                    settings.Urls.Add(args[++i]);
                }
                else if (args[i] == "--contractor-db" && i + 1 < args.Length)
                    settings.ContractorDb = args[++i];
                else if (args[i] == "--require-session")
                    settings.RequireSession = true;
                else
                {
                    Console.Error.WriteLine("usage: FleetServer.exe [--url http://127.0.0.1:<port>/<path>/]... [--contractor-db <connection string>] [--require-session]");
                    return 2;
                }
            }
            var host = new FleetServerHost(settings) { Log = Console.WriteLine };
            try { host.Start(); }
            catch (Exception e)
            {
                Console.Error.WriteLine("The Fleet server could not listen at " + string.Join(";", settings.Urls) + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Fleet server listening at " + string.Join(";", host.Urls));
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
