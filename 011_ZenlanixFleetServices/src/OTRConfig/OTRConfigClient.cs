/*
 * Forwards harsh driving calls to the remote over-the-road service. One call lists a company's
 * events between two dates. The other two take an asset, a set of event log ids, the acting user
 * and notes, and exclude or re-include those events. Each method passes its own name and arguments
 * to Invoke_.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.OTRConfig
{
    /// <summary>
    /// Client proxy for the over-the-road settings: the harsh driving events of the assets and which
    /// of them are excluded.
    /// </summary>
    public class OTRConfigClient : Zenlanix.Standard.RemoteClientBase, IOTRConfigClient
    {
        private static readonly string CLASSNAME = typeof(IOTRConfigClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(HarshDrivingInfo), typeof(HarshDrivingInfo[])
        };

        /// <summary>
        /// Registration happens in the static constructor, so HarshDrivingInfo is known before any
        /// instance sends or receives it.
        /// </summary>
        static OTRConfigClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public OTRConfigClient(string[] servers)
            : base(servers) { }

        public OTRConfigClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// The exclude and include calls take the same arguments, so the same logids, user and
        /// notes can be sent to the other call to reverse the change.
        /// </summary>
        public void ExcludedHarshDrivingEvents(string companyid, long assetid, long[] logids, string useriid, string notes)
        {
            Invoke_("ExcludedHarshDrivingEvents", companyid, assetid, logids, useriid, notes);
        }

        public HarshDrivingInfo[] GetHarshDrivingEvents(string companyid, DateTime startdate, DateTime enddate)
        {
            return Invoke_<HarshDrivingInfo[]>("GetHarshDrivingEvents", companyid, startdate, enddate);
        }

        public void IncludedHarshDrivingEvents(string companyid, long assetid, long[] logids, string useriid, string notes)
        {
            Invoke_("IncludedHarshDrivingEvents", companyid, assetid, logids, useriid, notes);
        }
    }
}
