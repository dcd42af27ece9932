using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An item chosen in the answer to a choice question.
    /// </summary>
    public class SelectedItemInfo : FleetDataItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string BackgroundColor { get; set; }
        public SeverityLeveles SeverityLevel { get; set; }
    }
}
