using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The sharing of an asset with a child customer.
    /// </summary>
    public class AssetShareInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string ChildId { get; set; }
        public string ChildName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ExpectedRetrievalDate { get; set; }
        public DateTime? RetrievalDate { get; set; }
        public bool HideAssetOnThisSite { get; set; }
    }
}
