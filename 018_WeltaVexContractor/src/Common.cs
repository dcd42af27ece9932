/*
 * Supplies the cookie names the site uses and builds cache-busting URLs for files under the
 * application's fic folder. Each cookie name is computed on first read and then kept in a static
 * field. The remember, period and theme names are built by appending a suffix to the login-session
 * name, so changing that base renames all four. GenerateUrl resolves the virtual URL from the
 * current request and, when the matching physical file exists, appends the file's last-write time
 * in UTC ticks as a query string.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace WeltaVex.Contractor
{
    public class Common
    {

        /// <summary>
        /// Each backing field stays null until its property is first read; concurrent first reads
        /// all compute the same constant, so a race only repeats the assignment.
        /// </summary>
        static string _LoginSessionCookieName;
        static string _LanguageCookieName;
        static string _RememberCookieName;
        static string _FrsPeriodCookieName;
        static string _FrsThemeCookieName;

        public Common()
        {
            
        }


        public static string LoginSessionCookieName
        {
            get
            {
                if (_LoginSessionCookieName == null)
                {
                    _LoginSessionCookieName = "iiabc_";
                }
                return _LoginSessionCookieName;
            }
        }

        public static string LanguageCookieName
        {
            get
            {
                if (_LanguageCookieName == null)
                {
                    _LanguageCookieName = "iiabc_lang";
                }
                return _LanguageCookieName;
            }
        }


        public static string RememberCookieName
        {
            get
            {
                if (_RememberCookieName == null)
                {
                    // Reads the LoginSessionCookieName property rather than its field, so the base
                    // name is filled in first when it has not been read yet.
                    _RememberCookieName = LoginSessionCookieName + "RemberUser";
                }
                return _RememberCookieName;
            }
        }

        public static string FrsPeriodCookieName
        {
            get
            {
                if (_FrsPeriodCookieName == null)
                {
                    _FrsPeriodCookieName = LoginSessionCookieName + "Period";
                }
                return _FrsPeriodCookieName;
            }
        }
        public static string FrsThemeCookieName
        {
            get
            {
                if (_FrsThemeCookieName == null)
                {
                    _FrsThemeCookieName = LoginSessionCookieName + "FrsTheme";
                }
                return _FrsThemeCookieName;
            }
        }

        //to bust brower javascript cached.
        public static string GenerateUrl(string file)
        {
            string url;
            // ResolveUrl needs a Page, so any other handler falls back to the request's
            // ApplicationPath plus "/fic/".
            Page p = HttpContext.Current.Handler as System.Web.UI.Page;
            if (p != null)
            {
                url = p.ResolveUrl("~/") + "fic/" + file;
            }
            else
            {
                url = HttpContext.Current.Request.ApplicationPath + "/fic/" + file;
            }

            // A failure while locating the physical file is swallowed, and the URL is returned
            // without the version query.
            try
            {
                string fullphysicalpath = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "fic/" + file);
                if (File.Exists(fullphysicalpath))
                {
                    // The tick count changes whenever the file is rewritten, so the browser sees a
                    // new URL and fetches the new file instead of a cached copy; for example
                    // "app.js" becomes ".../fic/app.js?t=<ticks>".
                    url = url + "?t=" + File.GetLastWriteTimeUtc(fullphysicalpath).Ticks.ToString();
                }
            }
            catch (Exception)
            {
            }
            return url;
        }
    }
}
