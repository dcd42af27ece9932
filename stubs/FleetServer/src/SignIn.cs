// Fleet server stand-in: the plain sign-in (and the portal sign-in page's URL, a setting). Users come from the settings (and AddNewUser/CopyUser);
// an access token is "<login id>:<password>"; a session lives until LogoutWithSessionID or the
// server stops. No company has a licence: GetLicenseInfo answers one with no items and no dates, which
// the site's code takes as none, as it takes null. The users' rights: the
// features of the settings granted to a user or a group (UpdateFeaturesForUser), a user holding their
// own and their groups' (SaveUserGroups): for the company of the site's contractor database, its
// USERGROUPMAP rows (ContractorDb), for another one what SaveUserGroups gave the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Standard;

namespace FleetStub
{
    public sealed class SignIn
    {
        /// <summary>The sign-in methods: they take the session as an argument, so the request needs none.</summary>
        static readonly HashSet<string> SessionFree = new HashSet<string> { "GetNewLoginSession", "GetLoginSession", "LogoutWithSessionID", "CanEnterSite" };

        readonly FleetStore store;
        readonly string portalLoginUrl;
        readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);   // user IID -> password
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);    // session ID -> user IID
        readonly List<Feature> features;
        readonly List<FeatureModule> modules;
        // company + "|" + user IID or group ID -> feature id -> the permissions granted
        readonly Dictionary<string, Dictionary<int, Permissions[]>> granted = new Dictionary<string, Dictionary<int, Permissions[]>>(StringComparer.OrdinalIgnoreCase);

        public SignIn(FleetStore store, IEnumerable<FleetUser> users, string portalLoginUrl = null, List<Feature> features = null, List<FeatureModule> modules = null)
        {
            this.store = store;
            this.portalLoginUrl = portalLoginUrl;
            this.features = features ?? new List<Feature>();
            this.modules = modules ?? new List<FeatureModule>();
            foreach (var u in users)
            {
                store.Put(new UserInfo
                {
                    UID = u.IID, ID = u.LoginId, Name = u.Name, CompanyID = u.CompanyId, UserType = u.Type, IsForesightUser = u.Foresight,
                    Active = true, IsUser = true, AllowLoginIntoPC = true
                });
                passwords[u.IID] = u.Password;
            }
        }

        /// <summary>The site's contractor database (where its company's group memberships are kept), or null.</summary>
        public Func<ContractorDb> Database { get; set; }

        public bool NeedsSession(MethodInfo m) => !(m.DeclaringType == typeof(IUserQueryClient) && SessionFree.Contains(m.Name));

        public bool IsLive(string sessionid)
        {
            lock (sessions) return !string.IsNullOrEmpty(sessionid) && sessions.ContainsKey(sessionid);
        }

        UserInfo ByIID(string iid) => store.Find<UserInfo>(u => string.Equals(u.UID, iid, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        UserInfo ByLogin(string id) => store.Find<UserInfo>(u => string.Equals(u.ID, id, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

        UserInfo SessionUser(string sessionid)
        {
            string iid;
            lock (sessions) sessions.TryGetValue(sessionid ?? "", out iid);
            return iid == null ? null : ByIID(iid);
        }

        /// <summary>Runs the sign-in, password, portal sign-in URL and licence methods, and SaveUserGroups where the contractor database keeps the company's memberships; false for every other method.</summary>
        public bool TryCall(MethodInfo m, object[] a, out object result)
        {
            result = null;
            if (m.DeclaringType == typeof(ICustomerProvider) && m.Name == "GetLicenseInfo")
            {
                result = new Zenlanix.Fleet.Services.Customer.LicenseInfo();   // no licence: no items
                return true;
            }
            if (m.DeclaringType == typeof(IPermissionProvider))
            {
                result = Rights(m.Name, a);
                return true;
            }
            if (m.DeclaringType == typeof(IContactClient) && m.Name == "SaveUserGroups" && Database?.Invoke()?.SaveUserGroups((string)a[0], (string)a[1], (string[])a[2]) == true)
                return true;
            if (m.DeclaringType == typeof(ICustomerProvider) && m.Name == "GetPortalLoginUrl")
            {
                result = portalLoginUrl;
                return true;
            }
            if (m.DeclaringType != typeof(IUserQueryClient)) return false;
            switch (m.Name)
            {
                case "GetNewLoginSession":
                    {
                        var token = ((string)a[0] ?? "").Split(new[] { ':' }, 2);
                        var user = token.Length == 2 ? ByLogin(token[0]) : null;
                        string pwd;
                        lock (sessions)
                        {
                            if (user == null || !user.Active || !passwords.TryGetValue(user.UID, out pwd) || pwd != token[1])
                                throw new FleetError(FleetError.BadSession, "The access token is not valid.");
                            var sid = Guid.NewGuid().ToString("N");
                            sessions[sid] = user.UID;
                            result = new LoginSession { SessionID = sid, User = user };
                        }
                        return true;
                    }
                case "GetLoginSession":
                    {
                        var user = SessionUser((string)a[0]);
                        if (user == null) throw new FleetError(FleetError.BadSession, "The session is not valid; sign in again.");
                        result = new LoginSession { SessionID = (string)a[0], User = user };
                        return true;
                    }
                case "LogoutWithSessionID":
                    lock (sessions) sessions.Remove((string)a[0] ?? "");
                    return true;
                case "CanEnterSite":
                    {
                        var user = SessionUser((string)a[0]);
                        result = user != null && (user.IsForesightUser || string.Equals(user.CompanyID, (string)a[1], StringComparison.OrdinalIgnoreCase));
                        return true;
                    }
                case "GetUserByIID":
                    result = ByIID((string)a[0]);   // none (null) for an empty or unknown IID
                    return true;
                case "GetUserByUserID":
                    result = ByLogin((string)a[0]) ?? throw new FleetError(FleetError.NotFound, "No user with login ID " + a[0] + ".");
                    return true;
                case "AddNewUser":
                    {
                        var user = (UserInfo)a[0];
                        if (user == null || string.IsNullOrWhiteSpace(user.ID) || ByLogin(user.ID) != null)
                            throw new FleetError(FleetError.BadCall, "The login ID is empty or in use.");
                        var added = (UserInfo)store.Call(m, a);
                        lock (sessions) passwords[added.UID] = (string)a[1];
                        result = added;
                        return true;
                    }
                case "CopyUser":
                    {
                        // (companyid, copyuseriid, userid, username, password, mobile, fob, copiedby)
                        var from = ByIID((string)a[1]) ?? throw new FleetError(FleetError.NotFound, "No user " + a[1] + " to copy.");
                        if (string.IsNullOrWhiteSpace((string)a[2]) || ByLogin((string)a[2]) != null)
                            throw new FleetError(FleetError.BadCall, "The login ID is empty or in use.");
                        var copy = JObject.FromObject(from).ToObject<UserInfo>();
                        copy.UID = Guid.NewGuid().ToString();
                        copy.ID = (string)a[2]; copy.Name = (string)a[3]; copy.Mobile = (string)a[5]; copy.FOB = (string)a[6]; copy.CompanyID = (string)a[0];
                        store.Put(copy);
                        lock (sessions) passwords[copy.UID] = (string)a[4];
                        result = copy.UID;
                        return true;
                    }
                case "ChangePassword":
                    {
                        // (useriid, oldpassword, newpassword, sessionid): only the signed-in user, knowing the old password.
                        var user = SessionUser((string)a[3]);
                        if (user == null || !string.Equals(user.UID, (string)a[0], StringComparison.OrdinalIgnoreCase))
                            throw new FleetError(FleetError.BadSession, "The session is not the user's.");
                        lock (sessions)
                        {
                            if (!passwords.TryGetValue(user.UID, out var old) || old != (string)a[1])
                                throw new FleetError(FleetError.BadCall, "The old password is wrong.");
                            passwords[user.UID] = (string)a[2];
                        }
                        return true;
                    }
                case "ResetPassword":
                    if (ByIID((string)a[0]) == null) throw new FleetError(FleetError.NotFound, "No user " + a[0] + ".");
                    lock (sessions) passwords[(string)a[0]] = (string)a[1];
                    return true;
                case "DeleteUser":
                    store.Call(m, a);
                    lock (sessions)
                    {
                        passwords.Remove((string)a[0] ?? "");
                        foreach (var s in sessions.Where(s => string.Equals(s.Value, (string)a[0], StringComparison.OrdinalIgnoreCase)).ToList())
                            sessions.Remove(s.Key);
                    }
                    return true;
            }
            return false;
        }

        // IPermissionProvider's methods (companyid, useriid, ...): useriid may be a user group's ID.
        object Rights(string method, object[] a)
        {
            string co = (string)a[0] ?? "";
            Feature Described(int id) => features.FirstOrDefault(f => f.Id == id) ?? new Feature { Id = id };
            lock (granted)
            {
                Dictionary<int, Permissions[]> Of(string owner) => granted.TryGetValue(co + "|" + owner, out var d) ? d : new Dictionary<int, Permissions[]>();
                // A user's rights: the highest permission of each feature granted to the user or one of their groups.
                FeaturePermission[] Held(string useriid) => new[] { useriid }.Concat(Database?.Invoke()?.UserGroups(co, useriid) ?? store.Members("user", useriid, "group", co)).SelectMany(o => Of(o))
                    .Where(g => g.Value.Length > 0).GroupBy(g => g.Key).OrderBy(g => g.Key)
                    .Select(g => new FeaturePermission { Feature = Described(g.Key), Permission = g.SelectMany(x => x.Value).Max() }).ToArray();
                switch (method)
                {
                    case "_UpdateFeaturesForUser":
                        {
                            string key = co + "|" + a[1];
                            if (!granted.TryGetValue(key, out var d)) granted[key] = d = new Dictionary<int, Permissions[]>();
                            foreach (var f in (FeaturePermissions[])a[2] ?? new FeaturePermissions[0])
                            {
                                var ps = (f.Permissions ?? new Permissions[0]).Where(p => p != Permissions.None).ToArray();
                                if (ps.Length == 0) d.Remove(f.Feature.Id); else d[f.Feature.Id] = ps;
                            }
                            return null;
                        }
                    case "_GetFeaturesDefinedOnUser":
                        {
                            var d = Of((string)a[1]);
                            return features.Select(f => new FeaturePermissions { Feature = f, Permissions = d.TryGetValue(f.Id, out var ps) ? ps : new Permissions[0] }).ToArray();
                        }
                    case "_GetUserPermissions":
                        return Held((string)a[1]);
                    case "GetAvailableFeatures":
                        return features.Select(f => new StringKeyValue { Key = f.Id.ToString(), Value = f.Name, Tag = f.ModuleId.ToString() }).ToArray();
                    case "GetAvailableModules":
                        return Held((string)a[1]).Select(p => p.Feature.ModuleId).Distinct()
                            .Select(id => modules.FirstOrDefault(x => x.Id == id) ?? FeatureModule.GetModule(id)).ToArray();
                }
            }
            throw new FleetError(FleetError.BadCall, "Unknown method " + method + ".");
        }
    }
}
