using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that AssetDocumentProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAssetDocumentProvider
    {
        void DeleteAssetDocument(string companyid, long documentid, string useriid);
        AssetDocumentInfo[] GetAssetDocuments(string companyid, long assetid);
        void UpdateAssetDocument(string companyid, long documentid, string name, string description, bool visibleonworkorder, bool visibleonmap, bool visibleonmobile, string url, string useriid);
        void UploadAssetDocument(string companyid, long assetid, string name, string description, string filetype, string url, bool visibleonworkorder, bool visibleonmap, bool visibleonmobile, byte[] filedata, string useriid);
    }
}
