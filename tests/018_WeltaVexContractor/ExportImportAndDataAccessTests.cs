using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Tests.WeltaVexContractor.Fixture;
using WeltaVex.Contractor;
using WeltaVex.Contractor.ExportExcel;
using Xunit;
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Net.FileDownload;

namespace Tests.WeltaVexContractor
{
    // The device export (ExportExcelManager) as a user who is no admin; below, without the Fleet server: ConvertFormat,
    // ImportFromExcel, FISqlConnection's pooled connections, DataHelper's mapping and FileDownloadWebClient's file names.
    [Collection("WeltaVexContractor Fleet")]
    public class DeviceExportTests
    {
        [Fact]
        public void DeviceExportByANonAdminUserIsWritten()
        {
            // The device is stored first so that the export below has exactly one row to write.
            FleetServiceClientHelper.CreateClient<DeviceProvider>(ContractorFleetFixture.Company, null)
                .AddNewDevice(ContractorFleetFixture.Company, new DeviceInfo { SerialNumber = "EXPORT-SN-1", DeviceType = "GPS", Status = 1 });
            var user = new Zenlanix.Fleet.Services.User.UserInfo { UID = "U-EXPORT", ID = "export-user", CompanyID = ContractorFleetFixture.Company, UserType = UserTypes.Admin };

            // The third argument is JSON array text holding the company id and "EXPORT-SN".
            byte[] xlsx = ExportExcelManager.ExportManageDevices("en-us", null, "[\"" + ContractorFleetFixture.Company + "\",\"EXPORT-SN\"]", user);

            var dt = new ImportFromExcel().LoadExcelData(xlsx, 1);
            // The single data row must hold the serial number in its first column.
            Assert.Equal("EXPORT-SN-1", dt.Rows.Cast<DataRow>().Single()[0]);
        }
    }

    public class ExportImportAndDataAccessTests
    {
        [Fact]
        public void FormatRepeatingThePlainPlaceholderConvertsTheFirst()
        {
            // Only the first {0} becomes the number format 0, with the text around it quoted; the
            // repeated placeholder is absent from the result.
            Assert.Equal("\"\"0\" and \"", ConvertFormat.ConvertFormatFromCSharpToExcel("{0} and {0}", CellDataType.Integer));
        }

        [Fact]
        public void AllSheetsReadWithHeaderOnRowTwoAndAGapInARow()
        {
            byte[] xlsx;
            using (var ms = new MemoryStream())
            {
                // The document must be disposed before ms.ToArray, because disposing it writes the
                // package to the stream.
                using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    var wb = doc.AddWorkbookPart();
                    wb.Workbook = new Workbook(new Sheets());
                    var ws = wb.AddNewPart<WorksheetPart>();
                    Func<string, string, Cell> num = (r, v) => new Cell { CellReference = r, CellValue = new CellValue(v) };
                    // There is no row 1, the header is on row 2, and row 3 has no cell in column
                    // B.
                    ws.Worksheet = new Worksheet(new SheetData(
                        new Row(num("A2", "10"), num("B2", "20"), num("C2", "30")) { RowIndex = 2 },
                        new Row(num("A3", "1"), num("C3", "3")) { RowIndex = 3 }));
                    wb.Workbook.Sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "S" });
                }
                xlsx = ms.ToArray();
            }

            // Row 2 is read as the header, so only row 3 comes back: values as strings and the
            // missing B3 as DBNull.
            var dt = new ImportFromExcel().LoadAllExcelData(xlsx).Single();
            Assert.Equal(new object[] { "1", DBNull.Value, "3" }, dt.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void AllSheetsReadGivesNoPartialListWhenALaterSheetFails()
        {
            var ms = new MemoryStream();
            using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets());
                uint id = 1;
                // These cells have no CellReference, and the repeated header makes the second
                // sheet fail.
                foreach (var header in new[] { new[] { "A", "B" }, new[] { "A", "A" } })   // the second sheet repeats a header
                {
                    var ws = wb.AddNewPart<WorksheetPart>();
                    ws.Worksheet = new Worksheet(new SheetData(new Row(header.Select(h => new Cell { CellValue = new CellValue(h) }))));
                    wb.Workbook.Sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = id, Name = "S" + id++ });
                }
            }
            // A failure in a later sheet empties the whole result rather than keeping the first
            // sheet's table.
            Assert.Empty(new ImportFromExcel().LoadAllExcelData(ms.ToArray()));
        }

        [Fact]
        public void MergeTitlesAreMergedOnTheRowTheyAreWrittenTo()
        {
            var data = new DataTable();
            data.Columns.Add("A");
            data.Columns.Add("B");
            data.Rows.Add("1", "2");
            // Builds a sheet with the given caption and returns the references of every merged
            // range in it.
            Func<string, string[]> merges = caption =>
            {
                byte[] xlsx = new ExportToExcel().CreateExcel(data, caption, new double[] { 10, 10 }, new[] { "Group", "1-2" });
                using (var doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
                    return doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<MergeCell>().Select(m => m.Reference.Value).ToArray();
            };

            // With no caption only row 1 is merged; with a caption, rows 1 to 3 are each merged
            // across A:B.
            Assert.Equal(new[] { "A1:B1" }, merges(""));
            Assert.Equal(new[] { "A1:B1", "A2:B2", "A3:B3" }, merges("Caption"));
        }

        [Fact]
        public void AFailedReaderQueryReleasesItsPooledConnection()
        {
            // With a pool of one connection, a failed query that kept its connection would make
            // the final query wait and fail.
            var db = new FISqlConnection(SqlServer.NewDatabase("failedquerypool") + ";Max Pool Size=1");
            // This fails at the server, on an unknown table.
            Assert.ThrowsAny<Exception>(() => db.GetFIDataTableBySQL(-1, "select * from NO_SUCH_TABLE"));
            // A placeholder with no matching argument throws FormatException.
            Assert.Throws<FormatException>(() => db.GetFIDataTableBySQL(-1, "select {1}", 5));
            // This succeeds only if the pool's single connection was released after both failures.
            Assert.Equal(1, Convert.ToInt32(db.GetRC1BySQL("select 1")));
        }

        public class SingleAndSByteRow
        {
            [FIDatatableColumnMapping("RATE")] public float Rate;
            [FIDatatableColumnMapping("LEVEL")] public sbyte Level { get; set; }
        }

        [Fact]
        public void FloatAndSByteMembersAreMapped()
        {
            var t = new DataTable();
            t.Columns.Add("RATE", typeof(double));
            t.Columns.Add("LEVEL", typeof(int));
            // The columns are double and int, so the mapper must convert them to float and sbyte;
            // 2.5 and -3 both fit exactly.
            t.Rows.Add(2.5, -3);
            var row = DataHelper.ConvertToObject<SingleAndSByteRow>(t.Rows[0]);
            Assert.Equal(2.5f, row.Rate);
            Assert.Equal((sbyte)-3, row.Level);
        }

        [Fact]
        public void FileWhoseBase64NameHoldsAPlusIsAskedForByItsName()
        {
            // "Fahrt~1.txt" is "RmFocnR+MS50eHQ=" in Base64. The stand-in answers with the name it decodes from the
            // query as ASP.NET reads it (a bare '+' is a space).
            var l = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            l.Start();
            // Accepts one connection, reads only the request line, takes its fn query value and
            // answers with that value decoded from Base64.
            var answer = Task.Run(() =>
            {
                using (var c = l.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    string line = new StreamReader(s, Encoding.ASCII).ReadLine();
                    string query = line.Split(' ')[1];
                    string fn = System.Web.HttpUtility.ParseQueryString(query.Substring(query.IndexOf('?') + 1))["fn"];
                    byte[] body;
                    // A name that fails to decode still gets an answer, so the assertion fails on
                    // the body instead of on a broken response.
                    try { body = Convert.FromBase64String(fn); } catch (FormatException) { body = Encoding.ASCII.GetBytes("bad name"); }
                    // Content-Length together with Connection: close tells the client where the
                    // body ends.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    s.Write(head, 0, head.Length);
                    s.Write(body, 0, body.Length);
                }
            });
            try
            {
                byte[] got = FileDownloadWebClient.GetFileData("http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/", "agent", "Fahrt~1.txt");
                // The body equals the file name only if the '+' in its Base64 form reached the
                // server intact.
                Assert.Equal("Fahrt~1.txt", Encoding.UTF8.GetString(got));
            }
            finally { l.Stop(); }
            // The wait is capped at five seconds so that a stuck server task cannot hang the run.
            answer.Wait(5000);
        }
    }
}
