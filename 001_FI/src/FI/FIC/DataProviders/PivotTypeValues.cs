using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders
{
    /// <summary>How the chart wizard's pivot data names the value modes of pivots.</summary>
    internal static class PivotTypeValues
    {
        /// <summary>
        /// The value by which the wizard's pivot data (PivotData.PivotType) gives the mode: its
        /// number, the same in every language.
        /// </summary>
        public static int ConvertToRender(ChartPivotValueMode mode, string languageCode)
        {
            return (int)mode;
        }
    }
}
