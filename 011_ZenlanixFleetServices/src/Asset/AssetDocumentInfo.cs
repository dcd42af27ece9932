/*
 * One document or link stored with an asset, as GetAssetDocuments in AssetDocumentProvider returns
 * it, with three visibility flags and a pair of added times.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetDocumentInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// "url" for a link, else the file extension.
        /// </summary>
        public string FileType { get; set; }
        public string Url { get; set; }
        public bool VisibleOnWorkOrder { get; set; }
        public bool VisibleOnMap { get; set; }
        public bool VisibleOnMobile { get; set; }
        public DateTime AddedOn { get; set; }
        public DateTime AddedOnLocal { get; set; }
    }
}
