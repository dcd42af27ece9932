using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FleetStub;
using WeltaVex.Contractor;
using WeltaVex.Contractor.ExportExcel;
using WeltaVex.Contractor.Shape;
using WeltaVex.Services.Database.Contractor;
using Xunit;
using Zenlanix.Fleet.Services.Partner;
using Zenlanix.Standard;

namespace Tests.WeltaVexContractor.Fixture
{
    // The Fleet server stand-in on a free port, joined to 018 as the site joins it: FleetServiceClientHelper's
    // addresses (the appSetting FleetAssetServiceAddress, read once) and the site's database (the appSetting
    // DbConntionString, set at run time: a contractor database made by 020's creator on the SQL Server
    // stand-in, whose SYSPARAMS gives SystemParams.CompanyID). 018's caches of both start empty.
    public sealed class ContractorFleetFixture : IDisposable
    {
        /// <summary>
        /// This id is written into the database's CompanyID parameter and is the key the partner
        /// and style calls use.
        /// </summary>
        public const string Company = "C1";
        public const string PortalLoginUrl = "http://127.0.0.1/portal/Login.aspx";
        public readonly FleetServerHost Host;

        public ContractorFleetFixture()
        {
            // Port 0 lets the system choose a free port, which is released again so the Fleet host
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var s = new FleetSettings();
            s.Urls.Add("http://127.0.0.1:" + port + "/fleet/");
            s.Companies[Company] = "Company One";
            s.Companies["C2"] = "Company Two";
            s.PortalLoginUrl = PortalLoginUrl;
            // Integer division drops the last two digits, so features 210, 600 and 1100 get
            // ModuleId 200, 600 and 1100.
            foreach (var id in new[] { 210, 600, 1100 })
                s.Features.Add(new Zenlanix.Fleet.Services.User.Feature { Id = id, Name = "F" + id, ModuleId = id / 100 * 100 });
            Host = new FleetServerHost(s);
            Host.Start();
            // Running the static constructor first means the class has already done its own setup
            // of the address field, which therefore cannot later replace the value set next.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FleetServiceClientHelper).TypeHandle);
            typeof(FleetServiceClientHelper).GetField("FleetAssetServiceAddresses", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Host.Urls);
            string db = Tests.SqlServer.NewDatabase("contractor");
            var creator = new ContractorDbCreator(db);
            creator.Create();
            // The company code becomes the CompanyID parameter, which the assert at the end reads
            // back through SystemParams.
            creator.SetParams("CompanyID", Company, true);
            Tests.SqlServer.SetAppSetting("DbConntionString", db);
            // Nulls each cached connection, customer and company field and then clears the
            // parameter dictionary, so the next reads go to the database set above rather than to
            // values kept earlier in the run.
            foreach (var f in new[] { "_DataDbConnectionString", "_ficdbstr", "_Customer", "_CurrentCustomerParams", "_Company" })
                typeof(SystemParams).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((ConcurrentDictionary<string, string>)typeof(SystemParams).GetField("_Params", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // read (and kept) now, while the setting is in the configuration the page requests don't read
            Assert.Equal(Company, SystemParams.CompanyID);
        }

        public void Dispose() => Host.Dispose();
    }

    /// <summary>
    /// Classes marked with this collection name share one fixture instance and do not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("WeltaVexContractor Fleet")]
    public class ContractorFleetCollection : ICollectionFixture<ContractorFleetFixture> { }

    // Jobs of 018 that go through the Fleet server: Excel export, the host's cache, the licence check.
    [Collection("WeltaVexContractor Fleet")]
    public class ContractorFleetTests
    {
        [Fact]
        public void CustomerRecordsAreExportedAndReadBack()
        {
            var pp = FleetServiceClientHelper.CreateClient<BusinessPartnerProvider>();
            pp.AddNewPartner(ContractorFleetFixture.Company, new BusinessPartnerInfo { Code = "XP1", Name = "Acme", SalespersonName = "Ann", Address = "1 Road" });
            pp.AddNewPartner(ContractorFleetFixture.Company, new BusinessPartnerInfo { Code = "XP2", Name = "Bolt", Notes = "net 30" });

            byte[] xlsx = ExportExcelManager.ExportCustomerRecords("en-us", null, "");
            var import = new ImportFromExcel();
            // The header row is row 1, and the third column stays empty in every row below because
            // neither partner has a salesperson code.
            Assert.Equal(new[] { "Code", "Company Name", "Salesperson Code", "Salesperson Name", "Address", "Notes" }, import.LoadExcelColumnHead(xlsx, 1));
            var dt = import.LoadExcelData(xlsx, 1);
            // Only rows whose code starts with XP are compared, so partners added by other tests
            // in the shared fixture don't matter. Joining ItemArray with '|' makes an empty cell
            // visible as two adjacent separators.
            var rows = dt.Rows.Cast<DataRow>().Where(r => r[0].ToString().StartsWith("XP")).OrderBy(r => r[0]).Select(r => string.Join("|", r.ItemArray)).ToArray();
            // XP1 has no notes and XP2 has only notes, so their empty cells fall in different
            // places.
            Assert.Equal(new[] { "XP1|Acme||Ann|1 Road|", "XP2|Bolt||||net 30" }, rows);
        }

        [Fact]
        public void HostCacheKeepsBuffersAndTablesUntilRemoved()
        {
            var host = new WeltaVexHost();
            var created = new DateTime(2024, 3, 5, 8, 30, 0);
            // The last argument is the creation time, which GetCacheData hands back through its
            // ref parameter.
            host.SetCacheData("buf", new byte[] { 1, 2, 3 }, 60, false, created);
            DateTime read = DateTime.MinValue;
            Assert.Equal(new byte[] { 1, 2, 3 }, host.GetCacheData("buf", false, ref read));
            Assert.Equal(created, read);
            host.SetCacheData("buf", null, 60, false, created);   // null removes
            Assert.Null(host.GetCacheData("buf", false, ref read));

            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Hours", typeof(double));
            dt.Rows.Add("Dozer", 12.5);
            // The DBNull row checks that a missing value returns as DBNull, and the Hours check
            // below shows the column keeps its double type instead of becoming text.
            dt.Rows.Add("Loader", DBNull.Value);
            host.SetCacheDataTable("tbl", dt, 60, false, created);
            var back = host.GetCacheDataTable("tbl", false, ref read);
            Assert.Equal(typeof(double), back.Columns["Hours"].DataType);
            Assert.Equal(new object[] { "Dozer", 12.5, "Loader", DBNull.Value }, back.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            // RemoveCache is the other way to drop an entry, tried here on the table.
            host.RemoveCache("tbl");
            Assert.Null(host.GetCacheDataTable("tbl", false, ref read));
        }

        [Fact]
        public void ExportParamsAreReadOnce()
        {
            string key = ExportExcelManager.SetExprotParams("{\"a\":1}");
            // The first read returns the stored text and removes the entry.
            Assert.Equal("{\"a\":1}", ExportExcelManager.GetExportParams(key));
            // the entry is gone (the Fleet stand-in answers a missing cache key with an empty buffer, not null)
            Assert.True(string.IsNullOrEmpty(ExportExcelManager.GetExportParams(key)));
        }

        // The Fleet issues the company no licence (one with no items): the host gives FIC no licence property, and nothing licensed is on.
        [Fact]
        public void NoLicenceIsNotMadeUp()
        {
            // The licence list holds exactly one entry, and that entry has no additional
            // properties.
            Assert.Empty(new WeltaVexHost().GetLicense().Licenses.Single().AddtionalPropertes);
            Assert.False(SystemParams.HasLicense("EmailSubscribe"));
        }

        // The UI style of a user without one of his own: the company's default.
        [Fact]
        public void UserWithoutAStyleGetsTheCompanyDefault()
        {
            // Even before any company style exists, a user without one still gets a non-null
            // style.
            Assert.NotNull(SystemParams.GetUIStyle("no-style-user"));
            var sp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Styles.StyleProvider>();
            sp.SetCompanyUIStyle(ContractorFleetFixture.Company, new Zenlanix.Fleet.Services.Styles.CustUIStyle { UIStyleID = -1, UIStyleName = "Plain" });
            // Only this second style is marked IsDefault, so its colour rather than the first's is
            // what the user receives.
            sp.SetCompanyUIStyle(ContractorFleetFixture.Company, new Zenlanix.Fleet.Services.Styles.CustUIStyle { UIStyleID = -1, UIStyleName = "House", IsDefault = true, MenuBackgroundColor = "#123456" });
            Assert.Equal("#123456", SystemParams.GetUIStyle("no-style-user").MenuBackgroundColor);
        }
    }

    // Jobs of 018 that need no server: Excel import and export, shape files, connector settings, phone checks.
    public class ContractorLocalTests
    {
        /// <summary>
        /// Builds an xlsx in memory with one worksheet per name-and-rows pair, with sheet ids
        /// counting from 1 in argument order. A null cell is left out, and a value with the date:
        /// prefix is stored as a number with style 1. A plain number is stored as a value, and any
        /// other text goes into the shared string table and is referenced by its index.
        /// </summary>
        static byte[] Workbook(params (string sheet, string[][] rows)[] sheets)
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
                {
                    var wb = doc.AddWorkbookPart();
                    wb.Workbook = new Workbook(new Sheets());
                    var sst = wb.AddNewPart<SharedStringTablePart>();
                    sst.SharedStringTable = new SharedStringTable();
                    var styles = wb.AddNewPart<WorkbookStylesPart>();   // style 1: the built-in date format 14
                    styles.Stylesheet = new Stylesheet(new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()),
                        new CellFormats(new CellFormat(), new CellFormat { NumberFormatId = 14, ApplyNumberFormat = true }));
                    uint id = 1;
                    foreach (var (name, rows) in sheets)
                    {
                        var ws = wb.AddNewPart<WorksheetPart>();
                        var data = new SheetData();
                        for (int r = 0; r < rows.Length; r++)
                        {
                            var row = new Row { RowIndex = (uint)(r + 1) };
                            for (int c = 0; c < rows[r].Length; c++)
                            {
                                string v = rows[r][c];
                                if (v == null) continue;   // a gap in the row
                                // Column letters come from 'A' + c, so this helper handles at most
                                // 26 columns.
                                var cell = new Cell { CellReference = (char)('A' + c) + (r + 1).ToString() };
                                double num;
                                if (v.StartsWith("date:")) { cell.CellValue = new CellValue(v.Substring(5)); cell.StyleIndex = 1; }
                                else if (double.TryParse(v, out num)) cell.CellValue = new CellValue(v);
                                else
                                {
                                    sst.SharedStringTable.AppendChild(new SharedStringItem(new Text(v)));
                                    cell.DataType = CellValues.SharedString;
                                    // The index is the count after appending minus one, the
                                    // position of the item just added: the first string gets 0,
                                    // the second 1.
                                    cell.CellValue = new CellValue((sst.SharedStringTable.ChildElements.Count - 1).ToString());
                                }
                                row.AppendChild(cell);
                            }
                            data.AppendChild(row);
                        }
                        ws.Worksheet = new Worksheet(data);
                        wb.Workbook.Sheets.AppendChild(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = id++, Name = name });
                    }
                }
                // ToArray runs after the document is disposed, because the package is written to
                // the stream on dispose.
                return ms.ToArray();
            }
        }

        [Fact]
        public void ImportReadsEachCellUnderItsColumnAndDatesAsDates()
        {
            byte[] xlsx = Workbook(
                ("Assets", new[] { new[] { "Name", "Hours", "Since" }, new[] { "Dozer", "12.5", "date:45000" }, new[] { "Loader", null, "date:45001" } }),
                ("Other", new[] { new[] { "X" }, new[] { "1" } }));
            var import = new ImportFromExcel();
            // Row 1 gives the column names. The Loader row's missing Hours cell reads back as
            // DBNull, while present values, numbers included, come back as strings and date cells
            // as formatted dates.
            var dt = import.LoadExcelData(xlsx, 1);
            Assert.Equal("Assets", dt.TableName);
            Assert.Equal(new object[] { "Dozer", "12.5", "3/15/2023", "Loader", DBNull.Value, "3/16/2023" }, dt.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            // The overload with a sheet name reads a sheet other than the first.
            Assert.Equal("1", import.LoadExcelData(xlsx, "Other", 1).Rows[0][0]);
            Assert.Equal(new[] { "Assets", "Other" }, import.LoadAllExcelData(xlsx).Select(t => t.TableName));

            byte[] junk = Encoding.ASCII.GetBytes("not a workbook");
            // Bytes that are not a workbook give null or an empty list, not an exception.
            Assert.Null(import.LoadExcelData(junk, 1));
            Assert.Null(import.LoadExcelColumnHead(junk, 1));
            Assert.Empty(import.LoadAllExcelData(junk));
        }

        [Fact]
        public void ExportWithCaptionAndNoWidthsPutsHeadersOnRowThree()
        {
            var dt = new DataTable();
            dt.Columns.Add("Asset");
            dt.Columns.Add("Count", typeof(int));
            dt.Rows.Add("Dozer", 3);
            dt.Rows.Add("Loader", 7);
            // With a caption and null widths, the caption sits on row 1, so reading with header
            // row 1 yields only the caption, and the column headers are found by reading from row
            // 3.
            byte[] xlsx = new ExportToExcel().CreateExcel(dt, "Fleet", null);
            var import = new ImportFromExcel();
            Assert.Equal(new[] { "Fleet" }, import.LoadExcelColumnHead(xlsx, 1));
            var back = import.LoadExcelData(xlsx, "Sheet1", 3);
            Assert.Equal(new[] { "Asset", "Count" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The int column's values come back as text.
            Assert.Equal(new object[] { "Dozer", "3", "Loader", "7" }, back.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        /// <summary>
        /// Writes a shapefile main file: a 100-byte header followed by each record. The header
        /// holds the file code and length in big-endian, then the version and shape type in
        /// little-endian, then eight bound doubles. Each record carries a big-endian record number
        /// and its content length in 16-bit words.
        /// </summary>
        static byte[] ShapeFile(int type, params byte[][] records)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[] { 0, 0, 0x27, 0x0a }); w.Write(new byte[20]); w.Write(0);   // file code 9994, unused, length
            w.Write(1000); w.Write(type);
            foreach (var d in new double[] { -100, 40, -99, 41, 0, 0, 0, 0 }) w.Write(d);
            for (int i = 0; i < records.Length; i++)
            {
                // Both header fields carry their value in the last byte only, which keeps
                // big-endian order but limits this helper to 255 records and contents under 512
                // bytes.
                w.Write(new byte[] { 0, 0, 0, (byte)(i + 1) }); w.Write(new byte[] { 0, 0, 0, (byte)(records[i].Length / 2) });
                w.Write(records[i]);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Builds one record's content: the little-endian shape type, then whatever body writes.
        /// </summary>
        static byte[] Rec(int type, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(type);
            body(w);
            return ms.ToArray();
        }

        [Fact]
        public void ShapeFilesAreParsedIntoPointsAndPolygonRings()
        {
            var shape = new Shape();
            // Two point records each give one point, yet they end up in a single entry of
            // shape.Points, as the Single assert below shows.
            ShapeFileParser.ParseFromShapeFile(ShapeFile(1, Rec(1, w => { w.Write(-100.5); w.Write(40.25); }), Rec(1, w => { w.Write(-99.5); w.Write(40.75); })), shape);
            // a polygon with an outer ring of 4 points and a hole of 3, with Z values to skip
            var xy = new double[] { -100, 40, -99, 40, -99, 41, -100, 40, -99.8, 40.2, -99.5, 40.2, -99.8, 40.2 };
            // Type 15 is a PolygonZ: a bounding box, part count 2, point count 7, part starts 0
            // and 4, the seven XY pairs, then the Z and M blocks, each a min/max pair plus one
            // value per point.
            ShapeFileParser.ParseFromShapeFile(ShapeFile(15, Rec(15, w =>
            {
                foreach (var d in new double[] { -100, 40, -99, 41 }) w.Write(d);
                w.Write(2); w.Write(7); w.Write(0); w.Write(4);
                foreach (var d in xy) w.Write(d);
                for (int i = 0; i < 2 + 7; i++) w.Write(5.0);   // Z range and values
                for (int i = 0; i < 2 + 7; i++) w.Write(0.0);   // M range and values
            })), shape);

            Assert.Equal(new[] { -100.5, 40.25, -99.5, 40.75 }, shape.Points.Single().Points.SelectMany(p => new[] { p.Longitude, p.Latitude }));
            var poly = shape.Polygons.Single();
            Assert.Equal(new[] { 4, 3 }, poly.Rings.Select(r => r.Points.Count));
            Assert.Equal(xy, poly.Rings.SelectMany(r => r.Points).SelectMany(p => new[] { p.Longitude, p.Latitude }));
            // 41 is the largest Y in both the record's box and its points.
            Assert.Equal(41, poly.BottomRight.Latitude);

            var simple = new SimpleShape();
            simple.FromShapeObj(shape);
            // The counts 2, 0, 2 match the two points and the polygon's two rings, which
            // SimpleShape holds as separate entries.
            Assert.Equal(new[] { 2, 0, 2 }, new[] { simple.Points.Count, simple.Polylines.Count, simple.Polygons.Count });
        }

        [Fact]
        public void KmlAndKmzShapesAreParsed()
        {
            // One placemark each of point, line and polygon; the point carries a third coordinate
            // as well.
            string kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document>"
                + "<Placemark><Point><coordinates>-100.5,40.25,0</coordinates></Point></Placemark>"
                + "<Placemark><LineString><coordinates>-100,40 -99,41 -98,42</coordinates></LineString></Placemark>"
                + "<Placemark><Polygon><outerBoundaryIs><LinearRing><coordinates>-100,40 -99,40 -99,41 -100,40</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>"
                + "</Document></kml>";
            var shape = new Shape();
            ShapeFileParser.ParseFromKMLFile(Encoding.UTF8.GetBytes(kml), shape);
            // Unlike the shapefile points, the single KML point forms its own entry holding one
            // point.
            Assert.Equal(new[] { 1, 3, 4 }, new[] { shape.Points.Single().Points.Count, shape.Polylines.Single().Parts.Single().Points.Count, shape.Polygons.Single().Rings.Single().Points.Count });
            Assert.Equal(-99, shape.Polylines[0].Parts[0].Points[1].Longitude);

            using (var ms = new MemoryStream())
            {
                // leaveOpen true keeps ms readable after the archive is disposed. Disposing the
                // archive first writes the zip's directory, so ms.ToArray holds a complete
                // archive.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var sw = new StreamWriter(zip.CreateEntry("doc.kml").Open()))
                    sw.Write(kml);
                var fromKmz = new Shape();
                ShapeFileParser.ParseFromKMZFile(ms.ToArray(), fromKmz);
                // Read through the KMZ route, the zipped kml yields the same one of each kind.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { fromKmz.Points.Count, fromKmz.Polylines.Count, fromKmz.Polygons.Count });
            }
        }

        [Fact]
        public void ConnectorSettingsRoundTripThroughXml()
        {
            // The second connector uses different capitalisation and puts the token before the
            // server. It still reads back as srv2 with tok2, so element names match regardless of
            // case and order within a connector.
            var kvs = ConnectorHelper.FromXML("<root><Connectors><Connector><Server>https://conn.example/</Server><Token>tok1</Token></Connector>"
                + "<Connector><TOKEN>tok2</TOKEN><server>srv2</server></Connector></Connectors></root>");
            var back = ConnectorHelper.FromXML(ConnectorHelper.ToXml(kvs).OuterXml);
            Assert.Equal(new[] { "https://conn.example/", "tok1", "srv2", "tok2" }, back.SelectMany(k => new[] { k.Key, k.Value }));
            Assert.Empty(ConnectorHelper.FromXML(null));
            Assert.Empty(ConnectorHelper.FromXML("<root><Other/><Connectors/></root>"));   // only a first child Connectors counts
        }

        [Theory]
        [InlineData("+1 555 0100", "5550101")]
        [InlineData("5550100", "555-01x1")]
        [InlineData(" ( ) - ", "5550101")]
        public void SmsToOrFromAnInvalidNumberIsRefusedBeforeSending(string from, string to)
        {
            var e = Assert.Throws<Exception>(() => new WeltaVexHost().SendSMS("src", "1", from, to, "hi", "me"));
            Assert.StartsWith("Invalid phone number: ", e.Message);
        }

        [Fact]
        public void TimeZonesAreListedByOffsetWithSignedHours()
        {
            var zones = SystemParams.GetTimeZones();
            // Tag1 holds each zone's offset in minutes, parsed here so the ordering can be checked
            // numerically.
            var minutes = zones.Select(z => double.Parse(z.Tag1)).ToArray();
            Assert.Equal(minutes.OrderBy(m => m), minutes);
            foreach (var z in zones)
                Assert.Matches(@"^[+-]\d\d:\d\d$", z.Value);
        }
    }
}
