/*
 * One odometer reading by DeviceSN, with plain and local times and a Gps value beside its
 * calculated form.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class SmartWitnessOdoInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string DeviceSN { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public string UOM { get; set; }
        public double Gps { get; set; }
        public double Gps_Calc { get; set; }
    }
}
