using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The content of a media file.
    /// </summary>
    public class MediaContentInfo : FleetDataItem
    {
        public string FileType { get; set; }
        public byte[] Content { get; set; }
    }
}
