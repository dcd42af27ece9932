/*
 * Drives the three credential providers (common store, JDAPI, user) against a CredentialServer
 * whose Reply delegate each test sets, answering by method name. Every request the server receives
 * is kept in Requests, and Last reads the newest one. Each call is then followed by checks on the
 * service class name, method, argument list and app name that went out, and on the fields of what
 * came back. Later tests cover error codes mapped to exceptions and failover across a list of
 * server URLs. xUnit disposes the server through IDisposable after each test.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Service.Credential;
using Zenlanix.Service.Credential.Common;
using Zenlanix.Service.Credential.JDAPI;
using Zenlanix.Service.Credential.User;

namespace Tests.ZenlanixServiceCredential
{
    // The providers against CredentialServer: what goes out (service class, method, arguments,
    // app name) and what comes back through RemoteClientBase.
    public class CredentialProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own server and request
        /// history.
        /// </summary>
        readonly CredentialServer server = new CredentialServer();
        public void Dispose() => server.Dispose();

        NetRequest Last => server.Requests.Last();

        [Fact]
        public void CredentialStoreCallsCarryCustomerTypeAndPayload()
        {
            var added = new DateTime(2023, 5, 1, 8, 30, 0);
            server.Reply = r =>
            {
                switch (r.MethodName)
                {
                    case "GetCredentialItems":
                        // The reply echoes the customer, credential type and app name from the
                        // request, so the checks on the returned item also prove what was sent.
                        return CredentialServer.Ok(new[] { new CredentialItem { Id = "c1", CustomerId = (string)r.Parameters[0], CredentialType = (string)r.Parameters[1], AppName = r.AppName, AddedOnUtc = added, LastRefreshTimeUtc = added.AddDays(1) } });
                    case "GetCredentialData":
                        return CredentialServer.Ok(new CredentialData { Data = new byte[] { 1, 2, 3 } });
                    default:
                        return CredentialServer.Ok(null);
                }
            };
            // The first argument becomes the AppName on every request, and the array lists the
            // server URLs to call.
            var client = new CommonCredentialProvider("WeltaVex", new[] { server.Url });

            var items = client.GetCredentialItems("cust1", "FTP");
            // Requests carry the provider interface's full type name as the service class.
            Assert.Equal(typeof(ICommonCredentialProvider).FullName, Last.ServiceClassName);
            Assert.Equal("WeltaVex", Last.AppName);
            var item = Assert.Single(items);
            Assert.Equal(new object[] { "c1", "cust1", "FTP", "WeltaVex", added, added.AddDays(1) },
                new object[] { item.Id, item.CustomerId, item.CredentialType, item.AppName, item.AddedOnUtc, item.LastRefreshTimeUtc });

            // The async variant returns a task over the same request path; Result blocks until it
            // completes.
            var async = client.GetCredentialItemsAsync("cust2", "SMTP").Result;
            Assert.Equal("cust2", async[0].CustomerId);

            Assert.Equal(new byte[] { 1, 2, 3 }, client.GetCredentialData("cust1", "FTP", "c1").Data);
            // Argument order is customer, credential type, credential id.
            Assert.Equal(new object[] { "cust1", "FTP", "c1" }, Last.Parameters);

            client.UpdateCredential("cust1", "c1", "FTP", new byte[] { 9, 8 });
            Assert.Equal("UpdateCredential", Last.MethodName);
            // The order differs from GetCredentialData: customer, id, type, then the new bytes.
            Assert.Equal(new object[] { "cust1", "c1", "FTP", new byte[] { 9, 8 } }, Last.Parameters);

            client.DeleteCredential("cust1", "c1", "admin", "gone");
            Assert.Equal("DeleteCredential", Last.MethodName);
            Assert.Equal(new object[] { "cust1", "c1", "admin", "gone" }, Last.Parameters);
        }

        [Fact]
        public void MailboxAndAempItemsGoOutAndComeBackWhole()
        {
            MailboxInfo sentBox = null;
            AEMPInfo sentAemp = null;
            server.Reply = r =>
            {
                // The server keeps the objects it was sent and hands them back on the Get calls,
                // so the assertions check every field's trip out and back.
                if (r.MethodName == "UpdateAlertMailBox") sentBox = (MailboxInfo)r.Parameters[1];
                if (r.MethodName == "UpdateAEMPItem") sentAemp = (AEMPInfo)r.Parameters[1];
                if (r.MethodName == "GetAlertMailBoxes") return CredentialServer.Ok(new[] { sentBox });
                if (r.MethodName == "GetAEMPItems") return CredentialServer.Ok(new[] { sentAemp });
                return CredentialServer.Ok(null);
            };
            var client = new CommonCredentialProvider("WeltaVex", new[] { server.Url });

            // ConnectViaSsl false is not the default, so losing it on the way would show up as
            // true.
            client.UpdateAlertMailBox("cust1", new MailboxInfo { ID = "m1", UserName = "alerts", Password = "p@ss", ServerName = "imap.local", Port = 993, ConnectViaSsl = false, DeleteAfterRetrived = true });
            Assert.Equal("cust1", Last.Parameters[0]);
            var box = Assert.Single(client.GetAlertMailBoxes("cust1"));
            Assert.Equal(new object[] { "m1", "alerts", "p@ss", "imap.local", 993, false, true },
                new object[] { box.ID, box.UserName, box.Password, box.ServerName, box.Port, box.ConnectViaSsl, box.DeleteAfterRetrived });

            client.UpdateAEMPItem("cust1", new AEMPInfo { ID = "a1", ManufactureID = "CAT", UserName = "u", Password = "pw", UrlKey = "k", OrgnizationID = "org", Enabled = true, Notes = "n" });
            var aemp = Assert.Single(client.GetAEMPItems("cust1"));
            // Last is now the GetAEMPItems request, so this checks the customer argument of the
            // read.
            Assert.Equal("cust1", Last.Parameters[0]);
            Assert.Equal(new object[] { "a1", "CAT", "u", "pw", "k", "org", true, "n" },
                new object[] { aemp.ID, aemp.ManufactureID, aemp.UserName, aemp.Password, aemp.UrlKey, aemp.OrgnizationID, aemp.Enabled, aemp.Notes });
        }

        [Fact]
        public void JDAPIProviderSendsApiTypesAndReadsTokensAndSubscriptions()
        {
            var at = new DateTime(2024, 1, 2, 3, 4, 5);
            server.Reply = r =>
            {
                var p = r.Parameters;
                switch (r.MethodName)
                {
                    case "CreateAuthUrl":
                        // Key echoes the api type argument and Tag the fifth argument, so the next
                        // assertions can read back what each convenience method sent.
                        return CredentialServer.Ok(new StringKeyValue { Key = (string)p[2], Value = p[3] + "?client=" + p[1], Tag = (string)p[4] });
                    case "GetTokenItems":
                        return CredentialServer.Ok(new[] { new AuthTokenItem { TokenId = "t1", CustomerId = (string)p[0], AppName = "app", AccountName = "acc", ClientId = "cl", ApiType = (string)p[1], AppStatus = "OK", RequestTimeUtc = at } });
                    case "GetTokenData":
                        return CredentialServer.Ok(new AuthTokenData { TokenId = (string)p[1], AccountName = "acc", ClientId = "cl", ApiType = "JDLINK", AppStatus = "OK", TokenString = "{\"access\":\"é<x>\"}" });
                    case "GetNotificationSubscriptions":
                        return CredentialServer.Ok(new[] { new SubscriptionItem { Id = "s1", AppName = "app", DisplayName = "Alerts", AccountName = "acc", Status = "Active", CreateTimeUtc = at } });
                    case "GetCustormsByOauth2":
                        return CredentialServer.Ok(new[] { "cust1", "cust2" });
                    default:
                        return CredentialServer.Ok(null);
                }
            };
            var client = new JDAPIProvider("WeltaVex", new[] { server.Url });

            // Each convenience method fixes the api type: MYJDAPI, JDLINK, WARRANTY and PUBSUB, in
            // that order.
            Assert.Equal(new[] { "MYJDAPI", "JDLINK", "WARRANTY", "PUBSUB" }, new[]
            {
                client.CreateMyJDAPIAuthUrl("cust1", "jd1", "https://back").Key,
                client.CreateJDLinkAuthUrl("cust1", "jd1", "https://back").Key,
                client.CreateWarrantyAuthUrl("cust1", "jd1", "https://back").Key,
                client.CreateNotificationSubscriptionAuthUrl("cust1", "jd1", "https://back", "Alerts").Key,
            });
            Assert.Equal(typeof(IJDAPIProvider).FullName, Last.ServiceClassName);
            // The arguments are customer, client id, api type, return URL, then the display name,
            // which only the notification variant supplies.
            Assert.Equal(new object[] { "cust1", "jd1", "PUBSUB", "https://back", "Alerts" }, Last.Parameters);
            // The first request, from the MYJDAPI variant, sends an empty string in that last
            // slot, not null.
            Assert.Equal("", server.Requests[0].Parameters[4]);
            var url = client.CreateAuthUrl("cust1", "jd1", "MYJDAPI", "https://back", "t");
            // Value is built by the server from the return URL and the client id, and Tag carries
            // the fifth argument.
            Assert.Equal(("https://back?client=jd1", "t"), (url.Value, url.Tag));

            // GetTokenItems echoes the api type argument, so each per-type getter is identified by
            // the ApiType of its single item.
            Assert.Equal(new[] { "MYJDAPI", "JDLINK", "WARRANTY", "PUBSUB" }, new[]
            {
                client.GetMyJDAPITokenItems("cust1"), client.GetJDLinkTokenItems("cust1"),
                client.GetWarrantyTokenItems("cust1"), client.GetNotificationTokenItems("cust1"),
            }.Select(items => items.Single().ApiType));
            var token = client.GetTokenItems("cust1", "JDLINK").Single();
            Assert.Equal(new object[] { "t1", "cust1", "app", "acc", "cl", "OK", at },
                new object[] { token.TokenId, token.CustomerId, token.AppName, token.AccountName, token.ClientId, token.AppStatus, token.RequestTimeUtc });

            var data = client.GetTokenData("cust1", "t1");
            // The token string holds quotes, a non-ASCII letter and angle brackets, and must come
            // back unchanged.
            Assert.Equal(new[] { "t1", "acc", "JDLINK", "{\"access\":\"é<x>\"}" }, new[] { data.TokenId, data.AccountName, data.ApiType, data.TokenString });

            client.DeleteToken("cust1", "t1", "admin", "revoked");
            // Deleting a token goes out as DeleteCredential with the same four-argument shape as
            // the common provider's delete.
            Assert.Equal("DeleteCredential", Last.MethodName);
            Assert.Equal(new object[] { "cust1", "t1", "admin", "revoked" }, Last.Parameters);

            var sub = client.GetNotificationSubscriptions("cust1").Single();
            Assert.Equal(new object[] { "s1", "app", "Alerts", "acc", "Active", at },
                new object[] { sub.Id, sub.AppName, sub.DisplayName, sub.AccountName, sub.Status, sub.CreateTimeUtc });
            client.DeleteNotificationSubscription("cust1", "s1");
            Assert.Equal(new object[] { "cust1", "s1" }, Last.Parameters);

            Assert.Equal(new[] { "cust1", "cust2" }, client.GetCustormsByOauth2());
            // GetCustormsByOauth2 sends an empty argument list.
            Assert.Empty(Last.Parameters);
        }

        [Fact]
        public void UserProviderVerifiesResetsAndChangesInServerArgumentOrder()
        {
            var expires = new DateTime(2025, 6, 30);
            server.Reply = r =>
            {
                var p = r.Parameters;
                if (r.MethodName == "Verify")
                    return CredentialServer.Ok(new CredentialVerifyResult { Result = (string)p[1] == "right" ? VerifyResults.OK : VerifyResults.Invalid, ExpirationTime = expires });
                if (r.MethodName == "Change")
                    return CredentialServer.Ok(new CredentialVerifyResult { Result = VerifyResults.Expired, Message = "old " + p[1] + " new " + p[2] });
                return CredentialServer.Ok(null);
            };
            // This provider takes only the URL list and no app name.
            var client = new UserCredentialProvider(new[] { server.Url });

            var ok = client.Verify("u1", "right");
            Assert.Equal(typeof(IUserCredentialProvider).FullName, Last.ServiceClassName);
            Assert.Equal((VerifyResults.OK, (DateTime?)expires), (ok.Result, ok.ExpirationTime));
            Assert.Equal(VerifyResults.Invalid, client.Verify("u1", "wrong").Result);

            client.Reset("u1", "temp", 30, "by admin");
            Assert.Equal(new object[] { "u1", "temp", 30, "by admin" }, Last.Parameters);

            var changed = client.Change("u1", "a", "b", 60, "self");
            Assert.Equal(new object[] { "u1", "a", "b", 60, "self" }, Last.Parameters);
            // ExpirationTime is not set on this reply and arrives as null.
            Assert.Equal((VerifyResults.Expired, (DateTime?)null, "old a new b"), (changed.Result, changed.ExpirationTime, changed.Message));
        }

        [Theory]
        [InlineData(3, typeof(BusinessException))]
        [InlineData(14, typeof(ServerException))]
        [InlineData(-2, typeof(ServerException))]
        public void ServiceErrorCodesBecomeExceptions(int code, Type expected)
        {
            // The response carries only an error code and a message naming the method.
            server.Reply = r => new NetResponse { ErrorCode = code, ErrorMessage = "refused " + r.MethodName };
            var client = new UserCredentialProvider(new[] { server.Url });
            // Code 3 is expected as BusinessException, and 14 and -2 as ServerException.
            var ex = Assert.Throws(expected, () => client.Verify("u1", "x"));
            Assert.Equal("refused Verify", ex.Message);
            // The error code is checked only on BusinessException.
            if (ex is BusinessException be) Assert.Equal(code, be.ErrorCode);
        }

        [Fact]
        public void DeadServerIsPassedOverAndAllDeadFails()
        {
            server.Reply = r => CredentialServer.Ok(new CredentialVerifyResult { Result = VerifyResults.Locked });
            // FreePort gives a port with no listener, so connections to this URL are refused.
            string dead = "http://127.0.0.1:" + CredentialServer.FreePort() + "/credential/";
            var client = new UserCredentialProvider(new[] { dead, server.Url }) { Timeout = 10 };
            // Three calls in a row succeed with the dead URL listed first, so a server that fails
            // is passed over for the next one.
            for (int i = 0; i < 3; i++)
                Assert.Equal(VerifyResults.Locked, client.Verify("u1", "x").Result);

            var none = new UserCredentialProvider(new[] { dead, dead }) { Timeout = 10 };
            // When every URL is dead, the connection error surfaces as WebException.
            Assert.Throws<WebException>(() => none.Verify("u1", "x"));
        }
    }
}
