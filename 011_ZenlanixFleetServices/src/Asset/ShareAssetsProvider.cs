/*
 * Forwards each IShareAssetsProvider call to the remote service through the base class's Invoke_,
 * passing the operation name as a string and the arguments in declaration order. The static
 * constructor registers the data types used by these calls before the class is first used.
 * ServiceTypeClassName supplies the interface's full name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for sharing assets with other customers.
    /// </summary>
    public class ShareAssetsProvider : Zenlanix.Standard.RemoteClientBase, IShareAssetsProvider
    {
        /// <summary>
        /// Read once when the type loads; renaming or moving the interface changes this value.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IShareAssetsProvider).FullName;

        /// <summary>
        /// Lists each item type with its array form, because the methods here both return arrays
        /// and pass single items.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetShareInfo), typeof(AssetShareInfo[]),
            typeof(SharableCustomerInfo), typeof(SharableCustomerInfo[]),
            typeof(ShareAssetItem), typeof(ShareAssetItem[])
        };

        static ShareAssetsProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Both constructors only forward servers, and optionally a channel, to the base class.
        /// </summary>
        public ShareAssetsProvider(string[] servers)
            : base(servers) { }

        public ShareAssetsProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public AssetShareInfo[] GetAssetShareInfos(string companyid, long assetid)
        {
            return Invoke_<AssetShareInfo[]>("GetAssetShareInfos", companyid, assetid);
        }

        public SharableCustomerInfo[] GetSharableCustomers(string companyid, bool withparent)
        {
            return Invoke_<SharableCustomerInfo[]>("GetSharableCustomers", companyid, withparent);
        }

        public ShareAssetItem[] GetShareAssetList(string companyid, int shared, int onroad, bool includehidden, string filter)
        {
            // shared and onroad are ints, not bools, while includehidden is a bool.
            return Invoke_<ShareAssetItem[]>("GetShareAssetList", companyid, shared, onroad, includehidden, filter);
        }

        public void SetShareAsset(string companyid, AssetShareInfo info)
        {
            Invoke_("SetShareAsset", companyid, info);
        }

        public void SetSharableCustomers(string companyid, string[] customerids, bool sharable)
        {
            Invoke_("SetSharableCustomers", companyid, customerids, sharable);
        }

        public void UnShareAsset(string companyid, long assetid)
        {
            Invoke_("UnShareAsset", companyid, assetid);
        }
    }
}
