/*
 * Chooses the ChartBaseOP subclass that handles a given ChartItem by testing its runtime type
 * against a fixed chain of checks, and returns a new operation object on each call.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.CustomAttribute;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models.Chart
{
    public class ChartOPFactory
    {
        public static ChartBaseOP Create(ChartItem entity)
        {
            ChartBaseOP result;
            // The first matching check wins. If one listed entity type derives from another, its
            // position in this chain decides which operation it gets.
            if (entity is RSS)
            {
                result = new RSSOP();
            }
            else if (entity is WebForm)
            {
                result = new WebFormOP();
            }
            else if (entity is MapView)
            {
                result = new MapViewOP();
            }
            else if (entity is Stock)
            {
                result = new StockOP();
            }
            else if (entity is Video)
            {
                result = new VideoOP();
            }
            else if (entity is Alert)
            {
                result = new AlertOP();
            }
            else if (entity is Favorites)
            {
                result = new FavoritesOP();
            }
            else if (entity is FI.FIC.Contracts.DataObjects.BLObject.Gauge)
            {
                result = new GaugeOP();
            }
            else if (entity is List)
            {
                result = new D1ChartOP();
            }
            else if (entity is Pie)
            {
                result = new PieOP();
            }
            else if (entity is Column2D || entity is Bar2D || entity is Grid2D || entity is Line2D || entity is FI.FIC.Contracts.DataObjects.BLObject.ColumnLine)
            {
                result = new D2ChartOP();
            }
            else if (entity is Column3D || entity is Bar3D || entity is Grid3D || entity is Line3D)
            {
                result = new D3ChartOP();
            }
            else if (entity is FI.FIC.Contracts.DataObjects.BLObject.FRPT)
            {
                result = new FRPTOP();
            }
            else if (entity is FI.FIC.Contracts.DataObjects.BLObject.ScatterPlotChart)
            {
                result = new ScatterPlotChartOP();
            }
            else if (entity is FreeChart)
            {
                result = new FreeChartOP();
            }
            else
            {
                // For an entity of any type not listed above, the chart name is placed in
                // FIError.Properties before the error is thrown.
                FIError.Properties[FICProperty.ChartName] = entity.ChartName;
                throw FIError.Exception(1694642183);
            }
            return result;
        }
    }
}
