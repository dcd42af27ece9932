/*
 * Shared grid layout defaults: row height 24, column width 120, row header width 30, resizer size
 * 4, and opaque gray header colors for the normal, border and selected states.
 */
using System.Windows.Media;
namespace FI.FIC.Export
{
    public class RUserGridConst
    {
        /// <summary>
        /// Initializes a new instance of the RUserGridConst class.
        /// </summary>
        public RUserGridConst()
        {
        }

        public static readonly double DefaultRowHeight = 24;
        public static readonly double DefaultColumnWidth = 120;
        public static readonly double DefaultRowHeaderWidth = 30;
        public static readonly double ResizerSize = 4;
        public static readonly Color HeaderDefaultColor = Color.FromArgb(255, 248, 248, 248);
        public static readonly Color HeaderBorderColor = Color.FromArgb(255, 192, 192, 192);
        public static readonly Color HeaderSelectedColor = Color.FromArgb(255, 208, 208, 208);
    }
}
