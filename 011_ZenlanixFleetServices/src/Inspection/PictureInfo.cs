using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A picture shown with a question.
    /// </summary>
    public class PictureInfo : FleetDataItem
    {
        public string Id { get; set; }
    }
}
