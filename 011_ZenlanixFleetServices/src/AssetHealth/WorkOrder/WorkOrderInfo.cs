/*
 * Carries the fields of a single work order that the page edits. WorkOrderProvider sends it whole
 * to AddNewWorkOrder, UpdateWorkOrder and UpdateWorkOrderList, and returns it from
 * GetWorkOrderInfo. Nothing in the class checks or derives a value, so every field arrives and
 * leaves exactly as set.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A work order as the work order page edits it.
    /// </summary>
    public class WorkOrderInfo : FleetDataItem
    {
        /// <summary>
        /// -1 for a work order not saved yet.
        /// </summary>
        public long Id { get; set; }
        public string WorkOrderNumber { get; set; }
        public string WorkOrderType { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// The numeric status id, sent next to StatusName; the class does nothing to keep the two
        /// in step.
        /// </summary>
        public int Status { get; set; }
        public string StatusName { get; set; }
        public bool Completed { get; set; }
        public DateTime? CompleteDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? NextFollowUpDate { get; set; }
        public DateTime? PartsExpectedDate { get; set; }
        public DateTime? LastLaborDate { get; set; }
        /// <summary>
        /// Spelled AssetID here but AssetId in WorkOrderListItem, so code that copies between the
        /// two cannot match the names one to one.
        /// </summary>
        public long AssetID { get; set; }
        /// <summary>
        /// "-1" when nobody is assigned.
        /// </summary>
        public string AssignedTo { get; set; }
        public string AssignedToName { get; set; }
        /// <summary>
        /// "-1" when no advisor is set.
        /// </summary>
        public string AdvisorId { get; set; }
        public string AdvisorName { get; set; }
        public int CustomerId { get; set; }
        public string BillToJobName { get; set; }
        public bool Billable { get; set; }
        /// <summary>
        /// An array with no initializer, so it is null until set, unlike the empty List in
        /// WorkOrderListItem.
        /// </summary>
        public ContactInfo[] Contacts { get; set; }
        public string InternalID { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// HourMeter, Odometer or Both.
        /// </summary>
        public string MeterType { get; set; }
        /// <summary>
        /// HourMeter and Odometer are nullable, so a reading that was never entered stays apart
        /// from a reading of 0.
        /// </summary>
        public double? HourMeter { get; set; }
        public double? Odometer { get; set; }
        public string OdometerUnits { get; set; }
        public decimal? HourlyRate { get; set; }
        public decimal? HoursToComplete { get; set; }
        public decimal? LaborCost { get; set; }
        public decimal? PartsCost { get; set; }
        public decimal? TravelTimeCost { get; set; }
        public decimal? OtherCost { get; set; }
        /// <summary>
        /// A stored value like the other costs: nothing here adds the labor, parts, travel and
        /// other costs into it.
        /// </summary>
        public decimal? WorkOrderTotalCost { get; set; }
    }
}
