/*
 * Supplies alert chart data: DoLoadData asks MessageTypeManager for this user's message pool for
 * the chart, stores the DataTable as the result's Data and stamps it with the current time. The
 * overrides below report every cached result as expired and give a new GUID as the condition hash
 * on each call.
 */
using System;
using System.Collections.Generic;

using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.ResolveConditionHelper;
using FI.FIC.Models;
using System.Data;

namespace FI.FIC.DataProviders.ChartItems
{
    internal class AlertChartItem : CustomizedChartItem
    {
        public AlertChartItem(BaseChartStructure data)
            : base(data)
        {
        }

        protected override ChartResultData DoLoadData()
        {
            var ret = new ChartResultData();
            // In preview the chart's own SubscribeMessages are passed; outside preview an empty
            // list goes in.
            var dr = this.GetUserMessagePool(new Guid(this.Args.Item.IID), this.UserIID, this.Args.IsPreview, this.Args.IsPreview ? Args.Item.SubscribeMessages : new List<SubscribeMessage>());
            ret.Data = dr;
            ret.DataTableLastRefreshDateTime = DateTime.Now;
            return ret;
        }

        private DataTable GetUserMessagePool(Guid chartIID, Guid userIID, bool isPreview, List<SubscribeMessage> messages)
        {
            return FI.FIC.Models.MessageTypeManager.GetUserMessagePool(chartIID, userIID,isPreview,messages);
        }
        /// <summary>
        /// Returning true means ChartItemBase.LoadCachedData marks any cache hit as CacheExpired.
        /// </summary>
        protected override bool CachedResultExpired(DateTime cacheTime)
        {
           

            return true;
        }

        protected override string GetConditionHashCode()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
