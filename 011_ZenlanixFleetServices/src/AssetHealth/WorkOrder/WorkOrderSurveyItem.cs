using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A survey sent for a work order.
    /// </summary>
    public class WorkOrderSurveyItem : FleetDataItem
    {
        public long Id { get; set; }
        public long WorkOrderId { get; set; }
        /// <summary>
        /// A phone number or an e-mail address.
        /// </summary>
        public string ContactNumber { get; set; }
        public DateTime? SentTime { get; set; }
        public DateTime? SubmitTime { get; set; }
        public List<ContactInfo> Contacts { get; set; } = new List<ContactInfo>();
    }
}
