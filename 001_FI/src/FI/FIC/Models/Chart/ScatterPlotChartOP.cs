/*
 * Stores a scatter plot's X series, point styles and target lines alongside what the
 * customizable-chart base stores, all keyed by the chart's IID. Each override runs the base step
 * first and then its own. Saving a change deletes these parts and writes them again from the
 * entity's lists. Reading loads each list back in OrderIndex order.
 */
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;

namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Scatter plots add to a customizable chart their X series (ChartXYZ rows with XYZFlag 3,
    /// the series flag OperationInXYZPivot reads), their point styles (ScatterPlotStyle) and their
    /// target lines (ScatterTargetStructure), all keyed by ChartIID.
    /// </summary>
    public class ScatterPlotChartOP : CustomizableChartOP
    {
        /// <summary>
        /// ChartXYZ rows with this flag are the X series; filtering on it keeps the deletes and
        /// reads away from rows with other flags.
        /// </summary>
        private const int SeriesFlag = 3;

        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            AddParts(tran, (ScatterPlotChart)entity);
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            // Deleting before re-adding matters because AddRows inserts without looking for
            // existing rows, so old rows would otherwise stay next to the new ones.
            DeleteParts(tran, entity.IID);
            AddParts(tran, (ScatterPlotChart)entity);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationDelete(tran, entity);
            DeleteParts(tran, entity.IID);
        }

        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            DeleteParts(tran, key);
        }

        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            ScatterPlotChart chart = (ScatterPlotChart)entity;
            // The series rows load as ChartY objects, limited to flag 3.
            chart.SXS = FICDbAccess.GetObjectsBySQL<ChartY>("select * from ChartXYZ where ChartIID={0} and XYZFlag={1} order by OrderIndex", chart.IID, SeriesFlag).ToList();
            chart.XYStyles = FICDbAccess.GetObjectsBySQL<ScatterPlotStyle>("select * from ScatterPlotStyle where ChartIID={0} order by OrderIndex", chart.IID).ToList();
            chart.Targets = FICDbAccess.GetObjectsBySQL<ScatterTargetStructure>("select * from ScatterTargetStructure where ChartIID={0} order by OrderIndex", chart.IID).ToList();
        }

        private static void AddParts(FIDbTransaction tran, ScatterPlotChart chart)
        {
            AddRows(tran, "ChartXYZ", chart.IID, chart.SXS, EntityStore.Column("XYZFlag", SeriesFlag));
            AddRows(tran, "ScatterPlotStyle", chart.IID, chart.XYStyles);
            AddRows(tran, "ScatterTargetStructure", chart.IID, chart.Targets);
        }

        /// <summary>
        /// A null list writes nothing. Each item gets the extra columns plus ChartIID and an
        /// OrderIndex counted from 0 in list order; for example, three targets get 0, 1 and 2, the
        /// order OtherInformationGet reads them back in.
        /// </summary>
        private static void AddRows<T>(FIDbTransaction tran, string tableName, string chartIID, IEnumerable<T> items, params KeyValuePair<string, object>[] columns)
        {
            if (items == null)
            {
                return;
            }
            int index = 0;
            foreach (T item in items)
            {
                var values = new List<KeyValuePair<string, object>>(columns)
                {
                    EntityStore.Column("ChartIID", chartIID),
                    EntityStore.Column("OrderIndex", index++)
                };
                EntityStore.Insert(tran, tableName, item, values.ToArray());
            }
        }

        private static void DeleteParts(FIDbTransaction tran, string chartIID)
        {
            // One batch clears all three tables; in ChartXYZ only flag-3 rows are removed, so rows
            // with other flags stay.
            tran.ExecSQL("delete from ChartXYZ where ChartIID={0} and XYZFlag={1};\r\ndelete from ScatterPlotStyle where ChartIID={0};\r\ndelete from ScatterTargetStructure where ChartIID={0}", chartIID, SeriesFlag);
        }
    }
}
