/*
 * One engine hour reading by DeviceSN, with plain and local times and the VBUS value beside its
 * calculated form.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class PedigreeHourInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string DeviceSN { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public string UOM { get; set; }
        public double VBUS { get; set; }
        public double VBUS_Calc { get; set; }
    }
}
