using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Inspection;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The answers of a survey.
    /// </summary>
    public class WorkOrderSurveyResult : FleetDataItem
    {
        public WorkOrderSurveyItem Question { get; set; }
    }
}
