using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// The remote service that PermissionProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IPermissionProvider
    {
        Zenlanix.Standard.StringKeyValue[] GetAvailableFeatures(string companyid);
        FeatureModule[] GetAvailableModules(string companyid, string useriid);
        FeaturePermissions[] _GetFeaturesDefinedOnUser(string companyid, string useriid);
        FeaturePermission[] _GetUserPermissions(string companyid, string useriid);
        void _UpdateFeaturesForUser(string companyid, string useriid, FeaturePermissions[] features, string updatedby);
    }
}
