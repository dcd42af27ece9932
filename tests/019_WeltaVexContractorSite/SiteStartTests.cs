using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;
using Zenlanix.ServiceModel;

namespace Tests.WeltaVexContractorSite
{
    // Starts the site with start-site.sh (nginx + fastcgi-mono-server4, the Fleet server's and SQL
    // Server's stand-ins on free ports, the site already built by building the solution), asks it for a
    // page it doesn't have, then calls FIC's system service and the site's own handlers, and asks for
    // every .aspx view: each compiles and runs its base page's session check, which reads the company
    // ID from the contractor database's SYSPARAMS and sends a request without a session to sign in.
    public class SiteStartTests
    {
        [Fact]
        public void StartedSiteIsAnsweredByItsApplicationAfterApplicationStart()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start-site.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string run = Path.Combine(Path.GetTempPath(), "weltavex-site-test-" + Guid.NewGuid().ToString("N"));
            int port = FreePort(), fastcgiPort = FreePort(), fleetPort = FreePort(), sqlPort = FreePort();
            try
            {
                Assert.True(RunScript(root, run, port, fastcgiPort, fleetPort, sqlPort, "start", 150), "start-site.sh failed");

                // A Global.asax whose class can't be loaded, or an Application_Start that throws, makes
                // ASP.NET answer 500 to every request; its 404 shows the application started and ran.
                var (status, body) = Get(port, "");
                Assert.Equal(HttpStatusCode.NotFound, status);
                Assert.Contains("The resource cannot be found.", body);

                NetResponseObject reply = PostFIC(port, new NetRequestObject { ServiceType = "FI.FIC.IFICSystem", MethodName = "TestConnection" });
                Assert.Equal(0u, reply.ErrorCode);
                Assert.Equal(true, reply.Result);

                // the site's other two handlers: the map view's answers a method that needs no session;
                // the common one refuses a request that isn't JSON
                (status, body) = Get(port, "MapView/mapviewsvc.ashx?MethodName=GetServerVersion", "");
                Assert.Matches(@"^""\d+\.\d+\.\d+\.\d+""$", body);
                Assert.Equal(HttpStatusCode.BadRequest, Get(port, "commonsvc.ashx", "{not json").Item1);

                string web = Path.Combine(root, "019_WeltaVexContractorSite", "web");
                foreach (var view in Directory.GetFiles(web, "*.aspx", SearchOption.AllDirectories))
                {
                    (status, body) = Get(port, view.Substring(web.Length + 1));
                    Assert.Equal(HttpStatusCode.Found, status);
                    Assert.Contains("/fleet/login", body); // the Fleet stand-in's PortalLoginUrl
                }
            }
            finally
            {
                RunScript(root, run, port, fastcgiPort, fleetPort, sqlPort, "stop", 30);
                if (Directory.Exists(run)) Directory.Delete(run, true);
            }
        }

        // GET, or POST of the text given.
        static (HttpStatusCode, string) Get(int port, string path, string post = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/" + path);
            request.Proxy = null;
            request.Timeout = 60000;
            request.AllowAutoRedirect = false;
            if (post != null)
            {
                request.Method = "POST";
                using (var w = new StreamWriter(request.GetRequestStream())) w.Write(post);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        // FICServiceHandler's framing: raw deflate of the request's XML in, of the response's XML out.
        static NetResponseObject PostFIC(int port, NetRequestObject request)
        {
            var http = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/fic/FICService.ashx");
            http.Proxy = null;
            http.Method = "POST";
            http.ContentType = "application/octet-stream";
            http.Timeout = 60000;
            using (var body = http.GetRequestStream())
            using (var zip = new DeflateStream(body, CompressionMode.Compress))
                request.ToXml().Save(zip, SaveOptions.DisableFormatting);
            using (var response = (HttpWebResponse)http.GetResponse())
            using (var zip = new DeflateStream(response.GetResponseStream(), CompressionMode.Decompress))
            {
                var reply = new NetResponseObject();
                reply.FillFromXml(XDocument.Load(zip));
                return reply;
            }
        }

        static bool RunScript(string root, string run, int port, int fastcgiPort, int fleetPort, int sqlPort, string command, int seconds)
        {
            var info = new ProcessStartInfo("/bin/bash", "start-site.sh " + command) { UseShellExecute = false, WorkingDirectory = root };
            info.EnvironmentVariables["SITE_PORT"] = port.ToString();
            info.EnvironmentVariables["SITE_FASTCGI_PORT"] = fastcgiPort.ToString();
            info.EnvironmentVariables["SITE_RUN_DIR"] = run;
            info.EnvironmentVariables["SITE_NO_BUILD"] = "1";
            info.EnvironmentVariables["FLEET_PORT"] = fleetPort.ToString();
            info.EnvironmentVariables["SQL_PORT"] = sqlPort.ToString();
            using (var process = Process.Start(info))
            {
                if (process.WaitForExit(seconds * 1000)) return process.ExitCode == 0;
                process.Kill();
                return false;
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
