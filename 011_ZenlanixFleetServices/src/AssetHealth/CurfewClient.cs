/*
 * Forwards ICurfewClient calls to the remote service through the base Invoke_, each with its
 * operation name as a string and its arguments in order. Curfews are keyed by a string curfewid,
 * while assets and jobsites are keyed by long ids. The static constructor registers the element
 * and array forms of the data types used before the class is first touched.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// Client proxy for curfews and the assets and jobsites they apply to.
    /// </summary>
    public class CurfewClient : Zenlanix.Standard.RemoteClientBase, ICurfewClient
    {
        /// <summary>
        /// The interface's full name, returned by ServiceTypeClassName.
        /// </summary>
        private static readonly string CLASSNAME = typeof(ICurfewClient).FullName;

        /// <summary>
        /// Includes AssetListItemInfo from the Asset namespace, which GetAssetsAssignedToCurfew
        /// returns.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetListItemInfo), typeof(AssetListItemInfo[]),
            typeof(CurfewJobSiteItem), typeof(CurfewJobSiteItem[]),
            typeof(CurfewInfo), typeof(CurfewInfo[])
        };

        /// <summary>
        /// Runs once before first use, so the types are registered without an explicit call.
        /// </summary>
        static CurfewClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Both constructors pass servers, and optionally a channel, straight to the base class.
        /// </summary>
        public CurfewClient(string[] servers)
            : base(servers) { }

        public CurfewClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Asset assignment and removal pass useriid, but AssignJobSitesToCurfew passes none.
        /// </summary>
        public void AssignAssetsToCurfew(string companyid, string curfewid, long[] assetids, string useriid)
        {
            Invoke_("AssignAssetsToCurfew", companyid, curfewid, assetids, useriid);
        }

        public void AssignJobSitesToCurfew(string companyid, string curfewid, long[] jobsiteids)
        {
            Invoke_("AssignJobSitesToCurfew", companyid, curfewid, jobsiteids);
        }

        public void DeleteCurfew(string companyid, string curfewid)
        {
            Invoke_("DeleteCurfew", companyid, curfewid);
        }

        public AssetListItemInfo[] GetAssetsAssignedToCurfew(string companyid, string curfewid)
        {
            return Invoke_<AssetListItemInfo[]>("GetAssetsAssignedToCurfew", companyid, curfewid);
        }

        public CurfewJobSiteItem[] GetJobSitesAssignedToCurfew(string companyid, string curfewid)
        {
            return Invoke_<CurfewJobSiteItem[]>("GetJobSitesAssignedToCurfew", companyid, curfewid);
        }

        public CurfewInfo GetCurfewInfo(string companyid, string curfewid)
        {
            return Invoke_<CurfewInfo>("GetCurfewInfo", companyid, curfewid);
        }

        public CurfewInfo[] GetCurfews(string companyid, string filter)
        {
            return Invoke_<CurfewInfo[]>("GetCurfews", companyid, filter);
        }

        public void RemoveAssetsFromCurfew(string companyid, string curfewid, long[] assetids, string useriid)
        {
            Invoke_("RemoveAssetsFromCurfew", companyid, curfewid, assetids, useriid);
        }

        /// <summary>
        /// Returns the id of the saved curfew.
        /// </summary>
        public string SaveCurfew(string companyid, CurfewInfo curfew)
        {
            // The returned id is a string, the same type as the curfewid parameters.
            return Invoke_<string>("SaveCurfew", companyid, curfew);
        }
    }
}
