/*
 * Tests the FIC service entry points with a FakeFICHost installed as the host. Each request is a
 * NetRequestObject written as unformatted XML bytes, then sent one of two ways. It is either
 * passed straight to ServiceProcessor.ProcessRequest, or deflated and run through
 * FICServiceHandler over an in-memory HttpWorkerRequest. Either way the reply is read back into a
 * NetResponseObject, so tests can check ErrorCode, ErrorMessage, ErrorDetail and Result. Each test
 * installs its own host first, because FICHostEnvironment holds one host that every later call
 * uses.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using Tests.FIFIC;
using Xunit;
using Zenlanix.ServiceModel;

namespace Tests.FIC
{
    /// <summary>
    /// The FIC service entry: the deflate framing of FICServiceHandler and the service and method
    /// dispatch of ServiceProcessor, with the error object of a failing call.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Builds a new FakeFICHost, makes it the current host and returns it so a test can read
        /// its Logs. Calling this at the start of each test means no test sees a host or log
        /// entries left over by another.
        /// </summary>
        private static FakeFICHost SetHost()
        {
            var host = new FakeFICHost();
            FICHostEnvironment.SetHost(host);
            return host;
        }

        /// <summary>
        /// Disables formatting, so the bytes carry no added whitespace. The same bytes are sent raw
        /// to the processor and deflated by CallHandler.
        /// </summary>
        internal static byte[] ToXmlBytes(DataTransferObject2 dto)
        {
            using (var ms = new MemoryStream())
            {
                dto.ToXml().Save(ms, SaveOptions.DisableFormatting);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The args go into Parameters in the order given. Every request is marked as coming from
        /// the desktop client type.
        /// </summary>
        private static NetRequestObject Request(string service, string method, params object[] args)
        {
            return new NetRequestObject { ServiceType = service, MethodName = method, Parameters = args, ClientType = ClientTypes.Foresight_Desktop_Client };
        }

        private static NetResponseObject Call(NetRequestObject request)
        {
            // The machine name, address and agent are fixed strings. The processor's reply is
            // plain XML and is loaded without inflating, unlike the handler's deflated reply.
            byte[] reply = new ServiceProcessor().ProcessRequest("pc1", "10.0.0.1", "agent", ToXmlBytes(request));
            var response = new NetResponseObject();
            response.FillFromXml(XDocument.Load(new MemoryStream(reply)));
            return response;
        }

        /// <summary>
        /// Code 9 is expected for a service type that does not resolve and 10 for a method not
        /// found. The "testconnection" case shows the lookup is case-sensitive. The "ToString" case
        /// shows that a method inherited from object is refused because it is not on the interface.
        /// </summary>
        [Theory]
        [InlineData("No.Such.IService", "TestConnection", 9u)]
        [InlineData(null, "NoSuchMethod", 10u)]
        [InlineData(null, "testconnection", 10u)]
        [InlineData(null, "ToString", 10u)]
        public void Processor_RefusesUnknownServicesAndMethodsOffTheInterface(string service, string method, uint code)
        {
            SetHost();
            NetResponseObject response = Call(Request(service ?? typeof(IFICSystem).FullName, method));
            Assert.Equal(code, response.ErrorCode);
            // For code 9 the message must name the missing service; for code 10 it must name the
            // method.
            Assert.Contains(code == 9u ? "No.Such.IService" : method, response.ErrorMessage);
            Assert.Null(response.Result);
        }

        [Fact]
        public void Processor_ReturnsTheFIErrorOfAFailingCallAndLogsIt()
        {
            FakeFICHost host = SetHost();
            // The second parameter of PurgePackageObjects is null, which makes the call fail
            // inside the service. That failure is returned as the error object below rather than
            // as a transport fault.
            NetResponseObject response = Call(Request(typeof(IFICManagement).FullName, "PurgePackageObjects", "pkg-1", null));
            Assert.Equal(0x6502781Cu, response.ErrorCode);
            Assert.Equal("parameter can not be null.", response.ErrorMessage);
            Assert.False(string.IsNullOrEmpty(response.ErrorDetail));
            // Shows the failure is also written to the host log, at Error level.
            Assert.Contains(host.Logs, l => l.StartsWith("Error|"));
        }

        // A user the host does not know may not save a level 1 object.
        [Fact]
        public void CanSave_UnknownUserAtLevel1_IsRefused()
        {
            SetHost();
            // The random GUID is not among the fake host's users, so CanSave returns false for a
            // level 1 object.
            Assert.False(FI.FIC.Models.UserManager.CanSave(Guid.NewGuid().ToString(), 1, "creator"));
        }

        /// <summary>
        /// The request as FICServiceHandler reads it (deflated XML) and its deflated XML answer.
        /// </summary>
        internal static NetResponseObject CallHandler(NetRequestObject request)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so ms survives disposing the DeflateStream. Disposing writes
                // the final deflate block, which is why ToArray is taken only after this using
                // ends.
                using (var zip = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    byte[] xml = ToXmlBytes(request);
                    zip.Write(xml, 0, xml.Length);
                }
                body = ms.ToArray();
            }
            var worker = new TestWorkerRequest(body);
            var done = new ManualResetEvent(false);
            // The handler is asynchronous: the completion callback sets the event. The 30-second
            // wait makes a stuck request fail the test instead of hanging it.
            new FICServiceHandler().BeginProcessRequest(new HttpContext(worker), r => done.Set(), null);
            Assert.True(done.WaitOne(30000));

            var response = new NetResponseObject();
            // Output holds the raw response body, which is deflated XML and must be inflated
            // before parsing.
            using (var zip = new DeflateStream(new MemoryStream(worker.Output.ToArray()), CompressionMode.Decompress))
            {
                response.FillFromXml(XDocument.Load(zip));
            }
            return response;
        }

        [Fact]
        public void Handler_CarriesContractObjectsAndArraysBothWays()
        {
            SetHost();
            // The cell is nested two levels deep, inside a column that is inside the columns
            // object, so the round trip checks that nested collections survive serialization.
            var cell = new FRPTCell { CellIID = Guid.NewGuid(), CellName = "Revenue", PeriodFrom = "@CY" };
            var columns = new FRPTColumns { EQPConnection = Guid.NewGuid(), Columns = { new FRPTColumn { ColumnName = "Actual", IsConst = true, Cells = { cell } } } };

            // A contract object as a parameter (XML text of what the service got), then as the result.
            var text = CallHandler(Request(typeof(IFICManagement).FullName, "ConvertFRPTColumns2Str", columns)).Result as string;
            // The string produced by the first call is fed straight back. The object that returns
            // must match the original field by field.
            var back = (FRPTColumns)CallHandler(Request(typeof(IFICManagement).FullName, "ConvertStr2FRPTColumns", text)).Result;
            Assert.Equal(columns.EQPConnection, back.EQPConnection);
            FRPTColumn column = Assert.Single(back.Columns);
            Assert.True(column.IsConst);
            Assert.Equal("Actual", column.ColumnName);
            FRPTCell backCell = Assert.Single(column.Cells);
            Assert.Equal(new[] { cell.CellIID.ToString(), "Revenue", "@CY" }, new[] { backCell.CellIID.ToString(), backCell.CellName, backCell.PeriodFrom });

            // A contract array as the result.
            var classes = (ChartClassInfo[])CallHandler(Request(typeof(IFICQuery).FullName, "GetChartClassList")).Result;
            // Checks only that the result is a typed ChartClassInfo array holding a known class
            // IID with a non-empty name.
            Assert.Contains(classes, c => c.IID == "DD84F196-0028-4E38-A36D-27C214F65C53" && !string.IsNullOrEmpty(c.Name));
        }

        /// <summary>
        /// One HTTP/1.0 POST with the given body (so the response is not chunked); the response
        /// body is kept in Output.
        /// </summary>
        private sealed class TestWorkerRequest : HttpWorkerRequest
        {
            private readonly byte[] _Body;
            /// <summary>
            /// Collects every byte the runtime sends through SendResponseFromMemory.
            /// </summary>
            public readonly MemoryStream Output = new MemoryStream();

            public TestWorkerRequest(byte[] body) { _Body = body; }

            public override string GetUriPath() => "/fic/FICService.ashx";
            public override string GetQueryString() => string.Empty;
            public override string GetRawUrl() => "/fic/FICService.ashx";
            public override string GetHttpVerbName() => "POST";
            public override string GetHttpVersion() => "HTTP/1.0";
            public override string GetRemoteAddress() => "127.0.0.1";
            public override int GetRemotePort() => 50000;
            public override string GetLocalAddress() => "127.0.0.1";
            public override int GetLocalPort() => 80;
            /// <summary>
            /// Only Content-Length (the body size) and Content-Type are answered; every other known
            /// header reads as null.
            /// </summary>
            public override string GetKnownRequestHeader(int index) =>
                index == HeaderContentLength ? _Body.Length.ToString() : index == HeaderContentType ? "application/octet-stream" : null;
            public override byte[] GetPreloadedEntityBody() => _Body;
            /// <summary>
            /// The whole body is reported as preloaded, so the runtime takes it from
            /// GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            public override bool IsClientConnected() => false;
            public override void SendStatus(int statusCode, string statusDescription) { }
            public override void SendKnownResponseHeader(int index, string value) { }
            public override void SendUnknownResponseHeader(string name, string value) { }
            /// <summary>
            /// Only in-memory sends are captured. The file-based send overrides below discard their
            /// data.
            /// </summary>
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
            public override void SendResponseFromFile(string filename, long offset, long length) { }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { }
        }
    }
}
