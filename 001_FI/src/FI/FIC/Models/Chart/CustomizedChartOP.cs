/*
 * Base for customized chart operations that adds nothing to ChartBaseOP except a GetTargetData
 * returning null for every chart.
 */
namespace FI.FIC.Models.Chart
{
    using FI.FIC.Contracts.DataObjects;
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using Zenlanix.Data;
    using System.Data;

    public abstract class CustomizedChartOP : ChartBaseOP
    {
        public override DataTable GetTargetData(ChartItem entity)
        {
            return null;
        }

        protected CustomizedChartOP()
        {
        }
    }
}
