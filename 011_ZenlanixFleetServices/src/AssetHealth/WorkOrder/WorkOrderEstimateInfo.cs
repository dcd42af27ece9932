using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// An estimate of a work order.
    /// </summary>
    public class WorkOrderEstimateInfo : FleetDataItem
    {
        /// <summary>
        /// -1 for an estimate not saved yet.
        /// </summary>
        public long Id { get; set; }
        public long WorkOrderId { get; set; }
        public DateTime? PublishTime { get; set; }
        public DateTime? CustomerResponseTime { get; set; }
        /// <summary>
        /// The phone number or e-mail address the customer responded from; empty, never null, before
        /// the customer responds.
        /// </summary>
        public string ResponsePhone { get { return responsePhone ?? ""; } set { responsePhone = value; } }
        private string responsePhone;
    }
}
