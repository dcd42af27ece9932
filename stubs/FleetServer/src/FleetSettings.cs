// Fleet server stand-in: its settings (App.config appSettings, or set by a test):
//   Urls            addresses to listen at, ';'-separated (http://127.0.0.1:<port>/<path>/)
//   RequireSession  true: a request without a session is refused too (default false: only unknown sessions are)
//   PortalLoginUrl  the portal's sign-in page, which GetPortalLoginUrl answers (where the site sends a request without a session);
//                   relative: to the first of Urls
//   company:<id>    the name of a company the server knows, then |Dealer and/or |Contractor (its type)
//   TimeZone        the time zone (id) of the companies it knows (default UTC)
//   ContractorDb    the site's contractor database (a SQL Server connection string), where its company's users and assets are written (ContractorDb.cs)
//                   and whose FIC database its FIC workspaces and charts are read from (FicObjects.cs); none when empty
//   user:<login id> password|name|company id|user IID|user type (a Zenlanix.Fleet.Services.User.UserTypes name)|foresight
//   feature:<id>    name|module id: a feature that rights are granted on (GetAvailableFeatures, the users' and groups' features)
//   module:<id>     name|url|icon path: a module of such features (GetAvailableModules)
//   assettype:<id>  name: an asset type (GetAssetTypes), which a user's asset types are chosen from (UserSettings.cs)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Zenlanix.Fleet.Services.User;

namespace FleetStub
{
    public sealed class FleetUser
    {
        public string LoginId, Password, Name, CompanyId, IID;
        public UserTypes Type = UserTypes.Admin;
        public bool Foresight;
    }

    public sealed class FleetSettings
    {
        public const string DefaultUrl = "http://127.0.0.1:8090/fleet/";
        public List<string> Urls = new List<string>();
        public bool RequireSession;
        public string PortalLoginUrl;
        public string TimeZone = "UTC";
        public string ContractorDb;
        public Dictionary<string, string> Companies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<FleetUser> Users = new List<FleetUser>();
        public List<Feature> Features = new List<Feature>();
        public List<FeatureModule> Modules = new List<FeatureModule>();
        public List<Zenlanix.Fleet.Services.Asset.AssetType> AssetTypes = new List<Zenlanix.Fleet.Services.Asset.AssetType>();

        public static FleetSettings From(NameValueCollection s)
        {
            var res = new FleetSettings();
            res.Urls.AddRange((s["Urls"] ?? DefaultUrl).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()));
            res.RequireSession = string.Equals(s["RequireSession"], "true", StringComparison.OrdinalIgnoreCase);
            res.PortalLoginUrl = s["PortalLoginUrl"];
            res.TimeZone = s["TimeZone"] ?? res.TimeZone;
            res.ContractorDb = s["ContractorDb"];
            foreach (var key in s.AllKeys)
            {
                if (key.StartsWith("company:", StringComparison.OrdinalIgnoreCase))
                    res.Companies[key.Substring(8)] = s[key];
                else if (key.StartsWith("feature:", StringComparison.OrdinalIgnoreCase))
                {
                    var f = (s[key] + "|").Split('|');
                    res.Features.Add(new Feature { Id = int.Parse(key.Substring(8)), Name = f[0], ModuleId = int.TryParse(f[1], out int m) ? m : 0 });
                }
                else if (key.StartsWith("module:", StringComparison.OrdinalIgnoreCase))
                {
                    var f = (s[key] + "||").Split('|');
                    res.Modules.Add(new FeatureModule { Id = int.Parse(key.Substring(7)), Name = f[0], Url = f[1], IconPath = f[2] });
                }
                else if (key.StartsWith("assettype:", StringComparison.OrdinalIgnoreCase))
                    res.AssetTypes.Add(new Zenlanix.Fleet.Services.Asset.AssetType { ID = int.Parse(key.Substring(10)), Name = s[key] });
                else if (key.StartsWith("user:", StringComparison.OrdinalIgnoreCase))
                {
                    var f = (s[key] + "|||||").Split('|');
                    res.Users.Add(new FleetUser
                    {
                        LoginId = key.Substring(5), Password = f[0], Name = f[1], CompanyId = f[2],
                        IID = string.IsNullOrWhiteSpace(f[3]) ? Guid.NewGuid().ToString() : f[3],
                        Type = Enum.TryParse(f[4], true, out UserTypes t) ? t : UserTypes.Admin,
                        Foresight = string.Equals(f[5], "foresight", StringComparison.OrdinalIgnoreCase)
                    });
                }
            }
            return res;
        }
    }
}
