/*
 * Stores a free chart's grid alongside the customizable chart data. After each base step, the
 * columns, rows and cells are written, replaced or removed by ChartIID on the caller's
 * transaction. AddRows writes any of the three lists through EntityStore, and DeleteParts clears
 * every grid table in one batch.
 */
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;

namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Free charts add to a customizable chart their grid: columns (FreeChartColumn), rows
    /// (FreeChartRow) and cells (FreeChartCell), keyed by ChartIID. Deleting also clears the
    /// cells' languages and filters.
    /// </summary>
    public class FreeChartOP : CustomizableChartOP
    {
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            AddParts(tran, (FreeChart)entity);
        }

        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            // The grid is replaced whole. Everything for the chart, including cell languages and
            // filters, is deleted before the current lists are inserted.
            DeleteParts(tran, entity.IID);
            AddParts(tran, (FreeChart)entity);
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
            FreeChart chart = (FreeChart)entity;
            // Columns and rows come back in stored OrderIndex order. Cells have no order column
            // and are read unsorted.
            chart.FColumns = FICDbAccess.GetObjectsBySQL<FreeChartColumn>("select * from FreeChartColumn where ChartIID={0} order by OrderIndex", chart.IID).ToList();
            chart.FRows = FICDbAccess.GetObjectsBySQL<FreeChartRow>("select * from FreeChartRow where ChartIID={0} order by OrderIndex", chart.IID).ToList();
            chart.FCells = FICDbAccess.GetObjectsBySQL<FreeChartCell>("select * from FreeChartCell where ChartIID={0}", chart.IID).ToList();
        }

        private static void AddParts(FIDbTransaction tran, FreeChart chart)
        {
            // Columns and rows are ordered and cells are not. A null list is skipped, so that part
            // ends up empty after a modify.
            AddRows(tran, "FreeChartColumn", chart.IID, chart.FColumns, true);
            AddRows(tran, "FreeChartRow", chart.IID, chart.FRows, true);
            AddRows(tran, "FreeChartCell", chart.IID, chart.FCells, false);
        }

        private static void AddRows<T>(FIDbTransaction tran, string tableName, string chartIID, IEnumerable<T> items, bool ordered)
        {
            if (items == null)
            {
                return;
            }
            int index = 0;
            foreach (T item in items)
            {
                if (ordered)
                {
                    // OrderIndex counts from 0 in list order, so three columns get 0, 1 and 2
                    // whatever index they carried before.
                    EntityStore.Insert(tran, tableName, item, EntityStore.Column("ChartIID", chartIID), EntityStore.Column("OrderIndex", index++));
                }
                else
                {
                    EntityStore.Insert(tran, tableName, item, EntityStore.Column("ChartIID", chartIID));
                }
            }
        }

        private static void DeleteParts(FIDbTransaction tran, string chartIID)
        {
            // Cell languages and filters are deleted before cells, and cells before rows and
            // columns, all in one batch keyed only by ChartIID.
            tran.ExecSQL("delete from FreeChartCellLanguage where ChartIID={0};\r\ndelete from FreeChartCellDataFilter where ChartIID={0};\r\n" +
                "delete from FreeChartCellColorFilter where ChartIID={0};\r\ndelete from FreeChartCell where ChartIID={0};\r\n" +
                "delete from FreeChartRow where ChartIID={0};\r\ndelete from FreeChartColumn where ChartIID={0}", chartIID);
        }
    }
}
