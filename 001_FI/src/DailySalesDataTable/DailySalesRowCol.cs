namespace DailySalesDataTable
{
    /// <summary>
    /// One report row or column: its inner ID, its name (a column's letter), its position, its
    /// text and its row or column type.
    /// </summary>
    public class DailySalesRowCol
    {
        public string IID { get; set; }

        public string Name { get; set; }

        public int OrderIndex { get; set; }

        public string Description { get; set; }

        public int Type { get; set; }
    }
}
