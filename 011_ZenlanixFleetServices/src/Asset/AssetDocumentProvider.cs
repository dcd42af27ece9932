/*
 * Client proxy for asset documents: each method forwards its arguments in order to the inherited
 * Invoke_ under an operation name string. Documents are listed by asset id but updated and deleted
 * by document id, and the static constructor registers AssetDocumentInfo and its array before
 * first use.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for the documents and links kept with an asset.
    /// </summary>
    public class AssetDocumentProvider : Zenlanix.Standard.RemoteClientBase, IAssetDocumentProvider
    {
        private static readonly string CLASSNAME = typeof(IAssetDocumentProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetDocumentInfo), typeof(AssetDocumentInfo[])
        };

        static AssetDocumentProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AssetDocumentProvider(string[] servers)
            : base(servers) { }

        public AssetDocumentProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Works on one document by its own id, not on the asset.
        /// </summary>
        public void DeleteAssetDocument(string companyid, long documentid, string useriid)
        {
            Invoke_("DeleteAssetDocument", companyid, documentid, useriid);
        }

        public AssetDocumentInfo[] GetAssetDocuments(string companyid, long assetid)
        {
            return Invoke_<AssetDocumentInfo[]>("GetAssetDocuments", companyid, assetid);
        }

        /// <summary>
        /// Sends no file data or file type; the visibility flags come before url here but after it
        /// in UploadAssetDocument, so keep positions straight.
        /// </summary>
        public void UpdateAssetDocument(string companyid, long documentid, string name, string description, bool visibleonworkorder, bool visibleonmap, bool visibleonmobile, string url, string useriid)
        {
            Invoke_("UpdateAssetDocument", companyid, documentid, name, description, visibleonworkorder, visibleonmap, visibleonmobile, url, useriid);
        }

        /// <summary>
        /// The whole file goes as one byte array in a single call, together with its details and
        /// flags.
        /// </summary>
        public void UploadAssetDocument(string companyid, long assetid, string name, string description, string filetype, string url, bool visibleonworkorder, bool visibleonmap, bool visibleonmobile, byte[] filedata, string useriid)
        {
            Invoke_("UploadAssetDocument", companyid, assetid, name, description, filetype, url, visibleonworkorder, visibleonmap, visibleonmobile, filedata, useriid);
        }
    }
}
