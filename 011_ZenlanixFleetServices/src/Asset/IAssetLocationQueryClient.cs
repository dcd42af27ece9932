using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that AssetLocationQueryClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAssetLocationQueryClient
    {
        OnOffEventItem[] GetAssetOnOffTimeline(string companyid, long assetid, DateTime date);
        AssetTripInfo[] GetAssetTripLins(string companyid, long assetid, DateTime from, DateTime to);
        AssetLocationInfo[] GetAssetLocationHistory(string companyid, long assetid, DateTime from, DateTime to, bool onlytrips, string datasource);
        AssetsOnOffEvent[] GetAssetsOnOffTimeline(string companyid, long[] assetids, DateTime date);
        string[] _GetLocationPrimaryDataSource(string companyid, long assetid);
    }
}
