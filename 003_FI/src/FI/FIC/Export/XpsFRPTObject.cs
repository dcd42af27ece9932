namespace FI.FIC.Export
{
    /// <summary>
    /// 每张FRPT对象
    /// </summary>
    public class XpsFRPTObject : XpsObject
    {
        /// <summary>
        /// FRPT数据
        /// </summary>
        public FI.FIC.Contracts.DataObjects.FRS.EReportDisplayData Data { get; set; }
        /// <summary>
        /// 是否显示全零行
        /// </summary>
         public bool ShowAllZeroData { get; set; }

        /// <summary>
        /// 显示标题类型
        /// </summary>
         public int ShowTitleType { get; set; }

        /// <summary>
        /// 行高度集合
        /// </summary>
         public double[] RowHeights { get; set; }

         /// <summary>
         /// 总行高度
         /// </summary>
         public double TotalRowHeight { get; set; }

         /// <summary>
         /// 列宽度集合
         /// </summary>
         public int[] ColWidths { get; set; }
        /// <summary>
         /// 导出的报告数据标题
        /// </summary>
         public string DataTitle { get; set; }
    }
}
