/*
 * A plain data item with no logic of its own; its three dates are nullable, so any of them may be
 * unset.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The current rental of an asset in short.
    /// </summary>
    public class AssetRentalSimpleInfo : FleetDataItem
    {
        public long ID { get; set; }
        public DateTime? RentalDate { get; set; }
        public DateTime? PrjReturnDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public double Rate { get; set; }
        public int Term { get; set; }
        public string TermUnit { get; set; }
    }
}
