/*
 * Runs the Fleet client classes against FleetServerHost from FleetStub. FleetServerFixture starts
 * the host once per test class on a free loopback port, with company C1 and two users. The tests
 * save records through a client, read them back, list, search, change and delete them. They also
 * check which failures come back as BusinessException with a FleetError code. The fixture is
 * shared, so state persists between tests, and each test works under its own company id (A1, W1,
 * J1 and so on) to keep its data apart.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FleetStub;
using Xunit;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.FITracker;
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.Partner;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Standard;
using ContactInfo = Zenlanix.Fleet.Services.Partner.ContactInfo;
using JobSiteItem = Zenlanix.Fleet.Services.JobSite.JobSiteItem;

namespace Tests.ZenlanixFleetServices.Server
{
    // The Fleet server stand-in (stubs/FleetServer) on a free port of 127.0.0.1, with one company and one user.
    public sealed class FleetServerFixture : IDisposable
    {
        public readonly FleetServerHost Host;

        public FleetServerFixture()
        {
            // Port 0 makes the OS choose a free port, which is read and released before the host
            // binds its URL.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var s = new FleetSettings();
            s.Urls.Add("http://127.0.0.1:" + port + "/fleet/");
            s.Companies["C1"] = "Company One";
            // admin belongs to C1, and its IID U-ADMIN serves as the acting user throughout; r1 is
            // a Normal user in R1, used by the membership test.
            s.Users.Add(new FleetUser { LoginId = "admin", Password = "secret", Name = "Admin", CompanyId = "C1", IID = "U-ADMIN" });
            s.Users.Add(new FleetUser { LoginId = "r1", Password = "secret", Name = "R1 user", CompanyId = "R1", IID = "U-R1", Type = UserTypes.Normal });
            Host = new FleetServerHost(s);
            Host.Start();
        }

        public T Client<T>(string session = null) where T : RemoteClientBase
        {
            // Each client is built through a constructor taking Host.Urls. The session defaults to
            // null, which the host accepts, while an unknown session is refused in the tests
            // below.
            var c = (T)Activator.CreateInstance(typeof(T), new object[] { Host.Urls });
            c.SessionID = session;
            return c;
        }

        public void Dispose() => Host.Dispose();
    }

    // The Fleet clients of 011 against the server: what is saved is read back, listed, changed and deleted.
    public class FleetServerTests : IClassFixture<FleetServerFixture>
    {
        readonly FleetServerFixture fx;
        public FleetServerTests(FleetServerFixture fx) { this.fx = fx; }

        /// <summary>
        /// Asserts that the call throws BusinessException and that its ErrorCode equals the given
        /// FleetError code.
        /// </summary>
        static void Refused(int code, Action call) => Assert.Equal(code, Assert.Throws<BusinessException>(call).ErrorCode);

        [Fact]
        public void AssetsAreSavedListedSearchedAndDeleted()
        {
            var adjust = fx.Client<AssetDataAdjustClient>();
            var query = fx.Client<AssetQueryClient>();
            // UpdateAssetInfo without an ID inserts and returns the new id; with an ID, as below,
            // it updates that asset.
            long dozer = adjust.UpdateAssetInfo("A1", new AssetDetailInfo2 { Name = "Dozer", VIN = "VIN-1", MakeName = "Cat" }, new string[0], new string[0], "U-ADMIN");
            long loader = adjust.UpdateAssetInfo("A1", new AssetDetailInfo2 { Name = "Loader", VIN = "VIN-2" }, new string[0], new string[0], "U-ADMIN");
            // An asset under A2 checks that lists for A1 leave out other companies' assets.
            adjust.UpdateAssetInfo("A2", new AssetDetailInfo2 { Name = "Other company's" }, new string[0], new string[0], "U-ADMIN");
            Assert.NotEqual(dozer, loader);

            var basic = query.GetAssetBasicInfoByID("A1", dozer);
            Assert.Equal(new object[] { dozer, "Dozer", "VIN-1", "Cat" }, new object[] { basic.ID, basic.Name, basic.VIN, basic.MakeName });
            Assert.Equal(new[] { "Dozer", "Loader" }, query.GetAssetBasicInfo("A1").Select(a => a.Name).OrderBy(n => n));
            // The text "load" matches "Loader" regardless of case, so only the loader is listed.
            Assert.Equal(new[] { loader }, query.GetAssetListItemsByUser("A1", "U-ADMIN", "load", false, 0, false, new string[0], new long[0], new string[0]).Select(a => a.Id));

            adjust.ChangeAssetHideProperty("A1", loader, true, "sold", "U-ADMIN");
            Assert.True(query.GetAssetBasicInfoByID("A1", loader).Hide);
            adjust.UpdateAssetInfo("A1", new AssetDetailInfo2 { ID = dozer, Name = "Dozer 2" }, new string[0], new string[0], "U-ADMIN");
            Assert.Equal("Dozer 2", adjust.GetAssetDetailInfo2("A1", dozer).Name);

            // After deletion the asset drops out of lists, and reading it by id is refused with
            // NotFound.
            adjust.DeleteAsset("A1", dozer, "U-ADMIN");
            Assert.Equal(new[] { loader }, query.GetAssetBasicInfo("A1").Select(a => a.ID));
            Refused(FleetError.NotFound, () => query.GetAssetBasicInfoByID("A1", dozer));
        }

        [Fact]
        public void WorkOrdersKeepTheirAttachmentsAndGoAwayWhenDeleted()
        {
            var wo = fx.Client<WorkOrderProvider>();
            long first = wo.AddNewWorkOrder("W1", new WorkOrderInfo { Description = "Replace track", AssetID = 7 }, new long[0]);
            long second = wo.AddNewWorkOrder("W1", new WorkOrderInfo { Description = "Oil change", AssetID = 8 }, new long[0]);
            // UpdateWorkOrder finds the record by Id and replaces its description.
            wo.UpdateWorkOrder("W1", new WorkOrderInfo { Id = second, Description = "Oil and filter", AssetID = 8 });

            Assert.Equal("Oil and filter", wo.GetWorkOrderInfo("W1", second).Description);
            // Empty filter arrays and an empty search string return every work order of W1.
            var items = wo.GetWorkOrderItems("W1", new string[0], new string[0], new string[0], new string[0], "", 0, new string[0], new string[0], new string[0]);
            Assert.Equal(new[] { first, second }, items.Select(i => i.Id).OrderBy(i => i));
            // The AssetID given on save comes back as AssetId on the list item.
            Assert.Equal(7, items.Single(i => i.Id == first).AssetId);

            long att = wo.AddWorkOrderAttachment("W1", first, "photo.jpg", "before", new byte[] { 1, 2, 3 });
            // An attachment on the second order checks that attachments are listed per work order.
            wo.AddWorkOrderAttachment("W1", second, "other.jpg", "", new byte[] { 9 });
            Assert.Equal(new[] { "photo.jpg" }, wo.GetWorkOrderAttachments("W1", first, false).Select(a => a.FileName));
            Assert.Equal(att, wo.GetWorkOrderAttachments("W1", first, false)[0].AttachmentId);
            // Attachment data comes back as a file-name and bytes pair.
            Assert.Equal(Tuple.Create("photo.jpg", new byte[] { 1, 2, 3 }), wo.GetWorkOrderAttachmentData("W1", att));
            wo.DeleteWorkOrderAttachment("W1", att);
            Assert.Empty(wo.GetWorkOrderAttachments("W1", first, false));

            // Deleting the work order makes later reads fail with NotFound and leaves a single
            // item in the list.
            wo.DeleteWorkOrder("W1", first, "U-ADMIN");
            Refused(FleetError.NotFound, () => wo.GetWorkOrderInfo("W1", first));
            Assert.Single(wo.GetWorkOrderItems("W1", new string[0], new string[0], new string[0], new string[0], "", 0, new string[0], new string[0], new string[0]));
        }

        [Fact]
        public void JobSitesAreSavedAndDeletedAndAnUnknownSessionIsRefused()
        {
            var js = fx.Client<JobSiteProvider>();
            long north = js.SaveJobSite("J1", new JobSiteItem { Name = "North pit", City = "Leeds" }, "U-ADMIN");
            long south = js.SaveJobSite("J1", new JobSiteItem { Name = "South yard", City = "York" }, "U-ADMIN");

            Assert.Equal("Leeds", js.GetJobSiteItem("J1", north).City);
            // The search text matches the City field regardless of case.
            Assert.Equal(new[] { south }, js.GetJobSiteItems("J1", "york", true).Select(j => j.ID));
            js.DeleteJobSite("J1", north, "closed", "U-ADMIN");
            Assert.Equal(new[] { south }, js.GetJobSiteItems("J1", "", true).Select(j => j.ID));

            // An unknown session is refused with BadSession, while the null session used elsewhere
            // is accepted.
            Refused(FleetError.BadSession, () => fx.Client<JobSiteProvider>("no-such-session").GetJobSiteItems("J1", "", true));
        }

        [Fact]
        public void UsersSignInChangeTheirPasswordAndSignOut()
        {
            var users = fx.Client<UserQueryClient>();
            // Credentials go in as one "login:password" string; the returned session id is used
            // for later calls made as that user.
            var login = users.GetNewLoginSession("admin:secret", "test");
            Assert.Equal("U-ADMIN", login.User.UID);
            Assert.True(users.CanEnterSite(login.SessionID, "C1"));
            Assert.False(users.CanEnterSite(login.SessionID, "C2"));
            // A wrong password is refused with BadSession, not a separate code.
            Refused(FleetError.BadSession, () => users.GetNewLoginSession("admin:wrong", "test"));

            var signedIn = fx.Client<UserQueryClient>(login.SessionID);
            // AddNewUser gives the user a UID, which later calls use to address it.
            var added = signedIn.AddNewUser(new UserInfo { ID = "tech", Name = "Tech One", CompanyID = "C1", Active = true }, "pw1", "U-ADMIN");
            Assert.False(string.IsNullOrEmpty(added.UID));
            Assert.Equal("Tech One", signedIn.GetUserByUserID("tech").Name);
            Assert.Equal(new[] { "admin", "tech" }, signedIn.GetUsersByCustomerID("C1", "").Select(u => u.ID).OrderBy(i => i));
            signedIn.UpdateUserTimeZone(added.UID, "Eastern Standard Time");
            Assert.Equal("Eastern Standard Time", signedIn.GetUserTimeZoneByIID(added.UID));

            var tech = users.GetNewLoginSession("tech:pw1", "test");
            // ChangePassword checks the old password, and a wrong one is refused with BadCall.
            Refused(FleetError.BadCall, () => users.ChangePassword(added.UID, "bad", "pw2", tech.SessionID));
            users.ChangePassword(added.UID, "pw1", "pw2", tech.SessionID);
            Assert.Equal(added.UID, users.GetNewLoginSession("tech:pw2", "test").User.UID);

            // Deleting a user removes it and ends its open session, so tech's session is refused
            // afterwards.
            signedIn.DeleteUser(added.UID, "U-ADMIN", "left");
            Assert.Null(signedIn.GetUserByIID(added.UID));
            Refused(FleetError.BadSession, () => users.GetLoginSession(tech.SessionID));
            // Logging out ends the admin session, so the client still holding it is refused.
            users.LogoutWithSessionID(login.SessionID);
            Refused(FleetError.BadSession, () => signedIn.GetUserByIID("U-ADMIN"));
        }

        [Fact]
        public void CustomersKeepDepartmentsAndParamsAndGetNoLicence()
        {
            var cp = fx.Client<CustomerProvider>();
            // Customer details come from the fixture's Companies table; C9 is not in it, hence
            // NotFound at the end.
            Assert.Equal("Company One", cp.GetCustomerDetail("C1").Name);
            var shop = cp.AddNewDepartment("C1", new DepartmentInfo { Name = "Shop" });
            var yard = cp.AddNewDepartment("C1", new DepartmentInfo { Name = "Yard" });
            cp.UpdateDepartment("C1", new DepartmentInfo { Id = yard.Id, Name = "Yard 2" });
            Assert.Equal(new[] { "Shop", "Yard 2" }, cp.GetAllDepartments("C1").Select(d => d.Name).OrderBy(n => n));
            cp.DeleteDepartment("C1", shop.Id);
            Assert.Equal(new[] { yard.Id }, cp.GetAllDepartments("C1").Select(d => d.Id));

            cp.SetSystemParams("C1", "Units", "km");
            // Setting the same key again overwrites its value.
            cp.SetSystemParams("C1", "Units", "mi");
            Assert.Equal("mi", cp.GetSystemParams("C1").Single(p => p.Key == "Units").Value);
            cp.SaveCustomerTimeZone("C1", "UTC");
            Assert.Equal("UTC", cp.GetCustomerTimeZone("C1"));

            // The host returns no licence items.
            Assert.Empty(cp.GetLicenseInfo("C1").Items);
            Refused(FleetError.NotFound, () => cp.GetCustomerDetail("C9"));
        }

        [Fact]
        public void InspectionTemplatesAreSavedCopiedListedAndDeleted()
        {
            var ic = fx.Client<AssetInspectClient>();
            var daily = ic.UpdateTemplate("I1", new FormTemplateInfo { Name = "Daily", Emails = new[] { "a@b.c" } }, "U-ADMIN");
            ic.UpdateTemplate("I1", new FormTemplateInfo { Name = "Weekly" }, "U-ADMIN");
            Assert.Equal(new[] { "a@b.c" }, ic.GetFormTemplate("I1", daily.Id).Emails);

            // TemplateSaveAs copies a template under a new name and returns the copy's id.
            long copy = ic.TemplateSaveAs("I1", daily.Id, "Daily copy", "U-ADMIN");
            Assert.Equal("Daily copy", ic.GetFormTemplate("I1", copy).Name);
            Assert.Equal(new[] { "Daily", "Daily copy", "Weekly" }, ic.GetAssetTemplateItems("I1", "", 0, 0, 0, "U-ADMIN", 0).Select(t => t.Name).OrderBy(n => n));

            ic.DeleteTemplate("I1", daily.Id, "U-ADMIN", "old");
            Refused(FleetError.NotFound, () => ic.GetFormTemplate("I1", daily.Id));
        }

        [Fact]
        public void AlertMappingsAreSavedSearchedAndDeleted()
        {
            var ap = fx.Client<AlertProvider>();
            long low = ap.SaveAlertMapping("L1", new AlertMappingInfo { SPN = "100", Description = "Low oil pressure" });
            long hot = ap.SaveAlertMapping("L1", new AlertMappingInfo { SPN = "110", Description = "Coolant hot" });
            // The search text matches the description regardless of case.
            Assert.Equal(new[] { hot }, ap.GetAlertMappings("L1", "coolant", true).Select(m => m.Id));
            ap.AddAlertMappingSource("L1", new AlertMappingSourceInfo { Type = 1, Value = "J1939" });
            ap.AddAlertMappingSource("L1", new AlertMappingSourceInfo { Type = 2, Value = "OEM" });
            // Sources are filtered by their Type.
            Assert.Equal(new[] { "OEM" }, ap.GetAlertMappingSource("L1", 2).Select(s => s.Value));

            ap.DeleteAlertMapping("L1", low);
            Assert.Equal(new[] { hot }, ap.GetAlertMappings("L1", "", true).Select(m => m.Id));
            // "stale" is not a known session, so even a delete is refused.
            Refused(FleetError.BadSession, () => fx.Client<AlertProvider>("stale").DeleteAlertMapping("L1", hot));
        }

        [Fact]
        public void DevicesAreAddedUpdatedListedAndCommentedOn()
        {
            var dp = fx.Client<DeviceProvider>();
            // AddNewDevice returns the saved device, whose Id the update below uses.
            var gps = dp.AddNewDevice("D1", new DeviceInfo { SerialNumber = "SN-1", DeviceType = "GPS" });
            dp.AddNewDevice("D1", new DeviceInfo { SerialNumber = "SN-2", DeviceType = "Camera" });
            dp.UpdateDevice("D1", new DeviceInfo { Id = gps.Id, SerialNumber = "SN-1", DeviceType = "GPS", Notes = "checked" });
            // The filter matches the serial number, so only SN-1 is listed.
            Assert.Equal("checked", dp.GetDevices("D1", "SN-1").Single().Notes);
            Assert.Equal(2, dp.GetDevices("D1", "").Length);

            dp.SubmitDeviceComment("D1", "U-ADMIN", gps.Id, "Installed on dozer");
            Assert.Equal(new[] { "Installed on dozer" }, dp.GetDeviceComments("D1", gps.Id).Select(c => c.Comment));
            // Comments for an unknown device id come back as an empty list, not an error.
            Assert.Empty(dp.GetDeviceComments("D1", gps.Id + 1000));
        }

        [Fact]
        public void PartnersKeepTheirContactsUntilDeleted()
        {
            var bp = fx.Client<BusinessPartnerProvider>();
            // AddNewPartner returns an int id, unlike the long ids of most other records here.
            int acme = bp.AddNewPartner("P1", new BusinessPartnerInfo { Code = "AC", Name = "Acme" });
            int bolt = bp.AddNewPartner("P1", new BusinessPartnerInfo { Code = "BO", Name = "Bolt" });
            bp.AddContact("P1", acme, new ContactInfo { Name = "Ann" });
            bp.AddContact("P1", bolt, new ContactInfo { Name = "Bob" });
            Assert.Equal(new[] { "Ann" }, bp.GetContacts("P1", acme).Select(c => c.Name));
            Assert.Equal("Bolt", bp.GetPartner("P1", bolt).Name);

            // Deleting a partner removes it from lists and refuses a direct read.
            bp.DeletePartner("P1", acme);
            Assert.Equal(new[] { "Bolt" }, bp.GetPartners("P1", "").Select(p => p.Name));
            Refused(FleetError.NotFound, () => bp.GetPartner("P1", acme));
        }

        [Fact]
        public void AllValuesArgumentRecordsMembershipsAndMissingBuffersFollowGeneralRules()
        {
            // -1 is "all", not a filter; a plain argument fills the record's property ending with its name.
            var classes = fx.Client<AssetClassProvider>();
            classes.UpdateOrCreateModel(5, 0, "D6", 1, "U-ADMIN");
            classes.UpdateOrCreateModel(6, 0, "320", 2, "U-ADMIN");
            // With -1 both models are listed; with 5 only the one created with 5 as its first
            // argument.
            Assert.Equal(new[] { "320", "D6" }, classes.GetAssetModels(-1, "").Select(m => m.Name).OrderBy(n => n));
            Assert.Equal(new[] { "D6" }, classes.GetAssetModels(5, "").Select(m => m.Name));
            // The returned record's TextMessage, SenderID and MessageType are filled from the
            // plain arguments.
            var msg = fx.Client<TrackerClient>().PostChatMessage("DEV-1", "U-ADMIN", "Admin", "hello", 1);
            Assert.Equal(new object[] { "hello", "U-ADMIN", 1 }, new object[] { msg.TextMessage, msg.SenderID, msg.MessageType });
            Assert.Equal(new[] { "hello" }, fx.Client<TrackerClient>().GetChatMessages("DEV-1", "", 0).Select(m => m.TextMessage));

            // Memberships: Assign/Add add, Remove takes away, a saved object's id list (groupids) is replaced.
            var adjust = fx.Client<AssetDataAdjustClient>();
            long dozer = adjust.UpdateAssetInfo("R1", new AssetDetailInfo2 { Name = "Dozer" }, new string[0], new[] { "G1" }, "U-ADMIN");
            long loader = adjust.UpdateAssetInfo("R1", new AssetDetailInfo2 { Name = "Loader" }, new string[0], new[] { "G1", "G2" }, "U-ADMIN");
            // Saving the loader again with only G2 replaces its group list, so G1 keeps just the
            // dozer.
            adjust.UpdateAssetInfo("R1", new AssetDetailInfo2 { ID = loader, Name = "Loader" }, new string[0], new[] { "G2" }, "U-ADMIN");
            Assert.Equal(new[] { dozer }, fx.Client<AssetQueryClient>().GetAssetsByAssetGroup("R1", "G1").Select(a => a.ID));
            var curfews = fx.Client<CurfewClient>();
            string night = curfews.SaveCurfew("R1", new CurfewInfo { Title = "Night" });
            curfews.AssignAssetsToCurfew("R1", night, new[] { dozer }, "U-ADMIN");
            // A second assignment adds to the curfew instead of replacing its assets.
            curfews.AssignAssetsToCurfew("R1", night, new[] { loader }, "U-ADMIN");
            Assert.Equal(new[] { dozer, loader }, curfews.GetAssetsAssignedToCurfew("R1", night).Select(a => a.Id).OrderBy(i => i));
            curfews.RemoveAssetsFromCurfew("R1", night, new[] { dozer }, "U-ADMIN");
            Assert.Equal(new[] { loader }, curfews.GetAssetsAssignedToCurfew("R1", night).Select(a => a.Id));
            var js = fx.Client<JobSiteProvider>();
            long pit = js.SaveJobSite("R1", new JobSiteItem { Name = "Pit" }, "U-ADMIN");
            js.AddAssetsToJobSite("R1", pit, new[] { dozer }, true, "U-ADMIN");
            Assert.Equal(new[] { dozer }, js.GetAssetsCurrentInJobSite("R1", pit).Select(a => a.AssetId));
            js.RemoveAssetFromJobSite("R1", pit, dozer, "U-ADMIN");
            Assert.Empty(js.GetAssetsCurrentInJobSite("R1", pit));
            var query = fx.Client<AssetQueryClient>();
            // Saving U-R1's asset list limits that user to the loader, while the admin still sees
            // both R1 assets.
            query.SaveUserAssets("R1", "U-R1", new[] { loader });
            Assert.Equal(new[] { loader }, query.GetAssetBasicInfoByUser("R1", "", "U-R1").Select(a => a.ID));
            Assert.Equal(2, query.GetAssetBasicInfoByUser("R1", "", "U-ADMIN").Length);

            // A missing cache item is null, as ISystemUtil says; a kept one comes back.
            var util = fx.Client<SystemUtil>();
            // A key never set gives null rather than throwing.
            Assert.Null(util.GetCache("R1", "no-such-key"));
            // The item is kept, with 60 as the last argument, and read back unchanged.
            util.SetCache("R1", "k", new byte[] { 4, 2 }, 60);
            Assert.Equal(new byte[] { 4, 2 }, util.GetCache("R1", "k"));
        }
    }
}
