/*
 * Holds one piece of work on a work order as a plain data item: who did it, where, its cost, its
 * hours, its notes, and whether it is billable and completed.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A segment (a piece of work) of a work order.
    /// </summary>
    public class WorkOrderSegmentInfo : FleetDataItem
    {
        public long Id { get; set; }
        public long WorkOrderID { get; set; }
        public long JobsiteID { get; set; }
        public string JobsiteName { get; set; }
        public string UserIID { get; set; }
        public string UserName { get; set; }
        public decimal Cost { get; set; }
        public decimal Hours { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Nullable and set apart from Completed; nothing here keeps the date and the flag in step.
        /// </summary>
        public DateTime? CompletedDate { get; set; }
        public string Component { get; set; }
        public bool Billable { get; set; }
        public string SegmentType { get; set; }
        public bool Completed { get; set; }
    }
}
