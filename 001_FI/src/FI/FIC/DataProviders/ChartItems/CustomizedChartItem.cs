/*
 * Base chart item that opts out of loading. Both the load-condition hook and the data-table hook
 * return null, so deriving types get no query parameters and no table from these overrides.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using System.Data;

namespace FI.FIC.DataProviders.ChartItems
{
    internal abstract class CustomizedChartItem : ChartItemBase
    {

        protected CustomizedChartItem(BaseChartStructure Data) : base(Data)
        {
        }

        protected override LoadChartDataParameter ResolveLoadDataConditions(string languageCode)
        {
            return null;
        }

        protected override DataTable DoLoadDataTable()
        {
            return null;
        }
    }
}
