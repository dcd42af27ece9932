using System.Collections.Generic;

namespace FI.FIC.Export
{
    /// <summary>
    /// 每张表格对象定义
    /// </summary>
    public class XpsTableObject : XpsObject
    {
        /// <summary>
        /// 表格数据
        /// </summary>
        public RDataTable Data { get; set; }
        /// <summary>
        /// 是否有总计行
        /// </summary>
        public bool HasTotalRow { get; set; }
        /// <summary>
        /// 总计行行高
        /// </summary>
        public double TotalRowHeight { get; set; }
        /// <summary>
        /// 总计行标识集合
        /// </summary>
        public List<int> TotalColumnIndexs { get; set; }
        /// <summary>
        /// 行的高度
        /// </summary>
        public double RowHeight { get; set; }
    }
}
