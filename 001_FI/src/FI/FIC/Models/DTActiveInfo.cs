namespace FI.FIC.Models
{
    /// <summary>
    /// Activation status of a data table; the stop date is kept as a string.
    /// </summary>
    public class DTActiveInfo
    {
        /// <summary>
        /// DataTable IID
        /// </summary>
        public string IID { get; set; }

        /// <summary>
        /// 是否啟用中
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// 停用日期
        /// </summary>
        public string UnActiveDate { get; set; }
    }
}
