/*
 * One engine hour reading for an asset, keyed by SN, with its time in two forms and both Raw and
 * Calculated values.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class OEMDD2HourInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string SN { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public string UOM { get; set; }
        public double Raw { get; set; }
        public double Calculated { get; set; }
    }
}
