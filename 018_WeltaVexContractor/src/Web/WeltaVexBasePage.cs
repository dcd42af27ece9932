/*
 * Shared plumbing for web pages and HTTP handlers. It reads and writes the login-session, language
 * and client time-offset cookies, resolves the login session through the user query service, and
 * offers small static helpers for host name, time conversion, file versioning and client address.
 * The session ID is stored in its cookie as UTF-8 text, encrypted with SecurityHelper.AesEncrypt
 * under fixed static key material and Base64-encoded; reading reverses those steps before calling
 * GetLoginSession. Static fields cache the host name, server time offset and page settings for the
 * whole process. The handler base resolves the session and offset once in its constructor, and
 * Dispose drops its references.
 */
using System;
using System.Text;
using System.Data;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Configuration;
using System.IO;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Asset;

using Zenlanix.Security;
using Zenlanix.Data;
namespace WeltaVex.Contractor.Web
{
    public class WeltaVexBasePage : Page
    {
        /// <summary>
        /// Cookie names are public constants because the handler base reads the same cookies by
        /// these names.
        /// </summary>
        public const string LOGINSESSION_COOKIENAME = "iiabc_";
        public const string LANGUAGE_COOKIENAME = "iiabc_lang";

        public const string APPNAME = "iron-desktop";

        public const string CLIENT_TIMEOFFSET_COOKIENAME = "clienttimeoffset";

        /// <summary>
        /// 10000 is a "not yet computed" marker; it lies far outside any real time-zone offset in
        /// minutes.
        /// </summary>
        private static int _LOCAL_TIMEOFFSET = 10000;

        /// <summary>
        /// null means no lookup has been made yet; an empty string means the lookup failed and will
        /// not be retried.
        /// </summary>
        private static string _HostName = null;

        /// <summary>
        /// These statics are filled on first read by the instance properties below and then shared
        /// by every page in the process.
        /// </summary>
        private static string _Branch = string.Empty;
        private static string _AboutUrl = string.Empty;
        private static string _Copyrights = string.Empty;
        private static string _PageTitle = string.Empty;
        private static string _ShowTermofuse = string.Empty;
        /// <summary>
        /// A 32-byte AES key used, with the 16-byte IV below, by both EncryptString and
        /// DecryptString. Changing either makes session cookies already issued undecryptable.
        /// </summary>
        private static readonly byte[] KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00 };
        private static readonly byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public WeltaVexBasePage()
        {
            // View state is off for every derived page unless that page turns it back on.
            this.EnableViewState = false;


        }

        /// <summary>
        /// get local host name
        /// </summary>
        public static string LocalHostName
        {
            get
            {
                // Resolved once and then cached. On failure the empty string is cached, so later
                // reads skip DNS and return "".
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

        /// <summary>
        /// return local time zone offset
        /// </summary>
        public static int LocalTimeOffset
        {
            get
            {
                // Computed as UTC minus local, in minutes. For example, a server at UTC-6 shows
                // local 06:00 against UTC 12:00, giving +360, so zones west of UTC are positive.
                // The value is kept for the life of the process.
                if (_LOCAL_TIMEOFFSET == 10000)
                {
                    DateTime localtime = DateTime.Now;
                    DateTime utctime = localtime.ToUniversalTime();
                    _LOCAL_TIMEOFFSET = Convert.ToInt32((utctime - localtime).TotalMinutes);
                }

                return _LOCAL_TIMEOFFSET;
            }
        }

        public static string EncryptString(string s)
        {
            // Null, empty or whitespace input returns "" rather than ciphertext.
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }

            // UTF-8 bytes are encrypted and then Base64-encoded so the cookie value is ASCII text;
            // DecryptString undoes the steps in reverse order.
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            
            byte[] encrypted = SecurityHelper.AesEncrypt(bytes, KEY, IV);
            return Convert.ToBase64String(encrypted);
        }

        public static string DecryptString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }

            // FromBase64String throws FormatException on text that is not Base64. Nothing here
            // catches it, so callers receive any exception from decoding or decryption.
            byte[] bytes = Convert.FromBase64String(s);
            byte[] decrypted = SecurityHelper.AesDecrypt(bytes, KEY, IV);
            return Encoding.UTF8.GetString(decrypted);
        }

        private string GetServerParam(string key)
        {
            return string.Empty;
        }

        /// <summary>
        /// Return the HeatMap Brach: SAN (SanAntionio) OR NTX (Dallas)
        /// </summary>
        public string Branch
        {
            get
            {
                // Whitespace-only is treated as unset here, while the settings below check only
                // null or empty. The cache lives in a static field, so one page's read fills it
                // for all pages.
                if (string.IsNullOrWhiteSpace(_Branch))
                {
                    _Branch = GetServerParam("Branch");
                }

                return _Branch;
            }
        }

        /// <summary>
        /// Return the About URL
        /// </summary>
        public string AboutUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_AboutUrl))
                {
                    _AboutUrl = GetServerParam("AboutUrl");
                }

                return _AboutUrl;
            }
        }

        /// <summary>
        /// Return the company copyrights
        /// </summary>
        public string Copyrights
        {
            get
            {
                if (string.IsNullOrEmpty(_Copyrights))
                {
                    _Copyrights = GetServerParam("Copyrights");
                }

                return _Copyrights;
            }
        }

        /// <summary>
        /// Return the web page title
        /// </summary>
        public string PageTitle
        {
            get
            {
                if (string.IsNullOrEmpty(_PageTitle))
                {
                    _PageTitle = GetServerParam("PageTitle");
                }

                return _PageTitle;
            }
        }

        /// <summary>
        /// if show Term-of-use and privacy link
        /// </summary>
        public bool ShowTermofuse
        {
            get
            {
                if (string.IsNullOrEmpty(_ShowTermofuse))
                {
                    _ShowTermofuse = GetServerParam("ShowTermofuse");
                }

                // Case-insensitive match against "True", "Yes" or "1"; anything else, empty
                // included, gives false.
                return (string.Compare(_ShowTermofuse, "True", true) == 0) ||
                    (string.Compare(_ShowTermofuse, "Yes", true) == 0) ||
                    (string.Compare(_ShowTermofuse, "1", true) == 0);
            }
        }

        /// <summary>
        /// Returns "" for a missing or blank cookie. Otherwise it returns the decrypted session ID,
        /// and decryption exceptions propagate.
        /// </summary>
        public static string GetLoginSessionID(HttpRequest request)
        {
            HttpCookie c = request.Cookies[LOGINSESSION_COOKIENAME];
            if (c == null)
            {
                return string.Empty;
            }
            else if (String.IsNullOrWhiteSpace(c.Value))
            {
                return string.Empty;
            }
            else
            {
                return DecryptString(c.Value);
            }
        }

        /// <summary>
        /// Returns null when there is no session cookie or when the service call fails.
        /// GetLoginSessionID runs outside the try, so a corrupt cookie still throws from here.
        /// </summary>
        public LoginSession GetCurrentLoginSession()
        {
            string sessionid = GetLoginSessionID(this.Request);
            if (string.IsNullOrWhiteSpace(sessionid))
            {
                return null;
            }

            try
            {
                // A new service client is created on each call; nothing is cached between
                // requests.
                UserQueryClient client = FleetServiceClientHelper.CreateClient<UserQueryClient>();
                return client.GetLoginSession(sessionid);
            }
            catch
            {
                return null;
            }
        }

        protected void RedirectToLoginPage()
        {
            // Response.Redirect without endResponse ends the response, so code after this call
            // does not run.
            Response.Redirect(this.LoginPageUrl);
        }

        protected string LoginPageUrl
        {
            // Each read creates a provider and asks the service for the URL again.
            get
            {
                CustomerProvider p = FleetServiceClientHelper.CreateClient<CustomerProvider>();
                return p.GetPortalLoginUrl();
            }
        }

        protected void RedirectToUsersDefaultEntryPage(UserInfo user)
        {
            Response.Redirect(this.GetUserDefaultEntryPageUrl(user), true);
        }

        protected string GetUserDefaultEntryPageUrl(UserInfo user)
        {
            CustomerProvider p = FleetServiceClientHelper.CreateClient<CustomerProvider>();
            // user must not be null, because its CompanyID selects the company's entry URL.
            return p.GetCompanyPortalEntryUrl(user.CompanyID);
        }

        protected void ClearLoginSessionCookie()
        {
            // An expiry three days in the past tells the browser to delete the cookie.
            HttpCookie c = new HttpCookie(LOGINSESSION_COOKIENAME);
            c.Value = string.Empty;
            c.Expires = DateTime.Now.AddDays(-3);
            Response.Cookies.Add(c);
        }

        protected void SetLoginSessionCookie(string sessionid)
        {
            HttpCookie c = new HttpCookie(LOGINSESSION_COOKIENAME);
            // No Expires is set, so the browser keeps this as a session cookie. Path and domain
            // come from appSettings only when those values are non-blank; otherwise ASP.NET
            // defaults apply.
            c.Value = EncryptString(sessionid);
            string sessioncookiepath = ConfigurationManager.AppSettings["sessioncookiepath"];
            if(!string.IsNullOrWhiteSpace(sessioncookiepath))
            {
                c.Path = sessioncookiepath;
            }

            string sessioncookiedomain = ConfigurationManager.AppSettings["sessioncookiedomain"];
            if (!string.IsNullOrWhiteSpace(sessioncookiedomain))
            {
                c.Domain = sessioncookiedomain;
            }
            Response.Cookies.Add(c);
        }

        protected void SetClientTimeOffset(int offset)
        {
            // Persistent for one year, with default path and domain.
            HttpCookie c = new HttpCookie(CLIENT_TIMEOFFSET_COOKIENAME);
            c.Value = offset.ToString();
            c.Expires = DateTime.Now.AddYears(1);
            Response.Cookies.Add(c);
        }

        protected void SetLanguageCookie(string useriid)
        {
            HttpCookie c = new HttpCookie(LANGUAGE_COOKIENAME);
            // The stored value is whatever SystemParams.GetUserLanguage returns for this user;
            // path and domain follow the same appSettings rule as the session cookie.
            c.Value = SystemParams.GetUserLanguage(useriid);
            string sessioncookiepath = ConfigurationManager.AppSettings["sessioncookiepath"];
            if (!string.IsNullOrWhiteSpace(sessioncookiepath))
            {
                c.Path = sessioncookiepath;
            }

            string sessioncookiedomain = ConfigurationManager.AppSettings["sessioncookiedomain"];
            if (!string.IsNullOrWhiteSpace(sessioncookiedomain))
            {
                c.Domain = sessioncookiedomain;
            }

            Response.Cookies.Add(c);
        }

        /// <summary>
        /// Falls back to "en-us" when the cookie is missing or blank.
        /// </summary>
        protected string GetLanguageCookie()
        {
            HttpCookie c = Request.Cookies[LANGUAGE_COOKIENAME];
            if (c == null)
            {
                return "en-us";
            }
            else if (string.IsNullOrWhiteSpace(c.Value))
            {
                return "en-us";
            }
            else
                return c.Value;
        }

        /// <summary>
        /// A missing, blank or non-integer cookie falls back to the server's LocalTimeOffset. For
        /// example, "-120" → -120 and "abc" → the server offset.
        /// </summary>
        protected int GetClientTimeOffset()
        {
            HttpCookie c = Request.Cookies[CLIENT_TIMEOFFSET_COOKIENAME];
            if (c == null)
            {
                return LocalTimeOffset;
            }
            else if (String.IsNullOrWhiteSpace(c.Value))
            {
                return LocalTimeOffset;
            }
            else
            {
                int offset = 0;
                if (int.TryParse(c.Value, out offset))
                {
                    return offset;
                }
                else
                {
                    return LocalTimeOffset;
                }
            }
        }

        public static DateTime UtcTimeToClientTime(DateTime dt, int clienttimeoffset)
        {
            // Subtracts the offset, so with 360 a time of 12:00 becomes 06:00, and with -120 it
            // becomes 14:00. AddMinutes keeps the input's DateTimeKind.
            return dt.AddMinutes(-1 * clienttimeoffset);
        }

        /// <summary>
        /// Returns the ticks of the file's last UTC write time, or 0 when the mapped file does not
        /// exist or cannot be read.
        /// </summary>
        public static long GetSiteFileDateTime(string url)
        {
            string fullpath = HttpContext.Current.Server.MapPath(url);
            if (System.IO.File.Exists(fullpath))
            {
                try
                {
                    DateTime dt = System.IO.File.GetLastWriteTimeUtc(fullpath);
                    return dt.Ticks;
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Appends "?sn=" plus the file's UTC write ticks, so the URL changes whenever the file is
        /// rewritten. A missing or unreadable file returns the URL unchanged.
        /// </summary>
        public static string GetFileUrlWithVersion(string url)
        {
            string fullpath = HttpContext.Current.Server.MapPath(url);
            if (System.IO.File.Exists(fullpath))
            {
                try
                {
                    DateTime dt = System.IO.File.GetLastWriteTimeUtc(fullpath);
                    long ticks = dt.Ticks;
                    return url + "?sn=" + ticks.ToString();
                }
                catch
                {
                    return url;
                }
            }
            else
            {
                return url;
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the stream passed in, so the caller cannot read
        /// it afterwards.
        /// </summary>
        public static string ReadTextFromStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Get the user host address
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetUserHostAddress(HttpRequest request)
        {
            if (request == null)
                return string.Empty;

            // A non-blank "client-ip" header wins over request.UserHostAddress; if both are
            // absent, the result is "" rather than null.
            string addr = request.Headers["client-ip"];
            if (string.IsNullOrWhiteSpace(addr))
            {
                addr = request.UserHostAddress;
            }

            if (addr == null)
                addr = string.Empty;

            return addr;
        }

        protected string UserHostAddress
        {
            get
            {
                return GetUserHostAddress(this.Request);
            }
        }
    }

    /// <summary>
    /// Handler-side counterpart of WeltaVexBasePage, working from an HttpContext passed in rather
    /// than an inherited Page, and reusing the page's constants and static helpers.
    /// </summary>
    public class WeltaVexHttpHandlerBase : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and null when there is no valid session; Dispose also sets
        /// it to null.
        /// </summary>
        protected Zenlanix.Fleet.Services.User.LoginSession LoginSession { get; private set; }
        protected int ClientTimeOffset { get; private set; }

        public static string LocalHostName
        {
            get
            {
                return WeltaVexBasePage.LocalHostName;
            }
        }

        /// <summary>
        /// Must be assigned before the session and offset lookups below, because both read
        /// Context.Request.
        /// </summary>
        public HttpContext Context { get; private set; }

        private bool disposed = false;
        public WeltaVexHttpHandlerBase(HttpContext context)
        {
            this.Context = context;
            // This catch also covers exceptions from decrypting a corrupt cookie, so a bad cookie
            // leaves LoginSession null instead of failing construction.
            try
            {
                LoginSession = this.GetCurrentLoginSession();
            }
            catch
            {
                LoginSession = null;
            }
            ClientTimeOffset = this.GetClientTimeOffset();
        }

        public Zenlanix.Fleet.Services.User.LoginSession GetCurrentLoginSession()
        {
            HttpCookie c = Context.Request.Cookies[WeltaVexBasePage.LOGINSESSION_COOKIENAME];
            if (c == null)
            {
                return null;
            }
            else if (String.IsNullOrWhiteSpace(c.Value))
            {
                return null;
            }
            else
            {
                // Decryption runs outside the inner try; only the constructor's catch shields
                // callers from its exceptions.
                string sessionid = WeltaVexBasePage.DecryptString(c.Value);
                try
                {
                    UserQueryClient client = FleetServiceClientHelper.CreateClient<UserQueryClient>();
                    return client.GetLoginSession(sessionid);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same fallback rules as WeltaVexBasePage.GetClientTimeOffset: the server offset when the
        /// cookie is missing, blank or not an integer.
        /// </summary>
        private int GetClientTimeOffset()
        {
            HttpCookie c = Context.Request.Cookies[WeltaVexBasePage.CLIENT_TIMEOFFSET_COOKIENAME];
            if (c == null)
            {
                return WeltaVexBasePage.LocalTimeOffset;
            }
            else if (String.IsNullOrWhiteSpace(c.Value))
            {
                return WeltaVexBasePage.LocalTimeOffset;
            }
            else
            {
                int offset = 0;
                if (int.TryParse(c.Value, out offset))
                {
                    return offset;
                }
                else
                {
                    return WeltaVexBasePage.LocalTimeOffset;
                }
            }
        }



        /// <summary>
        /// Disposing the reader also closes the given stream.
        /// </summary>
        public static string ReadTextFromStream(System.IO.Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A no-op by default; derived handlers override it to do their work.
        /// </summary>
        public virtual void ProcessRequest()
        {
        }

        protected void Dispose(bool disposed)
        {
            // Clears both references whatever the argument. Afterwards UserHostAddress and
            // GetLanguageCookie would dereference a null Context.
            this.Context = null;
            this.LoginSession = null;
        }

        public void Dispose()
        {
            // The disposed flag makes a second Dispose call a no-op.
            if (!this.disposed)
            {
                this.Dispose(true);
                this.disposed = true;
            }
        }

        public string UserHostAddress
        {
            get
            {
                return WeltaVexBasePage.GetUserHostAddress(this.Context.Request);
            }
        }

        /// <summary>
        /// Reads the page's language cookie from the handler's request, falling back to "en-us"
        /// when it is missing or blank.
        /// </summary>
        protected string GetLanguageCookie()
        {
            HttpCookie c = Context.Request.Cookies[WeltaVexBasePage.LANGUAGE_COOKIENAME];
            if (c == null)
            {
                return "en-us";
            }
            else if (string.IsNullOrWhiteSpace(c.Value))
            {
                return "en-us";
            }
            else
                return c.Value;
        }
    }
}
