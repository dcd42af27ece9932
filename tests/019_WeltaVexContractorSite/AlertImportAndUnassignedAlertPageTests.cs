using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.AssetHealth;
using Fleet = Zenlanix.Fleet.Services.User;
using static Tests.WeltaVexContractorSite.Pages.PageTests;

namespace Tests.WeltaVexContractorSite.Pages
{
    // The alert mapping import's count (AlertsBasePage) and the completed date of alerts not on a work order (WorkOrderBasePage).
    [Collection("WeltaVexContractor Fleet")]
    public class AlertImportAndUnassignedAlertPageTests
    {
        const string Company = ContractorFleetFixture.Company;
        readonly FleetStub.FleetServerHost Host;
        public AlertImportAndUnassignedAlertPageTests(ContractorFleetFixture fx) { Host = fx.Host; }

        static readonly string[] Columns = { "Source", "SPN", "FMI", "Description", "Make", "Models", "AlertType" };

        // A sheet of text cells: the header row, then the rows given.
        static byte[] Sheet(params string[][] rows)
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    var wb = doc.AddWorkbookPart();
                    wb.Workbook = new Workbook(new Sheets());
                    var ws = wb.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    foreach (var (r, i) in new[] { Columns }.Concat(rows).Select((r, i) => (r, i + 1)))
                        data.AppendChild(new Row(r.Select((v, c) => new Cell { CellReference = (char)('A' + c) + i.ToString(), CellValue = new CellValue(v) })) { RowIndex = (uint)i });
                    ws.Worksheet = new Worksheet(data);
                    wb.Workbook.Sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "S" });
                }
                return ms.ToArray();
            }
        }

        // An import row whose models name none the Fleet knows saves nothing: it is not counted as imported
        // but given back with the rows that failed; a row that matches its mapping item is saved and counted.
        [Fact]
        public void AlertMappingImportCountsOnlyTheRowsSaved()
        {
            string sid = SignIn("alerts-admin", Fleet.UserTypes.Admin);
            MaintenancePageTests.Grant("alerts-admin", 200, Fleet.Permissions.Update);   // the import writes with 200 at Update
            FleetServiceClientHelper.CreateClient<AlertProvider>(Company, sid).SaveAlertMapping(Company, new AlertMappingInfo
            {
                Source = "IMPORTSRC", SPN = "100", FMI = "1", Description = "Low oil pressure",
                Items = { new AlertMappingItem { Make = -1, Models = new[] { -1 }, AlertType = "Info", CategoryId = -1 } }
            });
            byte[] xlsx = Sheet(new[] { "IMPORTSRC", "100", "1", "Low oil pressure", "(All)", "(All)", "Red" },
                                new[] { "IMPORTSRC", "100", "1", "Low oil pressure", "(All)", "No Such Model", "Red" });
            string kvs = new JArray(Columns.Select(c => new JObject { ["Key"] = c, ["Value"] = c })).ToString();
            var r = Run<MaintenancePageTests.AlertsPage>(p =>
            {
                var file = (HttpPostedFile)typeof(HttpPostedFile).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single()
                    .Invoke(new object[] { "mappings.xlsx", "application/octet-stream", new MemoryStream(xlsx), 0L, (long)xlsx.Length });
                typeof(HttpFileCollection).GetMethod("AddFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p.Request.Files, new object[] { "file", file });
                p.Load();
            }, sid, "MethodName=IMPORTALERTMAPPINGS", "ClientData", kvs, "Get", "false", "SelectedData", "");
            var result = JObject.Parse((string)JToken.Parse(r.body));   // the page answers the result's JSON as a JSON string
            Assert.Equal(1, (int)result["Count"]);
            Assert.Equal("No Such Model", (string)((JArray)result["Datas"]).Single()["ModelNames"]);
        }

        // An alert not yet on a work order has no completed date; its alert time is the Fleet's, in local time.
        [Fact]
        public void UnassignedAlertHasNoCompletedDate()
        {
            string sid = SignIn("alerts-admin", Fleet.UserTypes.Admin);
            var t = new DateTime(2026, 4, 2, 10, 30, 0, DateTimeKind.Utc);
            Host.Store.Put(new AssetAlertItem { ID = 46301, AssetID = 46300, AlertType = "Red", Description = "Low oil pressure", AlertTime = t });
            var r = Run<MaintenancePageTests.WorkOrderPage>(p => p.Load(), sid, "MethodName=GetNoneAssignedAlerts", "ClientData", "46300");
            var alert = JArray.Parse(r.body).Single();
            Assert.Equal(t.ToLocalTime(), (DateTime)alert["AlertTime"]);
            Assert.Equal(JTokenType.Null, alert["CompletedDate"].Type);
            Assert.Equal("", (string)alert["CompletedDateStr"]);
        }
    }
}
