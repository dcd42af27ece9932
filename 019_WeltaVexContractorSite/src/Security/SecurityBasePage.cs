/*
 * Returns, as JSON, the navigation items the current user may see, answering the single "GETNAVS"
 * call. GetNavigations starts from the ACL list for the user, then removes curfew entries based on
 * the license and the user type.
 */
using WeltaVex.Contractor.Users;
using Ext = WeltaVex.Contractor.Machines;
using Fleet = Zenlanix.Fleet.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using WeltaVex.Contractor.Security;
using Zenlanix.Fleet.Services.Customer;

namespace WeltaVex.Contractor.Site.Security
{
    public class SecurityBasePage: ContractorBasePage
    {
        protected void ProcessRequest(string methodName)
        {
            object result = null;
            if (methodName != null)
            {
                // Upper-casing makes the match case-insensitive, so "GetNavs" and "getnavs" both
                // reach GetNavigations.
                switch (methodName.ToUpper())
                {
                    case "GETNAVS":
                        result = GetNavigations();
                        break;
                }
            }
            string jsonStr = JsonConvert.SerializeObject(result);
            this.Response.Write(jsonStr);
            this.Response.End();
        }

        private SecurityNavigateItem[] GetNavigations()
        {
            var user = GetCurrentUser();
            var items = Acl.GetSecurityNavigateItems(user).ToList();

            var license = SystemParams.GetLicense();
            // With no license, or a license with no items, none of the removals below run and the
            // ACL list is returned unchanged.
            if (license != null && license.Items.Count > 0)
            {
                var curfewItem = license.Items.FirstOrDefault(m => m.Key == "CurfewConfiguration");
                // A missing CurfewConfiguration key counts the same as a false value and hides
                // both curfew entries. Only the first item with each ID is removed.
                if (curfewItem == null || !Helper.IsTrue(curfewItem.Value))
                {
                    var i = items.FirstOrDefault(m => m.ID == "nav_curfew");
                    if (i != null)
                        items.Remove(i);
                    i = items.FirstOrDefault(m => m.ID == "nav_curfewmt");
                    if (i != null)
                        items.Remove(i);
                }
                // Any user who is not CompanyAdmin also loses nav_curfewmt, even when the license
                // enables curfews.
                if (user.UserType != UserTypes.CompanyAdmin)
                {
                    var i = items.FirstOrDefault(m => m.ID == "nav_curfewmt");
                    if (i != null)
                        items.Remove(i);
                }
            }

            return items.ToArray();
        }
    }
}
