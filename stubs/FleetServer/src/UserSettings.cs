// Fleet server stand-in: a user's settings and what they let him see. System parameters (also written into the
// contractor database's SYSPARAMS, where 018 reads them); the asset types of the settings (kept); a user's
// asset groups, asset types and assigned assets (kept, and for the contractor database's company written into its
// USERMACHINEGROUPMAP, USERMACHINETYPEMAP with MACHINE_TYPE, and USERMACHINEMAP, where 018's SQL reads them) and job
// sites; the assets a user sees: all for an admin or a user whose additional attribute gives all assets, else his
// assigned ones, those of his asset groups (the contractor database's MACHINEGROUPMAP) and those of his asset types;
// copies of a user with all of these; company UI styles; filter templates' assets, groups, types and job sites; a
// user's message types. An empty user id, or one that names no user, reads nothing and saves nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.Styles;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Standard;

namespace FleetStub
{
    public sealed class UserSettings
    {
        readonly FleetStore store;
        readonly SignIn signIn;
        // company + "|" + user IID -> the user's message types as last saved
        readonly Dictionary<string, MessageRestrictInfo[]> messageTypes = new Dictionary<string, MessageRestrictInfo[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The asset types of the settings are kept as saved ones (GetAssetTypes reads them).</summary>
        public UserSettings(FleetStore store, SignIn signIn, IEnumerable<AssetType> assetTypes)
        {
            this.store = store;
            this.signIn = signIn;
            foreach (var t in assetTypes ?? new AssetType[0]) store.Put(t);
        }

        AssetType[] AssetTypes => store.Find<AssetType>(t => true);

        /// <summary>The site's contractor database, or null.</summary>
        public Func<ContractorDb> Database { get; set; }

        bool Known(string useriid) => !string.IsNullOrWhiteSpace(useriid) && store.Find<UserInfo>(u => Eq(u.UID, useriid)).Length > 0;

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Runs the methods named above; false for every other one.</summary>
        public bool TryCall(MethodInfo m, object[] a, out object result)
        {
            result = null;
            var db = Database?.Invoke();
            string co = a.Length > 0 ? a[0] as string : null;
            switch (m.DeclaringType.Name + "." + m.Name)
            {
                case "ICustomerProvider.SetSystemParams":   // (companyid, paramname, value)
                    store.Call(m, a);
                    db?.SetSystemParam(co, (string)a[1], (string)a[2]);
                    return true;
                case "IAssetQueryClient.SaveUserAssetGroups":   // (companyid, useriid, groupids): the contractor database's company's in its USERMACHINEGROUPMAP only
                    if (Known((string)a[1]) && db?.SaveUserMap(co, "USERMACHINEGROUPMAP", "GROUPID", (string)a[1], ((string[])a[2] ?? new string[0]).Where(g => !string.IsNullOrEmpty(g))) != true)
                        store.Call(m, a);
                    return true;
                case "IAssetQueryClient.SaveUserAssetTypes":   // (companyid, useriid, typeids)
                case "IAssetQueryClient.SaveUserAssets":   // (companyid, useriid, assetids): the whole selection
                case "IAssetDataAdjustClient.AssignAssetsToUser":   // (companyid, useriid, assetids): added
                case "IJobSiteProvider.SaveUserJobsites":   // (companyid, useriid, jobsiteids)
                case "IAssetDataAdjustClient.RemoveAssignedAssetsFromUser":   // (companyid, useriid, assetids): taken off
                    if (!Known((string)a[1])) return true;
                    // (the generic removal takes useriid for who did it)
                    if (m.Name.StartsWith("Remove")) store.Unlink("user", (string)a[1], "asset", ((long[])a[2] ?? new long[0]).Select(x => x.ToString()), co);
                    else store.Call(m, a);
                    WriteMaps(db, co, (string)a[1]);
                    return true;
                case "IAssetDataAdjustClient.GetAssetsAssignedToUser":   // (companyid, useriid)
                    result = store.Kept<AssetListItemInfo>("asset", Known((string)a[1]) ? store.Members("user", (string)a[1], "asset", co) : new string[0]);
                    return true;
                case "IJobSiteProvider.GetUserJobsites":   // (companyid, useriid)
                    result = store.Kept<JobSiteItem>("jobsite", Known((string)a[1]) ? store.Members("user", (string)a[1], "jobsite", co) : new string[0]);
                    return true;
                case "IAssetQueryClient.GetAvailableAssetsForUsers":   // (companyid, useriid)
                    {
                        var seen = Visible(db, co, (string)a[1]);
                        result = store.Find<ContractorDb.Row>(x => x.ID > 0 && (string.IsNullOrEmpty(x.CompanyID) || Eq(x.CompanyID, co)))
                            .Select(x => x.ID).Where(id => seen == null || seen.Contains(id.ToString())).Distinct().ToArray();
                        return true;
                    }
                case "IAssetQueryClient.GetAssetListItemsByUser":   // (companyid, useriid, searchtext, vin, filterstatus, aow, machineids, jobsiteids, makeids)
                case "IAssetQueryClient.GetAssetBasicInfoByUser":   // (companyid, searchtxt, useriid, filterstatus)
                case "IAssetQueryClient.GetAssetListItem2ByUser":   // (companyid, searchtext, useriid, vin, filterstatus)
                    {
                        // The company's assets that fit the other arguments, of them those the user sees.
                        int u = Array.FindIndex(m.GetParameters(), p => p.Name == "useriid");
                        var seen = Visible(db, co, (string)a[u]);
                        var rest = (object[])a.Clone();
                        rest[u] = null;
                        var all = (Array)store.Call(m, rest);
                        var et = m.ReturnType.GetElementType();
                        var key = store.IdProp(et);
                        var items = all.Cast<object>().Where(x => seen == null || seen.Contains(Convert.ToString(key.GetValue(x)))).ToList();
                        var res = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) res.SetValue(items[i], i);
                        result = res;
                        return true;
                    }
                case "IUserQueryClient.CopyUser":   // (companyid, copyuseriid, userid, username, password, mobile, fob, copiedby)
                    {
                        signIn.TryCall(m, a, out result);
                        string from = (string)a[1], to = (string)result;
                        // the features granted to the user, his groups (USERGROUPMAP for the contractor database's company),
                        // asset groups, asset types, assigned assets, job sites, other memberships and additional attributes
                        var p = typeof(IPermissionProvider);
                        signIn.TryCall(p.GetMethod("_GetFeaturesDefinedOnUser"), new object[] { co, from }, out var features);
                        signIn.TryCall(p.GetMethod("_UpdateFeaturesForUser"), new object[] { co, to, features, a[7] }, out _);
                        var groups = db?.UserGroups(co, from);
                        if (groups != null) db.SaveUserGroups(co, to, groups);
                        var assetGroups = db?.Values(co, "select GROUPID from USERMACHINEGROUPMAP where USERIID=@p0", from);
                        if (assetGroups != null) db.SaveUserMap(co, "USERMACHINEGROUPMAP", "GROUPID", to, assetGroups);
                        store.CopyMembers("user", from, to, co);
                        WriteMaps(db, co, to);
                        var attr = store.Find<UserAdditionalAttribute>(x => Eq(x.UserIID, from)).FirstOrDefault();
                        if (attr != null)
                        {
                            attr.UserIID = to;
                            store.Put(attr);
                        }
                        return true;
                    }
                case "IStyleProvider.GetCompanyUIStyles":   // (companyid)
                    result = new CustUIStyleList { Items = store.Kept<CustUIStyle>(co).ToList() };
                    return true;
                case "IStyleProvider.DeleteCompanyUIStyle":   // (companyid, styleid)
                    store.Forget<CustUIStyle>(co, a[1]);
                    return true;
                case "IUserFilterProvider.SetAssetFilter":   // (companyid, filterid, ids): the page sends null for none, which replaces them too
                case "IUserFilterProvider.SetAssetGroupFilter":
                case "IUserFilterProvider.SetAssetTypeFilter":
                case "IUserFilterProvider.SetJobSiteFilter":
                    store.Call(m, new[] { a[0], a[1], a[2] ?? Array.CreateInstance(m.GetParameters()[2].ParameterType.GetElementType(), 0) });
                    return true;
                case "IUserFilterProvider.GetAssetFilter":   // (companyid, filterid)
                    result = store.Kept<AssetFilterInfo>("asset", store.Members("filter", Convert.ToString(a[1]), "asset", co));
                    return true;
                case "IUserFilterProvider._GetAssetGroupFilter":   // (companyid, filterid): the groups' ids and names (the contractor database's MACHINEGROUPS)
                    result = store.Members("filter", Convert.ToString(a[1]), "group", co)
                        .Select(g => new StringKeyValue { Key = g, Value = db?.Values(co, "select GROUPNAME from MACHINEGROUPS where GROUPID=@p0", g)?.FirstOrDefault() }).ToArray();
                    return true;
                case "IUserFilterProvider._GetAssetTypeFilter":   // (companyid, filterid)
                    result = store.Members("filter", Convert.ToString(a[1]), "type", co)
                        .Select(t => new StringKeyValue { Key = t, Value = AssetTypes.FirstOrDefault(x => x.ID.ToString() == t)?.Name }).ToArray();
                    return true;
                case "IUserFilterProvider._GetJobsiteFilter":   // (companyid, filterid)
                    result = store.Kept<JobSiteItem>("jobsite", store.Members("filter", Convert.ToString(a[1]), "jobsite", co))
                        .Select(j => new StringKeyValue { Key = j.ID.ToString(), Value = j.Name }).ToArray();
                    return true;
                case "IMessageProvider.UpdateMessageRestrictsForUser":   // (custid, useriid, kvs): the whole list
                    if (Known((string)a[1]))
                        lock (messageTypes) messageTypes[co + "|" + a[1]] = (MessageRestrictInfo[])a[2] ?? new MessageRestrictInfo[0];
                    return true;
                case "IMessageProvider.GetUserMessageRestricts":   // (custid, useriid)
                    lock (messageTypes) result = messageTypes.TryGetValue(co + "|" + a[1], out var kept) ? kept : new MessageRestrictInfo[0];
                    return true;
                case "IUserQueryClient.GetUserAdditionalAttribute":   // (useriid)
                case "IUserQueryClient.UpdateUserAdditionalAttribute":   // (useriid, attribute)
                    if (Known((string)a[0])) return false;   // the store's
                    return true;
            }
            return false;
        }

        // The user's asset types and assigned assets as kept, written into the contractor database's maps (its company's users).
        void WriteMaps(ContractorDb db, string co, string useriid)
        {
            db?.SaveUserMap(co, "USERMACHINETYPEMAP", "TYPEID", useriid, store.Members("user", useriid, "type", co).Select(t => (object)int.Parse(t)),
                AssetTypes.Where(t => store.Members("user", useriid, "type", co).Contains(t.ID.ToString())));
            db?.SaveUserMap(co, "USERMACHINEMAP", "MACHINEID", useriid, store.Members("user", useriid, "asset", co).Select(x => (object)long.Parse(x)));
        }

        /// <summary>
        /// The ids of the assets the user sees: null (all) for an admin or a user whose additional attribute gives all assets;
        /// else his assigned ones, those of his asset groups and those of his asset types; none for no user.
        /// </summary>
        HashSet<string> Visible(ContractorDb db, string co, string useriid)
        {
            var user = Known(useriid) ? store.Find<UserInfo>(u => Eq(u.UID, useriid))[0] : null;
            if (user == null) return new HashSet<string>();
            if (user.UserType >= UserTypes.Admin || store.Find<UserAdditionalAttribute>(x => Eq(x.UserIID, useriid)).Any(x => x.AccessAllAssets)) return null;
            var seen = new HashSet<string>(store.Members("user", useriid, "asset", co), StringComparer.OrdinalIgnoreCase);
            seen.UnionWith(db?.Values(co, "select MACHINEID from MACHINEGROUPMAP where GROUPID in (select GROUPID from USERMACHINEGROUPMAP where USERIID=@p0)", useriid) ?? new string[0]);
            var types = store.Members("user", useriid, "type", co);
            seen.UnionWith(store.Find<ContractorDb.Row>(x => types.Contains(x.TypeID.ToString())).Select(x => x.ID.ToString()));
            return seen;
        }
    }

    public sealed partial class FleetStore
    {
        /// <summary>The kept items of a kind (stem) with the ids given, read as T (of the views of one item, the fullest).</summary>
        public T[] Kept<T>(string stem, IEnumerable<string> ids)
        {
            var set = new HashSet<string>(ids, StringComparer.OrdinalIgnoreCase);
            lock (recs)
                return recs.Where(r => set.Contains(r.Id) && OfKind(r, stem)).GroupBy(r => r.Id.ToLowerInvariant())
                    .Select(g => (T)Materialize(typeof(T), g.OrderByDescending(r => r.Data.Count).First())).ToArray();
        }

        /// <summary>The kept items of type T that a company saved.</summary>
        public T[] Kept<T>(string company)
        {
            lock (recs) return recs.Where(r => r.Type == typeof(T) && Eq(Field(r.Data, "companyid"), company)).Select(r => (T)Materialize(typeof(T), r)).ToArray();
        }

        /// <summary>Removes the company's kept item of type T with the id given.</summary>
        public void Forget<T>(string company, object id)
        {
            lock (recs) recs.RemoveAll(r => r.Type == typeof(T) && Eq(r.Id, id) && Eq(Field(r.Data, "companyid"), company));
        }

        /// <summary>Takes the members given (of the member stem) from an item's memberships in the company.</summary>
        public void Unlink(string stem, string id, string memberStem, IEnumerable<string> members, string company)
        {
            lock (recs) links.RemoveAll(l => l[0] == stem && Eq(l[1], id) && l[2] == memberStem && members.Any(x => Eq(l[3], x)) && Eq(l[4], company));
        }

        /// <summary>Gives a copy of an item (the stem's, with id from) the memberships of the item in the company (a copied user's).</summary>
        public void CopyMembers(string stem, string from, string to, string company)
        {
            lock (recs) links.AddRange(links.Where(l => l[0] == stem && Eq(l[1], from) && Eq(l[4], company)).Select(l => new[] { l[0], to, l[2], l[3], l[4] }).ToList());
        }
    }
}
