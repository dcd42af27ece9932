namespace FI.FIC.Models
{
    /// <summary>
    /// Index definition: an index name and its fields, held as one string.
    /// </summary>
    public class IndexNode
    {
        /// <summary>
        /// 索引編號
        /// </summary>
        public string Name;

        /// <summary>
        /// 索引欄位
        /// </summary>
        public string Fields;
    }
}
