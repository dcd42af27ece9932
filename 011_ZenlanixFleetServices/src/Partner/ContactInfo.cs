using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.User;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// A contact person of a business partner. Its fields match those of a work order contact
    /// (AssetHealth.WorkOrder.ContactInfo), which callers copy into it by name.
    /// </summary>
    public class ContactInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string MobilePhoneDisplayText { get; set; }
        public bool SurveyOptOut_BC { get; set; }
        public ContactPreferences ContactPreference { get; set; }
        public bool Active { get; set; }
    }
}
