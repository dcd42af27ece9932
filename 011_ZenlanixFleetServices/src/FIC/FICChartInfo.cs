/*
 * Holds a chart's string id, name and notes as FICObjectProvider.GetCharts returns them.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FIC
{
    /// <summary>
    /// An FIC chart.
    /// </summary>
    public class FICChartInfo : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ChartNotes { get; set; }
    }
}
