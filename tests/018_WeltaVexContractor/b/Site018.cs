using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FleetStub;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractor.B
{
    // 018 joined to the Fleet server stand-in (stubs/FleetServer) on a free port of 127.0.0.1, as the site
    // joins it: the addresses FleetServiceClientHelper reads once from appSettings and the company id that
    // SystemParams caches from its SQL Server (not to be had here) are set in place. One server for the
    // whole test run, since both are process-wide.
    public sealed class Site018
    {
        public const string Company = "C1", Admin = "U-ADMIN", Other = "U-OTHER", Sys = "U-SYS";
        static readonly Lazy<FleetServerHost> host = new Lazy<FleetServerHost>(Start);
        public static FleetServerHost Host => host.Value;

        static FleetServerHost Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var s = new FleetSettings();
            s.Urls.Add("http://127.0.0.1:" + port + "/fleet/");
            s.Companies[Company] = "Company One";
            s.Users.Add(new FleetUser { LoginId = "admin", Password = "pw", Name = "Admin", CompanyId = Company, IID = Admin, Type = UserTypes.Admin });
            s.Users.Add(new FleetUser { LoginId = "sys", Password = "pw", Name = "System", CompanyId = Company, IID = Sys, Type = UserTypes.SuperAdmin });
            s.Users.Add(new FleetUser { LoginId = "other", Password = "pw", Name = "Elsewhere", CompanyId = "C2", IID = Other, Type = UserTypes.Normal });
            var h = new FleetServerHost(s);
            h.Start();
            const BindingFlags st = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(FleetServiceClientHelper).GetField("FleetAssetServiceAddresses", st).SetValue(null, h.Urls);
            ((ConcurrentDictionary<string, string>)typeof(SystemParams).GetField("_Params", st).GetValue(null))["CompanyID"] = Company;
            return h;
        }

        public Site018() { var _ = Host; }

        public static T Client<T>() where T : Zenlanix.Standard.RemoteClientBase => FleetServiceClientHelper.CreateClient<T>(Company, null);
    }

    [CollectionDefinition("018 site")]
    public class Site018Collection : ICollectionFixture<Site018> { }
}
