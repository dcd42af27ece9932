using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// One answer of a question and how often it was given.
    /// </summary>
    public class SurveyReportValueInfo : FleetDataItem
    {
        public string DisplayText { get; set; }
        public int Count { get; set; }
    }
}
