using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A text message of a work order and the numbers it went to.
    /// </summary>
    public class TextMessage : FleetDataItem
    {
        public long Id { get; set; }
        public string Sender { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public bool IsReply { get; set; }
        // Filled, not replaced: the page's copy of a message (Helper.CloneProperty) adds these to its own.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<TextMessageParticipator> Participator { get; } = new List<TextMessageParticipator>();
    }
}
