/*
 * Card details of a payment, carried as JSON text by the FleetDataItem base like the other data
 * objects.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The card an invoice was paid with.
    /// </summary>
    public class CardItem : FleetDataItem
    {
        public string Brand { get; set; }
        public string Funding { get; set; }
        public string Issuer { get; set; }
        /// <summary>
        /// A string, so leading zeros are kept.
        /// </summary>
        public string Last4Number { get; set; }
        public int ExpMonth { get; set; }
        public int ExpYear { get; set; }
    }
}
