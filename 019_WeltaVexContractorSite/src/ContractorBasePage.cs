/*
 * Base page for contractor-site pages. It gates entry on the login session, the user's company and
 * per-feature permissions, and offers redirects, logout, logging and service-client creation. A
 * page usually calls CheckUserToken first, which can turn a short-lived encrypted "tk" parameter
 * into a session cookie. It then calls CheckLoginSession, which tests the session, the user's
 * AllowLoginIntoPC flag, site entry and CheckRight(FeatureID) in that order. Subclasses steer that
 * check by overriding FeatureID, CanDirectAccess and ThrowIfNotAllowed. The permission helpers all
 * reload the user by UID and read the user's feature permission levels from PermissionProvider.
 */
using System;
using System.Linq;
using System.Web;
using WeltaVex.Contractor.Users;
using WeltaVex.Contractor.Web;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;

namespace WeltaVex.Contractor.Site
{
    public class ContractorBasePage : WeltaVexBasePage
    {
        /// <summary>
        /// Separator characters. Each constant's name carries its character's code point, for
        /// example '¯' is 175.
        /// </summary>
        public const char SPLIT_CHAR175 = '¯';
        public const char SPLIT_CHAR180 = '´';
        public const char SPLIT_CHAR181 = 'µ';
        public const char SPLIT_CHAR182 = '¶';
        public const char SPLIT_CHAR183 = '·';
        public const char SPLIT_CHAR184 = '¸';

        /// <summary>
        /// Cached main style for this page instance, filled on first use by MainStyleObj.
        /// </summary>
        Zenlanix.Fleet.Services.Style.MainStyle _MainStyleObj = null;

        public static string AppVersion
        {
            get
            {
                return SystemParams.AppVersion;
            }
        }

        public string PageTitle
        {
            get
            {
                // A non-blank title from the main style wins over the base page's title.
                if (MainStyleObj != null && !string.IsNullOrWhiteSpace(MainStyleObj.PageTitle))
                    return MainStyleObj.PageTitle;
                return base.PageTitle;
            }
        }

        protected Zenlanix.Fleet.Services.Style.MainStyle MainStyleObj
        {
            get
            {
                // A null result is not cached, so GetMainStyle is called again on the next access.
                if (_MainStyleObj == null)
                {
                    _MainStyleObj = SystemParams.GetMainStyle();
                }
                return _MainStyleObj;
            }
        }

        /// <summary>
        /// 获取当前用户。
        /// </summary>
        protected UserInfo GetCurrentUser()
        {
            var loginsession = GetCurrentLoginSession();
            if (loginsession == null)
            {
                return null;
            }
            // The user is reloaded by UID on every call, so callers always see the current user
            // type rather than what was stored in the session.
            return UserManagement.GetUserByIID(loginsession.User.UID);
        }

        protected bool IsAdminOrSuper
        {
            get
            {
                var u = GetCurrentUser();
                if (u == null) return false;
                return u.UserType == UserTypes.Admin || u.UserType == UserTypes.SuperAdmin;
            }
        }

        /// <summary>
        /// 允许当前会话进入网站
        /// </summary>
        /// <returns></returns>
        protected virtual bool AllowCurrentLoginSessionEnter(LoginSession session)
        {
            // A null argument means "use the current session". Otherwise this behaves exactly like
            // the parameterless overload.
            if (session == null) session = GetCurrentLoginSession();
            if (session == null)
            {
                return false;
            }
            else if (string.Compare(session.User.CompanyID, SystemParams.CompanyID, true) == 0)
            {
                return true;
            }
            else if (string.Compare(session.User.CompanyID, "Foresight", true) == 0)
            {
                return true;
            }
            else
            {
                var provider = CreateClient<UserQueryClient>();
                return provider.CanEnterSite(session.SessionID, SystemParams.CompanyID);
            }
        }

        /// <summary>
        /// 允许当前会话进入网站
        /// </summary>
        /// <returns></returns>
        protected virtual bool AllowCurrentLoginSessionEnter()
        {
            var session = GetCurrentLoginSession();
            if (session == null)
            {
                return false;
            }
            else if (string.Compare(session.User.CompanyID, SystemParams.CompanyID, true) == 0)
            {
                return true;
            }
            else if (string.Compare(session.User.CompanyID, "Foresight", true) == 0)
            {
                return true;
            }            
            else
            {
                var provider = CreateClient<UserQueryClient>();
                return provider.CanEnterSite(session.SessionID, SystemParams.CompanyID);
            }
        }

        /// <summary>
        /// When true, CheckLoginSession throws instead of redirecting to the error page on a denied
        /// check.
        /// </summary>
        protected virtual bool ThrowIfNotAllowed
        {
            get { return false; }
        }

        /// <summary>
        /// When true, anonymous visitors are sent to login with the current URL attached, so they
        /// can come back to it.
        /// </summary>
        protected virtual bool CanDirectAccess
        {
            get { return false; }
        }

        /// <summary>
        /// -1 means the page needs no feature permission, because CheckRight returns true for any
        /// negative id.
        /// </summary>
        protected virtual int FeatureID
        {
            get { return -1; }
        }

        /// <summary>
        /// Returns true if a session already exists, or if a valid "tk" parameter was turned into a
        /// new session cookie. Any decryption, parse or service failure returns false.
        /// </summary>
        protected bool CheckUserToken()
        {
            var loginsession = GetCurrentLoginSession();
            if (loginsession != null)//已经登录 不用处理
                return true;

            var s = Request.Params["tk"];
            if (string.IsNullOrEmpty(s)) return false;

            try
            {
                
                var des = new FI.FIC.Models.Security.SymmetricCrypt(FI.FIC.Models.Security.CryptType.DES);
                s = des.Decrypt(s, "DES_KEY_PLACEHOLDER", "DES_IV_PLACEHOLDER");

                // The decrypted token must be exactly "timestamp|accesstoken". A missing part or
                // an extra '|' rejects it.
                var arr = s.Split('|');
                if (arr.Length != 2) return false;

                var ticks = arr[0];
                DateTime dt=  DateTime.MinValue;
                // The timestamp must parse and be no more than five minutes older than the current
                // UTC time. For example, a value six minutes old fails.
                if ( !DateTime.TryParse(ticks, out dt) || dt < DateTime.UtcNow.AddMinutes(-5)) return false;

                var accesstoken = arr[1];
                var provider = this.CreateClient<UserQueryClient>();
                // The access token is traded for a new login session, and its id is stored in the
                // session cookie.
                var res = provider.GetNewLoginSession(accesstoken, "iron-desktop");
                SetLoginSessionCookie(res.SessionID);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        protected bool CheckLoginSession()
        {
            var loginsession = GetCurrentLoginSession();
            if (loginsession == null)
            {
                if (CanDirectAccess) RedirectToLoginPageWithUrl();
                else RedirectToLoginPage();
                return false;
            }
            else if (!loginsession.User.AllowLoginIntoPC)
            {
                RedirectToErrorPage();
                return false;
            }
            else if (this.AllowCurrentLoginSessionEnter(loginsession) == false || 
                this.CheckRight(FeatureID) == false)
            {
                if (ThrowIfNotAllowed)
                {
                    throw new Exception("The user was not allowed to enter this page.");
                }
                else
                {
                    RedirectToErrorPage();
                }
                return false;
            }
            return true;
        }

        protected void RedirectToLoginPageWithUrl()
        {
            // The full current URL is URL-encoded into the "f" parameter, so its own query string
            // survives the trip to the login page.
            var url = this.Request.Url.ToString();
            url = HttpUtility.UrlEncode(url);
            this.Response.Redirect(this.LoginPageUrl + "?f=" + url);
        }

        protected void RedirectToEntryPage()
        {
            var session = GetCurrentLoginSession();
            // This needs an existing session, since it reads session.User directly. An empty
            // default page falls back to the login page.
            var url = GetUserDefaultEntryPageUrl(session.User);
            if (!string.IsNullOrEmpty(url))
                this.Response.Redirect(url, true);
            else
                this.Response.Redirect(this.LoginPageUrl, true);
        }

        protected void RedirectToErrorPage()
        {
            var requrl = this.Request.Url;
            string tourl = string.Format("{0}://{1}:{2}{3}/ErrorPage.aspx?code=403", requrl.Scheme, requrl.Host, requrl.Port, this.Request.ApplicationPath);

            this.Response.Redirect(tourl, true);
        }

        protected void DoLogout()
        {
            // The session id is captured before the cookie is cleared, so the service logout still
            // has it. Each step has its own try, so one failure does not stop the later steps or
            // the final redirect.
            string sessionid = null;
            try
            {
                var s = GetCurrentLoginSession();
                if (s != null)
                {
                    sessionid = s.SessionID;
                }
            }
            catch { }
            try
            {
                ClearLoginSessionCookie();
            }
            catch { }
            if (sessionid != null)
            {
                try
                {
                    var provider = CreateClient<UserQueryClient>();
                    provider.LogoutWithSessionID(sessionid);
                }
                catch { }
            }

            RedirectToLoginPageAndClearCookie();
        }

        protected void RedirectToLoginPageAndClearCookie()
        {
            // "tp=c" is passed on to the login page with the redirect.
            this.Response.Redirect(this.LoginPageUrl + "?tp=c");
        }

        protected void AddLog(string type, string source, string message, string detail)
        {
            try
            {
                // Logging failures are swallowed, so writing a log can never break the calling
                // page.
                SystemParams.WriteLog(type, source, message, detail);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 生成 URL 增加时间戳
        /// </summary>
        /// <param name="file">~/ 为前缀</param>
        /// <returns></returns>
        protected string GenerateUrl(string file)
        {
            // Same scheme as CommonBase.GetUrl. "js/app.js" becomes like
            // "/app/js/app.js?t=<ticks>", and the plain URL is used when the file is missing or a
            // path error occurs.
            string appRoot;
            var handler = HttpContext.Current.Handler as System.Web.UI.Page;

            if (handler != null)
                appRoot = handler.ResolveUrl("~/") + file;
            else
                appRoot = HttpContext.Current.Request.ApplicationPath + "/" + file;
            try
            {
                var jsfile = System.IO.Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, file);
                if (System.IO.File.Exists(jsfile))
                {
                    return appRoot + "?t=" + System.IO.File.GetLastWriteTimeUtc(jsfile).Ticks;
                }
            }
            catch (System.Exception)
            {
            }
            return appRoot;
        }

        protected byte[] ConvertFile2bytes(System.Web.HttpPostedFile uploadFile)
        {
            // The buffer is sized from the stream length and filled with one Read from position 0.
            // The upload stream is closed afterwards, so it cannot be read again.
            byte[] buffer = new byte[uploadFile.InputStream.Length];
            uploadFile.InputStream.Position = 0;
            uploadFile.InputStream.Read(buffer, 0, buffer.Length);
            uploadFile.InputStream.Close();
            return buffer;
        }

        public virtual string JQueryVersion
        {
            get { return "3.6.0"; }
        }

        protected T CreateClient<T>(string companyid = null) where T : RemoteClientBase
        {
            var loginsession = this.GetCurrentLoginSession();
            // An empty companyid means the site's own company. With no session, an empty session
            // id is sent.
            var service = FleetServiceClientHelper.CreateClient<T>(string.IsNullOrEmpty(companyid) ? SystemParams.CompanyID : companyid, loginsession == null ? "" : loginsession.SessionID);
            service.Timeout = 300;
            return service;
        }

        protected bool CheckRight(int featureid)
        {
            // Negative ids, including the default FeatureID of -1, always pass.
            if (featureid < 0) return true;
            return CheckRight(SystemParams.CompanyID, featureid);
        }
        
        protected bool CheckRight(string custid, int featureid, Permissions per = Permissions.ReadOnly)
        {
            var user = GetCurrentUser();
            if (user == null)
                return false;

            //正式逻辑
            if (user.UserType == UserTypes.SuperAdmin)
                return true;

            if (user.UserType == UserTypes.Admin || user.UserType == UserTypes.User)
            {
                var sp = FleetServiceClientHelper.CreateClient<PermissionProvider>();
                var pers = sp.GetUserPermissions(custid, user.IID);
                if (pers.Length > 0)
                {
                    var find = pers.FirstOrDefault(x => x.Item1.Id == featureid);
                    if (find != null && find.Item2 >= per)
                        return true;
                }
            }

            return false;
        }

        protected bool CheckReadonly(string custid, int featureid)
        {
            var user = GetCurrentUser();
            if (user == null)
                return false;

            //正式逻辑
            if (user.UserType == UserTypes.SuperAdmin)
                return false;

            if (user.UserType == UserTypes.Admin )
                return false;

            if (user.UserType ==  UserTypes.User)
            {
                var sp = FleetServiceClientHelper.CreateClient<PermissionProvider>();
                var pers = sp.GetUserPermissions(custid, user.IID);
                if (pers.Length > 0)
                {
                    var find = pers.FirstOrDefault(x => x.Item1.Id == featureid);
                    if (find != null)
                    {
                        return find.Item2 == Permissions.ReadOnly;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Admins and SuperAdmins can always edit. A plain User needs an entry whose level compares
        /// at or above per, and the default per is the cast value 99999.
        /// </summary>
        protected bool CanEdit(string custid, int featureid, Permissions per = (Permissions)99999)
        {
            var user = GetCurrentUser();
            if (user == null)
                return false;

            //正式逻辑
            if (user.UserType == UserTypes.SuperAdmin || user.UserType == UserTypes.Admin)
                return true;

            if (user.UserType == UserTypes.User)
            {
                var sp = FleetServiceClientHelper.CreateClient<PermissionProvider>();
                var pers = sp.GetUserPermissions(custid, user.IID);
                if (pers.Length > 0)
                {
                    var find = pers.FirstOrDefault(x => x.Item1.Id == featureid);
                    if (find != null && find.Item2 >= per)
                        return true;
                }
            }
            return false;
        }
    }
}
