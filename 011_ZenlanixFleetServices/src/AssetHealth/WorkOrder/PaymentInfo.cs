using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The payment of an invoice.
    /// </summary>
    public class PaymentInfo : FleetDataItem
    {
        public string PaymentType { get; set; }
        public DateTime? CreatedLocal { get; set; }
        public CardItem Card { get; set; }
    }
}
