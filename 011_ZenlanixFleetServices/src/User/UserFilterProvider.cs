using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Client proxy for a user's filter templates: named sets of assets, asset groups, asset types
    /// and jobsites.
    /// </summary>
    public class UserFilterProvider : Zenlanix.Standard.RemoteClientBase, IUserFilterProvider
    {
        private static readonly string CLASSNAME = typeof(IUserFilterProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetFilterInfo), typeof(AssetFilterInfo[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[])
        };

        static UserFilterProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public UserFilterProvider(string[] servers)
            : base(servers) { }

        public UserFilterProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new template.
        /// </summary>
        public int AddFilterTemplate(string companyid, string useriid, string name)
        {
            return Invoke_<int>("AddFilterTemplate", companyid, useriid, name);
        }

        public void ChangeFilterName(string companyid, int filterid, string name)
        {
            Invoke_("ChangeFilterName", companyid, filterid, name);
        }

        public void DeleteFilterTemplate(string companyid, int filterid)
        {
            Invoke_("DeleteFilterTemplate", companyid, filterid);
        }

        public AssetFilterInfo[] GetAssetFilter(string companyid, int filterid)
        {
            return Invoke_<AssetFilterInfo[]>("GetAssetFilter", companyid, filterid);
        }

        public Zenlanix.Standard.StringKeyValue[] _GetAssetGroupFilter(string companyid, int filterid)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("_GetAssetGroupFilter", companyid, filterid);
        }

        public Zenlanix.Standard.StringKeyValue[] _GetAssetTypeFilter(string companyid, int filterid)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("_GetAssetTypeFilter", companyid, filterid);
        }

        public Zenlanix.Standard.StringKeyValue[] _GetFilterTemplates(string companyid, string useriid)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("_GetFilterTemplates", companyid, useriid);
        }

        /// <summary>
        /// Ids of the assets of the template that the user may see.
        /// </summary>
        public long[] GetFilteredAssets(string companyid, int filterid, string useriid)
        {
            return Invoke_<long[]>("GetFilteredAssets", companyid, filterid, useriid);
        }

        public Zenlanix.Standard.StringKeyValue[] _GetJobsiteFilter(string companyid, int filterid)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("_GetJobsiteFilter", companyid, filterid);
        }

        public void SetAssetFilter(string companyid, int filterid, long[] assetids)
        {
            Invoke_("SetAssetFilter", companyid, filterid, assetids);
        }

        public void SetAssetGroupFilter(string companyid, int filterid, string[] groupids)
        {
            Invoke_("SetAssetGroupFilter", companyid, filterid, groupids);
        }

        public void SetAssetTypeFilter(string companyid, int filterid, int[] typeids)
        {
            Invoke_("SetAssetTypeFilter", companyid, filterid, typeids);
        }

        public void SetJobSiteFilter(string companyid, int filterid, long[] jobsiteids)
        {
            Invoke_("SetJobSiteFilter", companyid, filterid, jobsiteids);
        }

        /// <summary>
        /// Key is the asset group id, Value its name.
        /// </summary>
        public KeyValuePair<string, string>[] GetAssetGroupFilter(string companyid, int filterid)
        {
            return ToPairs(_GetAssetGroupFilter(companyid, filterid), k => k);
        }

        /// <summary>
        /// Key is the asset type id, Value its name.
        /// </summary>
        public KeyValuePair<int, string>[] GetAssetTypeFilter(string companyid, int filterid)
        {
            return ToPairs(_GetAssetTypeFilter(companyid, filterid), int.Parse);
        }

        /// <summary>
        /// The user's templates: Key is the template id, Value its name.
        /// </summary>
        public KeyValuePair<int, string>[] GetFilterTemplates(string companyid, string useriid)
        {
            return ToPairs(_GetFilterTemplates(companyid, useriid), int.Parse);
        }

        /// <summary>
        /// Key is the jobsite id, Value its name.
        /// </summary>
        public KeyValuePair<long, string>[] GetJobsiteFilter(string companyid, int filterid)
        {
            return ToPairs(_GetJobsiteFilter(companyid, filterid), long.Parse);
        }

        /// <summary>
        /// The pairs travel as StringKeyValue items (Key the id as text, Value the name); null stays null.
        /// </summary>
        private static KeyValuePair<TKey, string>[] ToPairs<TKey>(Zenlanix.Standard.StringKeyValue[] items, Func<string, TKey> parsekey)
        {
            if (items == null)
                return null;
            return items.Select(i => new KeyValuePair<TKey, string>(parsekey(i.Key), i.Value)).ToArray();
        }
    }
}
