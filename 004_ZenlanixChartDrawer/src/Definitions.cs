/*
 * Holds the shared drawing settings: font name and sizes, pen width, paddings, legend sizes,
 * minimum canvas and column sizes, and the series colour palette.
 */
using System.Drawing;

namespace Zenlanix.Chart.Drawer
{
    public class Definitions
    {
        public const string DEFAULT_FONT = "Segoe UI";
        public const int DEFAULT_FONT_SIZE = 12;
        public const int SMALLER_FONT_SIZE = 11;
        public const int PEN_WIDTH = 2;
        public const int AXIS_FONT_SIZE = 10;
        public const int TARGET_FONT_SIZE = 8;
        public const int TITLE_FONT_SIZE = 14;
        public const int PADDING = 40;
        public const int PADDING_BORDER = 10;
        public const int LINE_HEIGHT = 18;
        public const int LEGEND_SIZE = 16;
        public const int LEGEND_PADDING = 4;
        public const int MINIMUM_SERIES_PIXEL = 2;
        /// <summary>
        /// ColumnChartDrawer widens its canvas until every column slot is at least this wide.
        /// </summary>
        public const int MINIMUM_SERIES_WIDTH = 10;
        public const int A4_WIDTH = 842;
        public const int A4_HEIGHT = 595;

        public static readonly Color TARGET_COLOR = Color.FromArgb(255, 154, 46);

        public static readonly Color[] DEFAULT_COLORS = new[]{
                Color.FromArgb(67,134,216),
                Color.FromArgb(255,154,46),
                Color.FromArgb(219,68,63),
                Color.FromArgb(168, 212, 79),
                Color.FromArgb(133, 96, 179),
                Color.FromArgb(60, 191, 227),
                Color.FromArgb(175, 216, 248),
                Color.FromArgb(0, 142, 142),
                Color.FromArgb(139, 186, 0),
                Color.FromArgb(250, 189, 15),
                Color.FromArgb(250, 110, 70),
                Color.FromArgb(157, 8, 13),
                Color.FromArgb(161, 134, 190),
                Color.FromArgb(204, 102, 0),
                Color.FromArgb(253, 198, 137),
            };

        /// <summary>
        /// Drawers index this as COLORS[i % COLORS.Length], so reassigning it changes the palette
        /// for later charts. It must hold at least one colour.
        /// </summary>
        public static Color[] COLORS = DEFAULT_COLORS;
    }
}
