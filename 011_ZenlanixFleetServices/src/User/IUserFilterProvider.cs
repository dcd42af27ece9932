/*
 * Declares the operations on a user's filter templates. A template is created for a user and is
 * then addressed by its int filterid, which the Set calls fill with asset ids (long), asset group
 * ids (string), asset type ids (int) or jobsite ids (long). The underscore members return
 * StringKeyValue items that UserFilterProvider converts into typed key pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// The remote service that UserFilterProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IUserFilterProvider
    {
        int AddFilterTemplate(string companyid, string useriid, string name);
        void ChangeFilterName(string companyid, int filterid, string name);
        void DeleteFilterTemplate(string companyid, int filterid);
        AssetFilterInfo[] GetAssetFilter(string companyid, int filterid);
        Zenlanix.Standard.StringKeyValue[] _GetAssetGroupFilter(string companyid, int filterid);
        Zenlanix.Standard.StringKeyValue[] _GetAssetTypeFilter(string companyid, int filterid);
        Zenlanix.Standard.StringKeyValue[] _GetFilterTemplates(string companyid, string useriid);
        /// <summary>
        /// This is the only call on an existing template that also takes useriid.
        /// </summary>
        long[] GetFilteredAssets(string companyid, int filterid, string useriid);
        Zenlanix.Standard.StringKeyValue[] _GetJobsiteFilter(string companyid, int filterid);
        void SetAssetFilter(string companyid, int filterid, long[] assetids);
        void SetAssetGroupFilter(string companyid, int filterid, string[] groupids);
        void SetAssetTypeFilter(string companyid, int filterid, int[] typeids);
        void SetJobSiteFilter(string companyid, int filterid, long[] jobsiteids);
    }
}
