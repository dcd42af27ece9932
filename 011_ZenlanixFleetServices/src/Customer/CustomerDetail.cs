using System;
using Newtonsoft.Json;
using Zenlanix.Standard.Units;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// The full record of a company: kind, database connections, time zone and units.
    /// </summary>
    public class CustomerDetail : CustomerInfo
    {
        /// <summary>
        /// The kind of site (e.g. dealer or contractor) as text.
        /// </summary>
        public string CustomerType { get; set; }
        public bool IsDealer { get; set; }
        public bool IsContractor { get; set; }
        public string MasterDataDbString { get; set; }
        public string ReportDataDbString { get; set; }
        public string CustomerSiteAddress { get; set; }
        public string SiteHeaderNotes { get; set; }

        /// <summary>
        /// Travels as TimeZoneInfo.ToSerializedString, so no lookup of a system zone is needed to read it.
        /// </summary>
        [JsonConverter(typeof(TimeZoneInfoJsonConverter))]
        public TimeZoneInfo TimeZone { get; set; }

        public DistanceUnits OdometerUnit { get; set; }
        public AreaUnits AreaUnit { get; set; }
        public VolumnUnits VolumnUnit { get; set; }
        public WeightUnits WeightUnit { get; set; }

        /// <summary>
        /// A time of the company's zone as UTC; with no zone the time is taken as UTC already.
        /// </summary>
        public DateTime CustomerTimeToUtc(DateTime time)
        {
            if (TimeZone == null)
                return DateTime.SpecifyKind(time, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), TimeZone);
        }
    }
}
