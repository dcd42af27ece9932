/*
 * A work order contact as GetWorkOrderContacts returns it and SaveWorkOrderContact and
 * CreateWorkOrderSurveysByContacts send it, with the phone held both raw and as display text.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A contact of a work order.
    /// </summary>
    public class ContactInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string MobilePhoneDisplayText { get; set; }
        public bool SurveyOptOut_BC { get; set; }
        public Zenlanix.Fleet.Services.User.ContactPreferences ContactPreference { get; set; }
    }
}
