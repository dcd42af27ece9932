using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.Export
{
    /// <summary>
    /// 每张自由图形对象
    /// </summary>
    public class XpsFreeChartObject : XpsObject
    {
        /// <summary>
        /// 自由图指标和系列数据
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// Language setting for the free-chart export.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// 导出所需数据
        /// </summary>
        public ScorecardResult FreeChartModel { get; set; }
        /// <summary>
        /// 展示字段名称
        /// </summary>
        public string SpecifyFieldName { get; set; }
        /// <summary>
        /// 取值字段名称
        /// </summary>
        public string FiledName { get; set; }
        /// <summary>
        /// 图片名称集合
        /// </summary>
        public string[] ImageNames { get; set; }
        /// <summary>
        /// 默认单元格类型
        /// </summary>
        public int DefaultCellContentType { get; set; }
        /// <summary>
        /// 行高度集合
        /// </summary>
        public double[] RowHeights { get; set; }
        /// <summary>
        /// 列宽度集合
        /// </summary>
        public double[] ColumnWidths { get; set; }
        /// <summary>
        /// 总行高度
        /// </summary>
        public double TotalRowHeight { get; set; }
    }
}
