using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.Email
{
	/// <summary>
	/// One column of a grid chart as the e-mail shows it: a chart column or an extension column,
	/// with the caption, sort, width and visibility taken from the user's grid settings.
	/// Key is the index of the column's value in a row (extension columns follow the chart columns).
	/// </summary>
	public class ScheduleColumn
	{
		public int Key { get; set; }
		public string Caption { get; set; }
		public int Sort { get; set; }
		public decimal Width { get; set; }
		public ChartGridColumn Column { get; set; }
		public ExtensionColumn EColumn { get; set; }
		public bool Visible { get; set; }
	}
}
