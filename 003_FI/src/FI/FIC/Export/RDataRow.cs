/*
 * A table row holding a list of cell values and a list of WPF colors, both created empty by the
 * constructor.
 */
using FI.FIC.Contracts;
namespace FI.FIC.Export
{
	using System.Collections.Generic;
	using System.Windows.Media;
	
    public class RDataRow
    {
        public RDataRow()
        {
            _values = new List<object>();
            Colors = new List<Color>();
        }

		private List<object> _values;
		public List<object> Values
		{
			get { return _values; }
			set { _values = value; }
		}		
		
		public List<Color> Colors { get; set; }
    }
}
