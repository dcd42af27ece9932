using Zenlanix.Data;
using System.Collections.Generic;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// A style of a scatter plot: the colour (packed ARGB) and shape given to the points whose
    /// row matches all of its filters (a style without filters matches every row).
    /// </summary>
    public class ScatterPlotStyle : FICDataTransferObject
    {
        [FIDatatableColumnMapping("Color")]
        public int Color { get; set; }
        [FIDatatableColumnMapping("Shape")]
        public int Shape { get; set; }
        public List<ScatterPlotFilter> Filters { get; set; }
    }
}
