using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that AssetClassProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAssetClassProvider
    {
        AssetMake[] GetAssetMakes(string companyid);
        AssetModel[] GetAssetModels(int makeid, string companyid);
        AssetType[] GetAssetTypes(string companyid);
        string GetDefaultMachineTypeIconUrl();
        string GetMachineMovingIconUrl();
        string GetMachineTypeIconUrl();
        AssetMake UpdateOrCreateMake(int makeid, string name, string useriid);
        AssetModel UpdateOrCreateModel(int makeid, int modelid, string name, int typeid, string useriid);
    }
}
