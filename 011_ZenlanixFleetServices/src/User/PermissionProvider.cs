using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Client proxy for the feature permissions of users and user groups, and the feature modules a
    /// user may open.
    /// </summary>
    public class PermissionProvider : Zenlanix.Standard.RemoteClientBase, IPermissionProvider
    {
        private static readonly string CLASSNAME = typeof(IPermissionProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(Feature), typeof(Feature[]),
            typeof(FeatureModule), typeof(FeatureModule[]),
            typeof(FeaturePermission), typeof(FeaturePermission[]),
            typeof(FeaturePermissions), typeof(FeaturePermissions[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[])
        };

        static PermissionProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public PermissionProvider(string[] servers)
            : base(servers) { }

        public PermissionProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Key is the feature id, Value its name.
        /// </summary>
        public Zenlanix.Standard.StringKeyValue[] GetAvailableFeatures(string companyid)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("GetAvailableFeatures", companyid);
        }

        public FeatureModule[] GetAvailableModules(string companyid, string useriid)
        {
            return Invoke_<FeatureModule[]>("GetAvailableModules", companyid, useriid);
        }

        public FeaturePermissions[] _GetFeaturesDefinedOnUser(string companyid, string useriid)
        {
            return Invoke_<FeaturePermissions[]>("_GetFeaturesDefinedOnUser", companyid, useriid);
        }

        public FeaturePermission[] _GetUserPermissions(string companyid, string useriid)
        {
            return Invoke_<FeaturePermission[]>("_GetUserPermissions", companyid, useriid);
        }

        public void _UpdateFeaturesForUser(string companyid, string useriid, FeaturePermissions[] features, string updatedby)
        {
            Invoke_("_UpdateFeaturesForUser", companyid, useriid, features, updatedby);
        }

        /// <summary>
        /// Each feature defined on the user (or user group) with the permissions granted for it.
        /// </summary>
        public Tuple<Feature, Permissions[]>[] GetFeaturesDefinedOnUser(string companyid, string useriid)
        {
            var items = _GetFeaturesDefinedOnUser(companyid, useriid);
            if (items == null)
                return null;
            return items.Select(i => new Tuple<Feature, Permissions[]>(i.Feature, i.Permissions)).ToArray();
        }

        /// <summary>
        /// The features the user holds, each with the permission level held.
        /// </summary>
        public Tuple<Feature, Permissions>[] GetUserPermissions(string companyid, string useriid)
        {
            var items = _GetUserPermissions(companyid, useriid);
            if (items == null)
                return null;
            return items.Select(i => new Tuple<Feature, Permissions>(i.Feature, i.Permission)).ToArray();
        }

        /// <summary>
        /// Key is the feature id, Value the permissions granted; useriid may also be a user group id.
        /// </summary>
        public void UpdateFeaturesForUser(string companyid, string useriid, KeyValuePair<int, Permissions[]>[] features, string updatedby)
        {
            FeaturePermissions[] items = features == null ? null
                : features.Select(f => new FeaturePermissions { Feature = new Feature { Id = f.Key }, Permissions = f.Value }).ToArray();
            _UpdateFeaturesForUser(companyid, useriid, items, updatedby);
        }
    }
}
