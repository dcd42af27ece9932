/*
 * Holds the chart class keys as string constants; PrintHelper matches a chart's ClassName, or the
 * type string it is given, against these to choose the concrete result type, so the text must
 * match exactly, case included.
 */
namespace FI.FIC.Export
{
    public class ChartClassDefines
    {
        public const string ALERT = "Alert";
        public const string BAR = "Bar";
        public const string BAR3D = "Bar3D";
        public const string COLUMN = "Column";
        public const string COLUMN3D = "Column3D";
        public const string COLUMNLINE = "ColumnLine";
        public const string FAVORITES = "Favorites";
        /// <summary>
        /// Serialized and deserialized as ScorecardResult, not as a type of its own.
        /// </summary>
        public const string FREECHART = "FreeChart";
        public const string FRPT = "FRPT";
        public const string GAUGE = "Gauge";
        public const string GRID = "Grid";
        public const string GRID3D = "Grid3D";
        public const string LINE = "Line";
        public const string LINE3D = "Line3D";
        public const string LIST = "List";
        public const string PIE = "Pie";
        public const string RSS = "RSS";
        public const string SCATTERPLOT = "ScatterPlot";
        public const string STOCK = "Stock";
        public const string VIDEO = "Video";
    }
}
