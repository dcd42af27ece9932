using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// The remote service that CurfewClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ICurfewClient
    {
        void AssignAssetsToCurfew(string companyid, string curfewid, long[] assetids, string useriid);
        void AssignJobSitesToCurfew(string companyid, string curfewid, long[] jobsiteids);
        void DeleteCurfew(string companyid, string curfewid);
        AssetListItemInfo[] GetAssetsAssignedToCurfew(string companyid, string curfewid);
        CurfewJobSiteItem[] GetJobSitesAssignedToCurfew(string companyid, string curfewid);
        CurfewInfo GetCurfewInfo(string companyid, string curfewid);
        CurfewInfo[] GetCurfews(string companyid, string filter);
        void RemoveAssetsFromCurfew(string companyid, string curfewid, long[] assetids, string useriid);
        string SaveCurfew(string companyid, CurfewInfo curfew);
    }
}
