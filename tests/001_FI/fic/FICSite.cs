using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FI.FIC;
using FleetStub;
using WeltaVex.Contractor;
using WeltaVex.Services.Database.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;

namespace Tests.FIC
{
    /// <summary>
    /// FIC as the site joins it: the contractor database (SYSPARAMS CompanyID, FICSysDBName) and the
    /// FIC database on the SQL Server stand-in, the appSetting DbConntionString at the contractor
    /// database, the Fleet stand-in for sign-in, WeltaVexHost as the FIC host; one signed-in user.
    /// </summary>
    public sealed class FICSiteFixture : IDisposable
    {
        public const string Company = "FICSITE", Login = "fic-admin", Password = "pw1";
        public readonly FleetServerHost Fleet;
        public readonly string ContractorDb, FICDb, UserIID, SessionID;

        public FICSiteFixture()
        {
            ContractorDb = SqlServer.NewDatabase("contractor");
            FICDb = SqlServer.NewDatabase("fic");
            var creator = new ContractorDbCreator(ContractorDb);
            creator.Create();
            creator.SetParams("CompanyID", Company, true);
            creator.SetParams("FICSysDBName", new System.Data.SqlClient.SqlConnectionStringBuilder(FICDb).InitialCatalog, true);
            new FI.FIC.Database.FIC.FICDbInitializer(FICDb).RunWeltaVex();

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var s = new FleetSettings();
            s.Urls.Add("http://127.0.0.1:" + port + "/fleet/");
            s.Companies[Company] = "FIC Site";
            s.Users.Add(new FleetUser { LoginId = Login, Password = Password, Name = "FIC Admin", CompanyId = Company, IID = Guid.NewGuid().ToString(), Type = UserTypes.Admin });
            Fleet = new FleetServerHost(s);
            Fleet.Start();

            // The site's settings, as Web.config gives them; 018's caches of them start empty.
            Tests.SqlServer.SetAppSetting("DbConntionString", ContractorDb);
            RuntimeHelpersInit(typeof(FleetServiceClientHelper));
            typeof(FleetServiceClientHelper).GetField("FleetAssetServiceAddresses", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Fleet.Urls);
            foreach (var f in new[] { "_DataDbConnectionString", "_ficdbstr", "_Customer" })
                typeof(SystemParams).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((ConcurrentDictionary<string, string>)typeof(SystemParams).GetField("_Params", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();

            WeltaVexHost.Init();
            LoginSession session = FleetServiceClientHelper.CreateClient<UserQueryClient>().GetNewLoginSession(Login + ":" + Password, "iron-desktop");
            SessionID = session.SessionID;
            UserIID = session.User.UID;
        }

        static void RuntimeHelpersInit(Type t) => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);

        /// <summary>
        /// One call through /fic/FICService.ashx as the signed-in user: a browser client, known by its
        /// session alone (the request's XML form carries no login IID).
        /// </summary>
        public NetResponseObject Call(Type service, string method, params object[] args) => CallAs(SessionID, service, method, args);

        /// <summary>One call through the handler with the given session.</summary>
        public NetResponseObject CallAs(string sessionID, Type service, string method, params object[] args)
        {
            WeltaVexHost.Init();
            return ServiceTests.CallHandler(new NetRequestObject
            {
                ServiceType = service.FullName, MethodName = method, Parameters = args, ClientType = ClientTypes.Foresight_Mobile_HTML_Client,
                SessionID = sessionID, LanguageID = "en-us"
            });
        }

        /// <summary>The result of a call that must succeed.</summary>
        public object Result(Type service, string method, params object[] args)
        {
            NetResponseObject r = Call(service, method, args);
            Assert.True(r.ErrorCode == 0, method + ": " + r.ErrorCode + " " + r.ErrorMessage + "\n" + r.ErrorDetail);
            return r.Result;
        }

        public void Dispose() => Fleet.Dispose();
    }

    [CollectionDefinition("FIC site")]
    public class FICSiteCollection : ICollectionFixture<FICSiteFixture> { }
}
