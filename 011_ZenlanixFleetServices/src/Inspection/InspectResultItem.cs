using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The answer to one question of an inspection.
    /// </summary>
    public class InspectResultItem : FleetDataItem
    {
        public string Id { get; set; }
        public string QuestionId { get; set; }
        public string Result { get; set; }
        public string Units { get; set; }
        public SeverityLeveles SeverityLevel { get; set; }
        public List<SelectedItemInfo> SelectedItems { get; set; }
    }
}
