/*
 * A CustomizableChart plus gauge value settings, a default Y, a color and a format; the last three
 * are plain strings.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class Gauge : CustomizableChart
    {
        public GaugeValueSetting GaugeValueSetting { get; set; }
        public string DefaultY { get; set; }
        public string GaugeColor { get; set; }
        public string GaugeFormat { get; set; }
    }
}
