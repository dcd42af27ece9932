/*
 * Builds the module tiles and security navigation entries shown to a user.
 * GetAvailableAppModuleInfos first gets feature modules and permissions from the fleet permission
 * service. It filters them by user type and permission, attaches sub-items, then appends
 * workspaces that GetFICWorkspace reads from a separate database, skipping any whose URL is
 * already listed. GetSecurityNavigateItems reads navigation nodes from the main database and
 * rewrites the URLs of two nodes.
 */
using Zenlanix.Fleet.Services.User;
using System.Collections.Generic;
using System.Linq;

namespace WeltaVex.Contractor.Users
{
    internal class AppModulesManagement
    {
        private const string FITracker = "FITracker";
        private const string Inspect = "Inspection";
        private const string TeamIntelligence = "TeamIntelligence";
        private const string FilterQ = "FilterQ";

        /// <summary>
        /// System modules are added before workspaces, so Exists can drop a workspace whose URL
        /// collides with a system module.
        /// </summary>
        public static AppModuleInfo[] GetAvailableAppModuleInfos(UserInfo user)
        {
            // Only workspace tiles get this colour; system modules keep their own BackgroundColor.
            var uis = SystemParams.GetUIStyle(user.IID);
            var defaultBackColor = "#0078D7";
            if (uis != null && !string.IsNullOrEmpty(uis.MenuBackgroundColor))
                defaultBackColor = uis.MenuBackgroundColor;
            var appmodules = new List<AppModuleInfo>();
            var client = FleetServiceClientHelper.CreateClient<PermissionProvider>();
            var featureModules = client.GetAvailableModules(SystemParams.CompanyID, user.IID);
            var permissions = client.GetUserPermissions(SystemParams.CompanyID, user.IID);
            var modules = new List<FeatureModule>();
            modules.AddRange(featureModules);
            // If the service returns no module with Id 100, the first entry of
            // FeatureModule.Modules is inserted at the front of the list.
            if (featureModules.FirstOrDefault(m => m.Id == 100) == null)
                modules.Insert(0, FeatureModule.Modules[0]);
            foreach (var m in modules)
            {
                // The module with Id 700 is shown only to SupperAdmin users.
                if (m.Id == 700 && user.UserType != UserTypes.SupperAdmin)
                    continue;
                // The Assets module also needs an AssetMgmt entry among the user's permissions;
                // without it the tile is skipped before any sub-items are built.
                if (m.Id == (int)FeatureTypes.Assets)
                {
                    if (permissions.FirstOrDefault(p => p.Item1.Id == (int)FeatureTypes.AssetMgmt) == null) continue;
                }

                var appModuleInfo = new AppModuleInfo
                {
                    ID = m.Id.ToString(),
                    Name = m.Name,
                    Description = m.Description,
                    Url = m.Url,
                    IconPath = m.IconPath,
                    BackColor = m.BackgroundColor,
                    ForeColor = m.ForeColor,
                    OpenInNewWindow = false,
                    Visible = true,
                    ModuleType = AppModuleType.System
                };

                if (m.Id == (int)FeatureTypes.JobsitesMgmt) appModuleInfo.SubItems = appModuleInfo.GetJobsiteNavigateItems(permissions);
                else if (m.Id == (int)FeatureTypes.Maintenance) appModuleInfo.SubItems = appModuleInfo.GetMaintenanceNavigateItems(permissions, user);
                else if (m.Id == (int)FeatureTypes.Security) appModuleInfo.SubItems = appModuleInfo.GetSecurityNavigateItems(permissions, user);
                else if (m.Id == (int)FeatureTypes.Assets) appModuleInfo.SubItems = appModuleInfo.GetAssetsNavigateItems(permissions, user);
                else if (m.Id == (int)FeatureTypes.CredentialMgmt) appModuleInfo.SubItems = appModuleInfo.GetCredentialNavigateItems(permissions, user);

                // SubItems stays null for modules with no sub-item builder, and those are kept; a
                // module whose builder returns an empty list, e.g. Maintenance with no permitted
                // entries, is left out.
                if (appModuleInfo.SubItems == null || appModuleInfo.SubItems.Count > 0)
                    appmodules.Add(appModuleInfo);
            }
            // Exists checks against the growing list, so a later workspace whose URL was already
            // added is skipped as well.
            var workspaceAppModules = GetFICWorkspace(user);
            foreach (var dr in workspaceAppModules)
                if (!Exists(dr.Url, appmodules))
                {
                    dr.BackColor = defaultBackColor;
                    appmodules.Add(dr);
                }

            return appmodules.ToArray();
        }

        /// <summary>
        /// URLs compare ignoring case, so "FIC/Workspace.aspx?IID=5" matches
        /// "fic/workspace.aspx?iid=5"; the loop returns on the first match.
        /// </summary>
        private static bool Exists(string url, IEnumerable<AppModuleInfo> items)
        {
            foreach (var i in items)
                if (string.Compare(url, i.Url, true) == 0)
                    return true;
            return false;
        }

        public static AppModuleInfo[] GetFICWorkspace(UserInfo user)
        {
            // With no connection string configured, no query runs and no workspaces are returned.
            if (string.IsNullOrWhiteSpace(SystemParams.FICDbConnectionString))
                return new AppModuleInfo[0];

            // Names come from the en-us row of WorkSpaceLanguage when one exists, otherwise from
            // WSPNAME.
            var sql = "select w.IID,isnull(l.WorkSpaceName,w.WSPNAME) as WSPNAME,w.WSPDESCRIPTION from WORKSPACE w\r\n" +
                      "                left join WorkSpaceLanguage l on w.IID=l.WorkspaceIID and l.LanguageCode='en-us'\r\n" +
                      "                where (ISPUBLIC=1 or ISPUBLIC>10)";

            var ficdb = new Zenlanix.Data.FISqlConnection(SystemParams.FICDbConnectionString);
            // Readonly users see only workspaces listed for them in UserDefaultInfo with
            // UserDefaultType 0; other users see every workspace that passes the ISPUBLIC test.
            if (user.UserType == UserTypes.Readonly)
                sql = sql +
                      " and w.IID in( select ObjectValue from UserDefaultInfo where UserID={0} and UserDefaultType=0)";
            // The sort is appended after the optional filter so that ORDER BY stays last in the
            // statement.
            sql = sql + " order by isnull(l.WorkspaceName,w.WSPNAME)";

            var dt = ficdb.GetDataTableBySQL(sql, user.IID);

            var data = new List<AppModuleInfo>();
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                var item = new AppModuleInfo
                {
                    ID = dr["IID"].ToString(),
                    Name = Zenlanix.Data.FIDbAccess.GetFieldString(dr["WSPNAME"], string.Empty),
                    OpenInNewWindow = false,
                    Description = Zenlanix.Data.FIDbAccess.GetFieldString(dr["WSPDESCRIPTION"], string.Empty),
                    Visible = true
                };
                if (string.IsNullOrWhiteSpace(item.Description)) item.Description = item.Name;
                item.ForeColor = "white";
                // ID "42" gives "fic/Workspace.aspx?IID=42", which is the URL that Exists
                // compares.
                item.Url = "fic/Workspace.aspx?IID=" + item.ID;
                item.IconPath = "img/modules/pie1.png?t=0";
                item.ModuleType = AppModuleType.Workspace;

                data.Add(item);
            }

            return data.ToArray();
        }

        public static SecurityNavigateItem[] GetSecurityNavigateItems(UserInfo user)
        {
            // Read-only and common users and a null user get an empty array and no query runs.
            if (user == null || user.UserType == UserTypes.Readonly || user.UserType == UserTypes.Common)
                return new SecurityNavigateItem[0];

            var db = SystemParams.GetDbInstance();

            // Nodes with a null or 'All' SITETYPE are returned along with nodes matching the
            // customer type, in ORDERINDEX order.
            var dt = db.GetDataTableBySQL("select * from SECURITYNAVNODE where (isnull(SITETYPE,'All')='All' or SITETYPE={0}) order by ORDERINDEX", SystemParams.CustomerDetail.CustomerType);
            var items = new List<SecurityNavigateItem>();

            foreach (System.Data.DataRow r in dt.Rows)
            {
                var item = new SecurityNavigateItem
                {
                    ID = Zenlanix.Data.FIDbAccess.GetFieldString(r["NODEID"], string.Empty),
                    Title = Zenlanix.Data.FIDbAccess.GetFieldString(r["TITLE"], string.Empty),
                    IconPath = Zenlanix.Data.FIDbAccess.GetFieldString(r["ICONPATH"], string.Empty),
                    Url = Zenlanix.Data.FIDbAccess.GetFieldString(r["TARGETURL"], string.Empty)
                };
                // These node IDs are matched case-insensitively, and the stored TARGETURL is
                // replaced.
                if ("nav_dts" == item.ID.ToLower())
                    item.Url = "../fic/fic/Management/DataTablePermission.aspx";
                if ("nav_filters" == item.ID.ToLower())
                    item.Url = "../fic/fic/Management/FiltersManagement.aspx";

                items.Add(item);
            }

            return items.ToArray();
        }
    }
}
