using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An inspection form template as the template lists show it.
    /// </summary>
    public class FormTemplateItem : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
