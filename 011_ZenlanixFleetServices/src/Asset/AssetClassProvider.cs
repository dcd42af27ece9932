/*
 * Client proxy for asset makes, models, types and icon URLs: each method forwards its arguments in
 * order to the inherited Invoke_ under an operation name string and returns the typed result. The
 * static constructor registers the make, model and type data types, with their arrays, through the
 * base class before the first instance or static member is used, and ServiceTypeClassName tells
 * the base which service interface it talks to.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for the asset classes: makes, models, types and the machine type icons.
    /// </summary>
    public class AssetClassProvider : Zenlanix.Standard.RemoteClientBase, IAssetClassProvider
    {
        /// <summary>
        /// Full name of the interface, handed to the base class through ServiceTypeClassName.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAssetClassProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetMake), typeof(AssetMake[]),
            typeof(AssetModel), typeof(AssetModel[]),
            typeof(AssetType), typeof(AssetType[])
        };

        /// <summary>
        /// Static field initializers run before this body, so DataTypes is already filled when it
        /// is registered.
        /// </summary>
        static AssetClassProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so callers can register the types without constructing a proxy.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AssetClassProvider(string[] servers)
            : base(servers) { }

        public AssetClassProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public AssetMake[] GetAssetMakes(string companyid)
        {
            return Invoke_<AssetMake[]>("GetAssetMakes", companyid);
        }

        public AssetModel[] GetAssetModels(int makeid, string companyid)
        {
            // Note the order: makeid comes before companyid here, the reverse of most calls in
            // this class.
            return Invoke_<AssetModel[]>("GetAssetModels", makeid, companyid);
        }

        public AssetType[] GetAssetTypes(string companyid)
        {
            return Invoke_<AssetType[]>("GetAssetTypes", companyid);
        }

        /// <summary>
        /// The three icon calls take no company or asset argument.
        /// </summary>
        public string GetDefaultMachineTypeIconUrl()
        {
            return Invoke_<string>("GetDefaultMachineTypeIconUrl");
        }

        public string GetMachineMovingIconUrl()
        {
            return Invoke_<string>("GetMachineMovingIconUrl");
        }

        public string GetMachineTypeIconUrl()
        {
            return Invoke_<string>("GetMachineTypeIconUrl");
        }

        /// <summary>
        /// Returns the saved make; makeid 0 adds a new one.
        /// </summary>
        public AssetMake UpdateOrCreateMake(int makeid, string name, string useriid)
        {
            return Invoke_<AssetMake>("UpdateOrCreateMake", makeid, name, useriid);
        }

        /// <summary>
        /// Returns the saved model; modelid 0 adds a new one.
        /// </summary>
        public AssetModel UpdateOrCreateModel(int makeid, int modelid, string name, int typeid, string useriid)
        {
            return Invoke_<AssetModel>("UpdateOrCreateModel", makeid, modelid, name, typeid, useriid);
        }
    }
}
