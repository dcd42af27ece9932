/*
 * One recipient number of a text message, with its own id and an integer status.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public class TextMessageParticipator : FleetDataItem
    {
        public long Id { get; set; }
        public string CustomerNumber { get; set; }
        public int Status { get; set; }
    }
}
