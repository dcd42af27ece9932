using FleetStub;
using Tests.WeltaVexContractor.Fixture;
using Zenlanix.Fleet.Services.User;

namespace Tests.WeltaVexContractor.Management
{
    // 018's tests share one Fleet server stand-in (ContractorFleetFixture, collection "WeltaVexContractor Fleet"),
    // since the addresses and the company id it gives 018 are process-wide. These are the users the tests
    // here act as.
    public static class SiteUsers
    {
        public const string Company = ContractorFleetFixture.Company, Admin = "U-ADMIN", Other = "U-OTHER", Sys = "U-SYS";
        public static FleetServerHost Host { get; private set; }

        public static void Join(ContractorFleetFixture fx)
        {
            if (Host == fx.Host) return;
            Host = fx.Host;
            Put(Admin, "b-admin", Company, UserTypes.Admin);
            Put(Sys, "b-sys", Company, UserTypes.SuperAdmin);
            Put(Other, "b-other", "C2", UserTypes.Normal);
        }

        static void Put(string iid, string login, string company, UserTypes type) =>
            Host.Store.Put(new UserInfo { UID = iid, ID = login, Name = login, CompanyID = company, UserType = type, Active = true, IsUser = true });

        public static T Client<T>() where T : Zenlanix.Standard.RemoteClientBase => WeltaVex.Contractor.FleetServiceClientHelper.CreateClient<T>(Company, null);
    }
}
