namespace FI.ZALVITRA.Models.Chart
{
    using FI.ZALVITRA.Contracts.DataObjects;
    using FI.ZALVITRA.Contracts.DataObjects.Authorization.Auth;
    using FI.ZALVITRA.Contracts.DataObjects.BaseObject;
    using FI.ZALVITRA.Contracts.DataObjects.BLObject;
    using FI.ZALVITRA.Contracts.DataObjects.Enumeration;
    using FI.ZALVITRA.Contracts.DataObjects.FilterOPResult;
    using FI.ZALVITRA.Contracts.DataObjects.Formula;
    using FI.ZALVITRA.Contracts.DataObjects.FsData;
    using FI.ZALVITRA.Models.BLObjectAuthOP;
    using FI.ZALVITRA.Utilities;
    using Zenlanix.Data;
    using System.Data;

    /// <summary>
    /// Base for charts that add no child tables beyond ChartBaseOP.
    /// </summary>
    public abstract class CustomizedChartOP : ChartBaseOP
    {
        /// <summary>
        /// Returns null; this chart type provides no target data.
        /// </summary>
        public override DataTable GetTargetData(ChartItem entity)
        {
            return null;
        }

        protected CustomizedChartOP()
        {
        }
    }
}
