using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenlanix.Standard;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A jobsite of a company: where it is (a circle or a polygon), its dates and its contacts.
    /// </summary>
    public class JobSiteItem : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The jobsite types, joined with commas.
        /// </summary>
        public string JobSiteTypes { get; set; }
        public int RegionId { get; set; }
        /// <summary>
        /// The name of the region.
        /// </summary>
        public string Region { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// The unit of Radius, e.g. "Mile" or "Kilometre".
        /// </summary>
        public string RadiusUOM { get; set; }
        /// <summary>
        /// Points of the jobsite's outline; travel as Latitude/Longtitude pairs.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(PositionJsonConverter))]
        public Position[] Polygon { get; set; }
        /// <summary>
        /// The asset whose location the jobsite follows.
        /// </summary>
        public long BaseonMachineID { get; set; }
        /// <summary>
        /// The name of that asset.
        /// </summary>
        public string BaseonMachineName { get; set; }
        /// <summary>
        /// An HTML colour, e.g. "#000000".
        /// </summary>
        public string Color { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ProjectedEndDate { get; set; }
        public DateTime? EndDate { get; set; }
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
        public string Notes { get; set; }
    }
}
