namespace FI.FIC.Export
{
    /// <summary>
    /// 行维列维对象
    /// </summary>
    public class XpsXZPivotObject
    {
        /// <summary>
        /// 是否显示标题
        /// </summary>
        public bool CaptionVisible { get; set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 行维是否是活动字段
        /// </summary>
        public bool IsInTop { get; set; }
        /// <summary>
        /// 宽度
        /// </summary>
        public double Width { get; set; }
    }
}
