/*
 * Tests saving and loading internal data sources with two lookup values against the shared FIC
 * site fixture. One test saves through PluginManager directly, reloads a structure that comes back
 * without its lookup values and saves it again with a new description, then checks the stored
 * values survive. The other goes through Site.Result, which calls a service method by interface
 * type and name, and checks the lookup values come back with the structure.
 */
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using Tests.FIC;
using Xunit;

namespace Tests.FIModels
{
    [Collection("FIC site")]
    public class PluginManagerTests
    {
        private readonly FICSiteFixture Site;
        public PluginManagerTests(FICSiteFixture site) { Site = site; }

        // An internal data source saved with two lookup values, loaded again (no lookup values with it)
        // and saved with a new description, keeps its two values.
        [Fact]
        public void SavePluginStructure_UpdateWithoutLookupValues_KeepsStoredValues()
        {
            var mgr = new PluginManager();
            var entity = new PluginStructure
            {
                PluginName = "Regions", IsInnerDataSource = (int)DataSourceType.DataContainer,
                DataImport = new PluginDataImport { ValueField = "ID", DisplayField = "Description" },
                LookDatas = new[] { new LookupData { ID = "1", Description = "North", SortOrder = 0 }, new LookupData { ID = "2", Description = "South", SortOrder = 1 } }
            };
            // entity.IID is read after this save to load the structure again.
            mgr.SavePluginStructure(entity, Site.UserIID);

            PluginStructure loaded = mgr.GetPluginStructure(entity.IID);
            // The manager returns the structure without LookDatas, so the next save passes a
            // structure that has none.
            Assert.Null(loaded.LookDatas);
            loaded.Description = "Sales regions";
            mgr.SavePluginStructure(loaded, Site.UserIID);

            Assert.Equal("Sales regions", mgr.GetPluginStructure(entity.IID).Description);
            // GetPluginData gives a table whose Description column holds the lookup texts in the
            // order saved.
            Assert.Equal(new[] { "North", "South" }, mgr.GetPluginData(entity.IID).Rows.Cast<System.Data.DataRow>().Select(r => r["Description"].ToString()).ToArray());
        }

        // An internal data source saved through FIC's service opens again with its two lookup values.
        [Fact]
        public void GetPluginStructure_InternalSource_ReturnsLookupValues()
        {
            var entity = new PluginStructure
            {
                IID = System.Guid.NewGuid().ToString(), PluginName = "Service regions", IsInnerDataSource = (int)DataSourceType.DataContainer,
                DataImport = new PluginDataImport { ValueField = "ID", DisplayField = "Description" },
                LookDatas = new[] { new LookupData { ID = "1", Description = "North", SortOrder = 0 }, new LookupData { ID = "2", Description = "South", SortOrder = 1 } }
            };
            // The ID is set before the save, so the same ID loads the structure back.
            Site.Result(typeof(FI.FIC.IFICManagement), "SavePluginStructure", entity);

            var loaded = (PluginStructure)Site.Result(typeof(FI.FIC.IFICManagement), "GetPluginStructure", entity.IID);
            // Each value is checked as ID:Description, in the order saved.
            Assert.Equal(new[] { "1:North", "2:South" }, loaded.LookDatas.Select(l => l.ID + ":" + l.Description).ToArray());
        }
    }
}
