/*
 * Builds the navigation menus for each module of a web application. AppModuleInfo holds one
 * module's display settings and its base Url. Each Get...NavigateItems method creates NavigateItem
 * entries whose Url is that base, then "#", then the item ID, and keeps only the entries the
 * caller may see. Permission checks look for a tuple whose Feature Id equals a fixed number; some
 * entries also depend on license items, the dealer flag in SystemParams, or the user's type. The
 * order of Add calls is the order of the returned menu.
 */
using Zenlanix.Fleet.Services.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaVex.Contractor.Users
{
    public class AppModuleInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Base address shared by every item this module builds; when it is null, C# string
        /// concatenation treats it as empty, so each item's Url becomes just "#" plus its ID.
        /// </summary>
        public string Url { get; set; }
        public string IconPath { get; set; }
        public string BackColor { get; set; }
        public string ForeColor { get; set; }
        public bool OpenInNewWindow { get; set; }
        public AppModuleType ModuleType { get; set; }
        /// <summary>
        /// None of the shown methods fill this list; they return new lists instead.
        /// </summary>
        public List<NavigateItem> SubItems { get; set; }

        /// <summary>
        /// Returns an empty list unless the license item "JobSites" passes Helper.IsTrue. pmss must
        /// not be null, because FirstOrDefault throws on a null source. With "JobsiteDispatch" also
        /// true, the order is Jobsite Requirements, Dispatch Requests, Jobsites, Scheduler
        /// (features 120, 130, 100, 140); without it, only Jobsites can appear.
        /// </summary>
        public List<NavigateItem> GetJobsiteNavigateItems(Tuple<Feature, Permissions>[] pmss)
        {
            List<NavigateItem> items = new List<NavigateItem>();

            var license = SystemParams.GetLicense();

            // If several license items share a key, the first one decides.
            var js = license.Items.FirstOrDefault(m => m.Key == "JobSites");
            if (js == null || !Helper.IsTrue(js.Value))
                return items;

            // A fresh NavigateItem is created for every entry because the list stores references.
            // Reusing one instance would leave every added entry showing the last title and URL.
            NavigateItem item = null;

            var jsdItem = license.Items.FirstOrDefault(m => m.Key == "JobsiteDispatch");
            if (jsdItem != null && Helper.IsTrue(jsdItem.Value))
            {
                item = new NavigateItem();
                item.ID = "nav_jobsiterequirements";
                item.FeatureID = 120;
                item.Title = "Jobsite Requirements";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "JobSiteRequirements.aspx";
                item.IconPath = "img/jobsiterequirements.png";
                // Only the Feature Id is matched; the Permissions half of the tuple is never read,
                // so any tuple for feature 120 is enough. The item is built even when it is not
                // added.
                if (pmss.FirstOrDefault(m => m.Item1.Id == 120) != null)
                    items.Add(item);

                item = new NavigateItem();
                item.ID = "nav_dispatchrequests";
                item.FeatureID = 130;
                item.Title = "Dispatch Requests";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "DispatchRequests.aspx";
                item.IconPath = "img/dispatch.png";
                if (pmss.FirstOrDefault(m => m.Item1.Id == 130) != null)
                    items.Add(item);
            }

            item = new NavigateItem();
            item.ID = "nav_jobsitemanage";
            item.FeatureID = 100;
            item.Title = "Jobsites";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "JobSiteManage.aspx";
            item.IconPath = "img/jobsite.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 100) != null)
                items.Add(item);

            // The dispatch condition is tested a second time so that Scheduler comes after
            // Jobsites in the menu rather than beside the other dispatch entries.
            if (jsdItem != null && Helper.IsTrue(jsdItem.Value))
            {
                item = new NavigateItem();
                item.ID = "nav_scheduler";
                item.FeatureID = 140;
                item.Title = "Scheduler";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "SchedulerManagement.aspx";
                item.IconPath = "img/scheduler.png";
                if (pmss.FirstOrDefault(m => m.Item1.Id == 140) != null)
                    items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Builds the maintenance menu in a fixed order. Each entry is gated by its own feature,
        /// except where noted below. user must not be null, because its UserType is read.
        /// </summary>
        public List<NavigateItem> GetMaintenanceNavigateItems(Tuple<Feature, Permissions>[] pmss, UserInfo user)
        {
            List<NavigateItem> items = new List<NavigateItem>();

            NavigateItem item = new NavigateItem();
            item.ID = "nav_workorder";
            item.FeatureID = 210;
            item.Title = "Work Order";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "WorkOrderMaintenance.aspx";
            item.IconPath = "img/workorder.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 210) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_workorderhis";
            item.FeatureID = 250;
            item.Title = "Work Order History";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "WorkOrderHistory.aspx";
            item.IconPath = "img/workorderhis.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 250) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_alertsmanagement";
            item.FeatureID = 200;
            item.Title = "Alerts Management";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "AlertsManagement.aspx";
            item.IconPath = "img/alert.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 200) != null)
                items.Add(item);

            // Alert Mappings reuses feature 200 and the alert icon. It needs both the SupperAdmin
            // user type and the feature 200 tuple. An Admin with feature 200 sees Alerts
            // Management but not this entry.
            if (user.UserType == UserTypes.SupperAdmin)
            {
                item = new NavigateItem();
                item.ID = "nav_alertsmappings";
                item.FeatureID = 200;
                item.Title = "Alert Mappings";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "AlertsMapping.aspx";
                item.IconPath = "img/alert.png";
                if (pmss.FirstOrDefault(m => m.Item1.Id == 200) != null)
                    items.Add(item);
            }

            item = new NavigateItem();
            item.ID = "nav_maintenanceschedule";
            item.FeatureID = 220;
            item.Title = "Maintenance Schedules";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "MaintenanceSchedulesManagement.aspx";
            item.IconPath = "img/preventative.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 220) != null)
                items.Add(item);

            // Maintenance Record carries FeatureID 220 but appears only when tuples for both 220
            // and 240 are present. For example, pmss holding 220 alone yields Maintenance
            // Schedules but not this entry.
            item = new NavigateItem();
            item.ID = "nav_record";
            item.FeatureID = 220;
            item.Title = "Maintenance Record";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "MaintanceRecordsManagement.aspx";
            item.IconPath = "img/record.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 220) != null && pmss.FirstOrDefault(m => m.Item1.Id == 240) != null)
                items.Add(item);

            // Here the feature check wraps construction, so no item is built when feature 230 is
            // absent.
            if (pmss.FirstOrDefault(m => m.Item1.Id == 230) != null)
            {
                item = new NavigateItem();
                item.ID = "nav_fuelrecord";
                item.FeatureID = 230;
                item.Title = "Fuel Records";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "FuelRecordManagement.aspx";
                item.IconPath = "img/fuelrecord.png";
                items.Add(item);
            }

            // Feature 235 unlocks four entries at once: Customer Record, Survey Management/Result,
            // Templates and Report. Feature 248 and the -1 IDs on the last three are stored but
            // never checked. None of the last three sets IconPath, which stays null.
            if (pmss.FirstOrDefault(m => m.Item1.Id == 235) != null)
            {
                item = new NavigateItem();
                item.ID = "nav_customerrecord";
                item.FeatureID = 235;
                item.Title = "Customer Record";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "CustomerRecordManagement.aspx";
                // The query string is part of the stored icon path and is passed through
                // unchanged.
                item.IconPath = "img/customerrecord.png?v=1";
                items.Add(item);

                item = new NavigateItem();
                item.ID = "nav_surveymanagementresult";
                item.FeatureID = 248;
                item.Title = "Survey Management/Result";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "SurveyManagement.aspx";
                items.Add(item);

                item = new NavigateItem();
                item.ID = "nav_wosurveytemplate";
                item.FeatureID = -1;
                item.Title = "Templates";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "SurveyTemplateManagement.aspx";
                items.Add(item);

                item = new NavigateItem();
                item.ID = "nav_wosurveytemplatereport";
                item.FeatureID = -1;
                item.Title = "Report";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "SurveyTemplateReport.aspx";
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Returns null, not an empty list, when no tuple for feature 500 exists, so callers must
        /// handle null. Once 500 is present, Users, User Group, DataTable Permission and Dashboard
        /// Filters are always added. The middle two keep the default FeatureID of 0.
        /// </summary>
        public List<NavigateItem> GetSecurityNavigateItems(Tuple<Feature, Permissions>[] pmss, UserInfo user)
        {
            if (pmss.FirstOrDefault(m => m.Item1.Id == 500) == null)
                return null;

            List<NavigateItem> items = new List<NavigateItem>();

            NavigateItem item = new NavigateItem();
            item.ID = "nav_users";
            item.FeatureID = 500;
            item.Title = "Users";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "UserManage.aspx";
            item.IconPath = "img/users.png";
            items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_user_group";
            item.Title = "User Group";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "UserGroup.aspx";
            item.IconPath = "img/usergroup.png";
            items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_dts";
            item.Title = "DataTable Permission";
            item.Url = Url + "#" + item.ID;
            // Unlike the other entries, this PageUrl is a relative path that climbs out of the
            // current folder. The same applies to Dashboard Filters below.
            item.PageUrl = "../fic/fic/Management/DataTablePermission.aspx";
            items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_filters";
            item.Title = "Dashboard Filters";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "../fic/fic/Management/FiltersManagement.aspx";
            item.IconPath = "img/filters.png";
            items.Add(item);

            // Only dealer systems get the User To Contractor entry, and no feature tuple is
            // checked for it.
            if (SystemParams.IsDealer)
            {
                item = new NavigateItem();
                item.ID = "nav_usertocontractor";
                item.Title = "User To Contractor";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "UserToContractorPage.aspx";
                item.IconPath = "img/contractor.png";
                items.Add(item);
            }

            item = new NavigateItem();
            item.ID = "nav_curfew";
            item.FeatureID = 510;
            item.Title = "Curfew Configuration";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "CurfewManage.aspx";
            item.IconPath = "img/curfew.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 510) != null)
                items.Add(item);

            // Curfew Movement Tolerance shares feature 510 with Curfew Configuration but also
            // requires the SupperAdmin user type.
            if (user.UserType == UserTypes.SupperAdmin)
            {
                item = new NavigateItem();
                item.ID = "nav_curfewmt";
                item.FeatureID = 510;
                item.Title = "Curfew Movement Tolerance";
                item.Url = Url + "#" + item.ID;
                item.PageUrl = "CurfewMovementTolerance.aspx";
                item.IconPath = "img/curfewmovementtolerance.png";
                if (pmss.FirstOrDefault(m => m.Item1.Id == 510) != null)
                    items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Manage Assets, Asset History and Manage Rentals all hinge on the same feature 600 tuple,
        /// so they appear or disappear together. The remaining entries use other rules, described
        /// below.
        /// </summary>
        public List<NavigateItem> GetAssetsNavigateItems(Tuple<Feature, Permissions>[] pmss, UserInfo user)
        {
            List<NavigateItem> items = new List<NavigateItem>();

            NavigateItem item = new NavigateItem();
            item.ID = "nav_managmachines";
            item.FeatureID = 600;
            item.Title = "Manage Assets";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageMachines.aspx";
            item.IconPath = "img/machines.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 600) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_assethistory";
            item.FeatureID = 600;
            item.Title = "Asset History";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "AssetHistory.aspx";
            item.IconPath = "img/workorderhis.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 600) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_managrentals";
            item.FeatureID = 600;
            item.Title = "Manage Rentals";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageRentals.aspx";
            item.IconPath = "img/rental.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 600) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_machinegroups";
            item.FeatureID = 603;
            item.Title = "Asset Groups";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "MachineGroups.aspx";
            item.IconPath = "img/machinegroups.png";
            // Feature 603 is recorded but not looked up in pmss. Visibility depends only on the
            // system not being a dealer and on UserType comparing at least Admin, which relies on
            // the enum's numeric ordering.
            if (!SystemParams.IsDealer && user.UserType >= UserTypes.Admin)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_managegpsdevices";
            item.FeatureID = 601;
            item.Title = "Manage Devices";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageGPSDevices.aspx";
            item.IconPath = "img/devices.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 601) != null)
                items.Add(item);

            // Manage Models has no FeatureID (it stays 0) and is shown purely by user type,
            // regardless of pmss.
            item = new NavigateItem();
            item.ID = "nav_managmodels";
            item.Title = "Manage Models";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageModels.aspx";
            item.IconPath = "img/model.png";
            if (user.UserType >= UserTypes.Admin)
                items.Add(item);

            return items;
        }

        /// <summary>
        /// Each of the three credential entries is checked independently against features 400, 401
        /// and 403. The user parameter is not read.
        /// </summary>
        public List<NavigateItem> GetCredentialNavigateItems(Tuple<Feature, Permissions>[] pmss, UserInfo user)
        {
            List<NavigateItem> items = new List<NavigateItem>();

            NavigateItem item = new NavigateItem();
            item.ID = "nav_credential";
            item.FeatureID = 400;
            item.Title = "Credentials";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageCredential.aspx";
            item.IconPath = "img/credential.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 400) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_jdlink";
            item.FeatureID = 401;
            item.Title = "JD Link";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageJDLink.aspx";
            item.IconPath = "img/jdlink.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 401) != null)
                items.Add(item);

            item = new NavigateItem();
            item.ID = "nav_apicredential";
            item.FeatureID = 403;
            item.Title = "API Credentials";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageAPICredential.aspx";
            item.IconPath = "img/apicredential.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 403) != null)
                items.Add(item);

            return items;
        }

        /// <summary>
        /// Produces at most one entry, gated by feature 1000; the user parameter is not read.
        /// </summary>
        public List<NavigateItem> GetOTRConfigNavigateItems(Tuple<Feature, Permissions>[] pmss, UserInfo user)
        {
            List<NavigateItem> items = new List<NavigateItem>();

            NavigateItem item = new NavigateItem();
            item.ID = "nav_manageharshdriving";
            item.FeatureID = 1000;
            item.Title = "Manage Harsh Driving";
            item.Url = Url + "#" + item.ID;
            item.PageUrl = "ManageHarshDriving.aspx";
            item.IconPath = "img/harshdriving.png";
            if (pmss.FirstOrDefault(m => m.Item1.Id == 1000) != null)
                items.Add(item);

            return items;
        }
    }

    /// <summary>
    /// One menu entry. ID doubles as the URL fragment after "#". FeatureID is 0 when never assigned
    /// and -1 on the survey template entries. PageUrl names the page to load, separately from Url.
    /// </summary>
    public class NavigateItem
    {
        public string ID { get; set; }
        public int FeatureID { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string PageUrl { get; set; }
        public string IconPath { get; set; }
    }

    /// <summary>
    /// Same fields as CredentialNavigateItem and a subset of NavigateItem, without FeatureID or
    /// PageUrl. The shown methods never create one.
    /// </summary>
    public class SecurityNavigateItem
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconPath { get; set; }
    }

    /// <summary>
    /// Shape-identical to SecurityNavigateItem. The shown methods build NavigateItem for credential
    /// entries instead of this type.
    /// </summary>
    public class CredentialNavigateItem
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconPath { get; set; }
    }
}
