using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that ShareAssetsProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IShareAssetsProvider
    {
        AssetShareInfo[] GetAssetShareInfos(string companyid, long assetid);
        SharableCustomerInfo[] GetSharableCustomers(string companyid, bool withparent);
        ShareAssetItem[] GetShareAssetList(string companyid, int shared, int onroad, bool includehidden, string filter);
        void SetShareAsset(string companyid, AssetShareInfo info);
        void SetSharableCustomers(string companyid, string[] customerids, bool sharable);
        void UnShareAsset(string companyid, long assetid);
    }
}
