using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FITracker
{
    /// <summary>
    /// A chat message between a user and a tracker device; Time is UTC.
    /// </summary>
    public class ChatMessageInfo : FleetDataItem
    {
        public long ID { get; set; }
        public long AssetID { get; set; }
        public string SenderID { get; set; }
        public string SenderName { get; set; }
        public string SenderType { get; set; }
        public string ReceiverID { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverType { get; set; }
        public string ContractorID { get; set; }
        public string TextMessage { get; set; }
        public int MessageType { get; set; }
        public DateTime Time { get; set; }
    }
}
