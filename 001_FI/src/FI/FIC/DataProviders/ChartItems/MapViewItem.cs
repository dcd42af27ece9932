/*
 * A D1ChartItem that also exposes the chart structure's map path and map title, copied into public
 * fields once at construction.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.ResolveConditionHelper;

namespace FI.FIC.DataProviders.ChartItems
{
    internal class MapViewItem : D1ChartItem
    {
        public string MapPath;
        public string MapPathTitle;
        public MapViewItem(BaseChartStructure data)
            : base(data)
        {

            MapPath = data.MapPath;
            MapPathTitle = data.MapPathTitle;
        }
    }
}
