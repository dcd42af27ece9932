/*
 * Checks that FICHostEnvironment's static calls answer from whichever host was last given to
 * SetHost, using a fake host whose users, company, time zone and log failure each test sets. Each
 * test calls SetHost first because the host is shared static state, which is also why the class
 * sits in a named collection so xUnit runs these tests one after another. The time tests convert
 * between UTC and the host's zone, and the logging test compares the synchronous and asynchronous
 * writers.
 */
using System;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Xunit;

namespace Tests.FIFIC
{
    /// <summary>FICHostEnvironment holds one static host: tests that set it share this collection.</summary>
    [Collection("FICHostEnvironment")]
    public class FICHostEnvironmentTests
    {
        [Fact]
        public void HostCalls_AnswerFromTheGivenHost()
        {
            var host = new FakeFICHost();
            // The user is stored under its IID, which is the key that GetUserByIID and
            // GetCommUserEmail use.
            host.Users["iid-1"] = new FICUserInfo { IID = "iid-1", ID = "jdoe", DisplayName = "J Doe", Email = "j@x.org", UserType = FICUserTypes.Admin };
            host.Company.ID = "C1";
            host.Company.Properties["Region"] = "EU";
            FICHostEnvironment.SetHost(host);

            Assert.Same(host, FICHostEnvironment.FICHost);
            Assert.Equal("J Doe", FICHostEnvironment.GetUserByIID("iid-1").DisplayName);
            // The lookup by login ID finds the same user, and the test checks it by the returned
            // IID.
            Assert.Equal("iid-1", FICHostEnvironment.GetUserByUserID("jdoe").IID);
            Assert.Equal("j@x.org", FICHostEnvironment.GetCommUserEmail("iid-1"));
            Assert.Single(FICHostEnvironment.GetUsers());
            // The fake records the admin flag that GetUsers passed on, and the test requires
            // false.
            Assert.False(host.LastHasAdmin);
            // The property is written as Region and read as REGION, so the returned properties
            // ignore the case of the key.
            Assert.Equal("EU", FICHostEnvironment.GetCompanyInfo().Properties["REGION"]);
            // This value and the ones asserted after it come from the fake host's defaults, not
            // from this test.
            Assert.Equal("fr-fr", FICHostEnvironment.DefaultLanguageId);
            Assert.Contains(FICHostEnvironment.SupportedLanguages, kv => kv.Key == "en-us");
            Assert.Equal(new[] { "fic-db", "frs-db", "common-db", "ext-db" }, new[] { FICHostEnvironment.FICDbConnectionString,
                FICHostEnvironment.FrsDbConnectionString, FICHostEnvironment.FICommonDbConnectionString, FICHostEnvironment.FIExternalDBConnectionString });
            Assert.True(FICHostEnvironment.FICInstalled && !FICHostEnvironment.FRSInstalled);
            Assert.Equal(PlatForms.FIC, FICHostEnvironment.HostPlatForm);
        }

        [Fact]
        public void CustomerTime_UsesTheHostZone_OrLeavesTimeAsIsWithoutOne()
        {
            // A fixed +8 hour zone with no daylight saving keeps the expected hours exact.
            var host = new FakeFICHost { Zone = TimeZoneInfo.CreateCustomTimeZone("T+8", TimeSpan.FromHours(8), "T+8", "T+8") };
            FICHostEnvironment.SetHost(host);
            var utc = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            // 08:00 UTC plus 8 hours gives 16:00.
            Assert.Equal(16, FICHostEnvironment.UtcToCustomerTime(utc).Hour);
            // An Unspecified 16:00 is read as customer time, and 16 − 8 gives 8 UTC.
            Assert.Equal(8, FICHostEnvironment.CustomerToUtcTime(new DateTime(2024, 3, 1, 16, 0, 0)).Hour);

            host.Zone = null;
            Assert.Equal(utc, FICHostEnvironment.UtcToCustomerTime(utc));
            Assert.Equal(utc, FICHostEnvironment.CustomerToUtcTime(utc));
        }

        [Fact]
        public void CustomerTime_ConvertsWhenTheHostZoneIsTheServerLocalZone()
        {
            // Mono takes the local zone from TZ, so the server's zone is +08:00 whatever the machine's is.
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            // Clears the cached zone so that Local is read again from the new TZ; the finally
            // block restores TZ and clears the cache again so later tests see the machine's real
            // zone.
            TimeZoneInfo.ClearCachedData();
            try
            {
                // If this guard fails, the conversion checks below would be testing the wrong
                // zone.
                Assert.Equal(TimeSpan.FromHours(8), TimeZoneInfo.Local.BaseUtcOffset);
                FICHostEnvironment.SetHost(new FakeFICHost { Zone = TimeZoneInfo.Local });
                Assert.Equal(16, FICHostEnvironment.UtcToCustomerTime(new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc)).Hour);
                Assert.Equal(8, FICHostEnvironment.CustomerToUtcTime(new DateTime(2024, 3, 1, 16, 0, 0)).Hour);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void WriteLog_PassesHostErrorsOn_WriteLogAsyc_SwallowsThem()
        {
            var host = new FakeFICHost { LogError = new InvalidOperationException("log store down") };
            FICHostEnvironment.SetHost(host);

            Assert.Throws<InvalidOperationException>(() => FICHostEnvironment.WriteLog("ERROR", "c", "s", "sync", ""));
            // The event is reset before the async call so that WaitOne can only succeed through
            // the write this call starts.
            host.Logged.Reset();
            FICHostEnvironment.WriteLogAsyc("ERROR", "c", "s", "async", "");
            // Waits up to five seconds for the background write, because no exception from it
            // reaches this thread.
            Assert.True(host.Logged.WaitOne(5000));
            // Logs is locked because the fake may still be touching the list from the background
            // thread.
            lock (host.Logs) Assert.Contains("ERROR|async", host.Logs);
        }
    }
}
