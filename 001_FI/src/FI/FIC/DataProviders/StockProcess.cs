using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;

namespace FI.FIC.DataProviders
{
    /// <summary>The quotes shown by a stock chart.</summary>
    internal static class StockProcess
    {
        /// <summary>
        /// Fetches the quotes of the codes (one a line) as StockChartItem does and puts them into
        /// the grid result: one text column per quote field (Symbol, Company, Price, Change, CHG,
        /// Volume) and one row per code. Returns the grid (a new one when none is given).
        /// </summary>
        public static GridResult GetStockInformation(string stockCode, string userIID, GridResult grid, bool preview, string languageCode)
        {
            GridResult result = grid ?? new GridResult();
            var item = new StockChartItem(new BaseChartStructure { StockCode = stockCode ?? string.Empty });
            DataTable table = item.LoadStockData().Data as DataTable;
            var columns = new List<ChartGridColumn>();
            var rows = new List<ChartGridRow>();
            if (table != null)
            {
                int index = 0;
                foreach (DataColumn c in table.Columns)
                {
                    columns.Add(new ChartGridColumn
                    {
                        IID = Guid.NewGuid().ToString(),
                        Caption = c.Caption,
                        KeyCaption = c.ColumnName,
                        FieldName = c.ColumnName,
                        DBDataType = DBDataType.String,
                        Visible = true,
                        OrderIndex = index++
                    });
                }
                foreach (DataRow r in table.Rows)
                {
                    var values = new List<DisplayData>();
                    foreach (DataColumn c in table.Columns)
                    {
                        string v = Convert.IsDBNull(r[c]) ? string.Empty : Convert.ToString(r[c]);
                        values.Add(new DisplayData { Value = v, DisplayValue = v });
                    }
                    rows.Add(new ChartGridRow { Values = values.ToArray() });
                }
            }
            result.Columns = columns.ToArray();
            result.Rows = rows.ToArray();
            result.HasData = rows.Count > 0;
            return result;
        }
    }
}
