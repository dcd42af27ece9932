/*
 * Stands in for IFICHost in tests. User lookups, company info, time zone, languages and connection
 * strings are answered from public fields or constants, log writes are recorded, and every other
 * member throws NotSupportedException. Tests fill Users and Company before use, then read Logs or
 * LastHasAdmin, or wait on Logged, to check what the code under test did.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Web;
using FI.FIC;
using Zenlanix.Standard.Units;

namespace Tests.FIFIC
{
    /// <summary>Test host: answers from its fields; records logs; other calls are not used.</summary>
    internal sealed class FakeFICHost : IFICHost
    {
        /// <summary>
        /// Keyed by user IID. GetUserByIID reads this key, while GetUserByUserID scans the values
        /// for a matching ID and returns the first hit or null.
        /// </summary>
        public Dictionary<string, FICUserInfo> Users = new Dictionary<string, FICUserInfo>();
        public FICCompanyInfo Company = new FICCompanyInfo();
        public TimeZoneInfo Zone;
        /// <summary>
        /// Null until GetUsers or GetSimpleUsers runs, then the hasAdmin argument of the latest
        /// call.
        /// </summary>
        public bool? LastHasAdmin;
        public List<string> Logs = new List<string>();
        /// <summary>
        /// When set, WriteLog throws this after the entry is stored and the event signalled. A test
        /// can then check both the logged text and how the caller copes with the failure.
        /// </summary>
        public Exception LogError;
        /// <summary>
        /// Starts unsignalled and is set by every WriteLog, letting a test wait for a log written
        /// on another thread. Nothing here resets it, so it stays set after the first log.
        /// </summary>
        public System.Threading.ManualResetEvent Logged = new System.Threading.ManualResetEvent(false);

        public void WriteLog(string logType, string category, string source, string message, string detail)
        {
            // Entries are stored as type|message. The lock guards the list against concurrent
            // writers, and readers should take the same lock.
            lock (Logs) Logs.Add(logType + "|" + message);
            Logged.Set();
            if (LogError != null) throw LogError;
        }
        public FICCompanyInfo GetCompanyInfo() => Company;
        /// <summary>
        /// Returns every user whatever hasAdmin is; only the flag is remembered.
        /// </summary>
        public FICUserInfo[] GetUsers(bool hasAdmin) { LastHasAdmin = hasAdmin; return new List<FICUserInfo>(Users.Values).ToArray(); }
        public FICUserInfo[] GetSimpleUsers(bool hasAdmin) => GetUsers(hasAdmin);
        /// <summary>
        /// An unknown IID gives null, which GetUserEmail turns into a null email.
        /// </summary>
        public FICUserInfo GetUserByIID(string useriid) => Users.TryGetValue(useriid, out var u) ? u : null;
        public FICUserInfo GetUserByUserID(string userId) { foreach (var u in Users.Values) if (u.ID == userId) return u; return null; }
        public string GetUserEmail(string useriid) => GetUserByIID(useriid)?.Email;
        public string ProductEdition => "Standard";
        public bool FRSInstalled => false;
        public bool FICInstalled => true;
        public string FICDbConnectionString => "fic-db";
        public string FrsDbConnectionString => "frs-db";
        public string FICommonDbConnectionString => "common-db";
        public string FIExternalDBConnectionString => "ext-db";
        /// <summary>
        /// With no Zone set, the host reports an offset of zero while CustomerTimeZoneInfo returns
        /// null.
        /// </summary>
        public TimeSpan BaseUtcOffset => Zone == null ? TimeSpan.Zero : Zone.BaseUtcOffset;
        public TimeZoneInfo CustomerTimeZoneInfo => Zone;
        public PlatForms HostPlatForm => PlatForms.FIC;
        public string DefaultLanguageId => "fr-fr";
        public KeyValuePair<string, string>[] SupportedLanguages => new[] { new KeyValuePair<string, string>("en-us", "English"), new KeyValuePair<string, string>("fr-fr", "Français") };

        /// <summary>
        /// Builds a fresh exception for each unused member, so a test that reaches one fails with
        /// this message.
        /// </summary>
        static Exception Unused() => new NotSupportedException("not used by these tests");
        public void SendMail(MailMessage message) => throw Unused();
        public void SetCacheData(string key, byte[] buffer, int expirationsecond, bool slidingExpiration, DateTime createTime) => throw Unused();
        public byte[] GetCacheData(string key, bool ignoreExpired, ref DateTime createTime) => throw Unused();
        public void SetCacheDataTable(string key, DataTable dt, int expirationsecond, bool slidingExpiration, DateTime createTime) => throw Unused();
        public DataTable GetCacheDataTable(string key, bool ignoreExpired, ref DateTime createTime) => throw Unused();
        public void RemoveCache(string key) => throw Unused();
        public string GetResourceLock(string resourceid, int locksecond) => throw Unused();
        public void ReleaseResourceLock(string lockid) => throw Unused();
        public FICUserInfo GetUserByLoginSessionID(string sessionid) => throw Unused();
        public LoginContext GetCurrentLoginContext(HttpContext context) => throw Unused();
        public Zenlanix.Security.License.CompanyLic GetLicense() => throw Unused();
        public void PostMessage(int category, string msg) => throw Unused();
        public void SubscribeMessage(int category, Action<IEnumerable<MessageInformation>> action) => throw Unused();
        public List<string> GetUserGroupIDByUserIID(string userIID) => throw Unused();
        public SpecialDatabaseConnectionInfo[] GetSpecialDatabaseConnections() => throw Unused();
        public SpecialGlobalFilterInfo[] GetSpecialGlobalFilters() => throw Unused();
        public object[] GetSpecialGlobalFilterValuesByUser(string useriid, string filterid) => throw Unused();
        public FilterTemplateInfo[] GetFilterTemplates(string useriid) => throw Unused();
        public object[] GetFilterValues(string useriid, int filterid) => throw Unused();
        public string GetStyleDefines(string useriid) => throw Unused();
        public Dictionary<string, string> GetAdditionalParameter() => throw Unused();
        public byte[] GetCompanyLogo() => throw Unused();
        public AreaUnits GetAreaUnit() => throw Unused();
        public DistanceUnits GetDistanceUnit() => throw Unused();
        public SpeedUnits GetSpeedUnit() => throw Unused();
        public VolumnUnits GetVolumnUnit() => throw Unused();
        public WeightUnits GetWeightUnit() => throw Unused();
        public bool CanExportToFile(string useriid) => throw Unused();
        public void WriteExportAuditTrail(string useriid, string doctype, string docid, string notes, string filename, string filetype, byte[] filedata) => throw Unused();
        public long SendSMS(string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender) => throw Unused();
        public int GetSMSStatus(long smsid) => throw Unused();
        public long SendEMail(MailMessage message) => throw Unused();
        public int GetEmailStatus(long mailid) => throw Unused();
    }
}
