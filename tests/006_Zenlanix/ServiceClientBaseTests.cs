/*
 * Tests ServiceClientBase against the local HTTP server with compression off. The handler parses
 * the XML request, keeps it and answers with the method name followed by the joined parameters.
 * One call therefore checks the reply, the request fields taken from client properties, the custom
 * header and the content type.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Zenlanix;
using Zenlanix.ServiceModel;

namespace Tests.ZenlanixCore
{
    public class ServiceClientBaseTests
    {
        sealed class Client : ServiceClientBase
        {
            public override string ServiceTypeClassName => "Test.EchoService";
            public object Call(string method, params object[] p) => Invoke_(method, p);
        }

        [Fact]
        public void Invoke_OverBasicHttpChannel_XmlRequestAndResponse()
        {
            NetRequestObject seen = null;
            using (var server = new LocalHttpServer(body =>
            {
                seen = new NetRequestObject();
                seen.FillFromXml(XDocument.Load(new MemoryStream(body)));
                // For Sum with 1 and 2 the reply is Sum:1,2, which the client returns as the call
                // result.
                var resp = new NetResponseObject { Result = seen.MethodName + ":" + string.Join(",", seen.Parameters) };
                var ms = new MemoryStream();
                resp.ToXml().Save(ms);
                return ms.ToArray();
            }, deflate: false))
            {
                var c = new Client { ServiceAddress = server.Url, DataFormat = DataTransFormat.Xml, LoginSessionID = "S1", AppName = "A", Timeout = 10 };
                c.AddHeader("Tenant", "T9");

                Assert.Equal("Sum:1,2", c.Call("Sum", 1, 2));
                Assert.Equal(new[] { "Test.EchoService", "S1", "A" }, new[] { seen.ServiceType, seen.SessionID, seen.AppName });
                Assert.Equal("T9", seen.Headers.Single(h => h.Key == "Tenant").Value);
                Assert.Equal("application/octet-stream", server.LastContentType);
            }
        }

        [Fact]
        public void Invoke_NoServer_RaisesNetworkError6()
        {
            // A free port with no listener makes the connection fail. The test expects this
            // reported as FINetworkException with error code 6.
            var c = new Client { ServiceAddress = "http://127.0.0.1:" + LocalHttpServer.FreePort() + "/", Timeout = 10 };
            var ex = Assert.Throws<FINetworkException>(() => c.Call("Any"));
            Assert.Equal(6u, ex.ErrorCode);
        }
    }
}
