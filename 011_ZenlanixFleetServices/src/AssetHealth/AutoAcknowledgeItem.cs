using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// An alert type and whether its alerts are acknowledged automatically.
    /// </summary>
    public class AutoAcknowledgeItem : FleetDataItem
    {
        public string AlertType { get; set; }
        /// <summary>
        /// Greater than 0 when the alerts are acknowledged automatically.
        /// </summary>
        public int AutoAcknowledge { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
        public DateTime UpdatedOn { get; set; }
        public DateTime UpdatedOnLocal { get; set; }
    }
}
