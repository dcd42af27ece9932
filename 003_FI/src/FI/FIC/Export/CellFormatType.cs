/*
 * Two format kinds, CSharp and Excel; default(CellFormatType) is CSharp.
 */
namespace FI.FIC.Export
{
    public enum CellFormatType
    {
        CSharp,
        Excel
    }
}
