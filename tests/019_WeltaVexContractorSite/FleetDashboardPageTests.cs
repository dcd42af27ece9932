using System;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BLObject;
using Newtonsoft.Json.Linq;
using Tests.FIC;
using Xunit;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The main page's dashboards: the FIC workspaces and charts that the Fleet lists for the site's company,
    // which its stand-in reads from the FIC database that the site's contractor database names (its ContractorDb,
    // as start-site.sh gives it); FIC joined as the site joins it, the page run in-process as PageTests runs its pages.
    [Collection("FIC site")]
    public class FleetDashboardPageTests : IDisposable
    {
        readonly FICSiteFixture Site;
        public FleetDashboardPageTests(FICSiteFixture site)
        {
            Site = site;
            Site.Fleet.FicObjects = new FleetStub.FicObjects(Site.ContractorDb);
        }
        public void Dispose() => Site.Fleet.FicObjects = null;

        // Workspaces and charts saved through FIC's handler: the public ones whose name holds the keyword are
        // listed, workspaces then charts; the private ones and the others are not.
        [Fact]
        public void MainPageListsThePublicWorkspacesAndChartsMatchingTheKeyword()
        {
            foreach (var (name, level) in new[] { ("Yard North", 1), ("yard South", 1), ("Yard Mine", 0), ("Office", 1) })
            {
                Site.Result(typeof(IFICManagement), "SaveWorkspace", new WorkspaceStructure { IID = Guid.Empty.ToString(), Creater = Guid.Empty.ToString(), WSPName = name + " workspace", Level = level }, 1L, "en-us", false);
                Site.Result(typeof(IFICManagement), "SaveChartWithTargetY", new BaseChartStructure { IID = Guid.Empty.ToString(), ChartName = name + " grid", ChartClassIID = "A570F4BD-79A9-488B-8D26-7D3871061718", Level = level }, null);
            }
            var list = JArray.Parse(Run<MaintenancePageTests.MainPage>(p => p.Load(), Site.SessionID, "MethodName=GetDashboardList", "ClientData", "[\"YARD\",\"\"]").body);
            Assert.Equal(new[] { "Yard North workspace|False", "yard South workspace|False", "Yard North grid|True", "yard South grid|True" },
                list.Select(d => (string)d["Name"] + "|" + (bool)d["IsChart"]));
        }
    }
}
