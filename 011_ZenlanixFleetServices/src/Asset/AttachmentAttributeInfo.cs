using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The attachment data of an asset: the asset it is attached to, if any.
    /// </summary>
    public class AttachmentAttributeInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public long? AttachedtoAssetId { get; set; }
    }
}
