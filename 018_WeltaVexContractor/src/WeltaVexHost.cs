/*
 * Connects the WeltaVex contractor application to the FI.FIC host interface, so the embedded
 * reporting component can get connection strings, users, licensing, caching, units, mail and SMS
 * from the host. Most members forward to SystemParams, UserManagement, CacheManager or clients
 * built by FleetServiceClientHelper, and reshape the results into FIC types. User lookups share
 * one case-insensitive cache keyed by IID, whose entries count as fresh for 600 seconds. A
 * separate Foresight user list is rebuilt on the same period. Cached blobs get an 8-byte creation
 * timestamp in front and are compressed before storage, and reading undoes both steps in reverse
 * order.
 */
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Styles;
using Zenlanix.Standard.Units;
using WeltaVex.Contractor.Users;
using WeltaVex.Contractor.Web;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Text;
using FI.FIC;
using Zenlanix.Standard.Data;
using Zenlanix.Security.License;
using Zenlanix.Security;
using IER = FI.FIC.Contracts.DataObjects.Enumeration;

namespace WeltaVex.Contractor
{
    /// <summary>
    /// The user caches and their refresh times are instance fields, so they belong to the instance
    /// that Init registers, and any other instance keeps its own separate caches.
    /// </summary>
    public class WeltaVexHost: FI.FIC.IFICHost
    {
        #region IFICHost 成员

        /// <summary>
        /// These three constants identify the single LicenseInfo entry that GetLicense builds for
        /// the component.
        /// </summary>
        private static readonly Guid FIC_MODULE_ID = new Guid("1c6dfe25-347d-4889-ab75-73ade9190d27");
        private const string FIC_MODULE_NAME = "Foresight Intelligence Center";
        private const string FIC_MODULE_VERSION = "3.0";
        #region IFIService 成员
        /// <summary>
        /// Read through to SystemParams on each access, so a changed setting is seen on the next
        /// read.
        /// </summary>
        public string FICDbConnectionString
        {
            get
            {
                return SystemParams.FICDbConnectionString;
            }
        }

        /// <summary>
        /// A fixed empty string, which matches FRSInstalled reporting false.
        /// </summary>
        public string FrsDbConnectionString
        {
            get { return string.Empty; }
        }

        public bool FICInstalled
        {
            get { return true; }
        }

        public bool FRSInstalled
        {
            get { return false; }
        }

        /// <summary>
        /// Registers a fresh instance with FICHostEnvironment, so the component's callbacks reach
        /// this class's instance state.
        /// </summary>
        public static void Init()
        {
            FI.FIC.FICHostEnvironment.SetHost(new WeltaVexHost());
        }

        /// <summary>
        /// Returns null when the key is absent or holds an empty array. Otherwise it decompresses
        /// the blob, reads the first 8 bytes as the creation ticks into createTime, and returns the
        /// remaining bytes. On a miss createTime is not written, so the caller's value stays as it
        /// was.
        /// </summary>
        public byte[] GetCacheData(string key, bool ignoreExpired, ref DateTime createTime)
        {
            byte[] cachevalue = CacheManager.GetValue(key);
            if (cachevalue == null || cachevalue.Length == 0)
                return null;
            // Decompression has to come first because SetCacheData compresses the whole
            // timestamp-plus-data buffer, not only the payload.
            cachevalue = Zenlanix.Security.SecurityHelper.Decompress(cachevalue);
            FICCacheObject obj = new FICCacheObject();
            obj.FromBuffer(cachevalue);
            createTime = obj.CreateTime;
            return obj.Data;
        }

        /// <summary>
        /// Any exception from TableReader is caught and turned into null, so an unreadable entry
        /// looks like a miss to the caller. In that case createTime has already been set by
        /// GetCacheData.
        /// </summary>
        public DataTable GetCacheDataTable(string key, bool ignoreExpired, ref DateTime createTime)
        {
            byte[] buffer = GetCacheData(key, ignoreExpired, ref createTime);
            if (buffer == null) return null;
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                try
                {
                    TableReader reader = new TableReader(ms);
                    return reader.Read();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies only the ID and Name of SystemParams.CustomerDetail into a new FICCompanyInfo.
        /// </summary>
        public FI.FIC.FICCompanyInfo GetCompanyInfo()
        {
            var ci = SystemParams.CustomerDetail;
            FICCompanyInfo info = new FICCompanyInfo();
            info.ID = ci.ID;
            info.Name = ci.Name;
            return info;
        }

        /// <summary>
        /// Returns null when SystemParams has no license. Otherwise it wraps the host license in
        /// one CompanyLic holding one LicenseInfo for the module: dates are taken from the host
        /// license, the ID is Guid.Empty, and only the items that ConvertLicenseItem recognises
        /// become additional properties.
        /// </summary>
        public Zenlanix.Security.License.CompanyLic GetLicense()
        {
            var lic = SystemParams.GetLicense();
            if (lic == null)
                return null;
            CompanyLic clic = new CompanyLic();
            clic.CompanyID = SystemParams.CompanyID;
            clic.CompanyName = SystemParams.CustomerDetail.Name;
            Zenlanix.Security.License.LicenseInfo moduleLic = new Zenlanix.Security.License.LicenseInfo();
            clic.Licenses.Add(moduleLic);
            moduleLic.CompanyID = clic.CompanyID;
            moduleLic.CompanyName = clic.CompanyName;
            moduleLic.Expiration = lic.ExpireDate;
            moduleLic.ID = Guid.Empty;
            moduleLic.StartDate = lic.StartDate;
            moduleLic.ModuleID = FIC_MODULE_ID;
            moduleLic.ModuleName = FIC_MODULE_NAME;
            moduleLic.Version = FIC_MODULE_VERSION;
            foreach (var item in lic.Items)
            {
                var converteditem = ConvertLicenseItem(item);
                if (converteditem != null)
                    moduleLic.AddtionalPropertes.Add(converteditem);
            }
            return clic;
        }

        /// <summary>
        /// Acts as a whitelist of eleven keys, each copied with its key, value and description. A
        /// null item or any other key yields null, which GetLicense skips. The string switch is
        /// case-sensitive, so an item keyed "maxcharts" is dropped.
        /// </summary>
        private LicenseAddtionalPropertyObj ConvertLicenseItem(LicenseItem item)
        {
            if (item == null) return null;
            switch (item.Key)
            {
                case "FreeChart":
                    return new LicenseAddtionalPropertyObj { Key = "FreeChart", Value = item.Value, Description = item.Description };
                case "MaxCharts":
                    return new LicenseAddtionalPropertyObj { Key = "MaxCharts", Value = item.Value, Description = item.Description };
                case "DrilldownToURL":
                    return new LicenseAddtionalPropertyObj { Key = "DrilldownToURL", Value = item.Value, Description = item.Description };
                case "EmailSubscribe":
                    return new LicenseAddtionalPropertyObj { Key = "EmailSubscribe", Value = item.Value, Description = item.Description };
                case "ScatterChart":
                    return new LicenseAddtionalPropertyObj { Key = "ScatterChart", Value = item.Value, Description = item.Description };
                case "SQLGenerator":
                    return new LicenseAddtionalPropertyObj { Key = "SQLGenerator", Value = item.Value, Description = item.Description };
                case "ColumnLineCombChart":
                    return new LicenseAddtionalPropertyObj { Key = "ColumnLineCombChart", Value = item.Value, Description = item.Description };
                case "ExportChartToXPS":
                    return new LicenseAddtionalPropertyObj { Key = "ExportChartToXPS", Value = item.Value, Description = item.Description };
                case "MaxDataTables":
                    return new LicenseAddtionalPropertyObj { Key = "MaxDataTables", Value = item.Value, Description = item.Description };
                case "PrintChart":
                    return new LicenseAddtionalPropertyObj { Key = "PrintChart", Value = item.Value, Description = item.Description };
                case "Snapshot":
                    return new LicenseAddtionalPropertyObj { Key = "Snapshot", Value = item.Value, Description = item.Description };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Forwards to SystemParams. ReleaseResourceLock forwards a lock id back the same way.
        /// </summary>
        public string GetResourceLock(string resourceid, int locksecond)
        {
            return SystemParams.GetResourceLock(resourceid, locksecond);
        }

        /// <summary>
        /// Copies identity and contact fields, with Mobile taken from TextAddress. Common maps to
        /// Normal, Admin to Admin, Readonly to NoDesign and SupperAdmin to SuperAdmin. Any other
        /// type falls back to NoDesign, the same as Readonly.
        /// </summary>
        private static FICUserInfo ConvertToFICUserInfo(UserInfo ui)
        {
            var ficui = new FICUserInfo
            {
                ID = ui.ID,
                IID = ui.IID,
                Enabled = ui.Active,
                DisplayName = ui.DisplayName,
                Mobile = ui.TextAddress,
                BusinessPhone = ui.BusinessPhone,
                UserLanguage = ui.PreferredLanguage,
                UserTimeZone = ui.TimeZone
            };
            switch (ui.UserType)
            {
                case UserTypes.Common:
                    ficui.UserType = IER.FICUserTypes.Normal;
                    break;
                case UserTypes.Admin:
                    ficui.UserType = IER.FICUserTypes.Admin;
                    break;
                case UserTypes.Readonly:
                    ficui.UserType = IER.FICUserTypes.NoDesign;
                    break;
                case UserTypes.SupperAdmin:
                    ficui.UserType = IER.FICUserTypes.SuperAdmin;
                    break;
                default:
                    ficui.UserType = IER.FICUserTypes.NoDesign;
                    break;
            }
            return ficui;
        }

        /// <summary>
        /// A cached entry is returned while its age is under EXPIRESECONDS. For example, an entry
        /// cached at 10:00:00 is served at 10:09:59, but at 10:10:00 the age is 600, not under 600,
        /// so the user is reloaded. When UserManagement returns null, the method returns null and
        /// leaves any stale entry in place.
        /// </summary>
        public FI.FIC.FICUserInfo GetUserByIID(string useriid)
        {
            Tuple<FICUserInfo, DateTime> user = null;
            _Users.TryGetValue(useriid, out user);
            if (user != null)
            {
                if ((DateTime.Now.Subtract(user.Item2).TotalSeconds) < EXPIRESECONDS)
                    return user.Item1;
            }
            var ui = UserManagement.GetUserByIID(useriid);
            if (ui == null)
                return null;
            var ficui = ConvertToFICUserInfo(ui);
            // Stored under the converted IID rather than the argument; the case-insensitive
            // comparer makes casing differences land on the same entry.
            _Users[ficui.IID] = new Tuple<FICUserInfo, DateTime>(ficui, DateTime.Now);
            return ficui;
        }

        /// <summary>
        /// Reads no cache: every call asks UserManagement by session. The result still refreshes
        /// the IID entry, so a GetUserByIID within the next 600 seconds is answered from the cache.
        /// </summary>
        public FI.FIC.FICUserInfo GetUserByLoginSessionID(string sessionid)
        {
            var useraccount = UserManagement.GetUserBySessionID(sessionid);
            if (useraccount == null)
                return null;
            var ficui = ConvertToFICUserInfo(useraccount);
            _Users[ficui.IID] = new Tuple<FICUserInfo, DateTime>(ficui, DateTime.Now);
            return ficui;
        }

        /// <summary>
        /// The cache is keyed by IID, so a lookup by ID scans a point-in-time copy of every entry
        /// and takes the first case-insensitive match. The same 600-second freshness rule and
        /// reload path as GetUserByIID then apply.
        /// </summary>
        public FI.FIC.FICUserInfo GetUserByUserID(string userId)
        {
            Tuple<FICUserInfo, DateTime> user = null;
            var ficusers = _Users.Values.ToArray();
            foreach (var ficuser in ficusers)
            {
                if (string.Equals(userId, ficuser.Item1.ID, StringComparison.OrdinalIgnoreCase))
                {
                    user = ficuser;
                    break;
                }
            }
            if (user != null)
            {
                if ((DateTime.Now.Subtract(user.Item2).TotalSeconds) < EXPIRESECONDS)
                    return user.Item1;
            }

            var ui = UserManagement.GetUserByID(userId);
            if (ui == null)
                return null;
            var ficui = ConvertToFICUserInfo(ui);
            _Users[ficui.IID] = new Tuple<FICUserInfo, DateTime>(ficui, DateTime.Now);
            return ficui;
        }

        public FI.FIC.FICUserInfo[] GetUsers()
        {
            // _LastGetAllUsersTime starts at DateTime.MinValue, so the first call always loads the
            // full list; after that it reloads at most once per 600 seconds.
            if ((DateTime.Now.Subtract(_LastGetAllUsersTime).TotalSeconds) >= EXPIRESECONDS)
            {
                var all = UserManagement.GetUsers(null, null);
                // The reload adds or overwrites entries but removes none, so the result is
                // everything currently cached, including users added by single lookups.
                foreach (var ui in all)
                {
                    var ficui = ConvertToFICUserInfo(ui);
                    _Users[ficui.IID] = new Tuple<FICUserInfo, DateTime>(ficui, DateTime.Now);
                }
                _LastGetAllUsersTime = DateTime.Now;
            }
            var ficusers = _Users.Values.ToArray();
            List<FI.FIC.FICUserInfo> cachedusers = new List<FICUserInfo>();
            foreach (var ficuser in ficusers)
                cachedusers.Add(ficuser.Item1);
            return cachedusers.ToArray();
        }

        /// <summary>
        /// Maps user IID, case-insensitively, to the converted user and the time it was cached. All
        /// user lookups in this class read or write it.
        /// </summary>
        private ConcurrentDictionary<string, Tuple<FICUserInfo, DateTime>> _Users = new ConcurrentDictionary<string, Tuple<FICUserInfo, DateTime>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the Foresight users and is rebuilt wholesale by GetForesightUsers. Its
        /// entries carry no per-user timestamps.
        /// </summary>
        private ConcurrentDictionary<string, FICUserInfo> _ForesightUsers = new ConcurrentDictionary<string, FICUserInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// MinValue makes the first GetForesightUsers call load the list.
        /// </summary>
        private DateTime _LastRefreshForesightUsers = DateTime.MinValue;
        private DateTime _LastGetAllUsersTime = DateTime.MinValue;
        /// <summary>
        /// 600 seconds, that is ten minutes. It is shared by per-user entries, the full-list reload
        /// and the Foresight list reload.
        /// </summary>
        private const int EXPIRESECONDS = 600;

        /// <summary>
        /// Clears the dictionary and refills it when it is at least 600 seconds old. A user with a
        /// blank time zone gets the Id of SystemParams.GetTimeZoneInfo("Foresight"). These users
        /// never enter _Users, so lookups by IID or ID do not find them.
        /// </summary>
        private FICUserInfo[] GetForesightUsers()
        {
            if ((DateTime.Now.Subtract(_LastRefreshForesightUsers).TotalSeconds) >= EXPIRESECONDS)
            {
                var ficusers = UserManagement.GetForesightUsers();
                _ForesightUsers.Clear();
                TimeZoneInfo defaultsystemtimezone = SystemParams.GetTimeZoneInfo("Foresight");
                foreach (var ui in ficusers)
                {
                    var ficui = ConvertToFICUserInfo(ui);
                    if (string.IsNullOrWhiteSpace(ficui.UserTimeZone))
                    {
                        ficui.UserTimeZone = defaultsystemtimezone.Id;
                    }
                    _ForesightUsers[ficui.IID] = ficui;
                }
                _LastRefreshForesightUsers = DateTime.Now;
            }
            return _ForesightUsers.Values.ToArray();
        }

        /// <summary>
        /// With hasAdmin false, returns only the cached users. With true, it returns them followed
        /// by the Foresight users, joined as is without merging.
        /// </summary>
        public FI.FIC.FICUserInfo[] GetUsers(bool hasAdmin)
        {
            if (!hasAdmin)
                return GetUsers();
            var users = GetUsers();
            var fics = GetForesightUsers();
            List<FICUserInfo> arr = new List<FICUserInfo>();
            arr.AddRange(users);
            arr.AddRange(fics);
            return arr.ToArray();
        }

        /// <summary>
        /// Returns exactly what GetUsers(hasAdmin) returns.
        /// </summary>
        public FICUserInfo[] GetSimpleUsers(bool hasAdmin)
        {
            return GetUsers(hasAdmin);
        }

        /// <summary>
        /// Returns the user's ID field as the address, or null when GetUserByIID finds no user.
        /// </summary>
        public string GetUserEmail(string useriid)
        {
            var ui = GetUserByIID(useriid);
            return ui == null ? null : ui.ID;
        }

        public void PostMessage(int category, string msg)
        {

        }

        public void ReleaseResourceLock(string lockid)
        {
            SystemParams.ReleaseResourceLock(lockid);
        }

        public void RemoveCache(string key)
        {
            CacheManager.Remove(key);
        }

        /// <summary>
        /// Errors from SystemParams.SendMail are written to the log as "Error" with the full
        /// exception text and are not rethrown, so the caller sees no failure.
        /// </summary>
        public void SendMail(MailMessage message)
        {
            try
            {
                SystemParams.SendMail("FIC", message);
            }
            catch (Exception ex)
            {
                SystemParams.WriteLog("Error", this.GetType().FullName + ".SendMail(MailMessage)", "Add fic mail to mail service failed", ex.ToString());
            }
        }

        /// <summary>
        /// A null buffer removes the key. Otherwise the stored layout is 8 bytes of creation ticks
        /// followed by the data, compressed as a whole; a 100-byte buffer becomes 108 bytes before
        /// compression. The expiry is passed to CacheManager as
        /// TimeSpan.FromSeconds(expirationsecond).
        /// </summary>
        public void SetCacheData(string key, byte[] buffer, int expirationsecond, bool slidingExpiration, DateTime createTime)
        {
            if (buffer == null)
            {
                RemoveCache(key);
                return;
            }
            FICCacheObject obj = new FICCacheObject();
            obj.Data = buffer;
            obj.CreateTime = createTime;
            byte[] objectbuffer = Zenlanix.Security.SecurityHelper.Compress(obj.ToBuffer());
            CacheManager.SetValue(key, objectbuffer, TimeSpan.FromSeconds(expirationsecond));
        }

        public void SetCacheDataTable(string key, DataTable dt, int expirationsecond, bool slidingExpiration, DateTime createTime)
        {
            // A null table removes the key, the same as a null buffer in SetCacheData.
            if (dt == null)
            {
                RemoveCache(key);
                return;
            }
            // Returns without touching the cache, so any existing entry under this key stays in
            // place.
            if (dt.Rows.Count > 1000000)
            {
                //如果数据量大于100万行，则不缓存了，太影响性能了
                return;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // The table is serialized in memory, and the bytes then take the same
                // timestamp-and-compress path as raw cache data.
                TableWriter writer = TableWriter.Create(dt);
                writer.Write(ms);
                ms.Position = 0;
                byte[] buffer = ms.ToArray();
                SetCacheData(key, buffer, expirationsecond, slidingExpiration, createTime);
            }
        }

        public void SubscribeMessage(int category, Action<IEnumerable<MessageInformation>> action)
        {

        }

        /// <summary>
        /// The caller's category is replaced with "FIC", so every entry from the component is
        /// logged under one category.
        /// </summary>
        public void WriteLog(string logType, string category, string source, string message, string detail)
        {
            SystemParams.WriteLog(logType, "FIC", source, message, detail);
        }

        public List<string> GetUserGroupIDByUserIID(string userIID)
        {
            return WeltaVex.Contractor.Users.UserManagement.GetUserGroupIDByUserIID(userIID);
        }

        /// <summary>
        /// Returns null only when the request carries no session id. An unknown session still
        /// yields a context, but its User is null.
        /// </summary>
        public LoginContext GetCurrentLoginContext(HttpContext context)
        {
            var sessionid = WeltaVexBasePage.GetLoginSessionID(context.Request);
            if (string.IsNullOrWhiteSpace(sessionid))
                return null;
            LoginContext ctx = new LoginContext();
            ctx.SessionID = sessionid;
            ctx.User = GetUserByLoginSessionID(sessionid);
            ctx.LanguageID = GetLgID(context);
            return ctx;
        }

        /// <summary>
        /// A present cookie's value is returned as is, even when empty. Only a missing cookie falls
        /// back to the component's current language.
        /// </summary>
        private string GetLgID(HttpContext context)
        {
            var cookie = context.Request.Cookies[Common.LanguageCookieName];
            if (cookie != null)
                return cookie.Value;
            return FI.FIC.ResLanguage.ClientCurrentLanguage;
        }

        public string ProductEdition
        {
            get
            {
                return "General";
            }
        }

        public string FIExternalDBConnectionString
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// TimeZoneInfo.BaseUtcOffset is the standard offset without daylight saving, so a zone at
        /// UTC-6 reports minus six hours in summer as well.
        /// </summary>
        public TimeSpan BaseUtcOffset
        {
            get
            {
                var tzi = this.CustomerTimeZoneInfo;
                return tzi.BaseUtcOffset;
            }
        }

        public TimeZoneInfo CustomerTimeZoneInfo
        {
            get
            {
                return SystemParams.CustomerDetail.TimeZone;
            }
        }

        public string FICommonDbConnectionString
        {
            get { return string.Empty; }
        }

        public PlatForms HostPlatForm
        {
            get
            {
                return PlatForms.WeltaVex;
            }
        }

        /// <summary>
        /// A blank customer language falls back to "en-us".
        /// </summary>
        public string DefaultLanguageId
        {
            get
            {
                string langid = SystemParams.CustomerDetail.LanguageId;
                return string.IsNullOrWhiteSpace(langid) ? "en-us" : langid;
            }
        }

        public KeyValuePair<string, string>[] SupportedLanguages
        {
            get
            {
                return Zenlanix.Fleet.Services.CountryAndRegionCode.SupportedLanguages;
            }
        }

        /// <summary>
        /// Builds the XML by concatenation. The workspace title has a fixed black foreground, while
        /// the chart title background and the Board value come from the user's CustUIStyle,
        /// inserted as given.
        /// </summary>
        public string GetStyleDefines(string useriid)
        {
            CustUIStyle ustyle = SystemParams.GetUIStyle(useriid);
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sb.Append("<root>");
            //workspace
            sb.Append("<Workspace><Title><Background></Background><Foreground>#000000</Foreground></Title></Workspace>");
            sb.Append("<Chart><Title><Background>" + ustyle.ChartTitleBackgroundColor + "</Background><Foreground></Foreground></Title><Board>" + ustyle.ChartBorderColor + "</Board></Chart>");
            sb.Append("</root>");
            return sb.ToString();
        }

        public Dictionary<string, string> GetAdditionalParameter()
        {
            return SystemParams.GetAdditionalParameter();
        }

        /// <summary>
        /// The FleetView entry is always present. The report entry is added only when SystemParams
        /// returns a non-blank connection string, so the array holds one or two items. Both IDs are
        /// fixed literals, so each entry keeps the same ID on every call.
        /// </summary>
        public SpecialDatabaseConnectionInfo[] GetSpecialDatabaseConnections()
        {
            var connections = new List<SpecialDatabaseConnectionInfo>();
            var fvconn = new SpecialDatabaseConnectionInfo();
            fvconn.ID = "10000000-0000-0000-0000-100000000000";
            fvconn.DisplayName = "FleetView";
            fvconn.DatabaseType = "MSSQL";
            fvconn.ConnectionString = SystemParams.DataDbConnectionString;
            connections.Add(fvconn);
            var fvreportconnstring = SystemParams.GetWeltaVexReportDataDbString(null);
            if (!string.IsNullOrWhiteSpace(fvreportconnstring))
            {
                var fvreportconn = new SpecialDatabaseConnectionInfo();
                fvreportconn.ID = "10000000-0000-0000-0000-100000000001";
                fvreportconn.DisplayName = "FleetView Report";
                fvreportconn.DatabaseType = "MSSQL";
                fvreportconn.ConnectionString = fvreportconnstring;
                connections.Add(fvreportconn);
            }
            return connections.ToArray();
        }
        #endregion

        /// <summary>
        /// Holds the cache layout: the first 8 bytes are DateTime ticks and the rest is the
        /// payload. FromBuffer expects at least 8 bytes, which is the shortest buffer ToBuffer
        /// produces.
        /// </summary>
        private class FICCacheObject
        {
            public byte[] Data = null;
            /// <summary>
            /// Overwritten by both SetCacheData and FromBuffer before it is read.
            /// </summary>
            public DateTime CreateTime = DateTime.Now;

            public byte[] ToBuffer()
            {
                byte[] data = new byte[Data.Length + 8];
                // Only the ticks are stored, so DateTime.Kind is lost: FromBuffer yields a value
                // whose Kind is Unspecified. BitConverter uses the machine's byte order for both
                // writing and reading.
                byte[] createtime = BitConverter.GetBytes(this.CreateTime.Ticks);
                Buffer.BlockCopy(createtime, 0, data, 0, 8);
                Buffer.BlockCopy(Data, 0, data, 8, Data.Length);
                return data;
            }

            public void FromBuffer(byte[] buffer)
            {
                long ticks = BitConverter.ToInt64(buffer, 0);
                this.CreateTime = new DateTime(ticks);
                Data = new byte[buffer.Length - 8];
                Buffer.BlockCopy(buffer, 8, Data, 0, buffer.Length - 8);
            }
        }
        #endregion

        [Serializable]
        public class RedisCacheObject
        {
            public DateTime CreateTime { get; set; }
            public object Data { get; set; }

        }

        /// <summary>
        /// Fetches the logo for the current SystemParams.CompanyID.
        /// </summary>
        public byte[] GetCompanyLogo()
        {
            return SystemParams.GetCompanyLOGO(SystemParams.CompanyID);
        }

        /// <summary>
        /// With no customer detail, the unit getters fall back to Acre, Miles, GallonUS and Pound
        /// respectively.
        /// </summary>
        public AreaUnits GetAreaUnit()
        {
            Zenlanix.Fleet.Services.Customer.CustomerDetail cust = SystemParams.CustomerDetail;
            if (cust != null)
            {
                return cust.AreaUnit;
            }
            return AreaUnits.Acre;
        }

        public DistanceUnits GetDistanceUnit()
        {
            Zenlanix.Fleet.Services.Customer.CustomerDetail cust = SystemParams.CustomerDetail;
            if (cust != null)
            {
                return cust.OdometerUnit;
            }
            return DistanceUnits.Miles;
        }

        /// <summary>
        /// Derived from the distance unit: Miles gives MPH and Kilometres gives KPH. Any other
        /// distance unit also gives MPH.
        /// </summary>
        public SpeedUnits GetSpeedUnit()
        {
            var disunit = this.GetDistanceUnit();
            switch (disunit)
            {
                case DistanceUnits.Miles:
                    return SpeedUnits.MPH;
                case DistanceUnits.Kilometres:
                    return SpeedUnits.KPH;
            }
            return SpeedUnits.MPH;
        }

        public VolumnUnits GetVolumnUnit()
        {
            Zenlanix.Fleet.Services.Customer.CustomerDetail cust = SystemParams.CustomerDetail;
            if (cust != null)
            {
                return cust.VolumnUnit;
            }
            return VolumnUnits.GallonUS;
        }

        public WeightUnits GetWeightUnit()
        {
            Zenlanix.Fleet.Services.Customer.CustomerDetail cust = SystemParams.CustomerDetail;
            if (cust != null)
            {
                return cust.WeightUnit;
            }
            return WeightUnits.Pound;
        }

        /// <summary>
        /// This and the next three filter methods forward unchanged to
        /// FICSpecialGolbalFilterManager.
        /// </summary>
        public SpecialGlobalFilterInfo[] GetSpecialGlobalFilters()
        {
            return FICSpecialGolbalFilterManager.GlobalFilters;
        }

        public object[] GetSpecialGlobalFilterValuesByUser(string useriid, string filterid)
        {
            return FICSpecialGolbalFilterManager.GetSpecialGlobalFilterValuesByUser(useriid, filterid);
        }

        public FilterTemplateInfo[] GetFilterTemplates(string useriid)
        {
            return FICSpecialGolbalFilterManager.GetFilterTemplates(useriid);
        }

        public object[] GetFilterValues(string useriid, int filterid)
        {
            return FICSpecialGolbalFilterManager.GetFilterValues(useriid, filterid);
        }

        /// <summary>
        /// The enum comparison uses the underlying values: Admin and every type that compares at or
        /// above it may export. Lower types may export only when their additional attribute exists
        /// and ExcelExports is set; a missing attribute gives false.
        /// </summary>
        public bool CanExportToFile(string useriid)
        {
            var service = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>();
            Zenlanix.Fleet.Services.User.UserInfo userinfo = service.GetUserByIID(useriid);
            if (userinfo.UserType < Zenlanix.Fleet.Services.User.UserTypes.Admin)
            {
                Zenlanix.Fleet.Services.User.UserAdditionalAttribute uaa = service.GetUserAdditionalAttribute(useriid);
                if (uaa != null)
                    return uaa.ExcelExports;
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Forwards the export record, with the current company ID added, to the DocCommentProvider
        /// service.
        /// </summary>
        public void WriteExportAuditTrail(string useriid, string doctype, string docid, string notes, string filename, string filetype, byte[] filedata)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.DocCommentProvider>();
            client.DocumentExportAuditTrail(SystemParams.CompanyID, useriid, doctype, docid, notes, filename, filetype, filedata);
        }

        /// <summary>
        /// Strips spaces, parentheses and hyphens, then requires a non-empty string of ASCII digits
        /// only. "(12) 345-67" becomes "1234567" and passes, while "+12 345" fails on the plus
        /// sign.
        /// </summary>
        private static bool IsValidPhoneNumber(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return false;
            string newnumber = number.Replace(" ", string.Empty)
                .Replace("(", string.Empty)
                .Replace(")", string.Empty)
                .Replace("-", string.Empty);
            if (string.IsNullOrWhiteSpace(newnumber))
                return false;
            foreach (var item in newnumber)
            {
                if (item < '0' || item > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Both numbers are checked before any client is created, and a bad one throws an Exception
        /// naming it. Otherwise it returns the long value from the SystemUtil service, and
        /// GetSMSStatus takes a long id for the same company.
        /// </summary>
        public long SendSMS(string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender)
        {
            if (!IsValidPhoneNumber(sendingnumber))
            {
                throw new Exception("Invalid phone number: " + sendingnumber);
            }
            if (!IsValidPhoneNumber(receiverphonenumber))
            {
                throw new Exception("Invalid phone number: " + receiverphonenumber);
            }
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();
            return client.SendSMS(SystemParams.CompanyID, source, sourceid, sendingnumber, receiverphonenumber, message, sender);
        }

        public int GetSMSStatus(long smsid)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();
            return client.GetSMSStatus(SystemParams.CompanyID, smsid);
        }

        /// <summary>
        /// Unlike SendMail, catches nothing and returns the long value from
        /// SystemParams.SendMail(message).
        /// </summary>
        public long SendEMail(System.Net.Mail.MailMessage message)
        {
            return SystemParams.SendMail(message);
        }

        /// <summary>
        /// Asks the SystemUtil service for the status of the given mail id under the current
        /// company.
        /// </summary>
        public int GetEmailStatus(long mailid)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();
            return client.GetEmailStatus(SystemParams.CompanyID, mailid);
        }
    }
}
