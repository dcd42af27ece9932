using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A user or contact of a company as the Fleet service keeps it.
    /// </summary>
    public class UserInfo : FleetDataItem
    {
        /// <summary>
        /// The user's IID.
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// The login ID.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string CompanyID { get; set; }
        public string Email { get; set; }
        public UserTypes UserType { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// False for a contact that cannot sign in.
        /// </summary>
        public bool IsUser { get; set; }
        /// <summary>
        /// True for a user of the Foresight (service provider) company.
        /// </summary>
        public bool IsForesightUser { get; set; }
        public ContactTypes ContactType { get; set; }
        public string TextAddress { get; set; }
        public string TextAddressDisplayText { get; set; }
        public string Mobile { get; set; }
        public string MobilePhoneDisplayText { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhoneDisplayText { get; set; }
        public string Remark { get; set; }
        public string ManagerIID { get; set; }
        public string ManagerName { get; set; }
        public bool AssignedWorkOrders { get; set; }
        public bool EmailOptOut { get; set; }
        public bool InspectEmailList { get; set; }
        public bool TeamIntelligenceUser { get; set; }
        public string FOB { get; set; }
        public decimal HourlyRate { get; set; }
        public bool AllowLoginIntoPC { get; set; }
        public bool AllowLoginIntoInspectMobile { get; set; }
        public bool AllowLoginIntoFleetMobile { get; set; }
        public bool AllowMobileBarcodeScanning { get; set; }
        public string PreferredLanguage { get; set; }
        public string TimeZone { get; set; }
        public LoginVerifyTypes LoginVerifyType { get; set; }

        /// <summary>
        /// User type levels that callers compare UserType with.
        /// </summary>
        public static class UserTypeConstants
        {
            /// <summary>
            /// The lowest level that sees everything of the company.
            /// </summary>
            public const UserTypes CompanyAdmin = UserTypes.Admin;
        }
    }
}
