using System;
using Zenlanix.Fleet.Services.JobSite;

namespace WeltaVex.Contractor.MapView
{
    /// <summary>
    /// A jobsite as the pages and the map show it. The properties named like those of
    /// Zenlanix.Fleet.Services.JobSite.JobSiteItem are copied to and from it by Helper.CloneProperty;
    /// Radius_UOM, BaseOnMachineID, ColorString, Types and Polygon are mapped by hand.
    /// </summary>
    public class JobSiteViewItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Code { get; set; }
        public string[] Types { get; set; }
        public int RegionId { get; set; }
        public string Region { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Radius { get; set; }
        public string Radius_UOM { get; set; }
        public string ContractorID { get; set; }
        /// <summary>
        /// The HTML colour as stored, e.g. "#FF8C00"; Color is the same colour split in parts.
        /// </summary>
        public string ColorString { get; set; }
        public IIColor Color { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// DateTime.MinValue stands for "not set".
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime ProjectedEndDate { get; set; }
        public DateTime EndDate { get; set; }
        public PostionItem[] Polygon { get; set; }
        /// <summary>
        /// The asset whose location the jobsite follows.
        /// </summary>
        public long BaseOnMachineID { get; set; }
        public string BaseonMachineName { get; set; }
        public bool IsDeleted { get; set; }
        public string Foreman { get; set; }
        public string Manager { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Group { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string County { get; set; }
        /// <summary>
        /// The assets put on the jobsite (JobSitesManagement.AddMachinesToJobSite).
        /// </summary>
        public JobSiteAssetItem[] Machines { get; set; }

        /// <summary>
        /// e.g. "0.5 Mile"; "" for a jobsite without a radius (a polygon).
        /// </summary>
        public string RadiusStr
        {
            get { return Radius > 0 ? Radius + " " + Radius_UOM : ""; }
        }

        /// <summary>
        /// The dates as M/d/yyyy; "" when not set.
        /// </summary>
        public string StartDateStr { get { return DateStr(StartDate); } }
        public string ProjectedEndDateStr { get { return DateStr(ProjectedEndDate); } }
        public string EndDateStr { get { return DateStr(EndDate); } }

        private static string DateStr(DateTime d)
        {
            return d <= Helper.DBMinDateTime ? "" : d.ToString("M/d/yyyy");
        }
    }
}
