/*
 * Serves the credentials section's navigation list as JSON: ProcessRequest accepts "GETNAVS" in
 * any letter case and returns the built items. Any other name gets the JSON literal null. The
 * fixed list from GetNavigateItems is pruned by a license flag before it is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WeltaVex.Contractor.Users;

namespace WeltaVex.Contractor.Site.Credentials
{
    public class CredentialsBasePage : ContractorBasePage
    {
        protected void ProcessRequest(string methodName)
        {
            object retData = null;
            // The name is upper-cased, so "getNavs" and "GETNAVS" both match; a null name skips
            // the switch.
            switch (methodName?.ToUpper())
            {
                case "GETNAVS":
                    retData = GetNavigations();
                    break;
            }
            string resp = Newtonsoft.Json.JsonConvert.SerializeObject(retData);
            Response.Write(resp);
            Response.End();
        }

        CredentialNavigateItem[] GetNavigations()
        {
            var items = GetNavigateItems();
            var license = SystemParams.GetLicense();
            // Pruning only happens when a license with at least one item exists; a null or empty
            // license leaves the list as built.
            if (license != null && license.Items.Count > 0)
            {
                var license_jdnot = license.Items.FirstOrDefault(m => m.Key == "JohnDeereNotifications");
                // The entry is removed unless the license has a JohnDeereNotifications key whose
                // value Helper.IsTrue accepts.
                if (license_jdnot == null || !Helper.IsTrue(license_jdnot.Value))
                {
                    var jdnot_item = items.FirstOrDefault(m => m.ID == "nav_jdnotification");
                    items.Remove(jdnot_item);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Builds a new list of three entries on each call, in display order: Credentials, JD Link,
        /// API Credentials.
        /// </summary>
        public static List<CredentialNavigateItem> GetNavigateItems()
        {
            var items = new List<CredentialNavigateItem>();

            var navItem = new CredentialNavigateItem();
            navItem.ID = "nav_credential";
            navItem.Title = "Credentials";
            navItem.Url = "ManageCredential.aspx";
            navItem.IconPath = "img/credential.png";
            items.Add(navItem);

            navItem = new CredentialNavigateItem();
            navItem.ID = "nav_jdlink";
            navItem.Title = "JD Link";
            navItem.Url = "ManageJDLink.aspx";
            navItem.IconPath = "img/jdlink.png";
            items.Add(navItem);

            navItem = new CredentialNavigateItem();
            navItem.ID = "nav_apicredential";
            navItem.Title = "API Credentials";
            navItem.Url = "ManageAPICredential.aspx";
            navItem.IconPath = "img/apicredential.png";
            items.Add(navItem);
            return items;
        }
    }
}
