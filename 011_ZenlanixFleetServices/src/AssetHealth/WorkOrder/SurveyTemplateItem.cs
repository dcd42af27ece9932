using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A survey template as the template list shows it.
    /// </summary>
    public class SurveyTemplateItem : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
