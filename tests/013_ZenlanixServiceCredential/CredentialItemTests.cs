/*
 * Checks that each credential DTO's ToString text is read back field by field by LoadText on a
 * fresh instance. It also probes the edge cases: unset values left out of the XML, element names
 * in any case, extra or missing elements, boolean spellings, and text that is too short or will
 * not parse.
 */
using System;
using Xunit;
using Zenlanix.Standard;
using Zenlanix.Service.Credential;
using Zenlanix.Service.Credential.Common;
using Zenlanix.Service.Credential.JDAPI;
using Zenlanix.Service.Credential.User;

namespace Tests.ZenlanixServiceCredential
{
    // The credential items' text forms read back by their own LoadText, and the rules they rest on.
    public class CredentialItemTests
    {
        /// <summary>
        /// Serializes through ToString and parses into a new T, so a field lost or altered on
        /// either side shows up as a mismatch.
        /// </summary>
        static T RoundTrip<T>(T item) where T : TextableDTO, new()
        {
            var back = new T();
            back.LoadText(item.ToString());
            return back;
        }

        [Fact]
        public void XmlItemsKeepTheirFieldsAndLeaveUnsetOnesOut()
        {
            var when = new DateTime(2022, 12, 31, 23, 59, 58);
            var item = RoundTrip(new CredentialItem { Id = "c1", CustomerId = "cu", CredentialType = "FTP", AppName = "app", AddedOnUtc = when, LastRefreshTimeUtc = when.AddHours(1) });
            Assert.Equal(new object[] { "c1", "cu", "FTP", "app", when, when.AddHours(1) },
                new object[] { item.Id, item.CustomerId, item.CredentialType, item.AppName, item.AddedOnUtc, item.LastRefreshTimeUtc });

            Assert.Equal(new byte[] { 0, 255, 7 }, RoundTrip(new CredentialData { Data = new byte[] { 0, 255, 7 } }).Data);
            var empty = new CredentialData();
            // An unset Data writes no element at all, and reading that text back leaves Data null,
            // not an empty array.
            Assert.DoesNotContain("<Data", empty.ToString());
            Assert.Null(RoundTrip(empty).Data);

            var token = new AuthTokenData { TokenId = "t", TokenString = "secret ü" };
            // TokenString is written as the Base64 of its UTF-8 bytes, so non-ASCII text survives
            // the XML form.
            Assert.Contains("<TokenString>" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("secret ü")) + "</TokenString>", token.ToString());
            Assert.Equal("secret ü", RoundTrip(token).TokenString);

            var verify = RoundTrip(new CredentialVerifyResult { Result = VerifyResults.Locked, Message = "m" });
            // ExpirationTime was never set, so it reads back as null.
            Assert.Equal((VerifyResults.Locked, (DateTime?)null, "m"), (verify.Result, verify.ExpirationTime, verify.Message));
            var outOfRange = new CredentialVerifyResult();
            // The number is stored as a plain cast to VerifyResults, with no check against the
            // declared members and no exception.
            outOfRange.LoadText("<root><Result>9</Result></root>");
            Assert.Equal((VerifyResults)9, outOfRange.Result);
        }

        [Fact]
        public void MailboxAndAempNamesMatchInAnyCaseAndMissingElementsKeepDefaults()
        {
            var box = new MailboxInfo();
            // Lower- and upper-case element names both match, "yes" reads as true, the unknown
            // Extra element is ignored, and ConnectViaSsl, absent here, keeps its default of true.
            box.LoadText("<root><username>u</username><PORT>110</PORT><deleteafterretrived>yes</deleteafterretrived><Extra>x</Extra></root>");
            Assert.Equal(("u", 110, true, true), (box.UserName, box.Port, box.ConnectViaSsl, box.DeleteAfterRetrived));
            // Because the default is true, a false value must be written out explicitly or it
            // would come back as true.
            Assert.False(RoundTrip(new MailboxInfo { ConnectViaSsl = false }).ConnectViaSsl);

            var aemp = new AEMPInfo();
            aemp.LoadText("<root><enabled>True</enabled><urlkey>k</urlkey></root>");
            Assert.Equal((true, "k", null), (aemp.Enabled, aemp.UrlKey, aemp.ID));
            // A second LoadText on the same instance turns Enabled from true to false when it
            // reads "no".
            aemp.LoadText("<root><Enabled>no</Enabled></root>");
            Assert.False(aemp.Enabled);
        }

        [Fact]
        public void DelimitedItemsRoundTripAndShortOrBadTextThrows()
        {
            var at = new DateTime(2021, 7, 4, 12, 0, 0);
            var t = RoundTrip(new AuthTokenItem { TokenId = "t", CustomerId = "c", AppName = "a", AccountName = "n", ClientId = "cl", ApiType = AuthTokenItem.APITYPE_WARRANTY, AppStatus = "s", RequestTimeUtc = at });
            Assert.Equal(new object[] { "t", "c", "a", "n", "cl", "WARRANTY", "s", at },
                new object[] { t.TokenId, t.CustomerId, t.AppName, t.AccountName, t.ClientId, t.ApiType, t.AppStatus, t.RequestTimeUtc });
            var s = RoundTrip(new SubscriptionItem { Id = "1", AppName = "a", DisplayName = "d", AccountName = "n", Status = "on", CreateTimeUtc = at });
            Assert.Equal(new object[] { "1", "a", "d", "n", "on", at }, new object[] { s.Id, s.AppName, s.DisplayName, s.AccountName, s.Status, s.CreateTimeUtc });

            // Text with too few fields fails with IndexOutOfRangeException when LoadText reads a
            // missing position.
            Assert.Throws<IndexOutOfRangeException>(() => new AuthTokenItem().LoadText("tªcªa"));
            Assert.Throws<IndexOutOfRangeException>(() => new SubscriptionItem().LoadText("1ªa"));
            // An element that does not parse as a date raises InvalidOperationException instead of
            // being skipped.
            Assert.Throws<InvalidOperationException>(() => new CredentialItem().LoadText("<root><AddedOnUtc>yesterday</AddedOnUtc></root>"));
        }
    }
}
