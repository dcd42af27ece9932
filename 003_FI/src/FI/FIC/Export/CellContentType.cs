/*
 * Names two cell content kinds, RTextBox and RTextBlock, as zero and one.
 */
namespace FI.FIC.Export
{
    public enum CellContentType
    {
        RTextBox = 0,
        RTextBlock = 1
    }
}
