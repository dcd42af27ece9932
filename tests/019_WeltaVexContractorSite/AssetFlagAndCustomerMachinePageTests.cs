/*
 * Checks that the asset and customer pages, run in-process through PageTests.Run under a signed-in
 * session, keep to the user's rights and asset scope. Each test creates its own assets at the
 * Fleet with AssetDataAdjustClient and signs in a Normal user. It then calls a page method with a
 * JSON array as ClientData and reads the effect back through Fleet clients, not only from the
 * page's answer. Grant adds a permission between calls, so a refused call has to run before its
 * grant.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Partner;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.MaintenancePageTests;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The rights and the asset scope of the asset and customer pages, run in-process as PageTests runs its pages.
    [Collection("WeltaVexContractor Fleet")]
    public class AssetFlagAndCustomerMachinePageTests
    {
        public AssetFlagAndCustomerMachinePageTests(ContractorFleetFixture fx) { }

        const string Company = ContractorFleetFixture.Company;

        // An asset's flag (Hide) is changed only by a user with the right to edit asset information, as saving the asset is.
        [Fact]
        public void AssetFlagIsChangedOnlyWithTheEditAssetRight()
        {
            var assets = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>();
            long id = assets.UpdateAssetInfo(Company, new AssetDetailInfo2 { Name = "hideflag loader", VIN = "HIDEFLAG-L" }, new string[0], new string[0], "");
            string sid = SignIn("hideflag-asset", Fleet.UserTypes.Normal);
            // The ClientData array holds an empty first entry, the asset id as text, the property
            // name "Hide" and the value "true"; the page answers with the JSON string "OK" or
            // "Failed".
            Func<string> hide = () => Run<AssetsPage>(p => p.Load(), sid, "MethodName=CHANGEASSETPROPERTY", "ClientData", JsonConvert.SerializeObject(new[] { "", id.ToString(), "Hide", "true" })).body;
            // The flag is read from the Fleet itself, so the test sees whether the page saved it
            // and not only what it answered.
            Func<bool> hidden = () => FleetServiceClientHelper.CreateClient<AssetQueryClient>().GetAssetBasicInfoByID(Company, id).Hide;

            Assert.Equal("\"Failed\"", hide());
            Assert.False(hidden());
            // Grant gives CanEditAssetInformation under 600, and the same hide call then goes
            // through.
            Grant("hideflag-asset", 600, Fleet.Permissions.CanEditAssetInformation);
            Assert.Equal("\"OK\"", hide());
            Assert.True(hidden());
        }

        // A user who sees only his own assets assigns and removes only those for a customer; the others stay as they were.
        [Fact]
        public void CustomerMachinesAreAssignedAndRemovedOnlyAmongTheUsersAssets()
        {
            var assets = FleetServiceClientHelper.CreateClient<AssetDataAdjustClient>();
            // Each name also serves as its VIN, so the two assets are distinct; ids[0] becomes the
            // user's, ids[1] stays outside his scope.
            var ids = new[] { "custscope mine", "custscope other" }.Select(n => assets.UpdateAssetInfo(Company, new AssetDetailInfo2 { Name = n, VIN = n }, new string[0], new string[0], "")).ToArray();
            string sid = SignIn("custscope-cust", Fleet.UserTypes.Normal);
            string uid = FleetServiceClientHelper.CreateClient<Fleet.UserQueryClient>().GetUserByUserID("custscope-cust").UID;
            assets.AssignAssetsToUser(Company, uid, new[] { ids[0] });
            var partners = FleetServiceClientHelper.CreateClient<BusinessPartnerProvider>();
            int partner = partners.AddNewPartner(Company, new BusinessPartnerInfo { Name = "custscope Acme" });
            // The second entry is the ids array serialized once more, so it reaches the page as a
            // JSON string inside the outer array; both assets are named in every call.
            Func<string, string> cust = m => Run<CustomerPage>(p => p.Load(), sid, "MethodName=" + m, "ClientData", JsonConvert.SerializeObject(new[] { partner.ToString(), JsonConvert.SerializeObject(ids) })).body;
            // Sorted, so the comparison does not depend on the order the Fleet returns the
            // machines in.
            Func<long[]> assigned = () => partners.GetAssignedMachines(Company, partner).Select(m => m.Id).OrderBy(i => i).ToArray();

            Assert.Equal("\"OK\"", cust("AssignMachines"));
            Assert.Equal(new[] { ids[0] }, assigned());
            // ids[1] is assigned directly at the Fleet, past the page, so the removal below can
            // show that it is left alone.
            partners.AssignMachines(Company, partner, new[] { ids[1] });
            Assert.Equal("\"OK\"", cust("RemoveAssignedMachines"));
            Assert.Equal(new[] { ids[1] }, assigned());
        }
    }
}
