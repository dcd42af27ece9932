/*
 * One status a recipient number of a message had, and when it was set.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public class TextMessageParticipatorHistory : FleetDataItem
    {
        public string CustomerNumber { get; set; }
        public int Status { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
