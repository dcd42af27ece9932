/*
 * Data carriers for users. UserInfo holds one user or contact record, with two read-only
 * properties derived from its other fields. UserObject bundles a UserInfo with its email
 * subscription, per-feature permissions, alert filter, schedule, message types, and the filter
 * templates to save or delete. UserNameInfoItem is a short name record, and UserFilterTemplateItem
 * groups the assets, asset groups, asset types and jobsites of one named template.
 */
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Machines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// Summary description for UserInfo.
    /// </summary>
    public class UserInfo
    {
        public string IID { get; set; }
        public string ID { get; set; }
        public string DisplayName { get; set; }

        public string TextAddress { get; set; }
        public string TextAddressDisplayText { get; set; }
        public bool IsUser { get; set; }
        public ContactTypes ContactType { get; set; }
        /// <summary>
        /// The enum value is cast to an index and clamped to the last slot, so value 3 gives
        /// "Rental Manager" and any value above 8 gives "Other".
        /// </summary>
        public string ContactTypeName
        {
            get
            {
                int type = (int)ContactType;
                if (type > ContactTypeNames.Length - 1)
                    type = ContactTypeNames.Length - 1;
                return ContactTypeNames[type];
            }
        }
        /// <summary>
        /// Each name sits at the index equal to the numeric ContactTypes value it labels; the last
        /// entry catches larger values.
        /// </summary>
        static string[] ContactTypeNames = new string[]
            {"Foreman", "Driver", "Inventory Manager", "Rental Manager", "Service Manager", "Fleet Manager", "Technician", "Advisor", "Other"
        };
        public string Mobile { get; set; }
        public string MobilePhoneDisplayText { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhoneDisplayText { get; set; }
        public string Notes { get; set; }
        public bool Active { get; set; }
        public UserTypes UserType { get; set; }
        public string TransPass { get; set; }
        public string ManagerIID { get; set; }
        public string ManagerName { get; set; }
        public bool AssignedWorkOrders { get; set; }

        public bool EmailOptOut { get; set; }
        public bool InspectEmailList { get; set; }
        public bool TeamIntelligenceUser { get; set; }
        public string FOB { get; set; }
        public decimal HourlyRate { get; set; }

        public string[] GroupIDs { get; set; }
        public string[] GroupNames { get; set; }
        /// <summary>
        /// Null or empty GroupNames yields "", otherwise the names are joined with commas and no
        /// spaces: ["A","B"] becomes "A,B".
        /// </summary>
        public string GroupNamesStr
        {
            get
            {
                if (GroupNames == null || GroupNames.Length == 0)
                    return "";
                return string.Join(",", GroupNames);
            }
        }

        public bool AllowLoginIntoPC { get; set; }
        public bool AllowLoginIntoInspectMobile { get; set; }
        public bool AllowLoginIntoFleetMobile { get; set; }
        public bool AllowMobileBarcodeScanning { get; set; }

        public string PreferredLanguage { get; set; }
        public string TimeZone { get; set; }

        public string LandingPage { get; set; }

        public long[] AssetIDs { get; set; }
        public string[] AssetGroupIDs { get; set; }
        public string[] JobsiteIDs { get; set; }
        public string[] AssetTypeIDs { get; set; }
        public int[] LocationIds { get; set; }
        public int[] DepartmentIds { get; set; }
        /// <summary>
        /// New instances start with EmailOrAlternateCode unless the value is set explicitly.
        /// </summary>
        public LoginVerifyTypes LoginVerifyType { get; set; } = LoginVerifyTypes.EmailOrAlternateCode;

        public bool WorkOrderFollower { get; set; }
        public bool ExcelExports { get; set; }
        public UserInfo[] Managers { get; set; }
    }

    public class UserObject
    {
        public UserInfo UserInfo { get; set; }
        public FI.FIC.Contracts.DataObjects.BaseObject.SubscribeMessageByEmail Subscribe { get; set; }
        /// <summary>
        /// Each pair pairs an integer key with the permissions granted under it.
        /// </summary>
        public KeyValuePair<int, Zenlanix.Fleet.Services.User.Permissions[]>[] Features { get; set; }
        public string UserAlertFilter { get; set; }
        public FI.FIC.EmailSchedule Schedule { get; set; }
        public Zenlanix.Fleet.Services.MessageRestrictInfo[] MessageTypes { get; set; }
        public UserFilterTemplateItem[] FilterTemplates { get; set; }
        public int[] DeleteFilterTemplates { get; set; }
    }

    public class UserNameInfoItem
    {
        public string IID { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class UserFilterTemplateItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Zenlanix.Fleet.Services.Asset.AssetListItemInfo[] Assets { get; set; }
        public MachineGroup[] AssetGroups { get; set; }
        public Zenlanix.Fleet.Services.Asset.AssetType[] AssetTypes { get; set; }
        public Zenlanix.Fleet.Services.JobSite.JobSiteItem[] Jobsites { get; set; }
    }
}
