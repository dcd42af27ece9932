/*
 * Tests the site's user management: adding and reading users and contacts, updating and
 * deactivating them, and naming contact types. It also checks that user levels map correctly to
 * and from the Fleet service. NewUser builds the shared input, and AddUser returns the internal ID
 * that GetUserByIID reads back. GetUserByID instead looks up by login ID. Levels are checked both
 * ways: site levels saved through UserManagement, and a level written directly with the Fleet user
 * client.
 */
using System.Linq;
using WeltaVex.Contractor.Users;
using Xunit;

namespace Tests.WeltaVexContractor.Management
{
    [Collection("WeltaVexContractor Fleet")]
    public class UsersTests
    {
        public UsersTests(Tests.WeltaVexContractor.Fixture.ContractorFleetFixture fx) { SiteUsers.Join(fx); }

        /// <summary>
        /// Each user built here is an active driver with a fixed mobile number and a FOB made from
        /// its ID; isuser false makes it a contact.
        /// </summary>
        static UserInfo NewUser(string id, UserTypes type, bool isuser = true) =>
            new UserInfo { ID = id, DisplayName = "Name " + id, UserType = type, IsUser = isuser, Active = true, ContactType = ContactTypes.Driver, Mobile = "5551234", FOB = "F-" + id };

        [Fact]
        public void UsersAndContactsAreAddedReadChangedAndListed()
        {
            // AddUser returns the internal ID, which is distinct from the login ID tech1.
            string iid = UserManagement.AddUser(NewUser("tech1", UserTypes.Common), "pw", SiteUsers.Admin, null, "127.0.0.1", null);
            var read = UserManagement.GetUserByIID(iid);
            Assert.Equal(new object[] { "tech1", "Name tech1", UserTypes.Common, ContactTypes.Driver, true }, new object[] { read.ID, read.DisplayName, read.UserType, read.ContactType, read.Active });

            read.DisplayName = "Tech One";
            read.UserType = UserTypes.Admin;
            read.ManagerIID = SiteUsers.Admin;
            // One update changes the name, the level and the manager together, and the record read
            // back by login ID keeps the same IID.
            UserManagement.UpdateUserInfo(read, SiteUsers.Admin, null, "127.0.0.1", null);
            var changed = UserManagement.GetUserByID("tech1");
            Assert.Equal(new object[] { iid, "Tech One", UserTypes.Admin }, new object[] { changed.IID, changed.DisplayName, changed.UserType });
            // The manager set through ManagerIID comes back as the only entry in Managers.
            Assert.Equal(SiteUsers.Admin, Assert.Single(changed.Managers).IID);

            // A contact: no user, so no user level (Software) and the generic contact type.
            var contact = NewUser("contact1", UserTypes.Software, false);
            contact.ContactType = ContactTypes.Standard;
            string cid = UserManagement.AddUser(contact, "pw", SiteUsers.Admin, null, "127.0.0.1", null);
            var c = UserManagement.GetUserByIID(cid);
            // Saved as Standard, the contact reads back as Other with the name "Other", while its
            // Software level is kept.
            Assert.Equal(new object[] { false, UserTypes.Software, ContactTypes.Other, "Other" }, new object[] { c.IsUser, c.UserType, c.ContactType, c.ContactTypeName });

            read.Active = false;
            UserManagement.UpdateUserInfo(read, SiteUsers.Admin, null, "127.0.0.1", null);
            // tech1 was just deactivated, while the contact is still active, so contacts are
            // included in the active list.
            var active = UserManagement.GetActiveUsers(null).Select(u => u.ID).ToArray();
            Assert.Contains("contact1", active);
            Assert.DoesNotContain("tech1", active);
        }

        // The Fleet service numbers its levels otherwise (Normal 1 .. Admin 10, SuperAdmin 20); each site
        // level, and the names the pages give them, comes back as it was saved.
        [Theory]
        [InlineData(UserTypes.Readonly)]
        [InlineData(UserTypes.Dispatcher)]
        [InlineData(UserTypes.CompanyAdministrator)]
        [InlineData(UserTypes.SystemAdministrator)]
        public void UserLevelsKeepTheirMeaningThroughTheFleetService(UserTypes type)
        {
            // Each case gets its own login, lvl plus the level's number, so the theory cases do
            // not collide on one ID.
            string iid = UserManagement.AddUser(NewUser("lvl" + (int)type, type), "pw", SiteUsers.Admin, null, "127.0.0.1", null);
            Assert.Equal(type, UserManagement.GetUserByIID(iid).UserType);
        }

        [Fact]
        public void FleetLevelsMapToSiteLevels()
        {
            // The signed-in admin of the stand-in is a Fleet Admin (10): the site's Admin.
            Assert.Equal(UserTypes.Admin, UserManagement.GetUserByIID(SiteUsers.Admin).UserType);
            // A Fleet installer (2) is an ordinary user, not the site's Admin (also 2).
            var fleet = SiteUsers.Client<Zenlanix.Fleet.Services.User.UserQueryClient>();
            // The installer is added through the Fleet client, so its level is the Fleet's Install
            // and no site level is involved on save.
            var inst = fleet.AddNewUser(new Zenlanix.Fleet.Services.User.UserInfo { ID = "installer", Name = "Inst", CompanyID = SiteUsers.Company, Active = true, IsUser = true, UserType = Zenlanix.Fleet.Services.User.UserTypes.Install }, "pw", SiteUsers.Admin);
            // The UID that the Fleet returns is the IID under which the site reads the user.
            Assert.Equal(UserTypes.Common, UserManagement.GetUserByIID(inst.UID).UserType);
        }

        [Theory]
        [InlineData(ContactTypes.Foreman, "Foreman")]
        [InlineData(ContactTypes.Advisor, "Advisor")]
        [InlineData(ContactTypes.TechnicianUnion, "Other")]
        public void ContactTypeNamesStopAtOther(ContactTypes type, string name)
        {
            // Foreman and Advisor keep their own names, while TechnicianUnion is named Other.
            Assert.Equal(name, new UserInfo { ContactType = type }.ContactTypeName);
        }
    }
}
