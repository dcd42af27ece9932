using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// A location of the contractor or its dealer.
    /// </summary>
    public class MapViewLocationItem : FleetDataItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Notes { get; set; }
        public string IconUrl { get; set; }
    }
}
