namespace FI.FIC.Export
{
    /// <summary>
    /// Shared layout constants for PDF pages.
    /// </summary>
    internal class ConstVariable
    {
        /// <summary>
        /// 表头高度
        /// </summary>
        public const double TableHeaderHeight = 40d;
        /// <summary>
        /// 表格行高
        /// </summary>
        public const double GridRowHeight = 23d;
        /// <summary>
        /// 更新时间上下边距
        /// </summary>
        public const double RefreshTimeTopBottonMargin = 5d;
        /// <summary>
        /// 更新时间高度
        /// </summary>
        public const double RefreshTimeHeight = 20d;
        /// <summary>
        /// Vertical space above and below a wrap panel.
        /// </summary>
        public const double WrapPanelTopBottom = 18d;
        /// <summary>
        /// A4页面高度
        /// </summary>
        public const double A4Height = 1056d;
        /// <summary>
        /// A4页面宽度
        /// </summary>
        public const double A4Width = 816d;
        /// <summary>
        /// Pivot之间的间距
        /// </summary>
        public const double MarginBetweenPivots = 6d;
    }
}
