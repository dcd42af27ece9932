/*
 * Page margins on four sides, stored as doubles.
 */
namespace FI.FIC.Export
{
    public class Margin
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }
}
