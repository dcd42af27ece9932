using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.User;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// A contact person of a business partner.
    /// </summary>
    public class ContactInfo : FleetDataItem
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public ContactPreferences ContactPreference { get; set; }
    }
}
