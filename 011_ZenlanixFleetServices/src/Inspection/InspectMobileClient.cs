using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// Client proxy for the lists the inspection forms pick from, downloaded as the mobile app does.
    /// </summary>
    public class InspectMobileClient : Zenlanix.Standard.RemoteClientBase, IInspectMobileClient
    {
        private static readonly string CLASSNAME = typeof(IInspectMobileClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetItem), typeof(AssetItem[]),
            typeof(JobSiteItem), typeof(JobSiteItem[]),
            typeof(UserEmailInfo), typeof(UserEmailInfo[])
        };

        static InspectMobileClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public InspectMobileClient(string[] servers)
            : base(servers) { }

        public InspectMobileClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// At most size assets with ids after startid (-1 for the first); a page shorter than size is the last.
        /// </summary>
        public AssetItem[] DownloadAssets(string companyid, string useriid, long startid, int size)
        {
            return Invoke_<AssetItem[]>("DownloadAssets", companyid, useriid, startid, size);
        }

        public JobSiteItem[] DownloadJobSites(string companyid, string useriid)
        {
            return Invoke_<JobSiteItem[]>("DownloadJobSites", companyid, useriid);
        }

        public UserEmailInfo[] DownloadTeamIntelligenceUsers(string companyid)
        {
            return Invoke_<UserEmailInfo[]>("DownloadTeamIntelligenceUsers", companyid);
        }
    }
}
