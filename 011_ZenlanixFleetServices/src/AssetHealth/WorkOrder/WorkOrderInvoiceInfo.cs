/*
 * Holds one invoice of a work order, with its payment state and who entered the payment.
 * WorkOrderProvider adds, updates, lists and marks these paid, passing the whole object each time.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// An invoice of a work order.
    /// </summary>
    public class WorkOrderInvoiceInfo : FleetDataItem
    {
        public long Id { get; set; }
        public long WorkOrderId { get; set; }
        public WorkOrderInvoiceStatus Status { get; set; }
        public string PaymentMethod { get; set; }
        public string CheckNumber { get; set; }
        public string PaymentEnteredByName { get; set; }
        /// <summary>
        /// Null while no payment has been entered; both dates are nullable for that reason.
        /// </summary>
        public DateTime? PaymentEnteredOnLocal { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
    }
}
