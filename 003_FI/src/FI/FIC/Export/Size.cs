/*
 * Width and height pair, both stored as doubles.
 */
namespace FI.FIC.Export
{
    public class Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
