/*
 * Loads harsh driving events for the configured company from the fleet OTR configuration service,
 * narrows them to the assets the requesting user may see and to an optional search text, and
 * toggles an event's exclusion. Both operations create a service client from the session ID on
 * each call. The listing also looks up the user to decide whether asset filtering applies.
 */
using Zenlanix.Fleet.Services.OTRConfig;
using WeltaVex.Contractor.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaVex.Contractor.OTRConfig
{
    /// <summary>
    /// Carries the log and asset IDs, the current exclusion flag and the notes that
    /// ExcludedHarshDrivingEvents sends to the service.
    /// </summary>
    public class HarshDrivintClient
    {
        public long LogID { get; set; }
        public long AssetID { get; set; }
        public bool Excluded { get; set; }
        public string Notes { get; set; }
    }

    public class HarshDrivingManagement
    {
        static public HarshDrivingItem[] GetHarshDrivingEvents(string sessionid, DateTime startdate, DateTime enddate, String searchtxt, string useriid)
        {
            var items = FleetServiceClientHelper.CreateClient<OTRConfigClient>(sessionid).GetHarshDrivingEvents(SystemParams.CompanyID, startdate, enddate);
            // Returns an empty array, never null, when the service has no events for the date
            // range.
            if (items == null || items.Length == 0)
                return new HarshDrivingItem[0];

            long[] assetids = null;
            var user = UserManagement.GetUserByIID(useriid);
            // Users below SystemAdministrator get the list of asset IDs they may view;
            // administrators leave assetids null and see every asset.
            if (user.UserType < UserTypes.SystemAdministrator)
                assetids = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(sessionid).GetAvailableAssetsForUsers(SystemParams.CompanyID, useriid);

            List<HarshDrivingItem> ls = new List<HarshDrivingItem>();
            foreach (var item in items)
            {
                if (user.UserType < UserTypes.SystemAdministrator)
                {
                    if (!assetids.Contains(item.AssetID))
                        continue;
                }
                HarshDrivingItem hdi = new HarshDrivingItem();
                Helper.CloneProperty(hdi, item);
                // With search text, an event is kept if any of the listed identity,
                // make/model/type or address fields matches through Helper.Contains; time, event
                // type and country are not searched.
                if (!string.IsNullOrEmpty(searchtxt))
                {
                    if (Helper.Contains(hdi.VIN, searchtxt) || Helper.Contains(hdi.AssetID.ToString(), searchtxt) || Helper.Contains(hdi.Name, searchtxt) || Helper.Contains(hdi.Name2, searchtxt) || Helper.Contains(hdi.MakeName, searchtxt)
                        || Helper.Contains(hdi.TypeName, searchtxt) || Helper.Contains(hdi.ModelName, searchtxt)
                        || Helper.Contains(hdi.Street, searchtxt) || Helper.Contains(hdi.City, searchtxt) || Helper.Contains(hdi.State, searchtxt) || Helper.Contains(hdi.PostalCode, searchtxt))
                    {
                        ls.Add(hdi);
                    }
                }
                else
                    ls.Add(hdi);
            }

            return ls.ToArray();
        }

        static public void ExcludedHarshDrivingEvents(string sessionid, HarshDrivintClient hd, string useriid)
        {
            long[] logids = new long[] { hd.LogID };
            var svc = FleetServiceClientHelper.CreateClient<OTRConfigClient>(sessionid);
            // hd.Excluded is taken as the event's current state, so the call flips it: an excluded
            // event is included again and any other event is excluded, with its single log ID sent
            // in an array.
            if (hd.Excluded)
                svc.IncludedHarshDrivingEvents(SystemParams.CompanyID, hd.AssetID, logids, useriid, hd.Notes);
            else
                svc.ExcludedHarshDrivingEvents(SystemParams.CompanyID, hd.AssetID, logids, useriid, hd.Notes);
        }
    }
}
