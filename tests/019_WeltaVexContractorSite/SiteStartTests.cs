using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using WeltaVex.Contractor.Web;
using Xunit;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;

namespace Tests.WeltaVexContractorSite
{
    // Starts the site with start-site.sh (nginx + fastcgi-mono-server4, the Fleet server's and SQL
    // Server's stand-ins on free ports, the site already built by building the solution), asks it for a
    // page it doesn't have, then calls FIC's system service and the site's own handlers, and asks for
    // every .aspx view: each compiles and runs its base page's session check, which reads the company
    // ID from the contractor database's SYSPARAMS and sends a request without a session to sign in.
    // Then, signed in through the Fleet stand-in, methods of base pages through their views (a list whose
    // page another test reads back in-process is left to that test).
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

                // Signed in as the Fleet stand-in's user admin (its App.config): the session it gives, in the
                // site's session cookie as the portal's sign-in would set it.
                var fleet = new UserQueryClient(new[] { "http://127.0.0.1:" + fleetPort + "/fleet/" });
                string cookie = WeltaVexBasePage.EncryptString(fleet.GetNewLoginSession("admin:admin", WeltaVexBasePage.APPNAME).SessionID);
                foreach (var (path, clientData, answer) in SignedIn)
                {
                    (status, body) = Get(port, path, clientData == null ? null : "ClientData=" + Uri.EscapeDataString(clientData), cookie);
                    Assert.Matches(answer, (int)status + " " + body);
                }
            }
            finally
            {
                RunScript(root, run, port, fastcgiPort, fleetPort, sqlPort, "stop", 30);
                if (Directory.Exists(run)) Directory.Delete(run, true);
            }
        }

        // A method of a base page, asked by its view signed in: (view and query, ClientData posted or null,
        // what "<status> <answer>" matches). A save's row comes before the row that reads it back.
        static readonly (string, string, string)[] SignedIn =
        {
            ("Asset/ShareAsset.aspx?MethodName=SaveShareAsset", "{\"CustomerId\":\"\",\"SharedIds\":[7701],\"SharedWith\":\"C2\",\"EndDate\":\"2026-03-01\"}", @"^200 \[null\]$"),
            ("Asset/ShareAsset.aspx?MethodName=GetAssetShareInfos", "[\"\",\"7701\"]", @"^200 \[\{.*""AssetId"":7701,""ChildId"":""C2"""),
            ("ChangePassword.aspx?MethodName=ChangePassword", "bad\u00aanew", @"^200 ""The old password is wrong\.""$"),
            ("Contact/Contact.aspx?MethodName=SaveContact", "{\"ContactName\":\"Ann Site\",\"EmailAddress\":\"ann@example.com\",\"Notes\":\"gate\"}", @"^200 ""OK""$"),
            ("Contact/Contact.aspx?MethodName=GetContacts", "", @"^200 \[\{""ContactID"":""[0-9a-f-]{36}"",""ContactName"":""Ann Site"",.*""EmailAddress"":""ann@example.com"",.*""Notes"":""gate"""),
            ("Credentials/Credentials.aspx?MethodName=GetNavs", "", @"^200 \[\{""ID"":""nav_credential"""),
            // FilterQ's tasks database (JRE_WeltaVexDb), made by start-site.sh with no tasks yet
            ("FilterQ.aspx?method=GetFilterQGroups", "{}", @"^200 \[\{""ShipDates"":\[\],""SelectedShipDates"":null,""Groups"":\[\]\}\]$"),
            ("Main.aspx?MethodName=SetFavorites", "[{\"ID\":\"fav1\"}]", @"^200 ""OK""$"),
            ("Main.aspx?MethodName=GetFavoriteItems", null, @"^200 \[\{""ID"":""fav1""\}\]$"),
            ("Maintenance/Maintenance.aspx?MethodName=GetNavs", "", @"^200 \[\{""ID"":""nav_workorder"""),
            ("MapView.aspx", null, "^200 $"),
            ("Print.aspx?pt=x", null, "^200 $"),
            ("Security/Security.aspx?MethodName=GetNavs", "", @"^200 \[\{""ID"":""nav_users"""),
            ("Security/UserGroup.aspx?MethodName=SaveGroup", "{\"GroupInfo\":{\"Name\":\"Crew A\",\"Notes\":\"yard\",\"Users\":[]}}", @"^200 """"$"),
            ("Security/UserGroup.aspx?MethodName=GetGroups", "", @"^200 \[\{""ID"":""[0-9a-f-]{36}"",""Name"":""Crew A"",""Notes"":""yard"""),
            ("Security/UserManage.aspx?MethodName=GetUsers", "[\"1\",\"\"]", @"^200 \[\{""IID"":""6f1c2a54-0d1e-4b9a-9a51-3e0c6d7b8a01"",""ID"":""admin"",""DisplayName"":""Site Administrator"""),
            ("SystemSettings/SystemSettings.aspx?MethodName=SaveUserOptions", "{\"UserParam\":{\"BaseMap\":\"Satellite\",\"TimeZone\":\"UTC\",\"PreferredLanguage\":\"en-us\"}}", @"^200 ""OK""$"),
            ("SystemSettings/SystemSettings.aspx?MethodName=GetUserOptions", "", @"^200 \{.*""BaseMap"":""Satellite"".*""TimeZone"":""UTC""\}$"),
            ("SingleAssetView.aspx?MethodName=GetNowFormatDate", null, @"^200 ""\d+/\d+/\d{4} \d+:\d\d:\d\d [AP]M""$"),
            ("SystemSettings/CustomerProvider.aspx?MethodName=SaveDepartment", "{\"Name\":\"Yard\",\"Notes\":\"\"}", @"^200 \d+$"),
            ("SystemSettings/CustomerProvider.aspx?MethodName=GetDepartments", "", @"^200 \[\{""Id"":\d+,""Name"":""Yard"",""PId"":0\}\]$"),
            ("fic/Workspace.aspx?MethodName=GetAnything", null, "^200 $"),
        };

        // GET, or POST of the text given (a form's fields), with the site's session cookie if given.
        static (HttpStatusCode, string) Get(int port, string path, string post = null, string session = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/" + path);
            request.Proxy = null;
            request.Timeout = 60000;
            request.AllowAutoRedirect = false;
            if (session != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Cookie(WeltaVexBasePage.LOGINSESSION_COOKIENAME, session, "/", "127.0.0.1"));
            }
            if (post != null)
            {
                request.Method = "POST";
                if (session != null) request.ContentType = "application/x-www-form-urlencoded";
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
