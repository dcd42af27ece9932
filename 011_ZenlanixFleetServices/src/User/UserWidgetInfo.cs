using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A widget on a user's page (e.g. the work order page) and its place.
    /// </summary>
    public class UserWidgetInfo : FleetDataItem
    {
        public string UserIID { get; set; }
        public string Category { get; set; }
        public string WidgetId { get; set; }
    }
}
