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
    // Starts the site with start-site.sh (nginx + fastcgi-mono-server4 and the Fleet server's stand-in
    // on free ports, the site already built by building this test project), asks it for a page it
    // doesn't have, then calls FIC's system service through the handler the site registers.
    public class SiteStartTests
    {
        [Fact]
        public void StartedSiteIsAnsweredByItsApplicationAfterApplicationStart()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start-site.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string run = Path.Combine(Path.GetTempPath(), "weltavex-site-test-" + Guid.NewGuid().ToString("N"));
            int port = FreePort(), fastcgiPort = FreePort(), fleetPort = FreePort();
            try
            {
                Assert.True(RunScript(root, run, port, fastcgiPort, fleetPort, "start", 150), "start-site.sh failed");

                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/");
                request.Proxy = null;
                request.Timeout = 60000;
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string body = reader.ReadToEnd();
                    // A Global.asax whose class can't be loaded, or an Application_Start that throws, makes
                    // ASP.NET answer 500 to every request; its 404 shows the application started and ran.
                    Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                    Assert.NotNull(response.Headers["X-AspNet-Version"]);
                    Assert.Contains("The resource cannot be found.", body);
                }

                NetResponseObject reply = PostFIC(port, new NetRequestObject { ServiceType = "FI.FIC.IFICSystem", MethodName = "TestConnection" });
                Assert.Equal(0u, reply.ErrorCode);
                Assert.Equal(true, reply.Result);
            }
            finally
            {
                RunScript(root, run, port, fastcgiPort, fleetPort, "stop", 30);
                if (Directory.Exists(run)) Directory.Delete(run, true);
            }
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

        static bool RunScript(string root, string run, int port, int fastcgiPort, int fleetPort, string command, int seconds)
        {
            var info = new ProcessStartInfo("/bin/bash", "start-site.sh " + command) { UseShellExecute = false, WorkingDirectory = root };
            info.EnvironmentVariables["SITE_PORT"] = port.ToString();
            info.EnvironmentVariables["SITE_FASTCGI_PORT"] = fastcgiPort.ToString();
            info.EnvironmentVariables["SITE_RUN_DIR"] = run;
            info.EnvironmentVariables["SITE_NO_BUILD"] = "1";
            info.EnvironmentVariables["FLEET_PORT"] = fleetPort.ToString();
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
