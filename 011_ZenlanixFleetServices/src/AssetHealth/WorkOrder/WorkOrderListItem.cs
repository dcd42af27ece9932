/*
 * Holds one row of a work order list and is wider than WorkOrderInfo: it adds asset, customer,
 * location, department, estimate counts and last-communication fields. WorkOrderProvider returns
 * it from GetWorkOrderItems, GetWorkOrderItemsByAsset and GetWorkOrderListItemById. The class only
 * carries values and computes none of them.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A work order as the work order lists show it.
    /// </summary>
    public class WorkOrderListItem : FleetDataItem
    {
        public long Id { get; set; }
        public string WorkOrderNumber { get; set; }
        public string WorkOrderType { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// The numeric status id; StatusName and StatusColor come with it as text.
        /// </summary>
        public int Status { get; set; }
        public string StatusName { get; set; }
        public string StatusColor { get; set; }
        public string AlternateStatus { get; set; }
        public bool AutoText { get; set; }
        public bool Completed { get; set; }
        public DateTime? CompleteDate { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? NextFollowUpDate { get; set; }
        public DateTime? PartsExpectedDate { get; set; }
        public DateTime? LastLaborDate { get; set; }
        /// <summary>
        /// Spelled AssetId here but AssetID in WorkOrderInfo.
        /// </summary>
        public long AssetId { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Component { get; set; }
        public string CurrentJobsites { get; set; }
        public string AssignedTo { get; set; }
        public string AssignedToName { get; set; }
        public string AdvisorId { get; set; }
        public string AdvisorName { get; set; }
        public string SalespersonId { get; set; }
        public string SalespersonName { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string BillToJobName { get; set; }
        public bool Billable { get; set; }
        public int LocationId { get; set; }
        public string Location { get; set; }
        public int DepartmentId { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// Starts as an empty list, so a row built in code has no null Contacts, unlike the array
        /// in WorkOrderInfo.
        /// </summary>
        public List<ContactInfo> Contacts { get; set; } = new List<ContactInfo>();
        public string InvoiceNumber { get; set; }
        public string PartsOrderNumber { get; set; }
        public string PartsStatus { get; set; }
        public bool InspectionRequired { get; set; }
        public int InspectionCount { get; set; }
        /// <summary>
        /// One enum value for the whole work order; the four counts below are plain integers set
        /// independently of it, and nothing here keeps them consistent.
        /// </summary>
        public WorkOrderEstimateStatus EstimateStatus { get; set; }
        public int PendingEstimates { get; set; }
        public int PublishedEstimates { get; set; }
        public int ApprovedEstimates { get; set; }
        public int RejectedEstimates { get; set; }
        /// <summary>
        /// Customer-facing and internal communication each keep their own text, author and nullable
        /// date; a date stays null when there has been no such message.
        /// </summary>
        public string LastCommunication { get; set; }
        public string LastCommunicationBy { get; set; }
        public DateTime? LastCommunicationDate { get; set; }
        public string LastInternalCommunication { get; set; }
        public string LastInternalCommunicationBy { get; set; }
        public DateTime? LastInternalCommunicationDate { get; set; }
    }
}
