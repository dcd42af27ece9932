/*
 * Display wrappers for fuel truck records. Each subclass adds read-only strings that format local
 * dates and times, returning an empty string for DateTime.MinValue or a missing check-out.
 * Settable string fields hold meter and quantity values that callers format in advance.
 * FuelLogItem gathers the report items for one calendar date together with their count.
 */
using Zenlanix.Fleet.Services.Inspection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    internal class FuelLogItem
    {
        public DateTime LocalCalendarDate { get; set; }
        public string LocalCalendarDateStr
        {
            get
            {
                return (LocalCalendarDate == DateTime.MinValue ? "" : LocalCalendarDate.ToString("M/d/yyyy"));
            }
        }
        /// <summary>
        /// Returns zero when the list is null instead of throwing.
        /// </summary>
        public int FuelReportCount
        {
            get
            {
                return (FuelReportItems == null ? 0 : FuelReportItems.Count());
            }
        }
        public List<FuelTruckFuelReportItemInfo> FuelReportItems { get; set; }
    }
    internal class FuelTruckFuelReportItemInfo : FuelTruckFuelReportItem
    {
        public string LocalCalendarDateStr
        {
            get
            {
                return (LocalCalendarDate == DateTime.MinValue ? "" : LocalCalendarDate.ToString("M/d/yyyy"));
            }
        }
        public string CheckInTimeLocalStr
        {
            get
            {
                return (CheckInTimeLocal == DateTime.MinValue ? "" : CheckInTimeLocal.ToString("h:mm tt"));
            }
        }
        public string CheckOutTimeLocalStr
        {
            get
            {
                // Check-out is nullable, so a report with no check-out yet shows blank instead of
                // a time.
                return (!CheckOutTimeLocal.HasValue ? "" : CheckOutTimeLocal.Value.ToString("h:mm tt"));
            }
        }
    }
    internal class FuelTruckFuelReportInfo : FuelTruckFuelReport
    {
        public string LocalCalendarDateStr
        {
            get
            {
                return (LocalCalendarDate == DateTime.MinValue ? "" : LocalCalendarDate.ToString("M/d/yyyy"));
            }
        }
        public FuelDetailInfo[] FuelDetailItems { get; set; }
        /// <summary>
        /// Check-in is a plain DateTime, so DateTime.MinValue marks it as unset, while check-out
        /// below uses HasValue instead.
        /// </summary>
        public string CheckInLocalStr
        {
            get
            {
                return (CheckInLocal == DateTime.MinValue ? "" : CheckInLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string CheckOutLocalStr
        {
            get
            {
                return (!CheckOutLocal.HasValue ? "" : CheckOutLocal.Value.ToString("M/d/yyyy h:mm tt"));
            }
        }
        /// <summary>
        /// These strings are not derived here; callers fill them with values already formatted.
        /// </summary>
        public string StartMasterMeterStr { get; set; }
        public string EndMasterMeterStr { get; set; }
        public string TotalQtyStr { get; set; }
        public string InchesLeftonTruckStr { get; set; }
        public FuelReportHeaderFooterItem HeaderFooter { get; set; }
        
    }
    internal class FuelDetailInfo : FuelDetailItem
    {
        public string CommitTimeLocalStr
        {
            get
            {
                return (CommitTimeLocal == DateTime.MinValue ? "" : CommitTimeLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string AssetMeterStr { get; set; }
        public string MasterMeterStr { get; set; }
        public string QtyPumpedStr { get; set; }
        public string QtyOnTruckStr { get; set; }
    }


}
