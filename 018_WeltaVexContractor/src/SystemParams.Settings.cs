/*
 * Central static settings and lookup hub for the site. It reads the main database connection
 * string from app settings and decrypts its password. It finds the site's own company id in that
 * database's SYSPARAMS table and derives a second (FIC) connection string from a parameter there.
 * Most other lookups (customer details, licenses, styles, logos, mail, logs, resource locks,
 * permissions) are forwarded to fleet service clients made by FleetServiceClientHelper. Results
 * are cached lazily in static fields and dictionaries that nothing in this class clears. Because
 * CompanyID comes from SYSPARAMS, DataDbConnectionString must resolve before nearly every other
 * member can work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services.Styles;

namespace WeltaVex.Contractor
{
    public static partial class SystemParams
    {
        /// <summary>
        /// Query-string template for string.Format: {0} fills typeid and {1} fills sn, while the
        /// remaining values stay fixed.
        /// </summary>
        public const string ICONCOLOR = "?typeid={0}&bkcolor=FF000000&dotcolor=FF69D850&sn={1}";
        /// <summary>
        /// Each of these constants holds its own name as its value, so they act as fixed key
        /// strings.
        /// </summary>
        public const string WOSMSFootnotes = "WOSMSFootnotes";
        public const string EstimateMessage = "EstimateMessage";
        public const string DefaultPORequired = "DefaultPORequired";
        public const string InvoiceMessage = "InvoiceMessage";
        public const string AlertMappingDefaultCategory = "AlertMappingDefaultCategory";

        /// <summary>
        /// Passed as the application name by SendMail(msg), WriteLog and WriteLog_Ext.
        /// </summary>
        public const string APPNAME = "WeltaVexCustomerSite";
        private const string WORKING_COMPANY_HEADER = "WorkingCompanyID";

        #region Miscellaneous

        /// <summary>
        /// EncryptString and DecryptString share this KEY and the IV below, so a value only
        /// round-trips while both use the same pair.
        /// </summary>
        private static byte[] KEY = new byte[32];

        private static byte[] IV = new byte[16];

        /// <summary>
        /// Turns the text into UTF-8 bytes, AES-encrypts them with KEY and IV, and returns Base64.
        /// DecryptString reverses each step in the opposite order.
        /// </summary>
        private static string EncryptString(string s)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] en = Zenlanix.Security.SecurityHelper.AesEncrypt(data, KEY, IV);
            return Convert.ToBase64String(en);
        }

        /// <summary>
        /// Reads the file version of this assembly's DLL. Any failure, such as a missing file or a
        /// null FileVersion, yields an empty string, which GetVersion does not cache, so the lookup
        /// is retried on the next call.
        /// </summary>
        private static string GetAssemblyFileVersion()
        {
            try
            {
                string filename = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".dll";
                // Looks for the DLL in a bin subfolder of the application base directory, not in
                // the base directory itself.
                string fileloc = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin\\" + filename);
                System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileloc);
                return fileInfo.FileVersion.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs the FIC database initializer against FICDbConnectionString, which is empty when
        /// FICSysDBName is blank. Every exception is swallowed, so callers get no sign of failure.
        /// </summary>
        public static void CreateDbObjects()
        {
            //assume database created
            try
            {
                FI.FIC.Database.FIC.FICDbInitializer initializer = new FI.FIC.Database.FIC.FICDbInitializer(FICDbConnectionString);
                initializer.RunWeltaVex();
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Cache for GetVersion; an empty value means the version has not been read yet or the last
        /// read failed.
        /// </summary>
        private static string _ContractorVersion = "";
        public static string AppVersion
        {
            get
            {
                return GetVersion();
            }
        }

        /// <summary>
        /// Per-company master-data connection strings, with case-insensitive keys. Only non-blank
        /// strings are stored, so failed or empty lookups are retried on every call.
        /// </summary>
        private static Dictionary<string, string> _CompanyDbString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Checks the cache under its lock. On a miss it asks the customer service, scoped to that
        /// company, for its MasterDataDbString. The lock is not held during the remote call, so two
        /// threads may both fetch and the later write wins. A null companyid throws from the
        /// dictionary before the try block; GetCompanyDbConnection routes blank ids to the main
        /// database instead.
        /// </summary>
        internal static string GetCompanyDbString(string companyid)
        {
            string dbstr = null;
            // This cache is a plain Dictionary shared across threads, so each access takes its lock.
            bool cached;
            lock (_CompanyDbString) cached = _CompanyDbString.TryGetValue(companyid, out dbstr);
            if (cached)
            {
                return dbstr;
            }
            else
            {
                try
                {
                    Zenlanix.Fleet.Services.Customer.CustomerDetail customer = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(companyid, string.Empty).GetCustomerDetail(companyid);
                    string str = customer.MasterDataDbString;
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        lock (_CompanyDbString) _CompanyDbString[companyid] = str;
                        return str;
                    }
                }
                catch
                {
                    // Any service failure returns an empty string without caching it.
                    return string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new connection for the given company. A blank id, or one equal to CompanyID
        /// ignoring case, gets the main database. Any other id gets a connection built from its
        /// master-data string, or null when that string is blank, so callers must check for null.
        /// </summary>
        internal static Zenlanix.Data.FISqlConnection GetCompanyDbConnection(string companyid)
        {

            // Reading CompanyID here goes through the parameter cache, so only the first call
            // queries SYSPARAMS.
            if (string.IsNullOrWhiteSpace(companyid) || string.Compare(companyid, CompanyID, true) == 0)
            {
                return GetDbInstance();
            }
            else
            {
                string str = GetCompanyDbString(companyid);
                if (string.IsNullOrWhiteSpace(str))
                {
                    return null;
                }
                else
                {
                    return new Zenlanix.Data.FISqlConnection(str);
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString: Base64 decode, AES decrypt with the same KEY and IV, then UTF-8
        /// decode. Blank input returns an empty string. Text that is not valid Base64 throws
        /// FormatException.
        /// </summary>
        private static string DecryptString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }
            else
            {
                byte[] ens = Convert.FromBase64String(s);
                byte[] buf = Zenlanix.Security.SecurityHelper.AesDecrypt(ens, KEY, IV);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        #region Host configuration

        /// <summary>
        /// Null means not yet resolved. An empty string means resolution failed, and because the
        /// getter tests only for null, it is never retried.
        /// </summary>
        private static string _HostName = null;

        public static string HostName
        {
            get
            {
                if (_HostName == null)
                {
                    try
                    {
                        _HostName = System.Net.Dns.GetHostName();
                    }
                    catch
                    {
                        _HostName = string.Empty;
                    }
                }
                return _HostName;
            }
        }

        #endregion

        #region Database configuration
        /// <summary>
        /// Built once per process on first read. Changes to the config setting take effect only
        /// after a restart. There is no lock, so concurrent first reads may each build the string.
        /// </summary>
        private static string _DataDbConnectionString = null;
        public static string DataDbConnectionString
        {
            get
            {
                if (_DataDbConnectionString == null)
                {
                    // The app-settings key is read under the exact spelling "DbConntionString".
                    System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(System.Configuration.ConfigurationManager.AppSettings["DbConntionString"]);
                    // If DecryptString throws, for example on a password that is not Base64, the
                    // password is left as written in the config. A plain-text password therefore
                    // still works.
                    try
                    {
                        builder.Password = DecryptString(builder.Password);
                    }
                    catch
                    { }
                    // Rebuilding through the builder normalizes the string's formatting, and this
                    // normalized form is what gets cached.
                    _DataDbConnectionString = builder.ToString();
                }
                return _DataDbConnectionString;
            }
        }


        /// <summary>
        /// Null means not computed yet. An empty string is also cached when FICSysDBName is blank,
        /// so setting that parameter later has no effect until the process restarts.
        /// </summary>
        private static string _ficdbstr = null;
        public static string FICDbConnectionString
        {
            get
            {
                if (_ficdbstr == null)
                {
                    //load fic database name in company params
                    string ficdbname = GetStringParam("FICSysDBName");
                    // A blank name leaves the FIC database unconfigured. GetFICStringParam checks
                    // for this empty value before querying.
                    if (string.IsNullOrWhiteSpace(ficdbname))
                    {
                        _ficdbstr = string.Empty;
                    }
                    else
                    {
                        // Copies the main connection string and swaps only the catalog, so the FIC
                        // database must live on the same server with the same credentials. For
                        // example, "Data Source=S;Initial Catalog=A;…" with FICSysDBName "B"
                        // becomes "Data Source=S;Initial Catalog=B;…".
                        System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(DataDbConnectionString);
                        builder.InitialCatalog = ficdbname;
                        _ficdbstr = builder.ToString();
                    }

                }
                return _ficdbstr;
            }
        }
        /// <summary>
        /// Each call returns a new connection object over the cached main connection string.
        /// </summary>
        public static Zenlanix.Data.FISqlConnection GetDbInstance()
        {

            return new Zenlanix.Data.FISqlConnection(DataDbConnectionString);
        }
        /// <summary>
        /// Each read returns a new connection object. When FIC is not configured it is built over
        /// an empty string.
        /// </summary>
        public static Zenlanix.Data.FISqlConnection FICDBInstance
        {
            get
            {
                return new Zenlanix.Data.FISqlConnection(FICDbConnectionString);
            }
        }
        #endregion

        #region System parameters

        /// <summary>
        /// Case-insensitive cache of SYSPARAMS values keyed by parameter name. A parameter with no
        /// row is cached as an empty string, so its absence is remembered too.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, string> _Params = new System.Collections.Concurrent.ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Writes through the customer service for CompanyID first and updates the cache only after
        /// that call returns. If the service call throws, the cached value stays as it was.
        /// </summary>
        public static void SetStringParam(string paramname, string value)
        {
            FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().SetSystemParams(CompanyID, paramname, value);
            _Params[paramname] = value;
        }

        /// <summary>
        /// Get system parameter.
        /// First it will search from system cache
        /// If not found, it query the parameter from customer database then set it in global cache.
        /// </summary>
        /// <param name="paramname"></param>
        /// <returns></returns>
        public static string GetStringParam(string paramname, bool useCache = true, Zenlanix.Data.FISqlConnection db = null)
        {

            string paramvalue = null;
            // With useCache false the cache read is skipped, but the fresh value is still written
            // back below, so this also refreshes the cache.
            if (useCache && _Params.TryGetValue(paramname, out paramvalue))
            {
                return paramvalue;
            }
            // A caller-supplied db reads from that database, but the result is cached under the
            // parameter name alone. It then answers later cached reads for the main database as
            // well.
            db = db ?? GetDbInstance();
            object v = db.GetRC1BySQL("select PARAMVALUE from SYSPARAMS where PARAMNAME={0}", paramname);
            // A missing row or a null field comes back as the empty-string default.
            paramvalue = Zenlanix.Data.FIDbAccess.GetFieldString(v, string.Empty);
            _Params[paramname] = paramvalue;
            return paramvalue;
        }

        /// <summary>
        /// Nothing is cached here, so each call, and each read of the properties built on it,
        /// queries the FIC database. An unconfigured FIC database yields an empty string.
        /// </summary>
        public static string GetFICStringParam(string paramcode)
        {
            if (string.IsNullOrWhiteSpace(FICDbConnectionString))
            {
                return string.Empty;
            }
            else
            {
                object v = FICDBInstance.GetRC1BySQL("select PARAMVALUE from SystemParams where PARAMCODE={0}", paramcode);
                return Zenlanix.Data.FIDbAccess.GetFieldString(v, string.Empty);
            }
        }

        /// <summary>
        /// A single-statement upsert keyed on PARAMCODE. On insert, the parameter name fills
        /// PARAMCODE, PARAMNAME and PARAMMEMO alike.
        /// </summary>
        public static void SetFICStringParameter(string paramname, string value)
        {
            FICDBInstance.ExecSQL("if exists(select 1 from SYSTEMPARAMS where PARAMCODE={0}) "
                + " update SYSTEMPARAMS set PARAMVALUE={1} where PARAMCODE={0} "
                + "  else insert into SYSTEMPARAMS(IID,PARAMTYPE,PARAMCODE,PARAMNAME,PARAMVALUE,PARAMMEMO) values(newid(),1,{0},{0},{1},{0}) ",
                paramname, value);
        }

        /// <summary>
        /// Return the customer ID that the WeltaVex is registered.
        /// </summary>
        public static string CompanyID
        {
            get
            {
                // The company id is itself a SYSPARAMS row, read through the parameter cache.
                return GetStringParam("CompanyID");
            }
        }

        /// <summary>
        /// Lazily loaded customer details, each guarded by its own lock object for double-checked
        /// initialization.
        /// </summary>
        private static Zenlanix.Fleet.Services.Customer.CustomerDetail _Customer = null;
        private static object _syccust = new object();
        private static Zenlanix.Fleet.Services.Customer.CustomerDetail _ForesightCustomer = null;
        private static object _sycfcust = new object();

        /// <summary>
        /// Get the detail of the current company
        /// Only load once
        /// </summary>
        public static Zenlanix.Fleet.Services.Customer.CustomerDetail CustomerDetail
        {
            get
            {
                if (_Customer == null)
                {
                    // The second null check inside the lock stops a thread that waited on the lock
                    // from fetching again after another thread has already filled the field.
                    lock (_syccust)
                    {
                        if (_Customer == null)
                        {
                            // If the service returns null, the field stays null and the next read
                            // fetches again.
                            _Customer = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().GetCustomerDetail(CompanyID);
                        }
                    }
                }
                return _Customer;
            }
        }
        /// <summary>
        /// Get the detail of the "Foresight" company.
        /// Only load once
        /// </summary>
        public static Zenlanix.Fleet.Services.Customer.CustomerDetail ForesightCustomerDetail
        {
            get
            {
                if (_ForesightCustomer == null)
                {
                    lock (_sycfcust)
                    {
                        if (_ForesightCustomer == null)
                        {
                            _ForesightCustomer = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().GetCustomerDetail("Foresight");
                        }
                    }
                }
                return _ForesightCustomer;
            }
        }

        public static Zenlanix.Fleet.Services.Customer.CustomerDetail GetCustomerDetail(string cid)
        {
            return FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().GetCustomerDetail(cid);
        }

        /// <summary>
        /// Loaded without a lock, so concurrent first reads may each call the service. After the
        /// first load the value is kept for the life of the process.
        /// </summary>
        private static Zenlanix.Fleet.Services.Customer.CustomerParams _CurrentCustomerParams = null;
        public static Zenlanix.Fleet.Services.Customer.CustomerParams CurrentCustomerParams
        {
            get
            {
                if (_CurrentCustomerParams == null)
                    _CurrentCustomerParams = GetCustomerParams(CompanyID);
                return _CurrentCustomerParams;
            }
        }

        public static Zenlanix.Fleet.Services.Customer.CustomerParams GetCustomerParams(string cid)
        {
            return FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>().GetConfiguredParams(cid);
        }

        /// <summary>
        /// Customer licenses.
        /// </summary>
        public static Zenlanix.Fleet.Services.Customer.LicenseInfo GetLicense()
        {
            // Not cached: every call, including each HasLicense check, makes a service request.
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>();
            return client.GetLicenseInfo(CompanyID);
        }

        /// <summary>
        /// Returns true only when a license item's key matches itemName ignoring case and its value
        /// passes IsTrue(). Only the first matching item is checked. A null license or an empty
        /// item list gives false.
        /// </summary>
        public static bool HasLicense(string itemName)
        {
            bool hasLicense = false;
            var license = GetLicense();
            if (license != null && license.Items.Count > 0)
            {
                var exists = license.Items.FirstOrDefault(m => m.Key.Equals(itemName, StringComparison.OrdinalIgnoreCase));
                if (exists != null && exists.Value.IsTrue())
                    hasLicense = true;
            }
            return hasLicense;
        }

        /// <summary>
        /// Get application version
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            // Only a non-empty version is cached, so a failed read is attempted again on the next
            // call.
            if (string.IsNullOrEmpty(_ContractorVersion))
            {
                _ContractorVersion = GetAssemblyFileVersion();
            }
            return _ContractorVersion;
        }

        private static string _FICVersion = "";
        public static string GetFICVersion()
        {
            if (string.IsNullOrEmpty(_FICVersion))
            {
                string filename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin\\FICBLC.dll");
                // When FICBLC.dll is absent, the version stays empty and the file is checked again
                // on every call.
                if (System.IO.File.Exists(filename))
                {
                    System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filename);
                    _FICVersion = fileInfo.FileVersion.ToString();
                }
            }
            return _FICVersion;
        }

        /// <summary>
        /// Holds only the site's own company report string, and an empty value means it is not
        /// cached yet.
        /// </summary>
        private static string _ReportDbString = string.Empty;

        /// <summary>
        /// Get WeltaVex report data database string
        /// </summary>
        /// <returns></returns>
        public static string GetWeltaVexReportDataDbString(string companyid = null)
        {
            {
                // A null or empty id is treated as the site's own company, so the cache below can
                // serve it.
                if (string.IsNullOrEmpty(companyid))
                    companyid = CompanyID;
                // Only the site's own company string is cached. Other companies are looked up on
                // every call.
                bool own = string.Compare(companyid, CompanyID, true) == 0;
                if (own && !string.IsNullOrWhiteSpace(_ReportDbString))
                {
                    return _ReportDbString;
                }
                // Asks the customer service, scoped to that company, for its details and takes
                // ReportDataDbString. An empty result is returned as empty and is not cached.
                Zenlanix.Fleet.Services.Customer.CustomerDetail customer = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(companyid, string.Empty).GetCustomerDetail(companyid);
                string str = customer.ReportDataDbString;
                if (!string.IsNullOrEmpty(str))
                {
                    if (own) _ReportDbString = str;
                    return str;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Cache keyed by company id concatenated with the db type string, for example "C1" +
        /// "MASTER_DATA_DB" gives "C1MASTER_DATA_DB".
        /// </summary>
        private static Dictionary<string, string> _CompanyDBStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Goes through GetCustomerDbString's cache with the fixed type "MASTER_DATA_DB".
        /// </summary>
        public static string GetDbStringByCompany(string companyid)
        {
            return GetCustomerDbString(companyid, "MASTER_DATA_DB");
        }

        /// <summary>
        /// Get monitor service address from Foresight company's parameters
        /// </summary>
        /// <returns></returns>
        public static string[] GetMonitorServiceAddresses()
        {
            // The ForesightPublicService master parameter is expected to hold an XML document
            // whose root's child elements carry settings.
            Zenlanix.Fleet.Services.SystemOption.SystemOptionProvider systemOption = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemOption.SystemOptionProvider>();
            string publicservice = systemOption.GetMasterSysParam("ForesightPublicService");
            if (string.IsNullOrWhiteSpace(publicservice))
            {
                return null;
            }
            else
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Malformed XML throws from LoadXml, and that exception reaches the caller.
                doc.LoadXml(publicservice);
                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (string.Compare(node.Name, "MonitorServiceAddress", true) == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(node.InnerText))
                        {
                            // Uses the first MonitorServiceAddress child (name compared ignoring
                            // case) that has non-blank text. Empty entries are dropped, so "a;;b"
                            // gives ["a","b"]. Null is returned when the parameter is blank or no
                            // such child has text.
                            return node.InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Get customer database
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static string GetCustomerDbString(string companyid, string dbtype)
        {
            // dbtype only forms part of the cache key; the value stored is the customer's
            // MasterDataDbString. Unlike GetCompanyDbString, a blank result is cached too and
            // service exceptions reach the caller.
            string key = companyid + dbtype;
            string cached;
            bool found;
            lock (_CompanyDBStrings) found = _CompanyDBStrings.TryGetValue(key, out cached);
            if (found) return cached;
            else
            {
                Zenlanix.Fleet.Services.Customer.CustomerDetail customer = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(companyid, string.Empty).GetCustomerDetail(companyid);
                string str = customer.MasterDataDbString;
                // Two threads missing together both call the service, and the later write replaces
                // the earlier one.
                lock (_CompanyDBStrings) _CompanyDBStrings[key] = str;
                return str;
            }
        }

        /// <summary>
        /// Company info for CompanyID, loaded on first call without a lock. A null result is
        /// fetched again next time.
        /// </summary>
        private static Zenlanix.Fleet.Services.Customer.CustomerInfo _Company = null;
        /// <summary>
        /// Get the master (database) company info.
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Fleet.Services.Customer.CustomerInfo GetCompanyInfo()
        {
            if (_Company == null)
            {
                var cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(CompanyID, string.Empty);
                _Company = cp.GetCustomerByID(CompanyID);
            }

            return _Company;
        }

        /// <summary>
        /// Get the main style for the current company
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Fleet.Services.Style.MainStyle GetMainStyle()
        {
            var sp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Styles.StyleProvider>();
            return sp.GetMainStyle(CompanyID);
        }

        public static bool IsDealer
        {
            get
            {
                return CustomerDetail.IsDealer;
            }
        }

        /// <summary>
        /// Returns an array of company configured as contractors
        /// </summary>
        /// <returns></returns>
        public static Zenlanix.Fleet.Services.Customer.CustomerInfo[] GetContractors()
        {
            // A non-dealer company gets an empty array rather than null, so callers can iterate
            // without a null check.
            if (IsDealer)
            {
                var cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(CompanyID, string.Empty);
                return cp.GetContractors(CompanyID);
            }
            else
            {
                return new Zenlanix.Fleet.Services.Customer.CustomerInfo[0];
            }
        }

        /// <summary>
        /// Get customer LOGO for the specific customer.
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static byte[] GetCompanyLOGO(string companyid)
        {
            return FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(companyid, string.Empty).GetCustomerLOGO(companyid);
        }

        public static byte[] GetForesightLOGOInMainStyle()
        {
            var sp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Styles.StyleProvider>();
            return sp.GetLogoInMainStyle(CompanyID, DefaultLogoFormat.Detail);
        }

        public static byte[] GetCompanyLocationLOGO(string companyid)
        {
            //Get the customer location LOGO, if not found, get the comapny LOGO instead.
            byte[] locationlogo = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(companyid, string.Empty).GetDefaultLocationLOGO(companyid);
            // Falls back to the company logo when the default location has no logo or a
            // zero-length one.
            if (locationlogo == null || locationlogo.Length == 0)
            {
                return GetCompanyLOGO(companyid);
            }
            else
            {
                return locationlogo;
            }
        }
        public static Zenlanix.Fleet.Services.Customer.CustomerInfo GetFirstDealerInfo()
        {
            // A dealer company is its own dealer. Otherwise the first dealer the service lists is
            // returned, or null when there are none.
            if (IsDealer)
            {
                return GetCompanyInfo();
            }
            else
            {
                var cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(CompanyID, string.Empty);
                var dealers = cp.GetDealers(CompanyID);
                if (dealers != null && dealers.Length > 0)
                {
                    return dealers[0];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Unlike the other caches this uses the default, case-sensitive comparer, so "ab" and "AB"
        /// are cached separately. Null lookups are cached too.
        /// </summary>
        private static Dictionary<string, Zenlanix.Fleet.Services.Customer.CustomerInfo> _DealerConttactors = new Dictionary<string, Zenlanix.Fleet.Services.Customer.CustomerInfo>();
        /// <summary>
        /// Get dealer/contractor company
        /// </summary>
        /// <param name="id">dealer/contractor ID</param>
        /// <returns></returns>
        public static Zenlanix.Fleet.Services.Customer.CustomerInfo GetCustomerInfo(string id)
        {
            // A blank id returns null without a lookup or caching.
            if (string.IsNullOrWhiteSpace(id)) return null;
            Zenlanix.Fleet.Services.Customer.CustomerInfo cached;
            bool found;
            lock (_DealerConttactors) found = _DealerConttactors.TryGetValue(id, out cached);
            if (!found)
            {
                var cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(id);
                var cinfo = cp.GetCustomerByID(id);
                // The remote lookup runs outside the lock, and only the cache write is
                // synchronized.
                lock (_DealerConttactors) _DealerConttactors[id] = cinfo;
                cached = cinfo;
            }
            return cached;
        }

        /// <summary>
        /// Test if the customer has LOGO configured.
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static bool HasLOGO(string companyid)
        {
            var cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>();
            return cp.HasLOGO(companyid);
        }

        /// <param name="retrytimes"></param>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        public static void ExecSQL(Zenlanix.Data.FIDbAccess db, int retrytimes, string sql, params object[] values)
        {
            // retrytimes is the total number of attempts. With 3, attempts one and two fail and
            // each is followed by a 100 ms sleep, then a third failure rethrows, for 200 ms of
            // waiting in all. A value of 0 or 1 allows a single attempt.
            int i = 0;
            while (true)
            {
                ++i;
                try
                {
                    db.ExecSQL(sql, values);
                    break;
                }
                catch
                {
                    // A bare throw rethrows the last attempt's exception with its original stack
                    // trace.
                    if (i >= retrytimes) throw;
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        public static string[] FleetAssetServiceAddresses
        {
            get
            {
                // Read from config on every access. Empty entries are not removed, so "a;" yields
                // ["a",""], unlike GetMonitorServiceAddresses.
                string serviceaddress = System.Configuration.ConfigurationManager.AppSettings["FleetAssetServiceAddress"];
                if (!string.IsNullOrWhiteSpace(serviceaddress))
                    return serviceaddress.Split(new char[] { ';' });
                else return new string[0];
            }
        }

        private static string _MachineTypeMapViewIconUrl = string.Empty;
        public static string MachineTypeMapViewIconUrl
        {
            get
            {
                // A blank result is not kept, so the service is asked again on the next read. The
                // moving-icon property below works the same way.
                if (string.IsNullOrWhiteSpace(_MachineTypeMapViewIconUrl))
                {
                    var ac = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetClassProvider>();
                    _MachineTypeMapViewIconUrl = ac.GetMachineTypeIconUrl();
                }
                return _MachineTypeMapViewIconUrl;
            }
        }

        private static string _MachineMovingIconUrl = string.Empty;
        public static string MachineMovingIconUrl
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_MachineMovingIconUrl))
                {
                    var ac = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetClassProvider>();
                    _MachineMovingIconUrl = ac.GetMachineMovingIconUrl();
                }
                return _MachineMovingIconUrl;
            }
        }

        public static Zenlanix.Fleet.Services.Styles.CustUIStyle GetUIStyle(string useriid)
        {
            string userstyle = WeltaVex.Contractor.Users.UserParams.GetStringParameter(useriid, "SystemStyleID");
            int stid = -1;
            // A missing setting or a non-integer value becomes -1, overriding the 0 that a failed
            // TryParse leaves.
            if (string.IsNullOrEmpty(userstyle) || !int.TryParse(userstyle, out stid)) stid = -1;

            var styleprovider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Styles.StyleProvider>();
            return styleprovider.GetDefaultUIStyle(CompanyID, stid);
        }

        public static TimeZoneInfo GetTimeZoneInfo(string custid)
        {
            string tzName = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(custid, string.Empty).GetCustomerTimeZoneName(custid);
            // The service's name is trimmed before lookup. An id unknown to the system throws
            // TimeZoneNotFoundException, and a null name throws before that.
            return TimeZoneInfo.FindSystemTimeZoneById(tzName.Trim());
        }

        public static Zenlanix.ServiceModel.StringKeyValue[] GetTimeZones()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> timezones = TimeZoneInfo.GetSystemTimeZones();
            List<Zenlanix.ServiceModel.StringKeyValue> ts = new List<Zenlanix.ServiceModel.StringKeyValue>();
            Zenlanix.ServiceModel.StringKeyValue kv;
            foreach (TimeZoneInfo tz in timezones)
            {
                kv = new Zenlanix.ServiceModel.StringKeyValue();
                kv.Key = tz.Id;
                TimeSpan t = tz.BaseUtcOffset;
                // The sign comes from the hours and the minutes are taken as an absolute value.
                // For example, an offset of -3:30 gives "-03:30" and +5:30 gives "+05:30".
                kv.Value = string.Format("{0}{1}:{2}", t.Hours >= 0 ? "+" : "", t.Hours.ToString("00"), Math.Abs(t.Minutes).ToString("00"));
                kv.Tag1 = t.TotalMinutes.ToString();
                ts.Add(kv);
            }
            // Sorted by the offset in total minutes (kept in Tag1), then by time zone id, so zones
            // sharing an offset appear alphabetically.
            return ts.OrderBy(tz => double.Parse(tz.Tag1)).ThenBy(tz => tz.Key).ToArray();
        }

        public static DateTime ConvertToUserTimeFromUtc(Zenlanix.Fleet.Services.User.UserInfo ui, DateTime utctime)
        {
            TimeZoneInfo currentTimeZone = null;
            if (!string.IsNullOrWhiteSpace(ui.TimeZone))
            {
                // An unknown id throws here rather than falling through to the customer default
                // below.
                currentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(ui.TimeZone);
            }

            if (currentTimeZone == null)
            {
                if (ui.IsForesightUser) currentTimeZone = ForesightCustomerDetail.TimeZone;
                else
                    currentTimeZone = CustomerDetail.TimeZone;
            }
            // Copying only the ticks gives DateTimeKind.Unspecified. ConvertTimeFromUtc would
            // throw for a Local-kind value, so this lets any input be treated as UTC.
            return TimeZoneInfo.ConvertTimeFromUtc(new DateTime(utctime.Ticks), currentTimeZone);
        }

        public static long SendMail(System.Net.Mail.MailMessage msg)
        {
            return SendMail(APPNAME, msg);
        }

        public static long SendMail(string appname, System.Net.Mail.MailMessage msg)
        {
            return FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>().SendMail(CompanyID, appname, msg);
        }

        /// <summary>
        /// Logging failures are swallowed, so a log call never throws to its caller. The overload
        /// below passes category where this one passes APPNAME, and WriteLog_Ext adds extmsg in the
        /// last slot.
        /// </summary>
        public static void WriteLog(string logType, string source, string message, string detail)
        {
            try
            {
                FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>()
                                .WriteLog(CompanyID, APPNAME, logType, source, message, detail, string.Empty);
            }
            catch
            { }
        }

        public static void WriteLog(string logType, string category, string source, string message, string detail)
        {
            try
            {
                FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>().
                                WriteLog(CompanyID, category, logType, source, message, detail, string.Empty);
            }
            catch
            { }
        }

        public static void WriteLog_Ext(string logType, string source, string message, string detail, string extmsg)
        {
            try
            {
                FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>()
                            .WriteLog(CompanyID, APPNAME, logType, source, message, detail, extmsg);
            }
            catch
            { }
        }

        /// <summary>
        /// Queues the insert on the thread pool and returns at once. The row's time is set by
        /// GETUTCDATE() when the insert runs, and failures are silently dropped.
        /// </summary>
        public static void WriteRefreshLog(string useriid, string userhost, string objname, string refreshtype)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(e =>
            {
                _WriteRefreshLog(useriid, userhost, objname, refreshtype);
            });
        }
        private static void _WriteRefreshLog(string useriid, string userhost, string objname, string refreshtype)
        {
            try
            {
                Zenlanix.Data.FIDbAccess db = SystemParams.GetDbInstance();
                db.ExecSQL("insert into REFRESHLOG(USERIID,HOSTADDRESS,OBJNAME,REFRESHTYPE,REFRESHTIME_UTC) " +
                    "values({0},{1},{2},{3},GETUTCDATE())", useriid, userhost, objname, refreshtype);
            }
            catch { }
        }

        /// <summary>
        /// Any exception from the service returns an empty string rather than a lock id.
        /// </summary>
        public static string GetResourceLock(string resourceid, int locksecond)
        {
            try
            {
                return FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>()
                                .GetResourceLock(CompanyID, resourceid, locksecond);
            }
            catch
            {
                return "";
            }
        }

        public static void ReleaseResourceLock(string lockid)
        {
            try
            {
                FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>().
                    ReleaseResourceLock(lockid);
            }
            catch
            { }
        }



        /// <summary>
        /// Each of these properties queries the FIC database on every read, since GetFICStringParam
        /// does not cache.
        /// </summary>
        public static string ConnectorToken
        {
            get
            {
                return SystemParams.GetFICStringParam("ConnectorToken");
            }
        }

        public static string ConnectorServer
        {
            get
            {
                return SystemParams.GetFICStringParam("ConnectorServer");
            }
        }
        public static string LdapAgentID
        {
            get
            {
                return SystemParams.GetFICStringParam("LdapAgentID");
            }
        }
        public static string LdapAgentToken
        {
            get
            {
                return SystemParams.GetFICStringParam("LdapAgentToken");
            }
        }

        public static bool CanUseConnectorLDAP
        {
            get
            {
                // Only the exact text "1" enables this, so values like "true" or " 1" read as
                // false.
                return SystemParams.GetFICStringParam("CanUseConnectorLDAP") == "1";
            }
        }

        public static bool RedisEnabled
        {
            get
            {
                // Matches "Yes" ignoring case. Any other value, or an unconfigured FIC database,
                // gives false.
                return string.Equals(SystemParams.GetFICStringParam("RedisEnabled"), "Yes", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static string RedisToken
        {
            get
            {
                return SystemParams.GetFICStringParam("RedisToken");
            }
        }

        /// <summary>
        /// The connector server and token come from the first entry of the "Connector" system
        /// parameter. Key is used as the server and Value as the token, not the FIC properties of
        /// the same names. The LDAP values do come from FIC, so each call runs three FIC queries.
        /// </summary>
        public static Dictionary<string, string> GetAdditionalParameter()
        {
            Zenlanix.ServiceModel.StringKeyValue kv = new Zenlanix.ServiceModel.StringKeyValue();
            string connectors = SystemParams.GetStringParam("Connector");
            Zenlanix.ServiceModel.StringKeyValue[] Connectors = ConnectorHelper.FromXML(connectors);
            // With no connectors parsed, kv stays the fresh StringKeyValue created above.
            if (Connectors != null && Connectors.Length > 0)
                kv = Connectors[0];

            Dictionary<string, string> param = new Dictionary<string, string>() {
                { "ConnectorServer", kv.Key},
                { "ConnectorToken", kv.Value },
                { "LdapAgentID", LdapAgentID},
                { "LdapAgentToken", LdapAgentToken},
                { "CanUseConnectorLDAP", CanUseConnectorLDAP ? "1" : "0" },
            };
            return param;
        }

        private static System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<string, object>> _Languages
        = new System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Returns the cached dictionary, or loads and caches it. A failed load is not cached, so a
        /// missing file is retried on every call. The lookup is case-insensitive, so "EN-US" and
        /// "en-us" share one entry.
        /// </summary>
        private static Dictionary<string, object> GetLanguage(string lang)
        {
            if (!_Languages.ContainsKey(lang))
            {
                Dictionary<string, object> content = LoadLanguage(lang);
                if (content != null)
                {
                    _Languages[lang] = content;
                    return content;
                }
            }
            else return _Languages[lang];
            return null;
        }

        public static Dictionary<string, object> LoadLanguage(string lang)
        {
            try
            {
                // A null or empty lang falls back to "en-us".
                if (string.IsNullOrEmpty(lang)) lang = "en-us";
                string filename = lang + ".json";
                string filepath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages\\" + filename);
                System.IO.TextReader stream = System.IO.File.OpenText(filepath);
                Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(stream);
                Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.Linq.JObject.Load(reader);
                System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Only the "Values" object of the file is kept. A missing file, bad JSON or a
                // missing Values member all end in the catch and return null.
                Dictionary<string, object> dict = (Dictionary<string, object>)jss.DeserializeObject(jo["Values"].ToString());
                return dict;
            }
            catch
            {
                return null;
            }
        }

        public static string GetTextByKey(string lang, string key, string defaultValue)
        {
            try{
                Dictionary<string, object> dict = GetLanguage(lang);
                // Returns defaultValue when the language cannot be loaded or lacks the key. A null
                // lang throws inside GetLanguage's dictionary lookup, which the catch also turns
                // into defaultValue.
                if (dict == null || !dict.ContainsKey(key)) return defaultValue;
                return dict[key].ToString();
            }catch{
                return defaultValue;
            }
        }

        public static string _TimeZoneAbbreviation = "";
        public static string TimeZoneAbbreviation
        {
            get
            {
                // Cached after the first non-empty result, based on the site customer's time zone
                // id.
                if (string.IsNullOrEmpty(_TimeZoneAbbreviation))
                {
                    _TimeZoneAbbreviation = GetUpperTimeZone(CustomerDetail.TimeZone.Id);
                }
                return _TimeZoneAbbreviation;
            }
        }

        private static string GetUpperTimeZone(string tzid)
        {
            // The greedy pattern removes everything from the first "(" to the last ")".
            tzid = System.Text.RegularExpressions.Regex.Replace(tzid, @"\(.*\)", "");
            // Then every lowercase letter and space is deleted, leaving capitals and other
            // characters. For example, "Eastern Standard Time" becomes "EST".
            return System.Text.RegularExpressions.Regex.Replace(tzid, @"[a-z ]*", "");
        }


        public static bool ShowForesightLogo()
        {
            string showForesightLogo = GetStringParam("ShowForesightLogo");
            // A blank parameter means show the logo. Otherwise the value must pass IsTrue().
            if (string.IsNullOrEmpty(showForesightLogo)) return true;
            else
                return showForesightLogo.IsTrue();
        }

        public static string GetUserLanguage(string useriid)
        {
            var userQueryClient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>();
            string lang = userQueryClient.GetUserPreferredLanguageByIID(useriid);
            // Falls back to the company's language, then to "en-us" when both are empty.
            if (string.IsNullOrEmpty(lang))
            {
                Zenlanix.Fleet.Services.Customer.CustomerProvider cp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(SystemParams.CompanyID, string.Empty);
                Zenlanix.Fleet.Services.Customer.CustomerInfo companyinfo = cp.GetCustomerByID(SystemParams.CompanyID);
                lang = companyinfo.LanguageId;
            }
            return string.IsNullOrEmpty(lang) ? "en-us" : lang;
        }

        #endregion

        #region Permissions


        public static bool CheckRight(string custid, Zenlanix.Fleet.Services.User.UserInfo user, int featureid,
            Zenlanix.Fleet.Services.User.Permissions per = Zenlanix.Fleet.Services.User.Permissions.View)
        {
            // A null user is denied and an Administrator is allowed without a permission query.
            // Normal and Foresight users are checked against custid's permissions, and every other
            // user type is denied.
            if (user == null) return false;
            else if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.Administrator) return true;
            else if (user.UserType == Zenlanix.Fleet.Services.User.UserTypes.Normal || user.UserType == Zenlanix.Fleet.Services.User.UserTypes.Foresight)
            {
                Zenlanix.Fleet.Services.User.PermissionProvider pp = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.PermissionProvider>();
                var u = pp.GetUserPermissions(custid, user.UID);
                if (u.Length > 0)
                {
                    var f = u.FirstOrDefault(m => m.Item1.Id == featureid);
                    // Uses the first entry for featureid. It passes when the granted level's
                    // underlying enum value is at least the requested one, which defaults to View.
                    if (f != null && f.Item2 >= per) return true;
                }
                return false;
            }
            else return false;
        }
        #endregion
    }
}
