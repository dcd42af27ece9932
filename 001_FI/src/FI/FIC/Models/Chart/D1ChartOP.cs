/*
 * Builds the X field list of a one-dimensional chart from its dynamic Y match field and its
 * pivots, then hands that list to CreateXStructureWithList.
 */
namespace FI.FIC.Models.Chart
{
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.Enumeration;
    using Zenlanix.Data;
    using System.Collections.Generic;

    public class D1ChartOP : DimChartOP
    {
        protected override string CreateXStructure(ChartItem entity)
        {
            List<string> target = new List<string>();
            D1Chart chart = (D1Chart)entity;
            // The match field, when set, goes first in the list; a null or empty one is left out.
            if (!string.IsNullOrEmpty(chart.DynamicYMatchField))
            {
                target.Add(chart.DynamicYMatchField);
            }
            if (chart.Pivots != null)
            {
                foreach (ChartPivotStructure pivotStructure in chart.Pivots)
                {
                    // Pivots with IsFieldPivot 0 contribute FieldName; all others contribute
                    // TargetFieldName.
                    base.AddInListWhetherNotIn(target, (pivotStructure.IsFieldPivot == 0) ? pivotStructure.FieldName : pivotStructure.TargetFieldName, false);
                }
            }
            return base.CreateXStructureWithList(target);
        }
    }
}
