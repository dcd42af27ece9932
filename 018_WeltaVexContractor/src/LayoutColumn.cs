/*
 * Describes one column's layout: key, width, sort position and caption, visible unless set
 * otherwise.
 */
namespace WeltaVex.Contractor
{
	public class LayoutColumn
	{
		public string ColumnKey { get; set; }
		public double Width { get; set; }
		public bool Visible { get; set; } = true;
		public int Sort { get; set; }
	    public string Caption { get; set; }
    }
}
