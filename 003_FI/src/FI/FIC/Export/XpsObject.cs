using System.Collections.Generic;

namespace FI.FIC.Export
{
    /// <summary>
    /// 导出到Pdf的对象(基类)
    /// </summary>
    public abstract class XpsObject
    {
        /// <summary>
        /// 图形标题
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 标题行高(为列式报告时需要此参数)
        /// </summary>
        public double TitleHeight { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string RefreshTime { get; set; }

        /// <summary>
        /// 是否是表格状态(导出前设置的表格状态)
        /// </summary>
        public bool IsGrid { get; set; }
        /// <summary>
        /// 页面大小
        /// </summary>
        public Size PageSize { get; set; }
        /// <summary>
        /// 页面边距
        /// </summary>
        public Margin PageMargin { get; set; }

        /// <summary>
        /// 行维列维相关信息(用于定位表格之类的)
        /// </summary>
        private List<XpsXZPivotObject> _XZPivotList = new List<XpsXZPivotObject>();
        /// <summary>
        /// Setting this to null stores an empty list instead, so readers never need a null check.
        /// </summary>
        public List<XpsXZPivotObject> XZPivotList
        {
            get { return _XZPivotList; }
            set
            {
                _XZPivotList = value;
                // Runs after the assignment, so the backing field is never left null.
                if (_XZPivotList == null)
                {
                    _XZPivotList = new List<XpsXZPivotObject>();
                }
            }
        }
        /// <summary>
        /// 上方Pivot高度
        /// </summary>
        public double TopPivotHeight { get; set; }
        /// <summary>
        /// 下方PIVOT高度
        /// </summary>
        public double BottomPivotHeight { get; set; }
    }
}
