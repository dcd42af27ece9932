namespace FI.FIC
{
    /// <summary>
    /// 代表一个被格式化了的对象项目，用于需要特殊格式化显示的图表报表需求
    /// </summary>
    public class FormattedItem
    {
        /// <summary>
        /// 该对象所在的数组的序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 对象的值
        /// </summary>
        public object[] Values { get; set; }

        /// <summary>
        /// 对象的标签值
        /// </summary>
        public string[] Labels { get; set; }

        /// <summary>
        /// 格式化字符串
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// 格式化使用的文本
        /// </summary>
        public string[] Texts { get; set; }
    }
}
