/*
 * Supplies filter values for FI.FIC filter types. Two special global filters are identified by
 * reserved IDs. GetSpecialGlobalFilterValuesByUser checks the filter ID and the user, then sends
 * the request to either the asset query or the jobsite query, both fleet service calls scoped to
 * SystemParams.CompanyID. Filter templates and the assets each template selects come separately
 * from UserFilterProvider. Every result is copied into an object[] so callers get one shape
 * regardless of the element type.
 */
using FI.FIC;
using Zenlanix.Fleet.Services.Asset;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaVex.Contractor
{
    public class FICSpecialGolbalFilterManager
    {
        /// <summary>
        /// Reserved filter IDs, compared case-insensitively wherever they are matched.
        /// </summary>
        private const string ASSETID = "00000000-0000-0000-0000-000000000001";
        private const string JOBSITEID = "00000000-0000-0000-0000-000000000002";
        /// <summary>
        /// IsValidId checks against this array, so an entry added here without a matching branch
        /// below yields an empty array.
        /// </summary>
        public static readonly SpecialGlobalFilterInfo[] GlobalFilters = new SpecialGlobalFilterInfo[]
        {
            new SpecialGlobalFilterInfo(){
                IID=ASSETID,
                DisplayName="Available Assets",
                Description="Available Assets",
                DataType=FilterDataType.Collection,
            },
            new SpecialGlobalFilterInfo(){
                IID=JOBSITEID,
                DisplayName="Available Jobsites",
                Description="Available Jobsites",
                DataType=FilterDataType.Collection,
            }
        };
        private static bool IsValidId(string id)
        {

            foreach (var g in GlobalFilters)
            {
                if (string.Equals(id, g.IID, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        public static object[] GetSpecialGlobalFilterValuesByUser(string useriid, string filterid)
        {
            // An unknown filter ID or a blank user yields an empty array, never null.
            if (!IsValidId(filterid))
            {
                return new object[0];
            }
            if (string.IsNullOrWhiteSpace(useriid))
            {
                return new object[0];
            }
            if (string.Equals(filterid, ASSETID, StringComparison.OrdinalIgnoreCase))
            {
                return GetAvailableAssets(useriid);
            }

            if (string.Equals(filterid,JOBSITEID,StringComparison.OrdinalIgnoreCase))
            {
                return GetAvailableJobSites(useriid);
            }

            return new object[0];
        }

        /// <summary>
        /// Boxes each asset element as the service returns it.
        /// </summary>
        private static object[] GetAvailableAssets(string useriid)
        {
            var svc = FleetServiceClientHelper.CreateClient<AssetQueryClient>();
            var assets = svc.GetAvailableAssetsForUsers(SystemParams.CompanyID, useriid);
            var ret = new object[assets.Length];
            for (var i = 0; i < assets.Length; i++)
            {
                ret[i] = assets[i];
            }
            return ret;
        }

        /// <summary>
        /// Keeps only the ID of each jobsite, not the whole item.
        /// </summary>
        private static object[] GetAvailableJobSites(string useriid)
        {
            var  svc = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.JobSite.JobSiteProvider>();
            var items = svc.GetUserJobsites(SystemParams.CompanyID, useriid);
            var ret = new object[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                ret[i] = items[i].ID;
            }
            return ret;
        }
         /// <summary>
         /// Turns each key/value pair from the service into a template with key as IID and value as
         /// DisplayName, always of Collection type.
         /// </summary>
         public static FilterTemplateInfo[] GetFilterTemplates(string useriid)
        {
            var svc = FleetServiceClientHelper.CreateClient<global::Zenlanix.Fleet.Services.User.UserFilterProvider>();
            var ret = svc.GetFilterTemplates(SystemParams.CompanyID, useriid);
            var lst = new List<FilterTemplateInfo>();

            foreach(var fi in ret)
            {
                var fit = new FilterTemplateInfo();
                fit.IID = fi.Key;
                fit.DisplayName = fi.Value;
                fit.DataType = FilterDataType.Collection;

                lst.Add(fit);
            }

            return lst.ToArray();
        }
        /// <summary>
        /// The filter ID here is numeric, unlike the string IDs of the special filters; a null or
        /// empty service result becomes an empty array.
        /// </summary>
        public static object[] GetFilterValues(string useriid, int filterid)
        {
            var svc = FleetServiceClientHelper.CreateClient<global::Zenlanix.Fleet.Services.User.UserFilterProvider>();
            var ret = svc.GetFilteredAssets(SystemParams.CompanyID, filterid, useriid);
            if (ret == null || ret.Length == 0)
                return new object[0];
            var retObj = new object[ret.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                retObj[i] = ret[i];
            }
            return retObj;
        }
    }
}
