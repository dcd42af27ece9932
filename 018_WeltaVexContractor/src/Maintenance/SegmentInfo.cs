/*
 * Holds one work-order segment as a plain data record: identifiers that tie it to a work order,
 * jobsite and user, its cost and hours, descriptive text, and completion details. Every member is
 * an auto-property except CompletedDateStr, which derives display text from CompletedDate.
 */
using System;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace WeltaVex.Contractor.Maintenance
{
    public class SegmentInfo
    {
        public long SegmentID
        {
            get;
            set;
        }

        public long WorkOrderID
        {
            get;
            set;
        }

        public long JobsiteID
        {
            get;
            set;
        }

        public string JobsiteName
        {
            get;
            set;
        }

        public string UserIID
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public decimal Cost
        {
            get;
            set;
        }

        public decimal Hours
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Notes
        {
            get;
            set;
        }

        public DateTime? CompletedDate
        {
            get;
            set;
        }

        public string CompletedDateStr
        {
            // Read-only; gives an empty string when CompletedDate is null, otherwise the date in
            // the current culture's short date format with the time dropped.
            get { return !CompletedDate.HasValue ? "" : CompletedDate.Value.ToShortDateString(); }
        }

        public string Component
        {
            get;
            set;
        }

        public bool Billable
        {
            get;
            set;
        }

        public string SegmentType
        {
            get;
            set;
        }

        /// <summary>
        /// A new instance starts as not completed until this is set.
        /// </summary>
        public bool Completed
        {
            get;
            set;
        } = false;
    }
}
