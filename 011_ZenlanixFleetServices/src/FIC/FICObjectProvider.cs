/*
 * Forwards the two listing calls to the remote service through Invoke_, passing each method's name
 * and arguments in declared order. The static constructor registers the workspace and chart types,
 * with their arrays, before first use.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FIC
{
    /// <summary>
    /// Client proxy for the FIC (dashboard) objects the Fleet service lists: workspaces and charts.
    /// </summary>
    public class FICObjectProvider : Zenlanix.Standard.RemoteClientBase, IFICObjectProvider
    {
        private static readonly string CLASSNAME = typeof(IFICObjectProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(FICWorkspaceInfo), typeof(FICWorkspaceInfo[]),
            typeof(FICChartInfo), typeof(FICChartInfo[])
        };

        static FICObjectProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Calling this explicitly triggers the static constructor first, so the list is registered
        /// twice.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public FICObjectProvider(string[] servers)
            : base(servers) { }

        public FICObjectProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public FICChartInfo[] GetCharts(string companyid, string keyword, long assetid)
        {
            return Invoke_<FICChartInfo[]>("GetCharts", companyid, keyword, assetid);
        }

        /// <summary>
        /// Sends includeprivate between keyword and assetid, so its argument list differs from
        /// GetCharts by that one flag.
        /// </summary>
        public FICWorkspaceInfo[] GetWorkSpaces(string companyid, string keyword, bool includeprivate, long assetid)
        {
            return Invoke_<FICWorkspaceInfo[]>("GetWorkSpaces", companyid, keyword, includeprivate, assetid);
        }
    }
}
