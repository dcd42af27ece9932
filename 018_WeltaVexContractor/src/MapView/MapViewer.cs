/*
 * Builds the contractor id/name list that a user may see. Admin and SupperAdmin users get every
 * contractor from SystemParams. All other users get only the contractors whose ids appear in their
 * ACL list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.MapView;
using WeltaVex.Contractor.Users;

namespace WeltaVex.Contractor.MapView
{
    public static class MapViewer
    {
        public static KeyValuePair<string, string>[] GetContractors(string useriid)
        {
            var user = UserManagement.GetUserByIID(useriid);

            var allcustomers = SystemParams.GetContractors();

            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            // For other users, the result keeps the order of allcustomers, not the order of the
            // ACL list.
            if (user.UserType == UserTypes.Admin || user.UserType == UserTypes.SupperAdmin)
            {
                foreach (var c in allcustomers)
                {
                    result.Add(new KeyValuePair<string, string>(c.ID, c.Name));
                }
            }
            else
            {
                string[] availablecustomers = Acl.GetUserAvailableContractors(useriid);

                foreach (var c in allcustomers)
                {
                    foreach (var customerid in availablecustomers)
                    {
                        // Ids are compared without regard to case. The break stops a contractor
                        // from being added twice when the ACL list contains its id more than once.
                        if (String.Compare(c.ID, customerid, true) == 0)
                        {
                            result.Add(new KeyValuePair<string, string>(c.ID, c.Name));
                            break;
                        }
                    }
                }
            }

            return result.ToArray();
        }
    }
}
