/*
 * Master-page base that turns the current user's title-bar colour into CSS custom properties and
 * builds URLs that change whenever a static file changes. GetUIStyle resolves the user from the
 * request's session id. Only when a user is found does it fill StyleVariables, and also
 * CanExportFile when ExportModule is true, so anonymous requests keep the defaults. GetUrl appends
 * the file's last write time in ticks as a query value.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    public class CommonBase : System.Web.UI.MasterPage
    {
        protected virtual bool ExportModule
        {
            get { return false; }
        }

        /// <summary>
        /// Lower-case "true" or "false" text, filled only for export pages with a known user.
        /// </summary>
        protected string CanExportFile = "false";
        protected string StyleVariables = "";
        protected virtual StyleInfo GetUIStyle()
        {

            var sessionid = Web.WeltaVexBasePage.GetLoginSessionID(Request);
            var user = Users.UserManagement.GetUserBySessionID(sessionid);

            Zenlanix.Fleet.Services.Styles.CustUIStyle style = null;
            if (user != null)
            {
                if (this.ExportModule)
                {
                    CanExportFile = FI.FIC.FICHostEnvironment.CanExportToFile(user.IID).ToString().ToLower();
                }
                style = SystemParams.GetUIStyle(user.IID);

                string color;
                if (style != null) color = style.TitleBarColor;
                else color = "#f78e1e";

                string bgcolor, txtcolor;
                var ctlbgcolor = "lightgray";
                try
                {
                    // With the default "#f78e1e", the channels are R=247, G=142 and B=30.
                    // Luminance is 0.299*247 + 0.587*142 + 0.114*30 ≈ 160.6.
                    var col = System.Drawing.ColorTranslator.FromHtml(color);
                    bgcolor = $"rgb({col.R} {col.G} {col.B}/60%)";
                    var luminance = 0.299 * col.R + 0.587 * col.G + 0.114 * col.B;

                    // 160.6 is not below 127.5, so the title text is dark (#0f0f0f). It is below
                    // 221, so the control background uses the title colour itself; only very light
                    // colours fall back to lightgray.
                    txtcolor = luminance < 127.5 ? "#f0f0f0" : "#0f0f0f";
                    ctlbgcolor = luminance < 221 ? color : "lightgray";
                }
                catch
                {
                    // An unparseable colour gets the same values the default colour would produce.
                    bgcolor = "rgb(247 142 30/60%)";
                    txtcolor = "#0f0f0f";
                    ctlbgcolor = "lightgray";
                }

                StyleVariables = "--title-color: " + txtcolor + "; --title-bg-color: " + color + "; --title-bg-opacity-color: " + bgcolor + ";--title-ctrlbg-color: " + ctlbgcolor + "; ";
            }

            return new StyleInfo() { User = user, Style = style };
        }

        protected string GetUrl(string file)
        {
            string appRoot;
            if (HttpContext.Current.Handler is System.Web.UI.Page p)
                appRoot = p.ResolveUrl("~/") + file;
            else
                appRoot = HttpContext.Current.Request.ApplicationPath + "/" + file;
            // For "css/site.css" the result is like "/app/css/site.css?t=<ticks>". A missing file
            // or any path or IO error leaves the URL without the query value.
            try
            {
                var cssfile = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, file);
                if (File.Exists(cssfile))
                {
                    return appRoot + "?t=" + File.GetLastWriteTimeUtc(cssfile).Ticks;
                }
            }
            catch (Exception)
            {
            }

            return appRoot;
        }
    }

    public class StyleInfo
    {
        public Users.UserInfo User { get; set; }
        public Zenlanix.Fleet.Services.Styles.CustUIStyle Style { get; set; }
    }
}
